using System.Threading.Tasks;
using FensaRio.Model.WebServiceGateway;

namespace Melleno2WebServiceGateway.Contracts {
    public interface IMelleno2WebServiceGateway
    {
        /// <summary>
        /// Reports whether the gateway can be used. Callers should check it before calling the
        /// operations.
        /// </summary>
        bool Enabled { get; }

        /// <summary>
        /// Must be called before any operation, with the same user, password and URL as
        /// Melleno2WebServiceOptions.
        /// </summary>
        void Initialize(string user, string pass, string url);

        /// <summary>
        /// Stan usługi
        /// </summary>
        /// <returns>string</returns>
        Task<GatewayResponse<string>> Halo(string id);

        /// <summary>
        /// Informacje o punkcie nadania
        /// </summary>
        /// <param name="id">string</param>
        /// <returns><see cref="GatewayResponse{PunktInfoResponse}"/></returns>
        Task<GatewayResponse<PunktInfoResponse>> PunktInfo(string id);

        /// <summary>
        /// REST API w atrybucie XML zwraca obiekt PunktyPunkt
        /// </summary>
        Task<GatewayResponse<string>> GeneratorInstalacji(string punkt, string nip, string idAplikacji);

        /// <summary>
        /// The result is returned as a raw string, so callers deserialize it themselves, for
        /// example with XmlUtils.Deserialize.
        /// </summary>
        Task<GatewayResponse<string>> ListaPlikow(string idInstalacji, string idPrzesylki);
        /// <summary>
        /// The xml argument is passed as already-serialized text. Its shape is not checked by this
        /// contract.
        /// </summary>
        Task<GatewayResponse<string>> ZmianaStatusow(string idInstalacji, string xml);
        Task<GatewayResponse<string>> AdresFTP(string idInstalacji);
        Task<GatewayResponse<string>> NowePliki(string idInstalacji, string xml);
        Task<GatewayResponse<string>> InstalacjaPunkt(string punkt, string idAplikacji);
    }

}
