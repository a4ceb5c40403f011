using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Data section of a recording: its header and the packed samples.
    /// </summary>
    internal class Metadata
    {
        public SectionPart Header;
        public byte[] Data = new byte[0];

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SectionPart
        {
            public uint Size;
            public byte Type;
        }
    }
}
