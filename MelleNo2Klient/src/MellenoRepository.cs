/*
 * Gives the rest of the client one place to read and write SQL Server data about installations,
 * shipments (przesylki), packages (paczki), files (pliki) and the pdi rows that link a shipment to
 * an installation. Most methods build a SqlCommand for a stored procedure or an inline statement,
 * bind parameters, and turn the outcome into a Result. Success and Failure carry normal outcomes,
 * and Exception carries errors that were caught. Several methods run on one caller-supplied
 * connection, so a caller can chain an existence check, a version read and an insert over the same
 * session. The schema version read by WersjaBazy picks between procedure-based and inline SQL
 * paths at version 59. Files are deflated on the way in by PlikiDodaj and inflated on the way out
 * by PobierzPlik.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using global::MelleNo2Klient.Model;
using FensaRio;
using FensaRio.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Plik = FensaRio.Model.Plik;

namespace MelleNo2Klient
{
    /// <summary>
    /// Repository over the SQL Server schema. Methods taking a SqlConnection use the caller's open
    /// connection and leave it open. Methods without one open and dispose their own. Errors are
    /// logged and returned as Result.Exception rather than thrown.
    /// </summary>
    public class MellenoRepository : IMellenoRepository
    {
        /// <summary>
        /// Holds either the logger passed in or NullLogger.Instance, so it is not null after
        /// construction. Every catch block writes its exception here before converting it into a
        /// Result.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Used only by methods that have no SqlConnection parameter. Each such call asks the
        /// factory for a fresh connection and disposes it in a using block before returning. No
        /// connection is cached in a field.
        /// </summary>
        private readonly IConnectionFactory _connectionFactory;
        /// <summary>
        /// Custom format string used only when building the date range filters in the two XML
        /// listing methods. Dates are sent as text in this pattern rather than as DateTime
        /// parameters.
        /// </summary>
        private const string DATE_FORMAT = "yyyyMMdd";

        /// <summary>
        /// The factory is stored without a null check. A null factory shows up only when a
        /// connection is first requested, and that call sits inside a try block, so the caller gets
        /// an Exception result rather than a thrown error.
        /// </summary>
        internal MellenoRepository(IConnectionFactory connectionFactory, ILogger logger)
        {
            // A null logger is replaced by a no-op logger, so logging calls need no null checks.
            _logger = logger ?? NullLogger.Instance;
            _connectionFactory = connectionFactory;
        }
        /// <summary>
        /// Uses the caller's connection and sends a single input, the installation id. It then
        /// reads the answer from an output parameter after execution, so the command needs no
        /// result set.
        /// </summary>
        public async Task<Result> InstalacjeJest(SqlConnection connection, string idInstalacji,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The output parameter is created before the command so that the same object can
                // be read back after ExecuteNonQueryAsync. Output values are filled in only after
                // the command has finished.
                var pJest = new SqlParameter("@P_JEST", DbType.Byte)
                {
                    Direction = ParameterDirection.Output
                };
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "INSTALACJE_JEST"
                })
                {
                    // The id is bound through SqlParameter, so its value never becomes part of the
                    // procedure call text.
                    cmd.Parameters.Add(new SqlParameter("@P_ID_INSTALACJI", idInstalacji));
                    cmd.Parameters.Add(pJest);
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    // The procedure reports presence through the output parameter. Only the value
                    // 1 counts as present, and anything else returns a "BRAK" failure rather than
                    // an exception.
                    if ((int)pJest.Value == 1)
                        return Result.Success();
                    // The error code is the method name and the message is the fixed text "BRAK".
                    // Callers can use that pair to tell an absent installation apart from an
                    // Exception result, which carries the exception message instead.
                    return Result.Failure(new Error(nameof(InstalacjeJest), "BRAK"));
                }
            }
            catch (Exception ex)
            {
                // Anything thrown while executing or reading the output value ends here and is
                // logged, so the method does not throw to its caller.
                _logger.LogError(ex, $"Błąd {nameof(InstalacjeJest)}");
                return Result.Exception(new Error(nameof(InstalacjeJest), ex.Message));
            }
        }

        /// <summary>
        /// Whether this adds or updates is decided by INSTALACJE_DODAJPOPRAW. This method only
        /// reports whether the call threw.
        /// </summary>
        public async Task<Result> InstalacjeDodajPopraw(string idInstalacji, string instalacja,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // Opens its own connection, which is disposed together with the command as soon as
                // the method returns, on success and on failure alike.
                using (var connection = await _connectionFactory.CreateConnectionAsync(cancellationToken).ConfigureAwait(false))
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "INSTALACJE_DODAJPOPRAW"
                })
                {
                    // Both values are passed as they are, so an empty string reaches the procedure
                    // as an empty string and is not turned into NULL.
                    cmd.Parameters.Add(new SqlParameter("@P_ID_INSTALACJI", idInstalacji));
                    cmd.Parameters.Add(new SqlParameter("@P_INSTALACJA", instalacja));
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(InstalacjeDodajPopraw)}");
                return Result.Exception(new Error(nameof(InstalacjeDodajPopraw), ex.Message));
            }
        }

        /// <summary>
        /// Returns the first row's baza as text, or "0" when wersja has no rows. A database NULL
        /// goes through SafeGetInt.
        /// </summary>
        private async Task<Result<string>> WersjaBazy(SqlConnection connection,
            CancellationToken cancellationToken = default)
        {
            // Shared by the public overload and by the version-dependent methods
            // PrzeterminowanaPrzesylka, PaczkiDodaj and PDIUstawStatus. All of them call it on
            // their own connection before choosing a branch.
            try
            {
                // The query has no WHERE or ORDER BY, so when wersja holds several rows, the one
                // that happens to come first is used.
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.Text,
                    CommandText = "SELECT baza FROM wersja"
                })
                {
                    // The default 0 stands when the table is empty.
                    int baza = 0;
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Only column 0 of the first row is read. For example, a stored baza
                            // of 61 leaves baza at 61 and the method returns "61".
                            baza = reader.SafeGetInt(0);
                        }
                        // The result is always the decimal text of an int, which lets callers run
                        // int.Parse on it without checking the format.
                        return Result<string>.Success(baza.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(WersjaBazy)}");
                return Result<string>.Exception(new Error(nameof(WersjaBazy), ex.Message));
            }
        }

        /// <summary>
        /// Public entry point that supplies its own connection. The private overload already
        /// catches its own errors, so this outer catch mainly covers failures while creating the
        /// connection.
        /// </summary>
        public async Task<Result<string>> WersjaBazy(CancellationToken cancellationToken = default)
        {
            try
            {
                using (var connection = await _connectionFactory.CreateConnectionAsync(cancellationToken).ConfigureAwait(false))
                {
                    // The private overload's Result is returned as it is, including its Exception
                    // case, so the error source stays WersjaBazy.
                    return await WersjaBazy(connection, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(WersjaBazy)}");
                return Result<string>.Exception(new Error(nameof(WersjaBazy), ex.Message));
            }
        }

        /// <summary>
        /// A connectivity check. Success means the factory produced a connection, and the
        /// connection is disposed at once.
        /// </summary>
        public async Task<Result> SqlHalo(CancellationToken cancellationToken = default)
        {
            try
            {
                // The connection object is never used. Only whether the factory returns without
                // throwing is observed.
                using (await _connectionFactory.CreateConnectionAsync(cancellationToken).ConfigureAwait(false))
                {
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(SqlHalo)}");
                return Result.Exception(new Error(nameof(SqlHalo), ex.Message));
            }
        }

        /// <summary>
        /// Builds SELECT COUNT(1) FROM tabela WHERE warunek. The table and condition text are
        /// inserted verbatim, and only values travel as parameters. Success means at least one row,
        /// and Failure means zero rows.
        /// </summary>
        private async Task<Result> JestRekord(SqlConnection connection, string tabela, string warunek,
            IEnumerable<SqlParameter> parametry, CancellationToken cancellationToken = default)
        {
            try
            {
                // Starts empty so that, with no condition, the command text ends right after the
                // table name.
                string where = string.Empty;
                // With a null or empty condition, the count covers the whole table.
                if (!string.IsNullOrEmpty(warunek))
                {
                    where = " WHERE " + warunek;
                }
                // Example: tabela "pliki" and warunek "id_pliku = @P_ID_PLIKU" produce "SELECT
                // COUNT(1) AS ilosc_wierszy FROM pliki WHERE id_pliku = @P_ID_PLIKU".
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.Text,
                    CommandText = "SELECT COUNT(1) AS ilosc_wierszy FROM " + tabela + where
                })
                {
                    // The caller's SqlParameter objects are attached directly, not cloned. A
                    // SqlParameter can belong to only one SqlParameterCollection, and the callers
                    // shown build new parameter objects for each call.
                    if (parametry != null)
                    {
                        foreach (var parametr in parametry)
                            cmd.Parameters.Add(parametr);
                    }
                    // Also the value used when the reader produces no row at all.
                    int iloscWierszy = 0;
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // A missing row leaves the count at 0, which is reported as "Brak
                            // danych!".
                            iloscWierszy = reader.SafeGetInt(0);
                        }

                        // Any positive count counts as present. For example, a count of 3 returns
                        // Success, the same as a count of 1. Duplicates are not reported
                        // separately.
                        if (iloscWierszy > 0)
                            return Result.Success();
                        else
                            return Result.Failure(new Error(nameof(JestRekord), "Brak danych!"));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(JestRekord)}");
                return Result.Exception(new Error(nameof(JestRekord), ex.Message));
            }
        }

        /// <summary>
        /// Opens its own connection, passes every field of the filter to PLIKI_POKAZ, and returns
        /// the rows as an XML string rather than as objects.
        /// </summary>
        public async Task<Result<string>> ListaPlikow(FiltrPlikow filtrPlikow,
            CancellationToken cancellationToken = default)
        {
            try
            {
                using (var connection = await _connectionFactory.CreateConnectionAsync(cancellationToken).ConfigureAwait(false))
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PLIKI_POKAZ"
                })
                {
                    // An empty filter field is sent as NULL, which PLIKI_POKAZ receives as "no
                    // filter" on that field.
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", !string.IsNullOrEmpty(filtrPlikow.IdPrzesylki) ? (object)filtrPlikow.IdPrzesylki : DBNull.Value);
                    // Same empty-to-NULL rule as the shipment id above. A filter field holding ""
                    // and one holding null send the same NULL to the procedure.
                    cmd.Parameters.AddWithValue("@P_PLIK_NAZWA", !string.IsNullOrEmpty(filtrPlikow.PlikNazwa) ? (object)filtrPlikow.PlikNazwa : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_PLIK_TYP", !string.IsNullOrEmpty(filtrPlikow.PlikTyp) ? (object)filtrPlikow.PlikTyp : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_PLIK_WERSJA", !string.IsNullOrEmpty(filtrPlikow.PlikWersja) ? (object)filtrPlikow.PlikWersja : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_PRZESYLKA_TYP", !string.IsNullOrEmpty(filtrPlikow.TypPrzesylki) ? (object)filtrPlikow.TypPrzesylki : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_APLIKACJA_ZRODLO", !string.IsNullOrEmpty(filtrPlikow.IdAplikacjiZrodlo) ? (object)filtrPlikow.IdAplikacjiZrodlo : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_APLIKACJA_CEL", !string.IsNullOrEmpty(filtrPlikow.IdAplikacjiCel) ? (object)filtrPlikow.IdAplikacjiCel : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_WERSJA", !string.IsNullOrEmpty(filtrPlikow.Wersja) ? (object)filtrPlikow.Wersja : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_WERSJA_POP", !string.IsNullOrEmpty(filtrPlikow.WersjaPoprzednia) ? (object)filtrPlikow.WersjaPoprzednia : DBNull.Value);
                    // Kierunek is passed as text without validation. Which values the procedure
                    // accepts is decided there.
                    cmd.Parameters.AddWithValue("@P_KIERUNEK", !string.IsNullOrEmpty(filtrPlikow.Kierunek) ? (object)filtrPlikow.Kierunek : DBNull.Value);
                    // Filter dates go to the procedure as yyyyMMdd text, so 5 March 2024 is sent
                    // as "20240305". Any time of day is dropped.
                    cmd.Parameters.AddWithValue("@P_DATA_ODB_WYS_POCZ", filtrPlikow.DataOdbWysPoczatek.HasValue ? (object)filtrPlikow.DataOdbWysPoczatek.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    // The end dates go through the same yyyyMMdd conversion as the start dates.
                    // Whether a range is inclusive is decided by PLIKI_POKAZ.
                    cmd.Parameters.AddWithValue("@P_DATA_ODB_WYS_KON", filtrPlikow.DataOdbWysKoniec.HasValue ? (object)filtrPlikow.DataOdbWysKoniec.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WYK_OD_POCZ", filtrPlikow.DataWykOdPoczatek.HasValue ? (object)filtrPlikow.DataWykOdPoczatek.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WYK_OD_KON", filtrPlikow.DataWykOdKoniec.HasValue ? (object)filtrPlikow.DataWykOdKoniec.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WYK_DO_POCZ", filtrPlikow.DataWykDoPoczatek.HasValue ? (object)filtrPlikow.DataWykDoPoczatek.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WYK_DO_KON", filtrPlikow.DataWykDoKoniec.HasValue ? (object)filtrPlikow.DataWykDoKoniec.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WPISU_POCZ", filtrPlikow.DataWpisuPoczatek.HasValue ? (object)filtrPlikow.DataWpisuPoczatek.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WPISU_KON", filtrPlikow.DataWpisuKoniec.HasValue ? (object)filtrPlikow.DataWpisuKoniec.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    // Status and CRC are compared by the procedure. They are sent verbatim when
                    // present.
                    cmd.Parameters.AddWithValue("@P_STATUS", !string.IsNullOrEmpty(filtrPlikow.Status) ? (object)filtrPlikow.Status : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_CRC", !string.IsNullOrEmpty(filtrPlikow.Crc) ? (object)filtrPlikow.Crc : DBNull.Value);
                    // INSTALACJA
                    cmd.Parameters.AddWithValue("@P_ID_INSTALACJI", !string.IsNullOrEmpty(filtrPlikow.IdInstalacji) ? (object)filtrPlikow.IdInstalacji : DBNull.Value);
                    // The result set is wrapped as XML with root PLIKI and one PLIK element per
                    // row. IgnoreSchema omits the inline XSD.
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    using (var dataSet = new DataSet("PLIKI"))
                    using (var dataTable = new DataTable("PLIK"))
                    {
                        // Load reads the whole result set into memory before any XML is written.
                        // The result column names become the child element names inside each PLIK
                        // element.
                        dataTable.Load(reader);
                        dataSet.Tables.Add(dataTable);
                        using (TextWriter writer = new StringWriter())
                        {
                            // The table is added to the named DataSet first, so the XML root
                            // element takes the DataSet's name rather than the default.
                            dataSet.WriteXml(writer, XmlWriteMode.IgnoreSchema);
                            await writer.FlushAsync(cancellationToken).ConfigureAwait(false);
                            // With no matching rows, the result is still Success and holds an XML
                            // document with an empty PLIK root set.
                            return Result<string>.Success(writer.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(ListaPlikow)}");
                return Result<string>.Exception(new Error(nameof(ListaPlikow), ex.Message));
            }
        }

        /// <summary>
        /// Runs on the caller's connection, reads one file blob through PLIKI_PLIK, inflates it and
        /// hands back the content as Base64 text. The id check runs before any database work.
        /// </summary>
        public async Task<Result<string>> PobierzPlik(SqlConnection connection, string idPliku,
            CancellationToken cancellationToken = default)
        {
            // This guard's error code is "SQLParameter" without a method prefix, unlike the guards
            // in the other methods.
            if (string.IsNullOrEmpty(idPliku))
                return Result<string>.Failure(new Error("SQLParameter", "idPliku: parametr jest wymagany!"));
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PLIKI_PLIK"
                })
                {
                    // The id is the only key. The blob flag is added next, and the procedure
                    // returns the blob column only when that flag is true.
                    cmd.Parameters.AddWithValue("@P_ID_PLIKU", idPliku);
                    // @P_BLOB = true asks the procedure to include the PLIK column. Both readers
                    // here rely on that column being present.
                    cmd.Parameters.AddWithValue("@P_BLOB", true);
                    // Stays empty when no row matches, and that empty string is what the caller
                    // then receives.
                    string b64 = string.Empty;
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    using (var dataTable = new DataTable("PLIK"))
                    {
                        // Unlike ZapiszPlik, the full row, blob included, is buffered in the
                        // DataTable before it is inflated.
                        dataTable.Load(reader);
                        // Only the first row is used. Any further rows are loaded but ignored.
                        if (dataTable.Rows.Count > 0)
                        {
                            // The blob is expected to be compressed as in PlikiDodaj. The inflated
                            // bytes are returned as Base64, for example the bytes 0x01 0x02 0x03
                            // become "AQID". The whole file is held in memory several times over.
                            using (var compressedStream = new MemoryStream((byte[])dataTable.Rows[0]["PLIK"]))
                            using (var decompressedStream = ZLib.Decompress(compressedStream))
                            using (var outputStream = new MemoryStream())
                            {
                                // The inflated data is copied into a second memory stream in
                                // BUFFER_SIZE chunks. Cancellation is checked between chunks.
                                await decompressedStream.CopyToAsync(outputStream, Consts.BUFFER_SIZE, cancellationToken).ConfigureAwait(false);
                                // ToArray copies the buffer once more before Base64 encoding. The
                                // encoded text is about four thirds the size of the inflated
                                // bytes.
                                b64 = Convert.ToBase64String(outputStream.ToArray());
                            }
                        }
                        // When no row matches, the result is success with an empty string, not a
                        // failure.
                        return Result<string>.Success(b64);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PobierzPlik)}");
                return Result<string>.Exception(new Error(nameof(PobierzPlik), ex.Message));
            }
        }

        /// <summary>
        /// Streams one stored file from the database into a directory through two caller-supplied
        /// callbacks. zapisPliku writes the content and ustawAtrybutyPliku applies the stored date.
        /// The callbacks decide how the file is written and how its attributes are set.
        /// </summary>
        public async Task<Result> ZapiszPlik(string idPliku, string sciezka,
            Func<Stream, string, CancellationToken, Task<Result>> zapisPliku,
            Func<string, DateTime, CancellationToken, Task<Result>> ustawAtrybutyPliku,
            CancellationToken cancellationToken = default)
        {
            // The two argument checks and the directory check all run before any connection is
            // opened, so invalid input costs no database round trip.
            if (string.IsNullOrEmpty(idPliku))
                return Result.Failure(new Error("ZapiszPlik.SQLParameter", "idPliku: parametr jest wymagany!"));
            if (string.IsNullOrEmpty(sciezka))
                return Result.Failure(new Error("ZapiszPlik.SQLParameter", "sciezka: parametr jest wymagany!"));
            // The target directory must already exist. It is not created here.
            if (!Directory.Exists(sciezka))
                return Result.Failure(new Error(nameof(ZapiszPlik), $"Ścieżka \"{sciezka}\" nie istnieje!"));
            try
            {
                // Opens its own connection, so the callbacks run while this connection and reader
                // are still open.
                using (var connection = await _connectionFactory.CreateConnectionAsync(cancellationToken).ConfigureAwait(false))
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PLIKI_PLIK"
                })
                {
                    // The same procedure and parameters as PobierzPlik. The difference is that the
                    // blob is streamed here rather than buffered.
                    cmd.Parameters.AddWithValue("@P_ID_PLIKU", idPliku);
                    cmd.Parameters.AddWithValue("@P_BLOB", true);
                    // SequentialAccess streams the blob instead of buffering the row. Columns must
                    // then be read in ascending ordinal order, and NAZWA and DATA_PLIKU are read
                    // before PLIK for that reason.
                    using (var reader = await cmd.ExecuteReaderAsync(CommandBehavior.SequentialAccess, cancellationToken).ConfigureAwait(false))
                    {
                        // Only the first returned row is written. A second row with the same id
                        // would be ignored.
                        if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Both ordinals are looked up by name. Under SequentialAccess they
                            // must still be read in column order, and that order comes from the
                            // procedure's result set.
                            string nazwa = reader.SafeGetString(reader.GetOrdinal("NAZWA"));
                            DateTime date = reader.SafeGetDateTime(reader.GetOrdinal("DATA_PLIKU"));
                            var ordinal = reader.GetOrdinal("PLIK");
                            // The file name comes from the database; only its last segment is used,
                            // so the file stays in sciezka. An existing file at that path is
                            // handled by the zapisPliku callback, not here.
                            string outputPath = Path.Combine(sciezka, Path.GetFileName(nazwa));
                            // The stream handed to zapisPliku carries the column bytes exactly as
                            // stored. No inflation happens here, unlike PobierzPlik, so the
                            // callback receives the compressed form written by PlikiDodaj. A NULL
                            // blob throws instead, and the catch below turns that into an
                            // Exception result.
                            if (!await reader.IsDBNullAsync(ordinal, cancellationToken).ConfigureAwait(false))
                            {
                                // The stream is valid only while the reader stays on this row.
                                // zapisPliku must consume it fully before returning.
                                using (var sqlStream = reader.GetStream(ordinal))
                                {
                                    // outputPath, which sits inside sciezka, is passed to the
                                    // callback together with the token, so the callback can
                                    // observe cancellation while copying.
                                    var resultZapisPliku = await zapisPliku(sqlStream, outputPath, cancellationToken).ConfigureAwait(false);
                                    // Only an exception result stops the method here. A Failure
                                    // result from the callback falls through, and the attributes
                                    // are still set.
                                    if (resultZapisPliku.IsException)
                                    {
                                        // An Exception result from the callback is returned as a
                                        // Failure that carries the callback's Error. Callers
                                        // therefore see Failure, not Exception, for write errors
                                        // that the callback caught.
                                        return Result.Failure(resultZapisPliku.Error);
                                    }
                                }
                                // File attributes are set after the write stream is closed, so the
                                // date is applied to the finished file.
                                var resultUstawAtrybutyPliku = await ustawAtrybutyPliku(outputPath, date, cancellationToken).ConfigureAwait(false);
                                // The attribute callback gets the DATA_PLIKU value read before the
                                // blob. An Exception result here is also turned into a Failure.
                                if (resultUstawAtrybutyPliku.IsException)
                                {
                                    return Result.Failure(resultUstawAtrybutyPliku.Error);
                                }
                            }
                            else { throw new InvalidOperationException("Kolumna 'PLIK' nie może zawierać wartości NULL"); }
                        }
                        // If no row matches idPliku, nothing is written and the result is still
                        // success.
                        return Result.Success();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the reader, from GetStream and from callbacks that throw rather than
                // return end here as an Exception result.
                _logger.LogError(ex, $"Błąd {nameof(ZapiszPlik)}");
                return Result.Exception(new Error(nameof(ZapiszPlik), ex.Message));
            }
        }

        /// <summary>
        /// Stores one file record together with its content on the caller's connection. The content
        /// is compressed into a temporary file first, and that file is then streamed into the
        /// PLIKI_DODAJ call.
        /// </summary>
        public async Task<Result> PlikiDodaj(SqlConnection connection, Plik plik, string filePath,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // An existing id_pliku makes the call a no-op that returns success, so repeated
                // delivery of the same file does not insert twice. A null id is checked as an
                // empty string.
                var jestRekord = await JestRekord(connection, "pliki", "id_pliku = @P_ID_PLIKU",
                    new[] { new SqlParameter("@P_ID_PLIKU", (object)plik.IdPliku ?? string.Empty) }, cancellationToken).ConfigureAwait(false);
                // JestRekord returns non-success both for "no row" and for a query error. In
                // either case, the insert below is attempted.
                if (jestRekord.IsSuccess)
                {
                    // This early return skips compression entirely, so the source file is not
                    // opened when the record already exists.
                    return Result.Success();
                }
                else
                {
                    // Reached when JestRekord returns Failure or Exception. In both cases the
                    // procedure is called on the same connection.
                    using (var cmd = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = CommandType.StoredProcedure,
                        CommandText = "PLIKI_DODAJ"
                    })
                    {
                        // Apart from Wersja, the fields are passed through AddWithValue as they
                        // are, with no empty-to-NULL mapping.
                        cmd.Parameters.AddWithValue("@P_ID_PLIKU", plik.IdPliku);
                        cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", plik.IdPrzesylki);
                        cmd.Parameters.AddWithValue("@P_NAZWA", plik.Nazwa);
                        cmd.Parameters.AddWithValue("@P_SCIEZKA", plik.Sciezka);
                        cmd.Parameters.AddWithValue("@P_TYP_ID", plik.IdTypu);
                        cmd.Parameters.AddWithValue("@P_TYP", plik.Typ);
                        // The order number and the CRC are stored as supplied. This method
                        // computes neither of them from the file.
                        cmd.Parameters.AddWithValue("@P_KOLEJNOSC", plik.Kolejnosc);
                        cmd.Parameters.AddWithValue("@P_CRC", plik.CRC);
                        cmd.Parameters.AddWithValue("@P_WERSJA", !string.IsNullOrEmpty(plik.Wersja) ? (object)plik.Wersja : DBNull.Value);
                        // The record date comes from plik.Data, not from the file system timestamp
                        // of filePath.
                        cmd.Parameters.AddWithValue("@P_DATA", plik.Data);
                        // The file is first deflated into a temporary file, so the database
                        // receives a finished compressed stream. The file is read back as a stream
                        // rather than loaded into memory, and size -1 on VarBinary means
                        // varbinary(max).
                        string tmpFilePath = Path.Combine(FileTools.PobierzFolderTymczasowy(), Path.GetRandomFileName());
                        try
                        {
                            // The source is opened read-only with FileShare.Read, so other readers
                            // of filePath are not blocked while it is compressed.
                            using (Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            using (Stream tempFileStream = new FileStream(tmpFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                            {
                                // This deflater writes a zlib header and trailer, which is the
                                // format PobierzPlik and ZapiszPlik consumers expect when
                                // inflating. BEST_COMPRESSION favours size over speed.
                                using (var deflateStream = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(tempFileStream,
                                    new ICSharpCode.SharpZipLib.Zip.Compression.Deflater(ICSharpCode.SharpZipLib.Zip.Compression.Deflater.BEST_COMPRESSION)))
                                {
                                    // Copies in BUFFER_SIZE chunks and observes the cancellation
                                    // token between chunks. A cancellation here skips the insert,
                                    // and the finally block removes the temporary file.
                                    await fileStream.CopyToAsync(deflateStream, Consts.BUFFER_SIZE, cancellationToken).ConfigureAwait(false);
                                    // Finish flushes the last deflate block and the trailer.
                                    // Without it, the temp file would hold a truncated stream.
                                    deflateStream.Finish();
                                }
                                // The temp file is reopened only after the deflater stream is
                                // disposed. By default, disposing it also closes tempFileStream,
                                // which was opened with FileShare.None.
                                using (Stream readStream = new FileStream(tmpFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    // The parameter value is an open Stream, so SqlClient reads
                                    // the file while the command executes. This is why readStream
                                    // must stay open until ExecuteNonQueryAsync completes.
                                    cmd.Parameters.Add("@P_PLIK", SqlDbType.VarBinary, -1).Value = readStream;
                                    // A failure of the procedure leaves the temporary file to be
                                    // deleted in the finally block and then reaches the catch as
                                    // an Exception result.
                                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                                }
                            }
                        }
                        finally
                        {
                            // The temp file is removed whether or not the insert succeeded,
                            // including on cancellation.
                            if (File.Exists(tmpFilePath))
                                File.Delete(tmpFilePath);
                        }
                        // Reached only after the insert and the cleanup have both run without
                        // throwing.
                        return Result.Success();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PlikiDodaj)}");
                return Result.Exception(new Error(nameof(PlikiDodaj), ex.Message));
            }
        }

        /// <summary>
        /// Reads the status text of one shipment on the caller's connection. PaczkiDodaj uses this
        /// to pick the status of a new package.
        /// </summary>
        public async Task<Result<string>> PobierzStatusPrzesylki(SqlConnection connection, string idPrzesylki,
            CancellationToken cancellationToken = default)
        {
            // An empty id returns Failure before any query, and PaczkiDodaj passes that Failure on
            // to its own caller.
            if (string.IsNullOrEmpty(idPrzesylki))
                return Result<string>.Failure(new Error("PobierzStatusPrzesylki.SQLParameter",
                    "idPrzesylki: parametr jest wymagany!"));
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.Text,
                    CommandText = "SELECT status FROM przesylki WHERE id_przesylki = @P_ID_PRZESYLKI"
                })
                {
                    // The id goes in as a parameter, and the statement has no ORDER BY. If several
                    // rows shared an id, the first one returned would be used.
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                    string status = string.Empty;
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Reads column 0 through SafeGetString. How a NULL status is mapped is
                            // decided by that helper.
                            status = reader.SafeGetString(0);
                        }
                        // A missing shipment yields success with an empty status. PaczkiDodaj then
                        // treats it like any status outside its list.
                        return Result<string>.Success(status);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PobierzStatusPrzesylki)}");
                return Result<string>.Exception(new Error(nameof(PobierzStatusPrzesylki), ex.Message));
            }
        }

        /// <summary>
        /// Inserts a shipment row through PRZESYLKI_DODAJ unless JestRekord already finds the id on
        /// the caller's connection.
        /// </summary>
        public async Task<Result> PrzesylkiDodaj(SqlConnection connection, Przesylka przesylka,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // An already stored shipment returns success without updating any of its fields.
                var jestRekord = await JestRekord(connection, "przesylki", "id_przesylki = @P_ID_PRZESYLKI",
                    new[] { new SqlParameter("@P_ID_PRZESYLKI", (object)przesylka.IdPrzesylki ?? string.Empty) }, cancellationToken).ConfigureAwait(false);
                // A Failure or Exception from JestRekord both lead to the insert below. A database
                // error in the check therefore surfaces, if at all, from the insert.
                if (jestRekord.IsSuccess)
                {
                    return Result.Success();
                }
                // The insert runs on the same connection as the existence check, without a
                // transaction around the two.
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PRZESYLKI_DODAJ"
                })
                {
                    // Empty strings are stored as NULL, so the database never holds '' for these
                    // optional fields.
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", !string.IsNullOrEmpty(przesylka.IdPrzesylki) ? (object)przesylka.IdPrzesylki : DBNull.Value);
                    // The type id and type name are sent as two separate values. Neither is looked
                    // up or checked against the other here.
                    cmd.Parameters.AddWithValue("@P_PRZESYLKA_TYP_ID", !string.IsNullOrEmpty(przesylka.IdTypuPrzesylki) ? (object)przesylka.IdTypuPrzesylki : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_PRZESYLKA_TYP", !string.IsNullOrEmpty(przesylka.TypPrzesylki) ? (object)przesylka.TypPrzesylki : DBNull.Value);
                    // DataWpisu is sent as it is, without the MinValue-to-NULL mapping applied to
                    // the three dates below.
                    cmd.Parameters.AddWithValue("@P_DATA_WPISU", przesylka.DataWpisu);
                    cmd.Parameters.AddWithValue("@P_APLIKACJA_GUID_ZRODLO", !string.IsNullOrEmpty(przesylka.IdAplikacjiZrodlo) ? (object)przesylka.IdAplikacjiZrodlo : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_APLIKACJA_GUID_CEL", !string.IsNullOrEmpty(przesylka.IdAplikacjiCel) ? (object)przesylka.IdAplikacjiCel : DBNull.Value);
                    // Wersja and WersjaPop are stored as separate text fields, so the previous
                    // version is not derived from the current one.
                    cmd.Parameters.AddWithValue("@P_WERSJA", !string.IsNullOrEmpty(przesylka.Wersja) ? (object)przesylka.Wersja : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_WERSJA_POP", !string.IsNullOrEmpty(przesylka.WersjaPop) ? (object)przesylka.WersjaPop : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_NAZWA", !string.IsNullOrEmpty(przesylka.Nazwa) ? (object)przesylka.Nazwa : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_OPIS", !string.IsNullOrEmpty(przesylka.Opis) ? (object)przesylka.Opis : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_KIERUNEK", !string.IsNullOrEmpty(przesylka.Kierunek) ? (object)przesylka.Kierunek : DBNull.Value);
                    // DateTime.MinValue stands for "no date" and is sent as NULL. It also lies
                    // below the range of the SQL Server datetime type.
                    cmd.Parameters.AddWithValue("@P_DATA_ODB_WYS", przesylka.DataOdbWys.Equals(DateTime.MinValue) ? DBNull.Value : (object)przesylka.DataOdbWys);
                    // The same MinValue rule as for DataOdbWys applies to the start of the
                    // execution window.
                    cmd.Parameters.AddWithValue("@P_DATA_WYK_OD", przesylka.DataWykOd.Equals(DateTime.MinValue) ? DBNull.Value : (object)przesylka.DataWykOd);
                    // The end of the execution window is what ListaPrzesylekPrzeterminowanych
                    // later compares against the current day.
                    cmd.Parameters.AddWithValue("@P_DATA_WYK_DO", przesylka.DataWykDo.Equals(DateTime.MinValue) ? DBNull.Value : (object)przesylka.DataWykDo);
                    // The model property IloscPaczek feeds the procedure parameter
                    // @P_ILOSC_CZESCI, and ListaPrzesylekDoScalenia reads the column ilosc_czesci
                    // back into the same property.
                    cmd.Parameters.AddWithValue("@P_ILOSC_CZESCI", przesylka.IloscPaczek);
                    cmd.Parameters.AddWithValue("@P_ROZMIAR", przesylka.Rozmiar);
                    // An empty status becomes NULL. Which default status the procedure applies in
                    // that case is up to the procedure.
                    cmd.Parameters.AddWithValue("@P_STATUS", (!string.IsNullOrEmpty(przesylka.Status)) ? (object)przesylka.Status : DBNull.Value);
                    // The three flags are passed as they are. None of them is interpreted by this
                    // repository.
                    cmd.Parameters.AddWithValue("@P_USUWANIE", przesylka.Usuwanie);
                    cmd.Parameters.AddWithValue("@P_AUTOMAT", przesylka.Automat);
                    cmd.Parameters.AddWithValue("@P_PRIORYTET", przesylka.Priorytet);
                    // Nothing is read back, so Success means only that the procedure did not raise
                    // an error.
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PrzesylkiDodaj)}");
                return Result.Exception(new Error(nameof(PrzesylkiDodaj), ex.Message));
            }
        }

        /// <summary>
        /// Delegates entirely to PRZESYLKI_USTAW_STATUS. The per-installation overload below writes
        /// pdi and przesylki directly instead.
        /// </summary>
        public async Task<Result> PrzesylkiUstawStatus(SqlConnection connection, string idPrzesylki, string status,
            CancellationToken cancellationToken = default)
        {
            // Both checks run before the try block, so invalid arguments give a Failure without
            // touching the connection.
            if (string.IsNullOrEmpty(idPrzesylki))
                return Result.Failure(new Error("PrzesylkiUstawStatus.SQLParameter",
                    "idPrzesylki: parametr jest wymagany!"));
            if (string.IsNullOrEmpty(status))
                return Result.Failure(new Error("PrzesylkiUstawStatus.SQLParameter", "status: parametr jest wymagany!"));
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PRZESYLKI_USTAW_STATUS"
                })
                {
                    // Whether the call also changes package or pdi rows is up to
                    // PRZESYLKI_USTAW_STATUS. This method writes nothing else itself.
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                    cmd.Parameters.AddWithValue("@P_STATUS", status);
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PrzesylkiUstawStatus)}");
                return Result.Exception(new Error(nameof(PrzesylkiUstawStatus), ex.Message));
            }
        }

        /// <summary>
        /// Sets the status for one installation's pdi row and then copies the same status onto the
        /// shipment row itself, both on the caller's connection.
        /// </summary>
        public async Task<Result> PrzesylkiUstawStatus(SqlConnection connection, string idPrzesylki, string idInstalacji,
            string status, CancellationToken cancellationToken = default)
        {
            // This overload's guards use the error code prefix "StatusPrzesylki" rather than the
            // method name.
            if (string.IsNullOrEmpty(idPrzesylki))
                return Result.Failure(new Error("StatusPrzesylki.SQLParameter",
                    "idPrzesylki: parametr jest wymagany!"));
            if (string.IsNullOrEmpty(idInstalacji))
                return Result.Failure(new Error("StatusPrzesylki.SQLParameter",
                    "idInstalacji: parametr jest wymagany!"));
            if (string.IsNullOrEmpty(status))
                return Result.Failure(new Error("StatusPrzesylki.SQLParameter",
                    "status: parametr jest wymagany!"));
            // The per-installation pdi status is set first. The przesylki row is updated only if
            // that succeeded. The two writes are not in one transaction, so a failure in the
            // second leaves pdi already changed.
            var resultPDI = await PDIUstawStatus(
                    connection: connection,
                    idPrzesylki: idPrzesylki,
                    idInstalacji: idInstalacji,
                    status: status,
                    cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            // Any non-success result from PDIUstawStatus is wrapped as a Failure here, so an
            // exception there is not reported as an exception here.
            if (!resultPDI.IsSuccess)
            {
                // The inner error is flattened to text with ToFormattedMessage, so its original
                // code survives only inside the message.
                return Result.Failure(new Error(nameof(PrzesylkiUstawStatus), resultPDI.Error.ToFormattedMessage()));
            }
            try
            {
                // The UPDATE is not filtered by installation. Every installation linked to the
                // shipment sees the shipment-level status change.
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.Text,
                    CommandText = "UPDATE przesylki SET status = @P_STATUS WHERE id_przesylki = @P_ID_PRZESYLKI"
                })
                {
                    // An id with no matching row updates nothing, and the method still returns
                    // Success.
                    cmd.Parameters.AddWithValue("@P_STATUS", status);
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PrzesylkiUstawStatus)}");
                return Result.Exception(new Error(nameof(PrzesylkiUstawStatus), ex.Message));
            }
        }

        /// <summary>
        /// Runs PRZESYLKI_WSZYSTKIE_PACZKI for one shipment on the caller's connection. Its name
        /// suggests a completeness check, but only the absence of an exception is reported back.
        /// </summary>
        public async Task<Result> WszystkiePaczkiPrzesylki(SqlConnection connection, string idPrzesylki,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(idPrzesylki))
                return Result.Failure(new Error("WszystkiePaczkiPrzesylki.SQLParameter",
                    "idPrzesylki: parametr jest wymagany!"));
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PRZESYLKI_WSZYSTKIE_PACZKI"
                })
                {
                    // Only the shipment id is passed. No installation or status is given to the
                    // procedure.
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                    // The procedure's effect is not inspected. Success is returned unless it
                    // throws.
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(WszystkiePaczkiPrzesylki)}");
                return Result.Exception(new Error(nameof(WszystkiePaczkiPrzesylki), ex.Message));
            }
            // The success return sits after the try block, reached only when the using block
            // completes without an exception.
            return Result.Success();
        }

        public async Task<Result<List<string>>> ListaPrzesylek(SqlConnection connection, string idInstalacji, string commandText,
            CancellationToken cancellationToken)
        {
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.Text,
                    CommandText = commandText
                })
                {
                    // The installation id is always bound. Command text that does not reference it
                    // still runs, because an unused parameter is simply declared and ignored.
                    cmd.Parameters.AddWithValue("@P_ID_INSTALACJI", idInstalacji);
                    // Starts empty, so a query with no rows yields Success with an empty list
                    // rather than a Failure.
                    var ids = new List<string>();
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        string id;
                        // Reads until the reader is exhausted. Cancellation is observed between
                        // rows.
                        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            id = reader.SafeGetString(0);
                            // NULL and empty ids are skipped. Duplicates are kept, so two pdi rows
                            // with the same shipment and installation would list that id twice.
                            if (!string.IsNullOrEmpty(id))
                            {
                                ids.Add(id);
                            }
                        }
                    }
                    // The list keeps the order in which the server returned the rows. None of the
                    // queries passed in uses ORDER BY.
                    return Result<List<string>>.Success(ids);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(ListaPrzesylek)}");
                return Result<List<string>>.Exception(new Error(nameof(ListaPrzesylek), ex.Message));
            }
        }

        /// <summary>
        /// Supplies the query for shipments in status INP and delegates the rest to the shared
        /// runner.
        /// </summary>
        public async Task<Result<List<string>>> ListaPrzesylek(SqlConnection connection, string idInstalacji,
            CancellationToken cancellationToken)
        {
            try
            {
                // Shipments in INP that are linked through pdi to this installation. The status
                // tested is the shipment's, not the pdi row's.
                var query = @"SELECT p.id_przesylki 
                                 FROM przesylki p 
                                 JOIN pdi 
                                   ON pdi.id_przesylki = p.id_przesylki 
                                  AND pdi.id_instalacji = @P_ID_INSTALACJI
                                WHERE p.status = 'INP'";
                // The runner's own catch already turns errors into Exception results. The catch
                // here is logged under the name "ListaPrzesylekInstalacji" instead.
                return await ListaPrzesylek(connection, idInstalacji, query, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Błąd ListaPrzesylekInstalacji");
                return Result<List<string>>.Exception(new Error("ListaPrzesylekInstalacji", ex.Message));
            }
        }

        /// <summary>
        /// Opens its own connection and returns the shipments matching the filter as XML, mirroring
        /// ListaPlikow for shipments.
        /// </summary>
        public async Task<Result<string>> ListaPrzesylek(FiltrPrzesylek filtrPrzesylek,
            CancellationToken cancellationToken = default)
        {
            try
            {
                using (var connection = await _connectionFactory.CreateConnectionAsync(cancellationToken).ConfigureAwait(false))
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PRZESYLKI_POKAZ"
                })
                {
                    // Each text field follows the empty-to-NULL rule, and a NULL tells
                    // PRZESYLKI_POKAZ to ignore that field.
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", !string.IsNullOrEmpty(filtrPrzesylek.IdPrzesylki) ? (object)filtrPrzesylek.IdPrzesylki : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_PRZESYLKA_TYP", !string.IsNullOrEmpty(filtrPrzesylek.TypPrzesylki) ? (object)filtrPrzesylek.TypPrzesylki : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_APLIKACJA_ZRODLO", !string.IsNullOrEmpty(filtrPrzesylek.IdAplikacjiZrodlo) ? (object)filtrPrzesylek.IdAplikacjiZrodlo : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_APLIKACJA_CEL", !string.IsNullOrEmpty(filtrPrzesylek.IdAplikacjiCel) ? (object)filtrPrzesylek.IdAplikacjiCel : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_WERSJA", !string.IsNullOrEmpty(filtrPrzesylek.Wersja) ? (object)filtrPrzesylek.Wersja : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_WERSJA_POP", !string.IsNullOrEmpty(filtrPrzesylek.WersjaPoprzednia) ? (object)filtrPrzesylek.WersjaPoprzednia : DBNull.Value);
                    // The date pairs below become yyyyMMdd text, the same as in ListaPlikow, so
                    // any time of day in the filter is lost.
                    cmd.Parameters.AddWithValue("@P_KIERUNEK", !string.IsNullOrEmpty(filtrPrzesylek.Kierunek) ? (object)filtrPrzesylek.Kierunek : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_ODB_WYS_POCZ", filtrPrzesylek.DataOdbWysPoczatek.HasValue ? (object)filtrPrzesylek.DataOdbWysPoczatek.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_ODB_WYS_KON", filtrPrzesylek.DataOdbWysKoniec.HasValue ? (object)filtrPrzesylek.DataOdbWysKoniec.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WYK_OD_POCZ", filtrPrzesylek.DataWykOdPoczatek.HasValue ? (object)filtrPrzesylek.DataWykOdPoczatek.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WYK_OD_KON", filtrPrzesylek.DataWykOdKoniec.HasValue ? (object)filtrPrzesylek.DataWykOdKoniec.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WYK_DO_POCZ", filtrPrzesylek.DataWykDoPoczatek.HasValue ? (object)filtrPrzesylek.DataWykDoPoczatek.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WYK_DO_KON", filtrPrzesylek.DataWykDoKoniec.HasValue ? (object)filtrPrzesylek.DataWykDoKoniec.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WPISU_POCZ", filtrPrzesylek.DataWpisuPoczatek.HasValue ? (object)filtrPrzesylek.DataWpisuPoczatek.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_DATA_WPISU_KON", filtrPrzesylek.DataWpisuKoniec.HasValue ? (object)filtrPrzesylek.DataWpisuKoniec.Value.ToString(DATE_FORMAT) : DBNull.Value);
                    // Status is a single value. This method cannot ask for several statuses at
                    // once.
                    cmd.Parameters.AddWithValue("@P_STATUS", !string.IsNullOrEmpty(filtrPrzesylek.Status) ? (object)filtrPrzesylek.Status : DBNull.Value);
                    // INSTALACJA
                    cmd.Parameters.AddWithValue("@P_ID_INSTALACJI", !string.IsNullOrEmpty(filtrPrzesylek.IdInstalacji) ? (object)filtrPrzesylek.IdInstalacji : DBNull.Value);
                    // The rows become XML with root PRZESYLKI and one PRZESYLKA element per row.
                    // WriteXml without a mode writes no schema either.
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    using (var dataSet = new DataSet("PRZESYLKI"))
                    using (var dataTable = new DataTable("PRZESYLKA"))
                    {
                        // The whole result set is held in the DataTable before the XML is
                        // produced.
                        dataTable.Load(reader);
                        dataSet.Tables.Add(dataTable);
                        using (TextWriter writer = new StringWriter())
                        {
                            // The output shape matches ListaPlikow apart from the element names,
                            // so the same parser can handle both with different names.
                            dataSet.WriteXml(writer);
                            await writer.FlushAsync(cancellationToken).ConfigureAwait(false);
                            return Result<string>.Success(writer.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(ListaPrzesylek)}");
                return Result<string>.Exception(new Error(nameof(ListaPrzesylek), ex.Message));
            }
        }

        /// <summary>
        /// Marks shipments as overdue (PTR) on the caller's connection. The version-59 switch
        /// decides whether one shipment or the whole database is affected.
        /// </summary>
        public async Task<Result> PrzeterminowanaPrzesylka(SqlConnection connection, string idPrzesylki,
            CancellationToken cancellationToken)
        {
            // Here the id check sits inside the try block, unlike in the other methods, but it
            // still returns Failure before any query runs.
            try
            {
                if (string.IsNullOrEmpty(idPrzesylki))
                    return Result.Failure(new Error("PrzeterminowanaPrzesylka.SQLParameter",
                        "idPrzesylki: parametr jest wymagany!"));
                // The version is read through the private overload on the same connection, so it
                // reflects the schema this connection sees.
                var wersjaBazy = await WersjaBazy(connection, cancellationToken).ConfigureAwait(false);
                if (!wersjaBazy.IsSuccess)
                {
                    // Version-dependent callers stop when the version cannot be read, so no write
                    // runs on an unknown schema.
                    return Result.Failure(new Error($"{nameof(PrzeterminowanaPrzesylka)}.{nameof(WersjaBazy)}",
                        wersjaBazy.Error.ToString()));
                }
                // The schema version read from the wersja table picks the code path. Below 59, the
                // stored procedures are used. From 59 on, inline statements are used instead. An
                // empty wersja table yields "0", so it takes the below-59 branch.
                if (int.Parse(wersjaBazy.Value) < 59)
                {
                    // The procedure takes no parameters here, so whichever shipments it marks is
                    // entirely its own decision.
                    using (var cmd = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = CommandType.StoredProcedure,
                        CommandText = "PRZESYLKI_PRZETERMINOWANE"
                    })
                    {
                        // This branch ignores idPrzesylki. The procedure runs once for the whole
                        // database, and the following UPDATE then touches every pdi row whose
                        // shipment is PTR.
                        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    }
                    // This must run after PRZESYLKI_PRZETERMINOWANE, because it only copies PTR
                    // down to pdi rows of shipments already marked PTR. Rows still at INP are the
                    // only ones changed.
                    using (var cmd = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = CommandType.Text,
                        CommandText = @"UPDATE pdi 
                                           SET pdi.status = 'PTR' 
                                         FROM przesylki p 
                                         INNER JOIN pdi 
                                             ON p.id_przesylki = pdi.id_przesylki 
                                        WHERE p.status = 'PTR' 
                                          AND pdi.status = 'INP'"
                    })
                    {
                        // Nothing limits this UPDATE to the shipment passed in, which matches the
                        // database-wide procedure call before it.
                        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    }
                }
                else
                {
                    // The steps run in this order: pdi, then paczki, then przesylki. The shipment
                    // row moves from WPP to PTR last, so the child rows are already marked when it
                    // changes. None of the three statements share a transaction.
                    using (var cmd = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = CommandType.Text,
                        CommandText = @"UPDATE pdi 
                                           SET status = 'PTR' 
                                         WHERE id_przesylki = @P_ID_PRZESYLKI 
                                           AND status = 'INP'"
                    })
                    {
                        // Only pdi rows of this shipment that are still INP change. Rows already
                        // in another status keep it.
                        cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    }
                    using (var cmd = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = CommandType.Text,
                        CommandText = @"UPDATE paczki 
                                           SET status = 'PTR' 
                                         WHERE id_przesylki = @P_ID_PRZESYLKI 
                                           AND status = 'INP'"
                    })
                    {
                        // The same INP-to-PTR rule is applied to the shipment's package rows, with
                        // no installation filter.
                        cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    }
                    using (var cmd = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = CommandType.Text,
                        CommandText = @"UPDATE przesylki 
                                           SET status = 'PTR' 
                                         WHERE id_przesylki = @P_ID_PRZESYLKI 
                                           AND status = 'WPP'"
                    })
                    {
                        // A shipment that is not in WPP is left untouched. Its pdi and package
                        // rows have still been changed by the two statements above.
                        cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    }
                }
                // Success does not say whether any rows changed. A shipment id that matches
                // nothing still returns Success.
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PrzeterminowanaPrzesylka)}");
                return Result.Exception(new Error(nameof(PrzeterminowanaPrzesylka), ex.Message));
            }
        }

        /// <summary>
        /// Returns ids of WPP shipments linked to the installation whose execution window ended
        /// before today. These are the inputs for PrzeterminowanaPrzesylka.
        /// </summary>
        public async Task<Result<List<string>>> ListaPrzesylekPrzeterminowanych(SqlConnection connection, string idInstalacji, CancellationToken cancellationToken)
        {
            try
            {
                // Style 112 turns both dates into yyyymmdd text, so the comparison is by calendar
                // day on the server clock. A data_wyk_do of today is not yet overdue, and
                // yesterday is. Null dates never match.
                var query = @"SELECT p.id_przesylki 
                                 FROM przesylki p 
                                 JOIN pdi ON  
                                  pdi.id_przesylki = p.id_przesylki 
                                  AND pdi.id_instalacji = @P_ID_INSTALACJI 
                                WHERE p.status = 'WPP' 
                                  AND CONVERT(CHAR(8), p.data_wyk_do, 112) < CONVERT(CHAR(8), GETDATE(), 112)";
                // Goes through the shared runner, so NULL ids are skipped and duplicates are kept
                // as they are.
                return await ListaPrzesylek(connection, idInstalacji, query, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(ListaPrzesylekPrzeterminowanych)}");
                return Result<List<string>>.Exception(new Error(nameof(ListaPrzesylekPrzeterminowanych), ex.Message));
            }
        }

        /// <summary>
        /// Lists WPP shipments linked to the installation without any date check, so an overdue WPP
        /// shipment appears both here and in ListaPrzesylekPrzeterminowanych.
        /// </summary>
        public async Task<Result<List<string>>> ListaPrzesylekDoPobrania(SqlConnection connection, string idInstalacji,
            CancellationToken cancellationToken)
        {
            try
            {
                var query = @"SELECT p.id_przesylki 
                                 FROM przesylki p 
                                 JOIN pdi 
                                   ON pdi.id_przesylki = p.id_przesylki 
                                  AND pdi.id_instalacji = @P_ID_INSTALACJI
                                WHERE p.status = 'WPP'";
                // Errors inside the runner come back as its own Exception result. The catch here
                // only covers the delegation itself.
                return await ListaPrzesylek(connection, idInstalacji, query, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(ListaPrzesylekDoPobrania)}");
                return Result<List<string>>.Exception(new Error(nameof(ListaPrzesylekDoPobrania), ex.Message));
            }
        }

        /// <summary>
        /// Lists a shipment's packages for one installation and direction on the caller's
        /// connection, turning each row into a Paczka that carries the FTP path, user, password and
        /// CRC.
        /// </summary>
        public async Task<Result<List<Paczka>>> ListaPaczek(SqlConnection connection, string idInstalacji,
            string kierunek, string idPrzesylki, CancellationToken cancellationToken = default)
        {
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PACZKI_LISTA"
                })
                {
                    // The command is freshly created, so clearing leaves the parameter list
                    // exactly as empty as it already was.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@P_ID_INSTALACJI", idInstalacji);
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI",
                        !string.IsNullOrEmpty(idPrzesylki) ? (object)idPrzesylki : DBNull.Value);
                    // Kierunek is passed as it is, with no empty-to-NULL mapping, unlike the
                    // shipment id above.
                    cmd.Parameters.AddWithValue("@P_KIERUNEK", kierunek);
                    // Only packages flagged for automatic handling are requested. IdInstalacji is
                    // taken from the argument, not from the result set.
                    cmd.Parameters.AddWithValue("@P_AUTOMAT", true);
                    var paczki = new List<Paczka>();
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        Paczka paczka;
                        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Each column is looked up by name for every row. A missing column in
                            // the procedure's result makes GetOrdinal throw, and that ends as an
                            // Exception result.
                            paczka = new Paczka
                            {
                                IdPaczki = reader.SafeGetString(reader.GetOrdinal("id_paczki")),
                                IdPrzesylki = reader.SafeGetString(reader.GetOrdinal("id_przesylki")),
                                IdInstalacji = idInstalacji,
                                FtpSciezka = reader.SafeGetString(reader.GetOrdinal("sciezka")),
                                FtpUzytkownik = reader.SafeGetString(reader.GetOrdinal("uzytkownik")),
                                FtpHaslo = reader.SafeGetString(reader.GetOrdinal("haslo")),
                                CRC = reader.SafeGetString(reader.GetOrdinal("crc"))
                            };
                            // Rows are kept in reader order. An empty result set gives an empty
                            // list with Success.
                            paczki.Add(paczka);
                        }
                    }
                    return Result<List<Paczka>>.Success(paczki);
                }
            }
            catch (Exception ex)
            {
                // The log text and error code use "PaczkiLista" rather than the method name.
                _logger.LogError(ex, "Błąd PaczkiLista");
                return Result<List<Paczka>>.Exception(new Error("PaczkiLista", ex.Message));
            }
        }

        /// <summary>
        /// Asks PRZESYLKI_CZY_SCALIC which shipments are candidates for merging and returns them as
        /// partly filled Przesylka objects.
        /// </summary>
        public async Task<Result<List<Przesylka>>> ListaPrzesylekDoScalenia(SqlConnection connection,
            CancellationToken cancellationToken)
        {
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PRZESYLKI_CZY_SCALIC"
                })
                {
                    // NULL asks the procedure for all shipments rather than for one.
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", DBNull.Value);
                    // Starts empty, so no candidates gives Success with an empty list.
                    var przesylki = new List<Przesylka>();
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        Przesylka przesylka;
                        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Only the id, the part count and the size are filled in. Every other
                            // Przesylka field keeps its default value.
                            przesylka = new Przesylka
                            {
                                IdPrzesylki = reader.SafeGetString(reader.GetOrdinal("id_przesylki")),
                                IloscPaczek = reader.SafeGetInt(reader.GetOrdinal("ilosc_czesci")),
                                Rozmiar = reader.SafeGetInt(reader.GetOrdinal("rozmiar"))
                            };
                            // The objects are returned unsaved. Nothing here writes them back to
                            // the database.
                            przesylki.Add(przesylka);
                        }
                    }
                    return Result<List<Przesylka>>.Success(przesylki);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(ListaPrzesylekDoScalenia)}");
                return Result<List<Przesylka>>.Exception(new Error(nameof(ListaPrzesylekDoScalenia), ex.Message));
            }
        }

        /// <summary>
        /// Returns ids of shipments in status POB that are linked to the installation through pdi.
        /// </summary>
        public async Task<Result<List<string>>> ListaPrzesylekPobranych(SqlConnection connection, string idInstalacji,
            CancellationToken cancellationToken)
        {
            try
            {
                // Here the filter on installation sits in WHERE rather than in the JOIN. For an
                // inner join, the result is the same.
                var query = @"SELECT pdi.id_przesylki
                                 FROM pdi 
                                 JOIN przesylki p 
                                   ON p.id_przesylki = pdi.id_przesylki
                                WHERE pdi.id_instalacji = @P_ID_INSTALACJI
                                  AND p.status = 'POB'";
                // The query selects pdi.id_przesylki, which the join makes equal to the shipment
                // id, so column 0 holds the same value as in the other lists.
                return await ListaPrzesylek(connection, idInstalacji, query, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(ListaPrzesylekPobranych)}");
                return Result<List<string>>.Exception(new Error(nameof(ListaPrzesylekPobranych), ex.Message));
            }
        }

        /// <summary>
        /// Runs a parameterless procedure on the caller's connection. Which shipments it confirms
        /// is decided entirely by the procedure.
        /// </summary>
        public async Task<Result> PrzesylkiZatwierdzWyslane(SqlConnection connection,
            CancellationToken cancellationToken = default)
        {
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PRZESYLKI_ZATWIERDZ_WYSLANE"
                })
                {
                    // Runs without parameters over all shipments the procedure selects.
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    // No row count is read, so Success does not say whether anything was
                    // confirmed.
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                // The log text and error code use "ZatwierdzWyslane" rather than the method name.
                _logger.LogError(ex, "Błąd ZatwierdzWyslane");
                return Result.Exception(new Error("ZatwierdzWyslane", ex.Message));
            }
        }

        /// <summary>
        /// The package counterpart of PobierzStatusPrzesylki. It reads the status column of one
        /// paczki row on the caller's connection.
        /// </summary>
        public async Task<Result<string>> PobierzStatusPaczki(SqlConnection connection, string idPaczki,
            CancellationToken cancellationToken = default)
        {
            // An empty id returns Failure at once, without a query.
            if (string.IsNullOrEmpty(idPaczki))
            return Result<string>.Failure(new Error("PobierzStatusPaczki.SQLParameter",
                    "idPaczki: parametr jest wymagany!"));
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.Text,
                    CommandText = "SELECT status FROM paczki WHERE id_paczki = @P_ID_PACZKI"
                })
                {
                    // Bound as a parameter. Without ORDER BY, the first matching row wins if
                    // several share the id.
                    cmd.Parameters.AddWithValue("@P_ID_PACZKI", idPaczki);
                    string status = string.Empty;
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // The value is passed through SafeGetString, which decides how a NULL
                            // status is returned.
                            status = reader.SafeGetString(0);
                        }
                        // A missing package yields success with an empty status, not a failure.
                        return Result<string>.Success(status);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PobierzStatusPaczki)}");
                return Result<string>.Exception(new Error(nameof(PobierzStatusPaczki), ex.Message));
            }
        }

        /// <summary>
        /// Inserts a package on the caller's connection. It first checks for an existing id, reads
        /// the schema version and the parent shipment's status, then inserts through the procedure
        /// or inline SQL depending on the version.
        /// </summary>
        public async Task<Result> PaczkiDodaj(SqlConnection connection, Paczka paczka,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // An already stored package id returns success. Status and FTP data of the
                // existing row are left as they are.
                var jestRekord = await JestRekord(connection, "paczki", "id_paczki = @P_ID_PACZKI",
                    new[] { new SqlParameter("@P_ID_PACZKI", (object)paczka.IdPaczki ?? string.Empty) }, cancellationToken).ConfigureAwait(false);
                if (jestRekord.IsSuccess)
                {
                    return Result.Success();
                }
                // The version is read only after the existence check. An already stored package
                // therefore returns success without touching the database further.
                var wersjaBazy = await WersjaBazy(connection, cancellationToken).ConfigureAwait(false);
                // A version read error becomes a Failure here, so an unknown schema never reaches
                // either insert path.
                if (!wersjaBazy.IsSuccess)
                {
                    return Result.Failure(new Error(nameof(PaczkiDodaj), wersjaBazy.Error.ToString()));
                }
                // Parses the text produced by WersjaBazy, which is the decimal form of an int.
                var wersja = int.Parse(wersjaBazy.Value);
                // An empty paczka.IdPrzesylki makes this call return its guard Failure, so
                // PaczkiDodaj then fails without inserting.
                var statusPrzesylki = await PobierzStatusPrzesylki(connection, paczka.IdPrzesylki, cancellationToken).ConfigureAwait(false);
                if (!statusPrzesylki.IsSuccess)
                {
                    return Result.Failure(new Error(nameof(PaczkiDodaj), statusPrzesylki.Error.ToString()));
                }
                // If the shipment has already progressed to one of these statuses, the new package
                // inherits POB, or PTR when the shipment is PTR. Otherwise the caller's
                // paczka.Status is stored unchanged. The lookup uses the shipment's status text as
                // read, so a case difference fails Contains even though the PTR test ignores case.
                if (new string[] { "POB", "DOW", "WYK", "WZB", "NDT", "PTR" }.Contains(statusPrzesylki.Value))
                {
                    // For example, shipment status "DOW" gives the package "POB", "PTR" gives
                    // "PTR", and "WPP" leaves the caller's status in place.
                    paczka.Status = "POB";
                    if ("PTR".Equals(statusPrzesylki.Value, StringComparison.OrdinalIgnoreCase))
                        paczka.Status = "PTR";
                }
                // Only the connection is set up front. Command type, text and parameters are
                // filled in per version branch below.
                using (var cmd = new SqlCommand { Connection = connection })
                {
                    // Below version 59, PACZKI_DODAJ is called without an installation id. From 59
                    // on, the inline INSERT also stores id_instalacji. This is why
                    // @P_ID_INSTALACJI is added only in that branch.
                    if (wersja < 59)
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "PACZKI_DODAJ";
                    }
                    else
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = @"INSERT INTO paczki(id_paczki, id_przesylki, sciezka, uzytkownik, haslo, crc, status, id_instalacji) 
                                            VALUES (@p_id_paczki, @p_id_przesylki, @p_sciezka, @p_uzytkownik, @p_haslo, @p_crc, @p_status, @p_id_instalacji)";
                        // The installation id is passed without an empty-to-NULL mapping. The
                        // INSERT stores whatever paczka.IdInstalacji holds.
                        cmd.Parameters.AddWithValue("@P_ID_INSTALACJI", paczka.IdInstalacji);
                    }
                    // The shared parameters are added after the branch, so both paths receive the
                    // same values for these seven fields.
                    cmd.Parameters.AddWithValue("@P_ID_PACZKI", paczka.IdPaczki);
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", paczka.IdPrzesylki);
                    // The FTP path, user and password are stored as supplied. None of them is
                    // transformed here.
                    cmd.Parameters.AddWithValue("@P_SCIEZKA", paczka.FtpSciezka);
                    cmd.Parameters.AddWithValue("@P_UZYTKOWNIK", paczka.FtpUzytkownik);
                    cmd.Parameters.AddWithValue("@P_HASLO", paczka.FtpHaslo);
                    cmd.Parameters.AddWithValue("@P_CRC", paczka.CRC);
                    // The status may have been replaced above by POB or PTR, based on the
                    // shipment's status.
                    cmd.Parameters.AddWithValue("@P_STATUS", paczka.Status);
                    // Runs on the same connection as the three reads above. The four steps are not
                    // wrapped in a transaction.
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PaczkiDodaj)}");
                return Result.Exception(new Error(nameof(PaczkiDodaj), ex.Message));
            }
        }

        /// <summary>
        /// Sets one package's status through PACZKI_USTAW_STATUS on the caller's connection. Both
        /// arguments are required.
        /// </summary>
        public async Task<Result> PaczkiUstawStatus(SqlConnection connection, string idPaczki, string status,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(idPaczki))
                return Result.Failure(new Error("PaczkiUstawStatus.SQLParameter",
                    "idPaczki: parametr jest wymagany!"));
            if (string.IsNullOrEmpty(status))
                return Result.Failure(new Error("PaczkiUstawStatus.SQLParameter", "status: parametr jest wymagany!"));
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PACZKI_USTAW_STATUS"
                })
                {
                    // Unlike PDIUstawStatus, no version check or list test is made. The status
                    // goes to the procedure as it is.
                    cmd.Parameters.AddWithValue("@P_ID_PACZKI", idPaczki);
                    cmd.Parameters.AddWithValue("@P_STATUS", status);
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PaczkiUstawStatus)}");
                return Result.Exception(new Error(nameof(PaczkiUstawStatus), ex.Message));
            }
        }

        /// <summary>
        /// Takes no status. What it sets is decided by PACZKI_USTAW_STATUS_MELLENO.
        /// </summary>
        public async Task<Result> PaczkiUstawStatusMelleNo(SqlConnection connection, string idPaczki,
            CancellationToken cancellationToken = default)
        {
            // Runs without input validation. An empty id still reaches the procedure, as shown
            // below.
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PACZKI_USTAW_STATUS_MELLENO"
                })
                {
                    // An empty id is sent as NULL, and it is left to the procedure how it treats
                    // that.
                    cmd.Parameters.AddWithValue("@P_ID_PACZKI", !string.IsNullOrEmpty(idPaczki) ? (object)idPaczki : DBNull.Value);
                    // No row count is read, so Success only means that the procedure did not raise
                    // an error.
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PaczkiUstawStatusMelleNo)}");
                return Result.Exception(new Error(nameof(PaczkiUstawStatusMelleNo), ex.Message));
            }
        }

        public async Task<Result> PaczkiZapiszCzasPobierania(SqlConnection connection, string idPaczki, long czas,
            CancellationToken cancellationToken = default)
        {
            // Only the id is checked. A czas of zero or below is passed on unchanged.
            if (string.IsNullOrEmpty(idPaczki))
                return Result.Failure(new Error("PaczkiZapiszCzasPobierania.SQLParameter",
                    "idPaczki: parametr jest wymagany!"));
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PACZKI_ZAPISZ_CZAS_POBIERANIA"
                })
                {
                    cmd.Parameters.AddWithValue("@P_ID_PACZKI", idPaczki);
                    // The time is passed through as given. Its unit is defined by the caller and
                    // the procedure.
                    cmd.Parameters.AddWithValue("@P_CZAS", czas);
                    // Success does not confirm that a package with this id exists.
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PaczkiZapiszCzasPobierania)}");
                return Result.Exception(new Error(nameof(PaczkiZapiszCzasPobierania), ex.Message));
            }
        }

        /// <summary>
        /// Reads the list of package statuses to be reported from PACZKI_WYSYLKA_STATUSOW and
        /// returns them as id and status pairs.
        /// </summary>
        public async Task<Result<List<StatusPaczki>>> PaczkiWysylkaStatusowLista(SqlConnection connection,
            CancellationToken cancellationToken = default)
        {
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PACZKI_WYSYLKA_STATUSOW"
                })
                {
                    // Each row gives a package id and the status to report. The list is empty when
                    // the procedure returns no rows.
                    var result = new List<StatusPaczki>();
                    // Columns are found by upper-case names. Their presence is required, otherwise
                    // GetOrdinal throws and the result is an Exception.
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Pairs are added in reader order. Nothing here marks them as
                            // reported; the procedure or a later call has to do that.
                            result.Add(new StatusPaczki
                            {
                                IdPaczki = reader.SafeGetString(reader.GetOrdinal("ID_PACZKI")),
                                Status = reader.SafeGetString(reader.GetOrdinal("STATUS"))
                            });
                        }
                        return Result<List<StatusPaczki>>.Success(result);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PaczkiWysylkaStatusowLista)}");
                return Result<List<StatusPaczki>>.Exception(new Error(nameof(PaczkiWysylkaStatusowLista), ex.Message));
            }
        }

        /// <summary>
        /// Sets the pdi status of one shipment and installation pair. For statuses in STATUSY it
        /// also resets the related package rows. The version-59 switch decides how far that reset
        /// reaches.
        /// </summary>
        public async Task<Result> PDIUstawStatus(SqlConnection connection, string idPrzesylki, string idInstalacji,
            string status, CancellationToken cancellationToken = default)
        {
            // All three arguments are required. Each check returns Failure before the version is
            // read.
            if (string.IsNullOrEmpty(idPrzesylki))
                return Result.Failure(new Error("PDIUstawStatus.SQLParameter", "idPrzesylki: parametr jest wymagany!"));
            if (string.IsNullOrEmpty(idInstalacji))
                return Result.Failure(new Error("PDIUstawStatus.SQLParameter",
                    "idInstalacji: parametr jest wymagany!"));
            if (string.IsNullOrEmpty(status))
                return Result.Failure(new Error("PDIUstawStatus.SQLParameter", "status: parametr jest wymagany!"));
            try
            {
                // Reads the version on the same connection, which is why the caller's connection
                // has to be open before the call.
                var wersjaBazy = await WersjaBazy(connection, cancellationToken).ConfigureAwait(false);
                if (!wersjaBazy.IsSuccess)
                {
                    // The Error's text form is embedded in the new message, and the code is
                    // composed as "PDIUstawStatus.WersjaBazy".
                    return Result.Failure(new Error($"{nameof(PDIUstawStatus)}.{nameof(WersjaBazy)}", wersjaBazy.Error.ToString()));
                }
                // The value is always produced by int.ToString in WersjaBazy, so the parse
                // round-trips.
                int wersja = int.Parse(wersjaBazy.Value);
                // The status is tested by substring against this semicolon list. "PTR" and "WYK"
                // both match, so paczki rows are reset together with pdi. A status not in the list
                // updates pdi only.
                string STATUSY = "WYK;WZB;NDT;PTR;";
                // The version switch and the list test are independent. Each branch makes its own
                // STATUSY check after the pdi update.
                if (wersja < 59)
                {
                    using (var cmd = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = CommandType.StoredProcedure,
                        CommandText = "PDI_USTAW_STATUS"
                    })
                    {
                        // The procedure receives the pair and the status. What it writes to pdi is
                        // defined there.
                        cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                        cmd.Parameters.AddWithValue("@P_ID_INSTALACJI", idInstalacji);
                        cmd.Parameters.AddWithValue("@P_STATUS", status);
                        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

                        // The package rows are updated for every package of the shipment, with no
                        // installation filter. status_melleno is cleared at the same time.
                        if (STATUSY.Contains(status))
                        {
                            // The same command object is reused. It is switched to Text and its
                            // parameters are cleared, because the procedure's parameter set does
                            // not fit the UPDATE.
                            cmd.CommandType = CommandType.Text;
                            // Substring matching means "NDT" and "PTR" match, "WPP" does not, and
                            // a fragment such as "ZB" would also match.
                            cmd.CommandText = @"UPDATE paczki 
                                                   SET status = @P_STATUS, 
                                                       status_melleno = NULL 
                                                 WHERE id_przesylki = @P_ID_PRZESYLKI";
                            // The parameters are cleared before rebinding. Otherwise the
                            // procedure's @P_ID_INSTALACJI would remain attached to a statement
                            // that does not use it.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@P_STATUS", status);
                            cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                            await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                        }
                    }
                }
                else
                {
                    // From version 59, pdi is written with an inline UPDATE. PDI_USTAW_STATUS is
                    // not called.
                    using (var cmd = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = CommandType.Text,
                        CommandText = @"UPDATE pdi 
                                           SET status = @P_STATUS 
                                         WHERE id_przesylki = @P_ID_PRZESYLKI 
                                           AND id_instalacji = @P_ID_INSTALACJI"
                    })
                    {
                        // A pair with no pdi row updates nothing, and the package step below still
                        // runs when the status is in STATUSY.
                        cmd.Parameters.AddWithValue("@P_STATUS", status);
                        cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                        cmd.Parameters.AddWithValue("@P_ID_INSTALACJI", idInstalacji);
                        await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

                        // The command is already of type Text, so only its text and parameters
                        // need replacing.
                        if (STATUSY.Contains(status))
                        {
                            // From version 59 on, paczki carries id_instalacji. The package update
                            // is then limited to the given installation, unlike the older branch.
                            cmd.CommandText = @"UPDATE paczki 
                                                   SET status = @P_STATUS, 
                                                       status_melleno = NULL 
                                                 WHERE id_przesylki = @P_ID_PRZESYLKI 
                                                   AND id_instalacji = @P_ID_INSTALACJI";
                            // Clearing and rebinding keeps the parameter list exactly aligned with
                            // the new statement.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@P_STATUS", status);
                            cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", idPrzesylki);
                            cmd.Parameters.AddWithValue("@P_ID_INSTALACJI", idInstalacji);
                            await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                        }
                    }
                }
                // Success does not report how many rows either update touched.
                return Result.Success();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PDIUstawStatus)}");
                return Result.Exception(new Error(nameof(PDIUstawStatus), ex.Message));
            }
        }

        /// <summary>
        /// Reads the pdi row for one shipment and installation pair on the caller's connection and
        /// copies three of its columns into a PDI object.
        /// </summary>
        public async Task<Result<PDI>> PDIPobierz(SqlConnection connection, string idPrzesylki, string idInstalacji,
            CancellationToken cancellationToken = default)
        {
            try
            {
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.Text,
                    CommandText = "SELECT * FROM pdi WHERE id_przesylki = @P_ID_PRZESYLKI AND id_instalacji = @P_ID_INSTALACJI"
                })
                {
                    // Empty ids are sent as NULL. In SQL Server, a comparison with NULL matches no
                    // row, which gives the empty PDI.
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", !string.IsNullOrEmpty(idPrzesylki) ? (object)idPrzesylki : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_ID_INSTALACJI", !string.IsNullOrEmpty(idInstalacji) ? (object)idInstalacji : DBNull.Value);
                    // Created before reading, so with no matching row the caller gets this object
                    // with its default field values.
                    var pdi = new PDI();
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        // If several rows match, the last one wins. With no row, an empty PDI is
                        // returned as success, not a failure.
                        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Only the id, installation and status columns are copied, although
                            // SELECT * returns every column.
                            pdi.IdPrzesylki = reader.SafeGetString(reader.GetOrdinal("id_przesylki"));
                            pdi.IdInstalacji = reader.SafeGetString(reader.GetOrdinal("id_instalacji"));
                            pdi.Status = reader.SafeGetString(reader.GetOrdinal("status"));
                        }
                        // Callers cannot tell "no row" from "row found" by the Result alone. They
                        // have to inspect the PDI fields.
                        return Result<PDI>.Success(pdi);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PDIPobierz)}");
                return Result<PDI>.Exception(new Error(nameof(PDIPobierz), ex.Message));
            }
        }

        /// <summary>
        /// Adds a pdi link between a shipment and an installation on the caller's connection,
        /// unless JestRekord finds a matching row first.
        /// </summary>
        public async Task<Result> PDIDodaj(SqlConnection connection, string idPrzesylki, string idInstalacji,
            string status, CancellationToken cancellationToken = default)
        {
            // Only non-null arguments become conditions. An empty string is kept as the condition
            // = '', but it is passed to PDI_DODAJ as NULL. With both ids null, any row in pdi
            // counts as a match and nothing is inserted.
            var warunki = new List<string>();
            // Built fresh on each call and handed to JestRekord, which attaches these exact
            // parameter objects to its command.
            var parametry = new List<SqlParameter>();
            // Null is the only test here. An empty string still adds the condition and the
            // parameter.
            if (idPrzesylki != null)
            {
                warunki.Add("(id_przesylki = @P_ID_PRZESYLKI)");
                parametry.Add(new SqlParameter("@P_ID_PRZESYLKI", idPrzesylki));
            }
            // The same null-only rule applies to the installation id.
            if (idInstalacji != null)
            {
                warunki.Add("(id_instalacji = @P_ID_INSTALACJI)");
                parametry.Add(new SqlParameter("@P_ID_INSTALACJI", idInstalacji));
            }
            try
            {
                // With both ids given, the text is "(id_przesylki = @P_ID_PRZESYLKI) AND
                // (id_instalacji = @P_ID_INSTALACJI)". With one id, only that condition is used.
                string warunek = warunki.Count > 0 ? String.Join(" AND ", warunki) : "";
                // An existing pdi pair returns success without changing its status. PDIUstawStatus
                // is the method that changes it.
                var jestRekord = await JestRekord(connection, "pdi", warunek, parametry, cancellationToken).ConfigureAwait(false);
                // A Failure or Exception from the check both fall through to PDI_DODAJ.
                if (jestRekord.IsSuccess)
                {
                    return Result.Success();
                }
                // A new command is used, because the check's parameters are owned by JestRekord's
                // command.
                using (var cmd = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.StoredProcedure,
                    CommandText = "PDI_DODAJ"
                })
                {
                    // Here, unlike the existence check, empty strings are sent as NULL.
                    cmd.Parameters.AddWithValue("@P_ID_PRZESYLKI", !string.IsNullOrEmpty(idPrzesylki) ? (object)idPrzesylki : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_ID_INSTALACJI", !string.IsNullOrEmpty(idInstalacji) ? (object)idInstalacji : DBNull.Value);
                    cmd.Parameters.AddWithValue("@P_STATUS", !string.IsNullOrEmpty(status) ? (object)status : DBNull.Value);
                    // Runs on the same connection as the check, without a transaction, so a row
                    // added by another session in between is not detected here.
                    await cmd.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
                    return Result.Success();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Błąd {nameof(PDIDodaj)}");
                return Result.Exception(new Error(nameof(PDIDodaj), ex.Message));
            }
        }
    }
}
