/*
 * Presents a fixed-length, read-only slice of a list: each index is shifted by a start offset into
 * a ReadOnlyCollection that wraps the list, so later changes to the list show through.
 * Enumeration, Contains, CopyTo and IndexOf all walk the window through the indexer, and every
 * mutating member throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Routing
{
    class ListWindow<T> : IReadOnlyList<T>, IList<T>
    {
        private IReadOnlyList<T> items;
        private int offset;
        private int count;
        public ListWindow(IList<T> list)
            : this(list, 0, list.Count)
        { }

        /// <summary>
        /// start and length are not checked here; out-of-range values surface only when an element
        /// is read and the wrapped collection's own bounds check fails.
        /// </summary>
        public ListWindow(IList<T> list, int start, int length)
        {
            items = new ReadOnlyCollection<T>(list);
            offset = start;
            count = length;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Enumerate().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Enumerate().GetEnumerator();
        }

        /// <summary>
        /// Yields lazily through the indexer, so elements are read at enumeration time, not at
        /// construction.
        /// </summary>
        private IEnumerable<T> Enumerate()
        {
            for (int i = 0; i < count; i++)
                yield return this[i];
        }

        void ICollection<T>.Add(T item)
        {
            throw new InvalidOperationException(ResourceStrings.GetString(81580));
        }

        void ICollection<T>.Clear()
        {
            throw new InvalidOperationException(ResourceStrings.GetString(81633));
        }

        public bool Contains(T item)
        {
            return Enumerate().Contains(item);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            for (int n = 0; n < count; n++)
                array[arrayIndex++] = this[n];
        }

        bool ICollection<T>.Remove(T item)
        {
            throw new InvalidOperationException(ResourceStrings.GetString(81684));
        }

        public int Count
        {
            get { return count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Returns a position relative to the window, not the source list: with offset 3, a match
        /// at source index 5 returns 2.
        /// </summary>
        int IList<T>.IndexOf(T item)
        {
            var eq = EqualityComparer<T>.Default;

            for (int n = 0; n < count; n++)
                if (eq.Equals(this[n], item))
                    return n;

            return -1;
        }

        void IList<T>.Insert(int index, T item)
        {
            throw new InvalidOperationException(ResourceStrings.GetString(81580));
        }

        void IList<T>.RemoveAt(int index)
        {
            throw new InvalidOperationException(ResourceStrings.GetString(81684));
        }

        /// <summary>
        /// Only adds offset; an index at or past count is not rejected here, so it reads the source
        /// element beyond the window if one exists.
        /// </summary>
        private int ToSourceIndex(int index)
        {
            return offset + index;
        }

        T IList<T>.this[int index]
        {
            get
            {
                return items[ToSourceIndex(index)];
            }
            set
            {
                throw new InvalidOperationException(ResourceStrings.GetString(81747));
            }
        }

        public T this[int index]
        {
            get { return items[ToSourceIndex(index)]; }
        }
    }
}
