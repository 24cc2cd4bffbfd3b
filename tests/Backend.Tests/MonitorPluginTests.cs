/*
 * Runs the monitor connector plug-in through the host's Program against a test database, a local
 * event service and a local monitor API, then reads back what the plug-in posted. Konfig rewrites
 * the KONFIG table with web-service settings and identity values. Zdarzenie posts an event and
 * returns its timestamp. Raporty and OstatniBlad read the reports and errors the monitor API has
 * received. The plug-in keeps its progress in a timestamp file under the current directory, so
 * every test that runs it first switches to a fresh temp folder.
 */
using System.Text.Json;
using Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwum;
using VarastoHost;

namespace Backend.Tests;

/// <summary>The eArchiwum connector plug-in 011 as the VarastoStore host example runs it.</summary>
public class MonitorPluginTests
{
    /// <summary>"monitor-api-key-dev" encrypted with the public half of the plug-in's embedded dev key.</summary>
    public const string EncryptedApiKey = "SU5WAAIAABAAAABqbDlywsZKADKviHuAUZjIzNY4bdeShpxyDEVeOuIJf2Okxm/ldZ/Tp+kdZHpqtEC2NXN8CSTHxPtdTiCIoFvdq1svk748FYfc0dpTa8RG4xpPCVxclpZ4n6QvID55oLScST/OB9kar4LFcBmWp88QT2R7ecyJLn/wSRCBIeVNUawt4pqcjeL0eLB0axEfccOzIoTxFDDtxi6DmF6iQlCbelFeq3rVcqZ30WjtUP7Eszvnj5H+BhwJ+6OobInDNgB7FwQq62FBENt70KMaOu2XRTBkTh46wtvF6sP5DpMPZugbTNqY/LE39c5eADzKpf1OJJ4YOZs5w6+Yi5J0HLeQTlGWDzcnR0213T2GOhzDZSazwwi5Adorvz4NUzu7LehDnGhmicYMQ6XEjXLCQOH1WJ2PfZNGwNJGsAqJB2hdNWMUTXqR9M/Ea3UODbW0lJGOZzAwmcC+4S/JbHoHnDQOdaG/lK0QwHZKx2iSCoGKB2yOvWkL2u4esdA4ZOe4vKSyvOR64BQvMCR4aZ8Jrnd9G3s6zJz41X5RqJSDqjAYAnUydMkkcT//beuqsDiQPAmADrDh8K5UzjqOrpIryjIlMx8yM3O9wsP+t2IvDPCENqEgmJIbGtCwU8l+SgN9+qml53fxD6QS4rrKAisJ85StPgnQAQrJDDD6dOL5SVB6DQ2fCyZTRCd3XL+gPdSoPlnhlJfenqVujqc/74IccPFrrdy6TA7sbIDtPZNHzgxWyt==";

    private const string Plugin = "Dravodor.eArchiwum.ConnectorPlugins.Monitor.MonitorPlugin";

