/*
 * Keeps a resume timestamp as a single decimal line in a text file, which the plugin uses through
 * ITimestampService. GetTimestamp returns the stored number and creates the file holding 0 when it
 * is missing. It returns -1 for an empty path, for empty or unparsable content, or for any I/O
 * error. SaveTimestamp overwrites the file and reports failure as false. Both methods log errors
 * through the host, with the plugin as the source, instead of throwing.
 */
using Dravodor.VarastoStore.PluginInterface;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Dravodor.VarastoStore.SendWholesalePlugin
{
    public interface ITimestampService
    {
        Task<long> GetTimestamp(string timestampPath);
        Task<bool> SaveTimestamp(long ts, string timestampPath);
    }

    public class TimestampService : ITimestampService
    {
        private readonly IVarastoHost host;
        private readonly IVarastoPluginV5 plugin;

        public TimestampService(IVarastoPluginV5 plugin, IVarastoHost host)
        {
            this.host = host;
            this.plugin = plugin;
        }

        /// <summary>
        /// Opening with append false makes each call replace the whole file; the folder must
        /// already exist, which GetTimestamp ensures when it creates a new file.
        /// </summary>
        public async Task<bool> SaveTimestamp(long ts, string timestampPath)
        {
            try
            {
                using (StreamWriter outputFile = new StreamWriter(timestampPath, false))
                {
                    await outputFile.WriteLineAsync(ts.ToString()).ConfigureAwait(false);
                    return true;
                }
            }
            catch (Exception ex)
            {
                host.LogError(plugin, "Nie udało się zapisać timestampa.", ex);
                return false;
            }
        }

        public async Task<long> GetTimestamp(string timestampPath)
        {
            // -1 stays the result for an existing file whose content is empty or not a number.
            long timestampTmp = -1;

            try
            {
                if (string.IsNullOrEmpty(timestampPath))
                {
                    return -1;
                }

                if (File.Exists(timestampPath))
                {
                    using (var fs = new FileStream(timestampPath, FileMode.Open, FileAccess.Read))
                    using (var streamReader = new StreamReader(fs, Encoding.UTF8))
                    {
                        string content = await streamReader.ReadToEndAsync().ConfigureAwait(false);

                        if (!string.IsNullOrEmpty(content))
                        {
                            // long.TryParse accepts the trailing newline written by WriteLineAsync
                            // because it allows surrounding whitespace. On failure timestampTmp
                            // keeps -1, the value returned below.
                            if (long.TryParse(content, out var parsed))
                            {
                                return parsed;
                            }
                        }
                    }
                }
                else
                {
                    // A missing file starts from 0 and is created holding 0; if that save fails,
                    // SaveTimestamp logs it but 0 is still returned.
                    timestampTmp = 0;
                    // Path.GetDirectoryName returns an empty string for a bare file name, which
                    // needs no folder created.
                    var directory = Path.GetDirectoryName(timestampPath);
                    if (!string.IsNullOrEmpty(directory))
                        Directory.CreateDirectory(directory);
                    await SaveTimestamp(timestampTmp, timestampPath).ConfigureAwait(false);
                }

                return timestampTmp;
            }
            catch (Exception ex)
            {
                host.LogError(plugin, "Nie udało się odczytać timestampa.", ex);
                return -1;
            }
        }
    }
}
