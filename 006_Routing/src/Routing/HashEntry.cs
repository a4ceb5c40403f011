namespace Routing
{
  using System;
  using System.IO;
  using System.Text;

  /// <summary>
  /// An 's' or 'S' record: the digest text of the current cell file, written beside it. An 's'
  /// record holds the text itself (40 characters); an 'S' record holds it in segments, each
  /// beginning with a byte below SegmentLengths.Length.
  /// </summary>
  internal class HashEntry : EntryBase
  {
    // A segment's first byte is its own length (0-16): RecordReader3 stops at the next record's type letter, all 17 or more.
    internal static readonly int[] SegmentLengths = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };

    private string text;

    public HashEntry(byte[] bytes)
      : base(bytes)
    {
      this.text = Encoding.ASCII.GetString(HashEntry.JoinSegments(bytes));
    }

    public string Text
    {
      get
      {
        return this.text;
      }
    }

    // The cell file's name plus ".sha1": the 's' record's 40 hex characters are a SHA-1 digest's length.
    internal static string EncodeChecksum(string cellFileName)
    {
      return cellFileName + ".sha1";
    }

    internal override void Accept(EntryVisitor visitor)
    {
      visitor.VisitHashEntry(this);
    }

    // The segments of an 'S' record joined without their first bytes. A digest text ('s') never
    // begins with a segment byte, since its characters are '0' (48) or above, and is kept whole.
    private static byte[] JoinSegments(byte[] bytes)
    {
      if (bytes.Length == 0 || bytes[0] >= HashEntry.SegmentLengths.Length)
        return bytes;
      using (MemoryStream memoryStream = new MemoryStream())
      {
        int position = 0;
        while (position < bytes.Length)
        {
          int segmentLength = Math.Min(HashEntry.SegmentLengths[bytes[position]], bytes.Length - position - 1);
          memoryStream.Write(bytes, position + 1, segmentLength);
          position += segmentLength + 1;
        }
        return memoryStream.ToArray();
      }
    }
  }
}
