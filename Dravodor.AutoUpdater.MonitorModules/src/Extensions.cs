/*
 * Cuts a string to at most count characters; null and strings already short enough come back
 * unchanged.
 */
namespace Dravodor.AutoUpdater.MonitorModules
{
    public static class Extensions
    {
        public static string Truncate(this string input, int count)
        {
            if (input == null || input.Length <= count)
            {
                return input;
            }

            if (input.Length > count)
            {
                return input.Substring(0, count);
            }

            return input;
        }
    }
}
