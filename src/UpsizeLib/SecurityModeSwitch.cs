using System.Data;
using System.Data.SqlClient;
using Cobra.UpsizeLib.Helpers;

namespace Cobra.UpsizeLib
{
  /// <summary>
  /// Switches the authentication mode of a SQL Server.
  /// </summary>
  public static class SecurityModeSwitch
  {
    /// <summary>
    /// The registry value LoginMode of mixed mode (SQL Server and Windows authentication).
    /// </summary>
    private const int MixedMode = 2;

    /// <summary>
    /// Sets the login mode of the server to mixed mode. SQL Server applies it after its service
    /// has been restarted.
    /// </summary>
    /// <param name="server">The server.</param>
    public static void ChangeSecurityModeToSQL(SQLServerInfo server)
    {
      using (var connection = new SqlConnection(ConnectionStringBuilder.GetConnectionString(server)))
      {
        connection.Open();
        using (var command = connection.CreateCommand())
        {
          command.CommandText = "master.dbo.xp_instance_regwrite";
          command.CommandType = CommandType.StoredProcedure;
          command.Parameters.AddWithValue("@rootkey", "HKEY_LOCAL_MACHINE");
          command.Parameters.AddWithValue("@key", @"Software\Microsoft\MSSQLServer\MSSQLServer");
          command.Parameters.AddWithValue("@value_name", "LoginMode");
          command.Parameters.AddWithValue("@type", "REG_DWORD");
          command.Parameters.AddWithValue("@value", MixedMode);
          command.ExecuteNonQuery();
        }
      }
    }
  }
}
