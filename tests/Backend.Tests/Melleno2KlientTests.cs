/*
 * Integration tests of the Melleno2Klient client against the local web service and the test
 * databases reached through the Sites helper. Sites.Klient builds a client for a named database,
 * and Sites.Zarejestruj registers an installation and returns its id. Melleno2KlientBuilder is
 * used directly to build clients that lack the web service, lack the repository, or carry a wrong
 * password. The class shares its xUnit collection name with MellenoModulesTests, so the two
 * classes run one after the other on the same data.
 */
using FensaRio;
using FensaRio.Model;
using MelleNo2Klient;

namespace Backend.Tests;

[Collection("Melleno2")]
public class Melleno2KlientTests
{
    [Fact]
    public async Task WebServiceCallsAnswerFromTheService()
    {
        var klient = Sites.Klient("Melleno2");
        var aplikacja = Guid.NewGuid().ToString("B");
        // A fresh application GUID per run makes GeneratorInstalacji register a new installation
        // for point P001. The returned id is upper-case and braced, and the calls below use it.
        var id = await klient.GeneratorInstalacji("P001", "1234567890", aplikacja);
        Assert.Matches("^\\{[0-9A-F-]{36}\\}$", id.Value);
        // A registered id answers [OK]. An id that was never registered gets the service's
        // [ERR_ID] code in Data.
        Assert.Equal("[OK]", (await klient.WsHalo(id.Value)).Data);
        Assert.Equal("[ERR_ID]", (await klient.WsHalo("{00000000-0000-0000-0000-000000000000}")).Data);

        var punkt = await klient.PunktInfo(id.Value);
        Assert.True(punkt.Success);
        Assert.Equal("P001", punkt.Data.Punkt);
        Assert.Equal("Hurtownia Północ", punkt.Data.Nazwa1);
        Assert.Equal("1234567890", punkt.Data.Nip);
        Assert.True(punkt.Data.CzyPunktAktywny);

        // InstalacjaPunkt looks up the installation of a point and application, so it returns the
        // id generated above.
        Assert.Equal(id.Value, (await klient.InstalacjaPunkt("P001", aplikacja)).Value);
        // A NIP that does not match the point is not a failure result: the service's error code
        // comes back as Value.
        Assert.Equal("[ERR_NIP]", (await klient.GeneratorInstalacji("P001", "1111111111", Sites.AplikacjaA)).Value);
    }

    [Fact]
    public async Task WebServiceErrorsComeBackAsFailures()
    {
        var klient = Sites.Klient("Melleno2");
        // An unknown installation is reported through Success false and the service's message, not
        // by throwing.
        var nieznany = await klient.PunktInfo("{00000000-0000-0000-0000-000000000000}");
        Assert.False(nieznany.Success);
        Assert.Equal("Nie znaleziono punktu", nieznany.ErrorMessage);

        // A wrong web-service password gives a failure whose description is a generic
        // communication message.
        var zleHaslo = Melleno2KlientBuilder.Create().WithWebService(Sites.Ws("zle")).Build();
        var odmowa = await zleHaslo.GeneratorInstalacji("P001", "1234567890", Sites.AplikacjaA);
        Assert.True(odmowa.IsFailure);
        Assert.Equal("Błąd komunikacji z WebService", odmowa.Error.Description);

        // A client built with only a connection string has no web service. The response-style call
        // returns Success false, and the Result-style call returns a failure.
        var bezGateway = Melleno2KlientBuilder.Create()
            .WithParameters(new Melleno2KlientParameters { ConnectionString = Sites.ConnectionString("Melleno2") }).Build();
        Assert.False((await bezGateway.WsHalo("x")).Success);
        Assert.True((await bezGateway.InstalacjaPunkt("P001", Sites.AplikacjaA)).IsFailure);
    }

