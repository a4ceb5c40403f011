namespace Routing
{
  /// <summary>
  /// An 'x' record: a whole file of the package, written under its own name.
  /// </summary>
  internal class MediaFile : EntryBase
  {
    private string fileName;
    private byte[] bytes;

    public MediaFile(string fileName, byte[] bytes)
    {
      this.fileName = fileName;
      this.bytes = bytes;
    }

    public string FileName
    {
      get
      {
        return this.fileName;
      }
    }

    public byte[] Bytes
    {
      get
      {
        return this.bytes;
      }
    }

    internal override void Accept(EntryVisitor visitor)
    {
      visitor.VisitMediaFile(this);
    }
  }
}
