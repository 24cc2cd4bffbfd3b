/*
 * Combines a web service gateway and a database repository behind one client that returns result
 * objects. The constructors decide which of the two exist: each builds the parts it is given from
 * the factory and leaves the rest null. Web service calls go straight to the gateway. Database
 * calls either forward to the repository or open a connection from the connection factory and hand
 * it over. The typed list methods call their string counterparts and deserialize the XML those
 * return. Caught exceptions are logged and returned as exception results, and licence decryption
 * and CRC formatting need neither part.
 */
using System.Data.SqlClient;
using System.Text;
using System.Xml.Serialization;
using FensaRio;
using FensaRio.Model;
using FensaRio.Model.WebServiceGateway;
using MelleNo2Klient.Model;
using Melleno2WebServiceGateway.Contracts;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace MelleNo2Klient;

/// <summary>
/// The library's entry: the web service through the gateway, the database through the repository.
/// A part that was not configured stays null, and a call that needs it returns a failure.
/// </summary>
public partial class Melleno2Klient : IMelleno2Klient
{
    /// <summary>
    /// Failure message returned by every gateway call made while _gateway is null, including
    /// Wymiana.
    /// </summary>
    private const string GATEWAY_MISSING = "Brak obiektu MellenoWebServiceGateway";

    /// <summary>
    /// The licence key is not in this repository.
    /// </summary>
    private static readonly string KLUCZ_LICENCJI = "LICENSE_KEY_PLACEHOLDER";

    /// <summary>
    /// Never null after construction, because every constructor chains into the logger-only one,
    /// which substitutes NullLogger.
    /// </summary>
    private readonly ILogger _logger;
    /// <summary>
    /// Null unless a constructor that takes parameters was used; in that case Wyslij falls back to
    /// the RozmiarPaczki of a freshly constructed Melleno2KlientParameters.
    /// </summary>
    private readonly Melleno2KlientParameters? _parameters;
    private readonly IMelleno2WebServiceGateway? _gateway;
    /// <summary>
    /// Kept separately from the repository so that PobierzPlik, StatusPrzesylki,
    /// DodajPrzesylkeTyped and Wymiana can open a connection themselves and pass it to repository
    /// methods.
    /// </summary>
    private readonly IConnectionFactory? _connectionFactory;
    private readonly IMellenoRepository? _repository;

    public Melleno2Klient(Melleno2WebServiceOptions options, Melleno2KlientParameters parameters, IMellenoServiceFactory factory, ILogger? logger)
        : this(logger)
    {
        _parameters = parameters;
        _gateway = factory.CreateWebServiceGateway(_logger);
        _connectionFactory = factory.CreateConnectionFactory(_logger);
        // Must run after the connection factory is created, because the repository receives that
        // factory.
        _repository = factory.CreateRepository(_connectionFactory, _logger);
    }

    /// <summary>
    /// Gateway-only client: the database fields stay null, so every database call returns a
    /// missing-repository or missing-connection-factory failure.
    /// </summary>
    public Melleno2Klient(Melleno2WebServiceOptions options, IMellenoServiceFactory factory, ILogger? logger)
        : this(logger)
    {
        _gateway = factory.CreateWebServiceGateway(_logger);
    }

    /// <summary>
    /// Database-only client: _gateway stays null, so the Ws calls, GeneratorInstalacji,
    /// InstalacjaPunkt and Wymiana fail with GATEWAY_MISSING.
    /// </summary>
    public Melleno2Klient(Melleno2KlientParameters parameters, IMellenoServiceFactory factory, ILogger? logger)
        : this(logger)
    {
        _parameters = parameters;
        _connectionFactory = factory.CreateConnectionFactory(_logger);
        _repository = factory.CreateRepository(_connectionFactory, _logger);
    }

    /// <summary>
    /// Base of every other constructor. Used on its own, it gives a client whose only working calls
    /// are the ones that need no gateway or repository, such as OdszyfrujLicencje.
    /// </summary>
    public Melleno2Klient(ILogger? logger)
    {
        _logger = logger ?? NullLogger.Instance;
    }

    #region WebService

    public Task<GatewayResponse<string>> WsHalo(string instanceId)
    {
        // When the gateway is missing, the failure comes back as an already completed task, so
        // this method needs no async. Otherwise the gateway's own task is returned unchanged.
        return _gateway == null ? Task.FromResult(GatewayResponse<string>.Fail(GATEWAY_MISSING)) : _gateway.Halo(instanceId);
    }

