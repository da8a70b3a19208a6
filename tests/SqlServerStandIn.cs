using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;
using Cobra.UpsizeLib;

namespace Cobra.ChangeSQLAuthentication.Tests
{
  /// <summary>
  /// Starts a SQL Server stand-in with a fresh state for one test, and stops it after.
  /// </summary>
  internal sealed class SqlServerStandIn : IDisposable
  {
    public const string Name = @"localhost\SQLEXPRESS";
    private readonly Process process;

    public SqlServerStandIn(string windowsRoles = "sysadmin,securityadmin")
    {
      SqlConnection.ClearAllPools();
      var ready = new ManualResetEventSlim();
      process = Process.Start(new ProcessStartInfo("mono", "SqlServer.StandIn.exe --windows-roles " + windowsRoles)
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
      });
      process.OutputDataReceived += (s, e) => ready.Set();
      process.BeginOutputReadLine();
      ready.Wait(TimeSpan.FromSeconds(20));
    }

    /// <summary>
    /// The stand-in as the form sets it up: Windows authentication.
    /// </summary>
    public static SQLServerInfo WindowsLogin()
    {
      return new SQLServerInfo(Name, string.Empty, false, string.Empty, string.Empty);
    }

    public void Dispose()
    {
      process.Kill();
      process.WaitForExit();
    }
  }
}
