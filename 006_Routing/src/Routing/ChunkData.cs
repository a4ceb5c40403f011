using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// Regular latitude/longitude grid description (representation type 0): point counts, first
    /// and last points in thousandths of a degree, increments and scanning mode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [StructSize(26)]
    internal struct ChunkData
    {
        /// <summary>
        /// This is the byte size of the packed layout. The fields below are declared in record
        /// order, so reordering, adding or resizing a field breaks this value.
        /// </summary>
        public const uint Length = 26;

        private UInt16Pair columnCount;
        private UInt16Pair rowCount;
        private MilliSpan firstLatitude;
        private MilliSpan firstLongitude;
        private byte resolutionFlags;
        private MilliSpan lastLatitude;
        private MilliSpan lastLongitude;
        private CompactMilliSpan longitudeIncrement;
        private CompactMilliSpan latitudeIncrement;
        private byte scanningMode;
        private uint reserved;

        public uint ColumnCount
        {
            get { return (ushort)columnCount; }
            // Values wrap to 16 bits: 70000 is stored as 4464.
            set { columnCount = (ushort)value; }
        }

        public uint RowCount
        {
            get { return (ushort)rowCount; }
            set { rowCount = (ushort)value; }
        }

        public uint LengthX => ColumnCount;

        public uint LengthY => RowCount;

        public MilliSpan FirstLatitude
        {
            get { return firstLatitude; }
            set { firstLatitude = value; }
        }

        public MilliSpan FirstLongitude
        {
            get { return firstLongitude; }
            set { firstLongitude = value; }
        }

        public byte ResolutionFlags
        {
            get { return resolutionFlags; }
            set { resolutionFlags = value; }
        }

        public MilliSpan LastLatitude
        {
            get { return lastLatitude; }
            set { lastLatitude = value; }
        }

        public MilliSpan LastLongitude
        {
            get { return lastLongitude; }
            set { lastLongitude = value; }
        }

        public CompactMilliSpan LongitudeIncrement
        {
            get { return longitudeIncrement; }
            set { longitudeIncrement = value; }
        }

        public CompactMilliSpan LatitudeIncrement
        {
            get { return latitudeIncrement; }
            set { latitudeIncrement = value; }
        }

        public CompactMilliSpan LongitudeStep => LongitudeIncrement;

        public CompactMilliSpan LatitudeStep => LatitudeIncrement;

        public byte ScanningMode
        {
            get { return scanningMode; }
            set { scanningMode = value; }
        }

        /// <summary>
        /// The bounds compare first against last, so they hold whichever way the grid is scanned.
        /// </summary>
        public MilliSpan MinLatitude => firstLatitude.FixedPoint <= lastLatitude.FixedPoint ? firstLatitude : lastLatitude;

        public MilliSpan MaxLatitude => firstLatitude.FixedPoint >= lastLatitude.FixedPoint ? firstLatitude : lastLatitude;

        public MilliSpan MinLongitude => firstLongitude.FixedPoint <= lastLongitude.FixedPoint ? firstLongitude : lastLongitude;

        public MilliSpan MaxLongitude => firstLongitude.FixedPoint >= lastLongitude.FixedPoint ? firstLongitude : lastLongitude;

        /// <summary>
        /// Latitude of row index, stepping from the first latitude by the increment: northward
        /// when scanning-mode bit 0x40 is set, southward otherwise.
        /// </summary>
        public MilliSpan LatitudeAt(int index)
        {
            // With a first latitude of 60000, an increment of 500 and bit 0x40 clear, index 2
            // gives 59000. The index is not checked against RowCount.
            int step = (scanningMode & 0x40) != 0 ? latitudeIncrement.FixedPoint : -latitudeIncrement.FixedPoint;
            return new MilliSpan(firstLatitude.FixedPoint + index * step);
        }

        /// <summary>
        /// Longitude of column index, stepping from the first longitude by the increment: westward
        /// when scanning-mode bit 0x80 is set, eastward otherwise.
        /// </summary>
        public MilliSpan LongitudeAt(int index)
        {
            // With a first longitude of 10000, an increment of 250 and bit 0x80 set, index 4 gives
            // 9000.
            int step = (scanningMode & 0x80) != 0 ? -longitudeIncrement.FixedPoint : longitudeIncrement.FixedPoint;
            return new MilliSpan(firstLongitude.FixedPoint + index * step);
        }

        public MilliSpan South => MinLatitude;

        public MilliSpan North => MaxLatitude;

        public MilliSpan West => MinLongitude;

        public MilliSpan East => MaxLongitude;
    }
}
