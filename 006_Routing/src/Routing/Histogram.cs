/*
 * Counts how many times each key appears, keeping one unsigned 64-bit total per key in a
 * dictionary. Add creates or increases a total, the indexer reads or overwrites a total directly,
 * and the enumerators and PrintDescending walk the same dictionary. Only Add takes the lock, so
 * Contains, the indexer and enumeration do not wait for it.
 */
namespace Routing
{
    #pragma warning disable
    using System;
    using System.Collections.Generic;
    using System.Linq;

    #pragma warning restore

    // count the numbers of times a key appeared
    internal class Histogram<TKey> : IEnumerable<KeyValuePair<TKey, UInt64>>
    {
        /// <summary>
        /// A key has an entry only after its first Add or an indexer set, so a missing entry means
        /// the key was never counted.
        /// </summary>
        private Dictionary<TKey, UInt64> counts = new Dictionary<TKey, UInt64>();
        /// <summary>
        /// A private lock object used only by Add, so each Add runs its check and its update as one
        /// step.
        /// </summary>
        private Object syncRoot = new Object();

        public Histogram()
        {

        }
        /// <summary>
        /// A new key starts at count, not at zero plus count through the indexer, because the indexer
        /// getter throws for an absent key.
        /// </summary>
        internal void Add(TKey key, int count = 1)
        {
            lock (syncRoot)
            {
                if (Contains(key))
                {
                    // The int count is cast to ulong. In an unchecked context a count of -1
                    // becomes 18446744073709551615, and the addition wraps so that it lowers the
                    // total by one.
                    this[key] += (ulong)count;
                }
                else
                {
                    counts.Add(key, (ulong)count);
                }
            }
        }

        internal Boolean Contains(TKey key)
        {
            return counts.ContainsKey(key);
        }

        /// <summary>
        /// Reading an absent key throws KeyNotFoundException, while setting an absent key adds it
        /// without taking the lock.
        /// </summary>
        internal UInt64 this[TKey key]
        {
            get
            {
                return counts[key];
            }
            set
            {
                counts[key] = value;
            }
        }
        /// <summary>
        /// Hands out the dictionary's own enumerator, which throws if the histogram changes while
        /// it is in use.
        /// </summary>
        internal System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<TKey, UInt64>> GetPairs()
        {
            return counts.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return counts.GetEnumerator();
        }

        System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<TKey, UInt64>> System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<TKey, UInt64>>.GetEnumerator()
        {
            return counts.GetEnumerator();
        }

        internal void PrintDescending()
        {
            // Sorts by count, highest first; orderby is stable, so keys with equal counts keep the
            // dictionary's order.
            foreach (KeyValuePair<TKey, UInt64> pair in (from v in counts orderby v.Value descending select v))
            {
                // The format string comes from the resource strings and receives the key and the
                // count as its two arguments.
                Console.WriteLine(ResourceStrings.GetString(368605), pair.Key, pair.Value);
            }
            // Ends the listing with a blank line.
            Console.WriteLine();
        }

    }
}
