/*
 * Deletes the scheduled task named "Watchdog for " plus the given service name from the
 * scheduler's root folder. It checks the argument, then that the task exists, then that the
 * process holds the administrator role, and only then deletes. Each failed check prints a message
 * and returns 1, and a successful removal returns 0.
 */
using CommandLine;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Security.Principal;

namespace Dravodor.VarastoStore.Watchdog
{
  [Verb("removeTask", HelpText = "Remove task")]
  public class RemoveTaskService
  {

    [Option('n', "name", Required = true, HelpText = "Windows service name")]
    public string ServiceName { get; set; }

    public static int RunRemoveTaskService(RemoveTaskService opts)
    {
      if (opts == null || string.IsNullOrWhiteSpace(opts.ServiceName))
      {
        Console.WriteLine("Missing parameter: serviceName");
        return 1;
      }
      TaskService ts = null;
      string taskName = $"Watchdog for {opts.ServiceName}";
      try
      {
        ts = TaskService.Instance;
        var task = ts.GetTask(taskName);
        if ( task == null)
        {
          Console.WriteLine($"There is no task with given name: {taskName}");
          return 1;
        }
        WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
        WindowsPrincipal principal = new WindowsPrincipal(currentIdentity);
        // The role is read from the current process token, so an Administrators-group account
        // still fails here unless the process is elevated.
        if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
        {
          Console.WriteLine($"Cannot delete task with your current identity '{currentIdentity.Name}' permissions level." +
            $"You likely need to run this application 'as administrator' even if you are using an administrator account.");
          return 1;
        }
        // Passing true makes DeleteTask raise an error if the task is already gone, for example
        // removed after the lookup above; the catch then reports a failure.
        ts.RootFolder.DeleteTask(taskName, true);
        Console.WriteLine($"Task: {taskName} was removed from system");
        return 0;
      }
      catch (Exception) 
      { 
        // The exception detail is dropped, and control falls through to return 1.
        Console.WriteLine($"Error when removing task from system: {taskName}");
      }
      return 1;
    }
  }
}
