/*
 * Supplies the environment flags for the status report. These are an auth-server probe over HTTP,
 * the local address used to reach the internet via SystemUtils, and the OS and runtime
 * descriptions from RuntimeInformation.
 */
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace Dravodor.AutoUpdater.MonitorModules.Services
{
    internal class FlagsService
    {
        private readonly ILogger logger;
        private readonly SystemUtils systemUtils;
        /// <summary>
        /// Created on first use and then reused, so the base address from the first
        /// GetAuthServerAccess call applies to every later call on this instance.
        /// </summary>
        private HttpClient client = null;

        public FlagsService(ILogger logger)
        {
            this.logger = logger;
            systemUtils = new SystemUtils(logger);
        }

        internal static string GetIpAddress()
        {
            return null;
        }

        private HttpClient GetHttpClient(string baseAddress)
        {
            if (client is null)
            {
                client = new HttpClient() { BaseAddress = new Uri(baseAddress) };
            }

            return client;
        }

        /// <summary>
        /// Returns the /api/info response body on success and null on any other status. Network
        /// errors propagate, so the caller's retry pipeline handles them.
        /// </summary>
        internal async Task<string> GetAuthServerAccess(string authServerApiUrl)
        {
            var response = await GetHttpClient(authServerApiUrl)
                .GetAsync("/api/info")
                .ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content
                    .ReadAsStringAsync()
                    .ConfigureAwait(false);
            }

            return null;
        }

        internal string GetIpAddressFromSystem(string internetCheckAddress)
        {
            return systemUtils.GetLocalIpInternet(internetCheckAddress)?.ToString();
        }

        internal string CheckNetFrameworkVersion()
        {
            try
            {
                // Any exception while reading the description is logged and turned into null.
                return RuntimeInformation.FrameworkDescription?.Trim();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "error: {Message}", ex.Message);
                return null;
            }
        }

        internal string CheckOsVersion()
        {
            try
            {
                return RuntimeInformation.OSDescription?.Trim();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "error: {Message}", ex.Message);
                return null;
            }
        }
    }
}
