/*
 * Drives the shipment exchange end to end between two client databases, Melleno2 sending and
 * Melleno2_B receiving, through the web service and the FTP server, and also tests the FTP and zip
 * helpers on their own. Wyslij registers a sending installation, adds a two-file shipment
 * addressed to a target application, uploads it with Wymiana and checks for status WPW. Each
 * exchange test then registers a receiving installation for that application, usually a fresh
 * Guid, and runs Wymiana on the receiver. The Collection attribute puts all these tests in one
 * xUnit collection, so they run one after another.
 */
using System.Data.SqlClient;
using FensaRio;
using FensaRio.Model;
using MelleNo2Klient;
using MelleNo2Klient.Ftp;

namespace Backend.Tests;

[Collection("Melleno2")]
public class WymianaTests
{
    /// <summary>
    /// A null dataWykDo is sent as DateTime.MinValue. rozmiarPaczki becomes the sending client's
    /// RozmiarPaczki.
    /// </summary>
    private static async Task<(string IdPrzesylki, string Folder)> Wyslij(string aplikacjaCel, int rozmiarPaczki, DateTime? dataWykDo = null)
    {
        var instA = Sites.Zarejestruj("P001", "1234567890", Sites.AplikacjaA);
        var a = Sites.Klient("Melleno2", rozmiarPaczki);
        var folder = Directory.CreateTempSubdirectory("wymiana").FullName;
        File.WriteAllText(Path.Combine(folder, "opis.txt"), "Przesyłka testowa");
        // The 6000 random bytes make the binary file larger than the 2000 and 4000 package sizes
        // some tests pass.
        File.WriteAllBytes(Path.Combine(folder, "duzy.bin"), Enumerable.Range(0, 6000).Select(_ => (byte)Random.Shared.Next(256)).ToArray());
        var id = await a.DodajPrzesylkeTyped(new DodajPrzesylke
        {
            IdInstalacji = instA, TypPrzesylki = "AKT", IdAplikacjiZrodlo = Sites.AplikacjaA, IdAplikacjiCel = aplikacjaCel,
            Nazwa = "Aktualizacja", DataWys = DateTime.Today, DataWykOd = DateTime.Today.AddDays(-3), DataWykDo = dataWykDo ?? DateTime.MinValue,
            Pliki = new DodajPrzesylkePliki { Plik = [new() { Nazwa = Path.Combine(folder, "opis.txt"), Typ = "TXT" }, new() { Nazwa = Path.Combine(folder, "duzy.bin"), Typ = "BIN" }] }
        });
        // Running Wymiana on the sending installation uploads the shipment; afterwards its status
        // in the sender's database must be WPW.
        var wymiana = await a.Wymiana(instA);
        Assert.True(wymiana.IsSuccess, wymiana.Error.Description);
        Assert.Equal("WPW", (await a.ListaPrzesylekTyped(idPrzesylki: id.Value)).Value.Przesylki[0].Status);
        return (id.Value, folder);
    }

