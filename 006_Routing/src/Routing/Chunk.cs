namespace Routing
{
    /// <summary>
    /// Grid description section: its header and the grid layout the representation type selects
    /// (Data for type 0, ExtendedData for type 5).
    /// </summary>
    internal class Chunk
    {
        public ChunkHeader Header;
        public ChunkData Data;
        public ExtendedChunkData ExtendedData;

        public Chunk(ChunkHeader header, ChunkData data)
        {
            Header = header;
            Data = data;
        }

        public Chunk(ChunkHeader header, ExtendedChunkData data)
        {
            Header = header;
            ExtendedData = data;
        }

        public uint Size => Header.Length;

        public ChunkHeader Definition => Header;

        public ChunkData LatLonGrid => Data;

        public ExtendedChunkData PolarGrid => ExtendedData;

        /// <summary>
        /// A grid section has no interior rings.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<Chunk> Interiors => System.Array.Empty<Chunk>();

        /// <summary>
        /// The corners of the lat/lon grid (South, North, West, East).
        /// </summary>
        public ChunkData Bounds => Data;

        public uint GetWidth()
        {
            return Header.RepresentationType == 5 ? ExtendedData.XCount : Data.ColumnCount;
        }

        public uint GetHeight()
        {
            return Header.RepresentationType == 5 ? ExtendedData.YCount : Data.RowCount;
        }

        public byte GetResolution()
        {
            return Header.RepresentationType == 5 ? ExtendedData.ScanningMode : Data.ScanningMode;
        }
    }
}
