/*
 * Reads a Base64, DPAPI-protected JSON settings file from the working directory, decrypts it with
 * machine-scope protection and entropy from an embedded resource, and publishes its values as host
 * properties. Execute deserializes its parameters and calls GetMellenoData, which loads and
 * validates the settings and attaches an optional instance GUID read from a separate file. On
 * success, identifiers go through SetProperty and credentials through SetPropertyProtected. A
 * missing file, null settings, a blank server or any exception is logged and makes Execute return
 * false before any property is set.
 */
using Dravodor.AutoUpdater.Interface;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Text;

namespace Dravodor.AutoUpdater.EArchiwumConfigModules
{
    public class GetConfigModule : ModuleAbstract
    {
        private const int MAX_ID_LENGTH = 64;
        public override bool Execute(string jsonParams, string propertyContext = null)
        {
            var parameters = DeserializeParameters<GetConfigParametersDto>(jsonParams);
            if (GetMellenoData(parameters.MellenoInstanceFileName, out var mellenoData))
            {
                // PsId gets an eau_ prefix, a machine-name suffix in test mode, then is cut to 64
                // chars; e.g. PsId 1234 on machine PC1 in test mode gives eau_1234_PC1.
                Host.SetProperty("Melleno.PS_ID", TestProtect($"eau_{mellenoData.PsId}", parameters.IsTest));
                if (mellenoData.InstanceId.HasValue)
                {
                    // Tripled braces emit literal braces around the GUID's default hyphenated
                    // text, giving {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
                    Host.SetProperty("Melleno.InstanceId", $"{{{mellenoData.InstanceId.Value}}}");
                }
                Host.SetProperty("Melleno.Nip", mellenoData.Nip);
                Host.SetProperty("Melleno.Host", mellenoData.MellenoServer);

                Host.SetPropertyProtected("Melleno.WsUser", mellenoData.MellenoWsUser);
                Host.SetPropertyProtected("Melleno.WsPass", mellenoData.MellenoWsPass);
                Host.SetPropertyProtected("Melleno.WsUrl", mellenoData.MellenoWsUrl);

                Host.SetPropertyProtected("Melleno.DbUser", mellenoData.MellenoDbUser);
                Host.SetPropertyProtected("Melleno.DbPass", mellenoData.MellenoDbPass);
                return true;
            }
            return false;
        }
        private bool GetMellenoData(string mellenoInstanceIdFileName, out EArchiwumSettings eArchiwumSettings)
        {
            eArchiwumSettings = null;

            // Relative path, so it resolves against the process's current working directory.
            var path = "eArchiwumSettings.enc";
            if (!File.Exists(path))
            {
                LogError("Missing eArchiwum Settings file");
                return false;
            }
            try
            {
                var settings = JsonConvert.DeserializeObject<EArchiwumSettings>(DecryptString(File.ReadAllText(path)));
                if (settings == null)
                {
                    LogError("Missing eArchiwum Settings");
                    return false;
                }
                if (string.IsNullOrWhiteSpace(settings.MellenoServer))
                {
                    LogError("Melleno server is missing");
                    return false;
                }
                // A missing or unparsable instance file yields null rather than failure, and
                // Execute then skips Melleno.InstanceId.
                settings.InstanceId = GetAndValidateMellenoInstanceId(mellenoInstanceIdFileName);
                eArchiwumSettings = settings;
                return true;
            }
            catch (Exception ex)
            {
                LogError($"Exception in GetMellenoData: {ex.Message}");
                return false;
            }
        }

        private static string DecryptString(string input)
        {
            // Invalid Base64, data protected on another machine, or different entropy makes this
            // throw, which GetMellenoData catches and logs.
            var unprotectedBytes = ProtectedData.Unprotect(Convert.FromBase64String(input), GetEntropy(), System.Security.Cryptography.DataProtectionScope.LocalMachine);
            return Encoding.Default.GetString(unprotectedBytes);
        }

        private static Guid? GetAndValidateMellenoInstanceId(string mellenoInstanceIdFileName)
        {
            if (File.Exists(mellenoInstanceIdFileName) && Guid.TryParse(System.IO.File.ReadAllText(mellenoInstanceIdFileName), out var parsedInstanceId))
            {
                return parsedInstanceId;
            }
            return null;
        }

        private static byte[] GetEntropy()
        {
            var resourceManager = new ResourceManager("Dravodor.AutoUpdater.EArchiwumConfigModules.Properties.Resources", typeof(GetConfigModule).Assembly);
            // The UTF-8 bytes of this resource string must match the entropy used when the file
            // was protected, or decryption fails.
            return Encoding.UTF8.GetBytes(resourceManager.GetString("Entropy"));
        }
        private string TestProtect(string psid, bool isTest)
        {
            if (isTest && !string.IsNullOrWhiteSpace(psid))
            {
                psid = $"{psid}_{Environment.MachineName}";
                LogInfo($"Using test protect PS_ID: {psid}");
            }
            // Truncation applies in both modes; e.g. a 70-char value keeps its first 64 chars, so
            // the end of the machine-name suffix is dropped first.
            if (psid.Length > MAX_ID_LENGTH)
            {
                LogWarning($"PS_ID exceeds {MAX_ID_LENGTH} chars. Original was: {psid}. Cutting...");
                psid = psid.Substring(0, MAX_ID_LENGTH);
                LogWarning($"PS_ID exceeds {MAX_ID_LENGTH} chars. After cutting: {psid}");
            }
            return psid;
        }
    }
}
