using CommandLine;
using Dravodor.VarastoStore.Watchdog;

namespace Mono.Tests;

/// <summary>The watchdog's verbs, parsed as Main parses them, against the service and task stand-ins.</summary>
public class WatchdogTests
{
    private readonly string services = Path.Combine(Path.GetTempPath(), "watchdog-" + Guid.NewGuid(), "services");
    private readonly string tasks;

    public WatchdogTests()
    {
        tasks = Path.Combine(Path.GetDirectoryName(services)!, "tasks");
        Directory.CreateDirectory(services);
        Environment.SetEnvironmentVariable("STANDIN_SERVICES_DIR", services);
        Environment.SetEnvironmentVariable("STANDIN_TASKS_DIR", tasks);
        if (Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") == null)
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetDirectoryName(services)!, "eventlog"));
    }

    private static (int Code, string Output) Run(params string[] args)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            var code = Parser.Default.ParseArguments<StartService, ScheduleTaskService, ListTasksService, RemoveTaskService>(args)
                .MapResult(
                    (StartService opts) => StartService.RunWindowsService(opts),
                    (ScheduleTaskService opts) => ScheduleTaskService.RunSchedulerService(opts),
                    (ListTasksService opts) => ListTasksService.RunListTasksService(opts),
                    (RemoveTaskService opts) => RemoveTaskService.RunRemoveTaskService(opts),
                    errs => 1);
            return (code, output.ToString());
        }
        finally
        {
            Console.SetOut(console);
        }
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
