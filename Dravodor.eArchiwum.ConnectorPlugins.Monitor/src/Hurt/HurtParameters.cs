namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.Hurt
{
    // These are parameteres needed to call the HURT service
    // Should not be visible to the public interface
    // Credentials are needded to call the web service
    internal class HurtParameters
    {
        /// <summary>
        /// Filled by GetHurtParametersAsync from KONFIG rows; a property stays null when its row is
        /// missing or its value is NULL.
        /// </summary>
        public string EArchiwumWsAddress { get; set; }

        // Username
        public string EArchiwumWsLogin { get; set; }

        // Password
        public string EArchiwumWsHaslo { get; set; }

        // Baza
        public string EArchiwumBaza { get; set; }

        // Serwer
        public string EArchiwumSerwer { get; set; }

        // id firmy kontekstowej
        public string EArchiwumWsFirmaKontekstowaId { get; set; }
    }
}
