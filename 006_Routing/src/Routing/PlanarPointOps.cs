/*
 * Treats any point type as a planar (x, y) pair and builds vector arithmetic, polygon tests, path
 * measures and line geometry on top of it. A subclass supplies only the two conversions,
 * ToCoordinates and FromCoordinates, and every other member reads points through ToCoordinates and
 * builds new points through FromCoordinates. Arithmetic comes in two layers: virtual instance
 * methods on TPoint that convert, then call static helpers on raw tuples. The path methods share
 * the ToCoordinateSequence and ToConsecutivePairs iterators, which read the input lazily. Several
 * public methods enumerate their input more than once, so the sequence must yield the same points
 * each time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    internal abstract partial class PlanarPointOps<TPoint>
    {
        /// <summary>
        /// Maps a point to its planar coordinates; every computation here starts from this mapping,
        /// so its axes decide what "left", "above" and the area sign mean.
        /// </summary>
        protected abstract (double x, double y) ToCoordinates(in TPoint point);

        /// <summary>
        /// Builds a point back from coordinates; each point returned by the geometry methods comes
        /// from here, except the single-point shortcuts in PointAlong and Centroid, which hand back
        /// the input point itself.
        /// </summary>
        protected abstract TPoint FromCoordinates(double x, double y);

        /// <summary>
        /// Lets the static tuple helpers' results be turned straight into points without unpacking.
        /// </summary>
        protected TPoint FromCoordinates(in (double x, double y) coordinates)
        {
            return this.FromCoordinates(coordinates.x, coordinates.y);
        }

        protected virtual TPoint Add(in TPoint first, in TPoint second)
        {
            (double x, double y) firstCoordinates = this.ToCoordinates(in first);
            (double x, double y) secondCoordinates = this.ToCoordinates(in second);
            var sum = PlanarPointOps<TPoint>.Add(in firstCoordinates, in secondCoordinates);
            return this.FromCoordinates(in sum);
        }

        protected static (double x, double y) Add(in (double x, double y) first, in (double x, double y) second)
        {
            return (x: first.x + second.x, y: first.y + second.y);
        }

        /// <summary>
        /// DistanceSquared calls this virtual, so an override also changes what Distance and
        /// DistanceSquared report.
        /// </summary>
        protected virtual TPoint Subtract(in TPoint first, in TPoint second)
        {
            (double x, double y) firstCoordinates = this.ToCoordinates(in first);
            (double x, double y) secondCoordinates = this.ToCoordinates(in second);
            var difference = PlanarPointOps<TPoint>.Subtract(in firstCoordinates, in secondCoordinates);
            return this.FromCoordinates(in difference);
        }

        protected static (double x, double y) Subtract(in (double x, double y) first, in (double x, double y) second)
        {
            return (x: first.x - second.x, y: first.y - second.y);
        }

        protected virtual TPoint Scale(in TPoint point, double factor)
        {
            (double x, double y) coordinates = this.ToCoordinates(in point);
            var scaled = PlanarPointOps<TPoint>.Scale(in coordinates, factor);
            return this.FromCoordinates(in scaled);
        }

        protected static (double x, double y) Scale(in (double x, double y) coordinates, double factor)
        {
            return (x: coordinates.x * factor, y: coordinates.y * factor);
        }

        /// <summary>
        /// Treats the point as a vector from the origin, so (3, 4) gives 5.
        /// </summary>
        public double Length(in TPoint point)
        {
            return Math.Sqrt(this.LengthSquared(in point));
        }

        public double LengthSquared(in TPoint point)
        {
            (double x, double y) coordinates = this.ToCoordinates(in point);
            return PlanarPointOps<TPoint>.LengthSquared(in coordinates);
        }

        public double Distance(in TPoint first, in TPoint second)
        {
            // Arguments are passed in swapped order, but the squared length of the difference is
            // the same either way, so the result is symmetric.
            return Math.Sqrt(this.DistanceSquared(in second, in first));
        }

        public double DistanceSquared(in TPoint first, in TPoint second)
        {
            // Goes through the virtual Subtract on TPoint, not the tuple helper, so the difference
            // is round-tripped through FromCoordinates before being measured.
            TPoint difference = this.Subtract(in second, in first);
            return this.LengthSquared(in difference);
        }

        protected static double LengthSquared(in (double x, double y) coordinates)
        {
            return coordinates.x * coordinates.x + coordinates.y * coordinates.y;
        }

        protected static double Length(in (double x, double y) coordinates)
        {
            return Math.Sqrt(PlanarPointOps<TPoint>.LengthSquared(in coordinates));
        }

        protected IEnumerable<(double x, double y)> ToCoordinateSequence(IEnumerable<TPoint> points)
        {
            foreach (TPoint point in points)
            {
                TPoint current = point;
                yield return this.ToCoordinates(in current);
            }
        }

        /// <summary>
        /// Yields one pair per edge of the open path, so n points give n - 1 pairs and zero or one
        /// point gives none; each point is converted exactly once and reused as the next edge's
        /// start.
        /// </summary>
        protected IEnumerable<((double x, double y) start, (double x, double y) end)> ToConsecutivePairs(IEnumerable<TPoint> points)
        {
            using (IEnumerator<TPoint> enumerator = points.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    yield break;
                }

                TPoint point = enumerator.Current;
                (double x, double y) previous = this.ToCoordinates(in point);
                while (enumerator.MoveNext())
                {
                    (double x, double y) start = previous;
                    point = enumerator.Current;
                    previous = this.ToCoordinates(in point);
                    yield return (start, previous);
                }
            }
        }

        /// <summary>
        /// Returns the z-component of (first - origin) × (second - origin): positive when second
        /// lies counterclockwise of the ray from origin through first. Origin (0,0), first (1,0),
        /// second (0,1) gives 1.
        /// </summary>
        private double CrossProduct(in TPoint origin, in TPoint first, in TPoint second)
        {
            (double x, double y) originCoordinates = this.ToCoordinates(in origin);
            double originX = originCoordinates.x;
            double originY = originCoordinates.y;
            (double x, double y) firstCoordinates = this.ToCoordinates(in first);
            double firstX = firstCoordinates.x;
            double firstY = firstCoordinates.y;
            (double x, double y) secondCoordinates = this.ToCoordinates(in second);
            double secondX = secondCoordinates.x;
            double secondY = secondCoordinates.y;
            double cross = (firstX - originX) * (secondY - originY) - (secondX - originX) * (firstY - originY);
            // Values within ±1e-5 are snapped to exactly 0, so nearly collinear triples count as
            // collinear; 0.000003 returns 0.
            if (cross > 1E-05 || cross < -1E-05)
            {
                return cross;
            }

            return 0.0;
        }

        /// <summary>
        /// Counts signed crossings of the edges with the horizontal line through the point: +1 for
        /// an upward edge with the point strictly to its left, -1 for a downward edge with the
        /// point strictly to its right. The polygon is closed implicitly; an empty polygon gives 0.
        /// </summary>
        private int WindingNumber(in TPoint point, IEnumerable<TPoint> polygon)
        {
            using (IEnumerator<TPoint> enumerator = polygon.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return 0;
                }

                double pointY = this.ToCoordinates(in point).y;
                int winding = 0;
                TPoint previous = enumerator.Current;
                TPoint first = enumerator.Current;
                (double x, double y) firstCoordinates = this.ToCoordinates(in first);
                TPoint current = previous;
                (double x, double y) currentCoordinates = firstCoordinates;
                TPoint start = previous;
                (double x, double y) startCoordinates = firstCoordinates;
                // Uses a do-while so that, after the input runs out, one more pass handles the
                // closing edge from the last point back to the first.
                bool hasNext;
                do
                {
                    hasNext = enumerator.MoveNext();
                    if (hasNext)
                    {
                        previous = current;
                        current = enumerator.Current;
                    }
                    else
                    {
                        // An exact coordinate match means the caller already repeated the first
                        // point at the end, so no extra closing edge is added; a single-point
                        // polygon also ends here with 0.
                        if (currentCoordinates.x == startCoordinates.x && currentCoordinates.y == startCoordinates.y)
                        {
                            return winding;
                        }

                        previous = current;
                        current = start;
                    }

                    (double x, double y) previousCoordinates = currentCoordinates;
                    currentCoordinates = this.ToCoordinates(in current);
                    double previousY = previousCoordinates.y;
                    double currentY = currentCoordinates.y;
                    // Half-open test: upward edges need previousY <= pointY < currentY, downward
                    // ones currentY <= pointY < previousY, so a vertex exactly at pointY is
                    // counted once, not twice. Square (0,0),(2,0),(2,2),(0,2) with point (1,1):
                    // only edge (2,0)->(2,2) counts, cross 2, winding 1.
                    if (previousY <= pointY)
                    {
                        if (currentY > pointY && this.CrossProduct(in previous, in current, in point) > 1E-05)
                        {
                            winding++;
                        }
                    }
                    else if (currentY <= pointY && this.CrossProduct(in previous, in current, in point) < -1E-05)
                    {
                        winding--;
                    }
                }
                while (hasNext);

                return winding;
            }
        }

        public bool IsInsidePolygon(in TPoint point, IEnumerable<TPoint> polygon)
        {
            // Nonzero rule: any winding other than 0 is inside, so regions a self-crossing polygon
            // covers twice are inside too.
            return this.WindingNumber(in point, polygon) != 0;
        }

        /// <summary>
        /// Trapezoid term (x2 - x1)(y2 + y1) for one edge; summed over a closed ring it gives minus
        /// twice the signed shoelace area.
        /// </summary>
        private double EdgeTerm(in TPoint first, in TPoint second)
        {
            (double x, double y) firstCoordinates = this.ToCoordinates(in first);
            double firstX = firstCoordinates.x;
            double firstY = firstCoordinates.y;
            (double x, double y) secondCoordinates = this.ToCoordinates(in second);
            double secondX = secondCoordinates.x;
            double secondY = secondCoordinates.y;
            return (secondX - firstX) * (secondY + firstY);
        }

        /// <summary>
        /// Returns the raw sum, not halved: square (0,0),(2,0),(2,2),(0,2), listed
        /// counterclockwise, gives 0 + 0 - 8 + 0 = -8 for area 4; clockwise order gives +8. Empty
        /// and single-point inputs give 0.
        /// </summary>
        public double PolygonArea(IEnumerable<TPoint> polygon)
        {
            double twiceArea = 0.0;
            using (IEnumerator<TPoint> enumerator = polygon.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    TPoint first;
                    TPoint current = (first = enumerator.Current);
                    while (enumerator.MoveNext())
                    {
                        TPoint previous = current;
                        current = enumerator.Current;
                        twiceArea += this.EdgeTerm(in previous, in current);
                    }

                    // Adds the closing edge; if the input already ends with its first point, this
                    // term is 0 and changes nothing.
                    twiceArea += this.EdgeTerm(in current, in first);
                }
            }

            return twiceArea;
        }

        /// <summary>
        /// The point halfway between the first and the last point.
        /// </summary>
        public TPoint Midpoint(IEnumerable<TPoint> points)
        {
            (double x, double y)? first = null;
            (double x, double y) last = default;
            // Only the first and last points matter; middle points are read but ignored, and a
            // single point is returned as itself through FromCoordinates.
            foreach ((double x, double y) coordinates in this.ToCoordinateSequence(points))
            {
                first ??= coordinates;
                last = coordinates;
            }

            if (first == null)
            {
                throw new ArgumentException("No points", nameof(points));
            }

            var sum = PlanarPointOps<TPoint>.Add(first.Value, in last);
            return this.FromCoordinates(PlanarPointOps<TPoint>.Scale(in sum, 0.5));
        }

        /// <summary>
        /// The length of the open path through the points, with no closing edge.
        /// </summary>
        public double PathLength(IEnumerable<TPoint> points)
        {
            double length = 0.0;
            // Sums Euclidean edge lengths with no closing edge; zero or one point gives 0.
            foreach (var (start, end) in this.ToConsecutivePairs(points))
            {
                length += PlanarPointOps<TPoint>.Length(PlanarPointOps<TPoint>.Subtract(in end, in start));
            }

            return length;
        }

        /// <summary>
        /// The point the given distance along the open path, found on the edge where the distance
        /// runs out. A distance past the end gives the last point; a single point is returned as is.
        /// </summary>
        public TPoint PointAlong(IEnumerable<TPoint> points, double distance)
        {
            (double x, double y)? last = null;
            foreach (var (start, end) in this.ToConsecutivePairs(points))
            {
                var edge = PlanarPointOps<TPoint>.Subtract(in end, in start);
                double edgeLength = PlanarPointOps<TPoint>.Length(in edge);
                // The edgeLength > 0 test skips zero-length edges, avoiding a division by zero.
                // Path (0,0),(3,4),(3,10) at distance 7: the first edge (5) leaves 2, the second
                // edge (6) gives scale 2/6 and the point (3,6). A negative distance extrapolates
                // backwards along the first non-zero edge.
                if (distance <= edgeLength && edgeLength > 0.0)
                {
                    var step = PlanarPointOps<TPoint>.Scale(in edge, distance / edgeLength);
                    return this.FromCoordinates(PlanarPointOps<TPoint>.Add(in start, in step));
                }

                distance -= edgeLength;
                last = end;
            }

            // Reached when the distance exceeds the path length or every edge has zero length; the
            // last point is returned.
            if (last != null)
            {
                return this.FromCoordinates(last.Value);
            }

            // Only a single-point input gets here, which means the input is enumerated a second
            // time and that point is returned unconverted.
            foreach (TPoint point in points)
            {
                return point;
            }

            throw new ArgumentException("No points", nameof(points));
        }

        /// <summary>
        /// Returns the point halfway along the open path, not an area centroid: for example
        /// (0,0),(4,0),(4,4) gives (4,0). Sequences that are not read-only lists always take the
        /// path route, which enumerates them twice.
        /// </summary>
        public TPoint Centroid<T0>(T0 points)
            where T0 : IEnumerable<TPoint>
        {
            if (points is IReadOnlyList<TPoint> readOnlyList)
            {
                if (readOnlyList.Count == 1)
                {
                    return readOnlyList[0];
                }

                // For two points, halfway along the path and the endpoint average coincide, so
                // Midpoint gives the same answer with one pass.
                if (readOnlyList.Count == 2)
                {
                    return this.Midpoint(points);
                }
            }

            return this.PointAlong(points, this.PathLength(points) / 2.0);
        }

        /// <summary>
        /// Intersects the infinite lines through each pair, not the segments, by writing each as
        /// a·x + b·y = c and solving with Cramer's rule. Lines (0,0)-(2,2) and (0,2)-(2,0) give
        /// a1=2, b1=-2, c1=0, a2=-2, b2=-2, c2=-4, determinant -8, and the point (1,1).
        /// </summary>
        public bool TryIntersect((TPoint, TPoint) firstLine, (TPoint, TPoint) secondLine, out TPoint intersection)
        {
            (double x, double y) firstStart = this.ToCoordinates(in firstLine.Item1);
            double x1 = firstStart.x;
            double y1 = firstStart.y;
            (double x, double y) firstEnd = this.ToCoordinates(in firstLine.Item2);
            double x2 = firstEnd.x;
            double y2 = firstEnd.y;
            (double x, double y) secondStart = this.ToCoordinates(in secondLine.Item1);
            double x3 = secondStart.x;
            double y3 = secondStart.y;
            (double x, double y) secondEnd = this.ToCoordinates(in secondLine.Item2);
            double x4 = secondEnd.x;
            double y4 = secondEnd.y;
            double a1 = y2 - y1;
            double b1 = x1 - x2;
            double c1 = a1 * x1 + b1 * y1;
            double a2 = y4 - y3;
            double b2 = x3 - x4;
            double c2 = a2 * x3 + b2 * y3;
            double determinant = a1 * b2 - a2 * b1;
            // Only an exact zero determinant is rejected: parallel or coincident lines, or a pair
            // with identical points. Nearly parallel lines pass and can give very distant points.
            if (determinant == 0.0)
            {
                intersection = default(TPoint);
                return false;
            }

            intersection = this.FromCoordinates((b2 * c1 - b1 * c2) / determinant, (a1 * c2 - a2 * c1) / determinant);
            return true;
        }

        /// <summary>
        /// Same solve as TryIntersect, but on a zero determinant it returns default(TPoint), which
        /// callers cannot tell apart from a real result equal to the default.
        /// </summary>
        public TPoint Intersect((TPoint, TPoint) firstLine, (TPoint, TPoint) secondLine)
        {
            (double x, double y) firstStart = this.ToCoordinates(in firstLine.Item1);
            double x1 = firstStart.x;
            double y1 = firstStart.y;
            (double x, double y) firstEnd = this.ToCoordinates(in firstLine.Item2);
            double x2 = firstEnd.x;
            double y2 = firstEnd.y;
            (double x, double y) secondStart = this.ToCoordinates(in secondLine.Item1);
            double x3 = secondStart.x;
            double y3 = secondStart.y;
            (double x, double y) secondEnd = this.ToCoordinates(in secondLine.Item2);
            double x4 = secondEnd.x;
            double y4 = secondEnd.y;
            double a1 = y2 - y1;
            double b1 = x1 - x2;
            double c1 = a1 * x1 + b1 * y1;
            double a2 = y4 - y3;
            double b2 = x3 - x4;
            double c2 = a2 * x3 + b2 * y3;
            double determinant = a1 * b2 - a2 * b1;
            if (determinant == 0.0)
            {
                return default(TPoint);
            }

            return this.FromCoordinates((b2 * c1 - b1 * c2) / determinant, (a1 * c2 - a2 * c1) / determinant);
        }

        public double DistanceToLine(in TPoint point, in (TPoint, TPoint) line)
        {
            (double x, double y) pointCoordinates = this.ToCoordinates(in point);
            (double x, double y) lineStart = this.ToCoordinates(in line.Item1);
            (double x, double y) lineEnd = this.ToCoordinates(in line.Item2);
            // Perpendicular distance to the infinite line through the two points, as |cross
            // product| / line length: point (0,5) and line (0,0)-(3,0) give 15 / 3 = 5. If both
            // line points coincide, this is 0/0 and yields NaN.
            double numerator = Math.Abs((lineEnd.y - lineStart.y) * pointCoordinates.x - (lineEnd.x - lineStart.x) * pointCoordinates.y + lineEnd.x * lineStart.y - lineEnd.y * lineStart.x);
            double denominator = Math.Sqrt(Math.Pow(lineEnd.y - lineStart.y, 2.0) + Math.Pow(lineEnd.x - lineStart.x, 2.0));
            return numerator / denominator;
        }

        public (TPoint, TPoint) OffsetSegment(double distance, in (TPoint, TPoint) segment)
        {
            (double x, double y) start = this.ToCoordinates(in segment.Item1);
            (double x, double y) end = this.ToCoordinates(in segment.Item2);
            // The normal is the direction end - start rotated 90° counterclockwise, so a positive
            // distance moves the segment to its left when y points up: (0,0)-(2,0) at distance 1
            // becomes (0,1)-(2,1). Both ends shift by the same vector, so the length is kept; a
            // zero-length segment gives NaN coordinates.
            double length = Math.Sqrt(Math.Pow(start.y - end.y, 2.0) + Math.Pow(end.x - start.x, 2.0));
            double normalX = (start.y - end.y) / length;
            double normalY = (end.x - start.x) / length;
            TPoint offsetStart = this.FromCoordinates(start.x + distance * normalX, start.y + distance * normalY);
            TPoint offsetEnd = this.FromCoordinates(end.x + distance * normalX, end.y + distance * normalY);
            return (offsetStart, offsetEnd);
        }
    }
}
