/*
 * Loads an encrypted settings file from the working directory and publishes its values as host
 * properties. The file is decrypted with Windows DPAPI at machine scope, using entropy from an
 * embedded resource, then parsed as JSON into KsiegSettings. Execute calls GetMellenoData to load
 * and check the settings, then sets plain and protected properties. A loading failure is logged
 * and makes Execute return false before any property is set.
 */
using System;
using System.IO;
using Dravodor.AutoUpdater.Interface;
using Newtonsoft.Json;

namespace Dravodor.AutoUpdater.IKsiegConfigModules;

public class GetConfigModule : ModuleAbstract
{
	private const int MAX_ID_LENGTH = 64;

	public override bool Execute(string jsonParams, string? propertyContext = null)
	{
		GetConfigParametersDto parameters = DeserializeParameters<GetConfigParametersDto>(jsonParams);
		if (GetMellenoData(parameters.MellenoInstanceFileName, out KsiegSettings ksiegSettings))
		{
			// PS_ID is "iks_" plus the normalized id; a GUID gives 40 chars, so in test mode a
			// machine name over 23 chars gets trimmed.
			Host.SetProperty("Melleno.PS_ID", TestProtect("iks_" + ksiegSettings.HurtInstanceId, parameters.IsTest));
			if (ksiegSettings.InstanceId.HasValue)
			{
				// Skipped when the instance file is missing or unparsable.
				Host.SetProperty("Melleno.InstanceId", "{" + ksiegSettings.InstanceId.Value + "}");
			}
			Host.SetProperty("Melleno.Nip", ksiegSettings.Nip);
			Host.SetProperty("Melleno.Host", ksiegSettings.MellenoServer);
			Host.SetPropertyProtected("Melleno.WsUser", ksiegSettings.MellenoWsUser);
			Host.SetPropertyProtected("Melleno.WsPass", ksiegSettings.MellenoWsPass);
			Host.SetPropertyProtected("Melleno.WsUrl", ksiegSettings.MellenoWsUrl);
			Host.SetPropertyProtected("Melleno.DbUser", ksiegSettings.MellenoDbUser);
			Host.SetPropertyProtected("Melleno.DbPass", ksiegSettings.MellenoDbPass);
			return true;
		}
		return false;
	}

	private bool GetMellenoData(string mellenoInstanceIdFileName, out KsiegSettings? iKsiegSettings)
	{
		iKsiegSettings = null;

		// Relative, so it resolves against the current working directory.
		string path = "iKsiegSettings.enc";
		if (!File.Exists(path))
		{
			LogError("Missing iKsieg Settings file");
			return false;
		}
		try
		{
			KsiegSettings? settings = JsonConvert.DeserializeObject<KsiegSettings>(DecryptString(File.ReadAllText(path)));
			if (settings == null)
			{
				LogError("Missing iKsieg Settings");
				return false;
			}
			settings.HurtInstanceId = NormalizeMellenoInstanceId(settings.HurtInstanceId);
			if (string.IsNullOrWhiteSpace(settings.MellenoServer))
			{
				LogError("Melleno server is missing");
				return false;
			}
			// Loaded from a separate plain file, not from the encrypted settings.
			settings.InstanceId = GetAndValidateMellenoInstanceId(mellenoInstanceIdFileName);
			iKsiegSettings = settings;
			return true;
		}
		catch (Exception ex)
		{
			LogError($"Exception in GetMellenoData: {ex.Message}");
			return false;
		}
	}

	private string NormalizeMellenoInstanceId(string? hurtInstanceId)
	{
		// Guid.ToString() yields lowercase hyphenated form, so braced or uppercase input is
		// rewritten.
		if (Guid.TryParse(hurtInstanceId, out Guid normalizedGuid))
		{
			return normalizedGuid.ToString();
		}
		LogWarning("HurtInstanceId '" + hurtInstanceId + "' is not a valid GUID. Using as is.");
		// A null id fails TryParse and comes back as null, leaving PS_ID as just "iks_".
		return hurtInstanceId!;
	}

	private static string DecryptString(string input)
	{
		// Machine scope lets any user on the same machine decrypt, but the entropy must match what
		// was used to encrypt.
		byte[] decryptedData = System.Security.Cryptography.ProtectedData.Unprotect(
			Convert.FromBase64String(input),
			GetEntropy(),
			System.Security.Cryptography.DataProtectionScope.LocalMachine
		);
		return System.Text.Encoding.UTF8.GetString(decryptedData);
	}

	private static Guid? GetAndValidateMellenoInstanceId(string mellenoInstanceIdFileName)
	{
		if (File.Exists(mellenoInstanceIdFileName) && Guid.TryParse(File.ReadAllText(mellenoInstanceIdFileName), out Guid guid))
		{
			return guid;
		}
		return null;
	}

	private static byte[] GetEntropy()
	{
		System.Resources.ResourceManager resourceManager = new("Dravodor.AutoUpdater.IKsiegConfigModules.Properties.Resources", typeof(GetConfigModule).Assembly);
		return System.Text.Encoding.UTF8.GetBytes(resourceManager.GetString("Entropy")!);
	}


	private string TestProtect(string psid, bool isTest)
	{
		if (isTest && !string.IsNullOrWhiteSpace(psid))
		{
			psid = string.Format("{0}_{1}", psid, Environment.MachineName);
			LogInfo($"Using test protect PS_ID: {psid}");
		}
		// Runs in both modes, so an overlong non-test id is cut too.
		if (psid.Length > MAX_ID_LENGTH)
		{
			LogWarning($"PS_ID exceeds {MAX_ID_LENGTH} chars. Original was: {psid}. Cutting...");
			psid = psid.Substring(0, MAX_ID_LENGTH);
			LogWarning($"PS_ID exceeds {MAX_ID_LENGTH} chars. After cutting: {psid}");
		}
		return psid;
	}
}
