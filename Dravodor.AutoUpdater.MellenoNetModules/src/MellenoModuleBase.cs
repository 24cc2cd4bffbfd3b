/*
 * Base for Melleno modules that builds the Melleno client from host properties on the first use of
 * Melleno2Klient. When Melleno.ShouldTestConnection is true, the new client is probed against the
 * database and then the web service. If a probe fails, other database hosts and an https address
 * without a port are tried, and the first that works is written back to Melleno.FixedHost or
 * Melleno.FixedWsUrl. Those stored values take precedence on the next build, so a working address
 * is found once and then reused. The database check runs first, and the parameters it chooses feed
 * the web-service check.
 */
using Dravodor.AutoUpdater.Interface;
using MelleNo2Klient;
using FensaRio;
using FensaRio.Model;
using FensaRio.Model.WebServiceGateway;
using Microsoft.Extensions.Logging;
using System;
using IOFile = System.IO.File;

namespace Dravodor.AutoUpdater.MellenoNetModules
{
    /// <summary>
    /// Shared base that builds the Melleno client lazily from host properties and can swap in a
    /// working fallback address.
    /// </summary>
    public abstract class MellenoModuleBase : ModuleAbstract
    {
        /// <summary>
        /// Host property keys for the last working database host and web-service URL; when set,
        /// they win over Melleno.Host and Melleno.WsUrl.
        /// </summary>
        private const string MELLENO_FIXED_DB_HOST = "Melleno.FixedHost";
        private const string MELLENO_FIXED_WS_URL = "Melleno.FixedWsUrl";

        private IMelleno2Klient melleno2Klient;
        protected IMelleno2Klient Melleno2Klient
        {
            get
            {
                // The client is built once per module instance, so property changes after the
                // first access do not reach the cached client.
                if (melleno2Klient == null)
                {
                    InitializeMelleno2Klient();
                }

                return melleno2Klient;
            }
        }

        /// <summary>
        /// XmlUtils.SerializeToXml writes Windows-1250, which .NET has only once the code-page
        /// provider is registered.
        /// </summary>
        static MellenoModuleBase()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        protected MellenoModuleBase()
        { }

        /// <summary>
        /// Reads every connection setting from the host and builds the client. When testing is
        /// enabled, it replaces that client with whichever validated client the checks return.
        /// </summary>
        private void InitializeMelleno2Klient()
        {
            var fixedDbHost = Host.GetProperty<string>(MELLENO_FIXED_DB_HOST);
            var fixedWsUrl = Host.GetProperty<string>(MELLENO_FIXED_WS_URL);
            var dbHost = Host.GetProperty<string>("Melleno.Host");
            var wsUser = Host.GetProperty<string>("Melleno.WsUser");
            var wsPass = Host.GetProperty<string>("Melleno.WsPass");
            var wsUrl = Host.GetProperty<string>("Melleno.WsUrl");
            var dbUser = Host.GetProperty<string>("Melleno.DbUser");
            var dbPass = Host.GetProperty<string>("Melleno.DbPass");

            var shouldTestConnectionRaw = Host.GetProperty<string>("Melleno.ShouldTestConnection");
            bool shouldTestConnection = false;
            // Testing is off when the setting is blank. bool.TryParse accepts "true" or "false" in
            // any case; any other text logs a warning and also leaves testing off.
            if (string.IsNullOrWhiteSpace(shouldTestConnectionRaw))
            {
                shouldTestConnection = false;
            }
            else if (!bool.TryParse(shouldTestConnectionRaw, out shouldTestConnection))
            {
                LogWarning("Invalid value for Melleno.ShouldTestConnection: {0}. Defaulting to false.", shouldTestConnectionRaw);
                shouldTestConnection = false;
            }

            // A stored fixed URL overrides the configured one.
            var webServiceOptions = new Melleno2WebServiceGateway.Contracts.Melleno2WebServiceOptions
            {
                User = wsUser,
                Pass = wsPass,
                Url = fixedWsUrl ?? wsUrl
            };

            // RozmiarPaczki is 5 MiB, that is 5,242,880. The catalog is always Melleno2, and only
            // the data source varies between candidate hosts.
            var melleno2KlientParameters = new Melleno2KlientParameters
            {
                ConnectionString = $"Data Source={fixedDbHost ?? dbHost}; Initial Catalog=Melleno2;User ID={dbUser};Password={dbPass};TrustServerCertificate=true",
                IdInstalacji = "",
                RozmiarPaczki = 1024 * 1024 * 5,
            };

            var builder = new Melleno2KlientBuilder()
                .WithWebService(webServiceOptions)
                .WithParameters(melleno2KlientParameters);
            ApplyLogger(builder);
            // The client is built before any probe, so with testing off it is used unchecked.
            melleno2Klient = builder.Build();

            var domainDataSource = Host.GetProperty<string>("DomainDataSource");

            if (shouldTestConnection)
            {
                melleno2Klient = ValidateDbMellenoConnection(
                    melleno2Klient,
                    webServiceOptions,
                    fixedDbHost,
                    dbHost,
                    dbUser,
                    dbPass,
                    domainDataSource,
                    out var dbMellenoParameters);

                // When the database check kept the original client, its out value is null, so the
                // original parameters are used for any rebuilt web-service client.
                melleno2Klient = ValidateWsMellenoConnection(
                    melleno2Klient,
                    webServiceOptions,
                    dbMellenoParameters ?? melleno2KlientParameters,
                    fixedWsUrl);
            }
        }

