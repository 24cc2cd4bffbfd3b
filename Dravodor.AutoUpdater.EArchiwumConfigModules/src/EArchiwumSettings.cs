/*
 * Settings object that GetConfigModule deserializes from the decrypted settings file; InstanceId
 * is filled afterwards from a separate file.
 */
namespace Dravodor.AutoUpdater.EArchiwumConfigModules
{
    public class EArchiwumSettings
    {
        public string PsId { get; set; }
        /// <summary>
        /// This default is kept only when the JSON has no Nip field.
        /// </summary>
        public string Nip { get; set; } = "0000000000";
        public string MellenoServer { get; set; }
        public string MellenoWsUser { get; set; }
        public string MellenoWsPass { get; set; }
        public string MellenoWsUrl { get; set; }
        public string MellenoDbUser { get; set; }
        public string MellenoDbPass { get; set; }
        public System.Guid? InstanceId { get; set; }
    }
}
