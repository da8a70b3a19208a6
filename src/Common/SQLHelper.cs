using System.Data;
using System.Data.SqlClient;

namespace Cobra.Common
{
  /// <summary>
  /// Server role queries and changes over an open connection.
  /// </summary>
  public static class SQLHelper
  {
    /// <summary>
    /// Checks whether the login of the connection is member of the server role.
    /// </summary>
    /// <param name="connection">The open connection.</param>
    /// <param name="role">The server role.</param>
    public static bool CheckForServerRole(SqlConnection connection, string role)
    {
      using (var command = connection.CreateCommand())
      {
        command.CommandText = "SELECT IS_SRVROLEMEMBER(@role)";
        command.Parameters.AddWithValue("@role", role);
        object result = command.ExecuteScalar();
        return result is int && (int)result == 1;
      }
    }

    /// <summary>
    /// Adds the login to the server role.
    /// </summary>
    /// <param name="connection">The open connection.</param>
    /// <param name="login">The login.</param>
    /// <param name="role">The server role.</param>
    public static void AddServerRoleToLogin(SqlConnection connection, string login, string role)
    {
      using (var command = connection.CreateCommand())
      {
        command.CommandText = "sp_addsrvrolemember";
        command.CommandType = CommandType.StoredProcedure;
        command.Parameters.AddWithValue("@loginame", login);
        command.Parameters.AddWithValue("@rolename", role);
        command.ExecuteNonQuery();
      }
    }
  }
}
