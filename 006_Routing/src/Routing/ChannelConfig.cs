using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Channel section of a recording: its header and the sample format (Extra, also read as
    /// Format) that the values are decoded with.
    /// </summary>
    internal class ChannelConfig
    {
        public SectionPart Header;
        public FormatPart Extra;

        public FormatPart Format => Extra;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SectionPart
        {
            public uint Size;
            public byte Type;
            public ushort Index;
            public ushort Label;
            /// <summary>
            /// Only 0 is known: the sample format follows the header.
            /// </summary>
            public byte FilterMethod;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct FormatPart
        {
            public byte SampleSize;
            public short MinValue;
            public short MaxValue;
            public float Scale;
            public byte Unit;
        }
    }
}
