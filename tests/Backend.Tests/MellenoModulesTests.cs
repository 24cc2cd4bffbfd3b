/*
 * Drives the installation, shipment, exchange and download modules through Program.Run, the way
 * the host calls them, then checks the outcome with the client library. Site builds a temporary
 * working folder and a JSON property file with database and web-service credentials, point id and
 * NIP. Run adds the namespace and assembly to a module name. Register runs the registration module
 * and reads back the instance id it stored. Files sent by the modules are fetched from the other
 * database, and files sent from there are downloaded by the modules, so both directions of an
 * exchange are covered.
 */
using AutoUpdaterHost;
using FensaRio;
using FensaRio.Model;
using Microsoft.Extensions.Logging.Abstractions;

namespace Backend.Tests;

/// <summary>
/// The Melleno modules of 006 through the host's calls. The modules' site uses database Melleno2,
/// the other site the library directly on Melleno2_B.
/// </summary>
[Collection("Melleno2")]
public class MellenoModulesTests
{
    private const string Ns = "Dravodor.AutoUpdater.MellenoNetModules.";
    /// <summary>
    /// Application id under which the other site registers when it receives the modules' shipment
    /// in AShipmentSentByTheModulesArrivesAtTheOtherSite.
    /// </summary>
    private const string MellenoApp = "{F16E8A6E-FBEB-4A2E-B539-132047F9584B}";

    /// <summary>
    /// psId and nip default to a known point. Passing null leaves that property unset, so a test
    /// can exercise the missing-data path. The temp folder becomes the current directory, so
    /// relative names such as melleno.txt and properties.json refer to it.
    /// </summary>
    private static (JsonFileModuleHost Host, string Folder) Site(string psId = "P001", string nip = "1234567890")
    {
        var folder = Directory.CreateTempSubdirectory("modules").FullName;
        Directory.SetCurrentDirectory(folder);
        var host = new JsonFileModuleHost(Path.Combine(folder, "properties.json"));
        host.SetProperty("Melleno.Host", "127.0.0.1");
        host.SetProperty("Melleno.DbUser", "melleno");
        host.SetProperty("Melleno.DbPass", "melleno-db");
        host.SetProperty("Melleno.WsUser", "melleno");
        host.SetProperty("Melleno.WsPass", "melleno-pass");
        host.SetProperty("Melleno.WsUrl", Sites.WsUrl);
        if (psId != null) host.SetProperty("Melleno.PS_ID", psId);
        if (nip != null) host.SetProperty("Melleno.Nip", nip);
        return (host, folder);
    }

    private static bool Run(string module, JsonFileModuleHost host, string parameters) =>
        Program.Run(Ns + module + ", Dravodor.AutoUpdater.MellenoNetModules", host, NullLoggerFactory.Instance, parameters);

    /// <summary>
    /// The registration module stores the new id in the host property read back here, and also
    /// writes it to melleno.txt.
    /// </summary>
    private static string Register(JsonFileModuleHost host, string aplikacja)
    {
        Assert.True(Run("MellenoRegisterNewInstanceModule", host, $"{{\"ApplicationId\":\"{aplikacja}\",\"MellenoInstanceIdFileName\":\"melleno.txt\"}}"));
        return host.GetProperty<string>("Melleno.InstanceId");
    }

    [Fact]
    public void RegisterNewInstanceRegistersOnceAndNeedsItsData()
    {
        var (host, folder) = Site();
        var id = Register(host, Sites.AplikacjaA);
        // The stored id is lower-case. Queries made through the client below pass it upper-cased.
        Assert.Matches("^\\{[0-9a-f-]{36}\\}$", id);
        // The file holds the id without its braces.
        Assert.Equal(id.Trim('{', '}'), File.ReadAllText(Path.Combine(folder, "melleno.txt")));
        Assert.Equal("[OK]", Sites.Klient("Melleno2").WsHalo(id.ToUpperInvariant()).Result.Data);
        // Running registration again for the same application returns the same id.
        Assert.Equal(id, Register(host, Sites.AplikacjaA));

        var (bezNip, _) = Site(nip: null);
        // Without a NIP the run returns false and writes no id file. Site changed the current
        // directory, so melleno.txt is looked for in the new folder.
        Assert.False(Run("MellenoRegisterNewInstanceModule", bezNip, $"{{\"ApplicationId\":\"{Sites.AplikacjaA}\",\"MellenoInstanceIdFileName\":\"melleno.txt\"}}"));
        Assert.False(File.Exists("melleno.txt"));
        var (zlyNip, _) = Site(nip: "1111111111");
        // A NIP that does not match the point also makes the run fail.
        Assert.False(Run("MellenoRegisterNewInstanceModule", zlyNip, $"{{\"ApplicationId\":\"{Sites.AplikacjaA}\",\"MellenoInstanceIdFileName\":\"melleno.txt\"}}"));
    }

