using FensaRio;
using FensaRio.Model;
using FensaRio.Model.WebServiceGateway;

namespace MelleNo2Klient
{
    /// <summary>
    /// Interface for the Melleno2: omunikacji sox/IOP wymiennokowej 2.X.
    /// </summary>
    public interface IMelleno2Klient
    {
        // BOOTSTRAP

        /// <summary>
        /// Reads symmetric keys for AES encryption
        /// </summary>
        /// <returns>Loaded melleno2 license</returns>
        LicencjaResult OdszyfrujLicencje(string fileName);

        // GATEWAYS

        Task<GatewayResponse<string>> WsHalo(string instanceId);

        /// <summary>
        /// Returns information about the specific installation point. Activities included in this operation:
        /// 1. instance list creation for the appId: 'WS_PUNKT_INFO' and quieries the DB via melleno_uslugi.SprawdzInstancje
        /// </summary>
        /// <returns>A response containing <see cref="GatewayResponse{T}.Data"/> of type <see cref="PunktInfoResponse"/> and information about a potential error
        /// for which <see cref="GatewayResponse{T}.Success"/> is set to <see langword="false"/>. </returns>
        Task<GatewayResponse<PunktInfoResponse>> PunktInfo(string instanceId);

        /// <summary>
        /// Generates an installation code for a given installation point before retrieving the instanceId
        /// by querying melleno_uslugi.GeneratorInstalacji.
        /// </summary>
        /// <returns>Installation code (a GUID string)</returns>
        Task<Result<string>> GeneratorInstalacji(string punkt, string nip, string idAplikacji, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the version no. of the melleno2 tables
        /// </summary>
        /// <returns>A string containing the version no. of the melleno tables, or null with an error if the no. could not be retrieved</returns>
        Task<Result<string>> WersjaBazy(CancellationToken cancellationToken = default);

        // PACKAGE CLASS

        /// <summary>
        /// Checks if it can write to the database
        /// </summary>
        /// <returns>Result indicating success or an error message</returns>
        Task<Result> SqlHalo(CancellationToken cancellationToken = default);

        /// <summary>Generates a list of packages matching the filter condition</summary>
        /// <param name="idPrzesylki">Package ID</param>
        /// <param name="typPrzesylki">Package type ID</param>
        /// <param name="idAplikacjiZrodlo">Source application ID</param>
        /// <param name="idAplikacjiCel">Target application ID</param>
        /// <param name="wersja">Number of package version</param>
        /// <param name="wersjaPoprzednia">Number of the previous package version</param>
        /// <param name="kierunek">Package direction </param>
        /// <param name="dataOdbWysPoczatek">Initial packaging date after 01.01.1970 00:00:00</param>
        /// <param name="dataOdbWysKoniec">Final packaging date after 01.01.1970 00:00:00</param>
        /// <param name="dataWykOdPoczatek">Initial package validity date after 01.01.1970 00:00:00</param>
        /// <param name="dataWykOdKoniec">Final package validity date after 01.01.1970 00:00:00</param>
        /// <param name="dataWykDoPoczatek">Final package validity date after 01.01.1970 00:00:00</param>
        /// <param name="dataWykDoKoniec">Final package validity date after 01.01.1970 00:00:00</param>
        /// <param name="dataWpisuPoczatek">Initial registration date for the package after 01.01.1970 00:00:00</param>
        /// <param name="dataWpisuKoniec">Final registration date for the package after 01.01.1970 00:00:00</param>
        /// <param name="status">Package status</param>
        /// <param name="idInstalacji">Installation ID</param>
        /// <returns>List of packages</returns>
        [Obsolete("Use ListaPrzesylekTyped instead")]
        Task<Result<string>> ListaPrzesylek
        (
            string? idPrzesylki = null,
            string? typPrzesylki = null,
            string? idAplikacjiZrodlo = null,
            string? idAplikacjiCel = null,
            string? wersja = null,
            string? wersjaPoprzednia = null,
            string? kierunek = null,
            DateTime? dataOdbWysPoczatek = null,
            DateTime? dataOdbWysKoniec = null,
            DateTime? dataWykOdPoczatek = null,
            DateTime? dataWykOdKoniec = null,
            DateTime? dataWykDoPoczatek = null,
            DateTime? dataWykDoKoniec = null,
            DateTime? dataWpisuPoczatek = null,
            DateTime? dataWpisuKoniec = null,
            string? status = null,
            string? idInstalacji = null,
            CancellationToken cancellationToken = default
        );

        /// <summary>
        /// Creates a list of packages matching the filter condition 
        /// </summary>
        /// <returns>
        /// <see cref="Result{TResult}.IsSuccess"/> set to <see langword="true"/> for a successful operation 
        /// and a <see cref="ListaPrzesylek"/> containing the result as a parsed deserialized response of type <see cref="ListaPrzesylek"/>.
        /// </returns>
        Task<Result<ListaPrzesylek>> ListaPrzesylekTyped
        (
            string? idPrzesylki = null,
            string? typPrzesylki = null,
            string? idAplikacjiZrodlo = null,
            string? idAplikacjiCel = null,
            string? wersja = null,
            string? wersjaPoprzednia = null,
            string? kierunek = null,
            DateTime? dataOdbWysPoczatek = null,
            DateTime? dataOdbWysKoniec = null,
            DateTime? dataWykOdPoczatek = null,
            DateTime? dataWykOdKoniec = null,
            DateTime? dataWykDoPoczatek = null,
            DateTime? dataWykDoKoniec = null,
            DateTime? dataWpisuPoczatek = null,
            DateTime? dataWpisuKoniec = null,
            string? status = null,
            string? idInstalacji = null,
            CancellationToken cancellationToken = default
        );

        /// <summary>
        /// Generates a list of files shipped with a package filtered by given parameters
        /// </summary>
        /// <returns>List of files shipped with the package</returns>
        [Obsolete("Use ListaPlikowTyped instead")]
        Task<Result<string>> ListaPlikow
        (
            string? idPrzesylki = null,
            string? plikNazwa = null,
            string? plikTyp = null,
            string? plikWersja = null,
            string? typPrzesylki = null,
            string? idAplikacjiZrodlo = null,
            string? idAplikacjiCel = null,
            string? wersja = null,
            string? wersjaPoprzednia = null,
            string? kierunek = null,
            DateTime? dataOdbWysPoczatek = null,
            DateTime? dataOdbWysKoniec = null,
            DateTime? dataWykOdPoczatek = null,
            DateTime? dataWykOdKoniec = null,
            DateTime? dataWykDoPoczatek = null,
            DateTime? dataWykDoKoniec = null,
            DateTime? dataWpisuPoczatek = null,
            DateTime? dataWpisuKoniec = null,
            string? status = null,
            string? crc = null,
            string? idInstalacji = null,
            CancellationToken cancellationToken = default
        );

        /// <summary>
        /// Creates a list of files shipped with a package filtered by given parameters 
        /// </summary>
        /// <returns>Lista plików wysyłanych w paczce</returns>
        Task<Result<ListaPlikowSzczegoly>> ListaPlikowTyped
        (
            string? idPrzesylki = null,
            string? plikNazwa = null,
            string? plikTyp = null,
            string? plikWersja = null,
            string? typPrzesylki = null,
            string? idAplikacjiZrodlo = null,
            string? idAplikacjiCel = null,
            string? wersja = null,
            string? wersjaPoprzednia = null,
            string? kierunek = null,
            DateTime? dataOdbWysPoczatek = null,
            DateTime? dataOdbWysKoniec = null,
            DateTime? dataWykOdPoczatek = null,
            DateTime? dataWykOdKoniec = null,
            DateTime? dataWykDoPoczatek = null,
            DateTime? dataWykDoKoniec = null,
            DateTime? dataWpisuPoczatek = null,
            DateTime? dataWpisuKoniec = null,
            string? status = null,
            string? crc = null,
            string? idInstalacji = null,
            CancellationToken cancellationToken = default
        );

        /// <summary>
        /// Downloads a file by file GUID
        /// </summary>
        /// <returns>The content of the file with the given file GUID</returns>
        Task<Result<string>> PobierzPlik(string idPliku, CancellationToken cancellationToken = default);

        /// <summary>
        /// Downloads a file by its GUID and save it to a path
        /// </summary>
        /// <returns>The result of the operation</returns>
        Task<Result> ZapiszPlik(string idPliku, string sciezka, CancellationToken cancellationToken = default);

        /// <summary>
        /// Finds new packages addressed to the installation and add it to the outgoing queue
        /// as a record in Melleno{version}.Przesylki.
        /// </summary>
        /// <returns>Operation result without additional informations</returns>
        Task<Result> Wymiana(string idInstalacji, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets some values of the given package(<see cref="DodajPrzesylke.IdInstalacji"/>) 
        /// and adds it to Melleno{version}.Przesylki and added packages to Melleno{version}.Pliki.
        /// </summary>
        /// <returns>DodajPrzesylkeResponse</returns>
        [Obsolete("Use DodajPrzesylkeTyped instead")]
        Task<Result<string>> DodajPrzesylke(string xml, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets some values of the given package(<see cref="DodajPrzesylke.IdInstalacji"/>) 
        /// and adds it to Melleno{version}.Przesylki and added packages to Melleno{version}.Pliki.
        /// </summary>
        Task<Result<string>> DodajPrzesylkeTyped(DodajPrzesylke dodajPrzesylke, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets a package status.
        /// </summary>
        Task<Result> StatusPrzesylki(string idPrzesylki, string idInstalacji, string status, CancellationToken cancellationToken = default);

        /// <summary>
        /// Set the status of packages for the corresponding installation.
        /// </summary>
        Task<Result<string>> InstalacjaPunkt(string punkt, string idAplikacji, CancellationToken cancellationToken = default);
    }
}
