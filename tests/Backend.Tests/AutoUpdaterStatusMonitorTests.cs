/*
 * Runs the status monitor module through Program.Run against a temporary working folder, then
 * reads back the status record that the local HTTP service stored for it. Working prepares the
 * folder and a JSON property file holding a point id and an instance id. Parameters builds the
 * module's JSON settings. Each run tags its post with a fresh GUID as SystemName, so the test can
 * pick its own record out of the shared list the service returns.
 */
using System.Net.Http;
using AutoUpdaterHost;
using Microsoft.Extensions.Logging.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests;

public class AutoUpdaterStatusMonitorTests
{
    /// <summary>"monitor-api-key-dev" encrypted with the public half of the module's embedded key.</summary>
    public const string EncryptedMonitorApiKey = "SU5WAAIAABAAAAC1YOrf+lywKrRgkRy/WPv3j+EY5HFQ0mwvWUC31ZqumDE00CcevLzbEIhsca+bFlYkjv4DVNeilF5fNGRbOjpl/0p5dr0EQDVkYVVN7uD6ni4Ffzj+9rmXHX8EAA6S6Wm6kCofbmUB/RrzAq5KokVJNqPl5X4+FIma2afsh/TjVdHl9B0TzYcdB1iteP/KoKXyXWLc5B4WK2897lpItvJNR/Fohg8JMn1Db9KF0qig0mWGkQuGjHZ1799NTtgEr+zuM98cHdOWtLTIL5t6oWkG51cHP/tGDRFZKeaeQejrTqWu1t9HMzylqbplnoDF6Z6hQrF0VHa1HAG1wAKxSzYVbMA9ou8Ji0e48Y8eyjC+SUxb+q0so+Ep9+u6xUVdDSPa5Spk5sUY2rW0WimcaMemLiH9Ho8E7d2+VHpHv44iyUKKvAyD8lV0geN4ELlUCK6FLIKjgZ2Du6w7oFsJCSC0LdUp0Nblf3a1tD11AQFA2j+j7eARvtkYNkf+OhAS/EdF0Qaa2Ea5wu6KX7l9Vbgs9iNdZKFXboB7vFwF15wv9MXlx2B3eRRGtnZjHz5FSPr1DYYCJoL8wvmm9woQpo/UlcSRDeY9Iz6pmFizI7ivUPtZaXni5m8jCtzXW2DgVjYMlga8wUNvG52demOPsqpdRrPvM+/zDE4fz/NsgqyyTLlBnEXsTJPM5FgP2IN+F6xKpYtMtAvIYpXErKRs04S3TAk66Of965wtlnY7bMQyUR==";

    /// <summary>"wrong-api-key" encrypted the same way: decrypts, but the Monitor API refuses it.</summary>
    private const string WrongEncryptedApiKey = "SU5WAAIAABAAAABKWmjmunm9CLpy0ThJ0RcAVhPEA7/qZMX0vtDTQ41yIQYjBzMpvIdUiwhiMrEzr3TitzhhVVvHZ8WOa0KPOnhm4P5tBWNxHIIS3V+1IoeiFLnGbu9VKc6T2CPQL2Z5XaJv79FGUEbrjjd5Ck4rPp5vYChP3V6GZZD5UGUZNoYF531Y2S2SfF3rl3DfheuBUf6a142NhLz2mClluW4zXYSfbai4ddSJbVlxpq6wBOCfk3t9RngCQOvDuuvVFLk8BLeHkSbMJ9/mqKcbOYHs3rPpn7CnJA0aGzsYdyIPVq0ZsPRDyKLtTlHoIdIUZPvLUKKJB7yQgRniYRQHCsww3M3XzIJDjC+BWfEDEcQSvCd/woWCDfHzjeIznB/Pfylfeglec6LNtoEUb53j/IVgiwebsdoPQBCknq39DvJBRSMriF8pH/12n6vsA/MtU9TA2GDx19M4B1PmD61+dp3e1oSUFPT6j9gAl9Mz2gKSRNSQZ4a1rDILXd5/lAdnwT1Fs8SGo78mxaAAwJQnzdZl0c1YXyQCPeU424CBkabDMRynpSX7dnn7YIXNxHLVNFwz7d9PefQnCtBqCOmtGW5kETPluENTwl71CI3K8DlRpNLVFpcBwnEUu4PZ4SkQsTISDNewLyw8jAb4cw2AFYxl5fta4c1i/MH0KwTNvwVIJBM7Th6wf+xbQIRrBgaywTIczW+8fQOSOtdW3mkXyvjnDjb1";

    /// <summary>
    /// Type name followed by assembly name, the form Program.Run takes as its first argument.
    /// </summary>
    private const string Module = "Dravodor.AutoUpdater.MonitorModules.AutoUpdaterStatusMonitorModule, Dravodor.AutoUpdater.MonitorModules";

