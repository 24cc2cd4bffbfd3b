/*
 * Gives the error report its snake_case JSON field names for Newtonsoft serialization, sending
 * category and priority as numbers and the no-reaction flag as a boolean.
 */
using Newtonsoft.Json;

namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.MonitorApi
{
    public partial class BladMonitoringuRequest
    {


        [JsonProperty("kategoria")]
        public int Kategoria { get; set; }

        [JsonProperty("nr_instalacji")]
        public string NrInstalacji { get; set; }

        [JsonProperty("priorytet")]
        public int Priorytet { get; set; }

        [JsonProperty("komunikat")]
        public string Komunikat { get; set; }

        [JsonProperty("nie_wymagana_reakcja")]
        public bool NieWymaganaReakcja { get; set; }

        [JsonProperty("tresc")]
        public string Tresc { get; set; }
    }

}
