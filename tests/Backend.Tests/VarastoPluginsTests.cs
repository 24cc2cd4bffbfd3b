/*
 * Runs the warehouse host's plug-ins in-process against the VarastoHost database and checks their
 * effects: the wholesale sender's batching and timestamp file, and the POS product export. Stock
 * seeds rows under a fresh selling-point id, and Central filters what the receiving endpoint holds
 * by that id, so rows left by earlier runs do not interfere. Before running a plug-in, Folder
 * switches the process's current directory to a new temp folder, because the timestamp files are
 * found through the relative Timestamp folder.
 */
using System.Text.Json;
using VarastoHost;

namespace Backend.Tests;

/// <summary>The plug-ins 007 and 008 as the VarastoStore host example runs them, on the host database stand-in.</summary>
public class VarastoPluginsTests
{
    public const string Db = "Data Source=127.0.0.1;Initial Catalog=VarastoHost;User ID=melleno;Password=melleno-db";
    private const string Wholesale = "Dravodor.VarastoStore.SendWholesalePlugin.SendWholesalePlugin";

    public static Task<object> Sql(string sql, params object[] values) => Sites.Sql("VarastoHost", sql, values);

    /// <summary>
    /// Creates the plug-in from its full type name on a ConsoleVarastoHost built with "dev", and
    /// runs it with Key=Value strings as parameters. The bool reports whether the run succeeded.
    /// </summary>
    private static Task<bool> Run(string plugin, params string[] values) =>
        Program.Run(Program.Create(plugin, new ConsoleVarastoHost("dev")), Db, values);

    /// <summary>Inserts stock rows of a selling point of its own; returns their TS, oldest first.</summary>
    private static async Task<(string Ps, List<long> Ts)> Stock(int rows)
    {
        // Eight hex digits of a new Guid make the selling-point id unique to each call.
        var ps = "PS-" + Guid.NewGuid().ToString("N")[..8];
        var ts = new List<long>();
        for (var i = 0; i < rows; i++)
        {
            // Row i gets product Ti and quantity i + 0.5. Only even rows get a barcode, "590"
            // followed by i; odd rows store NULL. So row 1 has quantity 1.5 and no barcode, and
            // row 2 has barcode 5902.
            await Sql("INSERT INTO STAN_MAG (ID_PS, ID_TOWARU, ILOSC, KOD_KRESKOWY, SYMBOL_JED) VALUES (@p0, @p1, @p2, @p3, 'szt')", ps, $"T{i}", i + 0.5m, i % 2 == 0 ? $"590{i}" : null);
            // TS is read back right after each insert, so the list follows insertion order, which
            // the tests treat as ascending TS.
            ts.Add(Convert.ToInt64(await Sql("SELECT TS FROM STAN_MAG WHERE ID_PS = @p0 AND ID_TOWARU = @p1", ps, $"T{i}")));
        }
        return (ps, ts);
    }

    /// <summary>
    /// Reads everything the receiving endpoint has collected and keeps, in the endpoint's order,
    /// the rows whose S equals this selling point.
    /// </summary>
    private static async Task<List<JsonElement>> Central(string ps) =>
        JsonDocument.Parse(await Repo.Get("http://127.0.0.1:8097/stand-in/central/wholesale")).RootElement.EnumerateArray()
            .Where(r => r.GetProperty("S").GetString() == ps).ToList();

    private static string Folder()
    {
        var folder = Directory.CreateTempSubdirectory("varasto").FullName;
        // This changes the current directory of the whole test process, so relative paths used by
        // the plug-in and by the tests resolve here.
        Directory.SetCurrentDirectory(folder);
        return folder;
    }

    [Fact]
    public async Task SendWholesaleSendsAllRowsInBatchesAndThenOnlyNewerOnes()
    {
        var folder = Folder();
        var (ps, ts) = await Stock(5);
        // Five rows with NumberOfRecords=2 must all arrive, in insertion order.
        Assert.True(await Run(Wholesale, "NumberOfRecords=2", "InstanceName=A"));
        var sent = await Central(ps);
        Assert.Equal(["T0", "T1", "T2", "T3", "T4"], sent.Select(r => r.GetProperty("P").GetString()));
        Assert.Equal(1.5m, sent[1].GetProperty("Q").GetDecimal());
        Assert.Equal(JsonValueKind.Null, sent[1].GetProperty("B").ValueKind);
        Assert.Equal("5902", sent[2].GetProperty("B").GetString());
        Assert.Equal(ts[4], sent[4].GetProperty("T").GetInt64());
        // The saved timestamp is the maximum TS of the whole table, not only of this test's rows.
        Assert.Equal(Convert.ToInt64(await Sql("SELECT MAX(TS) FROM STAN_MAG")).ToString(), File.ReadAllText(Path.Combine(folder, "Timestamp", "tsA.txt")).Trim());

        // The second run starts from the saved timestamp, so nothing more arrives for this selling
        // point.
        Assert.True(await Run(Wholesale, "NumberOfRecords=2", "InstanceName=A"));
        Assert.Equal(5, (await Central(ps)).Count);
        // The test expects the updated row to be sent again by the next run, appended last with
        // quantity 99.
        await Sql("UPDATE STAN_MAG SET ILOSC = 99 WHERE ID_PS = @p0 AND ID_TOWARU = 'T1'", ps);
        Assert.True(await Run(Wholesale, "NumberOfRecords=2", "InstanceName=A"));
        Assert.Equal(99m, (await Central(ps)).Last().GetProperty("Q").GetDecimal());
    }

