using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Represents a closed polygon of sequential geographic points whose edges are
    /// either straight lines or circular arcs. Edges whose longitudes differ by more
    /// than 180 degrees are treated as wrapping around the globe.
    /// </summary>
    public sealed class SphericalPolygon
    {
        /// <summary>
        /// Built lazily from the vertices as straight great-circle arcs, ignoring arc edges; the
        /// edge list must not change after the first access.
        /// </summary>
        private readonly Lazy<List<GreatCircleArc>> arcs;
        private List<GeoRegion> edges;
        private GeoBox bounds;
        private readonly double centerLongitude;

        public SphericalPolygon(IList<Coordinate3> a) : this()
        {
            Init(a);

            centerLongitude = bounds.Center.LongitudeDegrees;
        }

        public SphericalPolygon(IList<Coordinate3> a, IList<int> b) : this()
        {
            InitWithArcs(a, b);

            centerLongitude = bounds.Center.LongitudeDegrees;
        }

        public SphericalPolygon(List<GeoRegion> a) : this()
        {
            edges = a;

            if (!IsValidRing(edges)) return;

            // The box is built from each edge's actual path to the next edge's start, so arc
            // bulges are included and not just the vertices.
            for (int count = edges.Count, i = 0; i < count; i++)
            {
                GeoRegion next = edges[i == count - 1 ? 0 : i + 1];
                Coordinate3 end = next.Start;

                bounds = bounds.Union(edges[i].BuildPath(end));
            }

            centerLongitude = bounds.Center.LongitudeDegrees;
        }

        private readonly Length2 pointTolerance = Length2.Meter;
        private readonly Length2 vertexTolerance = Length2.FromNullable(2D);

        private SphericalPolygon()
        {
            centerLongitude = 0.0D;
            edges = new List<GeoRegion>();
            bounds = GeoBox.Invalid();
            arcs = new Lazy<List<GreatCircleArc>>(BuildArcs);
        }

        private static readonly Length2 maxEdgeLength = Length2.FromNullable(20D);
        private static readonly Length2 maxRadius = new Length2(200D, Length2.LengthUnit.NauticalMiles);
        private static readonly Length2 duplicateTolerance = new Length2(0.00016666666666666666D, Length2.LengthUnit.NauticalMiles);
        private static readonly double maxLongitudeSpan = 359.99999D;
        private static readonly double maxLatitude = 89.9D;

        public static SphericalPolygon FromBounds(GeoBox a)
        {
            GeoPoint center = a.Center;
            double longitude = center.LongitudeDegrees;
            // The split meridian is the one opposite the box centre, so a box straddling the date
            // line is not cut through its middle.
            double offset = longitude <= 0.0D ? 180D : -180D;
            double split = longitude + offset;

            return SplitEdgesAtMeridian(a.Vertices.ToList(), split);
        }

        public static SphericalPolygon SplitEdgesAtMeridian(IList<GeoRegion> a, double b)
        {
            // b is turned into its antimeridian; the longitudes below are folded into 180 degrees
            // of that line.
            double split = b > 0.0D ? b - 180D : b + 180D;
            int count = a.Count;
            List<GeoRegion> result = new List<GeoRegion>(count);

            for (int i = 0; i < count; i++)
            {
                if (!a[i].Start.IsValid) throw new ArgumentOutOfRangeException(ResourceStrings.GetString(79753));

                if (!a[i].IsArc)
                {
                    int previous = (i > 0 ? i : count) - 1;
                    int next = i == count - 1 ? 0 : i + 1;
                    double longitude = a[i].Start.Longitude.Degrees;
                    double previousLongitude = a[previous].Start.Longitude.Degrees;
                    Coordinate3 nextStart = a[next].Start;

                    if (Math.Abs(longitude - split) > 180D)
                    {
                        if (longitude > 0.0D)
                        {
                            longitude -= 360D;
                        }
                        else
                        {
                            longitude += 360D;
                        }
                    }

                    if (Math.Abs(previousLongitude - split) > 180D)
                    {
                        if (previousLongitude > 0.0D)
                        {
                            previousLongitude -= 360D;
                        }
                        else
                        {
                            previousLongitude += 360D;
                        }
                    }

                    // An edge spanning over 179 degrees is given one midpoint vertex, or two
                    // thirds points when over 359 degrees, so no edge can be read as going the
                    // short way round the other side.
                    if (Math.Abs(longitude - previousLongitude) > 179D)
                    {
                        double latitude = a[i].Start.ClampedLatitude.Degrees;
                        double previousLatitude = a[previous].Start.ClampedLatitude.Degrees;

                        if (Math.Abs(longitude - previousLongitude) > 359D)
                        {
                            double firstLongitude = previousLongitude + (longitude - previousLongitude) * 0.3333D;
                            double firstLatitude = previousLatitude + (latitude - previousLatitude) * 0.3333D;

                            result.Add(new GeoRegion(Coordinate3.FromClampedLatitude(firstLatitude, firstLongitude, Severity2.None), nextStart));

                            double secondLongitude = previousLongitude + (longitude - previousLongitude) * 0.6667D;
                            double secondLatitude = previousLatitude + (latitude - previousLatitude) * 0.6667D;

                            result.Add(new GeoRegion(Coordinate3.FromClampedLatitude(secondLatitude, secondLongitude, Severity2.None), nextStart));
                        }
                        else
                        {
                            double middleLongitude = (longitude + previousLongitude) * 0.5D;
                            double middleLatitude = (latitude + previousLatitude) * 0.5D;

                            result.Add(new GeoRegion(Coordinate3.FromClampedLatitude(middleLatitude, middleLongitude, Severity2.None), nextStart));
                        }
                    }
                }

                result.Add(a[i]);
            }

            return new SphericalPolygon(result);
        }

        public static SphericalPolygon SplitEdgesAtMeridian(IList<Coordinate3> a, double b)
        {
            double split = b > 0.0D ? b - 180D : b + 180D;
            List<Coordinate3> points = new List<Coordinate3>();

            for (int count = a.Count, i = 0; i < count; i++)
            {
                int previous = (i > 0 ? i : count) - 1;
                double longitude = a[i].Longitude.Degrees;
                double previousLongitude = a[previous].Longitude.Degrees;

                if (Math.Abs(longitude - split) > 180.0D)
                {
                    if (longitude > 0.0D)
                    {
                        longitude -= 360.0D;
                    }
                    else
                    {
                        longitude += 360.0D;
                    }
                }

                if (Math.Abs(previousLongitude - split) > 180.0D)
                {
                    if (previousLongitude > 0.0D)
                    {
                        previousLongitude -= 360.0D;
                    }
                    else
                    {
                        previousLongitude += 360.0D;
                    }
                }

                if (Math.Abs(longitude - previousLongitude) > 179.0D)
                {
                    double latitude = a[i].ClampedLatitude.Degrees;
                    double previousLatitude = a[previous].ClampedLatitude.Degrees;

                    if (Math.Abs(longitude - previousLongitude) > 359D)
                    {
                        double firstLongitude = previousLongitude + (longitude - previousLongitude) * 0.3333D;
                        double firstLatitude = previousLatitude + (latitude - previousLatitude) * 0.3333D;

                        points.Add(Coordinate3.FromClampedLatitude(firstLatitude, firstLongitude, Severity2.None));

                        double secondLongitude = previousLongitude + (longitude - previousLongitude) * 0.6667D;
                        double secondLatitude = previousLatitude + (latitude - previousLatitude) * 0.6667D;

                        points.Add(Coordinate3.FromClampedLatitude(secondLatitude, secondLongitude, Severity2.None));
                    }
                    else
                    {
                        double middleLongitude = (longitude + previousLongitude) * 0.5D;
                        double middleLatitude = (latitude + previousLatitude) * 0.5D;

                        points.Add(Coordinate3.FromClampedLatitude(middleLatitude, middleLongitude, Severity2.None));
                    }
                }

                points.Add(a[i]);
            }

            return new SphericalPolygon(points);
        }

        public List<GeoPoint> SampleEdges(Length2 a)
        {
            int count = edges.Count;

            List<GeoPoint> points = new List<GeoPoint>(count * 2);

            for (int i = 0; i < count; i++)
            {
                GeoRegion previous = edges[i <= 0 ? count - 1 : i - 1];

                previous.AddInterpolatedPoints(ref points, edges[i].Start, a);
            }

            return points;
        }

        public bool IsDistinctFrom(Coordinate3 a, Coordinate3 b, Length2 c)
        {
            // Two invalid points are never distinct; an invalid and a valid one always are.
            if (!a.IsValid || !b.IsValid) return a.IsValid != b.IsValid;

            if (!c.IsValid) return !a.Equals(b);

            if (Length2.IsEqual(c, Length2.Zero)) return !a.Equals(b);

            // c is converted to degrees at 60 nautical miles per degree. For example, the
            // duplicate tolerance of 0.0001667 NM becomes about 2.8e-6 degrees.
            double tolerance = Math.Abs(c.ValueIn(Length2.LengthUnit.NauticalMiles) / 60.0D);

            double latitudeDelta = Math.Abs(a.Latitude.Degrees - b.Latitude.Degrees);

            double longitudeDelta = Math.Abs(a.Longitude.Degrees - b.Longitude.Degrees);

            // The longitude gap is taken the short way round, so 179 and -179 differ by 2, not
            // 358.
            if (longitudeDelta > 180.0D) longitudeDelta = 360.0D - longitudeDelta;

            // Quick exit before the squares: a latitude gap alone beyond the tolerance already
            // makes the points distinct.
            if (latitudeDelta - tolerance > 0.0D) return true;

            if (MathExtensions2.Square(latitudeDelta) + MathExtensions2.Square(longitudeDelta) <= MathExtensions2.Square(tolerance)) return false;

            return true;
        }

        /// <summary>
        /// Initializes the edges of the polygon from its vertices.
        /// </summary>
        private void Init(IList<Coordinate3> a)
        {
            int count = a.Count;

            if (count > 0)
            {
                // A closing point that repeats the first, within about 0.3 m (0.0001667 NM), is
                // dropped, so the ring does not get a zero-length edge.
                if (!IsDistinctFrom(a[0], a[count - 1], duplicateTolerance)) --count;
            }

            edges.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                Coordinate3 start = a[i];

                Coordinate3 end = a[i == count - 1 ? 0 : i + 1];

                bounds = bounds.Union(new GeoBox(new GeoPoint(start), new GeoPoint(end)));

                edges.Add(new GeoRegion(start, end));
            }
        }

        /// <summary>
        /// Initializes the edges of the polygon from its vertices, turning the
        /// vertices at the given indices into arc points.
        /// </summary>
        private void InitWithArcs(IList<Coordinate3> a, IList<int> b)
        {
            int count = a.Count;
            if (count > 0)
            {
                if (!IsDistinctFrom(a[0], a[count - 1], duplicateTolerance)) count--;
            }

            // Out-of-range indices are silently ignored, and duplicates collapse in the set.
            HashSet<int> arcIndices = new HashSet<int>(b.Where(index => index >= 0 && index < count));

            for (int i = 0; i < count; i++)
            {
                // An arc vertex creates no edge of its own; the vertex before it builds the arc
                // through it to the vertex after it.
                if (!arcIndices.Contains(i))
                {
                    int j = i == count - 1 ? 0 : i + 1;
                    if (arcIndices.Contains(j))
                    {
                        int k = j == count - 1 ? 0 : j + 1;

                        Coordinate3 start = a[i];

                        Coordinate3 middle = a[j];

                        Coordinate3 end = a[k];

                        Coordinate3 center;
                        bool clockwise;
                        // When no usable centre is found, or the radius would exceed 200 NM, the
                        // three points fall back to two straight edges.
                        if (FindArcCenter(out center, out clockwise, start, middle, end))
                        {
                            edges.Add(new GeoRegion(center, start, end, clockwise));
                            bounds = bounds.Union(edges[edges.Count - 1].BuildPath(end));
                        }
                        else
                        {
                            edges.Add(new GeoRegion(start, middle));
                            bounds = bounds.Union(new GeoPoint(middle).Pages);
                            edges.Add(new GeoRegion(middle, end));
                            bounds = bounds.Union(new GeoPoint(end).Pages);
                        }
                    }
                    else
                    {
                        Coordinate3 end = a[j];
                        edges.Add(new GeoRegion(a[i], end));
                        bounds = bounds.Union(new GeoPoint(end).Pages);
                    }
                }
            }
        }

        public IEnumerable<Coordinate3> Vertices
        {
            get { return edges.Select(edge => edge.Start); }
        }

        public IEnumerable<GeoRegion> Edges
        {
            get { return edges; }
        }

        public GeoBox Bounds
        {
            get { return bounds; }
        }

        public bool HasArcs
        {
            get { return edges.Any(edge => edge.IsArc); }
        }

        public List<GreatCircleArc> Arcs
        {
            get { return arcs.Value; }
        }

        public int SplitByRect(out SphericalPolygon a, out SphericalPolygon b, GeoBox c)
        {
            a = new SphericalPolygon();
            b = new SphericalPolygon();

            GeoBox first, second;
            // Subtract yields 0, 1 or 2 boxes; any other count is an error. Each piece is clipped
            // separately about this polygon's centre longitude.
            int pieces = c.Subtract(out first, out second, bounds);

            double longitude = Bounds.Center.LongitudeDegrees;

            switch (pieces)
            {
                case 0:
                    return 0;
                case 1:
                    // When c lies entirely before the bounds, the polygon itself is returned as
                    // the single piece without clipping.
                    if (c.IsBefore(Bounds))
                    {
                        a = this;
                        return 1;
                    }
                    if (!TryClip(out a, first, longitude)) return 0;
                    return 1;
                case 2:
                    if (TryClip(out a, first, longitude))
                    {
                        if (!TryClip(out b, second, longitude)) return 1;
                        return 2;
                    }
                    if (!TryClip(out a, second, longitude)) return 0;
                    return 1;
                default:
                    throw new ArithmeticException(ResourceStrings.GetString(79860));
            }
        }

        /// <summary>
        /// A ring is only reported as enclosing a pole if no single edge spans 180 degrees or more
        /// of longitude, the whole ring spans under 359.99999 degrees, and it stays within 89.9
        /// degrees of the equator; then the winding sign decides. Fewer than three points always
        /// give false.
        /// </summary>
        public static bool EnclosesPole(List<Coordinate3> a)
        {
            int count = a.Count;
            if (count < 3) return false;

            GeoBox box = default(GeoBox);

            for (int i = 0; i < count; i++)
            {
                int previous = (i > 0 ? i : count) - 1;
                GeoBox edgeBox = new GeoBox(a[previous], a[i]);

                if (edgeBox.LongitudeSpan.Degrees >= 180.0D) return false;

                box = box.Union(edgeBox);
            }

            if (box.LongitudeSpan.Degrees > maxLongitudeSpan) return false;
            if (box.North > maxLatitude) return false;
            if (box.South < -maxLatitude) return false;

            double center = box.Center.LongitudeDegrees;
            // The winding is measured about the meridian opposite the box centre, so the ring does
            // not straddle the unwrap seam.
            double split = center + (center >= 0.0D ? -180.0D : 180.0D);
            return HasPositiveWinding(a, split);
        }

        public bool Contains(Coordinate3 a)
        {
            return LocatePoint(a) != PointLocation.Outside;
        }

        public bool Contains(SphericalEdge a)
        {
            if (!HasArcs) return ContainsEdgeLinear(a);

            return ContainsEdgeRecursive(a);
        }

        private bool ContainsEdgeLinear(SphericalEdge a)
        {
            if (!Bounds.Intersects(a.Bounds)) return false;

            if (Contains(a.Start) || Contains(a.End)) return true;

            return Arcs.Any(arc => arc.IntersectionsWith(a).Any());
        }

        private bool ContainsEdgeRecursive(SphericalEdge a)
        {
            if (!Bounds.Intersects(a.Bounds)) return false;

            if (Contains(a.Start) || Contains(a.End)) return true;

            // Arc polygons have no straight-arc list to test, so long edges are halved until they
            // are under 20 length units and their ends are checked. A crossing between two sampled
            // ends can go undetected.
            if (Length2.IsGreaterThan(a.GetLength(), maxEdgeLength))
            {
                return ContainsEdgeRecursive(a.FirstHalf()) || ContainsEdgeRecursive(a.SecondHalf());
            }

            return false;
        }

        /// <summary>
        /// Ray casting along the point's parallel: crossings are counted separately to the west and
        /// to the east. The point is inside when the east count is odd, and Ambiguous when the two
        /// parities disagree, which happens on boundaries or at degenerate vertices.
        /// </summary>
        public PointLocation LocatePoint(Coordinate3 a)
        {
            if (!a.IsValid || !bounds.Intersects(new GeoPoint(a))) return PointLocation.Outside;

            double latitude = a.Latitude.Degrees;
            double clampedLatitude = a.ClampedLatitude.Degrees;
            double longitude = NormalizeLongitude(a.Longitude.Degrees, centerLongitude);
            int westCrossings = 0;
            int eastCrossings = 0;

            for (int count = edges.Count, m = 0; m < count; m++)
            {
                GeoRegion edge = edges[m];
                Coordinate3 start = edge.Start;

                // A point within 1e-10 degrees of a vertex is reported as OnEdge before any
                // crossing is counted, since a ray through a vertex would be miscounted.
                if (Math.Abs(latitude - start.Latitude.Degrees) < 1e-10)
                {
                    double delta = Math.Abs(longitude - start.Longitude.Degrees);
                    if (delta > 180.0D) delta = 360.0D - delta;

                    if (delta < 1e-10) return PointLocation.OnEdge;
                }

                GeoRegion previous = edges[(m > 0 ? m : count) - 1];

                if (previous.IsArc)
                {
                    double first, second;
                    int hits = IntersectArcWithLatitude(out first, out second, previous.Start, start, previous.Center, latitude, clampedLatitude, centerLongitude, previous.Clockwise);
                    if (hits > 0)
                    {
                        if (hits >= 1)
                        {
                            if (first < longitude) westCrossings++;
                            else eastCrossings++;
                        }
                        if (hits == 2)
                        {
                            if (second < longitude) westCrossings++;
                            else eastCrossings++;
                        }
                    }
                }
                else
                {
                    Coordinate3 previousStart = previous.Start;
                    double previousLatitude = previousStart.ClampedLatitude.Degrees;
                    double startLatitude = start.ClampedLatitude.Degrees;
                    // Using both strict comparisons means an edge with one end exactly on the
                    // parallel counts towards only one side, so a vertex on the ray is not counted
                    // twice.
                    bool crossesAbove = (previousLatitude > clampedLatitude) != (startLatitude > clampedLatitude);
                    bool crossesBelow = (previousLatitude < clampedLatitude) != (startLatitude < clampedLatitude);

                    if (crossesAbove | crossesBelow)
                    {
                        double previousLongitude = NormalizeLongitude(previousStart.Longitude.Degrees, centerLongitude);
                        double startLongitude = NormalizeLongitude(start.Longitude.Degrees, centerLongitude);
                        double latitudeDelta = startLatitude - previousLatitude;
                        // Cross-multiplied form of comparing the edge's crossing longitude with
                        // the point's longitude, which avoids dividing by the latitude delta.
                        // Dividing by a negative delta reverses the inequality, hence the two
                        // branches.
                        double crossing = (clampedLatitude - previousLatitude) * (startLongitude - previousLongitude);
                        double reference = (longitude - previousLongitude) * latitudeDelta;

                        if (latitudeDelta >= 0.0D)
                        {
                            if (crossesAbove && crossing > reference) eastCrossings++;
                            if (crossesBelow && crossing < reference) westCrossings++;
                        }
                        else
                        {
                            if (crossesAbove && crossing < reference) eastCrossings++;
                            if (crossesBelow && crossing > reference) westCrossings++;
                        }
                    }
                }
            }

            // West and east parities agree for any closed ring that the point does not touch; a
            // mismatch means the point sits on an edge.
            if ((westCrossings & 1) != (eastCrossings & 1)) return PointLocation.Ambiguous;

            if ((eastCrossings & 1) == 1) return PointLocation.Inside;

            return PointLocation.Outside;
        }

        public IEnumerable<Coordinate3> GetOverlapPoints(SphericalEdge a)
        {
            List<Coordinate3> points = new List<Coordinate3>();

            foreach (GreatCircleArc arc in Arcs)
            {
                points.AddRange(a.IntersectionsWith((SphericalEdge)arc));
            }

            // Points are ordered by distance from the edge start, so later steps can treat them as
            // successive entries and exits along the edge.
            points.Sort((first, second) => a.ConnectTo(a.Start, first).GetLength().CompareTo(a.ConnectTo(a.Start, second).GetLength()));

            // Removes near-duplicates within one metre. These come from neighbouring arcs that
            // both report a shared vertex.
            for (int i = 1; i < points.Count; i++)
            {
                Coordinate3 previous = points[i - 1];
                if (!previous.IsFartherThan(points[i], pointTolerance))
                {
                    points.RemoveAt(i);
                    i--;
                }
            }

            return points;
        }

        public IEnumerable<CrossingPoint> GetOverlapSegments(SphericalEdge a)
        {
            List<Coordinate3> points = GetOverlapPoints(a).ToList();
            if (!points.Any()) return Enumerable.Empty<CrossingPoint>();

            List<bool> inside = ClassifyIntervals(a, points);

            int index = 1;
            // Consecutive gaps with the same inside state mean the point between them is not a
            // real crossing, so it is dropped together with its state.
            while (index < inside.Count)
            {
                if (inside[index - 1] == inside[index])
                {
                    points.RemoveAt(index);
                    inside.RemoveAt(index);
                    index--;
                }
                index++;
            }

            if (inside.Any())
            {
                List<CrossingPoint> crossings = new List<CrossingPoint>();
                for (int i = 0; i < inside.Count; i++)
                {
                    crossings.Add(new CrossingPoint(points[i], inside[i] ? CrossingDirection.Entering : CrossingDirection.Exiting));
                }
                // The last point's direction is the opposite of the last gap's state, because that
                // gap runs before the point.
                crossings.Add(new CrossingPoint(points.Last(), inside.Last() ? CrossingDirection.Exiting : CrossingDirection.Entering));
                return crossings;
            }

            // A single crossing has no gaps to classify, so its direction is taken from whichever
            // end of the edge lies farther from the crossing.
            Length2 toStart = a.ConnectTo(points[0], a.Start).GetLength();
            Length2 toEnd = a.ConnectTo(points[0], a.End).GetLength();

            CrossingDirection direction;
            if (Length2.IsGreaterThan(toStart, toEnd))
            {
                direction = LocatePoint(a.Start) == PointLocation.Inside ? CrossingDirection.Exiting : CrossingDirection.Entering;
            }
            else
            {
                direction = LocatePoint(a.End) == PointLocation.Inside ? CrossingDirection.Entering : CrossingDirection.Exiting;
            }

            return new List<CrossingPoint> { new CrossingPoint(points[0], direction) };
        }

        /// <summary>
        /// Gives one entry per gap between consecutive sorted crossing points, true when that part
        /// of the edge is inside. When the gap's midpoint is a boundary case, it is tested again at
        /// the quarter point. If that is still a boundary case, the gap is matched to a polygon
        /// edge whose ends lie within 2 metres of the gap's ends, and the shared edge's bearing
        /// decides the result.
        /// </summary>
        private List<bool> ClassifyIntervals(SphericalEdge a, List<Coordinate3> b)
        {
            List<bool> result = new List<bool>();
            int index = 1;
            while (index < b.Count)
            {
                Coordinate3 midpoint = a.MidpointOf(b[index - 1], b[index]);
                PointLocation location = LocatePoint(midpoint);

                // When the quarter point resolves clearly, its state is used for the gap.
                if (IsDefinite(location))
                {
                    Coordinate3 quarter = a.ConnectTo(b[index - 1], midpoint).Midpoint();
                    if (IsDefinite(LocatePoint(quarter)))
                    {
                        int found = -1;
                        for (int m = 0; m < edges.Count; m++)
                        {
                            Coordinate3 edgeStart = edges[m].Start;
                            Coordinate3 edgeEnd = edges[(m + 1) % edges.Count].Start;

                            bool forward = !edgeStart.IsFartherThan(b[index - 1], vertexTolerance) && !edgeEnd.IsFartherThan(b[index], vertexTolerance);
                            bool backward = !edgeStart.IsFartherThan(b[index], vertexTolerance) && !edgeEnd.IsFartherThan(b[index - 1], vertexTolerance);

                            if (forward | backward)
                            {
                                found = m;
                                break;
                            }
                        }

                        if (found == -1)
                        {
                            result.Add(false);
                        }
                        else
                        {
                            Coordinate3 sharedStart = edges[found].Start;
                            Coordinate3 sharedEnd = edges[(found + 1) % edges.Count].Start;

                            result.Add(Angle.GreaterThanOrEqual(new GreatCircleArc(sharedStart, sharedEnd).Bearing, Angle.FromDegrees(180D)));
                        }
                    }
                    else
                    {
                        result.Add(LocatePoint(quarter) == PointLocation.Inside);
                    }
                }
                else
                {
                    result.Add(location == PointLocation.Inside);
                }

                index++;
            }

            return result;
        }

        /// <summary>
        /// Returns true for Ambiguous and OnEdge, meaning a boundary case that needs the finer
        /// checks in ClassifyIntervals, and false for a clear Inside or Outside.
        /// </summary>
        public static bool IsDefinite(PointLocation a)
        {
            switch (a)
            {
                case PointLocation.Ambiguous:
                case PointLocation.OnEdge:
                    return true;
                case PointLocation.Inside:
                case PointLocation.Outside:
                    return false;
            }

            throw new Exception(string.Format(ResourceStrings.GetString(79973), a));
        }

        /// <summary>
        /// Compares rings regardless of starting vertex: finds the other's vertex matching this
        /// one's first vertex, then checks the rest in the same order. Reversed order counts as
        /// distinct.
        /// </summary>
        public bool IsDistinctFrom(SphericalPolygon a, Length2 b)
        {
            List<GeoRegion> own = edges;
            List<GeoRegion> other = a.edges;
            if (other.Count != own.Count) return true;

            for (int count = own.Count, i = 0; i < count; i++)
            {
                Coordinate3 start = other[i].Start;

                if (!start.IsFartherThan(own[0].Start, b))
                {
                    for (int m = 1; m < count; m++)
                    {
                        if (own[m].DiffersFrom(other[(i + m) % count], b)) return true;
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Whether the other polygon lies wholly inside this one, as RouteCollection.ContainsSegment
        /// asks: every vertex inside and no edges crossing.
        /// </summary>
        public bool Contains(SphericalPolygon a)
        {
            return a.Vertices.All(v => Contains(v)) && !HasCrossingEdges(this, a);
        }

        /// <summary>
        /// Two areas that both reach the same pole are taken to overlap without further checks.
        /// </summary>
        public bool Overlaps(SphericalPolygon a)
        {
            if (Bounds.North == 90.0D && a.Bounds.North == 90.0D)
            {
                return true;
            }

            if (Bounds.South == -90.0D && a.Bounds.South == -90.0D)
            {
                return true;
            }

            if (!Bounds.Intersects(a.Bounds)) return false;

            if (HasCrossingEdges(this, a)) return true;

            SphericalPolygon first = this;
            SphericalPolygon second = a;
            int firstCount = first.edges.Count;
            int secondCount = second.edges.Count;
            // Vertices are visited with a shrinking stride, roughly halving, starting near the
            // middle of the ring, so the spread-out samples that most likely settle the answer
            // come first. Each array marks what has already been tested.
            int firstStep = firstCount / 2 + 1;
            int secondStep = secondCount / 2 + 1;
            bool[] firstVisited = new bool[firstCount];
            bool[] secondVisited = new bool[secondCount];
            int firstDone = 0;
            int secondDone = 0;
            bool firstHasOutside = false;
            bool secondHasOutside = false;
            int firstIndex = 0;
            int secondIndex = 0;

            while (true)
            {
                if (!firstVisited[firstIndex])
                {
                    switch (second.LocatePoint(first.edges[firstIndex].Start))
                    {
                        case PointLocation.Inside:
                            return true;
                        case PointLocation.Outside:
                            // Once one polygon has a vertex outside the other and the other has a
                            // vertex outside the first, with no crossing edges found, the two
                            // areas are taken as disjoint.
                            if (secondHasOutside) return false;
                            firstHasOutside = true;
                            break;
                    }
                    firstVisited[firstIndex] = true;
                    firstDone++;
                }

                if (!secondVisited[secondIndex])
                {
                    switch (first.LocatePoint(second.edges[secondIndex].Start))
                    {
                        case PointLocation.Inside:
                            return true;
                        case PointLocation.Outside:
                            if (firstHasOutside) return false;
                            secondHasOutside = true;
                            break;
                    }
                    secondVisited[secondIndex] = true;
                    secondDone++;
                }

                // Every vertex of both polygons tested with none inside, so no overlap is
                // reported.
                if (firstDone == firstCount && secondDone == secondCount) return false;

                firstIndex += firstStep;
                if (firstIndex >= firstCount)
                {
                    firstIndex += firstStep / 2 - firstCount;
                    firstStep = (firstStep + 1) / 2;
                }

                secondIndex += secondStep;
                if (secondIndex >= secondCount)
                {
                    secondIndex += secondStep / 2 - secondCount;
                    secondStep = (secondStep + 1) / 2;
                }
            }
        }

        private bool HasCrossingEdges(SphericalPolygon a, SphericalPolygon b)
        {
            Length2 tolerance = Length2.FromNullable(0.0001D);
            IntersectionEnumerator enumerator = new IntersectionEnumerator(a.edges, a.edges.First().Start, b.edges, b.edges.First().Start);

            for (IntersectionEnumerator.IntersectionPair pair = enumerator.NextPair(); pair != null; pair = enumerator.NextPair())
            {
                if (GeoRegion.Intersects(pair.FirstRegion, pair.FirstEnd, pair.SecondRegion, pair.SecondEnd))
                {
                    // Crossings at shared endpoints, within 0.0001 in Length2's default unit, are
                    // ignored so that polygons that only touch at vertices do not count as
                    // overlapping.
                    if (pair.FirstRegion.Start.IsFartherThan(pair.SecondRegion.Start, tolerance)
                        && pair.FirstEnd.IsFartherThan(pair.SecondRegion.Start, tolerance)
                        && pair.FirstRegion.Start.IsFartherThan(pair.SecondEnd, tolerance)
                        && pair.FirstEnd.IsFartherThan(pair.SecondEnd, tolerance))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool SharesVertex(SphericalPolygon a, SphericalPolygon b)
        {
            return a.edges.Any(edge => b.edges.Any(other => !other.Start.IsFartherThan(edge.Start, Length2.FromNullable(0.01D))));
        }

        /// <summary>
        /// Fits a circle through three points with repeated plane circumcentres. After each fit
        /// every point is moved along its radius by its distance error, and the fit is redone. The
        /// allowed total error loosens from 1 cm to 10 cm to 1 m over the ten iterations.
        /// </summary>
        private bool FindArcCenter(out Coordinate3 a, out bool b, Coordinate3 c, Coordinate3 d, Coordinate3 e)
        {
            b = true;

            GeoBox box = new GeoBox(new GeoPoint(c), new GeoPoint(d));
            box = box.Union(new GeoBox(new GeoPoint(d), new GeoPoint(e)));
            box = box.Union(new GeoBox(new GeoPoint(e), new GeoPoint(c)));

            Coordinate3 center = box.Center.GetResult();
            double referenceLongitude = center.Longitude.Degrees;
            double referenceLatitude = center.Latitude.Degrees;

            Coordinate3 first = c;
            Coordinate3 second = d;
            Coordinate3 third = e;

            for (int iteration = 0; iteration < 10; iteration++)
            {
                if (!TryCircumcenter(out a, ref b, first, second, third, referenceLongitude, referenceLatitude)) return false;

                GreatCircleArc toFirst = new GreatCircleArc(a, c);
                GreatCircleArc toSecond = new GreatCircleArc(a, d);
                GreatCircleArc toThird = new GreatCircleArc(a, e);

                Length2 radius = Length2.Divide(Length2.Add(Length2.Add(toFirst.GetLength(), toSecond.GetLength()), toThird.GetLength()), 3D);

                if (Length2.IsGreaterThan(radius, maxRadius)) return false;

                Length2 firstError = Length2.Subtract(toFirst.GetLength(), radius);
                Length2 secondError = Length2.Subtract(toSecond.GetLength(), radius);
                Length2 thirdError = Length2.Subtract(toThird.GetLength(), radius);

                Length2 tolerance = new Length2(iteration < 4 ? 0.01D : iteration < 7 ? 0.1D : 1D, Length2.LengthUnit.Meters);
                if (Length2.IsLessThan(Length2.Add(Length2.Add(firstError.Abs(), secondError.Abs()), thirdError.Abs()), tolerance)) return true;

                first = new GreatCircleArc(first, toFirst.FinalBearing, firstError).End;
                second = new GreatCircleArc(second, toSecond.FinalBearing, secondError).End;
                third = new GreatCircleArc(third, toThird.FinalBearing, thirdError).End;
            }

            // After ten iterations without converging, the centre is set to the marker value
            // (-200, -200) and false is returned.
            a = Coordinate3.FromAngles(-200D, -200D, Severity2.None);
            return false;
        }

        private static bool TryCircumcenter(out Coordinate3 a, ref bool b, Coordinate3 c, Coordinate3 d, Coordinate3 e, double i, double j)
        {
            a = Coordinate3.FromAngles(-200D, -200D, Severity2.None);

            GreatCircleArc firstChord = new GreatCircleArc(c, d);
            Coordinate3 firstMidpoint = new GreatCircleArc(firstChord.Start, firstChord.Bearing, Length2.Multiply(firstChord.GetLength(), 0.5D)).End;

            GreatCircleArc secondChord = new GreatCircleArc(d, e);
            Coordinate3 secondMidpoint = new GreatCircleArc(secondChord.Start, secondChord.Bearing, Length2.Multiply(secondChord.GetLength(), 0.5D)).End;

            // The points are projected to a flat x/y grid in degrees, relative to the reference
            // longitude and latitude, so the circumcentre is solved as a plane problem.
            double x1 = NormalizeLongitude(c.Longitude.Degrees, i) - i;
            double y1 = c.Latitude.Degrees - j;
            double x2 = NormalizeLongitude(d.Longitude.Degrees, i) - i;
            double y2 = d.Latitude.Degrees - j;
            double x3 = NormalizeLongitude(e.Longitude.Degrees, i) - i;
            double y3 = e.Latitude.Degrees - j;
            double firstMidX = NormalizeLongitude(firstMidpoint.Longitude.Degrees, i) - i;
            double firstMidY = firstMidpoint.Latitude.Degrees - j;
            double secondMidX = NormalizeLongitude(secondMidpoint.Longitude.Degrees, i) - i;
            double secondMidY = secondMidpoint.Latitude.Degrees - j;

            double determinant = (x1 - x2) * (y3 - y2) - (x3 - x2) * (y1 - y2);

            // Collinear points have no circumcentre. Only when two of the points coincide is a
            // chord midpoint used as the centre; otherwise the fit fails.
            if (Math.Abs(determinant) < 1e-10)
            {
                if (Length2.IsLessThan(firstChord.GetLength(), duplicateTolerance))
                {
                    if (Length2.IsLessThan(secondChord.GetLength(), duplicateTolerance)) return false;
                }

                if (Length2.IsLessThan(firstChord.GetLength(), duplicateTolerance))
                {
                    a = secondMidpoint;
                    return true;
                }

                if (Length2.IsLessThan(secondChord.GetLength(), duplicateTolerance))
                {
                    a = firstMidpoint;
                    return true;
                }

                if (Length2.IsLessThan(new GreatCircleArc(c, e).GetLength(), duplicateTolerance))
                {
                    a = firstMidpoint;
                    return true;
                }

                return false;
            }

            double centerX = ((x1 - x2) * (y3 - y2) * firstMidX - (x2 - x3) * (y2 - y1) * secondMidX + (secondMidY - firstMidY) * (y2 - y1) * (y3 - y2)) / determinant;
            double centerY;
            if (Math.Abs(y2 - y1) > Math.Abs(y3 - y2))
            {
                centerY = (x1 - x2) / (y2 - y1) * (centerX - firstMidX) + firstMidY;
            }
            else
            {
                centerY = (x2 - x3) / (y3 - y2) * (centerX - secondMidX) + secondMidY;
            }

            // A centre more than 60 degrees from the reference point is rejected, because the flat
            // projection is not reliable that far out.
            if (Math.Abs(centerX) > 60D || Math.Abs(centerY) > 60D) return false;

            a = Coordinate3.FromAngles(centerY + j, WrapLongitude(centerX + i, i), Severity2.None);
            b = IsClockwiseTurn(x1, y1, x2, y2, x3, y3);
            return true;
        }

        private bool TryClip(out SphericalPolygon a, GeoBox b, double c)
        {
            a = new SphericalPolygon();

            if (!b.Intersects(Bounds)) return false;

            ClipWindow window = default(ClipWindow);
            window.West = (double)b.WestValue / (double)CoordinateEncoding.Scale;
            window.East = (double)b.EastValue / (double)CoordinateEncoding.Scale;
            window.WrappedWest = NormalizeLongitude(window.West, c);
            window.WrappedEast = NormalizeLongitude(window.East, c);
            window.NorthRaw = (double)b.NorthValue / (double)CoordinateEncoding.Scale;
            window.SouthRaw = (double)b.SouthValue / (double)CoordinateEncoding.Scale;
            window.North = b.NorthEast.GetResult().ClampedLatitude.Degrees;
            window.South = b.SouthEast.GetResult().ClampedLatitude.Degrees;
            window.SplitLongitude = c;

            int count = edges.Count;
            List<GeoRegion> clipped = new List<GeoRegion>();
            List<int> flags = new List<int>();

            for (int i = 0; i < count; i++)
            {
                int next = i == count - 1 ? 0 : i + 1;
                GeoRegion edge = edges[i];
                Coordinate3 end = edges[next].Start;
                int flag = ComputeClipFlags(window, edge, end);

                // 3840 is 256 | 512 | 1024 | 2048, the "wholly outside" bits. Two consecutive
                // edges outside the same side are merged into one straight edge, as long as the
                // merged edge spans under 179 degrees of longitude and so cannot be read as going
                // the long way round.
                if (clipped.Count > 0 && (flag & flags.Last() & 3840) != 0)
                {
                    if (LongitudeDistance(clipped.Last().Start, end, c) < 179D)
                    {
                        flags[flags.Count - 1] = ComputeClipFlags(window, clipped.Last(), end);
                        continue;
                    }
                }

                if ((flag & 3840) > 0)
                {
                    clipped.Add(new GeoRegion(edge.Start, end));
                    flags.Add(ComputeClipFlags(window, clipped.Last(), end));
                }
                else
                {
                    clipped.Add(edge);
                    flags.Add(flag);
                }
            }

            // The same merge is applied across the wrap from the last edge to the first, so the
            // ring's closing edge is treated like any other.
            if (clipped.Count > 1 && (flags.First() & flags.Last() & 3840) != 0)
            {
                if (LongitudeDistance(clipped.Last().Start, clipped[1].Start, c) < 179D)
                {
                    clipped[0] = clipped.Last();
                    flags[0] = ComputeClipFlags(window, clipped.First(), clipped[1].Start);
                    clipped.RemoveAt(clipped.Count - 1);
                    flags.RemoveAt(flags.Count - 1);
                }
            }

            if (!IsValidRing(clipped)) return false;

            int anyFlags = 0;
            int allFlags = -1;
            for (int total = clipped.Count, i = 0; i < total; i++)
            {
                anyFlags |= flags[i];
                allFlags &= flags[i];
            }

            // If every edge is outside the same side, the polygon misses the window entirely.
            if ((allFlags & 3840) > 0) return false;

            // No edge touches any side, so the polygon lies wholly inside the window and is
            // returned unchanged.
            if (anyFlags == 0)
            {
                a = this;
                return true;
            }

            ClipToWindow(ref clipped, flags, anyFlags, window);

            if (!IsValidRing(clipped)) return false;

            // The clipped ring is passed through the meridian split so edges that now span more
            // than 179 degrees get extra vertices; the value given is turned back into c when the
            // split meridian is recomputed there.
            a = SplitEdgesAtMeridian(clipped, c > 0.0D ? c - 180D : c + 180D);
            return true;
        }

        private void ClipToWindow(ref List<GeoRegion> a, List<int> b, int c, ClipWindow d)
        {
            if (c == 0) return;

            List<GeoRegion> result = new List<GeoRegion>(2 * a.Count);
            List<int> resultFlags = new List<int>(2 * a.Count);

            for (int side = 0; side < 4; side++)
            {
                // Each side owns two bits in the flag word: the low nibble (1, 2, 4, 8 for north,
                // south, east, west) marks an edge that crosses that side, and the next nibble
                // (256, 512, 1024, 2048) marks an edge wholly outside it. So 257 << 2 is 1028, the
                // east pair.
                int mask = 257 << side;
                if ((c & mask) == 0) continue;

                result.Clear();
                resultFlags.Clear();
                bool pendingClose = false;

                for (int count = a.Count, index = 0; index < count; index++)
                {
                    int next = index == count - 1 ? 0 : index + 1;
                    GeoRegion edge = a[index];
                    int flag = b[index];

                    if ((flag & mask) == 0)
                    {
                        result.Add(edge);
                        resultFlags.Add(flag);
                        continue;
                    }

                    Coordinate3 end = a[next].Start;

                    // An edge wholly beyond this side contributes nothing; dropping it is what
                    // removes the outside part of the ring.
                    if ((flag & mask & 3840) != 0) continue;

                    double startLongitude = NormalizeLongitude(edge.Start.Longitude.Degrees, d.SplitLongitude);
                    double endLongitude = NormalizeLongitude(end.Longitude.Degrees, d.SplitLongitude);
                    double startLatitude = edge.Start.ClampedLatitude.Degrees;
                    double endLatitude = end.ClampedLatitude.Degrees;

                    if (edge.IsArc)
                    {
                        double first = 0.0D;
                        double second = 0.0D;

                        if (side <= 1)
                        {
                            double limit = side == 0 ? d.North : d.South;
                            double rawLimit = side == 0 ? d.NorthRaw : d.SouthRaw;
                            bool startInside = side == 0 ? startLatitude <= limit : startLatitude >= limit;
                            int hits = IntersectArcWithLatitude(out first, out second, edge.Start, end, edge.Center, rawLimit, limit, d.SplitLongitude, edge.Clockwise);

                            if (hits > 0)
                            {
                                Coordinate3 firstPoint = Coordinate3.FromClampedLatitude(limit, WrapLongitude(first, d.SplitLongitude), Severity2.None);

                                if (startInside)
                                {
                                    result.Add(new GeoRegion(edge.Center, edge.Start, firstPoint, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), firstPoint) & ~mask);

                                    if (hits == 1)
                                    {
                                        result.Add(new GeoRegion(firstPoint, end));
                                        resultFlags.Add(ComputeClipFlags(d, result.Last(), end) | mask);
                                        continue;
                                    }

                                    Coordinate3 secondPoint = Coordinate3.FromClampedLatitude(limit, WrapLongitude(second, d.SplitLongitude), Severity2.None);
                                    result.Add(new GeoRegion(firstPoint, secondPoint));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), secondPoint) | mask);
                                    result.Add(new GeoRegion(edge.Center, secondPoint, end, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) & ~mask);
                                    continue;
                                }

                                if (AppendBoundaryPoint(result, resultFlags, mask, firstPoint, d)) pendingClose = true;

                                if (hits == 1)
                                {
                                    result.Add(new GeoRegion(edge.Center, firstPoint, end, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) & ~mask);
                                    continue;
                                }

                                Coordinate3 exitPoint = Coordinate3.FromClampedLatitude(limit, WrapLongitude(second, d.SplitLongitude), Severity2.None);
                                result.Add(new GeoRegion(edge.Center, firstPoint, exitPoint, edge.Clockwise));
                                resultFlags.Add(ComputeClipFlags(d, result.Last(), exitPoint) & ~mask);
                                result.Add(new GeoRegion(exitPoint, end));
                                resultFlags.Add(ComputeClipFlags(d, result.Last(), end) | mask);
                                continue;
                            }

                            if (!startInside) continue;

                            result.Add(edge);
                            resultFlags.Add(flag);
                            continue;
                        }

                        double longitudeLimit = side == 2 ? d.WrappedEast : d.WrappedWest;
                        double rawLongitude = side == 2 ? d.East : d.West;
                        bool startWithin = side == 2 ? startLongitude <= longitudeLimit : startLongitude >= longitudeLimit;
                        int crossings = IntersectArcWithLongitude(out first, out second, edge.Start, end, edge.Center, rawLongitude, longitudeLimit, d.SplitLongitude, edge.Clockwise);

                        if (crossings > 0)
                        {
                            Coordinate3 firstPoint = Coordinate3.FromClampedLatitude(first, rawLongitude, Severity2.None);

                            if (startWithin)
                            {
                                result.Add(new GeoRegion(edge.Center, edge.Start, firstPoint, edge.Clockwise));
                                resultFlags.Add(ComputeClipFlags(d, result.Last(), firstPoint) & ~mask);

                                if (crossings == 1)
                                {
                                    result.Add(new GeoRegion(firstPoint, end));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) | mask);
                                }
                                else
                                {
                                    Coordinate3 secondPoint = Coordinate3.FromClampedLatitude(second, rawLongitude, Severity2.None);
                                    result.Add(new GeoRegion(firstPoint, secondPoint));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), secondPoint) | mask);
                                    result.Add(new GeoRegion(edge.Center, secondPoint, end, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) & ~mask);
                                }
                            }
                            else
                            {
                                if (AppendBoundaryPoint(result, resultFlags, mask, firstPoint, d)) pendingClose = true;

                                if (crossings == 1)
                                {
                                    result.Add(new GeoRegion(edge.Center, firstPoint, end, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) & ~mask);
                                }
                                else
                                {
                                    Coordinate3 secondPoint = Coordinate3.FromClampedLatitude(second, rawLongitude, Severity2.None);
                                    result.Add(new GeoRegion(edge.Center, firstPoint, secondPoint, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), secondPoint) & ~mask);
                                    result.Add(new GeoRegion(secondPoint, end));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) | mask);
                                }
                            }
                        }
                        else if (startWithin)
                        {
                            result.Add(edge);
                            resultFlags.Add(flag);
                        }
                    }
                    else
                    {
                        switch (side)
                        {
                            case 0:
                            {
                                // A horizontal edge that needs clipping never crosses this
                                // parallel, so it is dropped.
                                if (startLatitude == endLatitude) continue;

                                double crossing = endLongitude + (startLongitude - endLongitude) * (d.North - endLatitude) / (startLatitude - endLatitude);
                                Coordinate3 point = Coordinate3.FromClampedLatitude(d.North, WrapLongitude(crossing, d.SplitLongitude), Severity2.None);

                                if (startLatitude <= d.North)
                                {
                                    result.Add(new GeoRegion(edge.Start, point));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), point) & ~mask);
                                    result.Add(new GeoRegion(point, end));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) | mask);
                                    continue;
                                }

                                if (AppendBoundaryPoint(result, resultFlags, mask, point, d)) pendingClose = true;

                                result.Add(new GeoRegion(point, end));
                                resultFlags.Add(ComputeClipFlags(d, result.Last(), end) & ~mask);
                                continue;
                            }
                            case 1:
                            {
                                if (startLatitude == endLatitude) continue;

                                double crossing = endLongitude + (startLongitude - endLongitude) * (d.South - endLatitude) / (startLatitude - endLatitude);
                                Coordinate3 point = Coordinate3.FromClampedLatitude(d.South, WrapLongitude(crossing, d.SplitLongitude), Severity2.None);

                                if (startLatitude >= d.South)
                                {
                                    result.Add(new GeoRegion(edge.Start, point));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), point) & ~mask);
                                    result.Add(new GeoRegion(point, end));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) | mask);
                                    continue;
                                }

                                if (AppendBoundaryPoint(result, resultFlags, mask, point, d)) pendingClose = true;

                                result.Add(new GeoRegion(point, end));
                                resultFlags.Add(ComputeClipFlags(d, result.Last(), end) & ~mask);
                                continue;
                            }
                            case 2:
                            {
                                if (startLongitude == endLongitude) continue;

                                Coordinate3 point = Coordinate3.FromClampedLatitude(endLatitude + (startLatitude - endLatitude) * (d.WrappedEast - endLongitude) / (startLongitude - endLongitude), d.East, Severity2.None);

                                if (startLongitude <= d.WrappedEast)
                                {
                                    result.Add(new GeoRegion(edge.Start, point));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), point) & ~mask);
                                    result.Add(new GeoRegion(point, end));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) | mask);
                                    continue;
                                }

                                if (AppendBoundaryPoint(result, resultFlags, mask, point, d)) pendingClose = true;

                                result.Add(new GeoRegion(point, end));
                                resultFlags.Add(ComputeClipFlags(d, result.Last(), end) & ~mask);
                                continue;
                            }
                            case 3:
                            {
                                if (startLongitude == endLongitude) continue;

                                Coordinate3 point = Coordinate3.FromClampedLatitude(endLatitude + (startLatitude - endLatitude) * (d.WrappedWest - endLongitude) / (startLongitude - endLongitude), d.West, Severity2.None);

                                if (startLongitude >= d.WrappedWest)
                                {
                                    result.Add(new GeoRegion(edge.Start, point));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), point) & ~mask);
                                    result.Add(new GeoRegion(point, end));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) | mask);
                                }
                                else
                                {
                                    if (AppendBoundaryPoint(result, resultFlags, mask, point, d)) pendingClose = true;

                                    result.Add(new GeoRegion(point, end));
                                    resultFlags.Add(ComputeClipFlags(d, result.Last(), end) & ~mask);
                                }
                                continue;
                            }
                            default:
                                continue;
                        }
                    }
                }

                // A ring that re-entered the window from outside must be closed along the boundary
                // back to its first vertex, otherwise the last boundary segment would be missing.
                if (result.Count >= 2 && pendingClose)
                {
                    AppendBoundaryPoint(result, resultFlags, mask, result.First().Start, d);
                }

                // Once a pass leaves fewer than three straight edges and no arc, the whole clip is
                // empty, so the caller's list is replaced and later sides are not tried.
                if (!IsValidRing(result))
                {
                    a = new List<GeoRegion>();
                    return;
                }

                // The lists are swapped rather than copied so the next side clips this side's
                // output while the old buffers are reused for the next result.
                List<GeoRegion> previousEdges = a;
                a = result;
                result = previousEdges;

                List<int> previousFlags = b;
                b = resultFlags;
                resultFlags = previousFlags;
            }
        }

        /// <summary>
        /// Sign of the 2D cross product of the vectors (a,b)-&gt;(c,d) and (a,b)-&gt;(e,i); a
        /// positive sign is treated as a clockwise turn.
        /// </summary>
        private static bool IsClockwiseTurn(double a, double b, double c, double d, double e, double i)
        {
            double firstX = c - a;
            double firstY = d - b;
            double secondX = e - a;
            double secondY = i - b;
            return secondX * firstY - firstX * secondY > 0.0D;
        }

        /// <summary>
        /// Three or more edges form a ring; fewer are accepted only if one is an arc, since a
        /// single arc with a closing edge still bounds an area.
        /// </summary>
        private static bool IsValidRing(List<GeoRegion> a)
        {
            if (a.Count >= 3) return true;

            for (int count = a.Count, i = 0; i < count; i++)
            {
                if (a[i].IsArc) return true;
            }

            return false;
        }

        /// <summary>
        /// Shoelace sum over the vertices with coordinates taken relative to the last vertex to
        /// keep the numbers small; a non-negative sum is the winding sign that EnclosesPole
        /// reports.
        /// </summary>
        private static bool HasPositiveWinding(List<Coordinate3> a, double b)
        {
            int count = a.Count;

            Coordinate3 last = a[count - 1];
            double originX = UnwrapLongitude(last.Longitude.Degrees, b);
            double originY = last.ClampedLatitude.Degrees;
            double sum = 0.0D;
            double previousX = 0.0D;
            double previousY = 0.0D;

            for (int i = 0; i < count; i++)
            {
                Coordinate3 point = a[i];
                double x = UnwrapLongitude(point.Longitude.Degrees, b) - originX;
                double y = point.ClampedLatitude.Degrees - originY;
                sum += x * previousY - y * previousX;
                previousX = x;
                previousY = y;
            }

            return sum >= 0.0D;
        }

        /// <summary>
        /// Same shoelace sum, but each arc edge goes through its centre and adds radius product
        /// times signed sweep, which stands in for the arc's sector area in place of a chord.
        /// </summary>
        private static bool HasPositiveWinding(List<GeoRegion> a, double b)
        {
            int count = a.Count;

            Coordinate3 last = a[count - 1].Start;
            double originX = UnwrapLongitude(last.Longitude.Degrees, b);
            double originY = last.ClampedLatitude.Degrees;
            double sum = 0.0D;
            double previousX = 0.0D;
            double previousY = 0.0D;

            for (int i = 0; i < count; i++)
            {
                Coordinate3 start = a[i].Start;
                double x = UnwrapLongitude(start.Longitude.Degrees, b) - originX;
                double y = start.ClampedLatitude.Degrees - originY;

                GeoRegion previous = a[(i != 0 ? i : count) - 1];
                if (previous.IsArc)
                {
                    Coordinate3 center = previous.Center;
                    double centerX = UnwrapLongitude(center.Longitude.Degrees, b) - originX;
                    double centerY = center.ClampedLatitude.Degrees - originY;
                    sum += centerX * previousY - centerY * previousX;

                    double fromX = previousX - centerX;
                    double fromY = previousY - centerY;
                    double toX = x - centerX;
                    double toY = y - centerY;
                    double fromSquared = MathExtensions2.Square(fromX) + MathExtensions2.Square(fromY);
                    double toSquared = MathExtensions2.Square(toX) + MathExtensions2.Square(toY);
                    double radiusProduct = Math.Sqrt(fromSquared * toSquared);
                    double sweep = Math.Acos(MercatorGeometry.Clamp<double>((fromX * toX + fromY * toY) / radiusProduct, -1.0D, 1.0D));

                    // Acos only returns the smaller angle from 0 to pi; when the arc turns the
                    // other way round the centre, the sweep is the reflex angle 2 pi minus that.
                    if (previous.Clockwise == IsClockwiseTurn(fromX, fromY, 0.0D, 0.0D, toX, toY)) sweep = 6.283185307179586D - sweep;

                    if (!previous.Clockwise) sweep = -sweep;

                    sum += radiusProduct * sweep;
                    previousX = centerX;
                    previousY = centerY;
                }

                sum += x * previousY - y * previousX;
                previousX = x;
                previousY = y;
            }

            return sum >= 0.0D;
        }

        /// <summary>
        /// Unlike NormalizeLongitude, this moves values beyond b to the other side of b, so every
        /// longitude lies on one side of the split meridian b with no 1e-8 offset. For example,
        /// with b = 20, a = 30 becomes -330.
        /// </summary>
        private static double UnwrapLongitude(double a, double b)
        {
            if (b >= 0.0D)
            {
                if (a > b)
                {
                    return a - 360.0D;
                }
            }
            else if (a < b)
            {
                return a + 360.0D;
            }

            return a;
        }

        private bool AppendBoundaryPoint(List<GeoRegion> a, List<int> b, int c, Coordinate3 d, ClipWindow e)
        {
            // An empty result means this is the first boundary point of the pass; true tells the
            // caller that the ring must be closed back to its start at the end.
            if (!a.Any()) return true;

            // Only for the north and south sides: two boundary points more than 179 degrees apart
            // along a parallel get a midpoint vertex, so the joining edge is not taken as the
            // short way round the globe.
            if ((c & 3) > 0 && LongitudeDistance(a.Last().Start, d, e.SplitLongitude) > 179D)
            {
                Coordinate3 lastStart = a.Last().Start;
                double fromLongitude = NormalizeLongitude(lastStart.Longitude.Degrees, e.SplitLongitude);
                double toLongitude = NormalizeLongitude(d.Longitude.Degrees, e.SplitLongitude);
                double middleLongitude = (fromLongitude + toLongitude) / 2D;

                GeoRegion bridge = new GeoRegion(Coordinate3.FromAngles(d.Latitude.Degrees, middleLongitude, Severity2.None), d);
                // The flags of the previous last edge are recomputed because its end is now the
                // bridge start, not d; the bridge itself is given flags 0 and then overwritten
                // below.
                b[b.Count - 1] = ComputeClipFlags(e, a.Last(), bridge.Start) | c;
                a.Add(bridge);
                b.Add(0);
            }

            // The edge before the boundary point is marked as touching this side so that later
            // passes and merges see it as a boundary edge.
            b[b.Count - 1] = ComputeClipFlags(e, a.Last(), d) | c;
            return false;
        }

        private static double LongitudeDistance(Coordinate3 a, Coordinate3 b, double c)
        {
            double first = NormalizeLongitude(a.Longitude.Degrees, c);

            return Math.Abs(NormalizeLongitude(b.Longitude.Degrees, c) - first);
        }

        /// <summary>
        /// Maps a longitude into the 360-degree window centred on b, so comparisons near the date
        /// line are continuous. When b is 0 the input comes back unchanged.
        /// </summary>
        private static double NormalizeLongitude(double a, double b)
        {
            if (b > 0.0D)
            {
                if (a < b - 180D)
                {
                    // The extra 1e-8 past 360 puts a longitude exactly on the split meridian onto
                    // one side only, so it does not coincide with its wrapped twin. For example,
                    // with b = 10, a = -175 maps to 185.00000001.
                    return a + 360.00000001D;
                }
            }
            else if (b < 0.0D && a > b + 180D)
            {
                return a - 360.00000001D;
            }

            return a;
        }

        /// <summary>
        /// Inverse of NormalizeLongitude: brings a value shifted past +/-180 back into range, using
        /// the same 1e-8 offset.
        /// </summary>
        private static double WrapLongitude(double a, double b)
        {
            if (b > 0.0D)
            {
                if (a > 180D)
                {
                    return a - 360.00000001D;
                }
            }
            else if (b < 0.0D && a < -180D)
            {
                return a + 360.00000001D;
            }

            return a;
        }

        /// <summary>
        /// The 1 bit is set when the path's box reaches above North, and 257 when it lies wholly
        /// above North; the other three sides follow the same pattern.
        /// </summary>
        private static int ComputeClipFlags(ClipWindow a, GeoRegion b, Coordinate3 c)
        {
            GeoBox box = b.BuildPath(c);

            double north = box.NorthWest.GetResult().ClampedLatitude.Degrees;
            double south = box.SouthEast.GetResult().ClampedLatitude.Degrees;
            double west = NormalizeLongitude(box.NorthWest.LongitudeDegrees, a.SplitLongitude);
            double east = NormalizeLongitude(box.SouthEast.LongitudeDegrees, a.SplitLongitude);

            int flags = 0;
            if (south > a.North)
            {
                flags |= 257;
            }
            else if (north > a.North)
            {
                flags |= 1;
            }

            if (north < a.South)
            {
                flags |= 514;
            }
            else if (south < a.South)
            {
                flags |= 2;
            }

            if (west > a.WrappedEast)
            {
                flags |= 1028;
            }
            else if (east > a.WrappedEast)
            {
                flags |= 4;
            }

            if (east < a.WrappedWest)
            {
                flags |= 2056;
            }
            else if (west < a.WrappedWest)
            {
                flags |= 8;
            }

            return flags;
        }

        private static bool IsInsideBoundary(ClipWindow a, Coordinate3 b, int c)
        {
            switch (c)
            {
                case 0:
                    return b.ClampedLatitude.Degrees <= a.North;
                case 1:
                    return b.ClampedLatitude.Degrees >= a.South;
                case 2:
                    return NormalizeLongitude(b.Longitude.Degrees, a.SplitLongitude) <= a.WrappedEast;
                case 3:
                    return NormalizeLongitude(b.Longitude.Degrees, a.SplitLongitude) >= a.WrappedWest;
                default:
                    return false;
            }
        }

        private int IntersectArcWithLatitude(out double a, out double b, Coordinate3 c, Coordinate3 d, Coordinate3 e, double i, double j, double l, bool m)
        {
            a = double.NaN;
            b = double.NaN;

            Coordinate3 parallelPoint = Coordinate3.FromAngles(i, 0.0D, Severity2.None);
            Length2 parallelArc = parallelPoint.MeridionalArc();
            Length2 centerArc = e.MeridionalArc();
            Length2 radius = new GreatCircleArc(c, e).GetLength();

            // The parallel misses the circle when the radius is no longer than the meridian
            // distance from the centre to that parallel.
            if (Length2.IsLessThanOrEqual(radius, Length2.Subtract(centerArc, parallelArc).Abs())) return 0;

            double centerLatitude = e.ClampedLatitude.Degrees;
            double centerLongitude = NormalizeLongitude(e.Longitude.Degrees, l);
            Length2 arcOffset = Length2.Subtract(parallelArc, centerArc);
            double latitudeOffset = j - centerLatitude;

            double radiusDegrees;
            // Within 600 m of the centre's latitude the meridian-arc ratio is too unstable, so the
            // radius in degrees is taken from the prime vertical radius.
            if (Length2.IsGreaterThan(arcOffset.Abs(), new Length2(600D, Length2.LengthUnit.Meters)))
            {
                radiusDegrees = Length2.Divide(Length2.Multiply(radius, latitudeOffset), arcOffset);
            }
            else
            {
                radiusDegrees = Length2.Divide(radius, e.ComputePrimeVerticalRadius(Severity2.None));
            }

            // Half the chord where the parallel cuts the circle, by Pythagoras in degrees; used as
            // the first guess that SolveLongitudeOffset refines.
            double halfWidth = Math.Sqrt(Math.Pow(radiusDegrees, 2D) - Math.Pow(latitudeOffset, 2D));

            double? offset = SolveLongitudeOffset(e.Latitude.Degrees, radius, i, j, halfWidth);
            if (!offset.HasValue) return 0;

            Coordinate3 westPoint = Coordinate3.FromClampedLatitude(j, centerLongitude - offset.Value, Severity2.None);
            Coordinate3 eastPoint = Coordinate3.FromClampedLatitude(j, centerLongitude + offset.Value, Severity2.None);

            bool westOnArc = IsWithinArcSweep(e, c, d, m, westPoint);
            bool eastOnArc = IsWithinArcSweep(e, c, d, m, eastPoint);

            if (westOnArc & eastOnArc)
            {
                double startOffset = NormalizeLongitude(c.Longitude.Degrees, l) - centerLongitude;
                double endOffset = NormalizeLongitude(d.Longitude.Degrees, l) - centerLongitude;
                double westOffset = -offset.Value;
                double eastOffset = offset.Value;

                bool westFirst;
                // When both arc ends lie on the same side of the centre, the nearer one decides
                // which crossing comes first along the arc.
                if ((startOffset > 0.0D) == (endOffset > 0.0D))
                {
                    double startLatitudeOffset = c.ClampedLatitude.Degrees - centerLatitude;
                    double endLatitudeOffset = d.ClampedLatitude.Degrees - centerLatitude;
                    double limitOffset = j - centerLatitude;

                    if (Math.Abs(startLatitudeOffset - limitOffset) < Math.Abs(endLatitudeOffset - limitOffset))
                    {
                        westFirst = Math.Abs(startOffset - westOffset) < Math.Abs(startOffset - eastOffset);
                    }
                    else
                    {
                        westFirst = Math.Abs(startOffset - eastOffset) < Math.Abs(startOffset - westOffset);
                    }
                }
                else
                {
                    westFirst = Math.Abs(startOffset - westOffset) < Math.Abs(startOffset - eastOffset);
                }

                if (westFirst)
                {
                    a = westPoint.Longitude.Degrees;
                    b = eastPoint.Longitude.Degrees;
                }
                else
                {
                    a = eastPoint.Longitude.Degrees;
                    b = westPoint.Longitude.Degrees;
                }

                return 2;
            }

            if (westOnArc)
            {
                a = westPoint.Longitude.Degrees;
                return 1;
            }

            if (eastOnArc)
            {
                a = eastPoint.Longitude.Degrees;
                return 1;
            }

            return 0;
        }

        private double? SolveLongitudeOffset(double a, Length2 b, double c, double d, double e)
        {
            Coordinate3 center = Coordinate3.FromAngles(a, 0.0D, Severity2.None);
            Coordinate3 parallelPoint = Coordinate3.FromAngles(c, 0.0D, Severity2.None);
            Length2 primeRadius = parallelPoint.ComputePrimeVerticalRadius(Severity2.Error);
            double offset = e;

            for (int iteration = 0; iteration < 10; iteration++)
            {
                Length2 error = Length2.Subtract(new GreatCircleArc(Coordinate3.FromClampedLatitude(d, offset, Severity2.None), center).GetLength(), b);

                if (Length2.IsLessThan(error.Abs(), new Length2(1D, Length2.LengthUnit.Meters))) return offset;

                double correction = MathExtensions2.ToDegrees(b.Meters * error.Meters / (MathExtensions2.ToRadians(e) * Math.Pow(primeRadius.Meters, 2D)));
                offset -= correction;
                // Each step is kept between half and twice the first guess, so a bad Newton step
                // cannot diverge. Null after ten tries means no crossing is reported.
                offset = MathExtensions2.Clamp(offset, e * 0.5D, e * 2D);
            }

            return null;
        }

        private int IntersectArcWithLongitude(out double a, out double b, Coordinate3 c, Coordinate3 d, Coordinate3 e, double i, double j, double l, bool m)
        {
            a = double.NaN;
            b = double.NaN;

            Length2 radius = new GreatCircleArc(c, e).GetLength();
            double centerLongitude = NormalizeLongitude(e.Longitude.Degrees, l);
            double radiusDegrees = Length2.Divide(radius, e.ComputePrimeVerticalRadius(Severity2.None));
            double longitudeOffset = j - centerLongitude;

            if (radiusDegrees <= Math.Abs(longitudeOffset)) return 0;

            double halfHeight = Math.Sqrt(Math.Pow(radiusDegrees, 2D) - Math.Pow(longitudeOffset, 2D));
            double centerLatitude = e.ClampedLatitude.Degrees;

            double? southLatitude = SolveLatitude(e, radius, i, centerLatitude - halfHeight);
            double? northLatitude = SolveLatitude(e, radius, i, centerLatitude + halfHeight);

            if (!southLatitude.HasValue || !northLatitude.HasValue) return 0;

            Coordinate3 southPoint = Coordinate3.FromClampedLatitude(southLatitude.Value, i, Severity2.None);
            Coordinate3 northPoint = Coordinate3.FromClampedLatitude(northLatitude.Value, i, Severity2.None);

            bool southOnArc = IsWithinArcSweep(e, c, d, m, southPoint);
            bool northOnArc = IsWithinArcSweep(e, c, d, m, northPoint);

            if (southOnArc & northOnArc)
            {
                double startOffset = c.ClampedLatitude.Degrees - centerLatitude;
                double endOffset = d.ClampedLatitude.Degrees - centerLatitude;
                double southOffset = southLatitude.Value - centerLatitude;
                double northOffset = northLatitude.Value - centerLatitude;

                bool southFirst;
                if ((startOffset > 0.0D) == (endOffset > 0.0D))
                {
                    double startLongitudeOffset = NormalizeLongitude(c.Longitude.Degrees, l) - centerLongitude;
                    double endLongitudeOffset = NormalizeLongitude(d.Longitude.Degrees, l) - centerLongitude;

                    if (Math.Abs(startLongitudeOffset - longitudeOffset) < Math.Abs(endLongitudeOffset - longitudeOffset))
                    {
                        southFirst = Math.Abs(startOffset - southOffset) < Math.Abs(startOffset - northOffset);
                    }
                    else
                    {
                        southFirst = Math.Abs(startOffset - northOffset) < Math.Abs(startOffset - southOffset);
                    }
                }
                else
                {
                    southFirst = Math.Abs(startOffset - southOffset) < Math.Abs(startOffset - northOffset);
                }

                if (southFirst)
                {
                    a = southLatitude.Value;
                    b = northLatitude.Value;
                }
                else
                {
                    a = northLatitude.Value;
                    b = southLatitude.Value;
                }

                return 2;
            }

            if (southOnArc)
            {
                a = southLatitude.Value;
                return 1;
            }

            if (northOnArc)
            {
                a = northLatitude.Value;
                return 1;
            }

            return 0;
        }

        private double? SolveLatitude(Coordinate3 a, Length2 b, double c, double d)
        {
            double centerLatitude = a.ClampedLatitude.Degrees;
            Length2 centerArc = a.MeridionalArc();
            bool below = d < centerLatitude;
            double latitude = d;
            // The search is bracketed between the midpoint of the centre and the guess, and the
            // guess pushed out by the same distance again.
            double lower = below ? d + (d - centerLatitude) : (centerLatitude + d) * 0.5D;
            double upper = below ? (centerLatitude + d) * 0.5D : d + (d - centerLatitude);

            for (int iteration = 0; iteration < 10; iteration++)
            {
                Coordinate3 point = Coordinate3.FromClampedLatitude(latitude, c, Severity2.None);
                Length2 error = Length2.Subtract(new GreatCircleArc(point, a).GetLength(), b);

                if (Length2.IsLessThan(error.Abs(), Length2.FromNullable(1D))) return latitude;

                Length2 arcDistance = Length2.Subtract(point.MeridionalArc(), centerArc).Abs();
                double step = Length2.Divide(Length2.Multiply(b, Length2.Divide(error, arcDistance)), point.ComputePrimeVerticalRadius(Severity2.None));

                if (below)
                {
                    latitude += step;
                }
                else
                {
                    latitude -= step;
                }

                latitude = MathExtensions2.Clamp(latitude, lower, upper);
            }

            return null;
        }

        private static bool IsWithinArcSweep(Coordinate3 a, Coordinate3 b, Coordinate3 c, bool d, Coordinate3 e)
        {
            double startBearing = new GreatCircleArc(a, b).Bearing.Degrees;
            double endBearing = new GreatCircleArc(a, c).Bearing.Degrees;
            double pointBearing = new GreatCircleArc(a, e).Bearing.Degrees;

            // Bearings from the centre, measured clockwise; the sweep from start to end wraps
            // through 0 when end is less than start. The result is compared with d so that
            // counter-clockwise arcs flip the test.
            return (endBearing > startBearing
                        ? pointBearing >= startBearing && pointBearing < endBearing
                        : pointBearing >= startBearing || pointBearing < endBearing) == d;
        }

        private List<GreatCircleArc> BuildArcs()
        {
            List<GreatCircleArc> result = new List<GreatCircleArc>();

            for (int count = edges.Count, i = 0; i < count; i++)
            {
                Coordinate3 start = edges[i].Start;
                Coordinate3 end = edges[(i + 1) % count].Start;
                result.Add(new GreatCircleArc(start, end));
            }

            return result;
        }

        public class CrossingPoint : SphericalEdge.IHasPoint
        {
            public CrossingPoint(Coordinate3 a, CrossingDirection b)
            {
                Point = a;
                Type = b;
            }

            public Coordinate3 Point { get; private set; }

            public CrossingDirection Type { get; private set; }
        }

        public enum CrossingDirection
        {
            Entering = 0,
            Exiting = 1,
        }

        private struct ClipWindow
        {
            internal double West;
            internal double East;
            internal double WrappedWest;
            internal double WrappedEast;
            internal double North;
            internal double South;
            internal double NorthRaw;
            internal double SouthRaw;
            internal double SplitLongitude;
        }

        public enum PointLocation
        {
            Ambiguous = 0,
            OnEdge = 1,
            Inside = 2,
            Outside = 3,
        }
    }
}
