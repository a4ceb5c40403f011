namespace Routing
{
  /// <summary>
  /// An 'x' record: a whole file of the package, written under its own name.
  /// </summary>
  internal class MediaFile : EntryBase
  {
    private string fileName;

    public MediaFile(string fileName, byte[] bytes)
      : base(bytes)
    {
      this.fileName = fileName;
    }

    public string FileName
    {
      get
      {
        return this.fileName;
      }
    }

    internal override void Accept(EntryVisitor visitor)
    {
      visitor.VisitMediaFile(this);
    }
  }
}
