using FensaRio.Model;
using Melleno2WebServiceGateway.Contracts;
using Microsoft.Extensions.Logging;

namespace MelleNo2Klient
{
    /// <summary>
    /// Either settings object may be null. Each Create method checks only the settings it needs, so
    /// building just one service works.
    /// </summary>
    internal class DefaultMellenoServiceFactory : IMellenoServiceFactory
    {
        private readonly Melleno2WebServiceOptions webServiceOptions;
        private readonly Melleno2KlientParameters parameters;

        public DefaultMellenoServiceFactory(Melleno2WebServiceOptions webServiceOptions, Melleno2KlientParameters parameters)
        {
            this.webServiceOptions = webServiceOptions;
            this.parameters = parameters;
        }
        /// <summary>
        /// Initialize melleno repository, giving all needed parameter
        /// </summary>
        /// <param name="connectionFactory">Connection factory</param>
        /// <param name="logger"></param>
        /// <returns>Assumes that you are not using static methods, this should be singleton initialized with mellenoServiceFactroy.CreateMelleno()</returns>
        /// <exception cref="MellenoException"></exception>
        public IMellenoRepository CreateRepository(IConnectionFactory connectionFactory, ILogger logger = null)
        {
            // The repository never reads the connection string itself, but a repository is refused
            // when parameters or the string is missing.
            if (parameters == null)
            {
                throw new MellenoException("Unable to create repository, due to lack of parameters! Initialize it with WithParameters()");
            }
            if (string.IsNullOrEmpty(parameters.ConnectionString))
            {
                throw new MellenoException("Unable to create repository, due to missing connection string!");
            }
            // Whatever connection factory is passed is used as is, and its string is not compared
            // with parameters.ConnectionString.
            return new MellenoRepository(connectionFactory, logger);
        }

        /// <summary>
        /// Initializes MellenoWebServiceGateway Api
        /// </summary>
        /// <param name="logger"></param>
        /// <returns>Assumes that you are not using static methods, this should be singleton initialized with mellenoServiceFactroy.CreateMelleno()</returns>
        /// <exception cref="MellenoException"></exception>
        public IMelleno2WebServiceGateway CreateWebServiceGateway(ILogger logger = null)
        {
            // Only webServiceOptions are required here, so a gateway can be built without database
            // parameters.
            if (webServiceOptions == null)
            {
                throw new MellenoException("Unable to create WebService Gateway, due to lack of webServiceOptions! Initialize it with WithWebService()");
            }
            return new Melleno2WebServiceGateway.ClientNetFramework.Melleno2WebServiceGateway(webServiceOptions, logger);
        }

        /// <summary>
        /// Initialize connection factory with parameters
        /// </summary>
        /// <param name="logger"></param>
        /// <returns>Assumes that you are not using static methods, this should be singleton initialized with mellenoServiceFactroy.CreateMelleno()</returns>
        /// <exception cref="MellenoException"></exception>
        public IConnectionFactory CreateConnectionFactory(ILogger logger = null)
        {
            // These are the same checks as in CreateRepository. A null or empty connection string
            // throws here rather than later on the first open.
            if (parameters == null)
            {
                throw new MellenoException("Unable to create connection factory, due to lack of parameters! Initialize it with WithParameters()");
            }
            if (string.IsNullOrEmpty(parameters.ConnectionString))
            {
                throw new MellenoException("Unable to create connection factory, due to missing connection string!");
            }
            return new ConnectionFactory(parameters.ConnectionString);
        }
    }
}
