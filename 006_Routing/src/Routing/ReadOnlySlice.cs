/*
 * A read-only view of count items of a list starting at offset, usable as IReadOnlyList or IList.
 * The list is wrapped in a ReadOnlyCollection, not copied, so reads and enumeration see later
 * changes to it; every mutating member throws InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Routing
{
  internal class ReadOnlySlice<T> : IReadOnlyList<T>, IReadOnlyCollection<T>, IEnumerable<T>, IEnumerable, IList<T>, ICollection<T>
  {
    private IReadOnlyList<T> source;
    private int offset;
    private int count;
    public int Count
    {
      get
      {
        return this.count;
      }
    }
    public bool IsReadOnly
    {
      get
      {
        return true;
      }
    }
    /// <summary>
    /// Indexes are not checked against count; only the wrapped list's own bounds apply, e.g. with
    /// offset 1 index 0 reads item 1 of the list.
    /// </summary>
    private int ToSourceIndex(int index)
    {
      return this.offset + index;
    }
    T IList<T>.this[int index]
    {
      get
      {
        return this.source[this.ToSourceIndex(index)];
      }
      set
      {
        throw new InvalidOperationException("Cannot modify a ReadOnlyList.");
      }
    }
    public T this[int index]
    {
      get
      {
        return this.source[this.ToSourceIndex(index)];
      }
    }
    /// <summary>
    /// Covers the whole list; list.Count is read once here, so items added to the list later fall
    /// outside the slice.
    /// </summary>
    public ReadOnlySlice(IList<T> list)
      : this(list, 0, list.Count)
    {
    }
    public ReadOnlySlice(IList<T> list, int offset, int count)
    {
      this.source = new ReadOnlyCollection<T>(list);
      this.offset = offset;
      this.count = count;
    }
    public IEnumerator<T> GetEnumerator()
    {
      return this.Enumerate().GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.Enumerate().GetEnumerator();
    }
    /// <summary>
    /// Lazily yields items 0 to count-1 through the indexer, so enumeration and Contains go through
    /// the same offset mapping.
    /// </summary>
    private IEnumerable<T> Enumerate()
    {
      for (int i = 0; i < this.count; i++)
      {
        yield return this[i];
      }
    }
    void ICollection<T>.Add(T item)
    {
      throw new InvalidOperationException("Cannot modify a ReadOnlyList.");
    }
    void ICollection<T>.Clear()
    {
      throw new InvalidOperationException("Cannot modify a ReadOnlyList.");
    }
    public bool Contains(T item)
    {
      return this.Enumerate().Contains(item);
    }
    void ICollection<T>.CopyTo(T[] array, int arrayIndex)
    {
      int i = 0;
      // Writes count items starting at arrayIndex; the array needs room for all of them, as
      // nothing is checked before writing.
      while (i < this.count)
      {
        array[arrayIndex++] = this[i];
        i++;
      }
    }
    bool ICollection<T>.Remove(T item)
    {
      throw new InvalidOperationException("Cannot modify a ReadOnlyList.");
    }
    int IList<T>.IndexOf(T item)
    {
      EqualityComparer<T> equalityComparer = EqualityComparer<T>.Default;
      // Returns the position within the slice, not within the list, comparing with the default
      // equality comparer, or -1 when no item matches.
      for (int i = 0; i < this.count; i++)
      {
        if (equalityComparer.Equals(this[i], item))
        {
          return i;
        }
      }
      return -1;
    }
    void IList<T>.Insert(int index, T item)
    {
      throw new InvalidOperationException("Cannot modify a ReadOnlyList.");
    }
    void IList<T>.RemoveAt(int index)
    {
      throw new InvalidOperationException("Cannot modify a ReadOnlyList.");
    }
  }
}
