/*
 * Holds Execute's JSON parameters; omitted fields default to non-test mode and melleno.txt.
 */
namespace Dravodor.AutoUpdater.EArchiwumConfigModules
{
    public class GetConfigParametersDto
    {
        public bool IsTest { get; set; }
        public string MellenoInstanceFileName { get; set; } = "melleno.txt";
    }
}
