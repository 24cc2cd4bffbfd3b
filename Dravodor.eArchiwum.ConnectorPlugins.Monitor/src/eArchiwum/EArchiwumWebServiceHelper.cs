using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService;
using Dravodor.VarastoStore.PluginInterface;
using Polly;

namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwum
{
    /// <summary>
    /// Wrapper for eArchiwum web service.
    /// Created to allow public interface for plugin.
    /// </summary>
    internal class EArchiwumWebServiceHelper
    {
        private readonly IVarastoHost host;
        private readonly IVarastoPluginV5 plugin;

        public EArchiwumWebServiceHelper(IVarastoHost host, IVarastoPluginV5 plugin)
        {
            this.host = host;
            this.plugin = plugin;
        }

        /// <summary>
        /// Create new client
        /// </summary>
        /// <param name="eArchiwumServiceUrl">url to eArchiwum service</param>
        /// <returns>Returns new client.</returns>
        public static eArchiwum_WS_PublicSoapClient CreateNewClient(string eArchiwumServiceUrl)
        {
            // An https address gets transport security; security mode None accepts only http
            // addresses.
            var binding =
               new System.ServiceModel.BasicHttpBinding
               {
                   Security = 
                   {
                        Mode = eArchiwumServiceUrl.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None
                   }
               };

            // The caller owns the client and must close or abort it.
            var client = new eArchiwum_WS_PublicSoapClient(binding: binding, remoteAddress: new EndpointAddress(eArchiwumServiceUrl));

            return client;
        }


        /// <summary>
        /// Connects to eArchiwum using the provided client and credentials.
        /// Prepares an XML request compatible with Mailing Polityki Bezpieczeństwa
        /// </summary>
        /// <param name="client">eArchiwum client.</param>
        /// <param name="parametryLogowania">eArchiwum credentials.</param>
        /// <param name="timestamp">Data after which we do not take actions into account.</param>
        /// <returns>XML compatible with Mailing Polityki Bezpieczeństwa</returns>
        public async Task<ReportResult> GetReportForMonitorApi(eArchiwum_WS_PublicSoapClient client, ParametryLogowaniaWS parametryLogowania, string timestamp, int methodVersion, CancellationToken cancellationToken)
        {
            // The request is built outside the try, so serialization errors reach the caller
            // instead of becoming a failed ReportResult.
            string request = PrepareeArchiwumXmlRequest(timestamp, methodVersion);
            try
            {
                // Credentials travel in the SOAP header and the request XML in the body.
                // The generated call takes no token, so cancellation stops the wait for its reply.
                var response = await client.PublicWykonajAsync(parametryLogowania, request).WaitAsync(cancellationToken);

                // An empty or whitespace-only reply counts as a failure, not as an empty report.
                if (!string.IsNullOrWhiteSpace(response.PublicWykonajResult))
                {
                    return new ReportResult { Success = true, Xml = response.PublicWykonajResult };
                }
                return new ReportResult { Success = false, ErrorMessage = "Missing XML report data" };
            }
            catch (FaultException ex)
            {
                // Faults returned by the service are handled here; transport errors and timeouts
                // fall through to the general handler.
                host.LogError(plugin, "eArchiwum error response: " + ex.Message, ex);
                return new ReportResult { Success = false, ErrorMessage = "eArchiwum error response: " + ex.Message };
            }
            catch (Exception ex)
            {
                host.LogError(plugin, "eArchiwum failed", ex);
                return new ReportResult { Success = false, ErrorMessage = "eArchiwum failed: " + ex.Message };
            }
        }

        /// <summary>
        /// Prepares XML request compaitble with eArchiwum API
        /// with a timestamp to filter the actions.
        /// </summary>
        /// <param name="timestamp">Timestamp of the event occurrence.</param>
        /// <returns>An XML string representing the request.</returns>
        private string PrepareeArchiwumXmlRequest(string timestamp, int methodVersion)
        {
            var request = new Metoda
            {
                NazwaMetody = "PublicConnectorZwrocInfo",
                Wersja = methodVersion,
                Parametry = new MetodaParametr[0] // Start with an empty array
            };

            // The timestamp is passed through unchanged. When it is blank no filter is sent and
            // Parametry serializes as an empty element.
            if (!string.IsNullOrWhiteSpace(timestamp))
            {
                var parametry = request.Parametry.ToList();
                parametry.Add(new MetodaParametr
                {
                    Nazwa = "Timestamp",
                    Wartosc = timestamp
                });
                request.Parametry = parametry.ToArray();
            }

            // Example result:
            // <Metoda><NazwaMetody>PublicConnectorZwrocInfo</NazwaMetody><Wersja>1</Wersja><Parametry><Parametr><Nazwa>Timestamp</Nazwa><Wartosc>...</Wartosc></Parametr></Parametry></Metoda>.
            return SerializeToXml(request);
        }

        public static string SerializeToXml<T>(T toSerialize)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));

            var settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = true, // Removes <?xml version="1.0" encoding="utf-16"?>
                Indent = false,            // No pretty printing
            };

            var namespaces = new XmlSerializerNamespaces();
            // Mapping an empty prefix suppresses the xmlns:xsi and xmlns:xsd attributes on the
            // root element.
            namespaces.Add(string.Empty, string.Empty);

            using (var sw = new StringWriter())
            using (var writer = XmlWriter.Create(sw, settings))
            {
                xmlSerializer.Serialize(writer, toSerialize, namespaces);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Malformed XML or an unexpected root element throws InvalidOperationException.
        /// </summary>
        public static T Deserialize<T>(string xmlString)
        {
            var serializer = new XmlSerializer(typeof(T));

            using (var reader = new StringReader(xmlString))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

    }
}
