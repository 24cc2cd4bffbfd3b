/*
 * Plain settable DTO with ApplicationId, Type, Name and a Pliki string array, all starting null.
 */
namespace Dravodor.AutoUpdater.MellenoNetModules.Dto
{
    public class MellenoDodajPrzesylkeParametersDto
    {
        public string ApplicationId { get; set; }
        public string Type { get; set; }
	    public string Name { get; set; }
	    public string[] Pliki { get; set; }
    }
}