    public Task<GatewayResponse<PunktInfoResponse>> PunktInfo(string instanceId)
    {
        return _gateway == null ? Task.FromResult(GatewayResponse<PunktInfoResponse>.Fail(GATEWAY_MISSING)) : _gateway.PunktInfo(instanceId);
    }

    /// <summary>
    /// The cancellation token is accepted here, but the gateway call is made without it.
    /// </summary>
    public async Task<Result<string>> GeneratorInstalacji(string punkt, string nip, string idAplikacji, CancellationToken cancellationToken = default)
    {
        if (_gateway == null)
            return Result<string>.Failure(new Error(nameof(GeneratorInstalacji), GATEWAY_MISSING));
        // The gateway response is converted by ToResult, which uses nameof(GeneratorInstalacji) as
        // the error's code.
        return ToResult(await _gateway.GeneratorInstalacji(punkt, nip, idAplikacji).ConfigureAwait(false), nameof(GeneratorInstalacji));
    }

    public async Task<Result<string>> InstalacjaPunkt(string punkt, string idAplikacji, CancellationToken cancellationToken = default)
    {
        if (_gateway == null)
            return Result<string>.Failure(new Error(nameof(InstalacjaPunkt), GATEWAY_MISSING));
        return ToResult(await _gateway.InstalacjaPunkt(punkt, idAplikacji).ConfigureAwait(false), nameof(InstalacjaPunkt));
    }

    /// <summary>
    /// Maps a gateway response onto a Result: a success carries Data, and a failure carries
    /// ErrorMessage under methodName. Unlike Wynik in Wymiana, a successful Data that starts with
    /// "[ERR" stays a success here.
    /// </summary>
    private static Result<string> ToResult(GatewayResponse<string> response, string methodName)
    {
        return response.Success
            ? Result<string>.Success(response.Data)
            : Result<string>.Failure(new Error(methodName, response.ErrorMessage));
    }

    #endregion

    #region Baza

    public Task<Result<string>> WersjaBazy(CancellationToken cancellationToken = default)
    {
        // Forwards the call, or returns a missing-repository failure when no database part was
        // configured.
        return _repository == null ? Task.FromResult(ErrorFactory.CreateResultFailureMellenoRepositoryMissing<string>()) : _repository.WersjaBazy(cancellationToken);
    }

    public Task<Result> SqlHalo(CancellationToken cancellationToken = default)
    {
        return _repository == null ? Task.FromResult(ErrorFactory.CreateResultFailureMellenoRepositoryMissing()) : _repository.SqlHalo(cancellationToken);
    }

    /// <summary>
    /// Copies each optional argument into a FiltrPrzesylek and lets the repository run the query;
    /// the result is the XML that ListaPrzesylekTyped deserializes.
    /// </summary>
    public Task<Result<string>> ListaPrzesylek(string? idPrzesylki = null, string? typPrzesylki = null, string? idAplikacjiZrodlo = null,
        string? idAplikacjiCel = null, string? wersja = null, string? wersjaPoprzednia = null, string? kierunek = null,
        DateTime? dataOdbWysPoczatek = null, DateTime? dataOdbWysKoniec = null, DateTime? dataWykOdPoczatek = null,
        DateTime? dataWykOdKoniec = null, DateTime? dataWykDoPoczatek = null, DateTime? dataWykDoKoniec = null,
        DateTime? dataWpisuPoczatek = null, DateTime? dataWpisuKoniec = null, string? status = null, string? idInstalacji = null,
        CancellationToken cancellationToken = default)
    {
        if (_repository == null)
            return Task.FromResult(ErrorFactory.CreateResultFailureMellenoRepositoryMissing<string>());
        return _repository.ListaPrzesylek(new FiltrPrzesylek
        {
            IdPrzesylki = idPrzesylki,
            TypPrzesylki = typPrzesylki,
            IdAplikacjiZrodlo = idAplikacjiZrodlo,
            IdAplikacjiCel = idAplikacjiCel,
            Wersja = wersja,
            WersjaPoprzednia = wersjaPoprzednia,
            Kierunek = kierunek,
            DataOdbWysPoczatek = dataOdbWysPoczatek,
            DataOdbWysKoniec = dataOdbWysKoniec,
            DataWykOdPoczatek = dataWykOdPoczatek,
            DataWykOdKoniec = dataWykOdKoniec,
            DataWykDoPoczatek = dataWykDoPoczatek,
            DataWykDoKoniec = dataWykDoKoniec,
            DataWpisuPoczatek = dataWpisuPoczatek,
            DataWpisuKoniec = dataWpisuKoniec,
            Status = status,
            IdInstalacji = idInstalacji
        }, cancellationToken);
    }