    [Fact]
    public async Task AShipmentMovesFromOneInstallationToAnother()
    {
        // A new upper-case braced Guid as the target application makes this the only shipment the
        // new installation is offered.
        var aplikacjaB = Guid.NewGuid().ToString("B").ToUpperInvariant();
        var (idPrzesylki, folder) = await Wyslij(aplikacjaB, 2000);
        var instB = Sites.Zarejestruj("P002", "9876543210", aplikacjaB);
        var b = Sites.Klient("Melleno2_B");

        var wymiana = await b.Wymiana(instB);
        Assert.True(wymiana.IsSuccess, wymiana.Error.Description);
        // Exactly one shipment, inbound as direction O with status DOW. With a 2000-byte package
        // size it must have been split into more than one package.
        var przesylka = Assert.Single((await b.ListaPrzesylekTyped(idInstalacji: instB)).Value.Przesylki);
        Assert.Equal(idPrzesylki, przesylka.IdPrzesylki);
        Assert.Equal("DOW", przesylka.Status);
        Assert.Equal("O", przesylka.Kierunek);
        Assert.True(przesylka.IloscPaczek > 1);

        var cel = Directory.CreateTempSubdirectory("wymiana-cel").FullName;
        // Only files with status DOW are listed. Both originals must be there, identical by name
        // and content.
        var pliki = (await b.ListaPlikowTyped(idInstalacji: instB, status: "DOW")).Value.Pliki;
        Assert.Equal(2, pliki.Count);
        foreach (var plik in pliki)
        {
            Assert.True((await b.ZapiszPlik(plik.IdPliku, cel)).IsSuccess);
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, plik.Nazwa)), File.ReadAllBytes(Path.Combine(cel, plik.Nazwa)));
        }

        // After the shipment is marked WYK, a second Wymiana reports it back. The status text is
        // split on commas, and no entry naming this installation may contain POB.
        Assert.True((await b.StatusPrzesylki(idPrzesylki, instB, "WYK")).IsSuccess);
        Assert.True((await b.Wymiana(instB)).IsSuccess);
        var statusy = await Repo.Get("http://127.0.0.1:8095/stand-in/melleno2/statusy");
        Assert.Contains($"\"{instB}|", statusy);
        Assert.Contains("\"WYK\"", statusy);
        Assert.DoesNotContain("POB", statusy.Split(',').Where(s => s.Contains(instB)));
    }

    [Fact]
    public async Task AnExpiredShipmentIsMarkedExpiredAndNotFetched()
    {
        var aplikacja = Guid.NewGuid().ToString("B").ToUpperInvariant();
        // Yesterday's DataWykDo is expected to give status PTR, no files, and a status entry
        // reported for the installation.
        var (idPrzesylki, _) = await Wyslij(aplikacja, 100_000, DateTime.Today.AddDays(-1));
        var inst = Sites.Zarejestruj("P002", "9876543210", aplikacja);
        var b = Sites.Klient("Melleno2_B");
        Assert.True((await b.Wymiana(inst)).IsSuccess);
        var przesylka = Assert.Single((await b.ListaPrzesylekTyped(idInstalacji: inst)).Value.Przesylki);
        Assert.Equal(idPrzesylki, przesylka.IdPrzesylki);
        Assert.Equal("PTR", przesylka.Status);
        Assert.Empty((await b.ListaPlikowTyped(idPrzesylki: idPrzesylki)).Value.Pliki);
        Assert.Contains($"\"{inst}|", await Repo.Get("http://127.0.0.1:8095/stand-in/melleno2/statusy"));
    }

    [Fact]
    public async Task APackageWithAWrongCrcIsNotStored()
    {
        var aplikacjaC = Guid.NewGuid().ToString("B").ToUpperInvariant();
        var (idPrzesylki, _) = await Wyslij(aplikacjaC, 4000);
        // The first package on the FTP root is named after the shipment id without braces,
        // followed by _001.part. Appending text changes its content, so its CRC no longer matches.
        var czesc = Directory.GetFiles(Path.Combine(Repo.Root, ".run", "ftp", "melleno"), idPrzesylki.Trim('{', '}') + "_001.part").Single();
        File.AppendAllText(czesc, "zmiana");
        var instC = Sites.Zarejestruj("P002", "9876543210", aplikacjaC);

        var wymiana = await Sites.Klient("Melleno2_B").Wymiana(instC);
        Assert.True(wymiana.IsFailure);
        Assert.Contains("Niezgodna suma kontrolna CRC", wymiana.Error.Description);
        var statusy = new List<string>();
        await using (var connection = new SqlConnection(Sites.ConnectionString("Melleno2_B")))
        {
            await connection.OpenAsync();
            // Ordering by path puts _001 first. The test expects that package to stay INP, the
            // next one to be POB, and the shipment to stay WPP.
            var command = new SqlCommand("SELECT status FROM paczki WHERE id_przesylki = @p0 ORDER BY sciezka", connection);
            command.Parameters.AddWithValue("@p0", idPrzesylki);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
                statusy.Add(reader.GetString(0));
        }
        Assert.Equal(["INP", "POB"], statusy);
        Assert.Equal("WPP", await Sites.Sql("Melleno2_B", "SELECT status FROM przesylki WHERE id_przesylki = @p0", idPrzesylki));
    }

    [Fact]
    public async Task ARefusedFtpAccountAndAnUnreachableServiceFail()
    {
        var instD = Sites.Zarejestruj("P002", "9876543210", Guid.NewGuid().ToString("B"));
        var idPrzesylki = Guid.NewGuid().ToString("B");
        // A shipment, its pdi link and one package are inserted straight into the receiver
        // database, with FTP credentials the server refuses, so Wymiana fails while fetching the
        // package.
        await Sites.Sql("Melleno2_B", "INSERT INTO przesylki (id_przesylki, kierunek, status, ilosc_czesci) VALUES (@p0, 'O', 'WPP', 1)", idPrzesylki);
        await Sites.Sql("Melleno2_B", "INSERT INTO pdi VALUES (@p0, @p1, 'WPP')", idPrzesylki, instD);
        await Sites.Sql("Melleno2_B", @"INSERT INTO paczki (id_paczki, id_przesylki, sciezka, uzytkownik, haslo, crc, status, id_instalacji)
            VALUES (@p0, @p1, 'ftp://127.0.0.1/melleno/x.part', 'melleno', 'zle-haslo', '0', 'INP', @p2)", Guid.NewGuid().ToString("B"), idPrzesylki, instD);
        var odmowa = await Sites.Klient("Melleno2_B").Wymiana(instD);
        Assert.True(odmowa.IsFailure);
        Assert.Contains("Pobieranie paczki", odmowa.Error.Description);

        // Nothing listens on port 1, so the first call the client makes, ListaPlikow, fails with a
        // communication error.
        var bezUslugi = Melleno2KlientBuilder.Create()
            .WithWebService(new Melleno2WebServiceGateway.Contracts.Melleno2WebServiceOptions { User = "melleno", Pass = "melleno-pass", Url = "http://127.0.0.1:1/melleno2" })
            .WithParameters(new Melleno2KlientParameters { ConnectionString = Sites.ConnectionString("Melleno2_B") }).Build();
        var brak = await bezUslugi.Wymiana(instD);
        Assert.True(brak.IsFailure);
        Assert.Contains("ListaPlikow: Błąd komunikacji z WebService", brak.Error.Description);
    }

    [Fact]
    public async Task ConcurrentTransfersThroughOneFtpServiceAllArriveWhole()
    {
        // Six 300,000-byte random files go up concurrently through one FtpService and come back
        // concurrently as .pobrany copies, and each copy must match its original byte for byte.
        var folder = Directory.CreateTempSubdirectory("ftp").FullName;
        var pliki = Enumerable.Range(0, 6).Select(i => Path.Combine(folder, $"{Guid.NewGuid()}.part")).ToList();
        pliki.ForEach(p => File.WriteAllBytes(p, System.Security.Cryptography.RandomNumberGenerator.GetBytes(300_000)));
        await using var ftp = new FtpService(null!);
        var wyslane = await Task.WhenAll(pliki.Select(p => ftp.UploadFileAsync(new FtpOperation(p, "/melleno/" + Path.GetFileName(p), "127.0.0.1", "melleno", "melleno-ftp"))));
        Assert.All(wyslane, w => Assert.True(w.IsSuccess, w.Error?.Description));
        var pobrane = await Task.WhenAll(pliki.Select(p => ftp.DownloadFileAsync(new FtpOperation(p + ".pobrany", "/melleno/" + Path.GetFileName(p), "127.0.0.1", "melleno", "melleno-ftp"))));
        Assert.All(pobrane, w => Assert.True(w.IsSuccess, w.Error?.Description));
        pliki.ForEach(p => Assert.Equal(File.ReadAllBytes(p), File.ReadAllBytes(p + ".pobrany")));
    }

    [Fact]
    public void AZippedBinaryFileIsExtractedByteForByte()
    {
        var folder = Directory.CreateTempSubdirectory("zip").FullName;
        // The cast keeps the low 8 bits: i = 37 gives 259, stored as 3. Because 7 is odd, every
        // run of 256 values of i covers all 256 byte values.
        var bajty = Enumerable.Range(0, 4096).Select(i => (byte)(i * 7)).ToArray();
        Directory.CreateDirectory(Path.Combine(folder, "pliki"));
        File.WriteAllBytes(Path.Combine(folder, "pliki", "obraz.bin"), bajty);
        // The pliki folder is zipped, then extracted into out, where obraz.bin must appear at the
        // top level.
        Assert.True(ZLib.ZipFolder(Path.Combine(folder, "pliki"), Path.Combine(folder, "p.zip")));
        Assert.NotEmpty(ZLib.UnzipAll(Path.Combine(folder, "p.zip"), Path.Combine(folder, "out")));
        Assert.Equal(bajty, File.ReadAllBytes(Path.Combine(folder, "out", "obraz.bin")));
    }

    [Fact]
    public async Task AStoredFileNameWithFoldersIsSavedInsideTheTargetFolder()
    {
        var aplikacja = Guid.NewGuid().ToString("B").ToUpperInvariant();
        var (idPrzesylki, _) = await Wyslij(aplikacja, 100_000);
        var a = Sites.Klient("Melleno2");
        var plik = (await a.ListaPlikowTyped(idPrzesylki: idPrzesylki)).Value.Pliki[0];
        // The stored name is changed to ../poza.txt. ZapiszPlik must still write poza.txt inside
        // cel and nothing in its parent.
        await Sites.Sql("Melleno2", "UPDATE pliki SET nazwa = @p0 WHERE id_pliku = @p1", "../poza.txt", plik.IdPliku);
        var cel = Path.Combine(Directory.CreateTempSubdirectory("zapis").FullName, "cel");
        Directory.CreateDirectory(cel);
        Assert.True((await a.ZapiszPlik(plik.IdPliku, cel)).IsSuccess);
        Assert.True(File.Exists(Path.Combine(cel, "poza.txt")));
        Assert.False(File.Exists(Path.Combine(cel, "..", "poza.txt")));
    }
}
