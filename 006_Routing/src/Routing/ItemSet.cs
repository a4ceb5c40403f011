/*
 * A hash set of data series where identity means the same provider Guid and the same name, not the
 * same object reference. Intersect and Except each build a new set by testing this set's items
 * against the other set, so neither input changes. CommonItems and Union combine any number of
 * sets in the same way. Every result is created with the same comparer, so results keep the same
 * identity rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class ItemSet : HashSet<IDataSeries>
    {
        public ItemSet(IEnumerable<IDataSeries> items) : base(items, new ProviderNameComparer())
        {
        }

        public ItemSet() : base(new ProviderNameComparer())
        {
        }

        /// <summary>
        /// For example, {A,B} intersected with {B,C} gives {B}; the kept instances are the ones
        /// taken from this set.
        /// </summary>
        public ItemSet Intersect(ItemSet other)
        {
            var result = new ItemSet();
            foreach (IDataSeries item in this)
            {
                if (other.Contains(item))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// For example, {A,B} except {B,C} gives {A}.
        /// </summary>
        public ItemSet Except(ItemSet other)
        {
            var result = new ItemSet();
            foreach (IDataSeries item in this)
            {
                if (!other.Contains(item))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        public static ItemSet CommonItems(params ItemSet[] sets)
        {
            var result = new ItemSet();

            // With no sets the result is empty. With one set, rest is empty and All returns true,
            // so the result is a copy of that set.
            if (!sets.Any())
            {
                return result;
            }

            ItemSet first = sets.First();
            ItemSet[] rest = sets.Skip(1).ToArray();
            foreach (IDataSeries item in first)
            {
                if (rest.All(set => set.Contains(item)))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Add ignores an item equal to one already present, so the earliest set that lists an item
        /// decides which instance is kept.
        /// </summary>
        public static ItemSet Union(params ItemSet[] sets)
        {
            var result = new ItemSet();
            foreach (ItemSet set in sets)
            {
                foreach (IDataSeries item in set)
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Orders by provider Guid first and by name second; Equals counts a Compare result of zero
        /// as equal.
        /// </summary>
        internal class ProviderNameComparer : IComparer<IDataSeries>, IEqualityComparer<IDataSeries>
        {
            public int Compare(IDataSeries x, IDataSeries y)
            {
                Guid providerGuid = x.Provider.Guid;
                int result = providerGuid.CompareTo(y.Provider.Guid);
                if (result != 0)
                {
                    return result;
                }

                return x.Name.CompareTo(y.Name);
            }

            public bool Equals(IDataSeries x, IDataSeries y)
            {
                return Compare(x, y) == 0;
            }

            public int GetHashCode(IDataSeries obj)
            {
                return obj.Name.GetHashCode() ^ (obj.Provider.GetHashCode() * 397);
            }
        }
    }

}
