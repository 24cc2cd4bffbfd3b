/*
 * Holds host, path, user and password for one FTP location.
 */
namespace FensaRio.Model
{
    public class DaneFTP
    {
        public string Host { get; set; }
        public string Path { get; set; }
        public string User { get; set; }
        public string Pass { get; set; }
    }
}
