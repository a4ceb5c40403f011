namespace Routing
{
  using System;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Security.Cryptography;
  using System.Text;

  /// <summary>
  /// Reads an archive laid out as a 2-byte magic value, a version byte, an encrypted flag byte,
  /// then a deflate stream of records. When encrypted, the body after the header is block-encrypted
  /// with one of two 64-bit keys.
  /// </summary>
  internal class CellArchive : IDisposable
  {
    private ulong key;
    private RecordReader3 reader;
    private bool encrypted;

    public CellArchive(
      ulong primaryKey,
      ulong secondaryKey,
      Stream stream)
    {
      // ReadHeader consumes exactly four bytes and leaves the stream open, so the copies below
      // start at the body.
      this.ReadHeader(stream);
      if (this.Encrypted)
      {
        using (MemoryStream memoryStream = new MemoryStream())
        {
          stream.CopyTo(memoryStream);
          memoryStream.Position = 0L;
          // Only the first eight body bytes are used to choose between the two keys.
          this.key = CellArchive.FindKey(memoryStream, primaryKey, secondaryKey);
          // Skip(2) drops the two marker bytes that IsKeyValid expects to be 0xFF; the deflate
          // data starts after them.
          using (MemoryStream memoryStream1 = new MemoryStream(PaddingExtensions.RemovePkcs7Padding(new BlockCipher(BitConverter.GetBytes(this.key)).Decrypt(memoryStream.ToArray())).Skip(2).ToArray()))
          {
            this.LoadRecords(memoryStream1);
            return;
          }
        }
      }
      else
      {
        using (MemoryStream memoryStream = new MemoryStream())
        {
          stream.CopyTo(memoryStream);
          // Unencrypted bodies carry the same two leading bytes, so decompression starts at offset
          // 2.
          memoryStream.Position = 2L;
          this.LoadRecords(memoryStream);
        }
      }
    }

    public CellArchive(
      ulong primaryKey,
      ulong secondaryKey,
      string path)
      : this(primaryKey, secondaryKey, new MemoryStream(File.ReadAllBytes(path)))
    {
    }

    public static int MaxSupportedVersion
    {
      get
      {
        return RecordReader3.MaxSupportedVersion;
      }
    }

    public bool Encrypted
    {
      get
      {
        return this.encrypted;
      }

      private set
      {
        this.encrypted = value;
      }
    }

    /// <summary>
    /// The reader flags end of stream only when a read finds nothing left, so the last pass sees a
    /// null record. The final Flush writes the cell still buffered, since VisitDataEntry flushes
    /// only when the next data entry arrives.
    /// </summary>
    public void ExtractTo(string directory)
    {
      Directory.CreateDirectory(directory);
      using (CellArchive.ExtractionWriter writer = new CellArchive.ExtractionWriter(this.key, directory))
      {
        bool endOfStream;
        do
        {
          EntryBase entry = this.reader.ReadRecord();
          if (entry != null)
            entry.Accept(writer);
          endOfStream = this.reader.EndOfStream;
        }
        while (!endOfStream);
        writer.Flush();
      }
    }

    /// <summary>
    /// Disposing the DeflateStream also disposes source. The output goes into a seekable
    /// MemoryStream because RecordReader3 detects the end by comparing Position with Length.
    /// </summary>
    private void LoadRecords(MemoryStream source)
    {
      MemoryStream memoryStream = new MemoryStream();
      using (DeflateStream deflateStream = new DeflateStream(source, CompressionMode.Decompress))
        deflateStream.CopyTo(memoryStream);
      memoryStream.Position = 0L;
      this.reader = new RecordReader3(memoryStream);
    }

    private void ReadHeader(Stream stream)
    {
      // leaveOpen is true so that disposing this reader does not close the stream the constructor
      // copies next.
      BinaryReader binaryReader = new BinaryReader(stream, Encoding.UTF8, true);
      try
      {
        if (binaryReader.ReadUInt16() != 21315)
          throw new InvalidDataException(ResourceStrings.GetString(363516));
        byte version = binaryReader.ReadByte();
        if (version > CellArchive.MaxSupportedVersion)
          throw new InvalidDataException(string.Format(ResourceStrings.GetString(363591), version, CellArchive.MaxSupportedVersion));
        // Any nonzero flag byte means encrypted.
        this.Encrypted = binaryReader.ReadByte() > 0;
      }
      finally
      {
        ((IDisposable)binaryReader).Dispose();
      }
    }

    private static bool IsKeyValid(byte[] header, ulong candidate)
    {
      BlockCipher cipher = new BlockCipher(BitConverter.GetBytes(candidate));
      byte[] decrypted = cipher.Decrypt(header);
      return decrypted[0] == byte.MaxValue && decrypted[1] == byte.MaxValue;
    }

    /// <summary>
    /// The primary key is tried first and wins if both keys match. Throws CryptographicException
    /// when neither key yields the marker.
    /// </summary>
    private static ulong FindKey(MemoryStream stream, ulong primaryKey, ulong secondaryKey)
    {
      byte[] header = stream.ToArray().Take(8).ToArray();
      if (CellArchive.IsKeyValid(header, primaryKey))
        return primaryKey;
      if (CellArchive.IsKeyValid(header, secondaryKey))
        return secondaryKey;
      throw new CryptographicException(ResourceStrings.GetString(363690));
    }

    /// <summary>
    /// reader stays null if the constructor failed before LoadRecords, so Close must tolerate that.
    /// </summary>
    public void Close()
    {
      if (this.reader == null)
        return;
      this.reader.Close();
    }

    void IDisposable.Dispose()
    {
      this.Close();
    }

    /// <summary>
    /// Collects the bytes of one cell file in buffer. A data entry names the next file and flushes
    /// the previous one, while zip and preview entries append to the buffer. Hash and media entries
    /// are written to disk at once.
    /// </summary>
    private class ExtractionWriter : EntryVisitor, IDisposable
    {
      private string directory;
      private string cellFileName;
      private MemoryStream buffer;
      private ShortKey key;
      private BinaryWriter writer;
      private Severity compressionKind;

      public ExtractionWriter(ulong key, string directory)
      {
        this.Directory = directory;
        this.key = new ShortKey(key);
        this.ResetBuffer();
      }

      private string Directory
      {
        get
        {
          return this.directory;
        }

        set
        {
          this.directory = value;
        }
      }

      private string CellFileName
      {
        get
        {
          return this.cellFileName;
        }

        set
        {
          this.cellFileName = value;
        }
      }

      private void ResetBuffer()
      {
        this.buffer = new MemoryStream();
        this.writer = new BinaryWriter(this.buffer);
      }

      private string GetTargetPath(string fileName)
      {
        // The trailing separator keeps the prefix test from accepting a sibling directory; for
        // example, "/out" would otherwise match "/output/x". A name such as "../x" throws.
        string baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(this.Directory) ? "." : this.Directory);
        if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
          baseDirectory += Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(baseDirectory, fileName));
        if (!fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
          throw new InvalidDataException("Archive entry name resolves outside the extraction directory.");
        return fullPath;
      }

      private void BeginEntry(EntryBase entry, bool separate = true)
      {
      }

      internal override void VisitHashEntry(
        HashEntry entry)
      {
        this.BeginEntry(entry, true);
        File.WriteAllText(this.GetTargetPath(HashEntry.EncodeChecksum(this.CellFileName)), entry.Text, Encoding.ASCII);
      }

      internal override void VisitPreviewEntry(
        PreviewEntry entry)
      {
        this.BeginEntry(entry, false);
        this.writer.BaseStream.Write(entry.Bytes, 0, entry.Bytes.Length);
      }

      internal override void VisitDataEntry(
        DataEntry entry)
      {
        this.BeginEntry(entry, true);
        // The first data entry has nothing buffered, so nothing is written for it.
        if (this.buffer.Length > 0L)
          this.Flush();
        this.CellFileName = Encoding.ASCII.GetString(entry.Bytes).Trim();
      }

      internal override void VisitZipEntry(
        ZipEntry entry)
      {
        this.BeginEntry(entry, false);
        // The kind of the last zip entry decides in Flush whether the whole cell is encrypted.
        this.compressionKind = entry.ZipKind;
        using (MemoryStream memoryStream1 = new MemoryStream())
        {
          using (MemoryStream memoryStream2 = new MemoryStream(entry.Bytes))
          {
            // The transcoder is closed before its output is rewound, so all of its output is
            // written.
            using (ArchiveTranscoder transcoder = new ArchiveTranscoder(memoryStream2, memoryStream1))
              transcoder.Close();
            memoryStream1.Position = 0L;
            using (MemoryStream memoryStream3 = new MemoryStream())
            {
              StreamPacker.ApplyCompressionMethod(entry.ZipKind, memoryStream1, memoryStream3);
              // Write(byte[]) adds no length prefix, so buffered chunks are simply concatenated.
              this.writer.Write(memoryStream3.ToArray());
            }
          }
        }
      }

      internal override void VisitMediaFile(
        MediaFile entry)
      {
        this.BeginEntry(entry, false);
        File.WriteAllBytes(this.GetTargetPath(entry.FileName), entry.Bytes);
      }

      /// <summary>
      /// compressionKind is not reset here and carries over to later cells until another zip entry
      /// sets it.
      /// </summary>
      internal void Flush()
      {
        byte[] data = this.buffer.ToArray();
        if (this.compressionKind != 0)
        {
          data = PaddingExtensions.AddPkcs7Padding(data);
          string path = this.GetTargetPath(this.CellFileName);
          using (Stream encrypted = ZipStreamCipher.EncryptZipStream(ByteExtensions.ToHexString(this.key.Key), new MemoryStream(data)))
          {
            using (FileStream destination = new FileStream(path, FileMode.Create))
            {
              byte[] encryptedBytes = (encrypted as MemoryStream).ToArray();
              destination.Write(encryptedBytes, 0, encryptedBytes.Length);
            }
          }
        }
        else
          File.WriteAllBytes(this.GetTargetPath(this.CellFileName), data.ToArray());
        // Each cell starts with a fresh buffer and writer.
        this.writer.Dispose();
        this.buffer.Dispose();
        this.ResetBuffer();
      }

      /// <summary>
      /// Writes nothing; pending data reaches disk only through Flush.
      /// </summary>
      public void Dispose()
      {
        this.writer.Dispose();
        this.buffer.Dispose();
      }
    }
  }
}
