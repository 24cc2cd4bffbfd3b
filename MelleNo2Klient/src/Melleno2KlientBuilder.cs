using FensaRio.Model;
using Melleno2WebServiceGateway.Contracts;
using Microsoft.Extensions.Logging;

namespace MelleNo2Klient;

/// <summary>
/// Builder for creating instances of Melleno2Klient.
/// </summary>
public class Melleno2KlientBuilder
{
    /// <summary>
    /// All fields stay null until their With method is called; Build decides what to pass based on
    /// which are set.
    /// </summary>
    private Melleno2WebServiceOptions? _webServiceOptions;
    private Melleno2KlientParameters? _klientParameters;
    private IMellenoServiceFactory? _mellenoServiceFactory;
    private ILogger? _logger;

    /// <summary>
    /// Creates a new instance of the Melleno2KlientBuilder.
    /// </summary>
    /// <returns></returns>
    public static Melleno2KlientBuilder Create()
    {
        return new Melleno2KlientBuilder();
    }

    /// <summary>
    /// Sets the web service options for the Melleno2Klient.
    /// </summary>
    /// <param name="webServiceOptions">The options for the web service.</param>
    /// <returns>Melleno2KlientBuilder</returns>
    public Melleno2KlientBuilder WithWebService(Melleno2WebServiceOptions webServiceOptions)
    {
        // Calling a With method again replaces the earlier value, so the last call before Build
        // wins.
        _webServiceOptions = webServiceOptions;
        return this;
    }

    /// <summary>
    /// Sets the parameters when using Melleno2Klient.
    /// </summary>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public Melleno2KlientBuilder WithParameters(Melleno2KlientParameters parameters)
    {
        _klientParameters = parameters;
        return this;
    }

    /// <summary>
    /// Sets the logger for the Melleno2Klient.
    /// </summary>
    /// <param name="logger"></param>
    /// <returns></returns>
    public Melleno2KlientBuilder WithLogger(ILogger logger)
    {
        _logger = logger;
        return this;
    }

    /// <summary>
    /// Sets a custom factory to create a custom service to handle the Incoming and Outgoing files.
    /// </summary>
    /// <param name="mellenoServiceFactory"></param>
    /// <returns></returns>
    public Melleno2KlientBuilder WithMellenoServiceFactory(IMellenoServiceFactory mellenoServiceFactory)
    {
        _mellenoServiceFactory = mellenoServiceFactory;
        return this;
    }

    /// <summary>
    /// Builds the Melleno2Klient instance.
    /// </summary>
    /// <returns>Melleno2KlientInstance</returns>
    public IMelleno2Klient Build()
    {
        // The default factory is built from the fields as they stand, so it may receive null
        // options or parameters; a custom factory always takes precedence over it.
        var serviceFactory = _mellenoServiceFactory ?? new DefaultMellenoServiceFactory(_webServiceOptions, _klientParameters);
        // Overload choice follows which settings were supplied; the most complete combination is
        // checked first so a partial overload never wins when both are set.
        if (_webServiceOptions is not null && _klientParameters is not null)
        {
            return new Melleno2Klient(_webServiceOptions, _klientParameters, serviceFactory, _logger);
        }
        if (_webServiceOptions is not null)
        {
            return new Melleno2Klient(_webServiceOptions, serviceFactory, _logger);
        }
        if (_klientParameters is not null)
        {
            return new Melleno2Klient(_klientParameters, serviceFactory, _logger);
        }
        // With neither options nor parameters, any custom factory is ignored and only the logger
        // reaches the client.
        return new Melleno2Klient(_logger);
    }
}
