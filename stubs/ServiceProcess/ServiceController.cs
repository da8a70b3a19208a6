// Stand-in for the Windows service manager (System.ServiceProcess.ServiceController), which Mono
// leaves unimplemented on Linux. It lists the services that the environment variable
// STANDIN_SERVICES names (separated by ';'), each running at first, keeps their state for this
// process and prints each stop and start. It does not stop or start any real process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
  public enum ServiceControllerStatus
  {
    Stopped = 1,
    StartPending = 2,
    StopPending = 3,
    Running = 4
  }

  public class ServiceController : System.ComponentModel.Component
  {
    private static readonly Dictionary<string, ServiceControllerStatus> States =
      (Environment.GetEnvironmentVariable("STANDIN_SERVICES") ?? string.Empty)
        .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
        .ToDictionary(name => name, name => ServiceControllerStatus.Running);

    private ServiceController(string serviceName)
    {
      ServiceName = serviceName;
    }

    public string ServiceName { get; private set; }

    private ServiceControllerStatus Status
    {
      get { lock (States) return States[ServiceName]; }
    }

    public static ServiceController[] GetServices()
    {
      lock (States)
        return States.Keys.Select(name => new ServiceController(name)).ToArray();
    }

    public void Stop()
    {
      Change(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped, "stop");
    }

    public void Start()
    {
      Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, "start");
    }

    /// <summary>
    /// Waits until the service has the status; past the timeout it throws, as the service manager
    /// does.
    /// </summary>
    public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
    {
      DateTime end = DateTime.UtcNow + timeout;
      while (Status != desiredStatus)
      {
        if (DateTime.UtcNow >= end)
          throw new System.ServiceProcess.TimeoutException("Time out has expired and the operation has not been completed.");
        Thread.Sleep(50);
      }
    }

    private void Change(ServiceControllerStatus from, ServiceControllerStatus to, string verb)
    {
      lock (States)
      {
        if (States[ServiceName] != from)
          throw new InvalidOperationException(string.Format("Cannot {0} {1} service on computer '.'.", verb, ServiceName));
        States[ServiceName] = to;
      }
      Console.WriteLine("service manager stand-in: {0} {1}", verb, ServiceName);
    }
  }

  public class TimeoutException : SystemException
  {
    public TimeoutException(string message) : base(message)
    {
    }
  }
}
