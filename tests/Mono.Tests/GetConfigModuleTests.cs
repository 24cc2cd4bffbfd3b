/*
 * Runs both GetConfigModule types through the host's Program.Run with a JSON property file as the
 * host, and checks which Melleno.* properties they set. Each test gets a new temp folder as the
 * current directory. It then writes the module's .enc settings, protected with ProtectedData at
 * LocalMachine scope using the Entropy string from the module's own resources, and sometimes a
 * melleno.txt instance file. The assembly attribute turns off parallel test runs, so tests that
 * change the process's current directory never overlap.
 */
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using AutoUpdaterHost;
using Microsoft.Extensions.Logging.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mono.Tests;

/// <summary>The configuration modules 010 and 012, run as the host runs them, in a working folder of their own.</summary>
public class GetConfigModuleTests
{
    /// <summary>
    /// Holds one module's assembly-qualified type name, settings file name, PS_ID prefix and Type.
    /// ToString returns the prefix, so xUnit labels each theory case with it.
    /// </summary>
    public class Modul(string typeName, string settingsFile, string prefix, Type moduleType)
    {
        public string TypeName => typeName;
        public string SettingsFile => settingsFile;
        public string Prefix => prefix;
        public Type ModuleType => moduleType;
        public override string ToString() => prefix;
    }

    public static readonly Modul EArchiwum = new("Dravodor.AutoUpdater.EArchiwumConfigModules.GetConfigModule, Dravodor.AutoUpdater.EArchiwumConfigModules",
        "eArchiwumSettings.enc", "eau_", typeof(Dravodor.AutoUpdater.EArchiwumConfigModules.GetConfigModule));
    public static readonly Modul IKsieg = new("Dravodor.AutoUpdater.IKsiegConfigModules.GetConfigModule, Dravodor.AutoUpdater.IKsiegConfigModules",
        "iKsiegSettings.enc", "iks_", typeof(Dravodor.AutoUpdater.IKsiegConfigModules.GetConfigModule));
    /// <summary>
    /// Each row is a one-element argument array, so every theory runs once per module.
    /// </summary>
    public static IEnumerable<object[]> Moduly => [[EArchiwum], [IKsieg]];

    /// <summary>
    /// Written to melleno.txt without braces; the modules are expected to store it with braces.
    /// </summary>
    private const string InstanceId = "3f2a0000-1111-2222-3333-444444444444";

