// Stand-in for the DevExpress WinForms controls (DevExpress.Utils), built on System.Windows.Forms
// with only what the wizard uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.Utils
{
  /// <summary>
  /// Font and image of a control, each used only where its option says so.
  /// </summary>
  public class AppearanceObject
  {
    private Font font;
    private Image image;
    private ContentAlignment imageAlign = ContentAlignment.MiddleLeft;

    public AppearanceObject()
    {
      Options = new AppearanceOptions(this);
    }

    internal event EventHandler Changed;

    public AppearanceOptions Options { get; private set; }

    public Font Font { get { return font; } set { font = value; OnChanged(); } }

    public Image Image { get { return image; } set { image = value; OnChanged(); } }

    public ContentAlignment ImageAlign { get { return imageAlign; } set { imageAlign = value; OnChanged(); } }

    internal void OnChanged()
    {
      if (Changed != null)
        Changed(this, EventArgs.Empty);
    }
  }

  public class AppearanceOptions
  {
    private readonly AppearanceObject owner;
    private bool useFont, useImage;

    internal AppearanceOptions(AppearanceObject owner)
    {
      this.owner = owner;
    }

    public bool UseFont { get { return useFont; } set { useFont = value; owner.OnChanged(); } }

    public bool UseImage { get { return useImage; } set { useImage = value; owner.OnChanged(); } }
  }

  public class BaseToolTipItem
  {
    public string Text { get; set; }
  }

  public class ToolTipItem : BaseToolTipItem
  {
    public int LeftIndent { get; set; }
  }

  public class ToolTipTitleItem : BaseToolTipItem
  {
    public ToolTipTitleItem()
    {
      Appearance = new AppearanceObject();
    }

    public AppearanceObject Appearance { get; private set; }

    public Image Image { get; set; }
  }

  /// <summary>
  /// A tool tip of a title and text items; shown through a System.Windows.Forms.ToolTip.
  /// </summary>
  public class SuperToolTip
  {
    public SuperToolTip()
    {
      Items = new List<BaseToolTipItem>();
    }

    public List<BaseToolTipItem> Items { get; private set; }

    internal void Attach(Control control)
    {
      var toolTip = new ToolTip();
      toolTip.ToolTipTitle = Items.OfType<ToolTipTitleItem>().Select(i => i.Text).FirstOrDefault() ?? string.Empty;
      toolTip.SetToolTip(control, string.Join(Environment.NewLine, Items.OfType<ToolTipItem>().Select(i => i.Text)));
    }
  }
}
