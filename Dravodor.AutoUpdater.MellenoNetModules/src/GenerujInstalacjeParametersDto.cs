/*
 * Plain data holder with two settable string properties and no behaviour.
 */
namespace Dravodor.AutoUpdater.MellenoNetModules
{
    public class GenerujInstalacjeParametersDto
    {
        public string ApplicationId { get; set; }
        public string MellenoInstanceIdFileName { get; set; }
    }
}
