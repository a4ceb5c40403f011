/*
 * Read-only sequence of GeoPoint4 items that can only be enumerated, holding its own list of the
 * points it was built from.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Routing
{
    internal struct ItemSequence : IEnumerable<GeoPoint4>, IEnumerable
    {
        private readonly List<GeoPoint4> items;

        internal ItemSequence(IReadOnlyList<GeoPoint4> source)
        {
            // ToList copies the items, so later changes to the source list do not show up here.
            items = Enumerable.ToList<GeoPoint4>(source);
        }
        public IEnumerator<GeoPoint4> GetEnumerator()
        {
            return ((IEnumerable<GeoPoint4>)items).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
