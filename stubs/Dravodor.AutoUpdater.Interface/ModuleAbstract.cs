// Stand-in for the AutoUpdater host's library (Dravodor.AutoUpdater.Interface): the host program
// that loads the modules can't be had here and no registry serves its library. Only the members
// that the modules call are here.
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;

namespace Dravodor.AutoUpdater.Interface
{
    /// <summary>What the host calls on a module.</summary>
    public interface IAutoUpdaterModule
    {
        bool Execute(string jsonParams, string propertyContext = null);
    }

    /// <summary>The host's property store, kept between runs.</summary>
    public interface IModuleHost
    {
        T GetProperty<T>(string name);
        void SetProperty(string name, string value);
        void SetPropertyProtected(string name, string value);
    }

    public abstract class ModuleAbstract : IAutoUpdaterModule
    {
        protected ILogger logger = NullLogger.Instance;
        protected ILoggerFactory loggerFactory;

        public IModuleHost Host { get; set; }

        public abstract bool Execute(string jsonParams, string propertyContext = null);

        /// <summary>The host hands its property store and logging to the module before Execute.</summary>
        public void Initialize(IModuleHost host, ILoggerFactory factory)
        {
            Host = host;
            loggerFactory = factory;
            logger = factory?.CreateLogger(GetType().FullName) ?? (ILogger)NullLogger.Instance;
        }

        protected T DeserializeParameters<T>(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>Expands environment variables written %NAME%.</summary>
        public static string SetupVariables(string text)
        {
            return text == null ? null : Environment.ExpandEnvironmentVariables(text);
        }

        protected void LogInfo(string format, params object[] args) => logger.LogInformation(format, args);

        protected void LogWarning(string format, params object[] args) => logger.LogWarning(format, args);

        protected void LogError(string format, params object[] args) => logger.LogError(format, args);

        protected void LogError(Exception ex, string format, params object[] args) => logger.LogError(ex, format, args);
    }
}
