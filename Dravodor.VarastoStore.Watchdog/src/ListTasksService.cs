/*
 * Lists the Windows Task Scheduler tasks whose registration source equals the watchdog's source
 * string, searching the root folder and every subfolder recursively. The matches become Item rows,
 * which are copied into a two-dimensional string array and printed as a fixed-width table. When
 * nothing matches, a short message is printed instead. It returns 0 on success and 1 if
 * enumeration throws.
 */
using CommandLine;
using Microsoft.Win32.TaskScheduler;
using System.Collections.Generic;
using System.Linq;

namespace Dravodor.VarastoStore.Watchdog
{
  [Verb("listTasks", HelpText = "Listing all tasks of the Source: Dravodor.VarastoStore.WatchDog")]
  public class ListTasksService
  {
    public static int RunListTasksService(ListTasksService opts)
    {
      return EnumAllTasks();
    }

    static int EnumAllTasks()
    {
      try
      {

        // EnumFolderTasks is lazy, so the scheduler is read during Count() and again in
        // DisplayTasks. Both reads sit inside this try, so their failures are caught too.
        var tasks = EnumFolderTasks(TaskService.Instance.RootFolder);
        // This guard matters because ConvertListTo2DArray throws on an empty list.
        if (tasks != null && tasks.Count() > 0)
        {
          DisplayTasks(tasks);
        }
        else
        {
          System.Console.WriteLine($"Brak zadań.");

        }
        return 0;
      }
      catch (System.Exception ex)
      {
        System.Console.WriteLine("Error enumerating tasks: " + ex.Message);
        return 1;
      }   
    }

    private static IEnumerable<Task> EnumFolderTasks(TaskFolder fld)
    {
      // The null-conditional chain yields null for tasks that lack a definition, registration info
      // or source, so "== true" skips them. The match is exact and case-sensitive.
      foreach (Task task in fld.Tasks.Where(t => t.Definition?.RegistrationInfo?.Source?.Equals("Dravodor.VarastoStore.WatchDog") == true))
        yield return task;
      foreach (TaskFolder subfld in fld.SubFolders)
        foreach (Task subTask in EnumFolderTasks(subfld))
          yield return subTask;
    }

    private static void DisplayTasks(IEnumerable<Task> tasks)
    {
      string[] headers = new string[] { "Name", "LastTaskResult", "LastRunTime", "IsActive" };

      string[,] table = ConvertListTo2DArray(tasks
          .Select(t => new Item{Name = t.Path, LastTaskResult = t.LastTaskResult.ToString(), LastRunTime = t.LastRunTime.ToString(), IsActive = t.IsActive ? "Yes" : "No"})
          .ToList());

      System.Console.WriteLine(new string('-', 110));
      // The widths are 2+50+3+16+3+21+3+10+2 = 110, which matches the dashed rules. Longer values
      // are not cut, so they push a row past the rule.
      System.Console.WriteLine(string.Format("| {0,-50} | {1,-16} | {2,-21} | {3,-10} |", headers[0], headers[1], headers[2], headers[3]));
      System.Console.WriteLine(new string('-', 110));
      for (int i = 0; i < table.GetLength(0); i++)
      {
        string[] row = new string[] { table[i, 0], table[i, 1], table[i, 2], table[i, 3] };
        System.Console.WriteLine(string.Format("| {0,-50} | {1,-16} | {2,-21} | {3,-10} |", row[0], row[1], row[2], row[3]));
      }
      System.Console.WriteLine(new string('-', 110));
    }

    private static string[,] ConvertListTo2DArray(List<Item> list)
    {
      if (list == null || list.Count == 0)
      {
        // DisplayTasks never triggers this, because EnumAllTasks checks for at least one task
        // first.
        throw new System.ArgumentException("List cannot be null or empty.");
      }

      int rows = list.Count;
      int columns = 4;
      string[,] array = new string[rows, columns];

      for (int i = 0; i < rows; i++)
      {
        array[i, 0] = list[i].Name;
        array[i, 1] = list[i].LastTaskResult;
        array[i, 2] = list[i].LastRunTime;
        array[i, 3] = list[i].IsActive;
      }
      return array;
    }
  }
  public class Item
  {
    public string Name { get; set; }
    public string LastTaskResult { get; set; }
    public string LastRunTime { get; set; }
    public string IsActive { get; set; }
  }

}
