/*
 * Parameters for MellenoPobierzPlikiModule; ApplicationId and TempFolder are required, and a null
 * PackageType becomes "AKT".
 */
namespace Dravodor.AutoUpdater.MellenoNetModules.Dto
{
    public class MellenoPobierzPlikiParametersDto
    {
        public string ApplicationId { get; set; }
	    public string TempFolder { get; set; }
        public string PackageType { get; set; }
    }
}
