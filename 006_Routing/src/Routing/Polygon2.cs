/*
 * Builds a closed polygon of geographic edges from points, curves or a lat/long rectangle, growing
 * a bounding rectangle edge by edge and recording its center longitude once the edges are in
 * place. The two Unwrap methods walk a ring in order, shift each longitude to within 180 degrees
 * of a reference and, where neighbours are still more than 180 degrees apart, insert extra
 * vertices tagged with Phase2 infinities before the current one. They then build the polygon from
 * the result. BuildSegments flattens every edge into HexCoordinates, and AreNear is a degree-space
 * closeness test that AddPoints uses to decide whether a point ring is already closed. Every
 * public constructor chains to the private one, which must run first to set up the empty edge
 * list, empty bounds and lazy segment list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal sealed partial class Polygon2
    {
        /// <summary>
        /// The segment list is produced by PairAdjacentPoints only when Value is first read, not
        /// during construction.
        /// </summary>
        private readonly Lazy<List<RhumbLine>> lazySegments;

        /// <summary>
        /// Edge i runs from its own Start to the Start of edge i+1, with the last edge wrapping to
        /// the first; the curve constructor stores the caller's list itself rather than a copy.
        /// </summary>
        private readonly List<SmoothCurve> edges;

        /// <summary>
        /// Not readonly because Union returns a new rectangle that is assigned back for each edge;
        /// it stays Empty when no edge is added.
        /// </summary>
        private LatLngRect bounds;

        /// <summary>
        /// Read from the finished bounds, so it must be set after the edges are added; it remains 0
        /// when the curve constructor returns early.
        /// </summary>
        private readonly double centerLongitude;

        public Polygon2(IList<GeoCoordinate> points)
            : this()
        {
            AddPoints(points);
            centerLongitude = bounds.Center.Longitude;
        }

        public Polygon2(IList<GeoCoordinate> points, IList<int> corners)
            : this()
        {
            AddTriangles(points, corners);
            centerLongitude = bounds.Center.Longitude;
        }

        public Polygon2(List<SmoothCurve> curves)
            : this()
        {
            edges = curves;
            // Returning here leaves bounds Empty and centerLongitude at the 0 set by the private
            // constructor, while edges still holds the given curves.
            if (!HasBoundaryEdge(edges))
            {
                return;
            }

            int count = edges.Count;
            for (int index = 0; index < count; index += 1)
            {
                // The next edge's start is read first because the same variable is then reused for
                // the current edge, whose sampled bounds up to that start are merged in.
                SmoothCurve edge = edges[index == count - 1 ? 0 : index + 1];
                GeoCoordinate nextStart = edge.Start;
                edge = edges[index];
                LatLngRect edgeBounds = edge.SampleTo(nextStart);
                bounds = bounds.Union(ref edgeBounds);
            }

            centerLongitude = bounds.Center.Longitude;
        }

        private readonly Length3 splitAxis =
            Length3.Minimum;

        private readonly Length3 axis =
            Length3.FromMeters(0.1);

        private Polygon2()
        {
            centerLongitude = 0;
            edges = new List<SmoothCurve>();
            bounds = LatLngRect.Empty;
            lazySegments = new Lazy<List<RhumbLine>>(PairAdjacentPoints);
        }

        private static readonly Length3 Origin =
            Length3.FromMeters(0.01);

        private static readonly Length3 epsilon =
            new Length3(0.001, Length3.LengthUnit.NauticalMile);

        private static readonly Length3 Forward =
            new Length3(0.01, Length3.LengthUnit.NauticalMile);

        private static readonly double MaxExtent = 1e-3;

        private static readonly double SlopeLimit = 5e-1;

        public static Polygon2 FromBounds(LatLngRect rect)
        {
            double center = rect.Center.Longitude;
            // The reference is one full turn away from the center, e.g. center 10 gives 370 and
            // center 200 gives -160.
            double reference = center + (center > 180.0 ? -3.6e2 : 3.6e2);
            return Unwrap(rect.Vertices.ToList(), reference);
        }

        public static Polygon2 Unwrap(IList<SmoothCurve> a,
            double referenceLongitude)
        {
            // The reference is nudged 1e-7 toward zero (a reference of 0 becomes +1e-7), so a
            // longitude exactly 180 degrees away is not treated as further than 180.
            double reference = referenceLongitude > 0.0 ? referenceLongitude - 1e-7 : referenceLongitude + 1e-7;
            var result = new List<SmoothCurve>();

            int count = a.Count;
            for (int i = 0; i < count; i += 1)
            {
                if (!a[i].Start.IsValid)
                {
                    // A start that is not valid aborts the whole unwrap; nothing partial is
                    // returned.
                    throw new ArgumentOutOfRangeException(nameof(a) + " must not contain a stopover segment");
                }

                // Arc curves are copied through without any check for crossing the date
                // line.
                if (!a[i].IsArc)
                {
                    // Previous and next indexes wrap, so the first curve is compared with the last
                    // and the last curve looks ahead to the first.
                    int previous = (i > 0 ? i : count) - 1;
                    int next = i == count - 1 ? 0 : i + 1;

                    double longitude = a[i].Start.Longitude.Degrees;
                    double previousLongitude = a[previous].Start.Longitude.Degrees;
                    GeoCoordinate nextStart = a[next].Start;

                    // A longitude more than 180 from the reference moves one turn, e.g. reference
                    // 0 and -200 gives 160, and 190 gives -170.
                    if (Math.Abs(longitude - reference) > 180.0)
                    {
                        if (longitude > 180.0)
                        {
                            longitude -= 3.6e2;
                        }
                        else
                        {
                            longitude += 3.6e2;
                        }
                    }

                    if (Math.Abs(previousLongitude - reference) > 180.0)
                    {
                        if (previousLongitude > 180.0)
                        {
                            previousLongitude -= 3.6e2;
                        }
                        else
                        {
                            previousLongitude += 3.6e2;
                        }
                    }

                    // After shifting, a gap above 180 degrees still means the edge from the
                    // previous start crosses the seam, so marker vertices are inserted before the
                    // current curve.
                    if (Math.Abs(longitude - previousLongitude) > 180.0)
                    {
                        double latitude = a[i].Start.Latitude.Degrees;
                        double previousLatitude = a[previous].Start.Latitude.Degrees;

                        if (Math.Abs(longitude - previousLongitude) > 270.0)
                        {
                            // Markers lie on the previous-to-current line extended to 1.5 and 2
                            // times its length: previous 170 and current -170 give a gap of 340,
                            // so longitudes -340 and -510.
                            double firstLongitude = previousLongitude + (longitude - previousLongitude) * 1.5;
                            double firstLatitude = previousLatitude + (latitude - previousLatitude) * 1.5;
                            result.Add(new SmoothCurve(GeoCoordinate.Create(firstLatitude,
                                firstLongitude, Phase2.PositiveInfinity), nextStart));
                            double secondLongitude = previousLongitude + (longitude - previousLongitude) * 2.0;
                            double secondLatitude = previousLatitude + (latitude - previousLatitude) * 2.0;
                            result.Add(
                                new SmoothCurve(GeoCoordinate.Create(
                                    secondLatitude,
                                    secondLongitude,
                                    Phase2.NegativeInfinity), nextStart));

                        }
                        else
                        {
                            // For a gap between 180 and 270 one midpoint is used, e.g. previous
                            // 100 and current -100 give longitude 0 and the averaged latitude.
                            double midLongitude = (longitude + previousLongitude) / 2.0;
                            double midLatitude = (latitude + previousLatitude) / 2.0;
                            result.Add(new SmoothCurve(GeoCoordinate.Create(
                                midLatitude,
                                midLongitude,
                                Phase2.PositiveInfinity), nextStart));
                        }
                    }
                }

                // The original curve is always added after any inserted markers, so the input
                // order is kept.
                result.Add(a[i]);
            }

            return new Polygon2(result);
        }

        public static Polygon2 Unwrap(IList<GeoCoordinate> points,
            double referenceLongitude)
        {
            double reference = referenceLongitude > 0.0 ? referenceLongitude - 1e-7 : referenceLongitude + 1e-7;
            var result = new List<GeoCoordinate>();

            int count = points.Count;
            for (int i = 0; i < count; i += 1)
            {
                // Same date-line handling as the curve overload, but with no validity check and no
                // arc exemption; the result goes through AddPoints, which links consecutive points
                // into edges.
                int j = (i > 0 ? i : count) - 1;
                double longitude = points[i].Longitude.Degrees;
                double previousLongitude = points[j].Longitude.Degrees;

                if (Math.Abs(longitude - reference) > 180.0)
                {
                    if (longitude > 180.0)
                    {
                        longitude -= 3.6e2;
                    }
                    else
                    {
                        longitude += 3.6e2;
                    }
                }

                if (Math.Abs(previousLongitude - reference) > 180.0)
                {
                    if (previousLongitude > 180.0)
                    {
                        previousLongitude -= 3.6e2;
                    }
                    else
                    {
                        previousLongitude += 3.6e2;
                    }
                }

                if (Math.Abs(longitude - previousLongitude) > 180.0)
                {
                    double latitude = points[i].Latitude.Degrees;
                    double previousLatitude = points[j].Latitude.Degrees;

                    if (Math.Abs(longitude - previousLongitude) > 270.0)
                    {
                        double firstLongitude = previousLongitude + (longitude - previousLongitude) * 1.5;
                        double firstLatitude = previousLatitude + (latitude - previousLatitude) * 1.5;
                        result.Add(
                            GeoCoordinate.Create(firstLatitude, firstLongitude,
                                Phase2.PositiveInfinity));
                        double secondLongitude = previousLongitude + (longitude - previousLongitude) * 2.0;
                        double secondLatitude = previousLatitude + (latitude - previousLatitude) * 2.0;
                        result.Add(
                            GeoCoordinate.Create(secondLatitude, secondLongitude,
                                Phase2.NegativeInfinity));
                    }
                    else
                    {
                        double midLongitude = (longitude + previousLongitude) / 2.0;
                        double midLatitude = (latitude + previousLatitude) / 2.0;
                        result.Add(GeoCoordinate.Create(midLatitude, midLongitude,
                            Phase2.PositiveInfinity));
                    }
                }

                // The inserted markers come before the original point, so each ends up as its own
                // vertex in the new ring.
                result.Add(points[i]);
            }

            return new Polygon2(result);
        }

        public List<HexCoordinate> BuildSegments(Length3 tolerance)
        {
            int count = edges.Count;
            // Four points per edge is only an initial capacity; AppendFlattened may add more.
            var points = new List<HexCoordinate>(count * 4);

            for (int index = 0; index < count; index += 1)
            {
                // Each pass flattens the previous edge up to the current edge's start, so output
                // begins with the last edge and ends with the second-to-last; no edges gives an
                // empty list.
                int previous = index <= 0 ? count - 1 : index - 1;
                SmoothCurve previousEdge = edges[previous];
                previousEdge.AppendFlattened(ref points, edges[index].Start, tolerance);
            }

            return points;
        }

        public bool AreNear(GeoCoordinate a,
            GeoCoordinate b, Length3 distance)
        {
            if (!a.IsValid || !b.IsValid)
            {
                // If either point is not valid the result is true only when both are not valid.
                return a.IsValid == b.IsValid;
            }

            if (!distance.IsValid)
            {
                return Equals(b);
            }

            if (distance == Length3.NaN)
            {
                return Equals(b);
            }

            // Half of the distance in nautical miles is compared with degree differences, with
            // longitude taken the short way around the date line.
            double radius = Math.Abs(distance.GetValueIn(Length3.LengthUnit.NauticalMile) / 2.0);
            double latitudeDelta = Math.Abs(a.Latitude.Degrees -
                                b.Latitude.Degrees);
            double longitudeDelta = Math.Abs(a.Longitude.Degrees -
                                b.Longitude.Degrees);
            if (longitudeDelta > 180.0)
            {
                // A raw difference of 350 degrees becomes 10, the short way round.
                longitudeDelta = 3.6e2 - longitudeDelta;
            }

            if (latitudeDelta - radius > 90.0)
            {
                return false;
            }

            // Inclusive circle test in degrees: a distance of 0.01 nm gives radius 0.005, and
            // deltas of 0.003 and 0.004 give 0.000009 + 0.000016 = 0.000025, equal to 0.005
            // squared, so true.
            if (MathExtensions.Square(latitudeDelta) + MathExtensions.Square(longitudeDelta) <= MathExtensions.Square(radius))
            {
                return true;
            }

            return false;
        }

        private void AddPoints(IList<GeoCoordinate> points)
        {
            int count = points.Count;
            // When the first and last positions are within the Forward distance, the last one
            // is dropped and the ring is closed through the first point instead.
            if (count > 0 && AreNear(points[0], points[count - 1], Forward))
            {
                count -= 1;
            }

            for (int index = 0; index < count; index += 1)
            {
                GeoCoordinate start = points[index];
                // The final point wraps to the first, so a list that was not already closed still
                // yields a closed ring.
                GeoCoordinate end = points[index == count - 1 ? 0 : index + 1];
                // Each edge's bounds come from the rectangle spanning its two endpoints, unlike
                // the curve constructor, which samples along the edge.
                LatLngRect edgeBounds = new LatLngRect(
                    new HexCoordinate(start), new HexCoordinate(end));
                bounds =
                    bounds.Union(ref edgeBounds);
                edges.Add(new SmoothCurve(start, end));
            }
        }
    }
}
