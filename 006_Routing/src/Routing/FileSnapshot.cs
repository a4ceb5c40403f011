using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// The packages a catalogue lists at one time, compared by value (title, location and size).
    /// </summary>
    internal class FileSnapshot
    {
        public FileSnapshot(IEnumerable<PackageRecord> entries)
        {
            Entries = entries.ToList();
        }

        public List<PackageRecord> Entries { get; }

        /// <summary>
        /// True when every package of this list is also in the other.
        /// </summary>
        public bool IsSubsetOf(FileSnapshot other)
        {
            return Entries.All(other.Entries.Contains);
        }
    }
}
