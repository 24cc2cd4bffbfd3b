/*
 * Shared fixtures for the backend tests: fixed local endpoints and application ids, a
 * connection-string builder, a client factory wired to both the web service and a named database,
 * a scalar SQL runner and installation registration. Repo finds the checkout root by walking up
 * from the test binaries and fetches a URL as text. The SQL, client and HTTP helpers each create
 * their own connection or client per call, so the only state tests share through them is in the
 * databases and services.
 */
using FensaRio.Model;
using MelleNo2Klient;
using Melleno2WebServiceGateway.Contracts;

namespace Backend.Tests;

/// <summary>The services the test command starts: MariaDB, the FTP server, the stand-in server.</summary>
public static class Sites
{
    public const string WsUrl = "http://127.0.0.1:8095/melleno2";
    public const string AplikacjaA = "{A1A1A1A1-0000-0000-0000-00000000000A}";
    public const string AplikacjaB = "{F16E8A6E-FBEB-4A2E-B539-132047F9584B}";

    /// <summary>
    /// Only the database name and password vary, so every test database is reached with the same
    /// login on the local server.
    /// </summary>
    public static string ConnectionString(string database, string password = "melleno-db") =>
        $"Data Source=127.0.0.1; Initial Catalog={database};User ID=melleno;Password={password};TrustServerCertificate=true";

    public static Melleno2WebServiceOptions Ws(string pass = "melleno-pass") => new() { User = "melleno", Pass = pass, Url = WsUrl };

    /// <summary>
    /// The client gets the default web-service options plus this database; rozmiarPaczki is passed
    /// through unchanged as RozmiarPaczki and defaults to 10,000,000.
    /// </summary>
    public static IMelleno2Klient Klient(string database, int rozmiarPaczki = 10_000_000) =>
        Melleno2KlientBuilder.Create()
            .WithWebService(Ws())
            .WithParameters(new Melleno2KlientParameters { ConnectionString = ConnectionString(database), RozmiarPaczki = rozmiarPaczki })
            .Build();

    /// <summary>Runs SQL on a database with its values as parameters @p0, @p1, ...; returns the first value read.</summary>
    public static async Task<object> Sql(string database, string sql, params object[] values)
    {
        await using var connection = new System.Data.SqlClient.SqlConnection(ConnectionString(database));
        await connection.OpenAsync();
        var command = new System.Data.SqlClient.SqlCommand(sql, connection);
        // Values bind by position, so values[0] becomes @p0 and values[1] becomes @p1. A null
        // argument is replaced by DBNull.Value so it reaches SQL as NULL.
        for (var i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        // Gives the first column of the first row, or null when nothing is returned. Callers
        // ignore the result for INSERT, UPDATE and DELETE.
        return await command.ExecuteScalarAsync();
    }

    /// <summary>Registers a new installation of the point and application with the stand-in.</summary>
    public static string Zarejestruj(string punkt, string nip, string aplikacja)
    {
        // Blocks on the async call so the helper can stay synchronous. The client is built with
        // web-service options only and no database parameters.
        var id = Melleno2KlientBuilder.Create().WithWebService(Ws()).Build().GeneratorInstalacji(punkt, nip, aplikacja).GetAwaiter().GetResult();
        // A failed registration fails the calling test, with the service's error description as
        // the message.
        Assert.True(id.IsSuccess, id.Error?.Description);
        return id.Value;
    }
}

public static class Repo
{
    /// <summary>The checkout's root (where Backend.sln is).</summary>
    public static string Root { get; } = FindRoot();

    /// <summary>
    /// Climbs one parent at a time from the test binary folder until a folder contains Backend.sln.
    /// </summary>
    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "Backend.sln")))
            dir = dir.Parent;
        return dir.FullName;
    }

    public static async Task<string> Get(string url)
    {
        // A new HttpClient is made per call. GetStringAsync throws on a non-success status, which
        // fails the test.
        using var http = new HttpClient();
        return await http.GetStringAsync(url);
    }
}