    [Fact]
    public async Task AShipmentSentByTheModulesArrivesAtTheOtherSite()
    {
        var (host, folder) = Site();
        var id = Register(host, Sites.AplikacjaA);
        // The module expands this environment variable and the {date-1} token in Pliki. The report
        // file is named with yesterday's date to match the token.
        Environment.SetEnvironmentVariable("MODULES_TEST_DIR", folder);
        File.WriteAllText(Path.Combine(folder, $"raport_{DateTime.Now.AddDays(-1):yyyyMMdd}.txt"), "Raport dzienny");
        File.WriteAllText(Path.Combine(folder, "cennik.xml"), "<cennik/>");

        // brak.txt does not exist. The run still succeeds, and cennik.xml resolves against the
        // current temp folder.
        Assert.True(Run("MellenoDodajPrzesylkeModule", host,
            "{\"ApplicationId\":\"" + Sites.AplikacjaA + "\",\"Type\":\"AKT\",\"Name\":\"Raport\",\"Pliki\":[\"%MODULES_TEST_DIR%/raport_{date-1}.txt\",\"cennik.xml\",\"brak.txt\"]}"));
        // After the exchange module runs, the shipment is listed for this installation with status
        // WPW.
        Assert.True(Run("MellenoWymianaModule", host, "{}"));
        var wyslana = (await Sites.Klient("Melleno2").ListaPrzesylekTyped(idInstalacji: id.ToUpperInvariant(), status: "WPW")).Value.Przesylki;
        var idPrzesylki = Assert.Single(wyslana, p => p.Nazwa == "Raport").IdPrzesylki;

        // The other site registers point P002 under MellenoApp and runs its own exchange. Its
        // files for the shipment then show status DOW in its database.
        var instL = Sites.Zarejestruj("P002", "9876543210", MellenoApp);
        var l = Sites.Klient("Melleno2_B");
        Assert.True((await l.Wymiana(instL)).IsSuccess);
        var pliki = (await l.ListaPlikowTyped(idPrzesylki: idPrzesylki, idInstalacji: instL, status: "DOW")).Value.Pliki;
        // The files arrive without their folder, in the order given in Pliki, and the missing file
        // is absent.
        Assert.Equal([$"raport_{DateTime.Now.AddDays(-1):yyyyMMdd}.txt", "cennik.xml"], pliki.Select(p => p.Nazwa));

        // Nothing to send: no file exists, and the run still succeeds.
        Assert.True(Run("MellenoDodajPrzesylkeModule", host, "{\"ApplicationId\":\"" + Sites.AplikacjaA + "\",\"Name\":\"Pusta\",\"Pliki\":[\"brak.txt\"]}"));
        // No shipment named Pusta is created when none of the listed files exists.
        Assert.DoesNotContain((await Sites.Klient("Melleno2").ListaPrzesylekTyped()).Value.Przesylki, p => p.Nazwa == "Pusta");
    }

    /// <summary>The library's site sends a shipment of type AKT to the modules' application.</summary>
    private static async Task<(string IdPrzesylki, string Folder)> SendToModules(string aplikacja)
    {
        // The sender registers on the other site, while the target is the application id the
        // modules will register with.
        var instL = Sites.Zarejestruj("P002", "9876543210", Sites.AplikacjaA);
        var folder = Directory.CreateTempSubdirectory("modules-src").FullName;
        File.WriteAllText(Path.Combine(folder, "aktualizacja.txt"), "Nowa wersja " + Guid.NewGuid());
        File.WriteAllBytes(Path.Combine(folder, "program.bin"), Enumerable.Range(0, 3000).Select(i => (byte)(i % 251)).ToArray());
        var l = Sites.Klient("Melleno2_B");
        var id = await l.DodajPrzesylkeTyped(new DodajPrzesylke
        {
            IdInstalacji = instL, TypPrzesylki = "AKT", IdAplikacjiZrodlo = Sites.AplikacjaA, IdAplikacjiCel = aplikacja,
            Nazwa = "Aktualizacja", DataWys = DateTime.Today, DataWykOd = DateTime.Today,
            Pliki = new DodajPrzesylkePliki { Plik = [new() { Nazwa = Path.Combine(folder, "aktualizacja.txt"), Typ = "TXT" }, new() { Nazwa = Path.Combine(folder, "program.bin"), Typ = "BIN" }] }
        });
        // Running the exchange on the sending side is what lets the modules' site receive the
        // shipment.
        Assert.True((await l.Wymiana(instL)).IsSuccess);
        return (id.Value, folder);
    }

