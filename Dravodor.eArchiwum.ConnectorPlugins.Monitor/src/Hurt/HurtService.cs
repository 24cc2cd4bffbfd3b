/*
 * Reads two sets of settings from the SQL Server database named by the connection string given at
 * construction: web service parameters from the KONFIG table and installation and company data
 * from a stored procedure. The two public methods are independent and may be called in either
 * order, and each opens and disposes its own connection. Both apply the caller's command timeout
 * and cancellation token, and both log errors through the host under the given plugin. They fail
 * differently: the parameters read logs and returns null, while the installation data read logs
 * and rethrows.
 */
using Dravodor.VarastoStore.PluginInterface;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.Hurt
{
    internal class HurtService
    {
        private readonly string connectionString;
        private readonly IVarastoHost host;
        private readonly IVarastoPluginV5 plugin;

        /// <summary>
        /// The host and plugin are used only as the target and source of error logging; no argument
        /// is checked here.
        /// </summary>
        public HurtService(string connectionString, IVarastoHost host, IVarastoPluginV5 plugin)
        {
            this.connectionString = connectionString;
            this.host = host;
            this.plugin = plugin;
        }

        /// <summary>
        /// Pobiera łączne parametry konfiguracyjne z tabeli configu w bazie Varstostore
        /// </summary>
        /// <returns></returns>
        public async Task<HurtParameters> GetHurtParametersAsync(int timeout, CancellationToken cancellationToken)
        {
            // Any failure, whether in connecting, running the query or reading an unexpected key,
            // is logged and turns into a null result, so callers get either a fully read object or
            // null.
            try
            {
                var sql = @"
          SELECT 
            NAZWA, 
            WARTOSC 
          FROM KONFIG 
          WHERE NAZWA IN (
            'EARCHIWUM_PARAM_WS_ADRES',
            'EARCHIWUM_PARAM_WS_BAZA', 
            'EARCHIWUM_PARAM_WS_LOGIN',
            'EARCHIWUM_PARAM_WS_HASLO',
            'EARCHIWUM_PARAM_WS_SERWER',
            'EARCHIWUM_PARAM_WS_FIRMA_KONTEKSTOWA_ID'
          );
";
                // A property whose key has no row in KONFIG stays null, and a row with a NULL
                // WARTOSC also leaves it null, so every field may be null on return.
                var parameters = new HurtParameters();
                using (var connection = new SqlConnection(connectionString))
                {
                    await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.CommandType = CommandType.Text;
                        // SqlCommand reads this value in seconds, and 0 means no time limit.
                        command.CommandTimeout = timeout;
                        using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // The token reaches only the open and execute calls, so cancellation
                            // is not observed between rows.
                            while (await reader.ReadAsync())
                            {
                                // The IN filter cannot match a NULL name, so reading column 0 as a
                                // string does not meet DBNull here.
                                var nazwa = reader.GetString(0);
                                var wartosc = await reader.IsDBNullAsync(1) ? null : reader.GetString(1);
                                // If KONFIG holds the same key twice, the row read last wins, and
                                // with no ORDER BY that row is not fixed.
                                switch (nazwa)
                                {
                                    case "EARCHIWUM_PARAM_WS_ADRES":
                                        parameters.EArchiwumWsAddress = wartosc;
                                        break;
                                    case "EARCHIWUM_PARAM_WS_BAZA":
                                        parameters.EArchiwumBaza = wartosc;
                                        break;
                                    case "EARCHIWUM_PARAM_WS_LOGIN":
                                        parameters.EArchiwumWsLogin = wartosc;
                                        break;
                                    case "EARCHIWUM_PARAM_WS_HASLO":
                                        parameters.EArchiwumWsHaslo = wartosc;
                                        break;
                                    case "EARCHIWUM_PARAM_WS_SERWER":
                                        parameters.EArchiwumSerwer = wartosc;
                                        break;
                                    case "EARCHIWUM_PARAM_WS_FIRMA_KONTEKSTOWA_ID":
                                        parameters.EArchiwumWsFirmaKontekstowaId = wartosc;
                                        break;
                                    default:
                                        // If the database collation ignores case, a key differing
                                        // only in case passes the IN filter but fails this exact
                                        // match; it throws here, and the catch below turns it into
                                        // a null result.
                                        throw new ArgumentException("Nieznany parametr konfiguracyjny: " + nazwa);
                                }
                            }
                        }
                    }
                }
                return parameters;
            }
            catch(Exception ex)
            {
                host.LogError(plugin, "Błąd podczas pobierania parametrów z bazy", ex);
                return null;
            }
        }

        /// <summary>
        /// Pobiera dane Hurtu.
        /// </summary>
        /// <returns></returns>
        public async Task<HurtInfo> GetHurtInfoAsync(int timeout, CancellationToken cancellationToken)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    await conn.OpenAsync(cancellationToken).ConfigureAwait(false);
                    using (SqlCommand command = new SqlCommand("dbo.KHS_GH_DANE_ZWROC", conn))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandTimeout = timeout;
                        // The stored procedure gets a single SEKCJA argument, and AddWithValue
                        // takes its SQL type from the .NET string.
                        command.Parameters.AddWithValue("SEKCJA", "KONFIG");
                        var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
                        // Only the first row is read; an empty result set falls through to the
                        // null return below.
                        if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Columns 0 and 2 must be strings and column 1 a uniqueidentifier, and
                            // a NULL in any of them throws. The GUID is written in the default
                            // 8-4-4-4-12 hyphenated form.
                            return new HurtInfo
                            {
                                Nip = reader.GetString(0),
                                IdInstalacji = reader.GetGuid(1).ToString(),
                                PsId = reader.GetString(2)
                            };
                        }
                    }
                }
                // A null return means the procedure found no row; errors throw instead.
                return null;
            }
            catch (Exception ex)
            {
                host.LogError(plugin, "Bład w trakcie próby pobrania danych Hurtu", ex);
                // The bare throw keeps the original stack trace for the caller after logging.
                throw;
            }
        }
    }
}
