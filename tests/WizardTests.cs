using System;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cobra.ChangeSQLAuthentication.Tests
{
  public class WizardTests
  {
    private static Control Find(Form dialog, string name)
    {
      return dialog.Controls.Find(name, true)[0];
    }

    [Fact]
    public void StartShowsWelcomeThenConnectPageWithLocalInstanceProposed()
    {
      using (var dialog = new DlgChangeSQLAuth())
      {
        dialog.Show();
        Assert.True(Find(dialog, "welcomeWizardPage1").Visible);

        ((Button)Find(dialog, "btnNext")).PerformClick();
        Assert.True(Find(dialog, "pageConnect").Visible);
        Assert.False(Find(dialog, "welcomeWizardPage1").Visible);
        Assert.Equal(Environment.MachineName + "\\SQLEXPRESS", Find(dialog, "cbSQLServers").Text);

        ((Button)Find(dialog, "btnBack")).PerformClick();
        Assert.True(Find(dialog, "welcomeWizardPage1").Visible);

        ((Button)Find(dialog, "btnCancel")).PerformClick();
        Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
      }
    }
  }
}
