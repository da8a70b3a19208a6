// Stand-in for the DevExpress WinForms controls (DevExpress.XtraEditors), built on
// System.Windows.Forms with only what the wizard uses.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
  public class XtraForm : Form
  {
  }

  public static class XtraMessageBox
  {
    /// <summary>
    /// This stub forwards to the standard Windows message box, while DevExpress shows its own drawn
    /// dialog; both return the button pressed as a DialogResult.
    /// </summary>
    public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
      return MessageBox.Show(owner, text, caption, buttons, icon);
    }
  }

  public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

  public enum ImageAlignToText { None, LeftTop, LeftCenter, LeftBottom }

  /// <summary>
  /// The properties of an editor; the form casts them to ISupportInitialize.
  /// </summary>
  public class RepositoryItem : ISupportInitialize
  {
    public void BeginInit() { }

    public void EndInit() { }
  }

  public class SimpleButton : Button
  {
    /// <summary>
    /// This stub only has a setter, and each set adds a new WinForms ToolTip whose title is the
    /// first title item and whose text is the text items joined by line breaks; DevExpress also
    /// lets the SuperToolTip be read back.
    /// </summary>
    public SuperToolTip SuperTip { set { value.Attach(this); } }
  }

  public class LabelControl : Label
  {
    private LabelAutoSizeMode autoSizeMode;

    public LabelControl()
    {
      AutoSize = true;
      Appearance = new AppearanceObject();
      Appearance.Changed += (s, e) => ApplyAppearance();
    }

    public AppearanceObject Appearance { get; private set; }

    /// <summary>
    /// This stub stores the value but never reads it, so the image follows Appearance.ImageAlign
    /// and the text is indented by the image width plus 4; in DevExpress this property sets where
    /// the image sits relative to the text.
    /// </summary>
    public ImageAlignToText ImageAlignToText { get; set; }

    /// <summary>
    /// Vertical keeps the width and wraps the text, growing the height to fit.
    /// </summary>
    public LabelAutoSizeMode AutoSizeMode
    {
      get { return autoSizeMode; }
      set { autoSizeMode = value; AutoSize = value == LabelAutoSizeMode.Default || value == LabelAutoSizeMode.Horizontal; FitHeight(); }
    }

    private void ApplyAppearance()
    {
      if (Appearance.Options.UseFont && Appearance.Font != null)
        Font = Appearance.Font;
      Image = Appearance.Options.UseImage ? Appearance.Image : null;
      ImageAlign = Appearance.ImageAlign;
      Padding = new Padding(Image != null ? Image.Width + 4 : 0, 0, 0, 0);
      FitHeight();
    }

    private void FitHeight()
    {
      if (autoSizeMode == LabelAutoSizeMode.Vertical)
        Height = Math.Max(Padding.Vertical + TextRenderer.MeasureText(Text, Font, new Size(Width - Padding.Horizontal, 0), TextFormatFlags.WordBreak).Height,
                          Image != null ? Image.Height : 0);
    }

    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);
      FitHeight();
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      FitHeight();
    }
  }

  public class RepositoryItemTextEdit : RepositoryItem
  {
    private readonly TextBox owner;

    internal RepositoryItemTextEdit(TextBox owner)
    {
      this.owner = owner;
    }

    public char PasswordChar { get { return owner.PasswordChar; } set { owner.PasswordChar = value; } }

    public bool ReadOnly { get { return owner.ReadOnly; } set { owner.ReadOnly = value; } }
  }

  public class TextEdit : TextBox
  {
    public TextEdit()
    {
      Properties = new RepositoryItemTextEdit(this);
    }

    public RepositoryItemTextEdit Properties { get; private set; }
  }

  public class RepositoryItemComboBox : RepositoryItem
  {
    private readonly ComboBox owner;

    internal RepositoryItemComboBox(ComboBox owner)
    {
      this.owner = owner;
    }

    public ComboBox.ObjectCollection Items { get { return owner.Items; } }
  }

  /// <summary>
  /// Editable text with a drop-down button; pressing the button raises ButtonPressed before the
  /// list opens. ShowPopup opens the list without it.
  /// </summary>
  public class ComboBoxEdit : ComboBox
  {
    private bool showingPopup;

    public ComboBoxEdit()
    {
      Properties = new RepositoryItemComboBox(this);
    }

    public event ButtonPressedEventHandler ButtonPressed;

    public RepositoryItemComboBox Properties { get; private set; }

    public SuperToolTip SuperTip { set { value.Attach(this); } }

    public void ShowPopup()
    {
      showingPopup = true;
      DroppedDown = true;
      showingPopup = false;
    }

    protected override void OnDropDown(EventArgs e)
    {
      if (ButtonPressed != null && !showingPopup)
        ButtonPressed(this, new ButtonPressedEventArgs());
      base.OnDropDown(e);
    }
  }

  public class RepositoryItemPictureEdit : RepositoryItem
  {
    private readonly PictureBox owner;

    internal RepositoryItemPictureEdit(PictureBox owner)
    {
      this.owner = owner;
    }

    public BorderStyles BorderStyle
    {
      set { owner.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
    }

    public PictureSizeMode SizeMode
    {
      set { owner.SizeMode = value == PictureSizeMode.Stretch ? PictureBoxSizeMode.StretchImage : PictureBoxSizeMode.Normal; }
    }
  }

  public class PictureEdit : PictureBox
  {
    public PictureEdit()
    {
      Properties = new RepositoryItemPictureEdit(this);
    }

    public RepositoryItemPictureEdit Properties { get; private set; }

    public object EditValue { get { return Image; } set { Image = value as Image; } }
  }

  public class RepositoryItemMarqueeProgressBar : RepositoryItem
  {
    private readonly Control owner;
    private bool showTitle;

    internal RepositoryItemMarqueeProgressBar(Control owner)
    {
      this.owner = owner;
    }

    public bool ShowTitle { get { return showTitle; } set { showTitle = value; owner.Invalidate(); } }
  }

  /// <summary>
  /// A bar whose block runs back and forth while it is enabled; it shows its Text as title where
  /// ShowTitle says so.
  /// </summary>
  public class MarqueeProgressBarControl : Control
  {
    private readonly Timer timer = new Timer { Interval = 50 };
    private int position;

    public MarqueeProgressBarControl()
    {
      Properties = new RepositoryItemMarqueeProgressBar(this);
      DoubleBuffered = true;
      timer.Tick += (s, e) => { position = (position + 4) % (2 * Math.Max(Width, 1)); Invalidate(); };
    }

    public RepositoryItemMarqueeProgressBar Properties { get; private set; }

    public object EditValue { get; set; }

    protected override void OnEnabledChanged(EventArgs e)
    {
      base.OnEnabledChanged(e);
      timer.Enabled = Enabled;
      Invalidate();
    }

    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);
      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
      if (Enabled)
      {
        int block = Width / 4, x = position < Width ? position : 2 * Width - position;
        e.Graphics.FillRectangle(SystemBrushes.Highlight, x - block / 2, 2, block, Height - 4);
      }
      if (Properties.ShowTitle)
        TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        timer.Dispose();
      base.Dispose(disposing);
    }
  }
}
