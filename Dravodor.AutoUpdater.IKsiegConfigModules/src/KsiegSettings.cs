/*
 * Settings decrypted from the iKsieg file and copied to host properties; InstanceId is filled
 * afterwards from a separate file, and Nip defaults to ten zeros.
 */
using System;

namespace Dravodor.AutoUpdater.IKsiegConfigModules;

public class KsiegSettings
{
	public string? HurtInstanceId { get; set; }

	public string Nip { get; set; } = "0000000000";

	public string? MellenoServer { get; set; }

	public string? MellenoWsUser { get; set; }

	public string? MellenoWsPass { get; set; }

	public string? MellenoWsUrl { get; set; }

	public string? MellenoDbUser { get; set; }

	public string? MellenoDbPass { get; set; }

	public Guid? InstanceId { get; set; }
}
