/*
 * Manages SQL Server logins and server-role checks. Each method opens its own connection from the
 * server info through ConnectionStringBuilder and disposes it before returning, so calls share no
 * state and need no particular order. CreateLogin drops and recreates a SQL login with a password,
 * CheckPermissons asks whether the connected login holds securityadmin, and AddServerRoleToLogin
 * hands role granting to SQLHelper.
 */
using System.Data;
using System.Data.SqlClient;
using Cobra.Common;
using Cobra.UpsizeLib;
using Cobra.UpsizeLib.Helpers;

namespace Cobra.ChangeSQLAuthentication.Helper
{

  /// <summary>
  /// This class contains methods for handling Logins and Server Roles
  /// </summary>
  internal static class UserHelper
  {
    private static string CreateLoginStatement =
    @"IF EXISTS(SELECT name FROM sys.sql_logins WHERE name = @name)
                                                  BEGIN
                                                    DROP LOGIN [{0}] 
                                                  END
                                                  CREATE LOGIN [{0}] WITH PASSWORD = '{1}'";
    
    /// <summary>
    /// Creates the login.
    /// </summary>
    /// <param name="server">The SQLServerInfoObject.</param>
    /// <param name="userName">Name of the user.</param>
    /// <param name="password">The password.</param>
    public static void CreateLogin(SQLServerInfo server, string userName, string password)
    {
      using (var connection = new SqlConnection(ConnectionStringBuilder.GetConnectionString(server)))
      {
        
        connection.Open();
       
        using (var command = connection.CreateCommand())
        {
          string name = userName ?? string.Empty;
          string secret = password ?? string.Empty;
          // Doubling ] and ' keeps each value inside its delimiters; for example a]b becomes
          // [a]]b], and it's becomes 'it''s'.
          command.CommandText = string.Format(CreateLoginStatement, name.Replace("]", "]]"), secret.Replace("'", "''"));
          command.Parameters.AddWithValue("@name", name);
          // On any failure the statement runs once more, reopening the connection first if it has
          // closed; a second failure propagates to the caller.
          try
          {
            command.ExecuteNonQuery();
          }
          catch (System.Exception)
          {
            if (connection.State != ConnectionState.Open)
            {
              connection.Open();
            }
            command.ExecuteNonQuery();
          } 

        }

      }
    }

    /// <summary>
    /// Checks the permissons.
    /// </summary>
    /// <param name="server">The server.</param>
    public static bool CheckPermissons(SQLServerInfo server)
    {
      try
      {
        using (var connection = new SqlConnection(ConnectionStringBuilder.GetConnectionString(server)))
        {
          connection.Open();
          bool hasPermissions = false;
          if(connection != null)
          {
             hasPermissions = SQLHelper.CheckForServerRole(connection, "securityadmin");
          }
          return hasPermissions;
        }
      }
      catch (System.Exception)
      {
        // Any failure, including failing to connect, is reported as missing permissions rather
        // than thrown.
        return false;
      }
    }

    /// <summary>
    /// Adds the server role to login.
    /// </summary>
    /// <param name="server">The server.</param>
    /// <param name="login">The login.</param>
    /// <param name="role">The role.</param>
    public static void AddServerRoleToLogin(SQLServerInfo server, string login, string role)
    {
      using (var connection = new SqlConnection(ConnectionStringBuilder.GetConnectionString(server)))
      {
        connection.Open();
        SQLHelper.AddServerRoleToLogin(connection, login, role);
      }
    }
  }
}
