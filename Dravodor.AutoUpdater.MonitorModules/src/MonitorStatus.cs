/*
 * Defines the JSON report sent to the monitoring API, stamped with the local time at construction.
 * It also defines VersionStatus, one per checked file, which carries either Version or Error.
 */
namespace Dravodor.AutoUpdater.MonitorModules
{
    public class MonitorStatus
    {
        public DateTime StatusDate { get; private set; }
        public string PsId { get; set; }
        public string InstanceId { get; set; }
        public string SystemName { get; set; }
        public List<VersionStatus> VersionStatuses { get; set; }
        public LogFileErrors LogErrors { get; set; }
        public Dictionary<string, string> Flags { get; set; }

        public MonitorStatus()
        {
            StatusDate = DateTime.Now;
        }
    }

    public class VersionStatus
    {
        public string Path { get; set; }
        public string Version { get; set; }
        public string Error { get; set; }
    }
}
