using System.Collections.Generic;
using System.IO;
using Dravodor.AutoUpdater.Interface;
using Newtonsoft.Json;

namespace AutoUpdaterHost
{
    /// <summary>
    /// The host's property store, kept in a JSON file. Protected properties are kept as given: the
    /// real host protects them at rest, which this example does not do.
    /// </summary>
    public class JsonFileModuleHost : IModuleHost
    {
        private readonly string path;
        private readonly Dictionary<string, string> properties;

        public JsonFileModuleHost(string path)
        {
            this.path = path;
            properties = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public IReadOnlyDictionary<string, string> Properties => properties;

        public T GetProperty<T>(string name)
        {
            return properties.TryGetValue(name, out var value) && value != null
                ? (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture)
                : default(T);
        }

        public void SetProperty(string name, string value)
        {
            properties[name] = value;
            File.WriteAllText(path, JsonConvert.SerializeObject(properties, Formatting.Indented));
        }

        public void SetPropertyProtected(string name, string value) => SetProperty(name, value);
    }
}