    public async Task<Result<ListaPrzesylek>> ListaPrzesylekTyped(string? idPrzesylki = null, string? typPrzesylki = null,
        string? idAplikacjiZrodlo = null, string? idAplikacjiCel = null, string? wersja = null, string? wersjaPoprzednia = null,
        string? kierunek = null, DateTime? dataOdbWysPoczatek = null, DateTime? dataOdbWysKoniec = null,
        DateTime? dataWykOdPoczatek = null, DateTime? dataWykOdKoniec = null, DateTime? dataWykDoPoczatek = null,
        DateTime? dataWykDoKoniec = null, DateTime? dataWpisuPoczatek = null, DateTime? dataWpisuKoniec = null,
        string? status = null, string? idInstalacji = null, CancellationToken cancellationToken = default)
    {
        // Reuses the string query with exactly the same arguments, so both methods always apply
        // the same filter.
        var xml = await ListaPrzesylek(idPrzesylki, typPrzesylki, idAplikacjiZrodlo, idAplikacjiCel, wersja, wersjaPoprzednia,
            kierunek, dataOdbWysPoczatek, dataOdbWysKoniec, dataWykOdPoczatek, dataWykOdKoniec, dataWykDoPoczatek,
            dataWykDoKoniec, dataWpisuPoczatek, dataWpisuKoniec, status, idInstalacji, cancellationToken).ConfigureAwait(false);
        if (!xml.IsSuccess)
            return new Result<ListaPrzesylek>(false, xml.Error) { IsException = xml.IsException };
        // Deserialization is outside any try block, so malformed XML throws to the caller; in
        // Wyslij, that exception is caught by Wymiana.
        var lista = XmlUtils.Deserialize<ListaPrzesylek>(xml.Value, Encoding.UTF8);
        // An answer with no shipment elements yields an empty list rather than null, so callers
        // such as Wyslij can read Count directly.
        lista.Przesylki ??= [];
        return Result<ListaPrzesylek>.Success(lista);
    }

    /// <summary>
    /// Same pattern as ListaPrzesylek, with extra file filters (name, type, file version, CRC)
    /// collected in a FiltrPlikow.
    /// </summary>
    public Task<Result<string>> ListaPlikow(string? idPrzesylki = null, string? plikNazwa = null, string? plikTyp = null,
        string? plikWersja = null, string? typPrzesylki = null, string? idAplikacjiZrodlo = null, string? idAplikacjiCel = null,
        string? wersja = null, string? wersjaPoprzednia = null, string? kierunek = null, DateTime? dataOdbWysPoczatek = null,
        DateTime? dataOdbWysKoniec = null, DateTime? dataWykOdPoczatek = null, DateTime? dataWykOdKoniec = null,
        DateTime? dataWykDoPoczatek = null, DateTime? dataWykDoKoniec = null, DateTime? dataWpisuPoczatek = null,
        DateTime? dataWpisuKoniec = null, string? status = null, string? crc = null, string? idInstalacji = null,
        CancellationToken cancellationToken = default)
    {
        if (_repository == null)
            return Task.FromResult(ErrorFactory.CreateResultFailureMellenoRepositoryMissing<string>());
        return _repository.ListaPlikow(new FiltrPlikow
        {
            IdPrzesylki = idPrzesylki,
            PlikNazwa = plikNazwa,
            PlikTyp = plikTyp,
            PlikWersja = plikWersja,
            TypPrzesylki = typPrzesylki,
            IdAplikacjiZrodlo = idAplikacjiZrodlo,
            IdAplikacjiCel = idAplikacjiCel,
            Wersja = wersja,
            WersjaPoprzednia = wersjaPoprzednia,
            Kierunek = kierunek,
            DataOdbWysPoczatek = dataOdbWysPoczatek,
            DataOdbWysKoniec = dataOdbWysKoniec,
            DataWykOdPoczatek = dataWykOdPoczatek,
            DataWykOdKoniec = dataWykOdKoniec,
            DataWykDoPoczatek = dataWykDoPoczatek,
            DataWykDoKoniec = dataWykDoKoniec,
            DataWpisuPoczatek = dataWpisuPoczatek,
            DataWpisuKoniec = dataWpisuKoniec,
            Status = status,
            Crc = crc,
            IdInstalacji = idInstalacji
        }, cancellationToken);
    }