    /// <summary>
    /// Creates a fresh temp folder and makes it the current directory, so the module's relative
    /// names (the Logs folder, brak.exe) resolve inside it. With withLog, the log file is named for
    /// yesterday's date and holds two ERROR lines among three. The test expects the module to count
    /// these as 2 and to report the later ERROR line as the last error.
    /// </summary>
    private static (JsonFileModuleHost Host, string Folder) Working(bool withLog)
    {
        var folder = Directory.CreateTempSubdirectory("monitor").FullName;
        Directory.SetCurrentDirectory(folder);
        if (withLog)
        {
            Directory.CreateDirectory("Logs");
            File.WriteAllLines($"Logs/Dravodor.AutoUpdater.WinService-{DateTime.Today.AddDays(-1):yyyyMMdd}.log",
                ["2026-12-13 10:00:00|INFO|start", "2026-12-13 11:00:00|ERROR|Pierwszy", "2026-12-13 12:30:00|ERROR|Drugi błąd"]);
        }
        // The property file is new in the fresh folder, so each test starts with only the two
        // properties set here.
        var host = new JsonFileModuleHost(Path.Combine(folder, "properties.json"));
        host.SetProperty("Melleno.PS_ID", "eau_PS1");
        host.SetProperty("Melleno.InstanceId", "{11111111-2222-3333-4444-555555555555}");
        return (host, folder);
    }

    /// <summary>
    /// Both APIs point at the local service on port 5108. Paths lists one assembly that exists and
    /// one name that does not. The posted VersionStatuses should therefore hold a version read from
    /// a real file and a "File not found" entry, plus a third entry for the service executable,
    /// which the test expects the module to add on its own.
    /// </summary>
    private static string Parameters(string apiKey, string system) =>
        $"{{\"MonitorApiUrl\":\"http://127.0.0.1:5108\",\"AuthServerApiUrl\":\"http://127.0.0.1:5108\",\"InternetCheckAddress\":\"127.0.0.1\",\"EncryptedMonitorApiKey\":\"{apiKey}\",\"SystemName\":\"{system}\",\"Paths\":[\"{typeof(JsonFileModuleHost).Assembly.Location}\",\"brak.exe\"]}}";

    [Fact]
    public async Task ARunPostsTheStatusComputedFromTheFiles()
    {
        var (host, folder) = Working(withLog: true);
        var system = Guid.NewGuid().ToString();
        // Run returns true on success. The record is then checked as the service stored it, not as
        // the module built it.
        Assert.True(Program.Run(Module, host, NullLoggerFactory.Instance, Parameters(EncryptedMonitorApiKey, system)));

        // The endpoint returns every record posted so far by any test, so Single filters on this
        // test's GUID.
        var stored = System.Text.Json.JsonDocument.Parse(await Repo.Get("http://127.0.0.1:5108/stand-in/monitor/autoupdater"))
            .RootElement.EnumerateArray().Single(s => s.GetProperty("SystemName").GetString() == system);
        Assert.Equal("eau_PS1", stored.GetProperty("PsId").GetString());
        Assert.Equal("{11111111-2222-3333-4444-555555555555}", stored.GetProperty("InstanceId").GetString());
        var versions = stored.GetProperty("VersionStatuses").EnumerateArray().ToList();
        Assert.Equal(3, versions.Count);
        Assert.False(string.IsNullOrEmpty(versions[0].GetProperty("Version").GetString()));
        // A relative name in Paths is reported combined with the current directory, which Working
        // set to the temp folder.
        Assert.Equal(Path.Combine(folder, "brak.exe"), versions[1].GetProperty("Path").GetString());
        Assert.Equal("File not found", versions[1].GetProperty("Error").GetString());
        Assert.EndsWith("Dravodor.AutoUpdater.WinService.exe", versions[2].GetProperty("Path").GetString());
        var log = stored.GetProperty("LogErrors");
        Assert.Equal(2, log.GetProperty("LogErrorCount").GetInt32());
        Assert.Equal("2026-12-13 12:30:00|ERROR|Drugi błąd", log.GetProperty("LastErrorMessage").GetString());
        // LastErrorDate is the last ERROR line's timestamp in ISO form, so only its prefix is
        // compared.
        Assert.StartsWith("2026-12-13T12:30:00", log.GetProperty("LastErrorDate").GetString());
        var flags = stored.GetProperty("Flags");
        Assert.Contains("Stand-in auth server", flags.GetProperty("AuthServerAccess").GetString());
        Assert.Equal("127.0.0.1", flags.GetProperty("IpAddress").GetString());
        Assert.False(string.IsNullOrEmpty(flags.GetProperty("OsVersion").GetString()));
        Assert.StartsWith(".NET", flags.GetProperty("NetFrameworkVersion").GetString());
    }

    [Fact]
    public async Task AMissingLogCountsMinusOne()
    {
        var (host, _) = Working(withLog: false);
        var system = Guid.NewGuid().ToString();
        Assert.True(Program.Run(Module, host, NullLoggerFactory.Instance, Parameters(EncryptedMonitorApiKey, system)));
        var stored = System.Text.Json.JsonDocument.Parse(await Repo.Get("http://127.0.0.1:5108/stand-in/monitor/autoupdater"))
            .RootElement.EnumerateArray().Single(s => s.GetProperty("SystemName").GetString() == system);
        // Without a Logs folder the count is -1 rather than 0, which tells a missing log apart
        // from a log with no errors.
        Assert.Equal(-1, stored.GetProperty("LogErrors").GetProperty("LogErrorCount").GetInt32());
        Assert.Equal("Log file not found", stored.GetProperty("LogErrors").GetProperty("LastErrorMessage").GetString());
    }

    [Fact]
    public void AWrongApiKeyFailsAfterTheRetries()
    {
        var (host, _) = Working(withLog: true);
        // The key decrypts, but the API refuses it. Run does not return false in this case: the
        // refusal escapes from Run as an HttpRequestException.
        Assert.Throws<HttpRequestException>(() => Program.Run(Module, host, NullLoggerFactory.Instance, Parameters(WrongEncryptedApiKey, "x")));
    }
}
