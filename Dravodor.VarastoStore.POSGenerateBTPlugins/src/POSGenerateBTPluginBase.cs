/*
 * Wraps two SQL Server stored procedures in Polly retry pipelines that are built once in the
 * constructor. The plain path reads the IdPsPos and TimeoutGenBT parameters, runs the generating
 * procedure and counts the rows it returns. The on-demand path first calls a checking procedure
 * for a bit flag and runs the plain path only when that flag is set. Both procedure wrappers catch
 * their own exceptions and return null instead. The pipelines therefore retry on a null result,
 * and a null that survives every retry ends as false.
 */
using Dravodor.VarastoStore.PluginInterface;
using System.Data.SqlClient;
using Polly;
using Polly.Retry;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dravodor.VarastoStore.POSGenerateBTPlugins
{
    public abstract class POSGenerateBTPluginBase : VarastoPluginAbstractV5
    {
        /// <summary>
        /// Retries generation up to 3 more times, 30 seconds apart, so there are at most 4 attempts
        /// and 90 seconds of waiting between them.
        /// </summary>
        private readonly ResiliencePipeline<int?> dbPosEksportBTGenerujPipeline;
        /// <summary>
        /// Has the same shape for the check but with a 5 second delay, giving at most 4 attempts
        /// and 15 seconds of waiting.
        /// </summary>
        private readonly ResiliencePipeline<bool?> dbPosEksportBTSprawdzPipeline;

        /// <summary>
        /// Caches the parameter definitions, which are created on the first GetParameters call.
        /// </summary>
        private IList<Parameter> _parameters;

        protected POSGenerateBTPluginBase() : base()
        {
            dbPosEksportBTGenerujPipeline = new ResiliencePipelineBuilder<int?>()
                .AddRetry(new RetryStrategyOptions<int?>
                {
                    ShouldHandle = validation => new ValueTask<bool>(validation.Outcome.Exception != null || !validation.Outcome.Result.HasValue),
                    Delay = TimeSpan.FromSeconds(30),
                    MaxRetryAttempts = 3,
                    OnRetry = attempt =>
                    {
                        // A null result is retried without a log entry here, because the wrappers
                        // log their own errors before returning null.
                        if (attempt.Outcome.Exception != null)
                        {
                            LogError("Blad generowania bazy towarowej dla POS", attempt.Outcome.Exception);
                        }

                        return default;
                    }
                })
                .Build();

            dbPosEksportBTSprawdzPipeline = new ResiliencePipelineBuilder<bool?>()
                .AddRetry(new RetryStrategyOptions<bool?>
                {
                    ShouldHandle = validation => new ValueTask<bool>(validation.Outcome.Exception != null || !validation.Outcome.Result.HasValue),
                    Delay = TimeSpan.FromSeconds(5),
                    MaxRetryAttempts = 3,
                    OnRetry = attempt =>
                    {
                        if (attempt.Outcome.Exception != null)
                        {
                            LogError("Blad generowania BT na żądanie", attempt.Outcome.Exception);
                        }

                        return default;
                    }
                })
                .Build();
        }

        /// <summary>
        /// Returns the number of rows produced by the procedure, or null on any failure, which
        /// makes the pipeline retry. A count of zero is a valid result and is not retried.
        /// </summary>
        private async Task<int?> WywolajPosEksportBTGeneruj(string connectionString, string idPsPos, int timeout, CancellationToken cancellationToken)
        {
            var btCount = 0;

            try
            {
                using (var connection = new SqlConnection(connectionString))
                {
                    await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "POS_EKSPORT_BT_GENERUJ";
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        // The timeout is in seconds and limits only the command, not the opening
                        // of the connection. With the default of 60, four attempts plus three 30
                        // second delays can take about 330 seconds.
                        command.CommandTimeout = timeout;

                        command.Parameters.AddWithValue("ID_PS_POS", idPsPos);

                        var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);

                        // Rows are counted, but their column values are never read.
                        while (await reader.ReadAsync())
                        {
                            btCount++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Błąd podczas wywołania procedury POS_EKSPORT_BT_GENERUJ", ex);
                return null;
            }

            return btCount;
        }

        /// <summary>
        /// Returns the procedure's CZY_WYKONAC output bit as a bool, or null on any failure so that
        /// the pipeline retries.
        /// </summary>
        private async Task<bool?> WywolajPosEksportBTSprawdz(string connectionString, CancellationToken cancellationToken)
        {
            try
            {
                using (var connection = new SqlConnection(connectionString))
                {
                    await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "POS_EKSPORT_BT_SPRAWDZ";
                        command.CommandType = System.Data.CommandType.StoredProcedure;

                        // The output parameter starts as DBNull and is filled in by the procedure.
                        // It is read only after the command has completed.
                        var sqlParameterCzyWykonac = new SqlParameter("CZY_WYKONAC", System.DBNull.Value)
                        {
                            SqlDbType = System.Data.SqlDbType.Bit,
                            Direction = System.Data.ParameterDirection.Output
                        };

                        command.Parameters.Add(sqlParameterCzyWykonac);

                        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);

                        // A CLR null becomes 0 and therefore false. Any conversion error falls
                        // into the catch below and yields null.
                        return Convert.ToBoolean(sqlParameterCzyWykonac.Value ?? 0);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Błąd podczas wywołania procedury POS_EKSPORT_BT_SPRAWDZ", ex);
                return null;
            }
        }

        /// <summary>
        /// Reads the parameters with fallbacks: a missing IdPsPos gives null and a missing
        /// TimeoutGenBT gives 60. It then runs generation through the retry pipeline.
        /// </summary>
        protected async Task<bool> WywolajGenerowanieBT(string connectionString, IList<Parameter> parameters, CancellationToken cancellationToken)
        {
            var pluginParameters = new PluginParameters
            {
                IdPsPos = GetParameterValue<string>(parameters, "IdPsPos", null),
                TimeoutGenBT = GetParameterValue<int>(parameters, "TimeoutGenBT", 60)
            };

            LogInfo("Rozpoczęcie generowania BT dla POS. IDPOS:" + pluginParameters.IdPsPos);

            int? ilosc = await dbPosEksportBTGenerujPipeline.ExecuteAsync(async c =>
            {
                // The caller's cancellation token is passed directly instead of the pipeline's
                // context token c.
                return await WywolajPosEksportBTGeneruj(connectionString, pluginParameters.IdPsPos, pluginParameters.TimeoutGenBT, cancellationToken).ConfigureAwait(false);
            }, cancellationToken).ConfigureAwait(false);

            var iloscStr = ilosc != null ? ilosc.ToString() : "null";
            LogInfo("Zakończono. Ilość wygenerowanych BT: " + iloscStr + " ");

            // This is a lifted comparison: null (every attempt failed) and 0 both give false,
            // while 5 rows gives true.
            return ilosc > 0;
        }

        protected async Task<bool> WywolajGenerowanieBTOnDemand(string connectionString, IList<Parameter> parameters, CancellationToken cancellationToken)
        {
            LogInfo("Sprawdzanie czy generować BT dla POS");

            bool? czyWykonac = await dbPosEksportBTSprawdzPipeline.ExecuteAsync(async c =>
            {
                return await WywolajPosEksportBTSprawdz(connectionString, cancellationToken).ConfigureAwait(false);
            }, cancellationToken).ConfigureAwait(false);

            var czyWykonacStr = czyWykonac != null ? czyWykonac.ToString() : "null";
            LogInfo("Koniec sprawdzania. Czy generować:" + czyWykonacStr + " ");

            // A null check result means the check failed and returns false. False means there is
            // nothing to do and counts as success, so it returns true. True runs generation and
            // returns its result, so 0 generated rows still yields false.
            return czyWykonac != null && (czyWykonac == false || await WywolajGenerowanieBT(connectionString, parameters, cancellationToken));
        }

        public override IList<Parameter> GetParameters()
        {
            // The list is built lazily once per instance. Its TimeoutGenBT default of "60" matches
            // the fallback used when the value is read.
            if (_parameters == null)
            {
                _parameters = new List<Parameter>()
                {
                    new Parameter
                    {
                        Name = "IdPsPos",
                        Description = "ID PS POS",
                        DisplayName = "ID PS POS",
                        ReadOnly = true,
                        Type = ParameterTypes.Input,
                        ValueType = ParameterValueType.String,
                        Visable = false
                    },
                    new Parameter
                    {
                        Name = "TimeoutGenBT",
                        Description = "TimeoutGenBT",
                        DisplayName = "TimeoutGenBT",
                        ReadOnly = true,
                        Type = ParameterTypes.Input,
                        ValueType = ParameterValueType.Int,
                        DefaultValue = "60",
                        Visable = false
                    }
                };
            }
            return _parameters;
        }
    }

    /// <summary>
    /// Holds the parsed parameter values for one generation run. The initializer of 60 matches the
    /// other TimeoutGenBT defaults.
    /// </summary>
    internal class PluginParameters
    {
        public string IdPsPos { get; set; }

        public int TimeoutGenBT { get; set; } = 60;

    }
}