        /// <summary>
        /// Returns the client to use for the web service and stores a URL in Melleno.FixedWsUrl
        /// when a probe succeeds. An address that already equals the stored one is not probed at
        /// all.
        /// </summary>
        private IMelleno2Klient ValidateWsMellenoConnection(IMelleno2Klient originMelleno2Klient, Melleno2WebServiceGateway.Contracts.Melleno2WebServiceOptions webServiceOptions, Melleno2KlientParameters melleno2KlientParameters, string fixedWsUrl)
        {
            LogInfo("Trying to validate Melleno WS connection with url: {0}", webServiceOptions.Url);

            if (fixedWsUrl == webServiceOptions.Url)
            {
                return originMelleno2Klient;
            }

            if (TryMellenoWsKlient(originMelleno2Klient))
            {
                // Storing the working URL means the next build uses it and skips this probe.
                Host.SetProperty(MELLENO_FIXED_WS_URL, webServiceOptions.Url);
                return originMelleno2Klient;
            }

            // Only an https address is retried, on the same host and path with the port dropped;
            // it stays https, so credentials never go over plain http.
            if (Uri.TryCreate(webServiceOptions.Url, UriKind.Absolute, out var uri) &&
                uri.Scheme == Uri.UriSchemeHttps)
            {
                var retryUrl = "https://" + uri.Host + uri.PathAndQuery;
                LogInfo("Trying to validate Melleno WS connection with new url: {0}", retryUrl);
                var retryWebServiceOptions = new Melleno2WebServiceGateway.Contracts.Melleno2WebServiceOptions
                {
                    User = webServiceOptions.User,
                    Pass = webServiceOptions.Pass,
                    Url = retryUrl
                };
                var builder = new Melleno2KlientBuilder()
                    .WithWebService(retryWebServiceOptions)
                    .WithParameters(melleno2KlientParameters ?? throw new InvalidOperationException("Melleno2KlientParameters cannot be null"));
                ApplyLogger(builder);
                var melleno2Klient = builder.Build();

                if (TryMellenoWsKlient(melleno2Klient))
                {
                    Host.SetProperty(MELLENO_FIXED_WS_URL, retryUrl);
                    return melleno2Klient;
                }
            }
            
            // When nothing works, the original client is kept and no URL is stored.
            return originMelleno2Klient;
        }

