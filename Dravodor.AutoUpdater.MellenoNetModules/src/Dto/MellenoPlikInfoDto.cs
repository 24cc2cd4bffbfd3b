/*
 * Per-file record built from the API list; CzyZapisany becomes true only once ZapiszPliki stores
 * the file.
 */
namespace Dravodor.AutoUpdater.MellenoNetModules.Dto
{
    public class MellenoPlikInfoDto
    {
        public string NazwaPliku { get; set; }
        public string IdPliku { get; set; }
        public string IdPrzesylki { get; set; }
        public bool CzyZapisany { get; set; }
    }
}
