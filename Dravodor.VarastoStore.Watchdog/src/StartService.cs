using CommandLine;
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

namespace Dravodor.VarastoStore.Watchdog
{
  [Verb("serviceStart", HelpText = "Start Windows service")]
  public class StartService
  {
    [Option('n', "name", Required = true, HelpText = "Windows service name")]
    public string ServiceName { get; set; }

    [Option('g', "guard", Required = false, HelpText = "Check for the presence of the guard")]
    public bool CheckServiceGuard { get; set; }

    public static int RunWindowsService(StartService opts) {
      if (opts == null || string.IsNullOrWhiteSpace(opts.ServiceName))
      {
        Console.WriteLine("Missing parameter: serviceName");
        return 1;
      }
      ServiceController oSc = new ServiceController { ServiceName = opts.ServiceName };
      try
      {
        // An already running service returns 0 without checking the guard or writing to the event
        // log.
        if (oSc.Status == ServiceControllerStatus.Running)
        {
          Console.WriteLine($"Service status is {oSc.Status}");
          return 0;
        }
        // This may end the whole process with exit code 1, before Start is called.
        CheckingTheGuard(opts);

        oSc.Start();
        // Throws System.ServiceProcess.TimeoutException if the service is not Running within 5
        // minutes, and that is caught below.
        oSc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(300));//300 sec = 5 minutes
        string message = $"Service status {opts.ServiceName} is {oSc.Status}";
        Console.WriteLine(message);
        WriteToEventLog(message, EventLogEntryType.Information);
        return 0;
      }
      catch (System.ServiceProcess.TimeoutException) 
      {
        Console.WriteLine($"Service start timeout. Status us {oSc.Status}");
        return 1;
      }
      catch (InvalidOperationException ex)
      {
        Console.WriteLine($"{ex.GetType().Name}:{ex.Message}\n{ex.InnerException?.Message}");
        return 1;
      }
      catch (Exception ex)
      {
        Console.WriteLine($"{ex.GetType().Name}:{ex.Message}\n{ex.InnerException?.Message}");
        return 1;
      }
    }

    /// <summary>
    /// Sprawdzanie istnienia strażnika
    /// </summary>
    /// <param name="opts"></param>
    private static void CheckingTheGuard(StartService opts)
    {
      if (opts.CheckServiceGuard)
      {
        try
        {
          // A global mutex named after the service counts as the guard. Its mere existence stops
          // the start, and the returned handle is never released before exit.
          if (Mutex.OpenExisting($@"Global\{opts.ServiceName}") != null)
          {
            var message = $"The guard IS present. Starting windows service: {opts.ServiceName} ceased.";
            Console.WriteLine(message);
            WriteToEventLog(message, EventLogEntryType.Information);
            Environment.Exit(1);
          }
        }
        catch (WaitHandleCannotBeOpenedException)
        {
          /*Strażnik nie istnieje mozna uruchamiać usługę*/
        }
        catch (UnauthorizedAccessException)
        {
          Console.WriteLine($@"Unable to access the guard: Global\{opts.ServiceName} for the windows service: {opts.ServiceName}");
          Environment.Exit(1);
        }
        catch (Exception ex)
        {
          Console.WriteLine($@"Error accessing the guard: Global\{opts.ServiceName} for the windows service: {opts.ServiceName} " + ex.Message);
          Environment.Exit(1);
        }
        Console.WriteLine("The guard is NOT present.");
      }
    }

    /// <summary>
    /// Zapisywanie komunikatu do Event Log
    /// </summary>
    /// <param name="message"></param>
    /// <param name="logType"></param>
    private static void WriteToEventLog(string message, EventLogEntryType logType)
    {
      // When the source does not exist yet, the first call only creates it, and that message is
      // not written. Creating a source needs administrative rights, and failures only print to the
      // console.
      string logName = "Application";   // Log name (e.g. "Application")
      string sourceName = "Dravodor.VarastoStore.Watchdog";
     
      try
      {
        if (!EventLog.SourceExists(sourceName))
        {
          EventLog.CreateEventSource(sourceName, logName);
        }
        else
        {
          EventLog.WriteEntry(sourceName, message, logType);
          Console.WriteLine("Log entry added to Windows Event Log.");
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error writing to Event Log: " + ex.Message);
      }
    }
  }
}
