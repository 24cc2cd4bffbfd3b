/*
 * Wraps a 16-byte array that is zero-filled on construction, shaped the same as TAesBuffer.
 */
namespace MelleNo2Klient
{
    public class TAesKey128
    {
        public byte[] data { get; set; }
        public TAesKey128()
        {
            this.data = new byte[16];
        }
    }
}