    /// <summary>
    /// Clears KONFIG before inserting, so each call leaves exactly the given settings. An empty
    /// login still inserts its row, and zBaza false omits the database row. The PS id is "PS-" plus
    /// the login, which lets a test tell which configuration produced a posted error.
    /// </summary>
    private static async Task Konfig(string adres = "http://127.0.0.1:5108/ws/eArchiwum_WS_Public.asmx", string login = "earchiwum", bool zBaza = true)
    {
        await VarastoPluginsTests.Sql("DELETE FROM KONFIG");
        await VarastoPluginsTests.Sql(@"INSERT INTO KONFIG VALUES ('EARCHIWUM_PARAM_WS_ADRES', @p0), ('EARCHIWUM_PARAM_WS_LOGIN', @p1),
            ('EARCHIWUM_PARAM_WS_HASLO', 'earchiwum-pass'), ('EARCHIWUM_PARAM_WS_SERWER', 'srv'), ('EARCHIWUM_PARAM_WS_FIRMA_KONTEKSTOWA_ID', '7'),
            ('HURT_NIP', '1234567890'), ('HURT_ID_INSTALACJI', '3f2a0000-1111-2222-3333-444444444444'), ('HURT_PS_ID', @p2)", adres, login, "PS-" + login);
        if (zBaza)
            await VarastoPluginsTests.Sql("INSERT INTO KONFIG VALUES ('EARCHIWUM_PARAM_WS_BAZA', 'EA')");
    }

    /// <summary>
    /// Posts an Import event with the given description. The response carries the event's
    /// timestamp, which the plug-in later reports and stores.
    /// </summary>
    private static async Task<long> Zdarzenie(string opis)
    {
        using var http = new HttpClient();
        var response = await http.PostAsync("http://127.0.0.1:5108/stand-in/earchiwum/zdarzenia",
            new StringContent(JsonSerializer.Serialize(new { typ = "Import", opis }), System.Text.Encoding.UTF8, "application/json"));
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("timestamp").GetInt64();
    }

    /// <summary>
    /// Creates a new plug-in instance on each call with the dev host, and passes the encrypted key
    /// as the ApiKey setting. The result is true on success.
    /// </summary>
    private static Task<bool> Run() =>
        Program.Run(Program.Create(Plugin, new ConsoleVarastoHost("dev")), VarastoPluginsTests.Db, "ApiKey=" + EncryptedApiKey);

    /// <summary>
    /// Every report the monitor API has received, in order. The tests take the last one.
    /// </summary>
    private static async Task<List<string>> Raporty() =>
        JsonSerializer.Deserialize<List<string>>(await Repo.Get("http://127.0.0.1:5108/stand-in/monitor/input-data"));

    private static async Task<JsonElement> OstatniBlad() =>
        JsonDocument.Parse(await Repo.Get("http://127.0.0.1:5108/stand-in/monitor/bledy")).RootElement.EnumerateArray().Last();

    [Fact]
    public async Task TheReportGoesToTheMonitorApiAndTheNextRunAsksFromItsTimestamp()
    {
        var folder = Directory.CreateTempSubdirectory("monitor-plugin").FullName;
        Directory.SetCurrentDirectory(folder);
        // An address without the .asmx ending is fixed by the plug-in.
        await Konfig(adres: "http://127.0.0.1:5108/ws/Service.svc");
        var pierwsze = await Zdarzenie("Pierwsze " + Guid.NewGuid());
        Assert.True(await Run());
        // The first report's NewTimestamp is the newest event, and the same value is written to
        // Timestamp/ts_MonitorReport.txt.
        Assert.Contains($"NewTimestamp=\"{pierwsze}\"", (await Raporty()).Last());
        Assert.Equal(pierwsze.ToString(), File.ReadAllText(Path.Combine(folder, "Timestamp", "ts_MonitorReport.txt")));

        var drugie = await Zdarzenie("Drugie");
        Assert.True(await Run());
        // The second run asks only for events after the stored timestamp, so its report holds
        // exactly the one new event.
        var raport = (await Raporty()).Last();
        Assert.Contains($"<Zdarzenie Timestamp=\"{drugie}\"", raport);
        Assert.Single(System.Xml.Linq.XElement.Parse(raport).Elements("Zdarzenie"));
        Assert.Equal(drugie.ToString(), File.ReadAllText(Path.Combine(folder, "Timestamp", "ts_MonitorReport.txt")));
    }

    [Fact]
    public async Task AnOldTimestampFileIsMovedFirst()
    {
        var folder = Directory.CreateTempSubdirectory("monitor-plugin").FullName;
        Directory.SetCurrentDirectory(folder);
        await Konfig();
        var przed = await Zdarzenie("Przed");
        var po = await Zdarzenie("Po");
        Directory.CreateDirectory("ts");
        // A timestamp file with the older folder and name is read and then removed. The report
        // afterwards holds only the event that came after the stored timestamp.
        File.WriteAllText("ts/tsMonitorReport.txt", przed.ToString());
        Assert.True(await Run());
        Assert.False(File.Exists("ts/tsMonitorReport.txt"));
        var raport = System.Xml.Linq.XElement.Parse((await Raporty()).Last());
        Assert.Equal([po.ToString()], raport.Elements("Zdarzenie").Select(z => (string)z.Attribute("Timestamp")));
    }

    [Fact]
    public async Task AMissingKonfigRowPostsAnErrorWithTheMissingNames()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("monitor-plugin").FullName);
        await Konfig(login: "", zBaza: false);
        // The empty login and the missing database row make the run fail. The posted error lists
        // the missing names comma-separated and carries NIP, installation id and PS id from
        // KONFIG.
        Assert.False(await Run());
        var blad = await OstatniBlad();
        Assert.Equal("BrakParametrow", blad.GetProperty("TypBledu").GetString());
        Assert.Contains("EArchiwumWsLogin,EArchiwumBaza", blad.GetProperty("OpisBledu").GetString());
        Assert.Equal("1234567890", blad.GetProperty("Nip").GetString());
        Assert.Equal("3f2a0000-1111-2222-3333-444444444444", blad.GetProperty("IdInstalacji").GetString());
        // The login is empty, so the PS id is just "PS-".
        Assert.Equal("PS-", blad.GetProperty("PsId").GetString());
        // A failed run writes no timestamp file, so the next run starts from the same point.
        Assert.False(File.Exists("Timestamp/ts_MonitorReport.txt"));
    }

    [Fact]
    public async Task AWrongEArchiwumLoginPostsAnError()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("monitor-plugin").FullName);
        await Konfig(login: "obcy");
        Assert.False(await Run());
        var blad = await OstatniBlad();
        Assert.Equal("BladPobraniaDanychEArchiwum", blad.GetProperty("TypBledu").GetString());
        // The web service's login refusal is passed through in OpisBledu, and PsId shows which
        // configuration was used.
        Assert.Contains("Nieprawidłowy login lub hasło", blad.GetProperty("OpisBledu").GetString());
        Assert.Equal("PS-obcy", blad.GetProperty("PsId").GetString());
        Assert.False(File.Exists("Timestamp/ts_MonitorReport.txt"));
    }

    [Fact]
    public void AnHttpsAddressGetsAClientWithTransportSecurity()
    {
        // No operation is called. Opening and then aborting only shows that the client built for
        // an https address can be opened.
        var client = EArchiwumWebServiceHelper.CreateNewClient("https://127.0.0.1:5108/ws/eArchiwum_WS_Public.asmx");
        client.Open();
        client.Abort();
    }
}
