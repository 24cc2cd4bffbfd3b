/*
 * Same shape as MellenoPobierzPlikiParametersDto: settable ApplicationId, TempFolder and
 * PackageType strings.
 */
namespace Dravodor.AutoUpdater.MellenoNetModules.Dto
{
    public class MellenoPobierzPlikiWspoldzieloneParametersDto
    {
        public string ApplicationId { get; set; }
	    public string TempFolder { get; set; }
        public string PackageType { get; set; }
    }
}