        /// <summary>
        /// Probes candidates in order: the original client, the configured dbHost when a different
        /// stored host was in use, dbHost with "::1" replaced by ".", and DomainDataSource. The
        /// first candidate that answers is stored in Melleno.FixedHost and returned, with its
        /// parameters passed back through the out value. A working original client leaves the out
        /// value null.
        /// </summary>
        protected IMelleno2Klient ValidateDbMellenoConnection(
            IMelleno2Klient originMelleno2Klient,
            Melleno2WebServiceGateway.Contracts.Melleno2WebServiceOptions webServiceOptions,
            string fixedDbHost, 
            string dbHost, 
            string dbUser, 
            string dbPass, 
            string domainDataSource, 
            out Melleno2KlientParameters melleno2KlientParameters)
        {
            LogInfo("Trying to validate Melleno connection with new dbHost: {0}", dbHost);

            if (TryMellenoDbKlient(originMelleno2Klient))
            {
                melleno2KlientParameters = null;
                return originMelleno2Klient;
            }

            IMelleno2Klient melleno2Klient = null;

            // This covers a stored host that has stopped working: the configured host is retried.
            // The comparison ignores case, so the same host is not probed twice.
            if (!string.IsNullOrWhiteSpace(fixedDbHost) && !fixedDbHost.Equals(dbHost, StringComparison.InvariantCultureIgnoreCase))
            {
                LogInfo("Trying to validate Melleno connection with new dbHost: {0}", dbHost);
                var newMelleno2KlientParameters = new Melleno2KlientParameters
                {
                    ConnectionString = $"Data Source={dbHost}; Initial Catalog=Melleno2;User ID={dbUser};Password={dbPass};TrustServerCertificate=true",
                    IdInstalacji = "",
                    RozmiarPaczki = 1024 * 1024 * 5,
                };
                var builder = new Melleno2KlientBuilder()
                    .WithWebService(webServiceOptions)
                    .WithParameters(newMelleno2KlientParameters);
                ApplyLogger(builder);
                
                melleno2Klient = builder.Build();

                if (TryMellenoDbKlient(melleno2Klient))
                {
                    Host.SetProperty(MELLENO_FIXED_DB_HOST, dbHost);
                    melleno2KlientParameters = newMelleno2KlientParameters;
                    return melleno2Klient;
                }
            }

            // dbHost is used without a null check, so a missing Melleno.Host throws here.
            if (dbHost.Contains("::1"))
            {
                // Example: "::1\SQLEXPRESS" becomes ".\SQLEXPRESS", the SQL Server shorthand for
                // the local server.
                var newDbHost = dbHost.Replace("::1", ".");
                LogInfo("Trying to validate Melleno connection with new dbHost: {0}", newDbHost);
                var newMelleno2KlientParameters = new Melleno2KlientParameters
                {
                    ConnectionString = $"Data Source={newDbHost}; Initial Catalog=Melleno2;User ID={dbUser};Password={dbPass};TrustServerCertificate=true",
                    IdInstalacji = "",
                    RozmiarPaczki = 1024 * 1024 * 5,
                };
                var builder = new Melleno2KlientBuilder()
                    .WithWebService(webServiceOptions)
                    .WithParameters(newMelleno2KlientParameters);
                ApplyLogger(builder);
                melleno2Klient = builder.Build();

                if (TryMellenoDbKlient(melleno2Klient))
                {
                    Host.SetProperty(MELLENO_FIXED_DB_HOST, newDbHost);
                    melleno2KlientParameters = newMelleno2KlientParameters;
                    return melleno2Klient;
                }
            }

            // DomainDataSource is another host property; it is skipped when it is blank or equal
            // to dbHost.
            if (!string.IsNullOrWhiteSpace(domainDataSource) && !domainDataSource.Equals(dbHost, StringComparison.InvariantCultureIgnoreCase))
            {
                LogInfo("Trying to validate Melleno connection with domainDataSource: {0}", domainDataSource);
                var newMelleno2KlientParameters = new Melleno2KlientParameters
                {
                    ConnectionString = $"Data Source={domainDataSource}; Initial Catalog=Melleno2;User ID={dbUser};Password={dbPass};TrustServerCertificate=true",
                    IdInstalacji = "",
                    RozmiarPaczki = 1024 * 1024 * 5,
                };
                var builder = new Melleno2KlientBuilder()
                    .WithWebService(webServiceOptions)
                    .WithParameters(newMelleno2KlientParameters);
                ApplyLogger(builder);
                melleno2Klient = builder.Build();

                if (TryMellenoDbKlient(melleno2Klient))
                {
                    Host.SetProperty(MELLENO_FIXED_DB_HOST, domainDataSource);
                    melleno2KlientParameters = newMelleno2KlientParameters;
                    return melleno2Klient;
                }
            }

            // The first client is returned even though it failed, so later calls report their own
            // errors instead of this method throwing.
            LogError("Failed to validate Melleno connection. Using the first one anyway.");
            melleno2KlientParameters = null;
            return originMelleno2Klient;
        }

        /// <summary>
        /// Gives the client a logger in the category Melleno2Klient; without a logger factory the
        /// client is still built, only without a logger.
        /// </summary>
        private void ApplyLogger(Melleno2KlientBuilder builder)
        {
            if (loggerFactory != null)
            {
                var logger = loggerFactory.CreateLogger("Melleno2Klient");
                builder.WithLogger(logger);
            }
            else
            {
                LogError("Missing LoggerFactory!");
            }
        }

        /// <summary>
        /// Probes the database by asking for its version and blocking on the call. Any error result
        /// or exception becomes false, so this method does not throw.
        /// </summary>
        private bool TryMellenoDbKlient(IMelleno2Klient melleno2Klient)
        {
            try
            {
                var result = melleno2Klient
                    .WersjaBazy()
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();
                if (result.IsSuccess)
                {
                    logger.LogInformation("Melleno connection valid - version: {0}", result.Value);
                    return true;
                }
                LogError("Failed to validate Melleno connection (result: {0}-{1})", result.Error.Code, result.Error.Description);
                return false;
            }
            catch (Exception ex)
            {
                LogError("Failed to validate Melleno connection: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Probes the web service with a fixed argument and judges only the Success flag, turning
        /// exceptions into false.
        /// </summary>
        private bool TryMellenoWsKlient(IMelleno2Klient melleno2Klient)
        {
            try
            {
                var result = melleno2Klient
                    .WsHalo("{F93952FD-7046-482B-8240-3AFA39C418EC}")
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();
                if (result.Success)
                {
                    // A reply of "[ERR_ID]" still counts as success and is logged as "Ok".
                    logger.LogInformation("Melleno WS connection valid - response: {0}", result.Data == "[ERR_ID]" ? "Ok" : result.Data);
                    return true;
                }
                LogError("Failed to validate Melleno WS connection (result: {0})", result.ErrorMessage);
                return false;
            }
            catch (Exception ex)
            {
                LogError("Failed to validate Melleno WS connection: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the file's full text with no trimming, or null when the file does not exist.
        /// </summary>
        protected static string GetInstanceIdFromFile(string fileName)
        {
            if (IOFile.Exists(fileName))
            {
                return IOFile.ReadAllText(fileName);
            }

            return null;
        }
    }
}
