/*
 * Models a closed ring of geographic edges, each either straight or a circular arc around a stored
 * centre, and answers containment, overlap and clipping questions about it. The public
 * constructors fill the edge list and grow a bounding box, which point location, edge containment
 * and clipping test first. A lazily built list of great-circle chords between consecutive edge
 * starts serves the edge-intersection queries. Point location casts a ray along the point's
 * latitude and counts crossings west and east, with longitudes normalised around the bounds'
 * central longitude so rings across the antimeridian compare on one scale. Clipping to a box tags
 * each edge with side bit flags and cuts the ring one window side at a time. A cut ring then goes
 * through the meridian split, which inserts vertices into edges spanning more than 179 degrees.
 */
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
        /// Evaluated only on the first read of Arcs, after every constructor has finished filling
        /// edges, and cached from then on. BuildArcs turns each pair of consecutive edge starts
        /// into a great-circle arc.
        /// </summary>
        private readonly Lazy<List<GreatCircleArc>> arcs;
        /// <summary>
        /// Each entry's Start is one vertex. The code always takes an edge's end to be the Start of
        /// the following entry, with the last wrapping to the first, so reordering or removing
        /// entries also changes the neighbouring edges.
        /// </summary>
        private List<GeoRegion> edges;
        /// <summary>
        /// Begins as GeoBox.Invalid() and only grows through Union as edges are added. LocatePoint,
        /// the edge containment tests and TryClip all test against it before looking at individual
        /// edges.
        /// </summary>
        private GeoBox bounds;
        /// <summary>
        /// Reference meridian for NormalizeLongitude in LocatePoint. It stays 0 when the private
        /// constructor is used on its own, and when the edge-list constructor returns early for a
        /// ring that is not valid.
        /// </summary>
        private readonly double centerLongitude;

        /// <summary>
        /// Builds straight edges only. Init must run before the centre is read, because bounds
        /// stays invalid until Init has merged every edge into it.
        /// </summary>
        public SphericalPolygon(IList<Coordinate3> vertices) : this()
        {
            Init(vertices);

            centerLongitude = bounds.Center.LongitudeDegrees;
        }

        /// <summary>
        /// Each index in arcPointIndices names a vertex that becomes the middle point of a
        /// three-point arc, running from the vertex before it to the vertex after it. See
        /// InitWithArcs for indices out of range and for the straight fallback.
        /// </summary>
        public SphericalPolygon(IList<Coordinate3> vertices, IList<int> arcPointIndices) : this()
        {
            InitWithArcs(vertices, arcPointIndices);

            centerLongitude = bounds.Center.LongitudeDegrees;
        }

        /// <summary>
        /// The list is stored by reference, not copied, so later changes by the caller reach this
        /// polygon. Bounds come from each edge's BuildPath box up to the next edge's start, which
        /// also covers arc edges.
        /// </summary>
        public SphericalPolygon(List<GeoRegion> edgeList) : this()
        {
            edges = edgeList;

            // Fewer than three edges with no arc cannot enclose anything. The edges are kept, but
            // bounds stays invalid and centerLongitude stays 0.
            if (!IsValidRing(edges)) return;

            for (int count = edges.Count, i = 0; i < count; i++)
            {
                // The last edge ends at the first edge's start, which closes the ring.
                GeoRegion next = edges[i == count - 1 ? 0 : i + 1];
                Coordinate3 end = next.Start;

                bounds = bounds.Union(edges[i].BuildPath(end));
            }

            centerLongitude = bounds.Center.LongitudeDegrees;
        }

        /// <summary>
        /// Distance below which two sorted overlap points are merged in GetOverlapPoints.
        /// </summary>
        private readonly Length2 pointTolerance = Length2.Meter;
        /// <summary>
        /// Distance within which a pair of overlap points is matched to the two ends of one polygon
        /// edge in ClassifyIntervals.
        /// </summary>
        private readonly Length2 vertexTolerance = Length2.FromNullable(2D);

        /// <summary>
        /// Leaves an empty, invalid polygon. Every public constructor chains here first, so edges
        /// and the lazy Arcs exist before Init, InitWithArcs or the edge list fill them.
        /// SplitByRect and TryClip also use it for out-values that stay empty on failure.
        /// </summary>
        private SphericalPolygon()
        {
            centerLongitude = 0.0D;
            edges = new List<GeoRegion>();
            bounds = GeoBox.Invalid();
            arcs = new Lazy<List<GreatCircleArc>>(BuildArcs);
        }

        /// <summary>
        /// Edges longer than this are halved repeatedly in ContainsEdgeRecursive.
        /// </summary>
        private static readonly Length2 maxEdgeLength = Length2.FromNullable(20D);
        /// <summary>
        /// FindArcCenter gives up when the mean distance from its centre to the three arc points
        /// exceeds this.
        /// </summary>
        private static readonly Length2 maxRadius = new Length2(200D, Length2.LengthUnit.NauticalMiles);
        /// <summary>
        /// Used to drop a closing vertex that repeats the first. TryCircumcenter also uses it to
        /// decide when a chord is too short to define a bisector.
        /// </summary>
        private static readonly Length2 duplicateTolerance = new Length2(0.00016666666666666666D, Length2.LengthUnit.NauticalMiles);
        /// <summary>
        /// EnclosesPole returns false when the union of edge boxes spans more longitude than this.
        /// </summary>
        private static readonly double maxLongitudeSpan = 359.99999D;
        /// <summary>
        /// EnclosesPole also returns false when that union reaches beyond this latitude north or
        /// south.
        /// </summary>
        private static readonly double maxLatitude = 89.9D;

        /// <summary>
        /// Turns a box into a polygon through the meridian split, so long box edges get extra
        /// vertices. The value passed is the meridian opposite the box centre, which
        /// SplitEdgesAtMeridian turns back into the centre. A centre of 30 gives -150 here and 30
        /// there; a centre of -30 gives 150 and -30; a centre of 0 gives 180 and 0.
        /// </summary>
        public static SphericalPolygon FromBounds(GeoBox box)
        {
            GeoPoint center = box.Center;
            double longitude = center.LongitudeDegrees;
            double offset = longitude <= 0.0D ? 180D : -180D;
            double split = longitude + offset;

            return SplitEdgesAtMeridian(box.Vertices.ToList(), split);
        }

        /// <summary>
        /// For each straight edge, the span checked runs from the previous edge's start to this
        /// edge's start. When that span exceeds 179 degrees after folding, one midpoint or two
        /// third-points are inserted ahead of this edge, interpolated linearly in longitude and
        /// clamped latitude. Arc edges and their spans pass through unchanged.
        /// </summary>
        public static SphericalPolygon SplitEdgesAtMeridian(IList<GeoRegion> edges, double meridian)
        {
            // meridian is turned into its antimeridian; the longitudes below are folded into 180 degrees
            // of that line.
            double split = meridian > 0.0D ? meridian - 180D : meridian + 180D;
            int count = edges.Count;
            List<GeoRegion> result = new List<GeoRegion>(count);

            for (int i = 0; i < count; i++)
            {
                // One invalid start aborts the whole split with an exception, and no partial
                // polygon is returned.
                if (!edges[i].Start.IsValid) throw new ArgumentOutOfRangeException(ResourceStrings.GetString(79753));

                if (!edges[i].IsArc)
                {
                    // For the first edge, previous wraps to the last edge, so the closing span is
                    // checked as well.
                    int previous = (i > 0 ? i : count) - 1;
                    int next = i == count - 1 ? 0 : i + 1;
                    double longitude = edges[i].Start.Longitude.Degrees;
                    double previousLongitude = edges[previous].Start.Longitude.Degrees;
                    Coordinate3 nextStart = edges[next].Start;

                    // A longitude more than 180 degrees from split is moved 360 degrees towards
                    // it, so both ends sit in one continuous range around split. With split 30,
                    // -170 becomes 190 and 170 stays, a span of 20. An edge crossing the
                    // antimeridian there therefore gets no extra points.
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

                    // Spans over 179 degrees get one midpoint, and spans over 359 get two points
                    // at one and two thirds, so each piece stays under 180 degrees of folded
                    // longitude. With split 0, longitudes -170 and 170 span 340 and receive one
                    // point at longitude 0 and the mean latitude.
                    if (Math.Abs(longitude - previousLongitude) > 179D)
                    {
                        double latitude = edges[i].Start.ClampedLatitude.Degrees;
                        double previousLatitude = edges[previous].Start.ClampedLatitude.Degrees;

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

                // The original edge follows any points inserted for it, so ring order is kept.
                result.Add(edges[i]);
            }

            // The edge-list constructor computes bounds and centerLongitude for the result.
            return new SphericalPolygon(result);
        }

        /// <summary>
        /// Applies the same insertion rule to a bare vertex list, treating every span as straight.
        /// The result goes through the vertex constructor, so Init may still drop a closing
        /// duplicate.
        /// </summary>
        public static SphericalPolygon SplitEdgesAtMeridian(IList<Coordinate3> vertices, double meridian)
        {
            double split = meridian > 0.0D ? meridian - 180D : meridian + 180D;
            List<Coordinate3> points = new List<Coordinate3>();

            for (int count = vertices.Count, i = 0; i < count; i++)
            {
                int previous = (i > 0 ? i : count) - 1;
                double longitude = vertices[i].Longitude.Degrees;
                double previousLongitude = vertices[previous].Longitude.Degrees;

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
                    double latitude = vertices[i].ClampedLatitude.Degrees;
                    double previousLatitude = vertices[previous].ClampedLatitude.Degrees;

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

                // Each vertex follows the points inserted before it.
                points.Add(vertices[i]);
            }

            return new SphericalPolygon(points);
        }

        /// <summary>
        /// Iterating edge i while asking edge i-1 to interpolate up to edge i's start visits every
        /// edge once, beginning with the last. Tolerance is passed on to AddInterpolatedPoints, and
        /// the list goes by ref, so that method may also replace it.
        /// </summary>
        public List<GeoPoint> SampleEdges(Length2 tolerance)
        {
            int count = edges.Count;

            // The capacity is only a guess of two points per edge; the list grows as needed.
            List<GeoPoint> points = new List<GeoPoint>(count * 2);

            for (int i = 0; i < count; i++)
            {
                GeoRegion previous = edges[i <= 0 ? count - 1 : i - 1];

                previous.AddInterpolatedPoints(ref points, edges[i].Start, tolerance);
            }

            return points;
        }

        /// <summary>
        /// Compares positions in plain degrees after turning tolerance into degrees, without
        /// scaling longitude by latitude. It reads no instance state.
        /// </summary>
        public bool IsDistinctFrom(Coordinate3 a, Coordinate3 b, Length2 tolerance)
        {
            // Two invalid coordinates count as equal, while an invalid one against a valid one
            // counts as distinct.
            if (!a.IsValid || !b.IsValid) return a.IsValid != b.IsValid;

            // An invalid or zero tolerance falls back to exact equality through Equals.
            if (!tolerance.IsValid) return !a.Equals(b);

            if (Length2.IsEqual(tolerance, Length2.Zero)) return !a.Equals(b);

            // tolerance is converted to degrees at 60 nautical miles per degree. For example, the
            // duplicate tolerance of 0.0001667 NM becomes about 2.8e-6 degrees.
            double toleranceDegrees = Math.Abs(tolerance.ValueIn(Length2.LengthUnit.NauticalMiles) / 60.0D);

            double latitudeDelta = Math.Abs(a.Latitude.Degrees - b.Latitude.Degrees);

            double longitudeDelta = Math.Abs(a.Longitude.Degrees - b.Longitude.Degrees);

            // Longitude differences wrap, so 179 and -179 are 2 degrees apart rather than 358.
            if (longitudeDelta > 180.0D) longitudeDelta = 360.0D - longitudeDelta;

            // A latitude difference alone beyond tolerance settles the case without the squared
            // test.
            if (latitudeDelta - toleranceDegrees > 0.0D) return true;

            // Points on or inside the tolerance circle are not distinct. With a tolerance of 0.6
            // NM, or 0.01 degrees, deltas of 0.006 and 0.008 give 0.0001 against 0.0001, which is
            // equal, so this returns false.
            if (MathExtensions2.Square(latitudeDelta) + MathExtensions2.Square(longitudeDelta) <= MathExtensions2.Square(toleranceDegrees)) return false;

            return true;
        }

        /// <summary>
        /// Initializes the edges of the polygon from its vertices.
        /// </summary>
        private void Init(IList<Coordinate3> vertices)
        {
            int count = vertices.Count;

            if (count > 0)
            {
                // A last vertex within duplicateTolerance of the first is ignored, so the ring
                // closes through the index wrap instead of through a zero-length edge.
                if (!IsDistinctFrom(vertices[0], vertices[count - 1], duplicateTolerance)) --count;
            }

            // Exactly one edge is added per kept vertex, so this capacity is final.
            edges.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                Coordinate3 start = vertices[i];

                Coordinate3 end = vertices[i == count - 1 ? 0 : i + 1];

                // Bounds come from each edge's two endpoints, which covers a straight edge.
                bounds = bounds.Union(new GeoBox(new GeoPoint(start), new GeoPoint(end)));

                edges.Add(new GeoRegion(start, end));
            }
        }

        /// <summary>
        /// Initializes the edges of the polygon from its vertices, turning the
        /// vertices at the given indices into arc points.
        /// </summary>
        private void InitWithArcs(IList<Coordinate3> vertices, IList<int> arcPointIndices)
        {
            int count = vertices.Count;
            if (count > 0)
            {
                // Same closing-duplicate rule as Init, applied before the indices are filtered.
                if (!IsDistinctFrom(vertices[0], vertices[count - 1], duplicateTolerance)) count--;
            }

            // Indices outside the kept vertex range are dropped, including the index of a closing
            // duplicate just removed. Repeated indices collapse in the set.
            HashSet<int> arcIndices = new HashSet<int>(arcPointIndices.Where(index => index >= 0 && index < count));

            for (int i = 0; i < count; i++)
            {
                // A vertex marked as an arc point starts no edge of its own; it is consumed as the
                // middle of an arc begun by the vertex before it.
                if (!arcIndices.Contains(i))
                {
                    int j = i == count - 1 ? 0 : i + 1;
                    if (arcIndices.Contains(j))
                    {
                        // k wraps, so an arc point at the last index ends its arc at vertex 0.
                        int k = j == count - 1 ? 0 : j + 1;

                        Coordinate3 start = vertices[i];

                        Coordinate3 middle = vertices[j];

                        Coordinate3 end = vertices[k];

                        Coordinate3 center;
                        bool clockwise;
                        // When a centre is found, the three vertices become one arc edge and its
                        // path box is merged. Otherwise the arc point is kept as an ordinary
                        // vertex with two straight edges.
                        if (FindArcCenter(out center, out clockwise, start, middle, end))
                        {
                            edges.Add(new GeoRegion(center, start, end, clockwise));
                            bounds = bounds.Union(edges[edges.Count - 1].BuildPath(end));
                        }
                        else
                        {
                            edges.Add(new GeoRegion(start, middle));
                            // The straight edges here merge only the points they reach into
                            // bounds.
                            bounds = bounds.Union(new GeoPoint(middle).Bounds);
                            edges.Add(new GeoRegion(middle, end));
                            bounds = bounds.Union(new GeoPoint(end).Bounds);
                        }
                    }
                    else
                    {
                        // Neither this vertex nor the next is an arc point, so a plain straight
                        // edge is added.
                        Coordinate3 end = vertices[j];
                        edges.Add(new GeoRegion(vertices[i], end));
                        bounds = bounds.Union(new GeoPoint(end).Bounds);
                    }
                }
            }
        }

        /// <summary>
        /// Yields one coordinate per edge, the start of each, so arc centres are not included.
        /// </summary>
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

        /// <summary>
        /// Scans the edges on every read.
        /// </summary>
        public bool HasArcs
        {
            get { return edges.Any(edge => edge.IsArc); }
        }

        /// <summary>
        /// Built lazily by BuildArcs as great-circle chords between consecutive edge starts, so arc
        /// edges appear here only as their chords.
        /// </summary>
        public List<GreatCircleArc> Arcs
        {
            get { return arcs.Value; }
        }

        /// <summary>
        /// Asks rect.Subtract for up to two boxes against bounds, clips this polygon to each with
        /// TryClip, and returns how many clips produced a ring. Pieces fill firstPiece before
        /// secondPiece, so when the first box yields nothing, the second box's piece is returned as
        /// firstPiece.
        /// </summary>
        public int SplitByRect(out SphericalPolygon firstPiece, out SphericalPolygon secondPiece, GeoBox rect)
        {
            // Both out-values start as empty polygons, so even a return of 0 leaves neither null.
            firstPiece = new SphericalPolygon();
            secondPiece = new SphericalPolygon();

            GeoBox first, second;
            int pieces = rect.Subtract(out first, out second, bounds);

            // The centre longitude of bounds is the reference meridian for every clip.
            double longitude = Bounds.Center.LongitudeDegrees;

            switch (pieces)
            {
                case 0:
                    return 0;
                case 1:
                    // When rect lies entirely before the bounds, the polygon itself is returned as
                    // the single piece without clipping.
                    if (rect.IsBefore(Bounds))
                    {
                        firstPiece = this;
                        return 1;
                    }
                    if (!TryClip(out firstPiece, first, longitude)) return 0;
                    return 1;
                case 2:
                    if (TryClip(out firstPiece, first, longitude))
                    {
                        if (!TryClip(out secondPiece, second, longitude)) return 1;
                        return 2;
                    }
                    if (!TryClip(out firstPiece, second, longitude)) return 0;
                    return 1;
                default:
                    // Any other count from Subtract is treated as an arithmetic error.
                    throw new ArithmeticException(ResourceStrings.GetString(79860));
            }
        }

        /// <summary>
        /// Rejects fewer than three vertices, any edge whose box spans 180 degrees or more of
        /// longitude, a combined span above maxLongitudeSpan, and latitudes beyond maxLatitude.
        /// Only then is the answer the winding sign from HasPositiveWinding, measured around the
        /// meridian opposite the combined box centre.
        /// </summary>
        public static bool EnclosesPole(List<Coordinate3> vertices)
        {
            int count = vertices.Count;
            if (count < 3) return false;

            GeoBox box = default(GeoBox);

            for (int i = 0; i < count; i++)
            {
                int previous = (i > 0 ? i : count) - 1;
                GeoBox edgeBox = new GeoBox(vertices[previous], vertices[i]);

                if (edgeBox.LongitudeSpan.Degrees >= 180.0D) return false;

                box = box.Union(edgeBox);
            }

            if (box.LongitudeSpan.Degrees > maxLongitudeSpan) return false;
            if (box.North > maxLatitude) return false;
            if (box.South < -maxLatitude) return false;

            double center = box.Center.LongitudeDegrees;
            // A combined centre of 20 gives -160 here, and a centre of -20 gives 160.
            double split = center + (center >= 0.0D ? -180.0D : 180.0D);
            return HasPositiveWinding(vertices, split);
        }

        /// <summary>
        /// Ambiguous and OnEdge results count as contained; only Outside does not.
        /// </summary>
        public bool Contains(Coordinate3 point)
        {
            return LocatePoint(point) != PointLocation.Outside;
        }

        /// <summary>
        /// Without arc edges, the chords from Arcs match the edges, so crossings are tested against
        /// them. With arc edges, the test subdivides the edge and checks endpoints only.
        /// </summary>
        public bool Contains(SphericalEdge edge)
        {
            if (!HasArcs) return ContainsEdgeLinear(edge);

            return ContainsEdgeRecursive(edge);
        }

        /// <summary>
        /// True when the boxes overlap and either an endpoint is not Outside or the edge crosses
        /// any chord. Any stops at the first crossing found.
        /// </summary>
        private bool ContainsEdgeLinear(SphericalEdge edge)
        {
            if (!Bounds.Intersects(edge.Bounds)) return false;

            if (Contains(edge.Start) || Contains(edge.End)) return true;

            return Arcs.Any(arc => arc.IntersectionsWith(edge).Any());
        }

        /// <summary>
        /// Halves the edge until a piece has an endpoint that is not Outside. A piece no longer
        /// than maxEdgeLength counts only through its endpoints, so the edge length bounds the
        /// recursion depth.
        /// </summary>
        private bool ContainsEdgeRecursive(SphericalEdge edge)
        {
            if (!Bounds.Intersects(edge.Bounds)) return false;

            if (Contains(edge.Start) || Contains(edge.End)) return true;

            if (Length2.IsGreaterThan(edge.GetLength(), maxEdgeLength))
            {
                return ContainsEdgeRecursive(edge.FirstHalf()) || ContainsEdgeRecursive(edge.SecondHalf());
            }

            return false;
        }

        /// <summary>
        /// Casts a ray along the point's latitude and counts edge crossings west and east of the
        /// point. Arc edges use arc intersections, and straight edges use linear interpolation in
        /// normalised longitude.
        /// </summary>
        public PointLocation LocatePoint(Coordinate3 point)
        {
            // Invalid points and points outside bounds are Outside without any edge scan.
            if (!point.IsValid || !bounds.Intersects(new GeoPoint(point))) return PointLocation.Outside;

            double latitude = point.Latitude.Degrees;
            double clampedLatitude = point.ClampedLatitude.Degrees;
            // Normalised about centerLongitude, so crossings of rings that straddle the
            // antimeridian compare on one continuous scale.
            double longitude = NormalizeLongitude(point.Longitude.Degrees, centerLongitude);
            int westCrossings = 0;
            int eastCrossings = 0;

            for (int count = edges.Count, m = 0; m < count; m++)
            {
                GeoRegion edge = edges[m];
                Coordinate3 start = edge.Start;

                // A point matching a vertex to within 1e-10 degrees in latitude and in wrapped
                // longitude is OnEdge at once.
                if (Math.Abs(latitude - start.Latitude.Degrees) < 1e-10)
                {
                    double delta = Math.Abs(longitude - start.Longitude.Degrees);
                    if (delta > 180.0D) delta = 360.0D - delta;

                    if (delta < 1e-10) return PointLocation.OnEdge;
                }

                // The edge tested runs from the previous entry's start to this entry's start.
                GeoRegion previous = edges[(m > 0 ? m : count) - 1];

                if (previous.IsArc)
                {
                    double first, second;
                    // Each crossing of the arc with the point's latitude counts west or east,
                    // depending on which side of the point's longitude it falls.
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
                    // Each test is true when exactly one end lies strictly above, or strictly
                    // below, the ray's latitude. A proper crossing passes both tests. An edge with
                    // one end exactly on that latitude passes only one, so it can change one
                    // counter without the other.
                    bool crossesAbove = (previousLatitude > clampedLatitude) != (startLatitude > clampedLatitude);
                    bool crossesBelow = (previousLatitude < clampedLatitude) != (startLatitude < clampedLatitude);

                    if (crossesAbove | crossesBelow)
                    {
                        double previousLongitude = NormalizeLongitude(previousStart.Longitude.Degrees, centerLongitude);
                        double startLongitude = NormalizeLongitude(start.Longitude.Degrees, centerLongitude);
                        double latitudeDelta = startLatitude - previousLatitude;
                        // Comparing crossing with reference avoids dividing by latitudeDelta: for
                        // a northward edge, the edge meets the ray east of the point when crossing
                        // exceeds reference. For an edge from latitude -1 to 1 at longitude 20 and
                        // a point at latitude 0, longitude 10, crossing is 0 and reference is -20,
                        // so eastCrossings rises.
                        double crossing = (clampedLatitude - previousLatitude) * (startLongitude - previousLongitude);
                        double reference = (longitude - previousLongitude) * latitudeDelta;

                        if (latitudeDelta >= 0.0D)
                        {
                            if (crossesAbove && crossing > reference) eastCrossings++;
                            if (crossesBelow && crossing < reference) westCrossings++;
                        }
                        else
                        {
                            // A southward edge has a negative latitudeDelta, which flips both
                            // comparisons.
                            if (crossesAbove && crossing < reference) eastCrossings++;
                            if (crossesBelow && crossing > reference) westCrossings++;
                        }
                    }
                }
            }

            // Differing parities, as an endpoint lying on the ray's latitude can cause, give
            // Ambiguous.
            if ((westCrossings & 1) != (eastCrossings & 1)) return PointLocation.Ambiguous;

            // With matching parity, an odd east count places the point inside.
            if ((eastCrossings & 1) == 1) return PointLocation.Inside;

            return PointLocation.Outside;
        }

        /// <summary>
        /// Collects the edge's intersections with every chord in Arcs, orders them by distance from
        /// the edge start, and drops near-duplicates.
        /// </summary>
        public IEnumerable<Coordinate3> GetOverlapPoints(SphericalEdge edge)
        {
            List<Coordinate3> points = new List<Coordinate3>();

            foreach (GreatCircleArc arc in Arcs)
            {
                points.AddRange(edge.IntersectionsWith((SphericalEdge)arc));
            }

            // Each comparison builds two sub-edges from the edge start to measure distance along
            // the edge, so sorting costs two ConnectTo calls per comparison.
            points.Sort((first, second) => edge.ConnectTo(edge.Start, first).GetLength().CompareTo(edge.ConnectTo(edge.Start, second).GetLength()));

            for (int i = 1; i < points.Count; i++)
            {
                Coordinate3 previous = points[i - 1];
                // A point within pointTolerance of its kept predecessor is removed and the index
                // stepped back, so each survivor is compared with the last kept point. Points at
                // 0, 0.5 and 1.2 metres along the edge keep 0 and 1.2.
                if (!previous.IsFartherThan(points[i], pointTolerance))
                {
                    points.RemoveAt(i);
                    i--;
                }
            }

            return points;
        }

        /// <summary>
        /// Turns the overlap points into Entering and Exiting marks. The gaps between consecutive
        /// points are classified inside or outside, and points between two gaps of the same state
        /// are removed. Each remaining point then gets the direction of the gap that follows it.
        /// </summary>
        public IEnumerable<CrossingPoint> GetOverlapSegments(SphericalEdge edge)
        {
            List<Coordinate3> points = GetOverlapPoints(edge).ToList();
            // No intersections give no crossings.
            if (!points.Any()) return Enumerable.Empty<CrossingPoint>();

            List<bool> inside = ClassifyIntervals(edge, points);

            int index = 1;
            // Gap k lies between points k and k+1, so two neighbouring gaps with the same state
            // share point index. That point is removed together with one of the gaps.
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
                // points always holds one more entry than inside, so the last point closes the
                // last gap and takes the direction opposite to it.
                crossings.Add(new CrossingPoint(points.Last(), inside.Last() ? CrossingDirection.Exiting : CrossingDirection.Entering));
                return crossings;
            }

            // A single point has no gaps, so the edge end farther from it decides the direction.
            // If the start is farther and lies Inside, the edge is Exiting at the point. If the
            // end is farther or equally far and lies Inside, it is Entering.
            Length2 toStart = edge.ConnectTo(points[0], edge.Start).GetLength();
            Length2 toEnd = edge.ConnectTo(points[0], edge.End).GetLength();

            CrossingDirection direction;
            if (Length2.IsGreaterThan(toStart, toEnd))
            {
                direction = LocatePoint(edge.Start) == PointLocation.Inside ? CrossingDirection.Exiting : CrossingDirection.Entering;
            }
            else
            {
                direction = LocatePoint(edge.End) == PointLocation.Inside ? CrossingDirection.Entering : CrossingDirection.Exiting;
            }

            return new List<CrossingPoint> { new CrossingPoint(points[0], direction) };
        }

        /// <summary>
        /// Returns one flag per gap between consecutive points, true for inside, judged first at
        /// the gap's midpoint along the edge.
        /// </summary>
        private List<bool> ClassifyIntervals(SphericalEdge edge, List<Coordinate3> points)
        {
            List<bool> result = new List<bool>();
            int index = 1;
            while (index < points.Count)
            {
                // The midpoint is measured along the edge between the two points, not along a
                // polygon side.
                Coordinate3 midpoint = edge.MidpointOf(points[index - 1], points[index]);
                PointLocation location = LocatePoint(midpoint);

                // When the quarter point resolves clearly, its state is used for the gap.
                if (IsDefinite(location))
                {
                    // The quarter point lies halfway from the earlier point to the midpoint.
                    Coordinate3 quarter = edge.ConnectTo(points[index - 1], midpoint).Midpoint();
                    if (IsDefinite(LocatePoint(quarter)))
                    {
                        // Searches for a polygon edge whose two ends match the gap's two points
                        // within vertexTolerance, in either order; the first match wins.
                        int found = -1;
                        for (int m = 0; m < edges.Count; m++)
                        {
                            Coordinate3 edgeStart = edges[m].Start;
                            Coordinate3 edgeEnd = edges[(m + 1) % edges.Count].Start;

                            bool forward = !edgeStart.IsFartherThan(points[index - 1], vertexTolerance) && !edgeEnd.IsFartherThan(points[index], vertexTolerance);
                            bool backward = !edgeStart.IsFartherThan(points[index], vertexTolerance) && !edgeEnd.IsFartherThan(points[index - 1], vertexTolerance);

                            if (forward | backward)
                            {
                                found = m;
                                break;
                            }
                        }

                        // Without a matching polygon edge, the gap counts as outside.
                        if (found == -1)
                        {
                            result.Add(false);
                        }
                        else
                        {
                            Coordinate3 sharedStart = edges[found].Start;
                            Coordinate3 sharedEnd = edges[(found + 1) % edges.Count].Start;

                            // With a matching edge, the gap counts as inside when the chord
                            // bearing from that edge's start to its end is 180 degrees or more.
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
        /// Returns true for Ambiguous and OnEdge and false for Inside and Outside. Any other value
        /// raises an exception with a formatted resource message.
        /// </summary>
        public static bool IsDefinite(PointLocation location)
        {
            switch (location)
            {
                case PointLocation.Ambiguous:
                case PointLocation.OnEdge:
                    return true;
                case PointLocation.Inside:
                case PointLocation.Outside:
                    return false;
            }

            throw new Exception(string.Format(ResourceStrings.GetString(79973), location));
        }

        /// <summary>
        /// Different edge counts are always distinct. Otherwise, the first edge of the other ring
        /// whose start lies within tolerance of this ring's first start sets the alignment. The
        /// remaining edges are then compared in the same direction, with wrapping, through
        /// DiffersFrom, and only that first alignment is tried.
        /// </summary>
        public bool IsDistinctFrom(SphericalPolygon polygon, Length2 tolerance)
        {
            List<GeoRegion> own = edges;
            List<GeoRegion> other = polygon.edges;
            if (other.Count != own.Count) return true;

            for (int count = own.Count, i = 0; i < count; i++)
            {
                Coordinate3 start = other[i].Start;

                if (!start.IsFartherThan(own[0].Start, tolerance))
                {
                    for (int m = 1; m < count; m++)
                    {
                        if (own[m].DiffersFrom(other[(i + m) % count], tolerance)) return true;
                    }
                    return false;
                }
            }

            // No start near this ring's first start means the rings are distinct.
            return true;
        }

        /// <summary>
        /// Whether the other polygon lies wholly inside this one, as RouteCollection.ContainsSegment
        /// asks: every vertex inside and no edges crossing.
        /// </summary>
        public bool Contains(SphericalPolygon polygon)
        {
            // All stops at the first vertex found Outside, so HasCrossingEdges runs only when
            // every vertex of the other ring is inside or on this one.
            return polygon.Vertices.All(v => Contains(v)) && !HasCrossingEdges(this, polygon);
        }

        public bool Overlaps(SphericalPolygon polygon)
        {
            // Two rings whose bounds both reach the same pole are reported as overlapping without
            // further tests.
            if (Bounds.North == 90.0D && polygon.Bounds.North == 90.0D)
            {
                return true;
            }

            if (Bounds.South == -90.0D && polygon.Bounds.South == -90.0D)
            {
                return true;
            }

            if (!Bounds.Intersects(polygon.Bounds)) return false;

            // Without crossing edges, the answer comes from sampling vertices of each ring against
            // the other.
            if (HasCrossingEdges(this, polygon)) return true;

            SphericalPolygon first = this;
            SphericalPolygon second = polygon;
            int firstCount = first.edges.Count;
            int secondCount = second.edges.Count;
            // Steps start near half the count and halve each time the index wraps, which spreads
            // the early samples across the ring. For five vertices, new vertices are visited in
            // the order 0, 3, 2, 4, 1, and once the step is 1 every index is reached.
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
                    // An Inside vertex settles overlap. An Outside vertex on one ring after one on
                    // the other ring settles no overlap. Ambiguous and OnEdge only mark the vertex
                    // as visited.
                    switch (second.LocatePoint(first.edges[firstIndex].Start))
                    {
                        case PointLocation.Inside:
                            return true;
                        case PointLocation.Outside:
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

                // Once all vertices are seen without a decisive result, the rings count as not
                // overlapping.
                if (firstDone == firstCount && secondDone == secondCount) return false;

                firstIndex += firstStep;
                if (firstIndex >= firstCount)
                {
                    // On wrapping, the index moves back by the count and forward by half the step,
                    // and then the step is halved, rounding up. With a count of 5 and step 3,
                    // index 6 becomes 2 and the step becomes 2.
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

        /// <summary>
        /// Walks the candidate edge pairs from IntersectionEnumerator and reports the first pair
        /// that intersects away from its endpoints. A pair with any two ends within the small
        /// tolerance of each other, as at a shared vertex, is not counted.
        /// </summary>
        private bool HasCrossingEdges(SphericalPolygon a, SphericalPolygon b)
        {
            Length2 tolerance = Length2.FromNullable(0.0001D);
            IntersectionEnumerator enumerator = new IntersectionEnumerator(a.edges, a.edges.First().Start, b.edges, b.edges.First().Start);

            for (IntersectionEnumerator.IntersectionPair pair = enumerator.NextPair(); pair != null; pair = enumerator.NextPair())
            {
                if (GeoRegion.Intersects(pair.FirstRegion, pair.FirstEnd, pair.SecondRegion, pair.SecondEnd))
                {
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
        /// Finds the centre of a circle through three points by repeated planar circumcentres. Each
        /// pass measures great-circle distances from the candidate centre to the three original
        /// points and takes their mean as the radius. It accepts once the summed deviation falls
        /// below a tolerance that widens with the pass: 0.01 m for passes 0 to 3, 0.1 m for 4 to 6,
        /// and 1 m for 7 to 9.
        /// </summary>
        private bool FindArcCenter(out Coordinate3 arcCenter, out bool clockwise, Coordinate3 start, Coordinate3 middle, Coordinate3 end)
        {
            clockwise = true;

            GeoBox box = new GeoBox(new GeoPoint(start), new GeoPoint(middle));
            box = box.Union(new GeoBox(new GeoPoint(middle), new GeoPoint(end)));
            box = box.Union(new GeoBox(new GeoPoint(end), new GeoPoint(start)));

            // The centre of the box around all three points is the reference for the local degree
            // plane in every pass.
            Coordinate3 center = box.Center.ToCoordinate3();
            double referenceLongitude = center.Longitude.Degrees;
            double referenceLatitude = center.Latitude.Degrees;

            Coordinate3 first = start;
            Coordinate3 second = middle;
            Coordinate3 third = end;

            for (int iteration = 0; iteration < 10; iteration++)
            {
                // A failed circumcentre ends the search.
                if (!TryCircumcenter(out arcCenter, ref clockwise, first, second, third, referenceLongitude, referenceLatitude)) return false;

                GreatCircleArc toFirst = new GreatCircleArc(arcCenter, start);
                GreatCircleArc toSecond = new GreatCircleArc(arcCenter, middle);
                GreatCircleArc toThird = new GreatCircleArc(arcCenter, end);

                Length2 radius = Length2.Divide(Length2.Add(Length2.Add(toFirst.GetLength(), toSecond.GetLength()), toThird.GetLength()), 3D);

                // Circles wider than maxRadius are rejected.
                if (Length2.IsGreaterThan(radius, maxRadius)) return false;

                Length2 firstError = Length2.Subtract(toFirst.GetLength(), radius);
                Length2 secondError = Length2.Subtract(toSecond.GetLength(), radius);
                Length2 thirdError = Length2.Subtract(toThird.GetLength(), radius);

                Length2 tolerance = new Length2(iteration < 4 ? 0.01D : iteration < 7 ? 0.1D : 1D, Length2.LengthUnit.Meters);
                if (Length2.IsLessThan(Length2.Add(Length2.Add(firstError.Abs(), secondError.Abs()), thirdError.Abs()), tolerance)) return true;

                // Each working point is moved from itself by its signed error, along the final
                // bearing of the line from the centre to its original point. The next pass uses
                // the moved points but still measures against the originals.
                first = new GreatCircleArc(first, toFirst.FinalBearing, firstError).End;
                second = new GreatCircleArc(second, toSecond.FinalBearing, secondError).End;
                third = new GreatCircleArc(third, toThird.FinalBearing, thirdError).End;
            }

            // After ten passes without convergence, the centre is set to a -200, -200 coordinate
            // and false is returned; callers read the centre only on success.
            arcCenter = Coordinate3.FromAngles(-200D, -200D, Severity2.None);
            return false;
        }

        /// <summary>
        /// Computes a circumcentre in a flat plane of degrees relative to the reference point, by
        /// intersecting the perpendicular bisectors of the chords first–second and second–third.
        /// Chord midpoints are found on the sphere by going half the chord length along the chord's
        /// bearing.
        /// </summary>
        private static bool TryCircumcenter(out Coordinate3 center, ref bool clockwise, Coordinate3 first, Coordinate3 second, Coordinate3 third, double referenceLongitude, double referenceLatitude)
        {
            center = Coordinate3.FromAngles(-200D, -200D, Severity2.None);

            GreatCircleArc firstChord = new GreatCircleArc(first, second);
            Coordinate3 firstMidpoint = new GreatCircleArc(firstChord.Start, firstChord.Bearing, Length2.Multiply(firstChord.GetLength(), 0.5D)).End;

            GreatCircleArc secondChord = new GreatCircleArc(second, third);
            Coordinate3 secondMidpoint = new GreatCircleArc(secondChord.Start, secondChord.Bearing, Length2.Multiply(secondChord.GetLength(), 0.5D)).End;

            double x1 = NormalizeLongitude(first.Longitude.Degrees, referenceLongitude) - referenceLongitude;
            double y1 = first.Latitude.Degrees - referenceLatitude;
            double x2 = NormalizeLongitude(second.Longitude.Degrees, referenceLongitude) - referenceLongitude;
            double y2 = second.Latitude.Degrees - referenceLatitude;
            double x3 = NormalizeLongitude(third.Longitude.Degrees, referenceLongitude) - referenceLongitude;
            double y3 = third.Latitude.Degrees - referenceLatitude;
            double firstMidX = NormalizeLongitude(firstMidpoint.Longitude.Degrees, referenceLongitude) - referenceLongitude;
            double firstMidY = firstMidpoint.Latitude.Degrees - referenceLatitude;
            double secondMidX = NormalizeLongitude(secondMidpoint.Longitude.Degrees, referenceLongitude) - referenceLongitude;
            double secondMidY = secondMidpoint.Latitude.Degrees - referenceLatitude;

            // Twice the signed area of the planar triangle. Near zero, the three points are
            // collinear or coincident and no single circle fits.
            double determinant = (x1 - x2) * (y3 - y2) - (x3 - x2) * (y1 - y2);

            // Degenerate cases: if both chords are too short, the search fails; if one chord is
            // short, the other chord's midpoint is the centre. If first and third coincide, the
            // first chord's midpoint is used, treating that chord as a diameter. Three distinct
            // collinear points fail.
            if (Math.Abs(determinant) < 1e-10)
            {
                if (Length2.IsLessThan(firstChord.GetLength(), duplicateTolerance))
                {
                    if (Length2.IsLessThan(secondChord.GetLength(), duplicateTolerance)) return false;
                }

                if (Length2.IsLessThan(firstChord.GetLength(), duplicateTolerance))
                {
                    center = secondMidpoint;
                    return true;
                }

                if (Length2.IsLessThan(secondChord.GetLength(), duplicateTolerance))
                {
                    center = firstMidpoint;
                    return true;
                }

                if (Length2.IsLessThan(new GreatCircleArc(first, third).GetLength(), duplicateTolerance))
                {
                    center = firstMidpoint;
                    return true;
                }

                return false;
            }

            // Gives x of the bisector intersection in closed form. y then comes from whichever
            // bisector has the larger latitude change, so the division is by the larger of the two
            // differences.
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

            // Centres more than 60 degrees from the reference in either planar coordinate are
            // rejected.
            if (Math.Abs(centerX) > 60D || Math.Abs(centerY) > 60D) return false;

            // The longitude is wrapped back from the reference-relative plane into the ±180 range.
            center = Coordinate3.FromAngles(centerY + referenceLatitude, WrapLongitude(centerX + referenceLongitude, referenceLongitude), Severity2.None);
            // The direction comes from the turn of the three planar points, with east to the right
            // and north up.
            clockwise = IsClockwiseTurn(x1, y1, x2, y2, x3, y3);
            return true;
        }

        /// <summary>
        /// Clips this polygon to box in three stages. First it collapses runs of edges lying wholly
        /// beyond one side, then returns early when nothing or everything is cut. Otherwise it cuts
        /// side by side in ClipToWindow and splits long edges at the meridian.
        /// </summary>
        private bool TryClip(out SphericalPolygon clippedPolygon, GeoBox box, double referenceLongitude)
        {
            clippedPolygon = new SphericalPolygon();

            if (!box.Intersects(Bounds)) return false;

            ClipWindow window = default(ClipWindow);
            // Box limits are stored as scaled integers, and dividing by the scale gives degrees.
            // Raw values feed arc intersections, while clamped latitudes and wrapped longitudes
            // serve comparisons and new points.
            window.West = (double)box.WestValue / (double)CoordinateEncoding.Scale;
            window.East = (double)box.EastValue / (double)CoordinateEncoding.Scale;
            window.WrappedWest = NormalizeLongitude(window.West, referenceLongitude);
            window.WrappedEast = NormalizeLongitude(window.East, referenceLongitude);
            window.NorthRaw = (double)box.NorthValue / (double)CoordinateEncoding.Scale;
            window.SouthRaw = (double)box.SouthValue / (double)CoordinateEncoding.Scale;
            window.North = box.NorthEast.ToCoordinate3().ClampedLatitude.Degrees;
            window.South = box.SouthEast.ToCoordinate3().ClampedLatitude.Degrees;
            window.SplitLongitude = referenceLongitude;

            int count = edges.Count;
            List<GeoRegion> clipped = new List<GeoRegion>();
            List<int> flags = new List<int>();

            for (int i = 0; i < count; i++)
            {
                int next = i == count - 1 ? 0 : i + 1;
                GeoRegion edge = edges[i];
                Coordinate3 end = edges[next].Start;
                int flag = ComputeClipFlags(window, edge, end);

                // When this edge and the last kept edge both lie wholly beyond the same side, the
                // kept edge is extended to this edge's end and this edge's start vertex is
                // dropped. This happens only while the longitude distance stays under 179 degrees.
                if (clipped.Count > 0 && (flag & flags.Last() & 3840) != 0)
                {
                    if (LongitudeDistance(clipped.Last().Start, end, referenceLongitude) < 179D)
                    {
                        flags[flags.Count - 1] = ComputeClipFlags(window, clipped.Last(), end);
                        continue;
                    }
                }

                // An edge lying wholly beyond some side is kept as a straight edge, so an arc
                // outside the window loses its bulge before cutting.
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

            // The same collapse is tried across the ring's closing point: the last edge's start
            // replaces the first edge's start, and the last entry is removed.
            if (clipped.Count > 1 && (flags.First() & flags.Last() & 3840) != 0)
            {
                if (LongitudeDistance(clipped.Last().Start, clipped[1].Start, referenceLongitude) < 179D)
                {
                    clipped[0] = clipped.Last();
                    flags[0] = ComputeClipFlags(window, clipped.First(), clipped[1].Start);
                    clipped.RemoveAt(clipped.Count - 1);
                    flags.RemoveAt(flags.Count - 1);
                }
            }

            if (!IsValidRing(clipped)) return false;

            int anyFlags = 0;
            // allFlags starts with every bit set, so the AND keeps only the bits shared by all
            // edges.
            int allFlags = -1;
            for (int total = clipped.Count, i = 0; i < total; i++)
            {
                anyFlags |= flags[i];
                allFlags &= flags[i];
            }

            // If every edge lies wholly beyond one and the same side, nothing lies in the window.
            if ((allFlags & 3840) > 0) return false;

            // No edge reaches past any side, so the whole polygon is inside and is returned as it
            // is.
            if (anyFlags == 0)
            {
                clippedPolygon = this;
                return true;
            }

            ClipToWindow(ref clipped, flags, anyFlags, window);

            if (!IsValidRing(clipped)) return false;

            // The clipped ring is passed through the meridian split so edges that now span more
            // than 179 degrees get extra vertices; the value given is turned back into referenceLongitude when the
            // split meridian is recomputed there.
            clippedPolygon = SplitEdgesAtMeridian(clipped, referenceLongitude > 0.0D ? referenceLongitude - 180D : referenceLongitude + 180D);
            return true;
        }

        /// <summary>
        /// Cuts the ring against one window side at a time, in the manner of Sutherland–Hodgman
        /// clipping, and skips sides that no edge reaches past. Each pass builds a new ring and its
        /// flags, then swaps them with the old lists. The flags list passed in is therefore reused
        /// as scratch, and ring ends up holding the final result.
        /// </summary>
        private void ClipToWindow(ref List<GeoRegion> ring, List<int> flags, int anyFlags, ClipWindow window)
        {
            if (anyFlags == 0) return;

            List<GeoRegion> result = new List<GeoRegion>(2 * ring.Count);
            List<int> resultFlags = new List<int>(2 * ring.Count);

            for (int side = 0; side < 4; side++)
            {
                // Side 0 is north with bits 0 and 8, side 1 south with bits 1 and 9, side 2 east
                // with bits 2 and 10, and side 3 west with bits 3 and 11, as set by
                // ComputeClipFlags.
                int mask = 257 << side;
                if ((anyFlags & mask) == 0) continue;

                // After the first swap, these lists belong to the previous pass, so they must be
                // emptied.
                result.Clear();
                resultFlags.Clear();
                // Set when the pass starts outside. The first entry point then has nothing to
                // attach to, and the ring must be closed at the end.
                bool pendingClose = false;

                for (int count = ring.Count, index = 0; index < count; index++)
                {
                    int next = index == count - 1 ? 0 : index + 1;
                    GeoRegion edge = ring[index];
                    int flag = flags[index];

                    if ((flag & mask) == 0)
                    {
                        result.Add(edge);
                        resultFlags.Add(flag);
                        continue;
                    }

                    Coordinate3 end = ring[next].Start;

                    // Edges lying wholly beyond this side are dropped. The boundary edge from the
                    // previous exit point is later carried on to the next entry point.
                    if ((flag & mask & 3840) != 0) continue;

                    double startLongitude = NormalizeLongitude(edge.Start.Longitude.Degrees, window.SplitLongitude);
                    double endLongitude = NormalizeLongitude(end.Longitude.Degrees, window.SplitLongitude);
                    double startLatitude = edge.Start.ClampedLatitude.Degrees;
                    double endLatitude = end.ClampedLatitude.Degrees;

                    // Arc edges are cut at their exact intersections with the limit latitude or
                    // longitude and stay arcs on the inside. The part outside becomes a straight
                    // edge flagged with this side.
                    if (edge.IsArc)
                    {
                        double first = 0.0D;
                        double second = 0.0D;

                        if (side <= 1)
                        {
                            double limit = side == 0 ? window.North : window.South;
                            double rawLimit = side == 0 ? window.NorthRaw : window.SouthRaw;
                            // A start exactly on the limit counts as inside.
                            bool startInside = side == 0 ? startLatitude <= limit : startLatitude >= limit;
                            int hits = IntersectArcWithLatitude(out first, out second, edge.Start, end, edge.Center, rawLimit, limit, window.SplitLongitude, edge.Clockwise);

                            if (hits > 0)
                            {
                                Coordinate3 firstPoint = Coordinate3.FromClampedLatitude(limit, WrapLongitude(first, window.SplitLongitude), Severity2.None);

                                if (startInside)
                                {
                                    // Starting inside: the arc up to the crossing is kept and
                                    // flagged clear of this side, then a straight edge flagged
                                    // outside leaves the crossing. With two crossings, the outside
                                    // part runs straight between them and the arc resumes to the
                                    // end.
                                    result.Add(new GeoRegion(edge.Center, edge.Start, firstPoint, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), firstPoint) & ~mask);

                                    if (hits == 1)
                                    {
                                        result.Add(new GeoRegion(firstPoint, end));
                                        resultFlags.Add(ComputeClipFlags(window, result.Last(), end) | mask);
                                        continue;
                                    }

                                    Coordinate3 secondPoint = Coordinate3.FromClampedLatitude(limit, WrapLongitude(second, window.SplitLongitude), Severity2.None);
                                    result.Add(new GeoRegion(firstPoint, secondPoint));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), secondPoint) | mask);
                                    result.Add(new GeoRegion(edge.Center, secondPoint, end, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) & ~mask);
                                    continue;
                                }

                                // Starting outside: the crossing becomes an entry point that ends
                                // the previous boundary edge. AppendBoundaryPoint returns true
                                // only when nothing has been added yet in this pass.
                                if (AppendBoundaryPoint(result, resultFlags, mask, firstPoint, window)) pendingClose = true;

                                if (hits == 1)
                                {
                                    result.Add(new GeoRegion(edge.Center, firstPoint, end, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) & ~mask);
                                    continue;
                                }

                                Coordinate3 exitPoint = Coordinate3.FromClampedLatitude(limit, WrapLongitude(second, window.SplitLongitude), Severity2.None);
                                result.Add(new GeoRegion(edge.Center, firstPoint, exitPoint, edge.Clockwise));
                                resultFlags.Add(ComputeClipFlags(window, result.Last(), exitPoint) & ~mask);
                                result.Add(new GeoRegion(exitPoint, end));
                                resultFlags.Add(ComputeClipFlags(window, result.Last(), end) | mask);
                                continue;
                            }

                            // Without a crossing, the arc lies entirely on one side, judged by its
                            // start.
                            if (!startInside) continue;

                            result.Add(edge);
                            resultFlags.Add(flag);
                            continue;
                        }

                        double longitudeLimit = side == 2 ? window.WrappedEast : window.WrappedWest;
                        double rawLongitude = side == 2 ? window.East : window.West;
                        bool startWithin = side == 2 ? startLongitude <= longitudeLimit : startLongitude >= longitudeLimit;
                        int crossings = IntersectArcWithLongitude(out first, out second, edge.Start, end, edge.Center, rawLongitude, longitudeLimit, window.SplitLongitude, edge.Clockwise);

                        if (crossings > 0)
                        {
                            // East and west crossings are placed on the raw box longitude at the
                            // solved latitude.
                            Coordinate3 firstPoint = Coordinate3.FromClampedLatitude(first, rawLongitude, Severity2.None);

                            if (startWithin)
                            {
                                result.Add(new GeoRegion(edge.Center, edge.Start, firstPoint, edge.Clockwise));
                                resultFlags.Add(ComputeClipFlags(window, result.Last(), firstPoint) & ~mask);

                                if (crossings == 1)
                                {
                                    result.Add(new GeoRegion(firstPoint, end));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) | mask);
                                }
                                else
                                {
                                    Coordinate3 secondPoint = Coordinate3.FromClampedLatitude(second, rawLongitude, Severity2.None);
                                    result.Add(new GeoRegion(firstPoint, secondPoint));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), secondPoint) | mask);
                                    result.Add(new GeoRegion(edge.Center, secondPoint, end, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) & ~mask);
                                }
                            }
                            else
                            {
                                if (AppendBoundaryPoint(result, resultFlags, mask, firstPoint, window)) pendingClose = true;

                                if (crossings == 1)
                                {
                                    result.Add(new GeoRegion(edge.Center, firstPoint, end, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) & ~mask);
                                }
                                else
                                {
                                    Coordinate3 secondPoint = Coordinate3.FromClampedLatitude(second, rawLongitude, Severity2.None);
                                    result.Add(new GeoRegion(edge.Center, firstPoint, secondPoint, edge.Clockwise));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), secondPoint) & ~mask);
                                    result.Add(new GeoRegion(secondPoint, end));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) | mask);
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
                                // Equal latitudes would divide by zero in the interpolation, so
                                // such an edge is skipped.
                                if (startLatitude == endLatitude) continue;

                                // Finds the longitude where the edge meets window.North, by linear
                                // interpolation in normalised longitude and clamped latitude. From
                                // latitude 10, longitude 0 to latitude 30, longitude 20, with
                                // North at 20, the crossing is at longitude 10.
                                double crossing = endLongitude + (startLongitude - endLongitude) * (window.North - endLatitude) / (startLatitude - endLatitude);
                                Coordinate3 point = Coordinate3.FromClampedLatitude(window.North, WrapLongitude(crossing, window.SplitLongitude), Severity2.None);

                                // A start at or below North keeps the part up to the crossing and
                                // flags the rest as outside.
                                if (startLatitude <= window.North)
                                {
                                    result.Add(new GeoRegion(edge.Start, point));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), point) & ~mask);
                                    result.Add(new GeoRegion(point, end));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) | mask);
                                    continue;
                                }

                                // Otherwise the edge enters at the crossing, which also ends the
                                // boundary edge before it.
                                if (AppendBoundaryPoint(result, resultFlags, mask, point, window)) pendingClose = true;

                                result.Add(new GeoRegion(point, end));
                                resultFlags.Add(ComputeClipFlags(window, result.Last(), end) & ~mask);
                                continue;
                            }
                            case 1:
                            {
                                // South mirrors north, with the comparisons reversed.
                                if (startLatitude == endLatitude) continue;

                                double crossing = endLongitude + (startLongitude - endLongitude) * (window.South - endLatitude) / (startLatitude - endLatitude);
                                Coordinate3 point = Coordinate3.FromClampedLatitude(window.South, WrapLongitude(crossing, window.SplitLongitude), Severity2.None);

                                if (startLatitude >= window.South)
                                {
                                    result.Add(new GeoRegion(edge.Start, point));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), point) & ~mask);
                                    result.Add(new GeoRegion(point, end));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) | mask);
                                    continue;
                                }

                                if (AppendBoundaryPoint(result, resultFlags, mask, point, window)) pendingClose = true;

                                result.Add(new GeoRegion(point, end));
                                resultFlags.Add(ComputeClipFlags(window, result.Last(), end) & ~mask);
                                continue;
                            }
                            case 2:
                            {
                                // Equal longitudes cannot be interpolated against the east limit,
                                // so such an edge is skipped.
                                if (startLongitude == endLongitude) continue;

                                // Latitude is interpolated at the wrapped east limit, while the
                                // new point takes the raw east longitude.
                                Coordinate3 point = Coordinate3.FromClampedLatitude(endLatitude + (startLatitude - endLatitude) * (window.WrappedEast - endLongitude) / (startLongitude - endLongitude), window.East, Severity2.None);

                                if (startLongitude <= window.WrappedEast)
                                {
                                    result.Add(new GeoRegion(edge.Start, point));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), point) & ~mask);
                                    result.Add(new GeoRegion(point, end));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) | mask);
                                    continue;
                                }

                                if (AppendBoundaryPoint(result, resultFlags, mask, point, window)) pendingClose = true;

                                result.Add(new GeoRegion(point, end));
                                resultFlags.Add(ComputeClipFlags(window, result.Last(), end) & ~mask);
                                continue;
                            }
                            case 3:
                            {
                                // West mirrors east, with the comparisons reversed.
                                if (startLongitude == endLongitude) continue;

                                Coordinate3 point = Coordinate3.FromClampedLatitude(endLatitude + (startLatitude - endLatitude) * (window.WrappedWest - endLongitude) / (startLongitude - endLongitude), window.West, Severity2.None);

                                if (startLongitude >= window.WrappedWest)
                                {
                                    result.Add(new GeoRegion(edge.Start, point));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), point) & ~mask);
                                    result.Add(new GeoRegion(point, end));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) | mask);
                                }
                                else
                                {
                                    if (AppendBoundaryPoint(result, resultFlags, mask, point, window)) pendingClose = true;

                                    result.Add(new GeoRegion(point, end));
                                    resultFlags.Add(ComputeClipFlags(window, result.Last(), end) & ~mask);
                                }
                                continue;
                            }
                            default:
                                continue;
                        }
                    }
                }

                // If the pass began outside, the last edge is carried along the boundary back to
                // the ring's first start to close it; this needs at least two edges.
                if (result.Count >= 2 && pendingClose)
                {
                    AppendBoundaryPoint(result, resultFlags, mask, result.First().Start, window);
                }

                // A pass that leaves fewer than three edges and no arc empties the ring and stops,
                // so the caller's validity check fails.
                if (!IsValidRing(result))
                {
                    ring = new List<GeoRegion>();
                    return;
                }

                // The lists are swapped rather than copied, so the next pass writes into the old
                // ring's list.
                List<GeoRegion> previousEdges = ring;
                ring = result;
                result = previousEdges;

                List<int> previousFlags = flags;
                flags = resultFlags;
                resultFlags = previousFlags;
            }
        }

        /// <summary>
        /// True when the triangle a,b then c,d then e,i runs clockwise with x east and y north,
        /// using the negated cross product of the two vectors from a,b. Going from 0,0 to 0,1 and
        /// then to 1,0 gives 1, which is clockwise.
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
        /// Three edges can enclose an area, and so can a single arc edge, because an arc bulges
        /// away from its chord.
        /// </summary>
        private static bool IsValidRing(List<GeoRegion> ring)
        {
            if (ring.Count >= 3) return true;

            for (int count = ring.Count, i = 0; i < count; i++)
            {
                if (ring[i].IsArc) return true;
            }

            return false;
        }

        /// <summary>
        /// Computes a shoelace sum with coordinates taken relative to the last vertex and
        /// longitudes unwrapped to one side of meridian. With east to the right and north up,
        /// clockwise rings sum positive, and zero also returns true. The unit square visited from
        /// 0,0 north, then east, then south sums to 2.
        /// </summary>
        private static bool HasPositiveWinding(List<Coordinate3> vertices, double meridian)
        {
            int count = vertices.Count;

            Coordinate3 last = vertices[count - 1];
            double originX = UnwrapLongitude(last.Longitude.Degrees, meridian);
            double originY = last.ClampedLatitude.Degrees;
            double sum = 0.0D;
            // previous starts at 0,0 because the last vertex, the one before the first, is the
            // origin.
            double previousX = 0.0D;
            double previousY = 0.0D;

            for (int i = 0; i < count; i++)
            {
                Coordinate3 point = vertices[i];
                double x = UnwrapLongitude(point.Longitude.Degrees, meridian) - originX;
                double y = point.ClampedLatitude.Degrees - originY;
                sum += x * previousY - y * previousX;
                previousX = x;
                previousY = y;
            }

            return sum >= 0.0D;
        }

        /// <summary>
        /// Computes the same sum over edge starts, but adds each arc edge as a triangle to its
        /// centre plus a sector term, so bulging arcs change the winding area.
        /// </summary>
        private static bool HasPositiveWinding(List<GeoRegion> ring, double meridian)
        {
            int count = ring.Count;

            Coordinate3 last = ring[count - 1].Start;
            double originX = UnwrapLongitude(last.Longitude.Degrees, meridian);
            double originY = last.ClampedLatitude.Degrees;
            double sum = 0.0D;
            double previousX = 0.0D;
            double previousY = 0.0D;

            for (int i = 0; i < count; i++)
            {
                Coordinate3 start = ring[i].Start;
                double x = UnwrapLongitude(start.Longitude.Degrees, meridian) - originX;
                double y = start.ClampedLatitude.Degrees - originY;

                GeoRegion previous = ring[(i != 0 ? i : count) - 1];
                if (previous.IsArc)
                {
                    Coordinate3 center = previous.Center;
                    double centerX = UnwrapLongitude(center.Longitude.Degrees, meridian) - originX;
                    double centerY = center.ClampedLatitude.Degrees - originY;
                    sum += centerX * previousY - centerY * previousX;

                    double fromX = previousX - centerX;
                    double fromY = previousY - centerY;
                    double toX = x - centerX;
                    double toY = y - centerY;
                    double fromSquared = MathExtensions2.Square(fromX) + MathExtensions2.Square(fromY);
                    double toSquared = MathExtensions2.Square(toX) + MathExtensions2.Square(toY);
                    // radiusProduct is roughly the squared radius, so radiusProduct times the
                    // sweep in radians matches the doubled sector area that the cross terms also
                    // measure.
                    double radiusProduct = Math.Sqrt(fromSquared * toSquared);
                    double sweep = Math.Acos(MercatorGeometry.Clamp<double>((fromX * toX + fromY * toY) / radiusProduct, -1.0D, 1.0D));

                    // When the arc's direction equals the turn through start, centre and end as
                    // IsClockwiseTurn reports it, Acos's short angle is replaced by 2π minus that
                    // angle.
                    if (previous.Clockwise == IsClockwiseTurn(fromX, fromY, 0.0D, 0.0D, toX, toY)) sweep = 6.283185307179586D - sweep;

                    // Counter-clockwise arcs subtract, matching the clockwise-positive sign of the
                    // sum.
                    if (!previous.Clockwise) sweep = -sweep;

                    sum += radiusProduct * sweep;
                    // The centre becomes the previous point, so the next cross term closes the fan
                    // from the centre to this start.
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
        /// Unlike NormalizeLongitude, this moves values beyond meridian to the other side of meridian, so every
        /// longitude lies on one side of the split meridian with no 1e-8 offset. For example,
        /// with meridian = 20, longitude = 30 becomes -330.
        /// </summary>
        private static double UnwrapLongitude(double longitude, double meridian)
        {
            // A meridian of exactly 0 takes this branch, so every positive longitude moves below
            // zero, for example 10 to -350. For a negative meridian, values below it gain 360, so
            // with meridian -20, -30 becomes 330.
            if (meridian >= 0.0D)
            {
                if (longitude > meridian)
                {
                    return longitude - 360.0D;
                }
            }
            else if (longitude < meridian)
            {
                return longitude + 360.0D;
            }

            return longitude;
        }

        /// <summary>
        /// Ends the ring's current last edge at point as a boundary edge flagged with this side.
        /// Returns true only when the ring is still empty, which tells the caller the ring must be
        /// closed later.
        /// </summary>
        private bool AppendBoundaryPoint(List<GeoRegion> ring, List<int> flags, int mask, Coordinate3 point, ClipWindow window)
        {
            if (!ring.Any()) return true;

            // On the north and south sides, a boundary run of more than 179 degrees of longitude
            // gets a bridge vertex at the mean longitude on point's latitude. With the last start
            // at -100 and point at 100 around meridian 0, the bridge sits at longitude 0.
            if ((mask & 3) > 0 && LongitudeDistance(ring.Last().Start, point, window.SplitLongitude) > 179D)
            {
                Coordinate3 lastStart = ring.Last().Start;
                double fromLongitude = NormalizeLongitude(lastStart.Longitude.Degrees, window.SplitLongitude);
                double toLongitude = NormalizeLongitude(point.Longitude.Degrees, window.SplitLongitude);
                double middleLongitude = (fromLongitude + toLongitude) / 2D;

                GeoRegion bridge = new GeoRegion(Coordinate3.FromAngles(point.Latitude.Degrees, middleLongitude, Severity2.None), point);
                // The flags of the previous last edge are recomputed because its end is now the
                // bridge start, not point; the bridge itself is given flags 0 and then overwritten
                // below.
                flags[flags.Count - 1] = ComputeClipFlags(window, ring.Last(), bridge.Start) | mask;
                ring.Add(bridge);
                flags.Add(0);
            }

            flags[flags.Count - 1] = ComputeClipFlags(window, ring.Last(), point) | mask;
            return false;
        }

        private static double LongitudeDistance(Coordinate3 a, Coordinate3 b, double meridian)
        {
            // Takes the plain absolute difference after normalising both longitudes. It is not
            // folded to 180, so -170 and 170 around meridian 0 are 340 apart.
            double first = NormalizeLongitude(a.Longitude.Degrees, meridian);

            return Math.Abs(NormalizeLongitude(b.Longitude.Degrees, meridian) - first);
        }

        /// <summary>
        /// Maps a longitude into the 360-degree window centred on meridian, so comparisons near the date
        /// line are continuous. When meridian is 0 the input comes back unchanged.
        /// </summary>
        private static double NormalizeLongitude(double longitude, double meridian)
        {
            if (meridian > 0.0D)
            {
                if (longitude < meridian - 180D)
                {
                    // The extra 1e-8 past 360 puts a longitude exactly on the split meridian onto
                    // one side only, so it does not coincide with its wrapped twin. For example,
                    // with meridian = 10, longitude = -175 maps to 185.00000001.
                    return longitude + 360.00000001D;
                }
            }
            else if (meridian < 0.0D && longitude > meridian + 180D)
            {
                // With meridian -10, longitude 175 maps to -185.00000001.
                return longitude - 360.00000001D;
            }

            return longitude;
        }

        /// <summary>
        /// Reverses NormalizeLongitude for results that ran past ±180 on the meridian's side,
        /// applying the same 1e-8 offset. With meridian 170, 185 becomes -175.00000001. With
        /// meridian 0, nothing changes.
        /// </summary>
        private static double WrapLongitude(double longitude, double meridian)
        {
            if (meridian > 0.0D)
            {
                if (longitude > 180D)
                {
                    return longitude - 360.00000001D;
                }
            }
            else if (meridian < 0.0D && longitude < -180D)
            {
                return longitude + 360.00000001D;
            }

            return longitude;
        }

        /// <summary>
        /// Bits 0 to 3 mark an edge whose path box reaches past the north, south, east or west
        /// limit. Bits 8 to 11 also mark an edge lying wholly beyond that limit. With North at 50,
        /// a box from 55 to 60 gives 257, and one from 45 to 55 gives 1.
        /// </summary>
        private static int ComputeClipFlags(ClipWindow window, GeoRegion edge, Coordinate3 end)
        {
            GeoBox box = edge.BuildPath(end);

            double north = box.NorthWest.ToCoordinate3().ClampedLatitude.Degrees;
            double south = box.SouthEast.ToCoordinate3().ClampedLatitude.Degrees;
            double west = NormalizeLongitude(box.NorthWest.LongitudeDegrees, window.SplitLongitude);
            double east = NormalizeLongitude(box.SouthEast.LongitudeDegrees, window.SplitLongitude);

            int flags = 0;
            if (south > window.North)
            {
                flags |= 257;
            }
            else if (north > window.North)
            {
                flags |= 1;
            }

            if (north < window.South)
            {
                flags |= 514;
            }
            else if (south < window.South)
            {
                flags |= 2;
            }

            if (west > window.WrappedEast)
            {
                flags |= 1028;
            }
            else if (east > window.WrappedEast)
            {
                flags |= 4;
            }

            if (east < window.WrappedWest)
            {
                flags |= 2056;
            }
            else if (west < window.WrappedWest)
            {
                flags |= 8;
            }

            return flags;
        }

        private static bool IsInsideBoundary(ClipWindow window, Coordinate3 point, int side)
        {
            switch (side)
            {
                case 0:
                    return point.ClampedLatitude.Degrees <= window.North;
                case 1:
                    return point.ClampedLatitude.Degrees >= window.South;
                case 2:
                    return NormalizeLongitude(point.Longitude.Degrees, window.SplitLongitude) <= window.WrappedEast;
                case 3:
                    return NormalizeLongitude(point.Longitude.Degrees, window.SplitLongitude) >= window.WrappedWest;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Finds where the arc about center meets a latitude. A planar half-width comes first, is
        /// refined by SolveLongitudeOffset against great-circle distance, and is kept only where
        /// IsWithinArcSweep places it on the arc. Returns 0, 1 or 2 crossings, with two ordered by
        /// which comes first from start.
        /// </summary>
        private int IntersectArcWithLatitude(out double firstLongitude, out double secondLongitude, Coordinate3 start, Coordinate3 end, Coordinate3 center, double rawLatitude, double latitude, double splitLongitude, bool clockwise)
        {
            firstLongitude = double.NaN;
            secondLongitude = double.NaN;

            Coordinate3 parallelPoint = Coordinate3.FromAngles(rawLatitude, 0.0D, Severity2.None);
            Length2 parallelArc = parallelPoint.MeridionalArc();
            Length2 centerArc = center.MeridionalArc();
            Length2 radius = new GreatCircleArc(start, center).GetLength();

            // A radius no larger than the meridian distance between the centre and the parallel
            // means the circle never reaches that latitude.
            if (Length2.IsLessThanOrEqual(radius, Length2.Subtract(centerArc, parallelArc).Abs())) return 0;

            double centerLatitude = center.ClampedLatitude.Degrees;
            double centerLongitude = NormalizeLongitude(center.Longitude.Degrees, splitLongitude);
            Length2 arcOffset = Length2.Subtract(parallelArc, centerArc);
            double latitudeOffset = latitude - centerLatitude;

            double radiusDegrees;
            // Far from the centre's latitude, the radius is scaled by degrees of latitude per unit
            // of meridian arc between the two. Within 600 m that ratio would divide by almost
            // nothing, so the prime vertical radius is used instead.
            if (Length2.IsGreaterThan(arcOffset.Abs(), new Length2(600D, Length2.LengthUnit.Meters)))
            {
                radiusDegrees = Length2.Divide(Length2.Multiply(radius, latitudeOffset), arcOffset);
            }
            else
            {
                radiusDegrees = Length2.Divide(radius, center.ComputePrimeVerticalRadius(Severity2.None));
            }

            // Half the chord of the circle along the latitude, found by Pythagoras; it seeds the
            // refinement.
            double halfWidth = Math.Sqrt(Math.Pow(radiusDegrees, 2D) - Math.Pow(latitudeOffset, 2D));

            double? offset = SolveLongitudeOffset(center.Latitude.Degrees, radius, rawLatitude, latitude, halfWidth);
            if (!offset.HasValue) return 0;

            Coordinate3 westPoint = Coordinate3.FromClampedLatitude(latitude, centerLongitude - offset.Value, Severity2.None);
            Coordinate3 eastPoint = Coordinate3.FromClampedLatitude(latitude, centerLongitude + offset.Value, Severity2.None);

            // The two candidates sit symmetrically about the centre's longitude. Each is kept only
            // if its bearing from the centre lies in the arc's sweep.
            bool westOnArc = IsWithinArcSweep(center, start, end, clockwise, westPoint);
            bool eastOnArc = IsWithinArcSweep(center, start, end, clockwise, eastPoint);

            if (westOnArc & eastOnArc)
            {
                double startOffset = NormalizeLongitude(start.Longitude.Degrees, splitLongitude) - centerLongitude;
                double endOffset = NormalizeLongitude(end.Longitude.Degrees, splitLongitude) - centerLongitude;
                double westOffset = -offset.Value;
                double eastOffset = offset.Value;

                bool westFirst;
                // When start and end lie on the same side of the centre's longitude, the end
                // nearer the limit latitude decides. If start is nearer, the candidate closer to
                // start in longitude comes first; otherwise the farther one does. When start and
                // end lie on opposite sides, the candidate closer to start comes first.
                if ((startOffset > 0.0D) == (endOffset > 0.0D))
                {
                    double startLatitudeOffset = start.ClampedLatitude.Degrees - centerLatitude;
                    double endLatitudeOffset = end.ClampedLatitude.Degrees - centerLatitude;
                    double limitOffset = latitude - centerLatitude;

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
                    firstLongitude = westPoint.Longitude.Degrees;
                    secondLongitude = eastPoint.Longitude.Degrees;
                }
                else
                {
                    firstLongitude = eastPoint.Longitude.Degrees;
                    secondLongitude = westPoint.Longitude.Degrees;
                }

                return 2;
            }

            if (westOnArc)
            {
                firstLongitude = westPoint.Longitude.Degrees;
                return 1;
            }

            if (eastOnArc)
            {
                firstLongitude = eastPoint.Longitude.Degrees;
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Refines the longitude offset from the centre at which a point on the given latitude lies
        /// radius away, measuring with the centre moved to longitude 0. It converges within 1 m,
        /// keeps the offset between half and twice its start, and returns null after ten tries.
        /// </summary>
        private double? SolveLongitudeOffset(double centerLatitude, Length2 radius, double rawLatitude, double latitude, double initialOffset)
        {
            Coordinate3 center = Coordinate3.FromAngles(centerLatitude, 0.0D, Severity2.None);
            Coordinate3 parallelPoint = Coordinate3.FromAngles(rawLatitude, 0.0D, Severity2.None);
            Length2 primeRadius = parallelPoint.ComputePrimeVerticalRadius(Severity2.Error);
            double offset = initialOffset;

            for (int iteration = 0; iteration < 10; iteration++)
            {
                Length2 error = Length2.Subtract(new GreatCircleArc(Coordinate3.FromClampedLatitude(latitude, offset, Severity2.None), center).GetLength(), radius);

                if (Length2.IsLessThan(error.Abs(), new Length2(1D, Length2.LengthUnit.Meters))) return offset;

                // The slope of distance against offset is estimated once, from the initial offset
                // and the prime vertical radius of the parallel, and is not updated between steps.
                double correction = MathExtensions2.ToDegrees(radius.Meters * error.Meters / (MathExtensions2.ToRadians(initialOffset) * Math.Pow(primeRadius.Meters, 2D)));
                offset -= correction;
                offset = MathExtensions2.Clamp(offset, initialOffset * 0.5D, initialOffset * 2D);
            }

            return null;
        }

        /// <summary>
        /// Mirrors IntersectArcWithLatitude for a meridian. It finds a half-height in degrees,
        /// refines two latitudes with SolveLatitude, requires both to converge, and keeps those
        /// that lie on the arc.
        /// </summary>
        private int IntersectArcWithLongitude(out double firstLatitude, out double secondLatitude, Coordinate3 start, Coordinate3 end, Coordinate3 center, double rawLongitude, double longitude, double splitLongitude, bool clockwise)
        {
            firstLatitude = double.NaN;
            secondLatitude = double.NaN;

            Length2 radius = new GreatCircleArc(start, center).GetLength();
            double centerLongitude = NormalizeLongitude(center.Longitude.Degrees, splitLongitude);
            double radiusDegrees = Length2.Divide(radius, center.ComputePrimeVerticalRadius(Severity2.None));
            double longitudeOffset = longitude - centerLongitude;

            // A longitude offset of at least the radius in degrees means no crossing.
            if (radiusDegrees <= Math.Abs(longitudeOffset)) return 0;

            double halfHeight = Math.Sqrt(Math.Pow(radiusDegrees, 2D) - Math.Pow(longitudeOffset, 2D));
            double centerLatitude = center.ClampedLatitude.Degrees;

            double? southLatitude = SolveLatitude(center, radius, rawLongitude, centerLatitude - halfHeight);
            double? northLatitude = SolveLatitude(center, radius, rawLongitude, centerLatitude + halfHeight);

            if (!southLatitude.HasValue || !northLatitude.HasValue) return 0;

            Coordinate3 southPoint = Coordinate3.FromClampedLatitude(southLatitude.Value, rawLongitude, Severity2.None);
            Coordinate3 northPoint = Coordinate3.FromClampedLatitude(northLatitude.Value, rawLongitude, Severity2.None);

            bool southOnArc = IsWithinArcSweep(center, start, end, clockwise, southPoint);
            bool northOnArc = IsWithinArcSweep(center, start, end, clockwise, northPoint);

            if (southOnArc & northOnArc)
            {
                double startOffset = start.ClampedLatitude.Degrees - centerLatitude;
                double endOffset = end.ClampedLatitude.Degrees - centerLatitude;
                double southOffset = southLatitude.Value - centerLatitude;
                double northOffset = northLatitude.Value - centerLatitude;

                bool southFirst;
                // The ordering mirrors the latitude case, with the roles of latitude and longitude
                // swapped.
                if ((startOffset > 0.0D) == (endOffset > 0.0D))
                {
                    double startLongitudeOffset = NormalizeLongitude(start.Longitude.Degrees, splitLongitude) - centerLongitude;
                    double endLongitudeOffset = NormalizeLongitude(end.Longitude.Degrees, splitLongitude) - centerLongitude;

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
                    firstLatitude = southLatitude.Value;
                    secondLatitude = northLatitude.Value;
                }
                else
                {
                    firstLatitude = northLatitude.Value;
                    secondLatitude = southLatitude.Value;
                }

                return 2;
            }

            if (southOnArc)
            {
                firstLatitude = southLatitude.Value;
                return 1;
            }

            if (northOnArc)
            {
                firstLatitude = northLatitude.Value;
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Refines a latitude on the meridian at which the point lies radius away from center. The
        /// search stays on the starting side, between twice and half the starting offset from the
        /// centre. Convergence returns the latitude, and ten failed steps return null.
        /// </summary>
        private double? SolveLatitude(Coordinate3 center, Length2 radius, double longitude, double initialLatitude)
        {
            double centerLatitude = center.ClampedLatitude.Degrees;
            Length2 centerArc = center.MeridionalArc();
            bool below = initialLatitude < centerLatitude;
            double latitude = initialLatitude;
            double lower = below ? initialLatitude + (initialLatitude - centerLatitude) : (centerLatitude + initialLatitude) * 0.5D;
            double upper = below ? (centerLatitude + initialLatitude) * 0.5D : initialLatitude + (initialLatitude - centerLatitude);

            for (int iteration = 0; iteration < 10; iteration++)
            {
                Coordinate3 point = Coordinate3.FromClampedLatitude(latitude, longitude, Severity2.None);
                Length2 error = Length2.Subtract(new GreatCircleArc(point, center).GetLength(), radius);

                if (Length2.IsLessThan(error.Abs(), Length2.FromNullable(1D))) return latitude;

                Length2 arcDistance = Length2.Subtract(point.MeridionalArc(), centerArc).Abs();
                // The step is the error scaled by radius over the meridian distance to the centre,
                // then turned into an angle by the prime vertical radius. It moves towards the
                // centre when the point is too far and away from it when too close.
                double step = Length2.Divide(Length2.Multiply(radius, Length2.Divide(error, arcDistance)), point.ComputePrimeVerticalRadius(Severity2.None));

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

        /// <summary>
        /// With start bearing 350 and end bearing 10, a clockwise arc accepts a point at bearing 5
        /// and rejects one at 180; a counter-clockwise arc does the reverse.
        /// </summary>
        private static bool IsWithinArcSweep(Coordinate3 center, Coordinate3 start, Coordinate3 end, bool clockwise, Coordinate3 point)
        {
            double startBearing = new GreatCircleArc(center, start).Bearing.Degrees;
            double endBearing = new GreatCircleArc(center, end).Bearing.Degrees;
            double pointBearing = new GreatCircleArc(center, point).Bearing.Degrees;

            // Bearings from the centre, measured clockwise; the sweep from start to end wraps
            // through 0 when end is less than start. The result is compared with clockwise so that
            // counter-clockwise arcs flip the test.
            return (endBearing > startBearing
                        ? pointBearing >= startBearing && pointBearing < endBearing
                        : pointBearing >= startBearing || pointBearing < endBearing) == clockwise;
        }

        /// <summary>
        /// Builds one chord per edge, from its start to the next edge's start and wrapping at the
        /// end, without treating arc edges differently.
        /// </summary>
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

        /// <summary>
        /// A point on an edge where the edge enters or leaves this polygon, as produced by
        /// GetOverlapSegments.
        /// </summary>
        public class CrossingPoint : SphericalEdge.IHasPoint
        {
            public CrossingPoint(Coordinate3 point, CrossingDirection direction)
            {
                Point = point;
                Type = direction;
            }

            public Coordinate3 Point { get; private set; }

            public CrossingDirection Type { get; private set; }
        }

        public enum CrossingDirection
        {
            Entering = 0,
            Exiting = 1,
        }

        /// <summary>
        /// Holds the box limits prepared once per clip. West and East are raw degrees, and
        /// WrappedWest and WrappedEast are the same values normalised about SplitLongitude. North
        /// and South are clamped corner latitudes, and NorthRaw and SouthRaw are the raw latitudes
        /// used for arc intersection.
        /// </summary>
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

        /// <summary>
        /// Result of LocatePoint. Ambiguous arises when the west and east crossing parities
        /// disagree.
        /// </summary>
        public enum PointLocation
        {
            Ambiguous = 0,
            OnEdge = 1,
            Inside = 2,
            Outside = 3,
        }
    }
}
