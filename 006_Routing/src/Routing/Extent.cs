using System.Runtime.InteropServices;
using System.Text;

namespace Routing
{
    /// <summary>
    /// Indicator section that opens each record: a four-byte identifier, the total record length
    /// and the edition number, packed with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [StructSize(8)]
    internal struct Extent
    {
        public const uint Size = 8;

        private byte id0;
        private byte id1;
        private byte id2;
        private byte id3;
        private UInt24 totalLength;
        private byte edition;

        public Extent(uint length, byte edition)
        {
            byte[] id = new byte[4];
            byte[] text = Encoding.ASCII.GetBytes(ResourceStrings.GetString(88123));
            System.Array.Copy(text, id, System.Math.Min(4, text.Length));
            id0 = id[0];
            id1 = id[1];
            id2 = id[2];
            id3 = id[3];
            totalLength = UInt24.FromUInt32(length);
            this.edition = edition;
        }

        public string GetIdentifier()
        {
            return Encoding.ASCII.GetString(new byte[] { id0, id1, id2, id3 });
        }

        public uint TotalLength
        {
            get { return (uint)UInt24.ToInt32(totalLength); }
            set { totalLength = UInt24.FromUInt32(value); }
        }

        public long ContainerLength
        {
            get { return TotalLength; }
        }

        public byte Edition
        {
            get { return edition; }
        }

        public byte Unknown
        {
            get { return edition; }
        }
    }
}
