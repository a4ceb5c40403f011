using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Polar stereographic grid description (representation type 5): point counts, first point,
    /// orientation longitude, grid spacing, projection centre and scanning mode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [StructSize(26)]
    internal struct ExtendedChunkData
    {
        private UInt16Pair xCount;
        private UInt16Pair yCount;
        private MilliSpan firstLatitude;
        private MilliSpan firstLongitude;
        private byte resolutionFlags;
        private MilliSpan orientationLongitude;
        private UInt24 xSpacing;
        private UInt24 ySpacing;
        private byte projectionCenter;
        private byte scanningMode;
        private uint reserved;

        public uint XCount => (ushort)xCount;

        public uint YCount => (ushort)yCount;

        public MilliSpan FirstLatitude => firstLatitude;

        public MilliSpan FirstLongitude => firstLongitude;

        public byte ResolutionFlags => resolutionFlags;

        public MilliSpan OrientationLongitude => orientationLongitude;

        public uint XSpacing => xSpacing;

        public uint YSpacing => ySpacing;

        public byte ProjectionCenter => projectionCenter;

        public byte ScanningMode => scanningMode;
    }
}
