/*
 * Provides a struct enumerator that cuts a half-open index range into consecutive (start, length)
 * chunks. BuildTree uses it to walk both its slices and the node runs inside each slice.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
  internal partial class RTree<TKey, T>
  {
    // Splits a range of indexes into consecutive chunks of at most maxItems entries
    private struct RangeEnumerator : IEnumerator<ValueTuple<int, int>>
    {
      // Constructors
      public RangeEnumerator(int start, int exclusiveEnd, int maxItems)
      {
        this.start = start;
        this.exclusiveEnd = exclusiveEnd;
        this.maxItems = maxItems;
        this.current = EmbeddedData.ReadInt32(1568);
      }

      // Fields
      private int start;

      private int exclusiveEnd;

      private int maxItems;

      private int current;

      // Methods
      public RangeEnumerator GetEnumerator2()
      {
        return this;
      }

      public void Dispose()
      {
      }

      // Properties
      public ValueTuple<int, int> Current
      {
        get
        {
          // Reports the chunk as its first index and its length, not as an end index.
          return new ValueTuple<int, int>(this.start, this.current);
        }
      }

      object System.Collections.IEnumerator.Current
      {
        get { return this.Current; }
      }

      /// <summary>
      /// After each chunk, start moves past it and the next length is the smaller of maxItems and
      /// what remains. For example, with start 4, end 10, maxItems 4 and a previous length of 4,
      /// start becomes 8 and the length 2; the following call moves start to 10 and takes the end
      /// branch.
      /// </summary>
      public bool MoveNext()
      {
        if (this.current == 0)
        {
          if (this.start >= this.exclusiveEnd)
          {
            return EmbeddedData.ReadInt32(1552) != 0;
          }
        }
        else
        {
          this.start += this.current;
          if (this.start >= this.exclusiveEnd)
          {
            this.current = EmbeddedData.ReadInt32(1556);
            return EmbeddedData.ReadInt32(1560) != 0;
          }
        }

        this.current = Math.Min(this.maxItems, this.exclusiveEnd - this.start);
        return EmbeddedData.ReadInt32(1564) != 0;
      }

      public void Reset()
      {
        throw new NotSupportedException();
      }
    }
  }
}
