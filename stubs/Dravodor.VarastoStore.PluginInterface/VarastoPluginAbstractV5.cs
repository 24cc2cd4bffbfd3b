// Stand-in for the VarastoStore host's plug-in library: the host program that loads the plug-ins
// can't be had here and no registry serves its library. Only the members the plug-ins use are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dravodor.VarastoStore.PluginInterface
{
    public interface IVarastoPluginV5
    {
        string Name { get; }
        string LastErrorMessage { get; }
        Task<bool> Execute(string connectionString, IList<Parameter> parameters, CancellationToken cancellationToken);
        IList<Parameter> GetParameters();
    }

    /// <summary>What the host gives a plug-in: its environment, its HTTP client and its log.</summary>
    public interface IVarastoHost
    {
        string GetEnvironmentName();
        Task<CentralResultDTO> SendPostRequest(IVarastoPluginV5 plugin, string instanceName, string url, string token, string body);
        void LogInfo(IVarastoPluginV5 plugin, string message);
        void LogWarning(IVarastoPluginV5 plugin, string message);
        void LogError(IVarastoPluginV5 plugin, string message, Exception exception);
    }

    public class CentralResultDTO
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }

    public abstract class VarastoPluginAbstractV5 : IVarastoPluginV5
    {
        protected string _lastErrorMessage;

        public IVarastoHost Host { get; set; }
        public virtual string Name => GetType().Name;
        public string InstanceName { get; set; } = "1";
        public string LastErrorMessage => _lastErrorMessage;

        public abstract Task<bool> Execute(string connectionString, IList<Parameter> parameters, CancellationToken cancellationToken);
        public abstract IList<Parameter> GetParameters();
        protected abstract string GetAuthKey();

        protected void LogInfo(string message) => Host.LogInfo(this, message);
        protected void LogWarning(string message) => Host.LogWarning(this, message);
        protected void LogError(string message, Exception exception) => Host.LogError(this, message, exception);

        /// <summary>The value the host gave the named parameter, or the default when it gave none.</summary>
        protected T GetParameterValue<T>(IList<Parameter> parameters, string name, T defaultValue)
        {
            var value = parameters?.FirstOrDefault(p => p.Name == name)?.Value;
            if (string.IsNullOrWhiteSpace(value))
                return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public enum ParameterTypes { DbConnection, Input, MultiLine }

    public enum ParameterValueType { RandomKey, Integer, Int, Timestamp, String }

    public class Parameter
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public ParameterTypes Type { get; set; }
        public ParameterValueType ValueType { get; set; }
        public string DefaultValue { get; set; }
        public bool ReadOnly { get; set; }
        public bool Visable { get; set; }
        /// <summary>The value the host gives.</summary>
        public string Value { get; set; }
    }
}
