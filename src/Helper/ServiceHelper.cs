using System;
using System.ServiceProcess;
using Cobra.UpsizeLib;

namespace Cobra.ChangeSQLAuthentication.Helper
{
  /// <summary>
  /// Helper class to access/manage a server service.
  /// </summary>
  internal static class ServiceHelper
  {
    /// <summary>
    /// Restarts the SQL Server Express service.
    /// </summary>
    /// <param name="server">The server.</param>
    public static void RestartService(SQLServerInfo server)
    {
      var services = ServiceController.GetServices();

      foreach (ServiceController service in services)
      {
        using (service)
        {
          // Only the default express instance name is matched; the server argument does not pick the
          // service.
          if (service.ServiceName.Equals("MSSQL$SQLEXPRESS"))
          {
            // Stop errors are ignored so the service still gets started, for instance when it was
            // already stopped. Each wait is limited to one minute.
            try
            {
              service.Stop();
              service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 1, 0));
            }
            catch (Exception )
            {
            }
            service.Start();
            service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 1, 0));
          }
        }
      }
    }
  }
}
