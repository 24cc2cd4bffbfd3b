/*
 * Runs one exchange cycle for an installation over a single database connection and a single FTP
 * service, both disposed when the cycle ends. The steps run one after another in fixed order, each
 * working through the repository and, where needed, the gateway or FTP. A failure in a step is not
 * thrown: Sprawdz logs it, adds it to a shared error list and tells the caller whether to
 * continue, so later items and later steps still run. Wynik turns gateway answers into results
 * first, treating error text in the data as a failure. Only an exception ends the cycle early.
 */
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using FensaRio;
using FensaRio.Model;
using MelleNo2Klient.Ftp;
using MelleNo2Klient.Model;
using Melleno2WebServiceGateway.Contracts;
using Melleno2WebServiceGateway.MellenoModel;
using Microsoft.Extensions.Logging;

namespace MelleNo2Klient;

/// <summary>
/// The exchange of one installation: receive what the service lists for it, expire, fetch and join,
/// report package statuses, send what DodajPrzesylke recorded.
/// </summary>
public partial class Melleno2Klient
{
    /// <summary>
    /// Direction codes: O marks shipments received from the service and W marks shipments being
    /// sent; they are stored in Kierunek and used as list filters.
    /// </summary>
    private const string KIERUNEK_ODBIOR = "O";
    private const string KIERUNEK_WYSYLKA = "W";
    /// <summary>
    /// Status that DodajPrzesylkeTyped's shipments carry and that Wyslij uses as its filter to find
    /// what to send.
    /// </summary>
    private const string STATUS_DO_WYSLANIA = "OU1";
    /// <summary>
    /// Status given in Odbierz to each shipment listed by ListaPrzesylek.
    /// </summary>
    private const string STATUS_DO_POBRANIA = "WPP";
    /// <summary>
    /// Name of the XML file, holding every file of the shipment, that Wyslij places in the zip.
    /// </summary>
    private const string PLIK_PRZESYLKI = "przesylka.xml";
    /// <summary>
    /// 24-hour clock with second precision and no time zone; used for every date sent in a package
    /// announcement.
    /// </summary>
    private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// The preconditions are checked in this order: installation id, repository, connection
    /// factory, gateway. The first one missing is the failure returned.
    /// </summary>
    public async Task<Result> Wymiana(string idInstalacji, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrEmpty(idInstalacji))
            return ErrorFactory.CreateResultFailureIdInstallationMissing();
        if (_repository == null)
            return ErrorFactory.CreateResultFailureMellenoRepositoryMissing();
        if (_connectionFactory == null)
            return ErrorFactory.CreateResultFailureConnectionFactoryMissing();
        if (_gateway == null)
            return Result.Failure(new Error(nameof(Wymiana), GATEWAY_MISSING));
        // Shared by every step through Sprawdz; each entry has the form "krok: message".
        var bledy = new List<string>();
        try
        {
            using var connection = await _connectionFactory.CreateConnectionAsync(cancellationToken).ConfigureAwait(false);
            // await using disposes the FTP service asynchronously at the end of the try, including
            // when a step throws.
            await using var ftp = new FtpService(_logger);
            // When the installation is not found, it is added with its id passed for both
            // arguments. A failure here is recorded, but the cycle goes on.
            if (!(await _repository.InstalacjeJest(connection, idInstalacji, cancellationToken).ConfigureAwait(false)).IsSuccess)
                Sprawdz(await _repository.InstalacjeDodajPopraw(idInstalacji, idInstalacji, cancellationToken).ConfigureAwait(false), "Instalacja", bledy);

            // The steps share one connection and run strictly in sequence; none of them returns a
            // value, because their failures go into bledy.
            await Odbierz(connection, idInstalacji, bledy, cancellationToken).ConfigureAwait(false);
            await Przeterminuj(connection, idInstalacji, bledy, cancellationToken).ConfigureAwait(false);
            await Pobierz(connection, ftp, idInstalacji, bledy, cancellationToken).ConfigureAwait(false);
            await Scal(connection, idInstalacji, bledy, cancellationToken).ConfigureAwait(false);
            await WyslijStatusy(connection, idInstalacji, bledy, cancellationToken).ConfigureAwait(false);
            await Wyslij(connection, ftp, idInstalacji, bledy, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Błąd {nameof(Wymiana)}");
            return Result.Exception(new Error(nameof(Wymiana), ex.Message));
        }
        // With two recorded failures, the returned error holds both "krok: message" entries on
        // separate lines.
        return bledy.Count == 0 ? Result.Success() : Result.Failure(new Error(nameof(Wymiana), string.Join(Environment.NewLine, bledy)));
    }

