using System;
using System.Data.SqlClient;
using Cobra.UpsizeLib.Helpers;

namespace Cobra.UpsizeLib
{
  /// <summary>
  /// Tests connections to a SQL Server.
  /// </summary>
  public static class SQLServerConnector
  {
    /// <summary>
    /// Tries to open a connection to the server.
    /// </summary>
    /// <param name="serverName">Name of the server.</param>
    /// <param name="sqlServerSecurity">True for SQL Server authentication, false for Windows authentication.</param>
    /// <param name="username">The SQL Server login.</param>
    /// <param name="password">The password.</param>
    /// <returns>Whether the connection opened.</returns>
    public static bool TryConnect(string serverName, bool sqlServerSecurity, string username, string password)
    {
      var server = new SQLServerInfo(serverName, string.Empty, sqlServerSecurity, username, password);
      try
      {
        using (var connection = new SqlConnection(ConnectionStringBuilder.GetConnectionString(server)))
        {
          connection.Open();
          return true;
        }
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
