/*
 * Carries InstanceId; when it is blank, MellenoWymianaModule uses the "Melleno.InstanceId" host
 * property instead.
 */
namespace Dravodor.AutoUpdater.MellenoNetModules.Dto
{
    public class MellenoParametersDto
    {
        public string InstanceId { get; set; }
    }
}
