using CommandLine;

namespace Dravodor.VarastoStore.Watchdog
{
  class Program
  {
    static void Main(string[] args)
    {
      // The process exit code is not set from result, so Main returns void and the codes returned
      // by the handlers are lost.
      var result =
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
