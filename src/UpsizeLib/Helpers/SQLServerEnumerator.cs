using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Cobra.ChangeSQLAuthentication.Properties;

namespace Cobra.UpsizeLib.Helpers
{
  /// <summary>
  /// Lists the SQL Server instances that the SQL Server Browser service announces (SSRP).
  /// </summary>
  public static class SQLServerEnumerator
  {
    private const int BrowserPort = 1434;
    private const byte ClientBroadcastEx = 0x02;
    private const byte ServerResponse = 0x05;
    private const int AnswerTimeout = 2000;

    /// <summary>
    /// Asks the SQL Server Browser at the address of the setting SQLBrowserAddress for its
    /// instances.
    /// </summary>
    /// <returns>The names as server\instance; empty when nothing answers.</returns>
    public static List<string> GetAvailableSqlServers()
    {
      var servers = new List<string>();
      using (var client = new UdpClient())
      {
        client.EnableBroadcast = true;
        client.Client.ReceiveTimeout = AnswerTimeout;
        client.Send(new[] { ClientBroadcastEx }, 1, Settings.Default.SQLBrowserAddress, BrowserPort);
        try
        {
          while (true)
          {
            IPEndPoint browser = null;
            byte[] answer = client.Receive(ref browser);
            if (answer.Length > 3 && answer[0] == ServerResponse)
            {
              servers.AddRange(GetInstanceNames(Encoding.ASCII.GetString(answer, 3, answer.Length - 3)));
            }
          }
        }
        catch (SocketException)
        {
          // The time-out ends the answers.
        }
      }
      return servers;
    }

    /// <summary>
    /// Reads the instances of an answer: key;value pairs, each instance ending with ";;".
    /// </summary>
    private static IEnumerable<string> GetInstanceNames(string answer)
    {
      foreach (string instance in answer.Split(new[] { ";;" }, System.StringSplitOptions.RemoveEmptyEntries))
      {
        var values = new Dictionary<string, string>();
        string[] parts = instance.Split(';');
        for (int i = 0; i + 1 < parts.Length; i += 2)
        {
          values[parts[i]] = parts[i + 1];
        }
        if (values.ContainsKey("ServerName") && values.ContainsKey("InstanceName"))
        {
          yield return values["ServerName"] + "\\" + values["InstanceName"];
        }
      }
    }
  }
}
