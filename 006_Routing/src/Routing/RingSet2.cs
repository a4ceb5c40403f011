/*
 * Holds a set of closed rings as one flat list of grid points plus a parallel list of per-ring
 * point counts, so each ring is a contiguous run in points. The AddRing overloads turn bounds
 * corners, grid lists or float lists into grid lists and pass them to AppendRing, which keeps only
 * rings that meet a size threshold. Rings walks the counts to yield read-only slices over the
 * shared list, and ToString formats those slices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing
{
    [Obsolete("Don't use this in new code")]
    internal struct RingSet2
    {
        internal List<GridPoint> points;
        internal List<int> ringSizes;

        /// <summary>
        /// Keeps both lists as given, without copying them, so the length of points should equal
        /// the sum of ringSizes.
        /// </summary>
        internal RingSet2(List<GridPoint> points, List<int> ringSizes)
        {
            this.points = points;
            this.ringSizes = ringSizes;
        }

        internal void AddRing(IntBounds bounds)
        {
            var ring = bounds.Corners;
            AppendRing(ring);
        }

        internal void AddRing(List<GridPoint> ring)
        {
            AppendRing(ring);
        }

        internal void AddRing(List<FloatPoint> ring)
        {
            var gridRing = new List<GridPoint>(ring.Count);
            foreach (var point in ring)
            {
                // Coordinates are rounded with Math.Round's default, which rounds halves to even,
                // and a point equal to the last kept one is skipped. For example, (1.2, 3.4)
                // followed by (0.8, 2.6) both become (1, 3), so only one is kept; only consecutive
                // repeats are dropped.
                var gridPoint = new GridPoint((int)Math.Round(point.X), (int)Math.Round(point.Y));
                if (ListExtensions.HasItems(gridRing))
                {
                    if (ListExtensions.LastItem(gridRing).Equals(gridPoint))
                    {
                        continue;
                    }
                }
                gridRing.Add(gridPoint);
            }
            AppendRing(gridRing);
        }

        private void AppendRing(List<GridPoint> ring)
        {
            // Shorter rings are dropped silently. The first accepted ring's list itself becomes
            // points, so later rings are appended to the caller's list.
            if (ring.Count >= Constants.GetInt(11204))
            {
                if (points == null)
                {
                    points = ring;
                    ringSizes = new List<int> { ring.Count };
                }
                else
                {
                    points.AddRange(ring);
                    ringSizes.Add(ring.Count);
                }
            }
        }

        public IList<GridPoint> Points
        {
            get { return points; }
        }

        [Obsolete("Use Rings instead; this property will be made internal soon")]
        public IList<int> RingSizes
        {
            get { return ringSizes; }
        }

        public IEnumerable<IList<GridPoint>> Rings
        {
            get
            {
                if (points == null)
                {
                    yield break;
                }
                // Each slice starts where the previous one ended: sizes 4 then 3 yield 4 points at
                // start, then 3 points at start+4.
                int start = Constants.GetInt(12600);
                foreach (int size in ringSizes)
                {
                    yield return new ReadOnlySlice<GridPoint>(points, start, size);
                    start += size;
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                if (points != null)
                {
                    return points.Count == Constants.GetInt(11212);
                }
                return Constants.GetInt(11216) != 0;
            }
        }

        public override string ToString()
        {
            // Rings is materialized once so the count header and the per-ring sections are built
            // from the same slices.
            var rings = Rings.ToList();
            var builder = new StringBuilder();
            builder.AppendLine(string.Format(Messages.cb22ceac5c821bd250bc58bcab3f10140(1836), rings.Count));
            int index = Constants.GetInt(11220);
            foreach (var ring in rings)
            {
                builder.AppendLine(string.Format(Messages.cb22ceac5c821bd250bc58bcab3f10140(1859), index));
                index += Constants.GetInt(11224);
                foreach (var point in ring)
                {
                    builder.AppendLine(point.ToString());
                }
            }
            return builder.ToString();
        }
    }
}
