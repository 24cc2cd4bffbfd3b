using Dravodor.VarastoStore.PluginInterface;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.MonitorApi
{
    // Used to send data to HURT using Monitor Api
    internal class MonitorApiHelper
    {
        private readonly IVarastoHost host;
        private readonly IVarastoPluginV5 plugin;

        public MonitorApiHelper(IVarastoHost host, IVarastoPluginV5 plugin)
        {
            this.host = host;
            this.plugin = plugin;
        }

        /// <summary>
        /// Creates a new HttpClient with the provided url and API key.
        /// </summary>
        /// <param name="monitorApiUrl">The Monitor API URL.</param>
        /// <param name="apiKey">The API key</param>
        /// <returns>A new <see cref="HttpClient"/> intance.</returns>
        public static HttpClient CreateNewClient(string monitorApiUrl, string apiKey)
        {
            // The base address must be absolute: a null URL throws ArgumentNullException and a
            // relative or malformed one throws UriFormatException. The API key header is sent with
            // every request from this client, and the caller owns and disposes it.
            return new HttpClient
            {
                BaseAddress = new Uri(monitorApiUrl),
                DefaultRequestHeaders =
                {
                    { "X-API-KEY", apiKey }
                }
            };
        }

        /// <summary>
        /// Sends a report to the Monitor API using the provided HttpClient and XML string.
        /// </summary>
        /// <param name="client">The HttpClient instance used to send the request.</param>
        /// <param name="xml">The XML string representing the report.</param>
        /// <returns>True if the operation succeeded, otherwise false.</returns>
        public async Task<bool> SendReportXml(HttpClient client, string xml, CancellationToken cancellationToken)
        {
            // Stays null if the failure happens before a response arrives, so the second log line
            // then shows an empty body.
            string responseContent = null;
            try
            {
                var xmlContent = new StringContent(xml, Encoding.UTF8, "application/xml");

                var response = await client.PostAsync("/api/v1/input-data", xmlContent, cancellationToken);
                // The body is read before the status check so the server's error text is available
                // to the catch block for logging.
                responseContent = await response.Content.ReadAsStringAsync();
                response.EnsureSuccessStatusCode();

                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including cancellation, is logged and turned into false, so this
                // method does not throw to its caller.
                host.LogError(plugin, "Error sending report to Monitor API: "+ex.Message, ex);
                host.LogError(plugin, "Response content: " + responseContent, null);

                return false;
            }
        }

        /// <summary>
        /// Sends error info to the Monitor API using the provided HttpClient and error details.
        /// </summary>
        /// <param name="client">The HttpClient instance used to send the request.</param>
        /// <param name="request">The <see cref="BladMonitoringuRequest"/> with the details of the error to be sent.</param>
        /// <returns>True if the operation succeeded, otherwise false.</returns>
        public async Task<bool> SendErrorInfo(HttpClient client, BladMonitoringuRequest request, CancellationToken cancellationToken)
        {
            string responseContent = null;
            try
            {
                // The JSON field names come from the JsonProperty attributes on the request, not
                // from the C# property names.
                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("/api/v1/monitoring/add-blad-monitoringu", content, cancellationToken).ConfigureAwait(false);
                responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception ex)
            {
                host.LogError(plugin, "Error sending error info to Monitor API: " + ex.Message, ex);
                host.LogError(plugin, "Response content: " + responseContent, null);
                return false;
            }
        }
    }
}