    [Fact]
    public async Task DatabaseCallsNeedTheRepository()
    {
        var klient = Sites.Klient("Melleno2");
        // Calls that go to the database use the repository built from the connection string.
        // WersjaBazy returns the version as a string.
        Assert.Equal("59", (await klient.WersjaBazy()).Value);
        Assert.True((await klient.SqlHalo()).IsSuccess);

        // With no connection string there is no repository. Each database call, including
        // ZapiszPlik, returns the same failure instead of throwing.
        var bezBazy = Melleno2KlientBuilder.Create().WithWebService(Sites.Ws()).Build();
        Assert.Equal("Brak obiektu MellenoRepository", (await bezBazy.WersjaBazy()).Error.Description);
        Assert.Equal("Brak obiektu MellenoRepository", (await bezBazy.SqlHalo()).Error.Description);
        Assert.Equal("Brak obiektu MellenoRepository", (await bezBazy.ZapiszPlik("x", "/tmp")).Error.Description);

        var zleHaslo = Melleno2KlientBuilder.Create()
            .WithParameters(new Melleno2KlientParameters { ConnectionString = Sites.ConnectionString("Melleno2", "zle") }).Build();
        // A refused database login comes back as an exception result that carries the server's
        // message. This differs from the web-service refusal above, which is a plain failure.
        var odmowa = await zleHaslo.SqlHalo();
        Assert.True(odmowa.IsException);
        Assert.Contains("Access denied", odmowa.Error.Description);
    }

    [Fact]
    public async Task AShipmentOfTwoFilesRoundTrips()
    {
        var klient = Sites.Klient("Melleno2");
        var id = Sites.Zarejestruj("P001", "1234567890", Sites.AplikacjaA);
        var folder = Directory.CreateTempSubdirectory("melleno").FullName;
        var pierwszy = Path.Combine(folder, "faktura.xml");
        var drugi = Path.Combine(folder, "dane.bin");
        File.WriteAllText(pierwszy, "<faktura>Zażółć gęślą jaźń</faktura>");
        // 5000 bytes taken from i * 7 truncated to a byte, so the content is binary rather than
        // text.
        File.WriteAllBytes(drugi, Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());

        // The third file does not exist. The shipment is still added, and the file list below
        // shows that only the two existing files were attached.
        var idPrzesylki = await klient.DodajPrzesylkeTyped(new DodajPrzesylke
        {
            IdInstalacji = id, TypPrzesylki = "FAK", IdAplikacjiZrodlo = Sites.AplikacjaA, IdAplikacjiCel = Sites.AplikacjaB,
            Nazwa = "Faktury", DataWys = DateTime.Today, DataWykOd = DateTime.Today,
            Pliki = new DodajPrzesylkePliki { Plik = [new() { Nazwa = pierwszy, Typ = "XML" }, new() { Nazwa = drugi, Typ = "BIN" }, new() { Nazwa = Path.Combine(folder, "brak.txt"), Typ = "TXT" }] }
        });
        Assert.True(idPrzesylki.IsSuccess, idPrzesylki.Error?.Description);

        var przesylki = await klient.ListaPrzesylekTyped(idPrzesylki: idPrzesylki.Value);
        var przesylka = Assert.Single(przesylki.Value.Przesylki);
        // A freshly added shipment is listed with status OU1 and direction W.
        Assert.Equal("OU1", przesylka.Status);
        Assert.Equal("W", przesylka.Kierunek);
        Assert.Equal("Faktury", przesylka.Nazwa);
        Assert.Equal(Sites.AplikacjaB, przesylka.IdAplikacjiCel);

        var pliki = (await klient.ListaPlikowTyped(idPrzesylki: idPrzesylki.Value)).Value.Pliki;
        // File names are stored without their folder, in the order they were given.
        Assert.Equal(["faktura.xml", "dane.bin"], pliki.Select(p => p.Nazwa));
        Assert.Equal(pliki[0].IdPrzesylki, idPrzesylki.Value);
        // Filtering by plikTyp TXT finds nothing, because the missing TXT file was never attached.
        Assert.Empty((await klient.ListaPlikowTyped(idPrzesylki: idPrzesylki.Value, plikTyp: "TXT")).Value.Pliki);
        // ListaPlikow without the Typed suffix returns the raw XML text rather than parsed
        // objects.
        Assert.Contains("<PLIK>", (await klient.ListaPlikow(idPrzesylki: idPrzesylki.Value)).Value);

        // PobierzPlik returns the file content Base64-encoded.
        var tresc = await klient.PobierzPlik(pliki[1].IdPliku);
        Assert.Equal(File.ReadAllBytes(drugi), Convert.FromBase64String(tresc.Value));

        var cel = Directory.CreateTempSubdirectory("melleno-cel").FullName;
        foreach (var plik in pliki)
            Assert.True((await klient.ZapiszPlik(plik.IdPliku, cel)).IsSuccess);
        Assert.Equal(File.ReadAllBytes(pierwszy), File.ReadAllBytes(Path.Combine(cel, "faktura.xml")));
        Assert.Equal(File.ReadAllBytes(drugi), File.ReadAllBytes(Path.Combine(cel, "dane.bin")));
        // Saving also restores the source file's last-write time, compared here to the second
        // through the sortable "s" format.
        Assert.Equal(File.GetLastWriteTime(drugi).ToString("s"), File.GetLastWriteTime(Path.Combine(cel, "dane.bin")).ToString("s"));
    }