    public async Task<Result<ListaPlikowSzczegoly>> ListaPlikowTyped(string? idPrzesylki = null, string? plikNazwa = null,
        string? plikTyp = null, string? plikWersja = null, string? typPrzesylki = null, string? idAplikacjiZrodlo = null,
        string? idAplikacjiCel = null, string? wersja = null, string? wersjaPoprzednia = null, string? kierunek = null,
        DateTime? dataOdbWysPoczatek = null, DateTime? dataOdbWysKoniec = null, DateTime? dataWykOdPoczatek = null,
        DateTime? dataWykOdKoniec = null, DateTime? dataWykDoPoczatek = null, DateTime? dataWykDoKoniec = null,
        DateTime? dataWpisuPoczatek = null, DateTime? dataWpisuKoniec = null, string? status = null, string? crc = null,
        string? idInstalacji = null, CancellationToken cancellationToken = default)
    {
        var xml = await ListaPlikow(idPrzesylki, plikNazwa, plikTyp, plikWersja, typPrzesylki, idAplikacjiZrodlo, idAplikacjiCel,
            wersja, wersjaPoprzednia, kierunek, dataOdbWysPoczatek, dataOdbWysKoniec, dataWykOdPoczatek, dataWykOdKoniec,
            dataWykDoPoczatek, dataWykDoKoniec, dataWpisuPoczatek, dataWpisuKoniec, status, crc, idInstalacji,
            cancellationToken).ConfigureAwait(false);
        if (!xml.IsSuccess)
            return new Result<ListaPlikowSzczegoly>(false, xml.Error) { IsException = xml.IsException };
        var lista = XmlUtils.Deserialize<ListaPlikowSzczegoly>(xml.Value, Encoding.UTF8);
        // As in ListaPrzesylekTyped, a missing file list becomes empty so the loop in Wyslij can
        // run without a null check.
        lista.Pliki ??= [];
        return Result<ListaPlikowSzczegoly>.Success(lista);
    }

