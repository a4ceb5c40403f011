namespace Routing
{
  /// <summary>
  /// An 'L' or 'l' record: bytes of the current cell file as they are.
  /// </summary>
  internal class PreviewEntry : EntryBase
  {
    public PreviewEntry(byte[] bytes)
      : base(bytes)
    {
    }

    internal override void Accept(EntryVisitor visitor)
    {
      visitor.VisitPreviewEntry(this);
    }
  }
}
