/*
 * Builds a list of package items, either empty, from ready-made items, or from rate records.
 * Record-based construction drops every record whose Entries count is zero and pairs each kept
 * record with a key. The key is either one fixed resource string or the result of a formatter.
 * Size totals are worked out by GeneralExtensions2 over this list. GetEnumerator is only
 * implemented explicitly, so it is reached through the interfaces, as foreach and LINQ do.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class EntryList : IEnumerable<PackageItem>
    {
        private List<PackageItem> items = new List<PackageItem>();
        public EntryList()
        {
        }
        public EntryList(IEnumerable<PackageItem> entries)
        {
            items.AddRange(entries);
        }
        /// <summary>
        /// Records whose Entries collection is empty are dropped; every
        /// kept entry gets the same resource string as its key.
        /// </summary>
        public EntryList(IEnumerable<IRateRecord> records)
        {
            items.AddRange(records.Where(record => record.Entries.Count != 0)
               .Select(record => new PackageItem(record, ResourceStrings.GetString(373752)))
               );
        }
        /// <summary>
        /// Uses the same zero-entry filter as the constructor above, but asks the formatter for a
        /// separate key for each kept record.
        /// </summary>
        public EntryList(IEnumerable<IRateRecord> records, IKeyFormatter formatter) : this()
        {
            items.AddRange(records.Where(record => record.Entries.Count != 0)
               .Select(record => new PackageItem(record, formatter.FormatKey(record)))
               );
        }
        public void Add(PackageItem item)
        {
            items.Add(item);
        }
        /// <summary>
        /// Recomputed by GeneralExtensions2 on every access; no total is stored in this class.
        /// </summary>
        public long SumSize => GeneralExtensions2.SumSize(this);

        public long SumOtherSize => GeneralExtensions2.SumOtherSize(this);

        IEnumerator<PackageItem> IEnumerable<PackageItem>.GetEnumerator()
        {
            return items.GetEnumerator();
        }

       IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

}
