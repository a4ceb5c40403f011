namespace Routing
{
  using System.IO;
  using System.IO.Compression;

  /// <summary>
  /// Stores an unpacked cell file in the form a 'C' record names.
  /// </summary>
  internal static class StreamPacker
  {
    // Kind 0 keeps the bytes as they are (CellArchive then writes them plain); any other kind makes
    // a zip of one deflated entry, which CellArchive encrypts and ArchiveExtractor.ExtractPayload
    // opens by its first entry, whatever its name.
    internal static void ApplyCompressionMethod(Severity kind, Stream input, Stream output)
    {
      if (kind == Severity.None)
      {
        input.CopyTo(output);
        return;
      }
      using (ZipArchive zipArchive = new ZipArchive(output, ZipArchiveMode.Create, true))
      {
        using (Stream entryStream = zipArchive.CreateEntry("cell", CompressionLevel.Optimal).Open())
          input.CopyTo(entryStream);
      }
    }
  }
}