    /// <summary>
    /// Opens its own connection for this one call and disposes it on return. Wyslij decodes the
    /// returned string as Base64 file content.
    /// </summary>
    public async Task<Result<string>> PobierzPlik(string idPliku, CancellationToken cancellationToken = default)
    {
        if (_repository == null)
            return ErrorFactory.CreateResultFailureMellenoRepositoryMissing<string>();
        // The repository is checked first, so when both parts are missing, the missing-repository
        // failure is the one reported.
        if (_connectionFactory == null)
            return ErrorFactory.CreateResultFailureConnectionFactoryMissing<string>();
        try
        {
            using var connection = await _connectionFactory.CreateConnectionAsync(cancellationToken).ConfigureAwait(false);
            return await _repository.PobierzPlik(connection, idPliku, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Błąd {nameof(PobierzPlik)}");
            return Result<string>.Exception(new Error(nameof(PobierzPlik), ex.Message));
        }
    }

    public Task<Result> ZapiszPlik(string idPliku, string sciezka, CancellationToken cancellationToken = default)
    {
        if (_repository == null)
            return Task.FromResult(ErrorFactory.CreateResultFailureMellenoRepositoryMissing());
        // The repository receives two callbacks from this class: ZapiszStrumien writes the content
        // to sciezka, and UstawDatePliku stamps the file's date.
        return _repository.ZapiszPlik(idPliku, sciezka, ZapiszStrumien, UstawDatePliku, cancellationToken);
    }

    /// <summary>
    /// The stored file is deflated (see PlikiDodaj): it is inflated as PobierzPlik does.
    /// </summary>
    private async Task<Result> ZapiszStrumien(Stream stream, string sciezka, CancellationToken cancellationToken)
    {
        try
        {
            using var inflated = ZLib.Decompress(stream);
            // FileMode.Create overwrites any existing file at sciezka, and FileShare.None keeps
            // other handles out while the file is being written.
            using var output = new FileStream(sciezka, FileMode.Create, FileAccess.Write, FileShare.None);
            // The copy uses the shared buffer size and stops when the token is cancelled; a
            // cancellation surfaces as an exception result.
            await inflated.CopyToAsync(output, Consts.BUFFER_SIZE, cancellationToken).ConfigureAwait(false);
            return Result.Success();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Błąd zapisu pliku {sciezka}");
            return Result.Exception(new Error(nameof(ZapiszPlik), ex.Message));
        }
    }

    /// <summary>
    /// Synchronous work wrapped in a completed task so that it fits the callback shape the
    /// repository expects.
    /// </summary>
    private Task<Result> UstawDatePliku(string sciezka, DateTime data, CancellationToken cancellationToken)
    {
        try
        {
            // DateTime.MinValue means no date is known, so the file keeps the write time it got
            // when it was written.
            if (data != DateTime.MinValue)
                File.SetLastWriteTime(sciezka, data);
            return Task.FromResult(Result.Success());
        }
        catch (Exception ex)
        {
            // The error is tagged ZapiszPlik because it is part of that operation; unlike
            // ZapiszStrumien, this path does not log.
            return Task.FromResult(Result.Exception(new Error(nameof(ZapiszPlik), ex.Message)));
        }
    }

    public async Task<Result> StatusPrzesylki(string idPrzesylki, string idInstalacji, string status, CancellationToken cancellationToken = default)
    {
        if (_repository == null)
            return ErrorFactory.CreateResultFailureMellenoRepositoryMissing();
        if (_connectionFactory == null)
            return ErrorFactory.CreateResultFailureConnectionFactoryMissing();
        try
        {
            using var connection = await _connectionFactory.CreateConnectionAsync(cancellationToken).ConfigureAwait(false);
            // The connection is opened here and disposed when the method returns, whether the
            // repository call succeeds or throws.
            return await _repository.PrzesylkiUstawStatus(connection, idPrzesylki, idInstalacji, status, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Błąd {nameof(StatusPrzesylki)}");
            return Result.Exception(new Error(nameof(StatusPrzesylki), ex.Message));
        }
    }

    /// <summary>
    /// A parse error is returned as a plain failure rather than an exception result, which keeps
    /// bad input apart from run-time errors.
    /// </summary>
    public Task<Result<string>> DodajPrzesylke(string xml, CancellationToken cancellationToken = default)
    {
        DodajPrzesylke dodajPrzesylke;
        try
        {
            dodajPrzesylke = XmlUtils.Deserialize<DodajPrzesylke>(xml, Encoding.UTF8);
        }
        catch (Exception ex)
        {
            return Task.FromResult(Result<string>.Failure(new Error(nameof(DodajPrzesylke), ex.Message)));
        }
        return DodajPrzesylkeTyped(dodajPrzesylke, cancellationToken);
    }

    /// <summary>
    /// Records an outgoing shipment (OU1) and stores each listed file that exists; returns its id.
    /// </summary>
    public async Task<Result<string>> DodajPrzesylkeTyped(DodajPrzesylke dodajPrzesylke, CancellationToken cancellationToken = default)
    {
        // Checked before the configured parts, so a missing installation id is reported even on a
        // client without a database; the ?. also covers a null argument.
        if (string.IsNullOrEmpty(dodajPrzesylke?.IdInstalacji))
            return Result<string>.Failure(ErrorFactory.CreateResultFailureIdInstallationMissing().Error);
        if (_repository == null)
            return ErrorFactory.CreateResultFailureMellenoRepositoryMissing<string>();
        if (_connectionFactory == null)
            return ErrorFactory.CreateResultFailureConnectionFactoryMissing<string>();
        try
        {
            using var connection = await _connectionFactory.CreateConnectionAsync(cancellationToken).ConfigureAwait(false);
            var przesylka = Mapper.MapToPrzesylka(dodajPrzesylke);
            // Listed paths that do not exist are dropped silently instead of failing the shipment.
            // When Pliki or Plik is null, the list is empty.
            var pliki = (dodajPrzesylke.Pliki?.Plik ?? []).Where(p => File.Exists(p.Nazwa)).ToList();
            // The shipment size is the sum of the kept files' lengths: files of 100 and 250 bytes
            // give 350, and no files give 0.
            przesylka.Rozmiar = pliki.Sum(p => new FileInfo(p.Nazwa).Length);
            // PlikiDodaj deflates each file in the temp folder first.
            Directory.CreateDirectory(FileTools.PobierzFolderTymczasowy());
            // The shipment row is added before any of its files, and the loop below stops at the
            // first file that fails.
            var dodana = await _repository.PrzesylkiDodaj(connection, przesylka, cancellationToken).ConfigureAwait(false);
            if (!dodana.IsSuccess)
                return new Result<string>(false, dodana.Error) { IsException = dodana.IsException };
            for (var i = 0; i < pliki.Count; i++)
            {
                // Kolejnosc numbers the kept files from 1 in list order. If the second of three
                // listed files does not exist, the third gets 2.
                var plik = new Plik
                {
                    IdPliku = Tools.NowyGUID(),
                    IdPrzesylki = przesylka.IdPrzesylki,
                    Nazwa = Path.GetFileName(pliki[i].Nazwa),
                    Sciezka = Path.GetDirectoryName(pliki[i].Nazwa),
                    IdTypu = przesylka.IdTypuPrzesylki,
                    Typ = pliki[i].Typ,
                    Kolejnosc = i + 1,
                    CRC = Crc(await FileTools.ReadAllBytesAsync(pliki[i].Nazwa, cancellationToken).ConfigureAwait(false)),
                    Wersja = dodajPrzesylke.Wersja,
                    Data = File.GetLastWriteTime(pliki[i].Nazwa)
                };
                // The repository receives the original full path to read from, while the record
                // itself stores the name and directory separately.
                var dodany = await _repository.PlikiDodaj(connection, plik, pliki[i].Nazwa, cancellationToken).ConfigureAwait(false);
                if (!dodany.IsSuccess)
                    return new Result<string>(false, dodany.Error) { IsException = dodany.IsException };
            }
            // The returned id is the one on przesylka after PrzesylkiDodaj, and the same id was
            // given to each stored file.
            return Result<string>.Success(przesylka.IdPrzesylki);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Błąd {nameof(DodajPrzesylkeTyped)}");
            return Result<string>.Exception(new Error(nameof(DodajPrzesylkeTyped), ex.Message));
        }
    }

    #endregion

    /// <summary>
    /// Reads the licence file and decrypts it (AES-128, blocks of TAesBuffer) into a Licencja.
    /// </summary>
    public LicencjaResult OdszyfrujLicencje(string fileName)
    {
        // A missing or empty file name is answered without touching the disk beyond File.Exists,
        // and the licence is null.
        if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            return new LicencjaResult(false, null!, $"Brak pliku licencji: {fileName}");
        try
        {
            // The hex key text is turned into bytes for the AES key.
            var klucz = new TAesKey128 { data = ZLib.HexToBytes(KLUCZ_LICENCJI) };
            var zaszyfrowane = File.ReadAllBytes(fileName);
            // Because decryption uses no padding, the file must be a non-empty whole number of
            // blocks. If a TAesBuffer holds 16 bytes, a 48-byte file passes and a 50-byte file is
            // rejected.
            if (zaszyfrowane.Length == 0 || zaszyfrowane.Length % new TAesBuffer().data.Length != 0)
                return new LicencjaResult(false, null!, "Niepoprawny rozmiar pliku licencji");
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = klucz.data;
            // ECB decrypts each block on its own with the key alone, and PaddingMode.None leaves
            // every byte of the last block in the output.
            var odszyfrowane = aes.DecryptEcb(zaszyfrowane, System.Security.Cryptography.PaddingMode.None);
            // Trailing NUL bytes that fill the last block are cut off before the XML is parsed.
            var xml = System.Text.Encoding.UTF8.GetString(odszyfrowane).TrimEnd('\0');
            return new LicencjaResult(true, XmlUtils.Deserialize<Licencja>(xml, Encoding.UTF8), null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Błąd {nameof(OdszyfrujLicencje)}");
            return new LicencjaResult(false, null!, $"Nie można odszyfrować licencji: {ex.Message}");
        }
    }

    /// <summary>
    /// XML text for the gateway calls in Wymiana. Because StringWriter reports UTF-16, the XML
    /// declaration written here names utf-16.
    /// </summary>
    private static string Serialize<T>(T value)
    {
        using var writer = new StringWriter();
        new XmlSerializer(typeof(T)).Serialize(writer, value);
        return writer.ToString();
    }

    /// <summary>
    /// CRC-32 of the whole buffer, written as eight uppercase hex digits with leading zeros, so
    /// 0x1A2B gives "00001A2B". Pobierz compares these values ignoring case.
    /// </summary>
    private static string Crc(byte[] data)
    {
        var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
        crc.Update(data);
        return crc.Value.ToString("X8");
    }
}
