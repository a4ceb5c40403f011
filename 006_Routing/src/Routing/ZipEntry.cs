namespace Routing
{
  /// <summary>
  /// A 'C' record: packed bytes of the current cell file and the kind of file they are stored as.
  /// </summary>
  internal class ZipEntry : EntryBase
  {
    private Severity zipKind;

    public ZipEntry(byte[] bytes, Severity zipKind)
      : base(bytes)
    {
      this.zipKind = zipKind;
    }

    public Severity ZipKind
    {
      get
      {
        return this.zipKind;
      }
    }

    internal override void Accept(EntryVisitor visitor)
    {
      visitor.VisitZipEntry(this);
    }
  }
}
