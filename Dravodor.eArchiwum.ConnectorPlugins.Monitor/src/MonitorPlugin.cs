/*
 * Runs one monitoring pass. It reads eArchiwum connection settings from the Hurt database and
 * checks them, asks the eArchiwum web service for a report that starts from the stored timestamp,
 * posts the report XML to the Monitor API, and on success saves the report's new timestamp. Each
 * external call goes through a Polly pipeline built in the constructor, which retries at a
 * constant 10 s delay on any exception or on a failing result. When settings are missing or the
 * report fails, an error record built from Hurt info is posted instead and Execute returns false.
 * The timestamp is read before the report call and saved only after a successful send.
 */
using Dravodor.eArchiwum.ConnectorPlugins.Monitor.Hurt;
using Dravodor.eArchiwum.ConnectorPlugins.Monitor.MonitorApi;
using Dravodor.eArchiwum.ConnectorPlugins.Monitor.Timestamp;
using Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwum;
using Dravodor.eArchiwum.ConnectorPlugins.Monitor.Security;
using Dravodor.VarastoStore.PluginInterface;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor
{
	public class MonitorPlugin : VarastoPluginAbstractV5
	{
		/// <summary>
		/// Pipelines are built once per plugin instance and reused by every Execute call.
		/// </summary>
		private readonly ResiliencePipeline<HurtParameters> getHurtParametersPipeline;

		private readonly ResiliencePipeline<HurtInfo> getHurtInfoPipeline;

		private readonly ResiliencePipeline<bool> sendToApiPipeline;

		private readonly ResiliencePipeline<bool> saveTimestampPipeline;

		private readonly ResiliencePipeline<ReportResult> getReportFromWebServicePipeline;

		/// <summary>
		/// Cache for GetParameters, filled on its first call.
		/// </summary>
		private List<Parameter> _parameters;

		public MonitorPlugin()
		{
			// Polly runs strategies in the order they are added, so the retry wraps the timeout
			// and each attempt gets its own 60 s limit. The worst case is 4 attempts × 60 s plus 3
			// waits × 10 s, about 270 s. A null result is also retried, and after the last attempt
			// that null is returned, which AreHurtParametersValid reports.
			getHurtParametersPipeline = new ResiliencePipelineBuilder<HurtParameters>()
				.AddRetry(new ()
				{
					Delay = TimeSpan.FromSeconds(10),
					MaxRetryAttempts = 3,
					BackoffType = DelayBackoffType.Constant,
					ShouldHandle = new PredicateBuilder<HurtParameters>().Handle<Exception>(e =>
					{
						// Every exception is logged and treated as retryable, including a timeout
						// rejection from the inner timeout strategy.
						LogError("Error on setting the status: " + e.Message, e);
						return true;
					}).HandleResult(p => p == null)
				})
				.AddTimeout(TimeSpan.FromSeconds(60)).Build();

			getHurtInfoPipeline = new ResiliencePipelineBuilder<HurtInfo>()
				.AddRetry(new()
				{
					Delay = TimeSpan.FromSeconds(10),
					MaxRetryAttempts = 3,
					BackoffType = DelayBackoffType.Constant,
					ShouldHandle = new PredicateBuilder<HurtInfo>().Handle<Exception>(e =>
					{
						LogError("Error on getting hurt info: " + e.Message, e);
						return true;
					}).HandleResult(p => p == null)
				})
				.AddTimeout(TimeSpan.FromSeconds(60)).Build();

			// This pipeline is shared by the report send and both error-reporting paths. A false
			// result counts as a failure, so up to 4 attempts are made, each limited to 30 s.
			sendToApiPipeline = new ResiliencePipelineBuilder<bool>()
				.AddRetry(new()
				{
					Delay = TimeSpan.FromSeconds(10),
					MaxRetryAttempts = 3,
					BackoffType = DelayBackoffType.Constant,
					ShouldHandle = new PredicateBuilder<bool>().Handle<Exception>(e =>
					{
						LogError("Error on sending data to MonitorAPI: " + e.Message, e);
						return true;
					}).HandleResult(p => !p)
				})
				.AddTimeout(TimeSpan.FromSeconds(30)).Build();

			// Up to 11 attempts. SaveTimestamp catches its own exceptions and returns false, so
			// retries are driven mainly by the result predicate.
			saveTimestampPipeline = new ResiliencePipelineBuilder<bool>()
				.AddRetry(new()
				{
					Delay = TimeSpan.FromSeconds(10),
					MaxRetryAttempts = 10,
					BackoffType = DelayBackoffType.Constant,
					ShouldHandle = new PredicateBuilder<bool>().Handle<Exception>(e =>
					{
						LogError("Error on saving timestamp: " + e.Message, e);
						return true;
					}).HandleResult(p => !p)
				})
				.AddTimeout(TimeSpan.FromSeconds(30)).Build();

			// A report that comes back null or without Success is retried up to 5 more times, and
			// the last failing result is returned.
			getReportFromWebServicePipeline = new ResiliencePipelineBuilder<ReportResult>()
				.AddRetry(new()
				{
					Delay = TimeSpan.FromSeconds(10),
					MaxRetryAttempts = 5,
					BackoffType = DelayBackoffType.Constant,
					ShouldHandle = new PredicateBuilder<ReportResult>().Handle<Exception>(e =>
					{
						LogError("Error on getting report from webservice: " + e.Message, e);
						return true;
					}).HandleResult(p => p == null || !p.Success)
				})
				.AddTimeout(TimeSpan.FromSeconds(30)).Build();
		}

		/// <summary>
		/// Returns true only when the report was sent and its timestamp saved. Every early exit
		/// returns false.
		/// </summary>
		public async override Task<bool> Execute(string connectionString, IList<Parameter> parameters, CancellationToken cancellationToken)
		{
			var timestampService = new TimestampService(Host, this);
			var hurtService = new HurtService(connectionString, Host, this);

			// MonitorAPI access parameters
			var url = GetParameterValue<string>(parameters, "ApiUrl", null);
			var key = GetEncryptedParameter(parameters, "ApiKey");
			// The client is disposed when Execute ends, after the error-handling helpers that
			// borrow it have finished.
			using var httpClient = MonitorApiHelper.CreateNewClient(url, key);
			var apiHelper = new MonitorApiHelper(Host, this);

			var hurtParameters = await getHurtParametersPipeline.ExecuteAsync(async token =>
			{
				// The pipeline's token carries the 60 s pipeline timeout to the call itself. The 60
				// goes to the service.
				return await hurtService.GetHurtParametersAsync(60, token);
			}, cancellationToken);

			// Either the parameters are null after all retries, or one or more required fields are
			// blank. The names are posted to the Monitor API before giving up.
			if (!AreHurtParametersValid(hurtParameters, out var missingParameters))
			{
				LogError("Brak ustawnionych wszystkich wymaganych parametrów w bazie Hurt-u: " + string.Join(",", missingParameters), null);
				await HandleInvalidParameters(httpClient, apiHelper, hurtService, missingParameters, cancellationToken).ConfigureAwait(false);
				return false;
			}
			// Runs only after validation, so the address is known to be non-blank here.
			hurtParameters.EArchiwumWsAddress = FixWsAddress(hurtParameters.EArchiwumWsAddress);

			// Read before the report request so the web service returns data from this point on.
			// It is null on a first run with no file.
			var timestamp = timestampService.GetCurrentTimestamp();
			var wsClient = EArchiwumWebServiceHelper.CreateNewClient(hurtParameters.EArchiwumWsAddress);
			var eArchiwumWebServiceHelper = new EArchiwumWebServiceHelper(Host, this);
			var methodVersion = GetParameterValue(parameters, "MethodVersion", 0);
			var report = await getReportFromWebServicePipeline.ExecuteAsync(async token =>
			{
				return await eArchiwumWebServiceHelper.GetReportForMonitorApi(wsClient, GetParametryLogowania(hurtParameters), timestamp, methodVersion, token).ConfigureAwait(false);
			}, cancellationToken).ConfigureAwait(false);
			// The run owns the web service client, so it is released once the report is in.
			wsClient.Abort();

			// A failed report is also sent to the Monitor API as an error, and the stored
			// timestamp is left unchanged.
			if (!report.Success)
			{
				LogWarning("Brak danych do wysłania do MonitorAPI.");
				await HandleMissingDataFromeArchiwum(httpClient, apiHelper, hurtService, report.ErrorMessage, cancellationToken).ConfigureAwait(false);
				return false;
			}

			// Taken from the report before it is sent, so the value saved later matches the data
			// that was delivered.
			string newTimestamp = timestampService.GetTimestampFromXml(report.Xml);

			var result = await sendToApiPipeline.ExecuteAsync(async token =>
			{
				return await apiHelper.SendReportXml(httpClient, report.Xml, token).ConfigureAwait(false);
			}, cancellationToken).ConfigureAwait(false);
			LogInfo("Wyslano XML do MonitorAPI");

			// When the send fails the timestamp is not saved, so the next run requests the same
			// range again.
			if (result)
			{
				// Called synchronously, so the retries and their 10 s waits block this call.
				var timestampSaved = saveTimestampPipeline.Execute(token => timestampService.SaveTimestamp(newTimestamp), cancellationToken);
				// The report has already been delivered, but the old timestamp stays, so the next
				// run will fetch and send the same data again.
				if (!timestampSaved)
				{
					LogError("Nie udało się zapisać timestampu z eArchiwum.", null);
					return false;
				}
				LogInfo("Timestamp zapisany");
			}
			return result;
		}

		/// <summary>
		/// Looks up the client identity from Hurt and posts a "BrakParametrow" error that lists the
		/// missing field names. It reuses the client and send pipeline owned by Execute.
		/// </summary>
		private async Task HandleInvalidParameters(HttpClient httpClient, MonitorApiHelper apiHelper, HurtService hurtService, List<string> missingParameters, CancellationToken cancellationToken)
		{
			var hurtInfo = await getHurtInfoPipeline.ExecuteAsync(async token =>
			{
				return await hurtService.GetHurtInfoAsync(30, token).ConfigureAwait(false);
			}, cancellationToken).ConfigureAwait(false);

			// Hurt info still null after 4 attempts means no identity, so no error is posted and
			// only the log records it.
			if (hurtInfo == null)
			{
				LogError("Unable to retrieve hurt info for error handling.", null);
				return;
			}

			var errorRequest = new BladMonitoringuRequest
			{
				Nip = hurtInfo.Nip,
				IdInstalacji = hurtInfo.IdInstalacji,
				PsId = hurtInfo.PsId,
				TypBledu = "BrakParametrow",
				OpisBledu = "Brak ustawnionych wszystkich wymaganych parametrów w bazie Hurt-u: " + string.Join(",", missingParameters),
			};
			// The send result is discarded, so a failed error post shows only in the logs.
			await sendToApiPipeline.ExecuteAsync(async token =>
			{
				return await apiHelper.SendErrorInfo(httpClient, errorRequest, token).ConfigureAwait(false);
			}, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Same flow as HandleInvalidParameters, with the web service's error message as the
		/// description and the type name used when that message is null.
		/// </summary>
		private async Task HandleMissingDataFromeArchiwum(HttpClient httpClient, MonitorApiHelper apiHelper, HurtService hurtService, string errorMessage, CancellationToken cancellationToken)
		{
			var hurtInfo = await getHurtInfoPipeline.ExecuteAsync(async token =>
			{
				return await hurtService.GetHurtInfoAsync(30, token).ConfigureAwait(false);
			}, cancellationToken).ConfigureAwait(false);

			if (hurtInfo == null)
			{
				LogError("Unable to retrieve hurt info for error handling.", null);
				return;
			}

			var errorRequest = new BladMonitoringuRequest
			{
				Nip = hurtInfo.Nip,
				IdInstalacji = hurtInfo.IdInstalacji,
				PsId = hurtInfo.PsId,
				TypBledu = "BladPobraniaDanychEArchiwum",
				OpisBledu = errorMessage ?? "BladPobraniaDanychEArchiwum"
			};
			await sendToApiPipeline.ExecuteAsync(async token =>
			{
				return await apiHelper.SendErrorInfo(httpClient, errorRequest, token).ConfigureAwait(false);
			}, cancellationToken).ConfigureAwait(false);
		}

		private string FixWsAddress(string eArchiwumWsAddress)
		{
			try
			{
				if (!eArchiwumWsAddress.EndsWith("eArchiwum_WS_Public.asmx"))
				{
					var index = eArchiwumWsAddress.LastIndexOf("/");
					// With no "/" (index -1), or only a leading one (index 0), there is no segment
					// to replace, so the address is kept and a warning is logged.
					if (index > 0)
						eArchiwumWsAddress = eArchiwumWsAddress.Substring(0, index + 1) + "eArchiwum_WS_Public.asmx";
					else
						LogWarning("Parametr adresu WS jest niepoprawny: " + eArchiwumWsAddress);
				}
				return eArchiwumWsAddress;
			}
			catch (Exception e)
			{
				// On any exception the address comes back as it was passed in.
				LogError("Nie udało się przekształcić adresu WS", e);
				return eArchiwumWsAddress;
			}
		}

		/// <summary>
		/// Collects the names of blank required fields rather than stopping at the first one. For
		/// example, a blank login and server give "EArchiwumWsLogin,EArchiwumSerwer" in the error
		/// text. The company context id is not checked.
		/// </summary>
		private static bool AreHurtParametersValid(HurtParameters hurtParameters, out List<string> missingParameters)
		{
			missingParameters = new List<string>();
			if (hurtParameters == null)
			{
				// A null result yields a single descriptive entry instead of field names.
				missingParameters.Add("Brak parametrów z systemu Hurt");
				return false;
			}

			if (string.IsNullOrWhiteSpace(hurtParameters.EArchiwumWsLogin))
			{
				missingParameters.Add(nameof(hurtParameters.EArchiwumWsLogin));
			}
			if (string.IsNullOrWhiteSpace(hurtParameters.EArchiwumWsHaslo))
			{
				missingParameters.Add(nameof(hurtParameters.EArchiwumWsHaslo));
			}
			if (string.IsNullOrWhiteSpace(hurtParameters.EArchiwumWsAddress))
			{
				missingParameters.Add(nameof(hurtParameters.EArchiwumWsAddress));
			}
			if (string.IsNullOrWhiteSpace(hurtParameters.EArchiwumBaza))
			{
				missingParameters.Add(nameof(hurtParameters.EArchiwumBaza));
			}
			if (string.IsNullOrWhiteSpace(hurtParameters.EArchiwumSerwer))
			{
				missingParameters.Add(nameof(hurtParameters.EArchiwumSerwer));
			}
			return !missingParameters.Any();
		}

		/// <summary>
		/// Maps the Hurt settings onto the web service login structure and adds the plugin name and
		/// assembly version as the calling application. The version falls back to "[brak wersji]"
		/// when the assembly has none.
		/// </summary>
		private eArchiwumService.ParametryLogowaniaWS GetParametryLogowania(HurtParameters hurtParameters)
		{
			return new eArchiwumService.ParametryLogowaniaWS
			{
				Login = hurtParameters.EArchiwumWsLogin,
				Haslo = hurtParameters.EArchiwumWsHaslo,
				Baza = hurtParameters.EArchiwumBaza,
				Serwer = hurtParameters.EArchiwumSerwer,
				FirmaKontekstowaID = hurtParameters.EArchiwumWsFirmaKontekstowaId,
				AplikacjaNazwa = $"ConnectorPlugin.{Name}",
				AplikacjaWersja = GetType().Assembly.GetName()?.Version?.ToString() ?? "[brak wersji]"
			};
		}

		/// <summary>
		/// Reads the stored value, loads the private key for the host's environment name, and
		/// decrypts with it. Any exception in these steps is logged and null is returned.
		/// </summary>
		private string GetEncryptedParameter(IList<Parameter> parameters, string name)
		{
			try
			{
				var value = GetParameterValue<string>(parameters, name, null);
				string privateKey = SecurityUtils.GetPrivateKey(Host.GetEnvironmentName());
				return HybridDecryption.Decrypt(value, privateKey);
			}
			catch (Exception e)
			{
				LogError("Error while decrypting parameter: " + name, e);
				return null;
			}
		}

		public override IList<Parameter> GetParameters()
		{
			// Built on the first call and then returned as the same list instance every time.
			if (_parameters == null)
			{
				_parameters = new List<Parameter>{
					new Parameter()
					{
						Name = "ApiUrl",
						DisplayName = "Monitor API URL",
						Description = "URL do API Monitor",
						Type = ParameterTypes.MultiLine,
						DefaultValue = "http://localhost:5108",
						ReadOnly = true,
						ValueType = ParameterValueType.String,
						Visable = true,
					},
					new Parameter()
					{
						Name = "ApiKey",
						DisplayName = "Monitor API Key",
						Description = "URL do API Monitor",
						Type = ParameterTypes.MultiLine,
						ReadOnly = true,
						ValueType = ParameterValueType.String,
						Visable = true,
					},
					new Parameter()
					{
						Name = "MethodVersion",
						DisplayName = "WS Method version",
						Description = "WS Method version",
						Type = ParameterTypes.MultiLine,
						ReadOnly = true,
						ValueType = ParameterValueType.Int,
						Visable = true,
						DefaultValue = "1",
					},
				};
			}
			return _parameters;
		}

		protected override string GetAuthKey()
		{
			return "YOUR_PLUGIN_AUTH_KEY";
		}
	}
}
