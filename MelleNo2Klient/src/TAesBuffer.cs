/*
 * Wraps a 16-byte array that is zero-filled on construction; the setter lets callers replace it.
 */
namespace MelleNo2Klient
{
    public class TAesBuffer
    {
        public byte[] data { get; set; }
        public TAesBuffer()
        {
            this.data = new byte[16];
        }
    }
}
