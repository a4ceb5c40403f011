using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Opening bytes of the grid description section: section length, the count and position of
    /// vertical coordinates, and the representation type that selects the layout that follows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [StructSize(6)]
    internal struct ChunkHeader
    {
        public const uint Size = 6;

        private UInt24 length;
        private byte verticalCount;
        private byte verticalLocation;
        private byte representationType;

        public uint Length
        {
            get { return length; }
            set { length = value; }
        }

        public byte VerticalCount
        {
            get { return verticalCount; }
            set { verticalCount = value; }
        }

        public byte VerticalLocation
        {
            get { return verticalLocation; }
            set { verticalLocation = value; }
        }

        public byte RepresentationType
        {
            get { return representationType; }
            set { representationType = value; }
        }

        public byte Type
        {
            get { return representationType; }
            set { representationType = value; }
        }
    }
}
