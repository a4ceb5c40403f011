namespace Routing
{
    using System.Security.Cryptography;

    /// <summary>
    /// CRC-32 (polynomial 0xEDB88320) as a hash algorithm; the 4-byte result is big-endian.
    /// </summary>
    internal class Crc32Hash : HashAlgorithm
    {
        private static readonly uint[] Table = BuildTable();

        private uint crc;

        public Crc32Hash()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            // The reset lets one instance hash several inputs in turn.
            crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // ibStart and cbSize select the slice, so the bytes of one input may arrive over
            // several calls.
            for (int i = ibStart; i < ibStart + cbSize; i++)
            {
                crc = Table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
            }
        }

        protected override byte[] HashFinal()
        {
            // The check input "123456789" gives 0xCBF43926, returned as CB F4 39 26.
            uint value = ~crc;
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static uint[] BuildTable()
        {
            var table = new uint[256];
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
    }
}
