/*
 * Registers this installation with Melleno once and keeps the returned GUID both in a file and in
 * the "Melleno.InstanceId" host property. Execute first checks the file named in the parameters; a
 * parsable GUID there counts as registered and is published to the host again. Otherwise it needs
 * the Melleno.Nip and Melleno.PS_ID host properties plus ApplicationId, calls GeneratorInstalacji,
 * checks that the reply is a GUID in braces, and saves it.
 */
using System;
using System.IO;

namespace Dravodor.AutoUpdater.MellenoNetModules
{
    /// <summary>
    /// Registers the installation once and keeps its id in a file and in the "Melleno.InstanceId"
    /// host property.
    /// </summary>
    public class MellenoRegisterNewInstanceModule : MellenoModuleBase
    {
        public override bool Execute(string jsonParams, string propertyContext = null)
        {
            var parameters = DeserializeParameters<GenerujInstalacjeParametersDto>(jsonParams);

            if (IsRegistered(parameters))
            {
                LogInfo("Instalacja jest już zarejestrowana");
                return true;
            }

            var nip = Host.GetProperty<string>("Melleno.Nip");
            var psId = Host.GetProperty<string>("Melleno.PS_ID");

            if (string.IsNullOrWhiteSpace(nip) ||
                string.IsNullOrWhiteSpace(psId) ||
                string.IsNullOrWhiteSpace(parameters.ApplicationId))
            {
                LogError("Brak danych do rejestracji w Melleno: Nip:{0}; PsId:{1}; ApplicationId:{2}",
                    nip, psId, parameters.ApplicationId);
                return false;
            }

            var gen = Melleno2Klient.GeneratorInstalacji(psId, nip, parameters.ApplicationId).GetAwaiter().GetResult();

            if (!gen.IsSuccess)
            {
                LogError("Registration failed with error:");
                LogError("{0}:{1}", gen.Error?.Code, gen.Error?.Description);
                return false;
            }

            // The reply must look like "{guid}"; a bare GUID or any other text fails validation
            // and nothing is saved.
            if (gen.IsSuccess && ValidateInstanceId(gen.Value, out var instanceId))
            {
                SaveInstanceId(instanceId, parameters);
                return true;
            }
            else
            {
                LogError("Validation InstanceId failed: {0}", gen.Value);
                return false;
            }
        }

        private bool IsRegistered(GenerujInstalacjeParametersDto parameters)
        {
            if (!File.Exists(parameters.MellenoInstanceIdFileName))
                return false;

            // The file holds the GUID without braces, but the property is always set with braces.
            // Example: 0f8fad5b-d9cb-469f-a165-70867728950e becomes
            // {0f8fad5b-d9cb-469f-a165-70867728950e}.
            if (Guid.TryParse(File.ReadAllText(parameters.MellenoInstanceIdFileName), out Guid instanceId))
            {
                Host.SetProperty("Melleno.InstanceId", $"{{{instanceId}}}");
                return true;
            }

            // Unparsable file content counts as unregistered, so Execute registers again and
            // overwrites the file.
            return false;
        }

        private static bool ValidateInstanceId(string resultStr, out Guid resultGuid)
        {
            resultGuid = Guid.Empty;

            if (string.IsNullOrWhiteSpace(resultStr))
                return false;

            if (!resultStr.StartsWith("{") || !resultStr.EndsWith("}"))
                return false;

            // Strips the outer braces and parses only the text between them.
            if (Guid.TryParse(resultStr.Substring(1, resultStr.Length - 2), out resultGuid))
                return true;

            return false;
        }

        private void SaveInstanceId(Guid instanceId, GenerujInstalacjeParametersDto parameters)
        {
            // Written in Guid.ToString() form without braces, which IsRegistered reads back on the
            // next run.
            File.WriteAllText(parameters.MellenoInstanceIdFileName, instanceId.ToString());
            LogInfo("Zarejestrowano nową instalację {0}", instanceId);
            Host.SetProperty("Melleno.InstanceId", $"{{{instanceId}}}");
        }
    }
}
