using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Opening bytes of the binary data section: section length, packing flags with the count of
    /// unused bits at the end, binary scale, reference value and bits per packed value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [StructSize(11)]
    internal struct Header
    {
        public const int Size = 11;

        private UInt24 length;
        private byte flags;
        private SignMagnitudeInt16 binaryScale;
        private IbmFloat32 referenceValue;
        private byte bitsPerValue;

        public uint Length
        {
            get { return length; }
            set { length = value; }
        }

        public uint SectionLength => Length;

        /// <summary>
        /// High four bits of the flag byte.
        /// </summary>
        public byte DataFlag => (byte)(flags >> 4);

        public TileFlags Flags
        {
            get { return new TileFlags((byte)(flags & 0xF0)); }
            set { flags = (byte)((flags & 0x0F) | (value.ToByte() & 0xF0)); }
        }

        public TileFlags Packing => Flags;

        /// <summary>
        /// Low four bits of the flag byte.
        /// </summary>
        public uint UnusedBits
        {
            get { return (uint)(flags & 0x0F); }
            set { flags = (byte)((flags & 0xF0) | (byte)(value & 0x0F)); }
        }

        public short BinaryScale
        {
            get { return SignMagnitudeInt16.ToInt16(binaryScale); }
            set { binaryScale = SignMagnitudeInt16.FromInt16(value); }
        }

        public float ReferenceValue
        {
            get { return (float)IbmFloat32.ToDouble(referenceValue); }
            set { referenceValue = IbmFloat32.FromDouble(value); }
        }

        public byte BitsPerValue
        {
            get { return bitsPerValue; }
            set { bitsPerValue = value; }
        }

        public int GetHeaderSize()
        {
            return Size;
        }

        public int GetDataCount()
        {
            return (int)Length - Size;
        }
    }
}