    /// <summary>
    /// Returns IsSuccess so that callers can chain checks with &amp;&amp; and skip dependent work.
    /// A failure is logged and added to bledy before false is returned.
    /// </summary>
    private bool Sprawdz(ResultBase result, string krok, List<string> bledy)
    {
        if (result.IsSuccess)
            return true;
        _logger.LogError("Wymiana, {Krok}: {Blad}", krok, result.Error.ToFormattedMessage());
        bledy.Add($"{krok}: {result.Error.ToFormattedMessage()}");
        return false;
    }

    /// <summary>
    /// The service answers its own errors as text such as "[ERR_ID]": those are failures too.
    /// </summary>
    private static Result<string> Wynik(FensaRio.Model.WebServiceGateway.GatewayResponse<string> response, string krok)
    {
        // A failed response gives ErrorMessage followed by Errors, joined with spaces and with
        // duplicates removed. ErrorMessage "timeout" with Errors ["timeout", "x"] gives "timeout
        // x".
        if (!response.Success)
            return Result<string>.Failure(new Error(krok, string.Join(" ", new[] { response.ErrorMessage }.Concat(response.Errors).Distinct())));
        // The check is ordinal and case-sensitive. Null Data on a successful response stays a
        // success with a null value.
        return response.Data?.StartsWith("[ERR", StringComparison.Ordinal) == true
            ? Result<string>.Failure(new Error(krok, response.Data))
            : Result<string>.Success(response.Data);
    }

    /// <summary>
    /// Records the packages that the service lists for the installation: shipment, PDI, package.
    /// </summary>
    private async Task Odbierz(SqlConnection connection, string idInstalacji, List<string> bledy, CancellationToken cancellationToken)
    {
        // Asks the service which packages it lists for the installation, passing an empty second
        // argument. The step name used in errors is the gateway method's name.
        var lista = Wynik(await _gateway!.ListaPlikow(idInstalacji, string.Empty).ConfigureAwait(false), nameof(_gateway.ListaPlikow));
        // An empty or whitespace answer means there is nothing to receive and is not treated as an
        // error.
        if (!Sprawdz(lista, nameof(_gateway.ListaPlikow), bledy) || string.IsNullOrWhiteSpace(lista.Value))
            return;
        // A null Paczka array gives no iterations. Malformed XML throws, and Wymiana's catch then
        // ends the whole cycle.
        foreach (var paczka in XmlUtils.Deserialize<Paczki>(lista.Value, Encoding.UTF8).Paczka ?? [])
        {
            // One shipment record is built per package entry. The service's date strings are
            // parsed by Tools.StringToDateTime, and DataWpisu is the local time of receipt.
            var przesylka = new Przesylka
            {
                IdPrzesylki = paczka.IdPrzesylki,
                IdInstalacji = idInstalacji,
                IdTypuPrzesylki = paczka.IdTypuPrzesylki,
                TypPrzesylki = paczka.TypPrzesylki,
                IdAplikacjiZrodlo = paczka.IdAplikacjiZrodlo,
                IdAplikacjiCel = paczka.IdAplikacjiCel,
                DataWpisu = DateTime.Now,
                Wersja = paczka.Wersja,
                WersjaPop = paczka.WersjaPop,
                Nazwa = paczka.Przesylka,
                Opis = paczka.Opis,
                Kierunek = KIERUNEK_ODBIOR,
                DataOdbWys = Tools.StringToDateTime(paczka.DataOdbWys),
                DataWykOd = Tools.StringToDateTime(paczka.DataWykOd),
                DataWykDo = Tools.StringToDateTime(paczka.DataWykDo),
                IloscPaczek = paczka.IloscPaczek,
                Rozmiar = paczka.Rozmiar,
                Status = PrzesylkaStatus.InformacjaPobrana,
                Usuwanie = Tools.StringToBool(paczka.Usuwanie),
                Automat = Tools.StringToBool(paczka.Automat),
                Priorytet = paczka.Priorytet
            };
            var krok = $"Odbiór paczki {paczka.IdPaczki}";
            // Each step here runs only if the previous one succeeded: the PDI is added only after
            // the shipment, and the package only after both. All three share the same step name.
            if (Sprawdz(await _repository!.PrzesylkiDodaj(connection, przesylka, cancellationToken).ConfigureAwait(false), krok, bledy)
                && Sprawdz(await _repository.PDIDodaj(connection, paczka.IdPrzesylki, idInstalacji, PrzesylkaStatus.InformacjaPobrana, cancellationToken).ConfigureAwait(false), krok, bledy))
            {
                Sprawdz(await _repository.PaczkiDodaj(connection, new Paczka
                {
                    IdPaczki = paczka.IdPaczki,
                    IdPrzesylki = paczka.IdPrzesylki,
                    IdInstalacji = idInstalacji,
                    FtpSciezka = paczka.FtpSciezka,
                    FtpUzytkownik = paczka.FtpUzytkownik,
                    FtpHaslo = paczka.FtpHaslo,
                    CRC = paczka.Crc,
                    Status = PrzesylkaStatus.InformacjaPobrana
                }, cancellationToken).ConfigureAwait(false), krok, bledy);
            }
        }
        // Announced shipments go to fetching; their PDI stays INP until they are ready for use.
        var nowe = await _repository!.ListaPrzesylek(connection, idInstalacji, cancellationToken).ConfigureAwait(false);
        // Each shipment returned gets the WPP status. A failure for one shipment is recorded and
        // the loop continues with the next.
        if (Sprawdz(nowe, "Lista nowych przesyłek", bledy))
            foreach (var idPrzesylki in nowe.Value)
                Sprawdz(await _repository.PrzesylkiUstawStatus(connection, idPrzesylki, STATUS_DO_POBRANIA, cancellationToken).ConfigureAwait(false), $"Przesyłka {idPrzesylki}", bledy);
    }