    private static JsonFileModuleHost Folder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
        // The host keeps properties in properties.json inside the temp folder, so a new host on
        // the same file sees them.
        return new JsonFileModuleHost(Path.Combine(folder, "properties.json"));
    }

    /// <summary>Protects the settings as the README's command does: LocalMachine scope, the module's Entropy.</summary>
    private static void Settings(Modul modul, string json)
    {
        // The entropy comes from the Properties.Resources of the module's own namespace and
        // assembly, the same value the module must use to unprotect.
        var entropy = new ResourceManager(modul.ModuleType.Namespace + ".Properties.Resources", modul.ModuleType.Assembly).GetString("Entropy");
        var protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), Encoding.UTF8.GetBytes(entropy), DataProtectionScope.LocalMachine);
        File.WriteAllText(modul.SettingsFile, Convert.ToBase64String(protectedBytes));
    }

    /// <summary>
    /// psId fills both PsId and HurtInstanceId. An empty server gives settings the modules must
    /// reject.
    /// </summary>
    private static string Json(string psId, string server = "127.0.0.1") =>
        $"{{\"PsId\":\"{psId}\",\"HurtInstanceId\":\"{psId}\",\"Nip\":\"1234567890\",\"MellenoServer\":\"{server}\",\"MellenoWsUser\":\"ws-user\",\"MellenoWsPass\":\"ws-pass\",\"MellenoWsUrl\":\"http://127.0.0.1:8095/melleno2\",\"MellenoDbUser\":\"db-user\",\"MellenoDbPass\":\"db-pass\"}}";

    private static bool Run(Modul modul, JsonFileModuleHost host, string parameters = "{}") =>
        Program.Run(modul.TypeName, host, NullLoggerFactory.Instance, parameters);

    [Theory, MemberData(nameof(Moduly))]
    public void ASettingsFileSetsEveryProperty(Modul modul)
    {
        var host = Folder();
        Settings(modul, Json("PS1"));
        // Expected results: PS_ID is the prefix plus PsId, such as eau_PS1, and InstanceId is the
        // file's Guid wrapped in braces.
        File.WriteAllText("melleno.txt", InstanceId);
        Assert.True(Run(modul, host));
        Assert.Equal(modul.Prefix + "PS1", host.GetProperty<string>("Melleno.PS_ID"));
        Assert.Equal("{" + InstanceId + "}", host.GetProperty<string>("Melleno.InstanceId"));
        Assert.Equal("1234567890", host.GetProperty<string>("Melleno.Nip"));
        Assert.Equal("127.0.0.1", host.GetProperty<string>("Melleno.Host"));
        Assert.Equal("ws-user", host.GetProperty<string>("Melleno.WsUser"));
        Assert.Equal("ws-pass", host.GetProperty<string>("Melleno.WsPass"));
        Assert.Equal("http://127.0.0.1:8095/melleno2", host.GetProperty<string>("Melleno.WsUrl"));
        Assert.Equal("db-user", host.GetProperty<string>("Melleno.DbUser"));
        Assert.Equal("db-pass", host.GetProperty<string>("Melleno.DbPass"));
        // The properties outlive the run: a later host reads them from the file.
        Assert.Equal("db-pass", new JsonFileModuleHost("properties.json").GetProperty<string>("Melleno.DbPass"));
    }

    [Theory, MemberData(nameof(Moduly))]
    public void MissingOrUnreadableSettingsFail(Modul modul)
    {
        var host = Folder();
        // Three failing runs in turn: no settings file, an empty MellenoServer, and plain base64
        // JSON that was never protected. None of them sets PS_ID.
        Assert.False(Run(modul, host));
        Settings(modul, Json("PS1", server: ""));
        Assert.False(Run(modul, host));
        File.WriteAllText(modul.SettingsFile, Convert.ToBase64String(Encoding.UTF8.GetBytes(Json("PS1"))));
        Assert.False(Run(modul, host));
        Assert.Null(host.GetProperty<string>("Melleno.PS_ID"));
    }

    [Theory, MemberData(nameof(Moduly))]
    public void AnInstanceFileThatIsMissingOrNotAGuidSetsNoInstanceId(Modul modul)
    {
        var host = Folder();
        Settings(modul, Json("PS1"));
        // Without melleno.txt, or with text that is not a Guid, the run still succeeds but
        // InstanceId stays unset.
        Assert.True(Run(modul, host));
        Assert.Null(host.GetProperty<string>("Melleno.InstanceId"));
        File.WriteAllText("melleno.txt", "nie-guid");
        Assert.True(Run(modul, host));
        Assert.Null(host.GetProperty<string>("Melleno.InstanceId"));
    }

    [Theory, MemberData(nameof(Moduly))]
    public void IsTestAddsTheMachineNameAndTheIdIsCutTo64(Modul modul)
    {
        var host = Folder();
        Settings(modul, Json("PS1"));
        Assert.True(Run(modul, host, "{\"IsTest\":true}"));
        // IsTest appends _ and the machine name, and the id is cut to at most 64 characters. A
        // 70-character PsId with a 4-character prefix gives 74 characters, of which the first 64
        // are kept.
        var expected = $"{modul.Prefix}PS1_{Environment.MachineName}";
        Assert.Equal(expected.Substring(0, Math.Min(64, expected.Length)), host.GetProperty<string>("Melleno.PS_ID"));

        Settings(modul, Json(new string('x', 70)));
        Assert.True(Run(modul, host));
        Assert.Equal((modul.Prefix + new string('x', 70)).Substring(0, 64), host.GetProperty<string>("Melleno.PS_ID"));
    }

    [Fact]
    public void HurtInstanceIdIsNormalizedWhenItIsAGuid()
    {
        var host = Folder();
        // For IKsieg, a braced upper-case Guid turns into iks_ plus the lower-case, unbraced Guid.
        // HURT-1 is not a Guid and is kept as it is.
        Settings(IKsieg, Json("{" + InstanceId.ToUpperInvariant() + "}"));
        Assert.True(Run(IKsieg, host));
        Assert.Equal("iks_" + InstanceId, host.GetProperty<string>("Melleno.PS_ID"));
        Settings(IKsieg, Json("HURT-1"));
        Assert.True(Run(IKsieg, host));
        Assert.Equal("iks_HURT-1", host.GetProperty<string>("Melleno.PS_ID"));
    }
}
