// Stand-in for the DevExpress WinForms controls (DevExpress.XtraWizard), built on
// System.Windows.Forms with only what the wizard uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraWizard
{
  public enum WizardStyle { WizardStandard, WizardAero }

  /// <summary>
  /// A page of the wizard; a change of its Allow flags updates the buttons while it is shown.
  /// </summary>
  public class BaseWizardPage : Panel
  {
    private bool allowBack = true, allowNext = true, allowCancel = true;

    public bool AllowBack { get { return allowBack; } set { allowBack = value; UpdateWizard(); } }

    public bool AllowNext { get { return allowNext; } set { allowNext = value; UpdateWizard(); } }

    public bool AllowCancel { get { return allowCancel; } set { allowCancel = value; UpdateWizard(); } }

    private void UpdateWizard()
    {
      var wizard = Parent as WizardControl;
      if (wizard != null)
        wizard.UpdateButtons();
    }
  }

  public class WelcomeWizardPage : BaseWizardPage
  {
  }

  public class WizardPage : BaseWizardPage
  {
  }

  public class CompletionWizardPage : BaseWizardPage
  {
  }

  public class WizardCommandButtonClickEventArgs : EventArgs
  {
    public WizardCommandButtonClickEventArgs(BaseWizardPage page)
    {
      Page = page;
    }

    public BaseWizardPage Page { get; private set; }

    /// <summary>
    /// Set by a handler to keep the wizard on its page.
    /// </summary>
    public bool Handled { get; set; }
  }

  public delegate void WizardCommandButtonClickEventHandler(object sender, WizardCommandButtonClickEventArgs e);

  /// <summary>
  /// Shows the pages one at a time in the order of Pages, the page's Text as header, with Back,
  /// Next (Finish on the last page) and Cancel.
  /// </summary>
  public class WizardControl : Control, ISupportInitialize
  {
    private readonly Label header = new Label { Location = new Point(20, 12), Size = new Size(560, 30), Font = new Font("Tahoma", 12F, FontStyle.Bold) };
    /// <summary>
    /// The captions are fixed German strings in this stub, while DevExpress takes them from its
    /// localizer.
    /// </summary>
    private readonly Button btnBack = new Button { Name = "btnBack", Text = "< Zurück", Size = new Size(90, 25) };
    private readonly Button btnNext = new Button { Name = "btnNext", Size = new Size(90, 25) };
    private readonly Button btnCancel = new Button { Name = "btnCancel", Text = "Abbrechen", Size = new Size(90, 25) };
    private int current = -1;

    public WizardControl()
    {
      Dock = DockStyle.Fill;
      Pages = new List<BaseWizardPage>();
      Controls.AddRange(new Control[] { header, btnBack, btnNext, btnCancel });
      // Back only moves to the previous page in this stub, which has no PrevClick event;
      // DevExpress raises PrevClick before it goes back.
      btnBack.Click += (s, e) => ShowPage(current - 1);
      btnNext.Click += (s, e) => Next();
      btnCancel.Click += (s, e) => { if (CancelClick != null) CancelClick(this, new CancelEventArgs()); };
    }

    public event WizardCommandButtonClickEventHandler NextClick;

    public event CancelEventHandler CancelClick;

    public event CancelEventHandler FinishClick;

    public List<BaseWizardPage> Pages { get; private set; }

    /// <summary>
    /// This stub stores the value but never reads it, and draws the same layout for both styles; in
    /// DevExpress, WizardAero gives the Aero look.
    /// </summary>
    public WizardStyle WizardStyle { get; set; }

    public void BeginInit() { }

    public void EndInit()
    {
      ShowPage(0);
    }

    private void Next()
    {
      BaseWizardPage page = Pages[current];
      if (current == Pages.Count - 1)
      {
        if (FinishClick != null)
          FinishClick(this, new CancelEventArgs());
        return;
      }
      var e = new WizardCommandButtonClickEventArgs(page);
      if (NextClick != null)
        NextClick(this, e);
      if (!e.Handled)
        ShowPage(current + 1);
    }

    private void ShowPage(int index)
    {
      current = index;
      for (int i = 0; i < Pages.Count; i++)
      {
        Pages[i].Location = new Point(30, 50);
        Pages[i].Visible = i == index;
      }
      header.Text = Pages[index].Text;
      UpdateButtons();
    }

    internal void UpdateButtons()
    {
      if (current < 0)
        return;
      BaseWizardPage page = Pages[current];
      btnBack.Enabled = current > 0 && page.AllowBack;
      btnNext.Enabled = page.AllowNext;
      btnNext.Text = current == Pages.Count - 1 ? "Fertigstellen" : "Weiter >";
      btnCancel.Enabled = page.AllowCancel;
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
      base.OnLayout(levent);
      int y = Height - 40;
      btnCancel.Location = new Point(Width - 105, y);
      btnNext.Location = new Point(Width - 205, y);
      btnBack.Location = new Point(Width - 300, y);
    }
  }
}