    [Fact]
    public async Task StatusPrzesylkiSetsTheInstallationsStatus()
    {
        var klient = Sites.Klient("Melleno2");
        var id = Sites.Zarejestruj("P001", "1234567890", Sites.AplikacjaA);
        var idPrzesylki = (await klient.DodajPrzesylkeTyped(new DodajPrzesylke { IdInstalacji = id, Nazwa = "Status", DataWys = DateTime.Today })).Value;
        // Inserts a pdi row linking the shipment and the installation with status DOW, before
        // StatusPrzesylki is called.
        await Sites.Sql("Melleno2", "INSERT INTO pdi VALUES (@p0, @p1, 'DOW')", idPrzesylki, id);
        Assert.True((await klient.StatusPrzesylki(idPrzesylki, id, "WYK")).IsSuccess);
        // After the call, the shipment is found under the installation with status WYK.
        var przesylka = Assert.Single((await klient.ListaPrzesylekTyped(idInstalacji: id, status: "WYK")).Value.Przesylki);
        Assert.Equal(idPrzesylki, przesylka.IdPrzesylki);
        // An empty status is rejected with a message that names the parameter.
        Assert.Equal("status: parametr jest wymagany!", (await klient.StatusPrzesylki(idPrzesylki, id, "")).Error.Description);
    }

    [Fact]
    public async Task InputErrorsAreReported()
    {
        var klient = Sites.Klient("Melleno2");
        // A missing required id gives a failure whose description names the parameter, followed by
        // ": parametr jest wymagany!".
        Assert.Equal("idInstalacji: parametr jest wymagany!", (await klient.DodajPrzesylkeTyped(new DodajPrzesylke { Nazwa = "x" })).Error.Description);
        Assert.Equal("idInstalacji: parametr jest wymagany!", (await klient.Wymiana("")).Error.Description);
        Assert.Equal("idPliku: parametr jest wymagany!", (await klient.PobierzPlik("")).Error.Description);
        Assert.Equal("idPliku: parametr jest wymagany!", (await klient.ZapiszPlik("", "/tmp")).Error.Description);
        // DodajPrzesylke also takes the shipment as raw XML. Malformed XML gives a failure, while
        // a minimal well-formed document is accepted.
        Assert.True((await klient.DodajPrzesylke("<nie-xml")).IsFailure);
        var dodana = await klient.DodajPrzesylke("<DodajPrzesylke><IdInstalacji>{1}</IdInstalacji><Nazwa>Xml</Nazwa><DataWys>2026-01-01</DataWys><DataWykOd>2026-01-01</DataWykOd></DodajPrzesylke>");
        Assert.True(dodana.IsSuccess, dodana.Error?.Description);
    }

    [Fact]
    public void TheLicenceIsRefused()
    {
        var klient = Sites.Klient("Melleno2");
        // OdszyfrujLicencje reports through its Wynik flag rather than throwing, both for a
        // missing file and for a file whose content is not a licence.
        Assert.False(klient.OdszyfrujLicencje("/nie/ma/licencja.lic").Wynik);
        var plik = Path.GetTempFileName();
        File.WriteAllBytes(plik, new byte[32]);
        var wynik = klient.OdszyfrujLicencje(plik);
        Assert.False(wynik.Wynik);
        Assert.Null(wynik.Licencja);
        // A refused licence leaves Licencja null, and Blad holds the reason.
        Assert.StartsWith("Nie można odszyfrować licencji", wynik.Blad);
    }
}
