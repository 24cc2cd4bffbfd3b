/*
 * Carries one report attempt: the XML on success, otherwise an error message.
 */
namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwum
{
    public class ReportResult
    {
        public bool Success { get; set; }

        public string Xml { get; set; }

        public string ErrorMessage { get; set; }
    }
}
