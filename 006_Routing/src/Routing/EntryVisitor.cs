namespace Routing
{
  /// <summary>
  /// One method per kind of cell archive record (see CellArchive.ExtractionWriter).
  /// </summary>
  internal abstract class EntryVisitor
  {
    internal abstract void VisitHashEntry(HashEntry entry);

    internal abstract void VisitPreviewEntry(PreviewEntry entry);

    internal abstract void VisitDataEntry(DataEntry entry);

    internal abstract void VisitZipEntry(ZipEntry entry);

    internal abstract void VisitMediaFile(MediaFile entry);
  }
}
