using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Opening bytes of the bitmap section: section length, unused bits at its end and the table
    /// reference (Flags), zero when the bitmap follows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [StructSize(6)]
    internal struct SectionHeader
    {
        public const uint Size = 6;

        private UInt24 length;
        private byte unusedBits;
        private UInt16Pair flags;

        public uint Length
        {
            get { return length; }
            set { length = value; }
        }

        public byte UnusedBits
        {
            get { return unusedBits; }
            set { unusedBits = value; }
        }

        public ushort Flags
        {
            get { return flags; }
            set { flags = value; }
        }
    }
}
