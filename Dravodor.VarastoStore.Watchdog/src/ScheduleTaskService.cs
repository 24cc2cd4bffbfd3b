using CommandLine;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;

namespace Dravodor.VarastoStore.Watchdog
{
  [Verb("scheduleTask", HelpText = "Schedule task")]
  public class ScheduleTaskService
  {

    [Option('n', "name", Required = true, HelpText = "Windows service name")]
    public string ServiceName { get; set; }

    [Option('m', "minutes", Required = true, HelpText = "Check service status every n minutes (5, 10, 15 or 30)")]
    public int MinutesInterval { get; set; }

    [Option('g', "guard", Required = false, HelpText = "Check for the presence of the guard")]
    public bool CheckServiceGuard { get; set; }

    public static int RunSchedulerService(ScheduleTaskService opts)
    {
      if (opts == null || string.IsNullOrWhiteSpace(opts.ServiceName))
      {
        Console.WriteLine("Missing parameter: serviceName");
        return 1;
      }
      // The Id and the zero ExecutionTimeLimit are only set on Task Scheduler 1.2 or later.
      bool ver12 = TaskService.Instance.HighestSupportedVersion >= new Version(1, 2);
      string taskName = $"Watchdog for {opts.ServiceName}";
      try
      {
        using (TaskService ts = new TaskService())
        {
          // Create a new task definition and assign properties
          TaskDefinition td = ts.NewTask();
          td.RegistrationInfo.Source = "Dravodor.VarastoStore.WatchDog";
          // The description duplicates taskName, and removeTask looks the task up by that same
          // name.
          td.RegistrationInfo.Description = taskName; // This must be the same as in taskName(see above)  

          var tt = td.Triggers.Add(new DailyTrigger(1));
          // The first run is one minute after registration; the daily trigger then repeats every
          // MinutesInterval for one day, so it covers the whole day, e.g. 15 gives 96 runs.
          tt.StartBoundary = DateTime.Now + TimeSpan.FromMinutes(1);
          if (ver12)
          {
            tt.ExecutionTimeLimit = TimeSpan.Zero;
          }
          if (ver12)
            tt.Id = "Time";
          tt.Repetition.Duration = TimeSpan.FromDays(1);
          // The value is not validated against the help text's 5/10/15/30, and an interval of zero
          // or less is passed on as given.
          tt.Repetition.Interval = TimeSpan.FromMinutes(opts.MinutesInterval);
          tt.Repetition.StopAtDurationEnd = true;

          string currentExecutable = Process.GetCurrentProcess().MainModule.FileName;
          string workingDirectory = Path.GetDirectoryName(currentExecutable);


          string checkGuardService = (opts.CheckServiceGuard == true) ? $"-g" : string.Empty;

          // Quotes are stripped from the service name so it cannot break out of the quoted -n
          // argument; -g is appended only when the guard option was given.
          td.Actions.Add(new ExecAction(currentExecutable, $"serviceStart -n \"{opts.ServiceName.Replace("\"", string.Empty)}\" {checkGuardService}", workingDirectory));
          td.Principal.UserId = WindowsIdentity.GetCurrent().Name;

          // Register the task using the current user identity
          ts.RootFolder.RegisterTaskDefinition(
              taskName, //Name 
              td, // task definition instance
              TaskCreation.CreateOrUpdate, // task creating option
              WindowsIdentity.GetCurrent().Name, //UserId
              null,  // Password: if user has password
              TaskLogonType.S4U,
              null); //SID

          Console.WriteLine($"A new task has been created/updated.");

          return 0;
        }

      }
      catch (Exception ex)
      {
        Console.WriteLine("Error registering a new task: " + ex.Message);
        return 1;
      }
    }
  }
}
