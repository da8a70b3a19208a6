/*
 * Drives the DlgChangeSQLAuth wizard on the test's own thread: it shows the dialog, finds controls
 * by name, clicks buttons and checks which page is visible, starting a SqlServerStandIn around the
 * steps that connect. Tests in the assembly run one at a time, as they share the server's fixed
 * ports, Console.Out, the connection pools and files beside the program.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cobra.ChangeSQLAuthentication.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cobra.ChangeSQLAuthentication.Tests
{
  public class WizardTests
  {
    private static Control Find(Form dialog, string name)
    {
      // Searches nested containers too; with no match the index throws and fails the test.
      return dialog.Controls.Find(name, true)[0];
    }

    private static void Click(Form dialog, string name)
    {
      ((Button)Find(dialog, name)).PerformClick();
    }

    /// <summary>
    /// Processes the dialog's messages until the condition holds, or fails after ten seconds.
    /// </summary>
    private static void WaitFor(Func<bool> condition)
    {
      var watch = Stopwatch.StartNew();
      while (!condition())
      {
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
        // The test holds the UI thread, so DoEvents lets work posted to the dialog run; the 20 ms
        // sleep keeps the loop from spinning, giving about 500 rounds before the ten-second limit.
        Application.DoEvents();
        Thread.Sleep(20);
      }
    }

    [Fact]
    public void StartShowsWelcomeThenConnectPageWithLocalInstanceProposed()
    {
      using (var dialog = new DlgChangeSQLAuth())
      {
        dialog.Show();
        Assert.True(Find(dialog, "welcomeWizardPage1").Visible);

        Click(dialog, "btnNext");
        Assert.True(Find(dialog, "pageConnect").Visible);
        Assert.False(Find(dialog, "welcomeWizardPage1").Visible);
        Assert.Equal(Environment.MachineName + "\\SQLEXPRESS", Find(dialog, "cbSQLServers").Text);

        Click(dialog, "btnBack");
        Assert.True(Find(dialog, "welcomeWizardPage1").Visible);

        Click(dialog, "btnCancel");
        Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
      }
    }

    [Fact]
    public void NextOnConnectPageStaysWithoutConnectionAndGoesToRestartPageWithIt()
    {
      using (var dialog = new DlgChangeSQLAuth())
      {
        dialog.Show();
        Click(dialog, "btnNext");
        Find(dialog, "cbSQLServers").Text = @"nosuchserver\SQLEXPRESS";
        string caption = null;
        // If Next opens a modal form, Click returns only once it closes; a Windows Forms timer
        // still ticks on the UI thread inside that modal loop, so every 100 ms it looks for a form
        // other than the dialog, keeps its caption, stops and closes it.
        var closer = new System.Windows.Forms.Timer { Interval = 100 };
        closer.Tick += (s, e) =>
        {
          foreach (Form form in Application.OpenForms)
          {
            if (form != dialog)
            {
              caption = form.Text;
              closer.Stop();
              form.Close();
              return;
            }
          }
        };
        closer.Start();
        Click(dialog, "btnNext");
        Assert.NotNull(caption);
        Assert.True(Find(dialog, "pageConnect").Visible);

        using (new SqlServerStandIn())
        {
          Find(dialog, "cbSQLServers").Text = SqlServerStandIn.Name;
          Click(dialog, "btnNext");
          Assert.True(Find(dialog, "pageRestartServer").Visible);
          // With the server reachable, the wizard moves to the restart page, where Next stays
          // disabled.
          Assert.False(Find(dialog, "btnNext").Enabled);
        }
      }
    }

    [Fact]
    public void SummaryNamesTheLoginAndTheServer()
    {
      // Created first, the server is disposed after the dialog.
      using (new SqlServerStandIn())
      using (var dialog = new DlgChangeSQLAuth())
      {
        dialog.Show();
        Click(dialog, "btnNext");
        Find(dialog, "cbSQLServers").Text = SqlServerStandIn.Name;
        Click(dialog, "btnNext");
        Click(dialog, "btStart");
        // The test waits, pumping messages, until Start's work enables Next.
        WaitFor(() => Find(dialog, "btnNext").Enabled);
        Assert.Equal(Resources.FINISH, Find(dialog, "progressBar").Text);
        Click(dialog, "btnNext");
        Find(dialog, "tbNewPassword").Text = "geheim";
        Find(dialog, "tbNewPasswordReplay").Text = "geheim";
        Click(dialog, "btCreateLogin");
        Click(dialog, "btnNext");

        Assert.True(Find(dialog, "completionWizardPage1").Visible);
        Assert.Contains("cobra", Find(dialog, "labelControl7").Text);
        Assert.Contains(SqlServerStandIn.Name, Find(dialog, "labelControl7").Text);
      }
    }

    [Fact]
    public void FinishStartsTheVerifierBesideTheProgramAndClosesWithOk()
    {
      // The handler is private and found by name; if it is renamed, finish is null and Invoke
      // throws.
      MethodInfo finish = typeof(DlgChangeSQLAuth).GetMethod("wizardControl1_FinishClick", BindingFlags.Instance | BindingFlags.NonPublic);
      string verifier = Path.Combine(Application.StartupPath, "SystemADLVerifier.exe");
      string started = Path.Combine(Application.StartupPath, "verifier-started");
      // A shell script under the verifier's file name touches a marker file when run; chmod makes
      // it executable.
      File.WriteAllText(verifier, "#!/bin/sh\ntouch '" + started + "'\n");
      Process.Start("chmod", "+x " + verifier).WaitForExit();
      try
      {
        using (var dialog = new DlgChangeSQLAuth())
        {
          dialog.Show();
          finish.Invoke(dialog, new object[] { null, new CancelEventArgs() });
          Assert.Equal(DialogResult.OK, dialog.DialogResult);
          WaitFor(() => File.Exists(started));
        }
      }
      finally
      {
        // File.Delete ignores files that do not exist, and removing both leaves the second part
        // with no verifier beside the program.
        File.Delete(verifier);
        File.Delete(started);
      }

      using (var dialog = new DlgChangeSQLAuth())
      {
        dialog.Show();
        finish.Invoke(dialog, new object[] { null, new CancelEventArgs() });
        Assert.Equal(DialogResult.OK, dialog.DialogResult);
      }
    }
  }
}
