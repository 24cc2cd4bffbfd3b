/*
 * Declares two asynchronous data contracts plus a factory that produces them. The factory builds a
 * connection factory, a repository and a web service gateway, each taking an optional logger.
 * Repository operations report outcomes as Result or Result<T> and accept a CancellationToken.
 * Most of them take a caller-supplied SqlConnection, so several calls can share one connection.
 * CreateRepository requires an IConnectionFactory, which CreateConnectionFactory can supply, so
 * that call comes first when both come from the same factory.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MelleNo2Klient.Model;
using FensaRio;
using FensaRio.Model;


namespace MelleNo2Klient
{
	/// <summary>
	/// Every factory method accepts a null logger by default, so callers may omit logging entirely.
	/// </summary>
	public interface IMellenoServiceFactory
{
	/// <summary>
	/// Creates repository for KOL-Ex operations
	/// </summary>
	/// <param name="connectionFactory">Factory for creating database connections</param>
	/// <param name="logger">Optional logger</param>
	/// <returns>Repository instance</returns>
	IMellenoRepository CreateRepository(
		IConnectionFactory connectionFactory,
		Microsoft.Extensions.Logging.ILogger? logger = null);
	
	/// <summary>
	/// Creates web service gateway for KOL-Ex web service
	/// </summary>
	/// <param name="logger">Optional logger</param>
	/// <returns>Web service gateway instance</returns>
	Melleno2WebServiceGateway.Contracts.IMelleno2WebServiceGateway CreateWebServiceGateway(
		Microsoft.Extensions.Logging.ILogger? logger = null);
	
	/// <summary>
	/// Creates an implementation of IConnectionFactory
	/// </summary>
	/// <param name="logger">Optional logger</param>
	/// <returns>IConnectionFactory instance</returns>
	IConnectionFactory CreateConnectionFactory(
		Microsoft.Extensions.Logging.ILogger? logger = null);
}

/// <summary>
/// Each method returns a Task of Result or Result&lt;T&gt;, so callers inspect the result object
/// for the outcome or value.
/// </summary>
public interface IMellenoRepository
{
    /// <summary>
    /// Takes an existing SqlConnection, unlike InstalacjeDodajPopraw below, which takes none.
    /// </summary>
    Task<Result> InstalacjeJest(SqlConnection connection, string idInstalacji,
        CancellationToken cancellationToken = default);

    Task<Result> InstalacjeDodajPopraw(string idInstalacji, string instalacja,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// WersjaBazy and SqlHalo take only a token, so they can be called without any open connection
    /// from the caller.
    /// </summary>
    Task<Result<string>> WersjaBazy(CancellationToken cancellationToken = default);
    Task<Result> SqlHalo(CancellationToken cancellationToken = default);

    /// <summary>
    /// This overload filters through FiltrPrzesylek and yields a single string, whereas the
    /// connection overload below yields a list of identifiers for one installation.
    /// </summary>
    Task<Result<string>> ListaPrzesylek(FiltrPrzesylek filtrPrzesylek, CancellationToken cancellationToken = default);

    /// <summary>
    /// The token has no default here, so callers must pass one explicitly.
    /// </summary>
    Task<Result<List<string>>> ListaPrzesylek(
        SqlConnection connection,
        string idInstalacji,
        CancellationToken cancellationToken);

    Task<Result<string>> PobierzStatusPrzesylki(
        SqlConnection connection,
        string idPrzesylki,
        CancellationToken cancellationToken = default);

    Task<Result> PrzesylkiDodaj(SqlConnection connection, Przesylka przesylka,
        CancellationToken cancellationToken = default);

    Task<Result> PrzesylkiUstawStatus(SqlConnection connection, string idPrzesylki, string status,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds idInstalacji to the three-argument overload above, scoping the status change to one
    /// installation as well as one identifier.
    /// </summary>
    Task<Result> PrzesylkiUstawStatus(SqlConnection connection, string idPrzesylki, string idInstalacji, string status,
        CancellationToken cancellationToken = default);

    Task<Result> PrzeterminowanaPrzesylka(
        SqlConnection connection,
        string idPrzesylki,
        CancellationToken cancellationToken);

    Task<Result<List<string>>> ListaPrzesylekPrzeterminowanych(
        SqlConnection connection,
        string idInstalacji,
        CancellationToken cancellationToken);

    Task<Result<List<string>>> ListaPrzesylekDoPobrania(
        SqlConnection connection,
        string idInstalacji,
        CancellationToken cancellationToken);

    /// <summary>
    /// Takes no installation identifier and returns full Przesylka objects rather than identifier
    /// strings.
    /// </summary>
    Task<Result<List<Przesylka>>> ListaPrzesylekDoScalenia(
        SqlConnection connection,
        CancellationToken cancellationToken);

    Task<Result<List<string>>> ListaPrzesylekPobranych(
        SqlConnection connection,
        string idInstalacji,
        CancellationToken cancellationToken);

    Task<Result> PrzesylkiZatwierdzWyslane(SqlConnection connection, CancellationToken cancellationToken = default);

    Task<Result<string>> ListaPlikow(FiltrPlikow filtrPlikow, CancellationToken cancellationToken = default);
    Task<Result<string>> PobierzPlik(SqlConnection connection, string idPliku, CancellationToken cancellationToken = default);

    /// <summary>
    /// The caller provides two callbacks: one that receives a Stream and a string to write content,
    /// and one that receives a string and a DateTime to set file attributes. Both return
    /// Task&lt;Result&gt;.
    /// </summary>
    Task<Result> ZapiszPlik(
        string idPliku,
        string sciezka,
        Func<Stream, string, CancellationToken, Task<Result>> zapisPliku,
        Func<string, DateTime, CancellationToken, Task<Result>> ustawAtrybutyPliku,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Receives both the Plik model and a separate filePath string.
    /// </summary>
    Task<Result> PlikiDodaj(SqlConnection connection, Plik plik, string filePath, CancellationToken cancellationToken = default);


    Task<Result<string>> PobierzStatusPaczki(
        SqlConnection connection,
        string idPaczki,
        CancellationToken cancellationToken = default);

    Task<Result> PaczkiDodaj(SqlConnection connection, Paczka paczka, CancellationToken cancellationToken = default);

    Task<Result> PaczkiUstawStatus(SqlConnection connection, string idPaczki, string status,
        CancellationToken cancellationToken = default);

    Task<Result> PaczkiUstawStatusMelleNo(SqlConnection connection, string idPaczki,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// czas is a long value recorded against the given idPaczki.
    /// </summary>
    Task<Result> PaczkiZapiszCzasPobierania(
        SqlConnection connection,
        string idPaczki,
        long czas,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Filters by installation, kierunek and idPrzesylki together, returning full Paczka objects.
    /// </summary>
    Task<Result<List<Paczka>>> ListaPaczek(SqlConnection connection, string idInstalacji, string kierunek,
        string idPrzesylki, CancellationToken cancellationToken = default);

    Task<Result> WszystkiePaczkiPrzesylki(
        SqlConnection connection,
        string idPrzesylki,
        CancellationToken cancellationToken = default);

    Task<Result<List<StatusPaczki>>> PaczkiWysylkaStatusowLista(SqlConnection connection,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// These three PDI methods are keyed by the pair idPrzesylki and idInstalacji; PDIUstawStatus
    /// and PDIDodaj both take a status string.
    /// </summary>
    Task<Result> PDIUstawStatus(SqlConnection connection, string idPrzesylki, string idInstalacji, string status, CancellationToken cancellationToken = default);
    Task<Result<PDI>> PDIPobierz(SqlConnection connection, string idPrzesylki, string idInstalacji, CancellationToken cancellationToken = default);
    Task<Result> PDIDodaj(SqlConnection connection, string idPrzesylki, string idInstalacji, string status, CancellationToken cancellationToken = default);
}
}
