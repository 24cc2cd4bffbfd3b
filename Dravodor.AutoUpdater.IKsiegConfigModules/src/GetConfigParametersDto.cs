/*
 * JSON parameters for Execute; the instance file defaults to melleno.txt.
 */
namespace Dravodor.AutoUpdater.IKsiegConfigModules;

public class GetConfigParametersDto
{
	public string MellenoInstanceFileName { get; set; } = "melleno.txt";

	public bool IsTest { get; set; }
}