    private async Task Przeterminuj(SqlConnection connection, string idInstalacji, List<string> bledy, CancellationToken cancellationToken)
    {
        // Runs PrzeterminowanaPrzesylka on each id the repository lists as expired; one failing id
        // does not stop the others.
        var przeterminowane = await _repository!.ListaPrzesylekPrzeterminowanych(connection, idInstalacji, cancellationToken).ConfigureAwait(false);
        if (Sprawdz(przeterminowane, "Lista przesyłek przeterminowanych", bledy))
            foreach (var idPrzesylki in przeterminowane.Value)
                Sprawdz(await _repository.PrzeterminowanaPrzesylka(connection, idPrzesylki, cancellationToken).ConfigureAwait(false), $"Przeterminowanie {idPrzesylki}", bledy);
    }

    /// <summary>
    /// Downloads the packages still to fetch into the shipment's temp folder and checks their CRC.
    /// </summary>
    private async Task Pobierz(SqlConnection connection, FtpService ftp, string idInstalacji, List<string> bledy, CancellationToken cancellationToken)
    {
        // When the list itself fails, the step ends; a failure for one shipment further down only
        // skips that shipment.
        var doPobrania = await _repository!.ListaPrzesylekDoPobrania(connection, idInstalacji, cancellationToken).ConfigureAwait(false);
        if (!Sprawdz(doPobrania, "Lista przesyłek do pobrania", bledy))
            return;
        foreach (var idPrzesylki in doPobrania.Value)
        {
            // Lists only received packages (direction O) of this shipment for this installation.
            var paczki = await _repository.ListaPaczek(connection, idInstalacji, KIERUNEK_ODBIOR, idPrzesylki, cancellationToken).ConfigureAwait(false);
            if (!Sprawdz(paczki, $"Lista paczek {idPrzesylki}", bledy))
                continue;
            var folder = FileTools.PobierzFolderTymczasowyPrzesylki(idPrzesylki);
            // The per-shipment temp folder is created if needed, and anything already in it is
            // kept; Scal later reads the .part files from it.
            Directory.CreateDirectory(folder);
            foreach (var paczka in paczki.Value)
            {
                var krok = $"Pobieranie paczki {paczka.IdPaczki}";
                // FtpSciezka must be an absolute URI. Any other value throws here, and the
                // exception ends the whole cycle through Wymiana's catch.
                var adres = new Uri(paczka.FtpSciezka);
                var plik = Path.Combine(folder, Path.GetFileName(adres.AbsolutePath));
                // The recorded time covers the download, the CRC check and the status update,
                // because the elapsed value is read only after them.
                var stoper = Stopwatch.StartNew();
                // The remote path is unescaped, so %20 becomes a space, and the host is passed on
                // its own together with the package's FTP credentials.
                if (!Sprawdz(await ftp.DownloadFileAsync(new FtpOperation(plik, Uri.UnescapeDataString(adres.AbsolutePath), adres.Host,
                        paczka.FtpUzytkownik, paczka.FtpHaslo), cancellationToken).ConfigureAwait(false), krok, bledy))
                    continue;
                // The check is case-insensitive because Crc writes uppercase hex. A mismatching
                // file is deleted so that Scal does not count it as a part.
                if (!string.Equals(Crc(await FileTools.ReadAllBytesAsync(plik, cancellationToken).ConfigureAwait(false)), paczka.CRC, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(plik);
                    Sprawdz(Result.Failure(new Error(krok, "Niezgodna suma kontrolna CRC")), krok, bledy);
                    continue;
                }
                // The download time is stored only if the package was first marked as downloaded.
                if (Sprawdz(await _repository.PaczkiUstawStatus(connection, paczka.IdPaczki, PrzesylkaStatus.Pobrana, cancellationToken).ConfigureAwait(false), krok, bledy))
                    Sprawdz(await _repository.PaczkiZapiszCzasPobierania(connection, paczka.IdPaczki, stoper.ElapsedMilliseconds, cancellationToken).ConfigureAwait(false), krok, bledy);
            }
            // Runs for each listed shipment after its package loop, even when some of its packages
            // failed.
            Sprawdz(await _repository.WszystkiePaczkiPrzesylki(connection, idPrzesylki, cancellationToken).ConfigureAwait(false), $"Przesyłka {idPrzesylki}", bledy);
        }
    }

    /// <summary>
    /// Joins the packages of each fully fetched shipment, unzips it and stores its files; the
    /// shipment is then ready for use (DOW) for the installation.
    /// </summary>
    private async Task Scal(SqlConnection connection, string idInstalacji, List<string> bledy, CancellationToken cancellationToken)
    {
        // The list query is not filtered by installation, but the status set after joining does
        // use idInstalacji.
        var doScalenia = await _repository!.ListaPrzesylekDoScalenia(connection, cancellationToken).ConfigureAwait(false);
        if (!Sprawdz(doScalenia, "Lista przesyłek do scalenia", bledy))
            return;
        foreach (var przesylka in doScalenia.Value)
        {
            var krok = $"Scalanie przesyłki {przesylka.IdPrzesylki}";
            var folder = FileTools.PobierzFolderTymczasowyPrzesylki(przesylka.IdPrzesylki);
            // Parts are sorted ordinally, which keeps the numeric order for three-digit suffixes:
            // _009 comes before _010. A missing folder gives no parts.
            var czesci = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.part").OrderBy(f => f, StringComparer.Ordinal).ToList() : [];
            // With fewer parts than IloscPaczek, for example 2 of 3, the shipment is skipped and
            // its downloaded parts stay in the folder.
            if (czesci.Count < przesylka.IloscPaczek)
            {
                Sprawdz(Result.Failure(new Error(krok, $"Brak paczek ({czesci.Count} z {przesylka.IloscPaczek})")), krok, bledy);
                continue;
            }
            var zip = Path.Combine(folder, "przesylka.zip");
            // The parts are joined byte for byte in sorted order. FileMode.Create replaces a
            // przesylka.zip left by an earlier attempt, and the *.part filter never picks up that
            // zip.
            using (var wyjscie = new FileStream(zip, FileMode.Create))
                foreach (var czesc in czesci)
                    using (var wejscie = File.OpenRead(czesc))
                        await wejscie.CopyToAsync(wyjscie, Consts.BUFFER_SIZE, cancellationToken).ConfigureAwait(false);
            // UnzipAll returns the shipment XML; an empty string marks the unpacking as failed.
            var xml = ZLib.UnzipAll(zip, Path.Combine(folder, "rozpakowane"));
            if (string.IsNullOrEmpty(xml))
            {
                Sprawdz(Result.Failure(new Error(krok, "Nie można rozpakować przesyłki")), krok, bledy);
                continue;
            }
            var zapisane = true;
            // Each file's content is written to a random name in the shipment folder because
            // PlikiDodaj takes a path. The file is also re-tagged with the local shipment id.
            foreach (var plik in XmlUtils.Deserialize<ListaPlikow>(xml, Encoding.UTF8).Pliki ?? [])
            {
                var sciezka = Path.Combine(folder, Path.GetRandomFileName());
                await FileTools.WriteAllBytesAsync(sciezka, plik.Content ?? [], cancellationToken).ConfigureAwait(false);
                plik.IdPrzesylki = przesylka.IdPrzesylki;
                // &= lets every file be attempted while remembering whether any of them failed.
                zapisane &= Sprawdz(await _repository.PlikiDodaj(connection, plik, sciezka, cancellationToken).ConfigureAwait(false), krok, bledy);
            }
            // The shipment becomes ready for use only if all its files were stored. The folder is
            // deleted only after that status is set, so a failure leaves the parts for inspection.
            if (zapisane && Sprawdz(await _repository.PrzesylkiUstawStatus(connection, przesylka.IdPrzesylki, idInstalacji, PrzesylkaStatus.DoWykorzystania, cancellationToken).ConfigureAwait(false), krok, bledy))
                Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Reports the package statuses not yet reported, then marks them reported.
    /// </summary>
    private async Task WyslijStatusy(SqlConnection connection, string idInstalacji, List<string> bledy, CancellationToken cancellationToken)
    {
        var statusy = await _repository!.PaczkiWysylkaStatusowLista(connection, cancellationToken).ConfigureAwait(false);
        // An empty list ends the step without calling the gateway.
        if (!Sprawdz(statusy, "Lista statusów", bledy) || statusy.Value.Count == 0)
            return;
        // All pending statuses are sent in one call. Only when the service accepts them is each
        // package marked as reported, one by one.
        var wyslane = Wynik(await _gateway!.ZmianaStatusow(idInstalacji, Serialize(statusy.Value)).ConfigureAwait(false), nameof(_gateway.ZmianaStatusow));
        if (Sprawdz(wyslane, nameof(_gateway.ZmianaStatusow), bledy))
            foreach (var status in statusy.Value)
                Sprawdz(await _repository.PaczkiUstawStatusMelleNo(connection, status.IdPaczki, cancellationToken).ConfigureAwait(false), nameof(_gateway.ZmianaStatusow), bledy);
    }

    /// <summary>
    /// Sends the shipments recorded for sending (OU1): the files as one XML, zipped, cut into
    /// packages of RozmiarPaczki bytes, uploaded to the FTP place the service gives and announced.
    /// </summary>
    private async Task Wyslij(SqlConnection connection, FtpService ftp, string idInstalacji, List<string> bledy, CancellationToken cancellationToken)
    {
        // Uses the public typed list, so the database filter is direction W with status OU1. The
        // list opens its own connection rather than using the one passed in.
        var doWyslania = await ListaPrzesylekTyped(kierunek: KIERUNEK_WYSYLKA, status: STATUS_DO_WYSLANIA, cancellationToken: cancellationToken).ConfigureAwait(false);
        if (!Sprawdz(doWyslania, "Lista przesyłek do wysłania", bledy) || doWyslania.Value.Przesylki.Count == 0)
            return;
        // One FTP address is fetched per cycle and used for every shipment sent in it.
        var adres = Wynik(await _gateway!.AdresFTP(idInstalacji).ConfigureAwait(false), nameof(_gateway.AdresFTP));
        if (!Sprawdz(adres, nameof(_gateway.AdresFTP), bledy))
            return;
        var ftpDane = XmlUtils.Deserialize<DaneFTP>(adres.Value, Encoding.UTF8);
        foreach (var przesylka in doWyslania.Value.Przesylki)
        {
            var krok = $"Wysyłanie przesyłki {przesylka.IdPrzesylki}";
            var pliki = await ListaPlikowTyped(idPrzesylki: przesylka.IdPrzesylki, cancellationToken: cancellationToken).ConfigureAwait(false);
            if (!Sprawdz(pliki, krok, bledy))
                continue;
            var lista = new ListaPlikow { Pliki = [] };
            // Each file's content comes from PobierzPlik, which opens a connection per file, and
            // is decoded from Base64. The first failure stops this shipment's file loop.
            foreach (var plik in pliki.Value.Pliki)
            {
                var tresc = await PobierzPlik(plik.IdPliku, cancellationToken).ConfigureAwait(false);
                if (!Sprawdz(tresc, krok, bledy))
                    break;
                var bajty = Convert.FromBase64String(tresc.Value);
                lista.Pliki.Add(new Plik
                {
                    IdPliku = plik.IdPliku, IdPrzesylki = plik.IdPrzesylki, Nazwa = plik.Nazwa, Sciezka = plik.Sciezka,
                    IdTypu = plik.IdTypu, Typ = plik.Typ, Kolejnosc = plik.Kolejnosc, CRC = plik.CRC, Data = plik.DataPliku,
                    Rozmiar = bajty.Length, Content = bajty
                });
            }
            // A shorter list means some file could not be read, so the shipment is skipped and
            // none of its data is sent.
            if (lista.Pliki.Count != pliki.Value.Pliki.Count)
                continue;

            var folder = FileTools.PobierzFolderTymczasowyPrzesylki(przesylka.IdPrzesylki);
            var folderPlikow = Path.Combine(folder, "pliki");
            Directory.CreateDirectory(folderPlikow);
            // The single XML holding every file with its content is the only thing in the pliki
            // folder, and that folder is what gets zipped.
            await FileTools.WriteAllTextAsync(Path.Combine(folderPlikow, PLIK_PRZESYLKI), Serialize(lista), cancellationToken).ConfigureAwait(false);
            var zip = Path.Combine(folder, "przesylka.zip");
            if (!ZLib.ZipFolder(folderPlikow, zip))
            {
                Sprawdz(Result.Failure(new Error(krok, "Nie można spakować przesyłki")), krok, bledy);
                continue;
            }
            var dane = await FileTools.ReadAllBytesAsync(zip, cancellationToken).ConfigureAwait(false);
            // A configured size is used only when it is positive; otherwise the default from a new
            // Melleno2KlientParameters applies.
            var rozmiarPaczki = _parameters?.RozmiarPaczki > 0 ? _parameters.RozmiarPaczki : new Melleno2KlientParameters().RozmiarPaczki;
            // Ceiling division: 2500 bytes with a package size of 1000 gives (2500 + 999) / 1000 =
            // 3 packages. Math.Max makes an empty zip still one package.
            var iloscPaczek = Math.Max(1, (dane.Length + rozmiarPaczki - 1) / rozmiarPaczki);
            var zapowiedz = new List<PaczkiPaczka>();
            for (var i = 0; i < iloscPaczek; i++)
            {
                // Slices the zip in order; with 2500 bytes and size 1000, the parts hold 1000,
                // 1000 and 500 bytes.
                var czesc = dane.Skip(i * rozmiarPaczki).Take(rozmiarPaczki).ToArray();
                // The shipment id with its braces trimmed, followed by the 1-based package number
                // in three digits: id "{X}" gives X_001.part, X_002.part and so on.
                var nazwa = $"{przesylka.IdPrzesylki.Trim('{', '}')}_{i + 1:D3}.part";
                var lokalnie = Path.Combine(folder, nazwa);
                await FileTools.WriteAllBytesAsync(lokalnie, czesc, cancellationToken).ConfigureAwait(false);
                // The remote path joins the service path, without any trailing slash, to the part
                // name; a null Path gives "/X_001.part".
                var zdalnie = $"{ftpDane.Path?.TrimEnd('/')}/{nazwa}";
                if (!Sprawdz(await ftp.UploadFileAsync(new FtpOperation(lokalnie, zdalnie, ftpDane.Host, ftpDane.User, ftpDane.Pass), cancellationToken).ConfigureAwait(false), krok, bledy))
                    break;
                var paczka = new Paczka
                {
                    IdPaczki = Tools.NowyGUID(),
                    IdPrzesylki = przesylka.IdPrzesylki,
                    IdInstalacji = idInstalacji,
                    FtpSciezka = $"ftp://{ftpDane.Host}{(zdalnie.StartsWith('/') ? "" : "/")}{zdalnie}",
                    FtpUzytkownik = ftpDane.User,
                    FtpHaslo = ftpDane.Pass,
                    CRC = Crc(czesc),
                    Status = PrzesylkaStatus.WprowadzonaDoWysylki
                };
                // The package is recorded locally before it is announced. A failure stops the
                // shipment, and the check below then skips the announcement.
                if (!Sprawdz(await _repository!.PaczkiDodaj(connection, paczka, cancellationToken).ConfigureAwait(false), krok, bledy))
                    break;
                // Each announcement entry repeats the shipment's metadata. Rozmiar is the size of
                // the whole zip and IloscPaczek is the total package count, not values for this
                // single part.
                zapowiedz.Add(new PaczkiPaczka
                {
                    IdPaczki = paczka.IdPaczki, IdPrzesylki = przesylka.IdPrzesylki, IdInstalacji = idInstalacji,
                    FtpSciezka = paczka.FtpSciezka, FtpUzytkownik = paczka.FtpUzytkownik, FtpHaslo = paczka.FtpHaslo, Crc = paczka.CRC,
                    IdTypuPrzesylki = przesylka.IdTypuPrzesylki, TypPrzesylki = przesylka.TypPrzesylki,
                    IdAplikacjiZrodlo = przesylka.IdAplikacjiZrodlo, IdAplikacjiCel = przesylka.IdAplikacjiCel,
                    DataWpisu = przesylka.DataWpisu.ToString(DATE_FORMAT), Przesylka = przesylka.Nazwa, Opis = przesylka.Opis,
                    Kierunek = KIERUNEK_WYSYLKA, DataOdbWys = Data(przesylka.DataOdbWys), DataWykOd = Data(przesylka.DataWykOd),
                    DataWykDo = Data(przesylka.DataWykDo), Rozmiar = (uint)dane.Length, IloscPaczek = (ushort)iloscPaczek,
                    Wersja = przesylka.Wersja, WersjaPop = przesylka.WersjaPop, Usuwanie = Tools.BoolToString(przesylka.Usuwanie),
                    Automat = Tools.BoolToString(przesylka.Automat), Priorytet = (ushort)przesylka.Priorytet
                });
            }
            // The shipment is announced only if every package was uploaded and recorded.
            if (zapowiedz.Count != iloscPaczek)
                continue;
            // All packages of the shipment are announced in one call. The PDI is added only after
            // the service accepts them, and the temp folder is removed only after both succeed.
            var zapowiedziane = Wynik(await _gateway.NowePliki(idInstalacji, Serialize(new Paczki { Paczka = zapowiedz.ToArray() })).ConfigureAwait(false), nameof(_gateway.NowePliki));
            if (Sprawdz(zapowiedziane, nameof(_gateway.NowePliki), bledy)
                && Sprawdz(await _repository!.PDIDodaj(connection, przesylka.IdPrzesylki, idInstalacji, PrzesylkaStatus.WprowadzonaDoWysylki, cancellationToken).ConfigureAwait(false), krok, bledy))
                Directory.Delete(folder, true);
        }
        // Runs once after the loop, even if some shipments failed, but not when the step returned
        // early because the list was empty or no FTP address could be obtained.
        Sprawdz(await _repository!.PrzesylkiZatwierdzWyslane(connection, cancellationToken).ConfigureAwait(false), "Zatwierdzenie wysłanych", bledy);
    }

    /// <summary>
    /// DateTime.MinValue is sent as an empty string; any other date uses DATE_FORMAT.
    /// </summary>
    private static string Data(DateTime data) => data == DateTime.MinValue ? string.Empty : data.ToString(DATE_FORMAT);
}
