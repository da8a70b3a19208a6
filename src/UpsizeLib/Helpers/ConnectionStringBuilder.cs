using System.Data.SqlClient;

namespace Cobra.UpsizeLib.Helpers
{
  /// <summary>
  /// Builds SqlClient connection strings.
  /// </summary>
  public static class ConnectionStringBuilder
  {
    /// <summary>
    /// Gets the connection string for the server: integrated security for Windows
    /// authentication, user and password for SQL Server authentication.
    /// </summary>
    /// <param name="server">The server.</param>
    public static string GetConnectionString(SQLServerInfo server)
    {
      var builder = new SqlConnectionStringBuilder();
      builder.DataSource = server.ServerName;
      if (!string.IsNullOrEmpty(server.Database))
      {
        builder.InitialCatalog = server.Database;
      }
      if (server.SQLServerSecurity)
      {
        builder.UserID = server.Username;
        builder.Password = server.Password;
      }
      else
      {
        builder.IntegratedSecurity = true;
      }
      return builder.ConnectionString;
    }
  }
}