    [Theory]
    [InlineData("MellenoPobierzPlikiModule")]
    [InlineData("MellenoPobierzPlikiWspoldzieloneModule")]
    public async Task TheDownloadModulesSaveReceivedFilesAndMarkTheShipmentUsed(string module)
    {
        // A new upper-case application id per run keeps this shipment apart from those of earlier
        // tests and of the other theory case.
        var aplikacja = Guid.NewGuid().ToString("B").ToUpperInvariant();
        var (idPrzesylki, zrodlo) = await SendToModules(aplikacja);
        var (host, folder) = Site();
        var id = Register(host, aplikacja);
        // This exchange run, given the registered instance id, pulls the shipment to the modules'
        // site before the download module saves it.
        Assert.True(Run("MellenoWymianaModule", host, "{\"MellenoParameters\":{\"InstanceId\":\"" + id + "\"}}"));

        var cel = Path.Combine(folder, "pobrane");
        var parameters = $"{{\"ApplicationId\":\"{aplikacja}\",\"TempFolder\":\"{cel}\"}}";
        // Each download module saves the shipment's files into TempFolder and sets the shipment to
        // WYK, which is checked below.
        Assert.True(Run(module, host, parameters));
        foreach (var plik in new[] { "aktualizacja.txt", "program.bin" })
            Assert.Equal(File.ReadAllBytes(Path.Combine(zrodlo, plik)), File.ReadAllBytes(Path.Combine(cel, plik)));
        var przesylka = (await Sites.Klient("Melleno2").ListaPrzesylekTyped(idPrzesylki: idPrzesylki, idInstalacji: id)).Value.Przesylki.Single();
        Assert.Equal("WYK", przesylka.Status);

        // A second run finds nothing new to save.
        Directory.Delete(cel, true);
        Assert.True(Run(module, host, parameters));
        // The folder may be recreated empty, so the check accepts either no folder or an empty
        // one.
        Assert.False(Directory.Exists(cel) && Directory.GetFiles(cel).Length > 0);
        // The shared-files variant also records saved files in TrackedFilesInfo.json in the
        // working folder.
        if (module == "MellenoPobierzPlikiWspoldzieloneModule")
            Assert.Contains("\"SavedOnDisk\":true", File.ReadAllText(Path.Combine(folder, "TrackedFilesInfo.json")));
        // Without ApplicationId the module fails.
        Assert.False(Run(module, host, "{\"TempFolder\":\"x\"}"));
    }

    [Fact]
    public void TheConnectionTestStoresTheWorkingHostAndUrl()
    {
        var (host, _) = Site();
        var id = Register(host, Sites.AplikacjaA);
        // The configured host is replaced by a different value, while DomainDataSource holds the
        // plain address. With ShouldTestConnection on, the exchange module stores the address that
        // worked as Melleno.FixedHost, along with the web-service URL.
        host.SetProperty("Melleno.Host", "127.0.0.1,1");
        host.SetProperty("DomainDataSource", "127.0.0.1");
        host.SetProperty("Melleno.ShouldTestConnection", "true");
        Assert.True(Run("MellenoWymianaModule", host, "{}"));
        Assert.Equal("127.0.0.1", host.GetProperty<string>("Melleno.FixedHost"));
        Assert.Equal(Sites.WsUrl, host.GetProperty<string>("Melleno.FixedWsUrl"));
        // A new JsonFileModuleHost over properties.json still sees the instance id, which shows
        // the value was written to the file and not only held in memory.
        Assert.Equal(id, new JsonFileModuleHost("properties.json").GetProperty<string>("Melleno.InstanceId"));
    }
}
