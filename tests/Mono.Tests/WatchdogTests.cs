/*
 * Starts the watchdog executable under mono as a separate process for each verb, and checks its
 * exit code, its console output and the files it leaves behind. Services and scheduled tasks are
 * files in per-instance temp folders, passed to the process through STANDIN_SERVICES_DIR and
 * STANDIN_TASKS_DIR. A service file holds its status text, and each task is one XML file. xUnit
 * creates a new instance for every test, so each test gets its own folders.
 */
namespace Mono.Tests;

/// <summary>The watchdog's verbs, run from its executable, against the service and task stand-ins.</summary>
public class WatchdogTests
{
    /// <summary>
    /// The path is a new temp folder with a services subfolder; tasks sits beside it.
    /// </summary>
    private readonly string services = Path.Combine(Path.GetTempPath(), "watchdog-" + Guid.NewGuid(), "services");
    private readonly string tasks;

    public WatchdogTests()
    {
        tasks = Path.Combine(Path.GetDirectoryName(services)!, "tasks");
        Directory.CreateDirectory(services);
        // Set only when absent, and on the test process itself, so every later instance keeps the
        // event log folder chosen by the first one.
        if (Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") == null)
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetDirectoryName(services)!, "eventlog"));
    }

    /// <summary>Runs the watchdog's executable under Mono, as scripts and the scheduler run it.</summary>
    private (int Code, string Output) Run(params string[] args)
    {
        // Only the executable path is quoted; the arguments are joined with single spaces.
        var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(AppContext.BaseDirectory, "Dravodor.VarastoStore.Watchdog.exe") + "\" " + string.Join(" ", args))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        start.EnvironmentVariables["STANDIN_SERVICES_DIR"] = services;
        start.EnvironmentVariables["STANDIN_TASKS_DIR"] = tasks;
        start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
        using var process = System.Diagnostics.Process.Start(start)!;
        // Standard output is read to the end before WaitForExit, so the child cannot stall on a
        // full pipe.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    [Fact]
    public void ServiceStartStartsAStoppedServiceAndLeavesARunningOne()
    {
        File.WriteAllText(Path.Combine(services, "Varasto"), "Stopped");
        var (code, output) = Run("serviceStart", "-n", "Varasto");
        Assert.Equal(0, code);
        Assert.Contains("Service status Varasto is Running", output);
        Assert.Equal("Running", File.ReadAllText(Path.Combine(services, "Varasto")));

        (code, output) = Run("serviceStart", "-n", "Varasto");
        Assert.Equal(0, code);
        Assert.Contains("Service status is Running", output);

        File.WriteAllText(Path.Combine(services, "Varasto"), "Stopped");
        (code, output) = Run("serviceStart", "-n", "Varasto", "-g");
        Assert.Equal(0, code);
        Assert.Contains("The guard is NOT present.", output);
        Assert.Contains("Log entry added to Windows Event Log.", output);
    }

    [Fact]
    public void ServiceStartFailsForAnUnknownServiceOrAMissingName()
    {
        var (code, output) = Run("serviceStart", "-n", "Brak");
        Assert.Equal(1, code);
        Assert.Contains("InvalidOperationException:Service Brak was not found", output);
        // Leaving out -n makes both serviceStart and removeTask exit with 1.
        Assert.Equal(1, Run("serviceStart").Code);
        Assert.Equal(1, Run("removeTask").Code);
    }

    [Fact]
    public void AScheduledTaskIsListedThenRemoved()
    {
        Assert.Contains("Brak zadań.", Run("listTasks").Output);
        var (code, output) = Run("scheduleTask", "-n", "Varasto", "-m", "15", "-g");
        Assert.Equal(0, code);
        Assert.Contains("A new task has been created/updated.", output);
        // Scheduling the same name again with -m 10 replaces the task, leaving one listed line and
        // one file. 10 minutes is 600 s, which is 6,000,000,000 in 100-nanosecond units.
        Assert.Equal(0, Run("scheduleTask", "-n", "Varasto", "-m", "10").Code);

        (code, output) = Run("listTasks");
        Assert.Equal(0, code);
        Assert.Single(output.Split('\n'), l => l.Contains("\\Watchdog for Varasto"));
        var xml = File.ReadAllText(Directory.GetFiles(tasks).Single());
        Assert.Contains("<Interval>6000000000</Interval>", xml);
        Assert.Contains("serviceStart -n \"Varasto\"", xml);

        (code, output) = Run("removeTask", "-n", "Varasto");
        Assert.Equal(0, code);
        Assert.Contains("Task: Watchdog for Varasto was removed from system", output);
        (code, output) = Run("removeTask", "-n", "Varasto");
        Assert.Equal(1, code);
        Assert.Contains("There is no task with given name: Watchdog for Varasto", output);
        Assert.Contains("Brak zadań.", Run("listTasks").Output);
    }
}
