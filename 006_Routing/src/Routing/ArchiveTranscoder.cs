namespace Routing
{
  using System;
  using System.IO;
  using System.IO.Compression;

  /// <summary>
  /// Unpacks a 'C' record of a cell archive into the cell file's bytes; the work is done on Close.
  /// </summary>
  internal class ArchiveTranscoder : IDisposable
  {
    private Stream input;
    private Stream output;

    public ArchiveTranscoder(Stream input, Stream output)
    {
      this.input = input;
      this.output = output;
    }

    // A 'C' record's bytes are deflated, as the archive body is (CellArchive.LoadRecords inflates
    // it the same way); both streams stay open.
    public void Close()
    {
      if (this.input == null)
        return;
      using (DeflateStream deflateStream = new DeflateStream(this.input, CompressionMode.Decompress, true))
        deflateStream.CopyTo(this.output);
      this.input = null;
    }

    void IDisposable.Dispose()
    {
      this.Close();
    }
  }
}
