namespace Routing
{
  /// <summary>
  /// An 'f' record: the name of the cell file the records after it belong to.
  /// </summary>
  internal class DataEntry : EntryBase
  {
    public DataEntry(byte[] bytes)
      : base(bytes)
    {
    }

    internal override void Accept(EntryVisitor visitor)
    {
      visitor.VisitDataEntry(this);
    }
  }
}
