/*
 * A fixed-capacity stack over an array rented from the shared ArrayPool. Push and Pop move one
 * index through the buffer, and Dispose hands the buffer back to the pool.
 */
using System;

namespace Routing
{
  internal partial class RTree<TKey, T>
  {
    // Buffer struct
    private struct PooledStack<TItem> : IDisposable
    {
      // Constructors
      public PooledStack(int maxLength)
      {
        index = EmbeddedData.ReadInt32(1548);
        this.maxLength = maxLength;
        buffer = Pool.Rent(maxLength);
      }

      // Fields
      private static System.Buffers.ArrayPool<TItem> Pool = System.Buffers.ArrayPool<TItem>.Shared;

      private int index;

      private readonly int maxLength;

      private TItem[] buffer;

      // Properties
      public int Index
      {
        get
        {
          return this.index;
        }
      }

      // Methods
      public void Push(TItem item)
      {
        // ArrayPool.Rent may return a longer array, so capacity is checked against maxLength and
        // not against buffer.Length.
        if (this.index == this.maxLength)
        {
          throw new InvalidOperationException(StringPool.ReadInternedString(1732));
        }

        int position = this.index;
        this.index = position + EmbeddedData.ReadInt32(1536);
        this.buffer[position] = item;
      }

      public TItem Pop()
      {
        this.index = this.index - EmbeddedData.ReadInt32(1540);
        int position = this.index;
        TItem result = this.buffer[position];
        // Clearing the popped slot drops the stack's reference, so the pooled array does not keep
        // the item alive.
        this.buffer[position] = default(TItem);
        return result;
      }

      public void Dispose()
      {
        // Setting buffer to null makes a second Dispose on the same value do nothing.
        if (this.buffer != null)
        {
          Pool.Return(this.buffer, clearArray: EmbeddedData.ReadInt32(1544) != 0);
          this.buffer = null;
        }
      }
    }
  }
}
