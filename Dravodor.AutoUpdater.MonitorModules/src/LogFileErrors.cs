/*
 * Holds one day's log scan; an error count of -1 means the file was missing or unreadable.
 */
namespace Dravodor.AutoUpdater.MonitorModules
{
    public class LogFileErrors
    {
        public DateTime LogDate { get; set; }
        public int LogErrorCount { get; set; }
        public string LastErrorMessage { get; set; }
        public DateTime? LastErrorDate { get; set; }
    }
}
