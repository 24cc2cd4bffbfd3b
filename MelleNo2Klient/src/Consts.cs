/*
 * Holds shared constants: a buffer size of 4096 × 20 = 81920 and a temporary folder name.
 */
namespace MelleNo2Klient
{
    internal class Consts
    {
        public const int BUFFER_SIZE = 4096 * 20;
        public const string MELLENO_TEMP_FOLDER = "MellenoTemp";
    }
}
