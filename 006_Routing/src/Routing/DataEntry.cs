namespace Routing
{
  /// <summary>
  /// An 'f' record: the name of the cell file the records after it belong to.
  /// </summary>
  internal class DataEntry : EntryBase
  {
    private byte[] bytes;

    public DataEntry(byte[] bytes)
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
      visitor.VisitDataEntry(this);
    }
  }
}
