namespace Routing
{
  /// <summary>
  /// A record of a cell archive, as RecordReader3 reads it; it hands itself to the visitor
  /// method of its own kind.
  /// </summary>
  internal abstract class EntryBase
  {
    internal abstract void Accept(EntryVisitor visitor);
  }
}
