/*
 * Computes CRC-32 through HashAlgorithm, so ComputeHash feeds bytes to HashCore and HashFinal
 * gives the four-byte result.
 */
using System.Security.Cryptography;
namespace com.lanritro.foundation.fbase
{
    /// <summary>
    /// The standard CRC-32 (polynomial 0xEDB88320, reflected, initial and final value
    /// 0xFFFFFFFF) as a HashAlgorithm; the hash is the 32-bit value, high byte first.
    /// </summary>
    public class fCRC32 : HashAlgorithm
    {
        /// <summary>
        /// Built once: entry n is n shifted right eight times, xoring in 0xEDB88320 whenever the
        /// dropped bit was set.
        /// </summary>
        private static readonly uint[] sTable = makeTable();
        private uint myCrc = 0xFFFFFFFF;

        public fCRC32()
        {
            HashSizeValue = 32;
        }

        private static uint[] makeTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        public override void Initialize()
        {
            myCrc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                // The low byte of crc xor data picks the table entry, which is combined with the
                // crc shifted down eight bits.
                myCrc = sTable[(myCrc ^ array[i]) & 0xFF] ^ (myCrc >> 8);
            }
        }

        protected override byte[] HashFinal()
        {
            uint value = myCrc ^ 0xFFFFFFFF;
            // Reset here so the next hash starts fresh even without Initialize.
            myCrc = 0xFFFFFFFF;
            // Example: value 0xCBF43926 gives bytes CB F4 39 26.
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
