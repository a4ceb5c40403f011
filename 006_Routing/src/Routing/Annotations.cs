using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Annotation section of a recording: one bit per sample, most significant bit first, set
    /// where the sample holds a value.
    /// </summary>
    internal class Annotations
    {
        public SectionPart Header;
        public byte[] Data = new byte[0];

        /// <summary>
        /// True when the section carries bits.
        /// </summary>
        public bool HasValues => Data.Length > 0;

        public IEnumerable<bool> EnumerateValues()
        {
            foreach (byte b in Data)
            {
                for (int bit = 7; bit >= 0; bit--)
                {
                    yield return ((b >> bit) & 1) == 1;
                }
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SectionPart
        {
            public uint Size;
            public byte Type;
            public byte Description;
        }
    }
}
