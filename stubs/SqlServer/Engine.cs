// Stand-in for SQL Server Express: holds its state in memory (the SQL Server logins with their
// passwords and server roles, the Windows login's server roles, the login mode) and runs on it
// the statements that the program sends. Names compare as SQL Server compares them: case
// ignored, trailing blanks ignored. A new login mode applies at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
  internal class SqlServerError : Exception
  {
    public SqlServerError(int number, byte @class, string format, params object[] args)
      : base(string.Format(format, args))
    {
      Number = number;
      Class = @class;
    }

    public int Number { get; private set; }

    public byte Class { get; private set; }
  }

  /// <summary>
  /// A SQL batch (Text) or an RPC (Procedure with its parameters).
  /// </summary>
  internal class Request
  {
    public string Text;
    public string Procedure;
    public List<KeyValuePair<string, object>> Parameters = new List<KeyValuePair<string, object>>();
  }

  /// <summary>
  /// A login and its server roles; a SQL Server login also has its password.
  /// </summary>
  internal class Session
  {
    public string Name;
    public string Password;
    public HashSet<string> Roles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
  }

  internal class Engine
  {
    /// <summary>
    /// 'public' is not in this list, so in this stub IS_SRVROLEMEMBER('public') gives NULL, while
    /// SQL Server accepts public as a role name.
    /// </summary>
    private static readonly string[] FixedRoles = { "sysadmin", "securityadmin", "serveradmin", "setupadmin", "processadmin", "diskadmin", "dbcreator", "bulkadmin" };
    private static readonly Regex TokenPattern = new Regex(@"\[(?:[^\]]|\]\])*\]|N?'(?:[^']|'')*'|@\w+|\w+|\S", RegexOptions.IgnoreCase);
    private readonly Dictionary<string, Session> logins = new Dictionary<string, Session>();
    private readonly Session windowsLogin;
    // 1: Windows authentication only; 2: mixed mode.
    private int loginMode = 1;

    public Engine(IEnumerable<string> windowsRoles)
    {
      windowsLogin = new Session { Name = Environment.MachineName + "\\" + Environment.UserName };
      windowsLogin.Roles.UnionWith(windowsRoles.Select(FixedRole));
    }

    private static string Key(string name)
    {
      return (name ?? string.Empty).TrimEnd(' ').ToUpperInvariant();
    }

    private static string FixedRole(string role)
    {
      string fixedRole = FixedRoles.FirstOrDefault(r => Key(r) == Key(role));
      if (fixedRole == null)
        throw new SqlServerError(15402, 16, "'{0}' is not a fixed server role.", role);
      return fixedRole;
    }

    public Session SignIn(LoginRecord record, Tokens reply)
    {
      lock (this)
      {
        // This stub accepts any SSPI token without negotiating it and always signs in the one
        // Windows login built from this process's machine and user name, while SQL Server
        // authenticates the Windows account behind the token.
        if (record.IntegratedSecurity)
        {
          Server.Log("sign-in of the Windows login {0} (integrated security, SSPI token of {1} bytes), server roles {2}", windowsLogin.Name, record.SspiLength, string.Join(", ", windowsLogin.Roles));
          reply.LoginAck();
          reply.Done(0xFD, 0, 0, 0);
          return windowsLogin;
        }
        Session login = null;
        string reason = loginMode != 2 ? "the server is configured for Windows authentication only"
          : !logins.TryGetValue(Key(record.UserName), out login) ? "no such login"
          : login.Password != record.Password ? "wrong password" : null;
        if (reason != null)
        {
          Server.Log("sign-in of the SQL Server login {0} refused: {1}", record.UserName, reason);
          reply.Error(new SqlServerError(18456, 14, "Login failed for user '{0}'.", record.UserName));
          reply.Done(0xFD, 2, 0, 0);
          return null;
        }
        Server.Log("sign-in of the SQL Server login {0}", login.Name);
        reply.LoginAck();
        reply.Done(0xFD, 0, 0, 0);
        return login;
      }
    }

    public void Execute(Session session, Request request, bool rpc, Tokens reply)
    {
      lock (this)
      {
        try
        {
          Server.Log("{0}: {1}{2}", session.Name, request.Text ?? "exec " + request.Procedure,
            string.Concat(request.Parameters.Select(p => string.Format(" {0}{1}", p.Key == string.Empty ? string.Empty : p.Key + "=", p.Value is string ? "'" + p.Value + "'" : p.Value ?? "NULL"))));
          if (!rpc)
          {
            new Script(this, session, reply, request.Text, null, 0xFD).Run();
            reply.Done(0xFD, 0, 0, 0);
            return;
          }
          string procedure = request.Procedure.Split('.').Last().Trim('[', ']');
          if (Key(procedure) == "SP_EXECUTESQL")
          {
            var parameters = request.Parameters.Skip(2).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
            new Script(this, session, reply, (string)request.Parameters[0].Value, parameters, 0xFF).Run();
          }
          else
          {
            RunProcedure(procedure, request.Parameters.Select(p => p.Value).ToList());
          }
          reply.ReturnStatus(0);
          reply.Done(0xFE, 0, 0, 0);
        }
        catch (SqlServerError error)
        {
          Server.Log("error {0}: {1}", error.Number, error.Message);
          reply.Error(error);
          reply.Done((byte)(rpc ? 0xFE : 0xFD), 2, 0, 0);
        }
      }
    }

    private void CreateLogin(string name, string password)
    {
      if (logins.ContainsKey(Key(name)))
        throw new SqlServerError(15025, 16, "The server principal '{0}' already exists.", name);
      // This stub applies no password policy, so it accepts an empty or short password, while SQL
      // Server checks the policy by default.
      logins[Key(name)] = new Session { Name = name, Password = password };
      Server.Log("login {0} created", name);
    }

    private void DropLogin(string name)
    {
      if (!logins.Remove(Key(name)))
        throw new SqlServerError(15151, 16, "Cannot drop the login '{0}', because it does not exist or you do not have permission.", name);
      Server.Log("login {0} dropped", name);
    }

    /// <summary>
    /// IS_SRVROLEMEMBER: 1 or 0, NULL for a role that is not a fixed server role.
    /// </summary>
    private static int? IsMember(Session session, object role)
    {
      if (!FixedRoles.Any(r => Key(r) == Key(role as string)))
        return null;
      return session.Roles.Contains(FixedRole((string)role)) ? 1 : 0;
    }

    private void RunProcedure(string procedure, List<object> arguments)
    {
      Func<int, string> argument = i =>
      {
        if (i >= arguments.Count)
          throw new SqlServerError(201, 16, "Procedure or function '{0}' expects parameter {1}, which was not supplied.", procedure, i + 1);
        return Convert.ToString(arguments[i]);
      };
      switch (Key(procedure))
      {
        case "SP_ADDSRVROLEMEMBER":
          string role = FixedRole(argument(1));
          Session login;
          // Only logins from CREATE LOGIN are found here, so naming the Windows login fails with
          // 15007, while SQL Server also takes Windows logins; this stub also checks no
          // permission, while SQL Server requires the caller to be a member of the role being
          // granted.
          if (!logins.TryGetValue(Key(argument(0)), out login))
            throw new SqlServerError(15007, 16, "'{0}' is not a valid login or you do not have permission.", argument(0));
          login.Roles.Add(role);
          Server.Log("login {0} is now member of the server roles {1}", login.Name, string.Join(", ", login.Roles));
          break;
        case "XP_INSTANCE_REGWRITE":
          if (Key(argument(1)) != Key(@"Software\Microsoft\MSSQLServer\MSSQLServer") || Key(argument(2)) != "LOGINMODE")
            throw new SqlServerError(50000, 16, "The SQL Server stand-in keeps no registry value but LoginMode of Software\\Microsoft\\MSSQLServer\\MSSQLServer.");
          loginMode = int.Parse(argument(4));
          Server.Log("login mode is now {0} ({1})", loginMode, loginMode == 2 ? "mixed: SQL Server and Windows authentication" : "Windows authentication only");
          break;
        default:
          throw new SqlServerError(2812, 16, "Could not find stored procedure '{0}'.", procedure);
      }
    }

    /// <summary>
    /// Runs statement text: IF EXISTS (SELECT .. FROM sys.sql_logins WHERE name = ..), BEGIN ..
    /// END, CREATE LOGIN [..] WITH PASSWORD = '..', DROP LOGIN [..] and SELECT
    /// IS_SRVROLEMEMBER(..).
    /// </summary>
    private class Script
    {
      private readonly Engine engine;
      private readonly Session session;
      private readonly Tokens reply;
      private readonly List<string> tokens;
      private readonly Dictionary<string, object> parameters;
      private readonly byte doneToken;
      private int position;

      public Script(Engine engine, Session session, Tokens reply, string text, Dictionary<string, object> parameters, byte doneToken)
      {
        this.engine = engine;
        this.session = session;
        this.reply = reply;
        this.parameters = parameters ?? new Dictionary<string, object>();
        this.doneToken = doneToken;
        tokens = TokenPattern.Matches(text ?? string.Empty).Cast<Match>().Select(m => m.Value).ToList();
      }

      public void Run()
      {
        while (position < tokens.Count)
          Statement(true);
      }

      private string Next()
      {
        if (position >= tokens.Count)
          throw new SqlServerError(102, 15, "Incorrect syntax near the end of the statement.");
        return tokens[position++];
      }

      private string Peek()
      {
        return position < tokens.Count ? tokens[position].ToUpperInvariant() : string.Empty;
      }

      private void Expect(params string[] words)
      {
        foreach (string word in words)
        {
          string token = Next();
          if (!token.Equals(word, StringComparison.OrdinalIgnoreCase))
            throw new SqlServerError(102, 15, "Incorrect syntax near '{0}'.", token);
        }
      }

      private string Name()
      {
        string token = Next();
        return token.StartsWith("[") ? token.Substring(1, token.Length - 2).Replace("]]", "]") : token;
      }

      private object Value()
      {
        string token = Next();
        object value;
        int number;
        if (token.StartsWith("@"))
        {
          if (!parameters.TryGetValue(token, out value))
            throw new SqlServerError(137, 15, "Must declare the scalar variable \"{0}\".", token);
          return value;
        }
        if (token.EndsWith("'"))
          return token.Substring(token.IndexOf('\'') + 1, token.Length - token.IndexOf('\'') - 2).Replace("''", "'");
        return int.TryParse(token, out number) ? (object)number : token;
      }

      private void Statement(bool run)
      {
        string word = Next().ToUpperInvariant();
        switch (word)
        {
          case ";":
            return;
          case "BEGIN":
            while (Peek() != "END")
              Statement(run);
            Next();
            return;
          case "IF":
            Expect("EXISTS", "(", "SELECT");
            Next();
            Expect("FROM", "sys", ".", "sql_logins", "WHERE", "name", "=");
            string login = Value() as string;
            Expect(")");
            Statement(run && engine.logins.ContainsKey(Key(login)));
            return;
          case "DROP":
            Expect("LOGIN");
            string dropped = Name();
            if (run)
              engine.DropLogin(dropped);
            return;
          case "CREATE":
            Expect("LOGIN");
            string created = Name();
            Expect("WITH", "PASSWORD", "=");
            string password = Value() as string;
            if (run)
              engine.CreateLogin(created, password);
            return;
          case "SELECT":
            Expect("IS_SRVROLEMEMBER", "(");
            object role = Value();
            Expect(")");
            if (run)
            {
              reply.IntResult(IsMember(session, role));
              reply.Done(doneToken, 0x11, 0xC1, 1);
            }
            return;
          default:
            throw new SqlServerError(50000, 16, "The SQL Server stand-in does not know the statement at '{0}'.", word);
        }
      }
    }
  }
}
