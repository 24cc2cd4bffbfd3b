// Stand-in for the Windows service manager, which Mono's ServiceController does not reach (it
// throws NotImplementedException). Each service is a file named after it in a folder (the
// environment variable STANDIN_SERVICES_DIR names it; default <temp>/standin-services) holding its
// status: a service exists when its file exists, Start makes it Running. Only what the watchdog
// calls is here.
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController
    {
        public static string Folder =>
            Environment.GetEnvironmentVariable("STANDIN_SERVICES_DIR") is string dir && dir.Length > 0
                ? dir
                : Path.Combine(Path.GetTempPath(), "standin-services");

        public string ServiceName { get; set; }

        private string EntryPath => Path.Combine(Folder, ServiceName ?? string.Empty);

        public ServiceControllerStatus Status
        {
            get
            {
                if (string.IsNullOrEmpty(ServiceName) || !File.Exists(EntryPath))
                    throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.",
                        new InvalidOperationException("The specified service does not exist as an installed service"));
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(EntryPath).Trim());
            }
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException($"Cannot start service {ServiceName} on computer '.'.",
                    new InvalidOperationException("An instance of the service is already running"));
            File.WriteAllText(EntryPath, ServiceControllerStatus.Running.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }
    }
}
