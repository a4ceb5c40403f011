namespace Routing
{
  using System;
  using System.Linq;
  using System.IO;
  using System.Text;

  /// <summary>
  /// Reads records that each start with a one-byte type tag followed by a payload specific to that
  /// type.
  /// </summary>
  internal class RecordReader3 : IDisposable
  {
    private BinaryReader reader;
    private int version;
    private bool endOfStream;

    public RecordReader3(Stream stream)
    {
      this.EndOfStream = false;
      this.reader = new BinaryReader(stream, Encoding.UTF8, false);
    }

    public int Version
    {
      get
      {
        return this.version;
      }

      private set
      {
        this.version = value;
      }
    }

    public static int MaxSupportedVersion
    {
      get
      {
        return 0;
      }
    }

    public bool EndOfStream
    {
      get
      {
        return this.endOfStream;
      }

      private set
      {
        this.endOfStream = value;
      }
    }

    /// <summary>
    /// Returns null and sets EndOfStream once Position equals Length, so the stream must be
    /// seekable.
    /// </summary>
    public EntryBase ReadRecord()
    {
      if (this.reader.BaseStream.Position == this.reader.BaseStream.Length)
      {
        this.EndOfStream = true;
        return null;
      }

      byte recordType = this.reader.ReadByte();
      switch (Convert.ToChar(recordType))
      {
        case 'C':
          uint zipLength = this.reader.ReadUInt32();
          byte zipKind = this.reader.ReadByte();
          byte[] zipBytes = new byte[zipLength];
          long zipRead = 0;
          while (zipRead < zipLength)
          {
            // For any length up to int.MaxValue this reads in a single pass.
            int count = (int)Math.Min(zipLength, int.MaxValue);
            this.reader.ReadBytes(count).CopyTo(zipBytes, zipRead);
            zipRead += count;
          }
          return new ZipEntry(zipBytes, (Severity)zipKind);
        case 'L':
          uint previewLength = this.reader.ReadUInt32();
          return new PreviewEntry(this.reader.ReadBytes((int)previewLength));
        case 'S':
          MemoryStream memoryStream = new MemoryStream();
          // Values below 17 are single bytes in UTF-8, so PeekChar equals the raw byte. Each
          // segment is that index byte plus SegmentLengths[index] bytes. Reading stops at the
          // first byte of 17 or more, or at the end of the stream.
          while (this.reader.BaseStream.Position < this.reader.BaseStream.Length && this.reader.PeekChar() < 17)
          {
            int segmentIndex = this.reader.PeekChar();
            int segmentLength = HashEntry.SegmentLengths[segmentIndex];
            memoryStream.Write(this.reader.ReadBytes(segmentLength + 1), 0, segmentLength + 1);
          }
          return new HashEntry(memoryStream.ToArray());
        case 'f':
          return new DataEntry(this.reader.ReadBytes(12));
        case 'l':
          using (MemoryStream memoryStream1 = new MemoryStream())
          {
            // This record consumes everything that remains, so no record can follow it.
            this.reader.BaseStream.CopyTo(memoryStream1);
            return new PreviewEntry(memoryStream1.ToArray());
          }
        case 's':
          return new HashEntry(this.reader.ReadBytes(40));
        case 'x':
          uint mediaLength = this.reader.ReadUInt32();
          // The name carries a 7-bit encoded length prefix and is decoded as UTF-8.
          string fileName = this.reader.ReadString();
          byte[] mediaBytes = new byte[mediaLength];
          long mediaRead = 0;
          while (mediaRead < mediaLength)
          {
            int count = (int)Math.Min(mediaLength, int.MaxValue);
            this.reader.ReadBytes(count).CopyTo(mediaBytes, mediaRead);
            mediaRead += count;
          }
          return new MediaFile(fileName, mediaBytes);
        default:
          // The reported position is the one just after the unknown tag byte.
          throw new InvalidDataException(string.Format(ResourceStrings.GetString(363419), recordType, this.reader.BaseStream.Position));
      }
    }

    /// <summary>
    /// Repeated calls do nothing after the first.
    /// </summary>
    public void Close()
    {
      if (this.reader == null)
        return;
      this.reader.Dispose();
      this.reader = null;
    }

    void IDisposable.Dispose()
    {
      this.Close();
    }
  }
}
