using CommandLine;

namespace Dravodor.VarastoStore.Watchdog
{
  class Program
  {
    static int Main(string[] args)
    {
      // The handler's code becomes the process exit code, so scripts and the scheduler see a
      // failure.
      return
        Parser.Default.ParseArguments<StartService, ScheduleTaskService, ListTasksService, RemoveTaskService>(args)
        .MapResult(
        (StartService opts) => StartService.RunWindowsService(opts),
        (ScheduleTaskService opts) => ScheduleTaskService.RunSchedulerService(opts),
        (ListTasksService opts) => ListTasksService.RunListTasksService(opts),
        (RemoveTaskService opts) => RemoveTaskService.RunRemoveTaskService(opts),
        errs => 1);
    }
  }
}
