namespace Routing
{
  /// <summary>
  /// A record of a cell archive, as RecordReader3 reads it, with the bytes it holds; it hands
  /// itself to the visitor method of its own kind.
  /// </summary>
  internal abstract class EntryBase
  {
    private byte[] bytes;

    protected EntryBase(byte[] bytes)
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

    internal abstract void Accept(EntryVisitor visitor);
  }
}
