/*
 * Holds a fixed list of data series together with a spatial tile index over them. The constructor
 * copies the source into the list and inserts one handle per cell into the index. Enumeration
 * returns the cells in that copied order. Area queries go through the index instead of scanning
 * the list, and then check each handle's actual bounds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    public class CellCollection : IEnumerable<IDataSeries>
    {
        private readonly List<IDataSeries> cells;
        /// <summary>
        /// The index is built over GeoBox.Full(), so its extent does not depend on the cells it
        /// holds.
        /// </summary>
        private readonly TileIndex<CellHandle> index = new TileIndex<CellHandle>(GeoBox.Full());

        internal CellCollection(IEnumerable<IDataSeries> source)
        {
            // The list copies the source once, so later changes to the source do not show up in
            // enumeration or in the index.
            cells = new List<IDataSeries>(source);
            // Duplicates in the source stay in the list and each one gets its own handle.
            foreach (CellHandle handle in cells.Select(cell => new CellHandle(cell)))
            {
                index.Insert(handle);
            }
        }

        public IEnumerator<IDataSeries> GetEnumerator()
        {
            return cells.GetEnumerator();
        }

        /// <summary>
        /// The index returns candidate cells; the Bounds check on each candidate then removes those
        /// that do not actually overlap the area.
        /// </summary>
        public IEnumerable<IDataSeries> CellsIntersecting(GeoBox area)
        {
            return index.Query(area).Where(handle => handle.Bounds.Intersects(area))
               .Select(handle => handle.Cell);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Wraps a series so that the tile index can store it and query its bounds.
        /// </summary>
        internal class CellHandle : IPageSource, System.IEquatable<CellHandle>
        {
            private IDataSeries cell;

            public CellHandle(IDataSeries series)
            {
                Cell = series;
            }

            public IDataSeries Cell
            {
                get
                {
                    return cell;
                }

                private set
                {
                    cell = value;
                }
            }

            public GeoBox Bounds
            {
                get
                {
                    // Bounds is read from the series' Extent on every access, so a handle reflects
                    // the series' current extent rather than a cached copy.
                    return Cell.Extent.Bounds;
                }
            }

            public bool Equals(CellHandle other)
            {
                // A null argument gives false; otherwise equality is decided by the wrapped
                // series' own Equals.
                if (other != null)
                {
                    return Cell.Equals(other.Cell);
                }

                return false;
            }
        }
    }

}
