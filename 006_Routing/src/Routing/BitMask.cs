using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Bitmap section: one bit per grid point, most significant bit first, set where a value is
    /// present.
    /// </summary>
    internal class BitMask
    {
        public SectionHeader Header;
        public byte[] Bytes;
        public int Width;
        public int Height;
        public byte ScanMode;

        public BitMask(SectionHeader header, byte[] bytes, int width, int height, byte scanMode)
        {
            Header = header;
            Bytes = bytes;
            Width = width;
            Height = height;
            ScanMode = scanMode;
        }

        /// <summary>
        /// Packs the flags eight to a byte; the last byte is padded with zero bits.
        /// </summary>
        public BitMask(IReadOnlyList<bool> flags)
        {
            Bytes = new byte[(flags.Count + 7) / 8];
            for (int i = 0; i < flags.Count; i++)
            {
                if (flags[i])
                {
                    Bytes[i >> 3] |= (byte)(0x80 >> (i & 7));
                }
            }
            Width = flags.Count;
            Height = 1;
            Header.Length = SectionHeader.Size + (uint)Bytes.Length;
            Header.UnusedBits = (byte)(Bytes.Length * 8 - flags.Count);
        }

        public uint Size => Header.Length;

        /// <summary>
        /// Yields one flag per grid point (width times height).
        /// </summary>
        public IEnumerable<bool> EnumerateSamples()
        {
            int count = Width * Height;
            for (int i = 0; i < count; i++)
            {
                yield return (Bytes[i >> 3] & (0x80 >> (i & 7))) != 0;
            }
        }
    }
}
