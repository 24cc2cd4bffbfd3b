/*
 * Wraps an array of 44 unsigned 32-bit words, zero-filled on construction.
 */
namespace MelleNo2Klient
{
    public class TAesExpandedKey128
    {
        public uint[] data { get; set; }
        public TAesExpandedKey128()
        {
            this.data = new uint[44];
        }
    }
}
