// Stand-in for SQL Server Express (instance SQLEXPRESS) and its SQL Server Browser: speaks TDS on
// 127.0.0.1 (TCP, port 1433 unless --port says another, without encryption) and answers SSRP on
// 127.0.0.1 (UDP 1434). A sign-in with integrated security is taken as the Windows login, whose
// server roles --windows-roles names (default sysadmin,securityadmin); the Kerberos ticket is not
// checked. It prints each sign-in and statement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
  internal static class Server
  {
    private const string InstanceName = "SQLEXPRESS";

    private static void Main(string[] args)
    {
      int port = 1433;
      string windowsRoles = "sysadmin,securityadmin";
      for (int i = 0; i + 1 < args.Length; i += 2)
      {
        if (args[i] == "--port")
          port = int.Parse(args[i + 1]);
        else if (args[i] == "--windows-roles")
          windowsRoles = args[i + 1];
      }
      var engine = new Engine(windowsRoles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
      var listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start();
      var browser = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
      new Thread(() => Browse(browser, port)) { IsBackground = true }.Start();
      Log("instance {0} listening on 127.0.0.1:{1}, SQL Server Browser on UDP 1434", InstanceName, port);
      while (true)
      {
        TcpClient client = listener.AcceptTcpClient();
        new Thread(() => new Connection(client, engine).Run()) { IsBackground = true }.Start();
      }
    }

    internal static void Log(string format, params object[] args)
    {
      Console.WriteLine("SQL Server stand-in: " + format, args);
    }

    /// <summary>
    /// SSRP: CLNT_BCAST_EX (2) and CLNT_UCAST_EX (3) ask for all instances, CLNT_UCAST_INST (4)
    /// for one by name; SVR_RESP (5) answers. The server names itself localhost, the only name it
    /// can be reached at.
    /// </summary>
    private static void Browse(UdpClient browser, int port)
    {
      while (true)
      {
        IPEndPoint client = null;
        byte[] request = browser.Receive(ref client);
        string name = request.Length > 1 ? Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0') : string.Empty;
        if (request[0] == 2 || request[0] == 3 || (request[0] == 4 && name.Equals(InstanceName, StringComparison.OrdinalIgnoreCase)))
        {
          byte[] text = Encoding.ASCII.GetBytes(string.Format("ServerName;localhost;InstanceName;{0};IsClustered;No;Version;15.0.2000.5;tcp;{1};;", InstanceName, port));
          var answer = new byte[] { 5, (byte)text.Length, (byte)(text.Length >> 8) }.Concat(text).ToArray();
          browser.Send(answer, answer.Length, client);
          Log("browser answered {0} for {1}", client, request[0] == 4 ? name : "all instances");
        }
      }
    }
  }

  /// <summary>
  /// One client connection: TDS messages in, token streams out.
  /// </summary>
  internal class Connection
  {
    private const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03;
    private readonly TcpClient client;
    private readonly Stream stream;
    private readonly Engine engine;
    private Session session;

    public Connection(TcpClient client, Engine engine)
    {
      this.client = client;
      this.engine = engine;
      stream = client.GetStream();
    }

    public void Run()
    {
      using (client)
      {
        try
        {
          byte type;
          byte[] message;
          while (ReadMessage(out type, out message))
          {
            var reply = new Tokens();
            if (type == PreLogin)
              reply.PreLoginAnswer();
            else if (type == Login7)
              session = engine.SignIn(new LoginRecord(message), reply);
            else if (session != null && (type == SqlBatch || type == Rpc))
              engine.Execute(session, type == Rpc ? ReadRpc(message) : ReadBatch(message), type == Rpc, reply);
            else
              return;
            Send(reply.ToArray());
            if (type == Login7 && session == null)
              return;
          }
        }
        catch (Exception error)
        {
          Server.Log("connection closed: {0}", error.Message);
        }
      }
    }

    private bool ReadMessage(out byte type, out byte[] message)
    {
      var data = new MemoryStream();
      var header = new byte[8];
      type = 0;
      do
      {
        if (!ReadFully(header))
        {
          message = null;
          return false;
        }
        type = header[0];
        var payload = new byte[((header[2] << 8) | header[3]) - 8];
        ReadFully(payload);
        data.Write(payload, 0, payload.Length);
      }
      while ((header[1] & 1) == 0);
      message = data.ToArray();
      return true;
    }

    private bool ReadFully(byte[] buffer)
    {
      for (int read = 0, n; read < buffer.Length; read += n)
      {
        n = stream.Read(buffer, read, buffer.Length - read);
        if (n == 0)
          return false;
      }
      return true;
    }

    private void Send(byte[] data)
    {
      const int MaxPayload = 4096 - 8;
      byte packetId = 1;
      for (int offset = 0; offset < data.Length || offset == 0; offset += MaxPayload)
      {
        int length = Math.Min(MaxPayload, data.Length - offset);
        bool last = offset + length >= data.Length;
        stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0x33, packetId++, 0 }, 0, 8);
        stream.Write(data, offset, length);
        if (last)
          break;
      }
    }

    private static Request ReadBatch(byte[] message)
    {
      int headers = BitConverter.ToInt32(message, 0);
      return new Request { Text = Encoding.Unicode.GetString(message, headers, message.Length - headers) };
    }

    /// <summary>
    /// An RPC: the procedure (by name, or sp_executesql by its id 10) and its parameters.
    /// </summary>
    private static Request ReadRpc(byte[] message)
    {
      var reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
      reader.BaseStream.Position = reader.ReadInt32();
      var request = new Request();
      int nameLength = reader.ReadUInt16();
      request.Procedure = nameLength == 0xFFFF ? (reader.ReadUInt16() == 10 ? "sp_executesql" : "?") : new string(reader.ReadChars(nameLength));
      reader.ReadUInt16();
      while (reader.BaseStream.Position < message.Length)
      {
        string name = new string(reader.ReadChars(reader.ReadByte()));
        reader.ReadByte();
        request.Parameters.Add(new KeyValuePair<string, object>(name, ReadValue(reader)));
      }
      return request;
    }

    private static object ReadValue(BinaryReader reader)
    {
      byte type = reader.ReadByte();
      // INTN as SqlClient sends an int: its length 4, then the value.
      if (type == 0x26)
      {
        reader.ReadByte();
        return reader.ReadByte() == 0 ? null : (object)reader.ReadInt32();
      }
      // NVARCHAR as SqlClient sends a string: its size, collation, then the value (PLP when the
      // size is 0xFFFF, that is nvarchar(max)).
      if (type != 0xE7)
        throw new NotSupportedException(string.Format("The stand-in does not read parameters of TDS type 0x{0:X2}.", type));
      int maxLength = reader.ReadUInt16();
      reader.ReadBytes(5);
      if (maxLength != 0xFFFF)
      {
        int length = reader.ReadUInt16();
        return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
      }
      if (reader.ReadUInt64() == ulong.MaxValue)
        return null;
      var value = new MemoryStream();
      for (int chunk = reader.ReadInt32(); chunk > 0; chunk = reader.ReadInt32())
        value.Write(reader.ReadBytes(chunk), 0, chunk);
      return Encoding.Unicode.GetString(value.ToArray());
    }
  }

  /// <summary>
  /// The fields of LOGIN7 that the stand-in uses.
  /// </summary>
  internal class LoginRecord
  {
    public LoginRecord(byte[] message)
    {
      IntegratedSecurity = (message[25] & 0x80) != 0;
      UserName = Encoding.Unicode.GetString(Field(message, 40));
      // The password goes with each byte's nibbles swapped and XORed with 0xA5.
      Password = Encoding.Unicode.GetString(Field(message, 44).Select(b => (byte)(((b ^ 0xA5) << 4) | ((b ^ 0xA5) >> 4))).ToArray());
      SspiLength = BitConverter.ToUInt16(message, 80);
    }

    public bool IntegratedSecurity { get; private set; }

    public string UserName { get; private set; }

    public string Password { get; private set; }

    public int SspiLength { get; private set; }

    private static byte[] Field(byte[] message, int position)
    {
      return message.Skip(BitConverter.ToUInt16(message, position)).Take(2 * BitConverter.ToUInt16(message, position + 2)).ToArray();
    }
  }

  /// <summary>
  /// A TDS token stream (little-endian, as TDS 7.4 writes it).
  /// </summary>
  internal class Tokens
  {
    private readonly MemoryStream data = new MemoryStream();
    private readonly BinaryWriter writer;

    public Tokens()
    {
      writer = new BinaryWriter(data, Encoding.Unicode);
    }

    public byte[] ToArray()
    {
      return data.ToArray();
    }

    /// <summary>
    /// PRELOGIN answer: version 15.0, encryption not supported, instance accepted, no MARS.
    /// </summary>
    public void PreLoginAnswer()
    {
      writer.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
    }

    public void LoginAck()
    {
      EnvChange(1, "master");
      EnvChange(4, "4096");
      // The collation SQL_Latin1_General_CP1_CI_AS, which SqlClient sends with its parameters.
      writer.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
      byte[] program = Encoding.Unicode.GetBytes("Microsoft SQL Server");
      writer.Write((byte)0xAD);
      writer.Write((ushort)(10 + program.Length));
      writer.Write(new byte[] { 1, 0x74, 0, 0, 4, (byte)(program.Length / 2) });
      writer.Write(program);
      writer.Write(new byte[] { 15, 0, 0x07, 0xD0 });
    }

    private void EnvChange(byte type, string value)
    {
      writer.Write((byte)0xE3);
      writer.Write((ushort)(3 + 4 * value.Length));
      writer.Write(type);
      for (int i = 0; i < 2; i++)
      {
        writer.Write((byte)value.Length);
        writer.Write(value.ToCharArray());
      }
    }

    public void Error(SqlServerError error)
    {
      writer.Write((byte)0xAA);
      writer.Write((ushort)(14 + 2 * error.Message.Length));
      writer.Write(error.Number);
      writer.Write((byte)1);
      writer.Write(error.Class);
      writer.Write((ushort)error.Message.Length);
      writer.Write(error.Message.ToCharArray());
      writer.Write(new byte[] { 0, 0, 1, 0, 0, 0 });
    }

    /// <summary>
    /// A result set of one nullable int column.
    /// </summary>
    public void IntResult(int? value)
    {
      writer.Write(new byte[] { 0x81, 1, 0, 0, 0, 0, 0, 1, 0, 0x26, 4, 0, 0xD1 });
      writer.Write((byte)(value.HasValue ? 4 : 0));
      if (value.HasValue)
        writer.Write(value.Value);
    }

    public void ReturnStatus(int status)
    {
      writer.Write((byte)0x79);
      writer.Write(status);
    }

    /// <summary>
    /// DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).
    /// </summary>
    public void Done(byte token, ushort status, ushort command, long rows)
    {
      writer.Write(token);
      writer.Write(status);
      writer.Write(command);
      writer.Write(rows);
    }
  }
}