    [Fact]
    public async Task AnExplicitTimestampSendsFromThereAndSavesNothing()
    {
        var folder = Folder();
        var (ps, ts) = await Stock(4);
        // Timestamp=ts[1] starts after the second row, so only T2 and T3 are expected. With an
        // explicit timestamp, no tsB.txt may be written.
        Assert.True(await Run(Wholesale, "NumberOfRecords=10", "InstanceName=B", $"Timestamp={ts[1]}"));
        Assert.Equal(["T2", "T3"], (await Central(ps)).Select(r => r.GetProperty("P").GetString()));
        Assert.False(File.Exists(Path.Combine(folder, "Timestamp", "tsB.txt")));
    }

    [Fact]
    public async Task ARefusedBatchFailsAndKeepsTheTimestamp()
    {
        var folder = Folder();
        var (ps, ts) = await Stock(1);
        // The test relies on this row, with an empty ID_PS, making the batch fail. The finally
        // block deletes it so later runs are not refused as well.
        await Sql("INSERT INTO STAN_MAG (ID_PS, ID_TOWARU, ILOSC, SYMBOL_JED) VALUES ('', 'BEZ-PS', 1, 'szt')");
        try
        {
            // The relative path lands in the temp folder set by Folder.
            Directory.CreateDirectory("Timestamp");
            // Setting the saved value one below this test's row means the run must pick that row
            // up. After the failure the file must still hold ts[0] - 1, and nothing for this
            // selling point may have arrived.
            File.WriteAllText("Timestamp/tsC.txt", (ts[0] - 1).ToString());
            Assert.False(await Run(Wholesale, "NumberOfRecords=10", "InstanceName=C"));
            Assert.Equal((ts[0] - 1).ToString(), File.ReadAllText(Path.Combine(folder, "Timestamp", "tsC.txt")).Trim());
            Assert.Empty(await Central(ps));
        }
        finally
        {
            await Sql("DELETE FROM STAN_MAG WHERE ID_PS = ''");
        }
    }

    [Fact]
    public async Task TheTimestampFileGivesMinusOneForTextAndIsCreatedUnderABareName()
    {
        Folder();
        // The service is built directly from a plug-in instance and a host, so GetTimestamp can be
        // tried on bare file names in the current folder.
        var service = new Dravodor.VarastoStore.SendWholesalePlugin.TimestampService(
            new Dravodor.VarastoStore.SendWholesalePlugin.SendWholesalePlugin(), new ConsoleVarastoHost("dev"));
        File.WriteAllText("ts.txt", "abc");
        // Non-numeric text reads as -1. A missing file reads as 0 and is created holding 0.
        Assert.Equal(-1, await service.GetTimestamp("ts.txt"));
        Assert.Equal(0, await service.GetTimestamp("nowy.txt"));
        Assert.Equal("0", File.ReadAllText("nowy.txt").Trim());
    }

    [Fact]
    public async Task ThePosProductBaseIsBuiltAlwaysOrOnDemand()
    {
        var towar = "T-" + Guid.NewGuid().ToString("N")[..8];
        await Sql("INSERT INTO TOWARY (ID_TOWARU, NAZWA, CENA, KOD_KRESKOWY) VALUES (@p0, 'Ser żółty', 21.90, '5900001')", towar);
        Assert.True(await Run("Dravodor.VarastoStore.POSGenerateBTPlugins.POSGenerateBTOnDemandPlugin", "IdPsPos=POS1"));
        Assert.Equal("Ser żółty", await Sql("SELECT NAZWA FROM POS_EKSPORT_BT WHERE ID_PS_POS = 'POS1' AND ID_TOWARU = @p0", towar));
        // The latest export date is kept to prove that the next on-demand run writes nothing.
        var eksport = await Sql("SELECT MAX(DATA_EKSPORTU) FROM POS_EKSPORT_BT");

        // Nothing changed since: on demand does nothing and succeeds.
        Assert.True(await Run("Dravodor.VarastoStore.POSGenerateBTPlugins.POSGenerateBTOnDemandPlugin", "IdPsPos=POS1"));
        Assert.Equal(eksport, await Sql("SELECT MAX(DATA_EKSPORTU) FROM POS_EKSPORT_BT"));

        // Always builds.
        Assert.True(await Run("Dravodor.VarastoStore.POSGenerateBTPlugins.POSGenerateBTPlugin", "IdPsPos=POS2"));
        // The always-building plug-in writes one row per product in TOWARY for POS2, so the two
        // counts must be equal.
        Assert.Equal(Convert.ToInt64(await Sql("SELECT COUNT(1) FROM TOWARY")), Convert.ToInt64(await Sql("SELECT COUNT(1) FROM POS_EKSPORT_BT WHERE ID_PS_POS = 'POS2'")));
    }
}
