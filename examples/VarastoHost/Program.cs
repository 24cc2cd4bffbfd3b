// The VarastoStore host's part, and no more: creates a plug-in by its type name, gives it a host
// (environment name from VARASTO_ENVIRONMENT, default "dev"; HTTP posts; console log), fills the
// parameters from GetParameters() defaults overlaid by name=value arguments, runs Execute on the
// connection string given and prints the result and the last error; exit code 0 on true.
//   VarastoHost <plug-in type name> <connectionString> [name=value ...]
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using Dravodor.VarastoStore.PluginInterface;

namespace VarastoHost;

/// <summary>
/// The environment name is fixed when the host is built, and each log line goes to standard output
/// with a level prefix and the plug-in's Name.
/// </summary>
public class ConsoleVarastoHost(string environmentName) : IVarastoHost
{
    /// <summary>
    /// One static client is shared by every host and every post.
    /// </summary>
    private static readonly HttpClient Http = new();

    public string GetEnvironmentName() => environmentName;

    /// <summary>
    /// The plug-in and instanceName are not used here; the body is posted to url as UTF-8 JSON.
    /// </summary>
    public async Task<CentralResultDTO> SendPostRequest(IVarastoPluginV5 plugin, string instanceName, string url, string token, string body)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        // A null token sends no Authorization header.
        if (token != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        try
        {
            using var response = await Http.SendAsync(request).ConfigureAwait(false);
            // A non-success status becomes Success false with a message such as "404 <response
            // body>". Only HttpRequestException is turned into a result, so other exceptions reach
            // the caller.
            return response.IsSuccessStatusCode
                ? new CentralResultDTO { Success = true }
                : new CentralResultDTO { Success = false, ErrorMessage = $"{(int)response.StatusCode} {await response.Content.ReadAsStringAsync().ConfigureAwait(false)}" };
        }
        catch (HttpRequestException ex)
        {
            return new CentralResultDTO { Success = false, ErrorMessage = ex.Message };
        }
    }

    public void LogInfo(IVarastoPluginV5 plugin, string message) => Console.WriteLine($"info: {plugin.Name}: {message}");
    public void LogWarning(IVarastoPluginV5 plugin, string message) => Console.WriteLine($"warn: {plugin.Name}: {message}");
    public void LogError(IVarastoPluginV5 plugin, string message, Exception exception) =>
        Console.WriteLine($"fail: {plugin.Name}: {message}{(exception == null ? "" : " " + exception.Message)}");
}

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: VarastoHost <plug-in type name> <connectionString> [name=value ...]");
            return 2;
        }
        // The default "dev" applies only when the variable is unset; a variable set to an empty
        // string stays empty.
        var plugin = Create(args[0], new ConsoleVarastoHost(Environment.GetEnvironmentVariable("VARASTO_ENVIRONMENT") ?? "dev"));
        var result = await Run(plugin, args[1], args.Skip(2).ToArray());
        Console.WriteLine($"Execute: {result}");
        // The last error is printed whenever the plug-in set one, even after a true result.
        if (plugin.LastErrorMessage != null)
            Console.WriteLine($"LastErrorMessage: {plugin.LastErrorMessage}");
        return result ? 0 : 1;
    }

    public static VarastoPluginAbstractV5 Create(string typeName, IVarastoHost host)
    {
        // The type is looked up first by Type.GetType, then in the loaded assemblies, then in each
        // Dravodor.*.dll in the base folder, which is loaded to search it.
        var type = Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
            ?? Directory.GetFiles(AppContext.BaseDirectory, "Dravodor.*.dll").Select(f => Assembly.LoadFrom(f).GetType(typeName)).FirstOrDefault(t => t != null)
            ?? throw new ArgumentException($"Plug-in type not found: {typeName}");
        var plugin = (VarastoPluginAbstractV5)Activator.CreateInstance(type);
        // Host must be set before Execute, because the plug-in's log methods call through it.
        plugin.Host = host;
        return plugin;
    }

    /// <summary>The parameters' defaults, overlaid by name=value arguments, then Execute.</summary>
    public static Task<bool> Run(VarastoPluginAbstractV5 plugin, string connectionString, params string[] values)
    {
        // Each Value starts as its DefaultValue, so parameters not named on the command line still
        // carry their defaults.
        var parameters = plugin.GetParameters();
        foreach (var parameter in parameters)
            parameter.Value = parameter.DefaultValue;
        // Splitting at the first '=' only keeps later ones in the value: "key=a=b" sets key to
        // "a=b". An argument without '=' gives a single part, so pair[1] throws.
        foreach (var pair in values.Select(v => v.Split('=', 2)))
        {
            // Names match case-sensitively, and a repeated name keeps the last value. An unknown
            // name is added as a new parameter with no default.
            var parameter = parameters.FirstOrDefault(p => p.Name == pair[0]);
            if (parameter == null)
                parameters.Add(parameter = new Parameter { Name = pair[0] });
            parameter.Value = pair[1];
        }
        return plugin.Execute(connectionString, parameters, CancellationToken.None);
    }
}
