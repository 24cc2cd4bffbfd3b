/*
 * Collects a status report for the updater host and posts it as JSON to a monitoring API. Execute
 * drives the flow: GetParameters resolves the file paths, GetVersionStatusesForPaths reads each
 * file's version, GetLogErrors scans the previous day's service log, and GetFlags gathers
 * environment flags through FlagsService. SendMonitorStatus then posts the assembled MonitorStatus
 * with an API key that GetApiKey decrypts via HybridDecryption. Each async step is blocked on
 * before the next starts, so they run strictly in that order. One retry pipeline, built in the
 * constructor, wraps both the auth-server probe and the final POST.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Diagnostics;
using Dravodor.AutoUpdater.Interface;
using Dravodor.AutoUpdater.MonitorModules.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using System.Reflection;
using System.Resources;
using System.Globalization;
using Dravodor.AutoUpdater.MonitorModules.Properties;

namespace Dravodor.AutoUpdater.MonitorModules
{
    public sealed class AutoUpdaterStatusMonitorModule : ModuleAbstract
    {
        private const string AUTOUPDATER_EXE_FILE = @"Dravodor.AutoUpdater.WinService.exe";
        private const string AUTHSERVER_ACCESS_FLAG_NAME = "AuthServerAccess";
        private const string IP_ADDRESS_FLAG_NAME = "IpAddress";
        private const string OS_VERSION_FLAG_NAME = "OsVersion";
        private const string NET_FRAMEWORK_VERSION_FLAG_NAME = "NetFrameworkVersion";

        /// <summary>
        /// Shared by GetFlags and SendMonitorStatus, so both calls follow the same retry policy.
        /// </summary>
        private readonly ResiliencePipeline sendPipeline;
        private readonly FlagsService flagsService;

        public AutoUpdaterStatusMonitorModule()
        {
            ResiliencePipelineBuilder builder = new();

            // Up to three retries after the first try, with a constant ten-second delay. A call
            // that keeps failing runs four times and waits about thirty seconds before the last
            // exception reaches the caller.
            RetryStrategyOptions options = new()
            {
                MaxRetryAttempts = 3,
                Delay = TimeSpan.FromSeconds(10),
                ShouldHandle = (result) => new ValueTask<bool>(result.Outcome.Exception != null),
                OnRetry = (args) =>
                {
                    logger.LogError(args.Outcome.Exception, "Log error on retry");
                    return default;
                }
            };

            sendPipeline = builder.AddRetry(options).Build();
            flagsService = new FlagsService(logger);
        }

        /// <summary>
        /// Returns true whenever it completes. A failure that outlasts the retries in GetFlags or
        /// SendMonitorStatus propagates as an exception, and then no report is sent. Version and
        /// log problems never abort the run, because those steps turn exceptions into report
        /// entries.
        /// </summary>
        public override bool Execute(string jsonParams, string propertyContext = null)
        {
            var moduleParameters = GetParameters(jsonParams);

            var versionStatuses = GetVersionStatusesForPaths(moduleParameters.Paths);

            // Scans the log of the previous local calendar day rather than today's file.
            var logFileErrors = GetLogErrors(DateTime.Now.Date.AddDays(-1)).ConfigureAwait(false).GetAwaiter().GetResult();

            var flags = GetFlags(moduleParameters.AuthServerApiUrl, moduleParameters.InternetCheckAddress).ConfigureAwait(false).GetAwaiter().GetResult();

            var monitorStatus = new MonitorStatus
            {
                VersionStatuses = versionStatuses,
                LogErrors = logFileErrors,
                InstanceId = Host.GetProperty<string>("Melleno.InstanceId"),
                PsId = Host.GetProperty<string>("Melleno.PS_ID"),
                SystemName = moduleParameters.SystemName,
                Flags = flags
            };

            // The key is decrypted on every run, just before sending. If the private key resource
            // is missing, GetApiKey yields null and that value is still passed on.
            SendMonitorStatus(moduleParameters.MonitorApiUrl, GetApiKey(moduleParameters.EncryptedMonitorApiKey), monitorStatus).ConfigureAwait(false).GetAwaiter().GetResult();

            return true;
        }

        /// <summary>
        /// Takes the encrypted key from the parameters, or from the embedded ApiKey string resource
        /// when none was given. It then decrypts it with the private key text read from an embedded
        /// resource.
        /// </summary>
        private static string GetApiKey(string encryptedMonitorApiKeyFromParameters)
        {
            string privateKeyFromFile = null;

            var thisAssembly = typeof(AutoUpdaterStatusMonitorModule).Assembly;

            var resourceManager = new ResourceManager("Dravodor.AutoUpdater.MonitorModules.Properties.Resources", thisAssembly);

            if (encryptedMonitorApiKeyFromParameters == null)
            {
                encryptedMonitorApiKeyFromParameters = resourceManager.GetString("ApiKey");
            }

            // A missing private key resource ends the method with null before any decryption is
            // tried.
            using (var pemStream = thisAssembly.GetManifestResourceStream("Dravodor.AutoUpdater.MonitorModules.private.pem"))
            {
                if (pemStream == null)
                {
                    return null;
                }

                using (StreamReader reader = new(pemStream, System.Text.Encoding.UTF8))
                {
                    privateKeyFromFile = reader.ReadToEnd();
                }
            }

            // The resource text is not parsed as PEM: HybridDecryption Base64-decodes it and
            // imports it as a CSP key blob, and malformed input throws from there.
            return HybridDecryption.Decrypt(encryptedMonitorApiKeyFromParameters, privateKeyFromFile);
        }

        private async Task SendMonitorStatus(string monitorApiUrl, string apiKey, MonitorStatus monitorStatus)
        {
            // Each attempt calls SendMonitorStatusInternal afresh, so a retried POST gets a new
            // client and new content.
            await sendPipeline.ExecuteAsync(async token => await SendMonitorStatusInternal(monitorApiUrl, apiKey, monitorStatus));
        }

        private async Task SendMonitorStatusInternal(string monitorApiUrl, string apiKey, MonitorStatus monitorStatus)
        {
            using HttpClient client = new() { BaseAddress = new Uri(monitorApiUrl) };
            client.DefaultRequestHeaders.Add("X-API-KEY", apiKey);

            var jsonContent = JsonConvert.SerializeObject(monitorStatus);
            using HttpContent httpContent = new StringContent(jsonContent, System.Text.Encoding.UTF8, "application/json");
            // The path starts with a slash, so it replaces any path in monitorApiUrl; only the
            // scheme, host and port are kept.
            var response = await client.PostAsync("/api/v1/autoupdater-monitoring", httpContent);

            if (!response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                logger.LogError("Response status code {0}. Content {1}", response.StatusCode, responseContent);

                // Throws after logging the body, so the retry pipeline treats a non-success status
                // as a failure and tries again.
                response.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Reads the service's daily log for the given date from a Logs folder under the current
        /// directory. It counts lines marked ERROR and keeps the last one. A count of -1 means the
        /// file was missing or could not be read, and LastErrorMessage then holds the reason.
        /// </summary>
        private async Task<LogFileErrors> GetLogErrors(DateTime date)
        {
            try
            {
                var logFileName = Path.GetFullPath(Path.Combine("Logs", $"Dravodor.AutoUpdater.WinService-{date:yyyyMMdd}.log"));

                if (File.Exists(logFileName))
                {
                    int errorLineCount = 0;
                    string lastErrorMessage = null;
                    DateTime? lastErrorDate = null;

                    // FileShare.Read allows other readers only. If another process has the file
                    // open for writing, the open throws and the catch below reports it.
                    using (FileStream fileStream = File.Open(logFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using StreamReader reader = new(fileStream);
                        while (await reader.ReadLineAsync() is { } line)
                        {
                            if (line.Contains("|ERROR|"))
                            {
                                lastErrorMessage = line;
                                errorLineCount++;

                                // The timestamp is the text before the first pipe, parsed in the
                                // current culture as local time. If parsing fails, the date of an
                                // earlier error line is kept, so LastErrorDate can belong to a
                                // different line than LastErrorMessage.
                                if(DateTime.TryParse(line.Split(['|'], StringSplitOptions.RemoveEmptyEntries)[0], CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out var parsedDate))
                                {
                                    lastErrorDate = parsedDate;
                                }
                            }
                        }
                    }

                    // LastErrorMessage is null when the file has no error lines, and at most 2000
                    // characters otherwise.
                    return new LogFileErrors
                    {
                        LogDate = date.Date,
                        LogErrorCount = errorLineCount,
                        LastErrorMessage = lastErrorMessage.Truncate(2000),
                        LastErrorDate = lastErrorDate
                    };
                }

                logger.LogWarning("Log file not found");

                // In both failure cases, LastErrorDate falls back to the log date itself.
                return new LogFileErrors()
                {
                    LogDate = date.Date,
                    LogErrorCount = -1,
                    LastErrorMessage = "Log file not found",
                    LastErrorDate = date.Date
                };
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unable to read errors from log file");

                return new LogFileErrors()
                {
                    LogDate = date.Date,
                    LogErrorCount = -1,
                    LastErrorMessage = ex.Message.Truncate(2000),
                    LastErrorDate = date.Date
                };
            }
        }

        /// <summary>
        /// Deserializes the module parameters and makes sure the updater service executable,
        /// resolved against the current directory, is among the paths to check.
        /// </summary>
        private AutoUpdaterStatusMonitorParameters GetParameters(string jsonParams)
        {
            var parameters = DeserializeParameters<AutoUpdaterStatusMonitorParameters>(jsonParams);
            
            var autoUpdaterFullPath = Path.GetFullPath(AUTOUPDATER_EXE_FILE);

            if (parameters == null)
            {
                // With no parameters, every other setting keeps its default, and this path skips
                // SetupVariables.
                return new AutoUpdaterStatusMonitorParameters() { Paths = [autoUpdaterFullPath] };
            }

            // Ensure Autoupdater file exists in the Paths and if not, add it

            if (!parameters.Paths.Any(p => p.Equals(autoUpdaterFullPath, StringComparison.InvariantCultureIgnoreCase)))
            {
                parameters.Paths.Add(autoUpdaterFullPath);
            }

            // The presence check above compares the raw entries, before SetupVariables has
            // replaced any variables in them.
            var resolvedPaths = parameters.Paths.Select(p => SetupVariables(p));

            parameters.Paths = resolvedPaths.ToList();

            return parameters;
        }

        /// <summary>
        /// Produces one entry per input path, in input order: a version, a not-found error or the
        /// exception message. A file without a version resource gives a null Version.
        /// </summary>
        private List<VersionStatus> GetVersionStatusesForPaths(List<string> paths)
        {
            var result = new List<VersionStatus>();

            foreach (var path in paths)
            {
                try
                {
                    var resolvedPath = Path.GetFullPath(path);

                    if (File.Exists(resolvedPath))
                    {
                        var fileVersion = FileVersionInfo.GetVersionInfo(resolvedPath).FileVersion;
                        logger.LogDebug("Path: {Path}, Version: {Version}", resolvedPath, fileVersion);

                        result.Add(new VersionStatus { Path = resolvedPath, Version = fileVersion });
                    }
                    else
                    {
                        logger.LogWarning("File not found at path: {Path}", resolvedPath);
                        result.Add(new VersionStatus { Path = resolvedPath, Error = "File not found" });
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Failed to get version for path: {Path}", path);
                    // The raw path is reported here, since resolving it may be what threw.
                    result.Add(new VersionStatus { Path = path, Error = "Failed to get version for path: " + ex.Message });
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the four flags under fixed keys. Any value may be null, for example when the auth
        /// server answers with a non-success status.
        /// </summary>
        private async Task<Dictionary<string, string>> GetFlags(string authServerApiUrl, string internetCheckAddress)
        {
            var flags = new Dictionary<string, string>();

            // Only this network call goes through the retry pipeline. An exception that outlasts
            // the retries aborts Execute before anything is sent.
            var authServerAccess = await sendPipeline.ExecuteAsync(async token => await flagsService.GetAuthServerAccess(authServerApiUrl).ConfigureAwait(false)).ConfigureAwait(false);
            var ipAddress = flagsService.GetIpAddressFromSystem(internetCheckAddress);
            var osVersion = flagsService.CheckOsVersion();
            var netFrameworkVersion = flagsService.CheckNetFrameworkVersion();

            flags.Add(AUTHSERVER_ACCESS_FLAG_NAME, authServerAccess);
            flags.Add(IP_ADDRESS_FLAG_NAME, ipAddress);
            flags.Add(OS_VERSION_FLAG_NAME, osVersion);
            flags.Add(NET_FRAMEWORK_VERSION_FLAG_NAME, netFrameworkVersion);

            return flags;
        }
    }

    /// <summary>
    /// Settings read from the module's JSON parameters. When EncryptedMonitorApiKey is null, the
    /// embedded key resource is used instead, and GetParameters adds the updater executable to
    /// Paths if it is absent.
    /// </summary>
    public class AutoUpdaterStatusMonitorParameters
    {
        public string MonitorApiUrl { get; set; } = @"https://monitor-api.example";
        public string AuthServerApiUrl { get; set; } = @"https://connect.example";
        public string EncryptedMonitorApiKey { get; set; }
        public string SystemName { get; set; }
        public List<string> Paths { get; set; } = [];
        /// <summary>The address whose route gives the IpAddress flag.</summary>
        public string InternetCheckAddress { get; set; } = SystemUtils.DEFAULT_INTERNET_CHECK_ADDRESS;
    }
}
