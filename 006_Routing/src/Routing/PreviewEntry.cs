namespace Routing
{
  /// <summary>
  /// An 'L' or 'l' record: bytes of the current cell file as they are.
  /// </summary>
  internal class PreviewEntry : EntryBase
  {
    private byte[] bytes;

    public PreviewEntry(byte[] bytes)
    {
      this.bytes = bytes;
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
      visitor.VisitPreviewEntry(this);
    }
  }
}
