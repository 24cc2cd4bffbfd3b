// Stand-in for the Windows Task Scheduler library, which drives the Windows service through COM
// and can't run here. Registered tasks are kept as XML files in a folder (the environment variable
// STANDIN_TASKS_DIR names it; default <temp>/standin-tasks), so a later run lists and removes what
// an earlier one registered. It registers and lists; it runs nothing. Only what the watchdog calls
// is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskCreation { Create = 2, Update = 4, CreateOrUpdate = 6 }

    public enum TaskLogonType { None, Password, S4U, InteractiveToken, Group, ServiceAccount, InteractiveTokenOrPassword }

    public class TaskService : IDisposable
    {
        public static TaskService Instance { get; } = new TaskService();

        internal static string Folder =>
            Environment.GetEnvironmentVariable("STANDIN_TASKS_DIR") is string dir && dir.Length > 0
                ? dir
                : Path.Combine(Path.GetTempPath(), "standin-tasks");

        /// <summary>
        /// Fixed at 1.6 here; the library reports the highest version the machine's Task Scheduler
        /// supports.
        /// </summary>
        public Version HighestSupportedVersion => new Version(1, 6);

        public TaskFolder RootFolder => new TaskFolder(Folder, "\\");

        public TaskDefinition NewTask() => new TaskDefinition();

        /// <summary>
        /// Only tasks in the root folder are searched here, matched on the path with its leading
        /// backslashes trimmed, so a path into a subfolder finds nothing; the library resolves the
        /// whole path.
        /// </summary>
        public Task GetTask(string taskPath) => RootFolder.Tasks.FirstOrDefault(t => t.Name == taskPath.TrimStart('\\'));

        /// <summary>
        /// Does nothing here; the library's Dispose releases its connection to the Task Scheduler.
        /// </summary>
        public void Dispose() { }
    }

    public class TaskFolder
    {
        private readonly string directory;

        internal TaskFolder(string directory, string path)
        {
            this.directory = directory;
            Path = path;
        }

        public string Path { get; }

        public IEnumerable<Task> Tasks =>
            Directory.Exists(directory)
                ? Directory.GetFiles(directory, "*.xml").OrderBy(f => f).Select(Task.Load).ToList()
                : new List<Task>();

        public IEnumerable<TaskFolder> SubFolders =>
            Directory.Exists(directory)
                ? Directory.GetDirectories(directory).Select(d => new TaskFolder(d, Path + System.IO.Path.GetFileName(d) + "\\")).ToList()
                : new List<TaskFolder>();

        /// <summary>
        /// Password, logon type and sddl are ignored here and no account is checked; the library
        /// hands them to the Task Scheduler when it registers the task.
        /// </summary>
        public Task RegisterTaskDefinition(string path, TaskDefinition definition, TaskCreation createType, string userId,
            string password = null, TaskLogonType logonType = TaskLogonType.S4U, string sddl = null)
        {
            var task = new Task { Name = path, Folder = Path, Definition = definition, LastTaskResult = Task.NeverRun };
            var file = FileOf(path);
            if (File.Exists(file) && createType == TaskCreation.Create)
                throw new InvalidOperationException($"Task {path} already exists.");
            if (!File.Exists(file) && createType == TaskCreation.Update)
                throw new FileNotFoundException($"Task {path} does not exist.");
            definition.Principal.UserId = userId ?? definition.Principal.UserId;
            Directory.CreateDirectory(directory);
            using (var stream = File.Create(file))
                new XmlSerializer(typeof(Task)).Serialize(stream, task);
            return task;
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            var file = FileOf(name);
            if (File.Exists(file))
                File.Delete(file);
            else if (exceptionOnNotExists)
                throw new FileNotFoundException($"Task {name} does not exist.");
        }

        private string FileOf(string name) =>
            System.IO.Path.Combine(directory, string.Concat(name.Select(c => System.IO.Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".xml");
    }

    public class Task
    {
        /// <summary>The result the Task Scheduler gives a task that has not run yet.</summary>
        public const int NeverRun = 267011;

        public string Name { get; set; }
        public string Folder { get; set; }
        public TaskDefinition Definition { get; set; }
        public int LastTaskResult { get; set; }
        public DateTime LastRunTime { get; set; }

        [XmlIgnore]
        public string Path => (Folder ?? "\\") + Name;

        [XmlIgnore]
        public bool IsActive => Definition.Settings.Enabled && Definition.Triggers.Items.Any(t => t.Enabled);

        internal static Task Load(string file)
        {
            using (var stream = File.OpenRead(file))
                return (Task)new XmlSerializer(typeof(Task)).Deserialize(stream);
        }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; set; } = new RegistrationInfo();
        public TriggerCollection Triggers { get; set; } = new TriggerCollection();
        public ActionCollection Actions { get; set; } = new ActionCollection();
        public TaskPrincipal Principal { get; set; } = new TaskPrincipal();
        public TaskSettings Settings { get; set; } = new TaskSettings();
    }

    public class RegistrationInfo
    {
        public string Source { get; set; }
        public string Description { get; set; }
    }

    public class TaskPrincipal
    {
        public string UserId { get; set; }
    }

    public class TaskSettings
    {
        public bool Enabled { get; set; } = true;
    }

    [XmlInclude(typeof(DailyTrigger))]
    public abstract class Trigger
    {
        public string Id { get; set; }
        public bool Enabled { get; set; } = true;
        public DateTime StartBoundary { get; set; }
        [XmlIgnore]
        public TimeSpan ExecutionTimeLimit { get; set; }
        [XmlElement(nameof(ExecutionTimeLimit))]
        public long ExecutionTimeLimitTicks { get => ExecutionTimeLimit.Ticks; set => ExecutionTimeLimit = new TimeSpan(value); }
        public RepetitionPattern Repetition { get; set; } = new RepetitionPattern();
    }

    public class DailyTrigger : Trigger
    {
        public DailyTrigger() : this(1) { }

        public DailyTrigger(short daysInterval)
        {
            DaysInterval = daysInterval;
        }

        public short DaysInterval { get; set; }
    }

    public class RepetitionPattern
    {
        [XmlIgnore]
        public TimeSpan Duration { get; set; }
        [XmlElement(nameof(Duration))]
        public long DurationTicks { get => Duration.Ticks; set => Duration = new TimeSpan(value); }
        [XmlIgnore]
        public TimeSpan Interval { get; set; }
        [XmlElement(nameof(Interval))]
        public long IntervalTicks { get => Interval.Ticks; set => Interval = new TimeSpan(value); }
        public bool StopAtDurationEnd { get; set; }
    }

    public class TriggerCollection
    {
        [XmlElement("Trigger")]
        public List<Trigger> Items { get; set; } = new List<Trigger>();

        public TTrigger Add<TTrigger>(TTrigger trigger) where TTrigger : Trigger
        {
            Items.Add(trigger);
            return trigger;
        }
    }

    public class ExecAction
    {
        public ExecAction() { }

        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }

    public class ActionCollection
    {
        [XmlElement("Exec")]
        public List<ExecAction> Items { get; set; } = new List<ExecAction>();

        public ExecAction Add(ExecAction action)
        {
            Items.Add(action);
            return action;
        }
    }
}
