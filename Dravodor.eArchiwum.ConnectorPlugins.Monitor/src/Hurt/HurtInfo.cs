namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.Hurt
{
    /// <summary>
    /// Information about hurt system. Could be used to identify the installation and company.
    /// </summary>
    public class HurtInfo
    {
        /// <summary>
        /// NIP - tax number of the company.
        /// </summary>
        public string Nip { get; set; }

        /// <summary>
        /// ID instalacji - identifier of the installation.
        /// </summary>
        public string IdInstalacji { get; set; }

        /// <summary>
        /// PSId - identifier of the PS.
        /// </summary>
        public string PsId { get; set; }
    }
}
