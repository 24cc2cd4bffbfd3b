/*
 * Pulls quantity rows in batches from a SQL Server stored procedure and posts each batch as JSON
 * to a central HTTP endpoint, using a timestamp as the resume point. Execute loops: it gets the
 * starting timestamp, fetches a batch through GetWholesaleData inside one retry pipeline,
 * serializes it, and sends it through a second retry pipeline. Only after a successful send does
 * it persist the batch's new timestamp and move on to the next batch. The timestamp comes either
 * from a per-instance file via ITimestampService or from the optional Timestamp parameter, in
 * which case the file is left untouched. Execute must run before the helpers, since it sets the
 * service and base address they use.
 */
using Dravodor.VarastoStore.PluginInterface;
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dravodor.VarastoStore.SendWholesalePlugin
{
    /// <summary>
    /// Pairs the timestamp a batch starts from with whether the new one should be written back to
    /// the file; the flag is false when the caller passed an explicit Timestamp parameter.
    /// </summary>
    class GetTimestampResult
    {
        public GetTimestampResult(long timestamp, bool shouldSaveTimestamp)
        {
            Timestamp = timestamp;
            ShouldSaveTimestamp = shouldSaveTimestamp;
        }
        public long Timestamp;
        public bool ShouldSaveTimestamp;
    }

    /// <summary>
    /// The request body; NewTimestamp is kept out of the JSON, so the body holds only the list,
    /// while Execute reads NewTimestamp to advance the resume point.
    /// </summary>
    public class WholesaleAndClientAppDataDtoList
    {
        [JsonIgnore]
        public long? NewTimestamp { get; set; }

        [JsonProperty("list")]
        public IList<WholesaleAndClientAppDataDto> WholesaleAndClientAppDataList { get; set; }
    }

    /// <summary>
    /// One row as sent to central, with short JSON keys; Source is never read from the database, so
    /// every row built here keeps its initializer value.
    /// </summary>
    public class WholesaleAndClientAppDataDto
    {
        [JsonProperty("S")]
        public string SellingPointId { get; set; }

        [JsonProperty("P")]
        public string ProductId { get; set; }

        [JsonProperty("B")]
        public string Barcode { get; set; }

        [JsonProperty("Q")]
        public decimal Quantity { get; set; }

        [JsonProperty("T")]
        public long Timestamp { get; set; }

        [JsonProperty("U")]
        public string UnitOfMeasure { get; set; }

        [JsonProperty("SR")]
        public short Source { get; set; } = 2;
    }

    public class SendWholesalePlugin : VarastoPluginAbstractV5
    {
        private readonly ResiliencePipeline<WholesaleAndClientAppDataDtoList> repositoryPipeline;
        private readonly ResiliencePipeline<CentralResultDTO> sendToCentralPipeline;
        /// <summary>
        /// Set at the start of each Execute run; GetTimestamp and SaveTimestamp depend on it.
        /// </summary>
        private ITimestampService timestampService;
        private string baseUrl;

        public SendWholesalePlugin()
        {
            // Retries a fetch that throws or returns null, waiting 30 seconds between tries;
            // MaxRetryAttempts counts retries, so there are up to four attempts and 90 seconds of
            // waiting. If the last attempt throws, the exception leaves Execute; if it returns
            // null, Execute treats that as no more data.
            repositoryPipeline = new ResiliencePipelineBuilder<WholesaleAndClientAppDataDtoList>()
                 .AddRetry(new RetryStrategyOptions<WholesaleAndClientAppDataDtoList>
                 {
                     ShouldHandle = args =>
                     new ValueTask<bool>(args.Outcome.Exception is not null || args.Outcome.Result == null),
                     Delay = TimeSpan.FromSeconds(30),
                     MaxRetryAttempts = 3
                 })
                 .Build();

            // Retries a send that throws or reports Success false, waiting 10 seconds between
            // tries, for up to four attempts; the last result, or its exception, reaches Execute.
            sendToCentralPipeline = new ResiliencePipelineBuilder<CentralResultDTO>()
                          .AddRetry(new RetryStrategyOptions<CentralResultDTO>
                          {
                              ShouldHandle = args =>
                              new ValueTask<bool>(args.Outcome.Exception is not null || !args.Outcome.Result.Success),
                              Delay = TimeSpan.FromSeconds(10),
                              MaxRetryAttempts = 3,

                          })
                          .Build();
        }

        /// <summary>
        /// Any unrecognized environment name, including null, gets the same address as dev.
        /// </summary>
        private static string GetBaseUrl(string environment)
        {
            return environment switch
            {
                "dev" => "http://localhost:8097",
                "stage" => "https://central-stage.example:8443",
                "production" => "https://central.example",
                _ => "http://localhost:8097"
            };
        }

        public async override Task<bool> Execute(string connectionString, IList<Parameter> parameters, CancellationToken cancellationToken)
        {
            timestampService = new TimestampService(this, Host);
            baseUrl = GetBaseUrl(Host.GetEnvironmentName());

            // Cleared so that a message from an earlier run cannot outlive a successful one; every
            // false return below sets it again.
            _lastErrorMessage = null;
            string instanceName = GetParameterValue(parameters, "InstanceName", InstanceName);
            // A missing NumberOfRecords falls back to 0, which is passed to the procedure as is
            // and also disables the short-batch stop further down.
            int numberOfRecords = GetParameterValue(parameters, "NumberOfRecords", 0);
            int timeout = GetParameterValue(parameters, "Timeout", 0);
            // -1 marks an absent Timestamp parameter and becomes null, which makes GetTimestamp
            // read the file; any other value, including 0, is an explicit start point that is
            // never saved.
            long? startFromTimestamp = GetParameterValue(parameters, "Timestamp", -1L);
            startFromTimestamp = startFromTimestamp == -1L ? null : startFromTimestamp;
            var tsPath = GetTimestampFilePath(instanceName);
            // Read once before the loop and again at its end, so each pass starts from what the
            // previous pass saved or from the advanced explicit start point.
            var getTimestampResult = await GetTimestamp(tsPath, startFromTimestamp).ConfigureAwait(false);
            while (true)
            {
                // Checked only at the top of each pass, so a batch already fetched is sent and
                // saved before the run stops with false.
                if (cancellationToken.IsCancellationRequested)
                {
                    LogInfo(String.Format("({0}) Otrzymano sygnał do przerwania... job kończy zadanie", instanceName));
                    _lastErrorMessage = String.Format("({0}) Otrzymano sygnał do przerwania... job kończy zadanie", instanceName);
                    return false;
                }

                WholesaleAndClientAppDataDtoList data = await repositoryPipeline.ExecuteAsync(async token =>
                {
                    return await GetWholesaleData(connectionString, instanceName, getTimestampResult.Timestamp, numberOfRecords, timeout, cancellationToken)
                    .ConfigureAwait(false);
                }, cancellationToken).ConfigureAwait(false);

                // A null result (retries ended on null) and an empty list both end the run
                // successfully; an empty list also comes back when the procedure returned rows but
                // an unreadable output timestamp.
                if (data == null || !data.WholesaleAndClientAppDataList.Any())
                {
                    LogInfo(String.Format("({0})Pobrano wszystkie dane", instanceName));
                    break;
                }

                LogInfo(String.Format("({2})Pobrano {0} rekordów (new ts={1})", data.WholesaleAndClientAppDataList.Count(), data.NewTimestamp ?? -1, instanceName));

                // Rows with a null NewTimestamp mean the procedure's output was 0; without this
                // check SaveTimestamp would write 0 and the next pass would start over from the
                // beginning.
                if (data.NewTimestamp == null)
                {
                    LogError(String.Format("({0})Brak nowego timestampa przy jednoczesym zwróceniu danych przez procedurę składowaną", instanceName), null);
                    _lastErrorMessage = String.Format("({0})Brak nowego timestampa przy jednoczesym zwróceniu danych przez procedurę składowaną", instanceName);
                    return false;
                }

                var body = JsonConvert.SerializeObject(data);

                var result = await sendToCentralPipeline.ExecuteAsync(async (token) =>
                            {
                                // Each retry posts the same serialized body.
                                return await Host.SendPostRequest(this, instanceName, $"{baseUrl}/api/WholesaleAndClientAppData/DaneZHurtowniIAplikacjiKlienckiej", null, body).ConfigureAwait(false);

                            }).ConfigureAwait(false);

                // A failed send stops the run before the timestamp is saved, so the next run
                // fetches the same batch again.
                if (result == null || !result.Success)
                {
                    LogError(String.Format("({0})Wysyłka nie powiodła się: Możliwe przyczyny: nieprawidłowy kod HTTP od centrali lub brak tokena", instanceName), null);
                    _lastErrorMessage = result?.ErrorMessage + ". Wysyłka nie powiodła się: Możliwe przyczyny: nieprawidłowy kod HTTP od centrali lub brak tokena";
                    return false;
                }

                // Saving only after a successful send keeps the file pointing at the last batch
                // central accepted; with an explicit start point nothing is written and the call
                // returns true.
                var timestampSaved = await SaveTimestamp(data.NewTimestamp, getTimestampResult.ShouldSaveTimestamp, tsPath, instanceName).ConfigureAwait(false);

                if (!timestampSaved)
                {
                    _lastErrorMessage = "Nie udało się zapisać timestampa";
                    return false;
                }

                // A batch smaller than the requested size means the procedure had no more rows:
                // for example, 10000 requested and 3200 returned ends the loop without another
                // fetch. With a size of 0 this never holds, and only an empty batch stops the
                // loop.
                if (data.WholesaleAndClientAppDataList.Count() < numberOfRecords)
                {
                    LogInfo(String.Format("({0})Pobrano wszystkie dane", instanceName));
                    break;
                }

                // In explicit mode the start point advances only in memory, since nothing is
                // written to the file.
                if (startFromTimestamp != null)
                {
                    startFromTimestamp = data.NewTimestamp;
                }

                getTimestampResult = await GetTimestamp(tsPath, startFromTimestamp).ConfigureAwait(false);
            }
            return true;
        }

        /// <summary>
        /// Built anew on every read; these descriptors tell the host which settings the plugin
        /// takes and their defaults.
        /// </summary>
        private IList<Parameter> Parameters
        {
            get
            {
                var parameters = new List<Parameter>()
                {
                    new Parameter()
                    {
                        Name = "InstanceName",
                        Description = "Nazwa instancji",
                        DisplayName = "Nazwa instancji",
                        ReadOnly = true,
                        Type = ParameterTypes.DbConnection,
                        ValueType = ParameterValueType.RandomKey,
                        Visable = false
                    },
                    new Parameter()
                    {
                        Name = "NumberOfRecords",
                        DefaultValue="10000",
                        Description = "Ilość rekordów",
                        DisplayName = "Ilość rekordów",
                        ReadOnly = true,
                        Type = ParameterTypes.DbConnection,
                        ValueType = ParameterValueType.Integer,
                        Visable = false
                    },
                      new Parameter()
                    {
                        Name = "Timeout",
                        DefaultValue="120",
                        Description = "Timeout w sekundach",
                        DisplayName = "Timeout w sekundach",
                        ReadOnly = true,
                        Type = ParameterTypes.DbConnection,
                        ValueType = ParameterValueType.Integer,
                        Visable = false
                    },
                     new Parameter()
                    {
                        Name = "Timestamp",
                        DefaultValue=null,
                        Description = "Timestamp przydatny przy wywołaniu zdalnym joba plugina (Opcjonalny)",
                        DisplayName = "Timestamp przydatny przy wywołaniu zdalnym joba plugina (Opcjonalny)",
                        ReadOnly = true,
                        Type = ParameterTypes.DbConnection,
                        ValueType = ParameterValueType.Timestamp,
                        Visable = false
                    }
                };
                return parameters;
            }
        }

        public override IList<Parameter> GetParameters()
        {
            return Parameters;
        }

        protected override string GetAuthKey()
        {
            return "YOUR_PLUGIN_AUTH_KEY";
        }

        /// <summary>
        /// An explicit start point wins and disables saving; otherwise the file value is used,
        /// which is 0 for a new file and -1 when it cannot be read, and that value goes to the
        /// procedure unchanged.
        /// </summary>
        private async Task<GetTimestampResult> GetTimestamp(string tsPath, long? startFromTimestamp)
        {
            var timestamp = 0L;
            var shouldSaveTimestamp = true;

            if (startFromTimestamp != null)
            {
                timestamp = (long)startFromTimestamp;
                shouldSaveTimestamp = false;
            }
            else
            {
                timestamp = await timestampService.GetTimestamp(tsPath).ConfigureAwait(false);
            }

            return new GetTimestampResult(timestamp, shouldSaveTimestamp);
        }

        /// <summary>
        /// A null timestamp would be saved as 0, but Execute never passes null because it fails
        /// earlier; the method returns true without writing when saving is disabled.
        /// </summary>
        private async Task<bool> SaveTimestamp(long? newTimestamp, bool shouldSaveTimestamp, string tsPath, string instanceName)
        {
            var timestampTmp = 0L;
            if (newTimestamp != null)
            {
                timestampTmp = (long)newTimestamp;
            }

            if (shouldSaveTimestamp)
            {
                if (!await timestampService.SaveTimestamp(timestampTmp, tsPath).ConfigureAwait(false))
                {
                    LogError(String.Format("({0})SendDataToCentral - Nie udało się zapisać timestampa", instanceName), null);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Instance 1 uses the bare name, so 1 gives ts.txt and 7 gives ts7.txt, both inside a
        /// Timestamp folder; the path is relative and resolves against the process's current
        /// directory.
        /// </summary>
        private static string GetTimestampFilePath(string instanceName)
        {
            string fileSuffix = instanceName != "1" ? instanceName : "";
            return Path.Combine("Timestamp", "ts" + fileSuffix + ".txt");
        }

        /// <summary>
        /// Runs the stored procedure once for a batch after the given timestamp, reads every row
        /// into DTOs and takes the batch's new timestamp from an output parameter. Errors are
        /// logged and rethrown so that the retry pipeline can try again.
        /// </summary>
        private async Task<WholesaleAndClientAppDataDtoList> GetWholesaleData(string connectionString, string instanceName, long timestamp, int numberOfRecords, int timeout, CancellationToken cancellationToken)
        {
            long? newTimestamp = null;
            var stopWatch = new Stopwatch();
            var list = new List<WholesaleAndClientAppDataDto>();
            var mapping = new Dictionary<string, int>();

            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    await conn.OpenAsync(cancellationToken).ConfigureAwait(false);
                    stopWatch.Start();
                    using (SqlCommand command = new SqlCommand("dbo.KHS_GH_DANE_ZWROC", conn))
                    {
                        // CommandTimeout is in seconds, and a value of 0 makes ADO.NET wait
                        // without limit.
                        command.CommandTimeout = timeout;
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("SEKCJA", "STAN_MAG");
                        command.Parameters.AddWithValue("TS", timestamp);
                        command.Parameters.AddWithValue("LICZBA_REKORDOW", numberOfRecords);

                        var timestampR = new SqlParameter("@R_TS", SqlDbType.BigInt)
                        {
                            Direction = ParameterDirection.Output
                        };
                        command.Parameters.Add(timestampR);

                        var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);

                        // Ordinals are looked up once by name rather than on every row; GetOrdinal
                        // throws if the result set lacks a column, which ends in the catch below.
                        mapping.Add("ID_PS", reader.GetOrdinal("ID_PS"));
                        mapping.Add("ID_TOWARU", reader.GetOrdinal("ID_TOWARU"));
                        mapping.Add("ILOSC", reader.GetOrdinal("ILOSC"));
                        mapping.Add("KOD_KRESKOWY", reader.GetOrdinal("KOD_KRESKOWY"));
                        mapping.Add("TS", reader.GetOrdinal("TS"));
                        mapping.Add("SYMBOL_JED", reader.GetOrdinal("SYMBOL_JED"));

                        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Cancelling part-way keeps the rows read so far, so a partial batch
                            // is still returned and sent, resuming after its last row.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }

                            var item = new WholesaleAndClientAppDataDto();

                            // GetString and GetDecimal throw on NULL, so only the barcode column,
                            // checked with IsDBNull, may be NULL without failing the whole batch.
                            item.SellingPointId = reader.GetString(mapping["ID_PS"]);
                            item.ProductId = reader.GetString(mapping["ID_TOWARU"]);
                            item.Quantity = reader.GetDecimal(mapping["ILOSC"]);
                            item.Timestamp = reader.GetInt64(mapping["TS"]);
                            item.UnitOfMeasure = reader.GetString(mapping["SYMBOL_JED"]);
                            item.Barcode = reader.IsDBNull(mapping["KOD_KRESKOWY"]) ? null : reader.GetString(mapping["KOD_KRESKOWY"]);

                            list.Add(item);
                        }

                        // Output parameters are filled in only after the reader is closed, so
                        // timestampR.Value must not be read before this line.
                        reader.Close();
                        stopWatch.Stop();

                        LogInfo(String.Format("({1})GetWholesaleData: Query time {0} ms", stopWatch.ElapsedMilliseconds, instanceName));

                        var timestampTmp = 0L;

                        if (list.Any())
                        {
                            // A DBNull output is not null, but it turns into an empty string, so
                            // TryParse fails here too; the empty list returned makes Execute stop
                            // as if all data were sent.
                            if (timestampR.Value == null || !long.TryParse(timestampR.Value.ToString(), out timestampTmp))
                            {
                                LogInfo(String.Format("({0})Niepoprawny format zwroconego timestamp z procedury skladowanej", instanceName));
                                return new WholesaleAndClientAppDataDtoList() { WholesaleAndClientAppDataList = new List<WholesaleAndClientAppDataDto>() };
                            }
                        }
                        // A zero output is treated as "no timestamp" and leaves NewTimestamp null.
                        // The output belongs to the full batch, so a batch cut short by
                        // cancellation resumes after the last row it read.
                        if (timestampTmp != 0)
                        {
                            newTimestamp = cancellationToken.IsCancellationRequested ? list.Max(x => x.Timestamp) : timestampTmp;
                        }

                        return new WholesaleAndClientAppDataDtoList() { NewTimestamp = newTimestamp, WholesaleAndClientAppDataList = list };
                    }
                }
            }
            catch (Exception ex)
            {

                // Rethrowing keeps the stack trace and lets repositoryPipeline retry the whole
                // fetch on a new connection.
                LogError(String.Format("({0})Błąd w trakcie pobierania danych ilościowych", instanceName), ex);
                throw;
            }
        }
    }
}
