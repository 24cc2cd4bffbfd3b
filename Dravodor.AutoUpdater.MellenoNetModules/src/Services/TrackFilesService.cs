/*
 * Keeps a JSON file that maps file ids to TrackedFileInfo, so callers can tell which files were
 * already saved to disk. A single shared instance is created lazily under a lock. Each public
 * method reads the whole file, drops entries not seen for 14 days, and writes the file back when
 * it changes something. Read and write errors are logged; in that case ShouldSaveFile answers
 * false.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Dravodor.AutoUpdater.MellenoNetModules.Services
{
    internal class TrackFilesService
    {
        private static readonly object _lockObj = new object();
        private static TrackFilesService _instance;
        /// <summary>
        /// A relative path, so it resolves against the process working directory.
        /// </summary>
        private const string TRACKED_FILES_PATH = "TrackedFilesInfo.json";

        private readonly ILogger _logger;
        private readonly string _path;

        public static TrackFilesService GetInstance(ILogger logger, string path = TRACKED_FILES_PATH)
        {
            lock (_lockObj)
            {
                // Only the first call's logger and path are used; later calls get the same
                // instance whatever they pass.
                if (_instance == null)
                {
                    _instance = new TrackFilesService(logger, path);
                }
                return _instance;
            }
        }

        private TrackFilesService(ILogger logger, string path = TRACKED_FILES_PATH)
        {
            this._path = path;
            // A null logger becomes NullLogger, so the log calls need no null checks.
            this._logger = logger ?? NullLogger.Instance;
        }

        /// <summary>
        /// Checks if the fileId was already tracked and saved on disk
        /// </summary>
        public bool ShouldSaveFile(string id)
        {
            try
            {
                EnsureFileExists();

                var fileInfos = GetFilesInfo();
                CleanUpOldEntries(fileInfos);

                // True for unknown ids and for tracked ids not yet saved. Cleanup runs first, so
                // an entry older than 14 days counts as unknown; the cleaned dictionary is not
                // written back here.
                if (!fileInfos.ContainsKey(id) || fileInfos.ContainsKey(id) && !fileInfos[id].SavedOnDisk)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while reading the {0} file", TRACKED_FILES_PATH);
                // Any read or parse error answers false, which tells the caller not to save the
                // file.
                return false;
            }
        }

        private void EnsureFileExists()
        {
            if (!File.Exists(_path))
            {
                // Creates the file holding an empty JSON object, so GetFilesInfo never reads a
                // missing file.
                SaveFilesInfo(new Dictionary<string, TrackedFileInfo>());
            }
        }

        public void AddOrUpdate(TrackedFileInfo trackedFileInfo)
        {
            try
            {
                EnsureFileExists();
                var fileInfos = GetFilesInfo();

                // Only SavedOnDisk and LastSeenInLocalMellenoDb are updated on an existing entry;
                // FileName keeps its first value.
                if (fileInfos.ContainsKey(trackedFileInfo.Id))
                {
                    var fileInfo = fileInfos[trackedFileInfo.Id];
                    fileInfo.SavedOnDisk = trackedFileInfo.SavedOnDisk;
                    fileInfo.LastSeenInLocalMellenoDb = trackedFileInfo.LastSeenInLocalMellenoDb;
                    _logger.LogDebug("Updated tracked file info {0}", trackedFileInfo.Id);
                }
                else
                {
                    fileInfos.Add(trackedFileInfo.Id, trackedFileInfo);
                    _logger.LogDebug("Added tracked file info {0}", trackedFileInfo.Id);
                }

                // Cleanup uses LastSeenInLocalMellenoDb, so an entry just updated with a date
                // older than 14 days is removed in the same call.
                CleanUpOldEntries(fileInfos);
                SaveFilesInfo(fileInfos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to read/write tracked file infos");
            }
        }

        /// <summary>
        /// Has no try/catch, so I/O and JSON errors reach the caller, unlike the other public
        /// methods.
        /// </summary>
        public void CleanUpOldEntries()
        {
            EnsureFileExists();
            var fileInfos = GetFilesInfo();
            CleanUpOldEntries(fileInfos);
            SaveFilesInfo(fileInfos);
        }

        private void CleanUpOldEntries(Dictionary<string, TrackedFileInfo> fileInfos)
        {
            //remove entries after 14 days
            var entriesToRemove = fileInfos.Values.Where(p => p.LastSeenInLocalMellenoDb.AddDays(14) < DateTime.Now).ToList();

            foreach (var trackedFileInfo in entriesToRemove)
            {
                // Removes by the value's Id, which matches its dictionary key for entries added
                // through AddOrUpdate.
                fileInfos.Remove(trackedFileInfo.Id);
            }

            if (entriesToRemove.Any())
            {
                _logger.LogDebug("Removed {0} entries", entriesToRemove.Count());
            }
        }

        private Dictionary<string, TrackedFileInfo> GetFilesInfo()
        {
            var fileContents = File.ReadAllText(_path);
            // Reads and parses the whole file on every call; nothing is cached between calls.
            return JsonSerializer.Deserialize<Dictionary<string, TrackedFileInfo>>(fileContents);
        }

        private void SaveFilesInfo(Dictionary<string, TrackedFileInfo> fileInfos)
        {
            string fileTxt = JsonSerializer.Serialize(fileInfos);
            // Overwrites the whole file each time.
            File.WriteAllText(_path, fileTxt);
        }
    }

    /// <summary>
    /// One tracked entry. Id is also its key in the JSON dictionary, and LastSeenInLocalMellenoDb
    /// drives the 14-day expiry.
    /// </summary>
    public class TrackedFileInfo
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public DateTime LastSeenInLocalMellenoDb { get; set; }
        public bool SavedOnDisk { get; set; }
    }
}
