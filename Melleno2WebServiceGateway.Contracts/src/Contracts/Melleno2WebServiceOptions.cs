namespace Melleno2WebServiceGateway.Contracts
{
    /// <summary>
    /// Holds the values passed to IMelleno2WebServiceGateway.Initialize.
    /// </summary>
    public class Melleno2WebServiceOptions
    {
        public string User { get; set; }
        public string Pass { get; set; }
        public string Url { get; set; }
    }
}
