using Melleno2WebServiceGateway.ClientNetFramework.Melleno2WS;
using Melleno2WebServiceGateway.Contracts;
using Melleno2WebServiceGateway.MellenoModel;
using FensaRio.Model.WebServiceGateway;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Serialization;


namespace Melleno2WebServiceGateway.ClientNetFramework;

/// <summary>
/// Wraps the generated SOAP client. Each operation sends the stored credentials and wraps the reply
/// in a GatewayResponse. Exceptions are logged and returned as COMMUNICATION_ERROR failures instead
/// of being thrown.
/// </summary>
public class Melleno2WebServiceGateway : IMelleno2WebServiceGateway, IDisposable
{
    private const string COMMUNICATION_ERROR = "Błąd komunikacji z WebService";
    private const string NO_RESPONSE_RESULT = "Brak wyniku";
    private String _user;
    private String _pass;
    private Boolean _wsEnabled;
    private readonly ILogger _logger;

    private MelleNo2WSDLPortTypeClient? _client;
    private bool _disposed;

    /// <summary>
    /// Reflects only whether credentials were supplied, not whether the service is reachable.
    /// </summary>
    public bool Enabled => _wsEnabled;

    #region Inicializacja

    /// <summary>
    /// XmlUtils.Deserialize reads replies as windows-1250, which .NET has only once the code-page
    /// provider is registered.
    /// </summary>
    static Melleno2WebServiceGateway()
    {
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// Calls stay disabled until Initialize supplies credentials.
    /// </summary>
    public Melleno2WebServiceGateway(ILogger? logger = null)
    {
        _user = string.Empty;
        _pass = string.Empty;
        _wsEnabled = false;
        _logger = logger ?? NullLogger.Instance;
    }
    /// <summary>
    /// Initialize decides the enabled state from the credentials in options.
    /// </summary>
    public Melleno2WebServiceGateway(Melleno2WebServiceOptions options, ILogger? logger = null)
    {
        _user = string.Empty;
        _pass = string.Empty;
        _logger = logger ?? NullLogger.Instance;
        
        Initialize(options.User, options.Pass, options.Url);
    }

    private readonly string CLIENT_NOT_INITIALIZED = "Client not initialized. Call Initialize() first or use Melleno2KlientOptions when constructing Melleno2Klient";

    public void Initialize(String user, String pass, String url)
    {
        // Both user and pass must be non-empty to enable calls. Otherwise every call returns
        // CLIENT_NOT_INITIALIZED without contacting the service, though a client is still built
        // below.
        if(String.IsNullOrEmpty(user) || String.IsNullOrEmpty(pass))
        {
            _wsEnabled = false;
        }
        else
        {
            _wsEnabled = true;
        }

        _user = user;
        _pass = pass;

        var wsBinding = new BasicHttpBinding();
        if (url != null)
        {
            // The scheme alone picks the security mode. An https URL gets transport security, and
            // any other URL is sent with no security; one that is not absolute fails in
            // EndpointAddress below.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps)
            {
                wsBinding.Security.Mode = BasicHttpSecurityMode.Transport;
            }
            else
            {
                wsBinding.Security.Mode = BasicHttpSecurityMode.None;
            }

            // A second Initialize replaces the client, so the previous channel is released first.
            _client?.Abort();
            _client = new MelleNo2WSDLPortTypeClient(wsBinding, new EndpointAddress(url));
        }
#if NETFRAMEWORK
        else
        {
            // With no URL, binding and address come from the endpoint configuration named
            // "MelleNo2WSDLPort" in the application config.
            _client?.Abort();
            _client = new MelleNo2WSDLPortTypeClient("MelleNo2WSDLPort");
        }
#endif
    }

    #endregion

    public async Task<GatewayResponse<String>> Halo(String id)
    {
        if(!_wsEnabled)
        {
            return GatewayResponse<string>.Fail(CLIENT_NOT_INITIALIZED);
        }
        // Declared before the try so the catch block can attach whatever the service already
        // returned.
        string? result = null;

        try
        {
            // _wsEnabled is set only by Initialize, which always assigns _client, so the client
            // exists here unless the gateway was disposed.
            result = await _client!.HaloAsync(_user, _pass, id);
            if (result != null)
            {
                return new GatewayResponse<string>
                {
                    Success = true,
                    Data = result
                };
            }
            // A null reply without an exception is a plain failure, and nothing is logged.
            return GatewayResponse<string>.Fail(NO_RESPONSE_RESULT);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Błąd podczas wywoływania metody Halo. Id: {Id}", id);
            // Errors holds the exception message first, then the raw reply if one arrived.
            var errors = new List<string> { ex.Message };
            if (result != null)
            {
                errors.Add($"Raw response: {result}");
            }
            return new GatewayResponse<string>
            {
                Success = false,
                ErrorMessage = COMMUNICATION_ERROR,
                Errors = errors
            };
        }
    }

    public async Task<GatewayResponse<PunktInfoResponse>> PunktInfo(String id)
    {
        if(!_wsEnabled)
        {
            return GatewayResponse<PunktInfoResponse>.Fail(CLIENT_NOT_INITIALIZED);
        }
        string? result = null;

        try
        {
            result = await _client!.PunktInfoAsync(_user, _pass, id);

            // If parsing throws, the catch reports a communication error with the raw XML reply
            // attached to Errors.
            var xmlResponse = XmlUtils.Deserialize<Punkty>(result);

            // A reply without a Punkt element is treated as a lookup miss, not a communication
            // error, and is not logged.
            if (xmlResponse != null && xmlResponse.Punkt != null)
            {
                // Nip drops hyphens, so "123-456-78-90" becomes "1234567890". Both flags are true
                // only for exactly "T", so null, "t" or any other value gives false.
                return new GatewayResponse<PunktInfoResponse>
                {
                    Success = true,
                    Data = new PunktInfoResponse
                    {
                        Punkt = xmlResponse.Punkt.Punkt,
                        Nazwa1 = xmlResponse.Punkt.Nazwa1,
                        Nazwa2 = xmlResponse.Punkt.Nazwa2,
                        Adres1 = xmlResponse.Punkt.Adres1,
                        Adres2 = xmlResponse.Punkt.Adres2,
                        Opis = xmlResponse.Punkt.Opis,
                        Csk = xmlResponse.Punkt.Csk,
                        Nip = xmlResponse.Punkt.Nip?.Replace("-", ""),
                        CzyPunktAktywny = (xmlResponse.Punkt.PunktAktywny == "T"),
                        CzyInstalacjaAktywna = (xmlResponse.Punkt.InstalacjaAktywna == "T")                        
                    }
                };
            }
            else return GatewayResponse<PunktInfoResponse>.Fail("Nie znaleziono punktu");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Błąd podczas wywoływania metody PunktInfo. Id: {Id}", id);
            var errors = new List<string> { ex.Message };
            if (result != null)
            {
                errors.Add($"Raw response: {result}");
            }
            return new GatewayResponse<PunktInfoResponse>
            {
                Success = false,
                ErrorMessage = COMMUNICATION_ERROR,
                Errors = errors
            };
        }
    }

    public async Task<GatewayResponse<String>> GeneratorInstalacji(String punkt, String nip, String idAplikacji)
    {
        if(!_wsEnabled)
        {
            return GatewayResponse<string>.Fail(CLIENT_NOT_INITIALIZED);
        }
        string? result = null;

        try
        {
            result = await _client!.GeneratorInstalacjiAsync(_user, _pass, punkt, nip, idAplikacji);
            if (result != null)
            {
                return new GatewayResponse<string>
                {
                    Success = true,
                    Data = result
                };
            }
            return GatewayResponse<string>.Fail(NO_RESPONSE_RESULT);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Błąd podczas wywoływania metody GeneratorInstalacji. Punkt: {Punkt}, NIP: {Nip}, IdAplikacji: {IdAplikacji}", punkt, nip, idAplikacji);
            var errors = new List<string> { ex.Message };
            if (result != null)
            {
                errors.Add($"Raw response: {result}");
            }
            return new GatewayResponse<string>
            {
                Success = false,
                ErrorMessage = COMMUNICATION_ERROR,
                Errors = errors
            };
        }
    }

    public async Task<GatewayResponse<String>> ListaPlikow(String idInstalacji, String idPrzesylki)
    {
        if(!_wsEnabled)
        {
            return GatewayResponse<string>.Fail(CLIENT_NOT_INITIALIZED);
        }
        string? result = null;

        try
        {
            result = await _client!.ListaPlikowAsync(_user, _pass, idInstalacji, idPrzesylki);
            // Unlike Halo, a null reply is still reported as success, with Data left null.
            return new GatewayResponse<string>
            {
                Success = true,
                Data = result
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Błąd podczas wywoływania metody ListaPlikow. IdInstalacji: {IdInstalacji}, IdPrzesylki: {IdPrzesylki}", idInstalacji, idPrzesylki);
            var errors = new List<string> { ex.Message };
            if (result != null)
            {
                errors.Add($"Raw response: {result}");
            }
            return new GatewayResponse<string>
            {
                Success = false,
                ErrorMessage = COMMUNICATION_ERROR,
                Errors = errors
            };
        }
    }

    public async Task<GatewayResponse<String>> ZmianaStatusow(String idInstalacji, String xml)
    {
        if(!_wsEnabled)
        {
            return GatewayResponse<string>.Fail(CLIENT_NOT_INITIALIZED);
        }
        string? result = null;

        try
        {
            result = await _client!.ZmianaStatusowAsync(_user, _pass, idInstalacji, xml);
            if (result != null)
            {
                return new GatewayResponse<string>
                {
                    Success = true,
                    Data = result
                };
            }
            return GatewayResponse<string>.Fail(NO_RESPONSE_RESULT);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Błąd podczas wywoływania metody ZmianaStatusow. IdInstalacji: {IdInstalacji}, Xml: {Xml}", idInstalacji, xml);
            var errors = new List<string> { ex.Message };
            if (result != null)
            {
                errors.Add($"Raw response: {result}");
            }
            return new GatewayResponse<string>
            {
                Success = false,
                ErrorMessage = COMMUNICATION_ERROR,
                Errors = errors
            };
        }
    }

    public async Task<GatewayResponse<String>> AdresFTP(String idInstalacji)
    {
        if(!_wsEnabled)
        {
            return GatewayResponse<string>.Fail(CLIENT_NOT_INITIALIZED);
        }
        string? result = null;

        try
        {
            result = await _client!.AdresFTPAsync(_user, _pass, idInstalacji);
            // As in ListaPlikow, a null reply is reported as success with null Data.
            return new GatewayResponse<string>
            {
                Success = true,
                Data = result
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Błąd podczas wywoływania metody AdresFTP. IdInstalacji: {IdInstalacji}", idInstalacji);
            var errors = new List<string> { ex.Message };
            if (result != null)
            {
                errors.Add($"Raw response: {result}");
            }
            return new GatewayResponse<string>
            {
                Success = false,
                ErrorMessage = COMMUNICATION_ERROR,
                Errors = errors
            };
        }
    }

    public async Task<GatewayResponse<String>> NowePliki(String idInstalacji, String xml)
    {
        if(!_wsEnabled)
        {
            return GatewayResponse<string>.Fail(CLIENT_NOT_INITIALIZED);
        }
        string? result = null;

        try
        {
            result = await _client!.NowePlikiAsync(_user, _pass, idInstalacji, xml);
            if (result != null)
            {
                return new GatewayResponse<string>
                {
                    Success = true,
                    Data = result
                };
            }
            return GatewayResponse<string>.Fail(NO_RESPONSE_RESULT);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Błąd podczas wywoływania metody NowePliki. IdInstalacji: {IdInstalacji}, Xml: {Xml}", idInstalacji, xml);
            var errors = new List<string> { ex.Message };
            if (result != null)
            {
                errors.Add($"Raw response: {result}");
            }
            return new GatewayResponse<string>
            {
                Success = false,
                ErrorMessage = COMMUNICATION_ERROR,
                Errors = errors
            };
        }
    }

    public async Task<GatewayResponse<String>> InstalacjaPunkt(String punkt, String idAplikacji)
    {
        if(!_wsEnabled)
        {
            return GatewayResponse<string>.Fail(CLIENT_NOT_INITIALIZED);
        }
        string? result = null;

        try
        {
            result = await _client!.InstalacjaPunktAsync(_user, _pass, punkt, idAplikacji);
            if (result != null)
            {
                return new GatewayResponse<string>
                {
                    Success = true,
                    Data = result
                };
            }
            return GatewayResponse<string>.Fail(NO_RESPONSE_RESULT);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Błąd podczas wywoływania metody InstalacjaPunkt. Punkt: {Punkt}, IdAplikacji: {IdAplikacji}", punkt, idAplikacji);
            var errors = new List<string> { ex.Message };
            if (result != null)
            {
                errors.Add($"Raw response: {result}");
            }
            return new GatewayResponse<string>
            {
                Success = false,
                ErrorMessage = COMMUNICATION_ERROR,
                Errors = errors
            };
        }
    }

    #region Cleanup

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Repeated calls are no-ops.
        if (_disposed) return;

        // Only the explicit Dispose path touches the client, because on the finalizer path it may
        // already have been collected.
        if (disposing && _client != null)
        {
            try
            {
                // Close on a faulted channel throws, so a faulted client is only aborted.
                if (_client.State == System.ServiceModel.CommunicationState.Faulted)
                    _client.Abort();
                else
                    _client.Close();
            }
            catch
            {
                // Close can also throw on timeout or communication failure. Abort then releases
                // the channel without the closing handshake.
                _client.Abort();
            }
            finally
            {
                // Cleared so the channel is never closed a second time.
                _client = null;
            }
        }

        _disposed = true;
    }

    #endregion

}
