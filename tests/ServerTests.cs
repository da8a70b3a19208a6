/*
 * Checks the database helpers against a SqlServerStandIn process started for each test: listing
 * instances, testing connections and permissions, switching to mixed mode with a service restart,
 * and creating logins with server roles. The server lives only inside each using block, so steps
 * after the block see nothing answering.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.ServiceProcess;
using Cobra.ChangeSQLAuthentication.Helper;
using Cobra.Common;
using Cobra.UpsizeLib;
using Cobra.UpsizeLib.Helpers;
using Xunit;

namespace Cobra.ChangeSQLAuthentication.Tests
{
  public class ServerTests
  {
    /// <summary>
    /// Signs in with the given login and password; the caller owns the open connection, and Open
    /// throws SqlException when the sign-in is refused.
    /// </summary>
    private static SqlConnection OpenAs(string login, string password)
    {
      var connection = new SqlConnection(ConnectionStringBuilder.GetConnectionString(new SQLServerInfo(SqlServerStandIn.Name, string.Empty, true, login, password)));
      connection.Open();
      return connection;
    }

    [Fact]
    public void ServerListHoldsTheInstancesTheBrowserAnswers()
    {
      using (new SqlServerStandIn())
      {
        // The browser answers with server name localhost and instance SQLEXPRESS, which gives
        // exactly Name; once Dispose kills the process nothing answers and the list is empty.
        Assert.Equal(new[] { SqlServerStandIn.Name }, SQLServerEnumerator.GetAvailableSqlServers());
      }
      Assert.Empty(SQLServerEnumerator.GetAvailableSqlServers());
    }

    [Fact]
    public void ConnectionTestNeedsAReachableServerAndSecurityadmin()
    {
      using (new SqlServerStandIn())
      {
        Assert.True(SQLServerConnector.TryConnect(SqlServerStandIn.Name, false, string.Empty, string.Empty));
        Assert.True(UserHelper.CheckPermissons(SqlServerStandIn.WindowsLogin()));
        Assert.False(SQLServerConnector.TryConnect(@"nosuchserver\SQLEXPRESS", false, string.Empty, string.Empty));
        Assert.False(UserHelper.CheckPermissons(new SQLServerInfo(@"nosuchserver\SQLEXPRESS", string.Empty, false, string.Empty, string.Empty)));
      }
      using (new SqlServerStandIn("sysadmin"))
      {
        // With sysadmin alone the check is expected to fail, so securityadmin is the role it
        // needs.
        Assert.False(UserHelper.CheckPermissons(SqlServerStandIn.WindowsLogin()));
      }
    }

    [Fact]
    public void StartSwitchesToMixedModeAndRestartsTheService()
    {
      SQLServerInfo server = SqlServerStandIn.WindowsLogin();
      using (new SqlServerStandIn())
      {
        UserHelper.CreateLogin(server, "modetest", "geheim");
        Assert.False(SQLServerConnector.TryConnect(SqlServerStandIn.Name, true, "modetest", "geheim"));

        // The restart writes its stop and start lines to Console.Out; the finally restores it even
        // when a step throws.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
          SecurityModeSwitch.ChangeSecurityModeToSQL(server);
          ServiceHelper.RestartService(server);
        }
        finally
        {
          Console.SetOut(console);
        }

        Assert.Equal("service manager stand-in: stop MSSQL$SQLEXPRESS" + Environment.NewLine + "service manager stand-in: start MSSQL$SQLEXPRESS" + Environment.NewLine, output.ToString());
        // A zero timeout throws unless the first service already reports Running.
        ServiceController.GetServices()[0].WaitForStatus(ServiceControllerStatus.Running, TimeSpan.Zero);
        SqlConnection.ClearAllPools();
        Assert.True(SQLServerConnector.TryConnect(SqlServerStandIn.Name, true, "modetest", "geheim"));
      }
    }

    [Fact]
    public void CreateLoginSetsThePasswordAndTheThreeRoles()
    {
      SQLServerInfo server = SqlServerStandIn.WindowsLogin();
      using (new SqlServerStandIn())
      {
        SecurityModeSwitch.ChangeSecurityModeToSQL(server);
        // The bracket in the name and the apostrophe in the password must reach the server
        // unchanged for the sign-in below to work.
        UserHelper.CreateLogin(server, "co]bra", "it's");
        UserHelper.AddServerRoleToLogin(server, "co]bra", "sysadmin");
        UserHelper.AddServerRoleToLogin(server, "co]bra", "dbcreator");
        // The bulkadmin check below expects the trailing space to be ignored.
        UserHelper.AddServerRoleToLogin(server, "co]bra", "bulkadmin ");

        using (SqlConnection connection = OpenAs("co]bra", "it's"))
        {
          Assert.True(SQLHelper.CheckForServerRole(connection, "sysadmin"));
          Assert.True(SQLHelper.CheckForServerRole(connection, "dbcreator"));
          Assert.True(SQLHelper.CheckForServerRole(connection, "bulkadmin"));
          Assert.False(SQLHelper.CheckForServerRole(connection, "securityadmin"));
        }

        // Created again, the login is replaced: new password, no roles.
        UserHelper.CreateLogin(server, "co]bra", "neu");
        // The connection opened with the old password sits in the pool under the old connection
        // string, so without clearing it the check below could reuse it and succeed.
        SqlConnection.ClearAllPools();
        Assert.False(SQLServerConnector.TryConnect(SqlServerStandIn.Name, true, "co]bra", "it's"));
        using (SqlConnection connection = OpenAs("co]bra", "neu"))
        {
          Assert.False(SQLHelper.CheckForServerRole(connection, "sysadmin"));
        }
      }
    }

    [Fact]
    public void RoleOfAnUnknownLoginOrAnUnknownRoleIsRefused()
    {
      SQLServerInfo server = SqlServerStandIn.WindowsLogin();
      using (new SqlServerStandIn())
      {
        UserHelper.CreateLogin(server, "cobra", "geheim");
        Assert.Throws<SqlException>(() => UserHelper.AddServerRoleToLogin(server, "nobody", "sysadmin"));
        Assert.Throws<SqlException>(() => UserHelper.AddServerRoleToLogin(server, "cobra", "noroleadmin"));
      }
      server.ServerName = @"nosuchserver\SQLEXPRESS";
      // With the server gone and the name pointing at an unreachable host, any exception type
      // passes.
      Assert.ThrowsAny<Exception>(() => UserHelper.CreateLogin(server, "cobra", "geheim"));
    }
  }
}
