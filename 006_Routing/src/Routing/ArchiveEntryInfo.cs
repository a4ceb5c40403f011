namespace Routing
{
    /// <summary>
    /// One directory entry of a record: the field tag, its length (Index) and its position
    /// (Size), as DirectoryWriter reads and writes them.
    /// </summary>
    internal class ArchiveEntryInfo
    {
        public string EntryName { get; set; }

        public int Index { get; set; }

        public int Size { get; set; }
    }
}
