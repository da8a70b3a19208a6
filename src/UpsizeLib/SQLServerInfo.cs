namespace Cobra.UpsizeLib
{
  /// <summary>
  /// The settings of a connection to a SQL Server.
  /// </summary>
  public class SQLServerInfo
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SQLServerInfo"/> class.
    /// </summary>
    /// <param name="serverName">Name of the server, e.g. MeinServer\SQLEXPRESS.</param>
    /// <param name="database">The database; empty for the login's default database.</param>
    /// <param name="sqlServerSecurity">True for SQL Server authentication, false for Windows authentication.</param>
    /// <param name="username">The SQL Server login.</param>
    /// <param name="password">The password of the login.</param>
    public SQLServerInfo(string serverName, string database, bool sqlServerSecurity, string username, string password)
    {
      ServerName = serverName;
      Database = database;
      SQLServerSecurity = sqlServerSecurity;
      Username = username;
      Password = password;
    }

    public string ServerName { get; set; }

    public string Database { get; set; }

    /// <summary>
    /// True: SQL Server authentication with <see cref="Username"/> and <see cref="Password"/>;
    /// false: Windows authentication.
    /// </summary>
    public bool SQLServerSecurity { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }
  }
}
