// Stand-in for the DevExpress WinForms controls (DevExpress.XtraEditors.Controls), with only
// what the wizard uses.
using System;

namespace DevExpress.XtraEditors.Controls
{
  public enum BorderStyles { Default, NoBorder, Simple }

  public enum PictureSizeMode { Clip, Stretch }

  public class ButtonPressedEventArgs : EventArgs
  {
  }

  public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
}
