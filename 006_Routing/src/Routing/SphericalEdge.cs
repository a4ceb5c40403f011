using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    public abstract class SphericalEdge
    {
        internal static readonly Length2 DefaultTolerance = Length2.FromNullable(0.01);
        private static readonly Length2 UnitTolerance = Length2.FromNullable(1d);
        internal static readonly Length2 NearTolerance = Length2.FromNullable(0.01);
        private static readonly Length2 CoarseTolerance = Length2.FromNullable(0.1);
        protected static readonly Coordinate3 NorthPole = Coordinate3.FromAngles(Angle4.FromDegrees(90d), Angle4.Zero);
        protected static readonly Coordinate3 SouthPole = Coordinate3.FromAngles(Angle4.FromDegrees(-90d), Angle4.Zero);
        protected static readonly Angle4 AlmostStraightAngle = Angle4.FromDegrees(179.9);
        private static readonly Angle4 SmallAngle = Angle4.FromDegrees(0.01);
        private static readonly Angle4 Degrees90 = Angle4.FromDegrees(90d);
        private static readonly Angle4 Degrees180 = Angle4.FromDegrees(180d);
        private static readonly Angle4 Degrees360 = Angle4.FromDegrees(360d);
        private static readonly Angle4 NarrowWidth = Angle4.Multiply(2.5, SmallAngle);
        private static readonly Angle Heading90 = Angle.FromDegrees(90d);
        private static readonly Angle HeadingEpsilon = Angle.FromDegrees(1e-5);
        private static readonly Angle Heading180 = Angle.FromDegrees(180d);
        private static readonly Angle Heading270 = Angle.FromDegrees(270d);

        private GeoBox cachedExtents = GeoBox.Invalid();
        private bool? touchesPoleCache;

        public interface IHasPoint
        {
            Coordinate3 Point { get; }
        }

        public Coordinate3 Midpoint()
        {
            return (MidpointOf(this.Start, this.End));
        }

        public abstract bool IsValid { get; }
        public abstract Coordinate3 Start { get; }
        public abstract Coordinate3 End { get; }

        internal SphericalEdge FirstHalf()
        {
            return (ConnectTo(this.Start, this.Midpoint()));
        }
        internal SphericalEdge SecondHalf()
        {
            return (ConnectTo(this.Midpoint(), this.End));
        }

        public abstract GeoBox Bounds { get; }

        public abstract Length2 GetLength();

        /// <summary>
        /// Edges passing within UnitTolerance of a pole are undefined, and the public comparisons
        /// reject them with an ArgumentException.
        /// </summary>
        public bool IsDefined()
        {
            return (!TouchesPole());
        }

        public bool AreBothDefined(SphericalEdge a)
        {
            if (this.IsDefined())
            {
                return (a.IsDefined());
            }
            return (false);
        }

        public abstract Angle LowerChord { get; }
        public abstract Angle UpperChord { get; }
        // The initial bearing under the names the route writers and RouteLeg2 read.
        public Angle Course => LowerChord;
        public Angle Bearing => LowerChord;
        public Angle FinalBearing => UpperChord;
        public abstract Angle ChordBetween(Coordinate3 p0, Coordinate3 p1);
        public abstract Coordinate3 PointAtChord(Coordinate3 p0, Angle p1, Length2 p2);
        internal abstract Coordinate3 MidpointOf(Coordinate3 p0, Coordinate3 p1);
        public abstract SphericalEdge ConnectTo(Coordinate3 p0, Coordinate3 p1);
        internal abstract int Depth { get; }
        public abstract OptionState Hemisphere { get; }
        protected abstract Coordinate3 Antipode(Coordinate3 p0);
        protected abstract bool IsAntipodal();
        protected abstract Coordinate3 PointAtLatitude(Angle4 p0);
        protected abstract bool IsCrossingPole { get; }
        protected abstract bool IsTerminal();
        protected abstract bool SpansPole { get; }

        public bool IsSameAs(SphericalEdge a)
        {
            return (this.IsSameAsWithin(a, DefaultTolerance));
        }

        /// <summary>
        /// Cheapest checks come first. Disjoint padded extents rule out a match, and an endpoint of
        /// either edge lying on the other confirms one. Only after these does the recursive
        /// containment test run.
        /// </summary>
        internal bool IsSameAsWithin(SphericalEdge a, Length2 b)
        {
            if (!AreBothDefined(a))
            {
                throw new ArgumentException(ResourceStrings.GetString(80088));
            }

            GeoBox extentBox1 = GetExtents(b);
            GeoBox extentBox2 = a.GetExtents(b);
            if (!extentBox1.Intersects(extentBox2))
            {
                return (false);
            }

            if (this.HasEndpointOn(a, b) || a.HasEndpointOn(this, b))
            {
                return (true);
            }
            return (this.IsWithin(a));
        }

        internal bool IsWithin(SphericalEdge a)
        {
            if (!AreBothDefined(a))
            {
                throw new ArgumentException(ResourceStrings.GetString(80088));
            }
            return this.IsWithin(a, 0, 0);
        }

        public IEnumerable<Coordinate3> IntersectionsWith(SphericalEdge a)
        {
            return (this.IntersectionsWithin(a, NearTolerance, DefaultTolerance));
        }

        /// <summary>
        /// b is the distance below which two points count as one, and c is how near an endpoint
        /// must be to an edge. Endpoints of a that lie on this edge are added as their projection
        /// clamped to this edge, unless an existing point lies within b. The list is re-sorted only
        /// if such a point was added.
        /// </summary>
        internal IEnumerable<Coordinate3> IntersectionsWithin(SphericalEdge a, Length2 b, Length2 c)
        {
            if (!AreBothDefined(a))
            {
                throw new ArgumentException(ResourceStrings.GetString(80088));
            }

            GeoBox extentBox1 = GetExtents(c);
            GeoBox extentBox2 = a.GetExtents(c);
            if (!extentBox1.Intersects(extentBox2))
            {
                return Enumerable.Empty<Coordinate3>();
            }

            List<Coordinate3> fudgeIPs = this.SharedPointsWithin(a, b).ToList();
            bool fudged = false;
            if (this.PassesNear(a.Start, c))
            {
                Coordinate3 startCandidate = ClampToEdge(Antipode(a.Start));
                if (fudgeIPs.All(p => p.IsFartherThan(startCandidate, b)))
                {
                    fudgeIPs.Add(startCandidate);
                    fudged = true;
                }
            }

            if (this.PassesNear(a.End, c))
            {
                Coordinate3 endCandidate = ClampToEdge(Antipode(a.End));
                if (fudgeIPs.All(p => p.IsFartherThan(endCandidate, b)))
                {
                    fudgeIPs.Add(endCandidate);
                    fudged = true;
                }
            }

            if (fudged)
            {
                fudgeIPs = SortPoints(fudgeIPs).ToList();
            }

            // This edge's own endpoints are compared only against the first and last points. This
            // relies on the list being ordered along this edge.
            if (a.PassesNear(this.Start, c))
            {
                if (!fudgeIPs.Any() || fudgeIPs.First().IsFartherThan(this.Start, b))
                {
                    fudgeIPs.Insert(0, this.Start);
                }
            }

            if (a.PassesNear(this.End, c))
            {
                if (!fudgeIPs.Any() || fudgeIPs.Last().IsFartherThan(this.End, b))
                {
                    fudgeIPs.Add(this.End);
                }
            }

            return (fudgeIPs);
        }

        internal IEnumerable<Coordinate3> SharedPoints(SphericalEdge a)
        {
            return (this.SharedPointsWithin(a, NearTolerance));
        }

        internal IEnumerable<Coordinate3> SharedPointsWithin(SphericalEdge a, Length2 b)
        {
            if (!AreBothDefined(a))
            {
                throw new ArgumentException(ResourceStrings.GetString(80088));
            }

            // Zero-length edges and coinciding edges are reported as sharing no discrete points.
            if (Length2.IsEqual(this.GetLength(), Length2.Zero) || Length2.IsEqual(a.GetLength(), Length2.Zero) || this.CoincidesWith(a))
            {
                return Enumerable.Empty<Coordinate3>();
            }

            SphericalEdge loFragThis, hiFragThis;
            if (TryAlignOverlap(a, out loFragThis, out hiFragThis))
            {
                if (!loFragThis.IsWithin(hiFragThis))
                {
                    return Enumerable.Empty<Coordinate3>();
                }

                return loFragThis.FindIntersections(hiFragThis, b, 0, 0, false);
            }
            else
            {
                return Enumerable.Empty<Coordinate3>();
            }
        }

        public IEnumerable<Coordinate3> OrderAlongEdge(IEnumerable<Coordinate3> a)
        {
            return (a.OrderBy(p => DistanceAlong(p)));
        }

        public IEnumerable<T> OrderAlongEdge<T>(IEnumerable<T> a)
            where T : IHasPoint
        {
            return (a.OrderBy(item => ItemDistanceAlong(item)));
        }

        /// <summary>
        /// Unlike OrderAlongEdge, this orders by plain distance from Start, so it cannot tell which
        /// side of Start a point lies on.
        /// </summary>
        internal IEnumerable<Coordinate3> SortPoints(IEnumerable<Coordinate3> a)
        {
            return (a.OrderBy(p => DistanceFromStart(p)));
        }

        private bool TouchesPole()
        {
            return (this.TouchesPole(UnitTolerance));
        }

        /// <summary>
        /// Only the result at UnitTolerance is cached. Other tolerances are always recomputed.
        /// </summary>
        private bool TouchesPole(Length2 a)
        {
            if (touchesPoleCache.HasValue)
            {
                if (a.IsEqualTo(UnitTolerance))
                {
                    return (touchesPoleCache.Value);
                }
            }

            bool touches =
                this.PassesNear(NorthPole, a)
                || this.PassesNear(SouthPole, a);

            if (a.IsEqualTo(UnitTolerance))
            {
                touchesPoleCache = touches;
            }
            return (touches);
        }

        /// <summary>
        /// Edges coincide when they are in the same hemisphere and each end lies within 0.1 of an
        /// end of the other or of its projection onto the other.
        /// </summary>
        private bool CoincidesWith(SphericalEdge a)
        {
            if (this.Hemisphere != a.Hemisphere)
            {
                return (false);
            }

            bool startNearOther = !this.Start.IsFartherThan(a.Start, CoarseTolerance)
                || !this.Start.IsFartherThan(a.End, CoarseTolerance);
            if (!startNearOther
                && !Length2.IsLessThan(new GreatCircleArc(this.Start, a.Antipode(this.Start)).GetLength(), CoarseTolerance))
            {
                return (false);
            }

            if (!this.End.IsFartherThan(a.Start, CoarseTolerance)
                || !this.End.IsFartherThan(a.End, CoarseTolerance))
            {
                return (true);
            }

            return Length2.IsLessThan(new GreatCircleArc(this.End, a.Antipode(this.End)).GetLength(), CoarseTolerance);
        }

        private void PrepareForContainment(SphericalEdge a, out SphericalEdge b, out SphericalEdge c)
        {
            if (this.HasSignificantOffset(a) && this.TryAlignOverlap(a, out b, out c))
            {
                return;
            }

            b = this;
            c = a;
            return;
        }

        /// <summary>
        /// Tells whether the west or east bounds of the two edges differ by more than a tenth of
        /// the smallest of four spans: the two widths and the two cross gaps. Example: widths 1000
        /// and 2000 with gaps 500 and 2500 give a threshold of 50, so a west offset of 60 returns
        /// true. Bounds that nearly match skip the clipping in TryAlignOverlap.
        /// </summary>
        private bool HasSignificantOffset(SphericalEdge a)
        {
            List<long> areas = new List<long>();
            areas.Add(this.Bounds.SpanValue);
            areas.Add(a.Bounds.SpanValue);
            areas.Add((long)Math.Abs(this.Bounds.EastValue - a.Bounds.WestValue));
            areas.Add((long)Math.Abs(this.Bounds.WestValue - a.Bounds.EastValue));

            long minArea = areas.Min();
            long areaA = Math.Abs(this.Bounds.WestValue - a.Bounds.WestValue);
            long areaB = Math.Abs(this.Bounds.EastValue - a.Bounds.EastValue);
            return (areaA > (minArea / 10)) || (areaB > (minArea / 10));
        }

        /// <summary>
        /// Trims both edges to the part where their longitude ranges overlap, so that later
        /// bisection starts on comparable pieces. It returns false only when the bounds share no
        /// area. In that case b and c are the untouched edges.
        /// </summary>
        private bool TryAlignOverlap(SphericalEdge a, out SphericalEdge b, out SphericalEdge c)
        {
            IEnumerable<GeoBox> sharedSquares = this.Bounds.SubtractPieces(a.Bounds);
            if (!sharedSquares.Any())
            {
                b = this;
                c = a;
                return false;
            }

            // If both edges are narrower than 0.025°, clipping by longitude is unreliable, so both
            // edges are used as they are.
            if (Angle4.LessThan(this.Bounds.LongitudeSpan, NarrowWidth)
                && Angle4.LessThan(a.Bounds.LongitudeSpan, NarrowWidth))
            {
                b = this;
                c = a;
                return true;
            }

            GeoBox intersectionSquare = sharedSquares.First();
            // Each corner longitude is raised by 360 until it is no longer below the point
            // opposite the middle of the overlap. This unrolls the date-line wrap so that the four
            // corners sort in order around the overlap. Example: with an overlap centred on 170°,
            // the threshold is 350°. A corner at -175° is raised twice, to 545°, so it sorts after
            // 170°.
            Angle4 cornerThresh = Angle4.Add(Angle4.FromDegrees((intersectionSquare.West + intersectionSquare.East) / 2d), Degrees180);
            List<Tuple<Angle4, bool>> corners = new List<Tuple<Angle4, bool>>();
            corners.Add(Tuple.Create(Angle4.FromDegrees(this.Bounds.West), true));
            corners.Add(Tuple.Create(Angle4.FromDegrees(this.Bounds.East), true));
            corners.Add(Tuple.Create(Angle4.FromDegrees(a.Bounds.West), false));
            corners.Add(Tuple.Create(Angle4.FromDegrees(a.Bounds.East), false));
            for (int i = 0; i < 4; i++)
            {
                while (Angle4.LessThan(corners[i].Item1, cornerThresh))
                {
                    corners[i] = Tuple.Create(Angle4.Add(corners[i].Item1, Degrees360), corners[i].Item2);
                }
            }
            corners.Sort((x, y) => Angle4.Equal(x.Item1, y.Item1) ? 0 : !Angle4.LessThan(x.Item1, y.Item1) ? 1 : -1);
            // The sort is done, so the corner values are brought back down to 360 or below.
            for (int i = 0; i < 4; i++)
            {
                while (Angle4.GreaterThan(corners[i].Item1, Degrees360))
                {
                    corners[i] = Tuple.Create(Angle4.Subtract(corners[i].Item1, Degrees360), corners[i].Item2);
                }
            }

            bool thisIsNarrow = Angle4.LessThan(this.Bounds.LongitudeSpan, SmallAngle);
            bool otherIsNarrow = Angle4.LessThan(a.Bounds.LongitudeSpan, SmallAngle);
            // The two middle sorted corners belong to the same edge. This means one edge's
            // longitude range lies inside the other's. Only the wider edge is clipped, to the
            // first piece of its box left after removing the inner edge's box.
            if ((corners[1].Item2 == corners[2].Item2))
            {
                if (corners[1].Item2 == true)
                {
                    if (Angle4.LessThan(a.Bounds.LongitudeSpan, NarrowWidth))
                    {
                        b = this;
                        c = a;
                        return true;
                    }
                    // A box narrower than 0.01° is widened by 0.01° on each side, so that
                    // SubtractPieces still leaves a piece to clip against.
                    GeoBox closeToBMoveSquare = !thisIsNarrow
                        ? this.Bounds
                        : new GeoBox(
                            Coordinate3.FromAngles(Angle4.FromDegrees(this.Bounds.South), NormalizeLongitude(Angle4.Subtract(Angle4.FromDegrees(this.Bounds.West), SmallAngle))),
                            Coordinate3.FromAngles(Angle4.FromDegrees(this.Bounds.North), NormalizeLongitude(Angle4.Add(Angle4.FromDegrees(this.Bounds.East), SmallAngle))));
                    GeoBox firstBoxToCrossMe = closeToBMoveSquare.SubtractPieces(a.Bounds).First();
                    b = this;
                    c = a.ClipToBox(firstBoxToCrossMe);
                }
                else
                {
                    if (Angle4.LessThan(this.Bounds.LongitudeSpan, NarrowWidth))
                    {
                        b = this;
                        c = a;
                        return true;
                    }

                    GeoBox closeToAMoveSquare = !otherIsNarrow
                        ? a.Bounds
                        : new GeoBox(
                            Coordinate3.FromAngles(Angle4.FromDegrees(a.Bounds.South), NormalizeLongitude(Angle4.Subtract(Angle4.FromDegrees(a.Bounds.West), SmallAngle))),
                            Coordinate3.FromAngles(Angle4.FromDegrees(a.Bounds.North), NormalizeLongitude(Angle4.Add(Angle4.FromDegrees(a.Bounds.East), SmallAngle))));
                    GeoBox firstBoxToCrossB = closeToAMoveSquare.SubtractPieces(this.Bounds).First();
                    b = ClipToBox(firstBoxToCrossB);
                    c = a;
                }
            }
            else
            if ((corners[0].Item2 == corners[1].Item2))
            {
                GeoBox closeMeMoveSquare = new GeoBox(
                    Coordinate3.FromAngles(Degrees90, NormalizeLongitude(Angle4.Subtract(corners[1].Item1, SmallAngle))),
                    Coordinate3.FromAngles(Angle4.Negate(Degrees90), NormalizeLongitude(Angle4.Add(corners[1].Item1, SmallAngle))));
                if (!thisIsNarrow)
                {
                    GeoBox firstBoxToCrossMe = closeMeMoveSquare.SubtractPieces(this.Bounds).First();
                    b = this.ClipToBox(firstBoxToCrossMe);
                }
                else
                {
                    b = this;
                }

                if (!otherIsNarrow)
                {
                    GeoBox firstBoxToCrossB = closeMeMoveSquare.SubtractPieces(a.Bounds).First();
                    c = a.ClipToBox(firstBoxToCrossB);
                }
                else
                {
                    c = a;
                }
            }
            else if (corners[1].Item2)
            {
                b = thisIsNarrow
                    ? this : ClipAtEastEdge(a.Bounds);
                c = otherIsNarrow
                    ? a : a.ClipAtWestEdge(this.Bounds);
            }
            else
            {
                b = thisIsNarrow
                    ? this : ClipAtWestEdge(a.Bounds);
                c = otherIsNarrow
                    ? a : a.ClipAtEastEdge(this.Bounds);
            }
            return true;
        }

        /// <summary>
        /// Cuts the edge to the points at the box's west and east values, in the order closer to
        /// Start first, so the piece keeps the edge's direction.
        /// </summary>
        private SphericalEdge ClipToBox(GeoBox a)
        {
            Coordinate3 A = PointAtLatitude(Angle4.FromDegrees(a.West));
            Coordinate3 B = PointAtLatitude(Angle4.FromDegrees(a.East));
            bool isA = Length2.IsLessThan(this.ConnectTo(this.Start, A).GetLength(), this.ConnectTo(this.Start, B).GetLength());

            return (
                this
                .ConnectTo(
                    isA
                        ? A
                        : B,
                    isA
                        ? B
                        : A)
                    );
        }

        /// <summary>
        /// Keeps the part of the edge toward whichever endpoint lies farther in longitude from the
        /// box's east edge. The cut point is at the box's west value.
        /// </summary>
        private SphericalEdge ClipAtWestEdge(GeoBox a)
        {
            Coordinate3 A = PointAtLatitude(Angle4.FromDegrees(a.West));
            Coordinate3 B = this.Start;
            Angle4 f1 = AddAnglesWrapped(B.Longitude, Angle4.FromDegrees(a.East));
            B = this.End;
            bool sda = Angle4.GreaterThan(f1, AddAnglesWrapped(B.Longitude, Angle4.FromDegrees(a.East)));

            return (
                this.ConnectTo(
                    sda ? A : this.Start
                    , sda ? this.End : A));
        }

        /// <summary>
        /// This mirrors ClipAtWestEdge. The cut is at the box's east value, measured from its west
        /// edge.
        /// </summary>
        private SphericalEdge ClipAtEastEdge(GeoBox a)
        {
            Coordinate3 B = PointAtLatitude(Angle4.FromDegrees(a.East));
            Coordinate3 A = this.Start;
            Angle4 f1 = AddAnglesWrapped(A.Longitude, Angle4.FromDegrees(a.West));
            A = this.End;
            bool sda = Angle4.GreaterThan(f1, AddAnglesWrapped(A.Longitude, Angle4.FromDegrees(a.West)));

            return (this.ConnectTo(sda ? B : this.Start, sda ? this.End : B));
        }

        private static Angle4 NormalizeLongitude(Angle4 a)
        {
            return (Angle.ConvertToUnitValue(Angle4.ConvertToDms(a)));
        }

        /// <summary>
        /// Returns the difference of a and b. Values above 180 are moved down by 360, so 270
        /// becomes -90.
        /// </summary>
        protected static Angle4 AddAngles(Angle4 a, Angle4 b)
        {
            Angle4 c = Angle.ConvertToUnitValue(Angle4.ConvertToDms(Angle4.Subtract(a, b)));
            if (Angle4.GreaterThan(c, Degrees180))
            {
                c = Angle4.Subtract(c, Degrees360);
            }

            return c;
        }

        protected static Angle4 AddAnglesWrapped(Angle4 a, Angle4 b)
        {
            return (Angle.ConvertToUnitValue(Angle4.ConvertToDms(Angle4.Subtract(a, b)).GetAcuteAngle()));
        }

        /// <summary>
        /// Bounds padded by DefaultTolerance around both ends. The value is computed once and
        /// reused while it is not empty.
        /// </summary>
        public GeoBox Extents
        {
            get
            {
                if (this.cachedExtents.IsEmpty)
                {
                    this.cachedExtents = this.Bounds
                        .Union(new GeoBox(new GeoPoint(this.Start), DefaultTolerance))
                        .Union(new GeoBox(new GeoPoint(this.End), DefaultTolerance));
                }
                return (cachedExtents);
            }
        }

        /// <summary>
        /// Only DefaultTolerance uses the cache. Any other tolerance builds a new box each call.
        /// </summary>
        private GeoBox GetExtents(Length2 a)
        {
            if (a.IsEqualTo(DefaultTolerance))
            {
                return Extents;
            }
            else
            {
                GeoBox extents =
                    Bounds.Union(new GeoBox(new GeoPoint(Start), a))
                    .Union(new GeoBox(new GeoPoint(End), a))
                    ;
                return extents;
            }
        }

        /// <summary>
        /// Recursive containment test. b is the depth reached on the small edge and c the depth on
        /// the large one. The large edge is halved first, until its Depth is reached and it is
        /// terminal. Then the small edge is halved. Only at the bottom are the pieces compared as
        /// plain great-circle arcs.
        /// </summary>
        private bool IsWithin(SphericalEdge a, int b, int c)
        {
            if (!this.Bounds.Intersects(a.Bounds))
            {
                return (false);
            }

            SphericalEdge small, large;
            this.PrepareForContainment(a, out small, out large);

            if (small.Crosses(large))
            {
                return (true);
            }

            // An edge that crosses the pole, paired with an edge in the same hemisphere, is not
            // treated as contained here.
            if (small.Hemisphere == large.Hemisphere
                && small.IsCrossingPole)
            {
                return false;
            }

            if (c < large.Depth || !large.IsTerminal())
            {
                if (!large.FirstHalf().IsWithin(small, c + 1, b)
                    && !large.SecondHalf().IsWithin(small, c + 1, b))
                    return false;
                else
                    return true;
            }
            if (b < this.Depth || !small.IsTerminal())
            {
                if (!small.FirstHalf().IsWithin(large, b + 1, c)
                    && !small.SecondHalf().IsWithin(large, b + 1, c))
                    return false;
                else
                    return true;
            }

            GreatCircleArc smallArc = small.ToGreatCircleArc();
            GreatCircleArc largeArc = large.ToGreatCircleArc();
            return smallArc.Crosses(largeArc);
        }

        private GreatCircleArc ToGreatCircleArc()
        {
            if (this is GreatCircleArc)
            {
                return this as GreatCircleArc;
            }
            return new GreatCircleArc(this.Start, this.End);
        }

        /// <summary>
        /// Finds where this edge and a meet. The flag e marks that the two edges have swapped roles
        /// through the recursion, and each recursive call passes !e whenever it swaps them. Results
        /// are therefore sorted along whichever edge was the caller's own: a when e is set, this
        /// otherwise.
        /// </summary>
        private List<Coordinate3> FindIntersections(SphericalEdge a, Length2 b, int c, int d, bool e)
        {
            if (Crosses(a))
            {
                // If a crosses this edge and its ends lie in different hemispheres (latitude above
                // zero against zero or below), split a. Each half is searched on its own, so the
                // searches do not depend on the sign of the latitude.
                if (d < a.Depth
                    && (a.Start.Latitude.Degrees > 0d) != (a.End.Latitude.Degrees > 0d))
                {
                    Coordinate3 split = a.Midpoint();
                    int step = 1;
                    List<Coordinate3> firstFound, secondFound;
                    // The first pass splits at a's midpoint. Each later pass moves the split
                    // halfway back toward a.Start. The loop ends once the two halves report an odd
                    // number of points in total. Step drops to 0 after the first pass, so repeat
                    // passes do not deepen the recursion any further.
                    do
                    {
                        SphericalEdge firstPart = a.ConnectTo(a.Start, split);
                        SphericalEdge secondPart = a.ConnectTo(split, a.End);
                        firstFound = firstPart.IsWithin(this, d + step, c) ? firstPart.FindIntersections(this, b, d + step, c, !e) : new List<Coordinate3>();
                        secondFound = secondPart.IsWithin(this, d + step, c) ? secondPart.FindIntersections(this, b, d + step, c, !e) : new List<Coordinate3>();
                        split = a.MidpointOf(a.Start, split);
                        step = 0;
                    } while ((firstFound.Count + secondFound.Count) % 2 == 0);
                    // These points were found with a's halves as the caller, so each is passed
                    // through this edge's Antipode before the points are sorted.
                    List<Coordinate3> found = firstFound.Concat(secondFound).Select(p => Antipode(p)).ToList();
                    return (e ? a : this).SortPoints(found).ToList();
                }

                // This is the same hemisphere split, applied to this edge when a could not be
                // split. Here this edge stays the caller, so no Antipode mapping is needed.
                if (c < this.Depth
                    && (this.Start.Latitude.Degrees > 0d) != (this.End.Latitude.Degrees > 0d))
                {
                    Coordinate3 split = this.Midpoint();
                    int step = 1;
                    List<Coordinate3> firstFound, secondFound;
                    do
                    {
                        SphericalEdge firstPart = ConnectTo(this.Start, split);
                        SphericalEdge secondPart = ConnectTo(split, this.End);
                        firstFound = firstPart.IsWithin(a, c + step, d) ? firstPart.FindIntersections(a, b, c + step, d, e) : new List<Coordinate3>();
                        secondFound = secondPart.IsWithin(a, c + step, d) ? secondPart.FindIntersections(a, b, c + step, d, e) : new List<Coordinate3>();
                        split = MidpointOf(this.Start, split);
                        step = 0;
                    } while ((firstFound.Count + secondFound.Count) % 2 == 0);
                    List<Coordinate3> found = firstFound.Concat(secondFound).ToList();
                    return (e ? a : this).SortPoints(found).ToList();
                }

                return new List<Coordinate3> { FindSingleIntersection(a, b, c, d, e) };
            }

            // The two parts leave a gap of 1% of a's length around its middle. For a length of 100
            // the lower part is 0 to 49.5 and the upper part is 50.5 to 100. If both parts are
            // within this edge, the edges meet twice, once on each side.
            SphericalEdge lowerPart = a.ConnectTo(a.Start, a.PointAtChord(a.Start, a.LowerChord, Length2.Multiply(0.495, a.GetLength())));
            SphericalEdge upperPart = a.ConnectTo(a.PointAtChord(a.Start, a.LowerChord, Length2.Multiply(0.505, a.GetLength())), a.End);
            bool lowerInside = lowerPart.IsWithin(this, d, c);
            bool upperInside = upperPart.IsWithin(this, d, c);
            if (lowerInside && upperInside)
            {
                List<Coordinate3> both = new List<Coordinate3>
                {
                    lowerPart.FindSingleIntersection(this, b, d, c, !e),
                    upperPart.FindSingleIntersection(this, b, d, c, !e)
                };
                // When e is set, the points belong to a's frame, and the caller sorts them itself.
                if (!e)
                {
                    both = SortPoints(both).ToList();
                }
                return both;
            }

            // The middle piece runs from 49% to 51% of the length, so it overlaps both the lower
            // and upper parts by 0.5% each. A meeting near the exact middle is caught here.
            Coordinate3 nearMiddle = a.PointAtChord(a.Start, a.LowerChord, Length2.Multiply(0.49, a.GetLength()));
            Coordinate3 farMiddle = a.PointAtChord(a.Start, a.LowerChord, Length2.Multiply(0.51, a.GetLength()));
            SphericalEdge middlePart = a.ConnectTo(nearMiddle, farMiddle);
            if (middlePart.IsWithin(this, d, c))
            {
                // The meeting lies near the middle and one side also reports containment, so the
                // search continues on that side together with the middle piece.
                if (lowerInside)
                {
                    return a.ConnectTo(a.Start, farMiddle).FindIntersections(this, b, d, c, !e);
                }
                if (upperInside)
                {
                    return a.ConnectTo(nearMiddle, a.End).FindIntersections(this, b, d, c, !e);
                }
                return middlePart.FindIntersections(this, b, d, c, !e);
            }
            if (lowerInside)
            {
                return lowerPart.FindIntersections(this, b, d, c, !e);
            }
            if (upperInside)
            {
                return upperPart.FindIntersections(this, b, d, c, !e);
            }

            // Nothing is contained at this tolerance. As a last step, endpoints and a's midpoint
            // that lie within CoarseTolerance of the other edge are collected. Each is taken in
            // the caller's frame as set by e.
            List<Coordinate3> nearPoints = new List<Coordinate3>();
            if (a.PassesNear(this.Start, CoarseTolerance))
            {
                nearPoints.Add(e ? a.Antipode(this.Start) : this.Start);
            }
            if (a.PassesNear(this.End, CoarseTolerance))
            {
                nearPoints.Add(e ? a.Antipode(this.End) : this.End);
            }
            if (PassesNear(a.Start, CoarseTolerance))
            {
                nearPoints.Add(e ? a.Start : Antipode(a.Start));
            }
            if (PassesNear(a.Midpoint(), CoarseTolerance))
            {
                nearPoints.Add(e ? a.Midpoint() : Antipode(a.Midpoint()));
            }
            if (PassesNear(a.End, CoarseTolerance))
            {
                nearPoints.Add(e ? a.End : Antipode(a.End));
            }
            // Drops each point that lies closer than b to the point kept before it. The i-- makes
            // the loop re-check the same index after a removal, so runs of three or more near
            // points collapse to one.
            for (int i = 1; i < nearPoints.Count; i++)
            {
                if (Length2.IsLessThan(ConnectTo(nearPoints[i - 1], nearPoints[i]).GetLength(), b))
                {
                    nearPoints.RemoveAt(i);
                    i--;
                }
            }
            return (e ? a : this).SortPoints(nearPoints).ToList();
        }

        private Coordinate3 FindSingleIntersection(SphericalEdge a, Length2 b, int c, int d, bool e)
        {
            Coordinate3 found = BisectForIntersection(a, b, c, d, true, e);
            if (found.IsValid)
            {
                return found;
            }
            return FindClosestApproach(a, b, c, d, e);
        }

        /// <summary>
        /// Halves a alternately with this edge, swapping roles each step, until the caller's own
        /// edge is shorter than b. A second half that is no longer contained yields an invalid
        /// point.
        /// </summary>
        private Coordinate3 BisectForIntersection(SphericalEdge a, Length2 b, int c, int d, bool isFirstHalf, bool swapped)
        {
            if (!swapped && Length2.IsLessThan(GetLength(), b))
            {
                if (isFirstHalf || IsWithin(a, c, d))
                {
                    return this.Start;
                }
                return Coordinate3.Invalid();
            }

            SphericalEdge firstHalf = a.FirstHalf();
            if (firstHalf.IsWithin(this, d + 1, c))
            {
                return firstHalf.BisectForIntersection(this, b, d + 1, c, true, !swapped);
            }
            return a.SecondHalf().BisectForIntersection(this, b, d + 1, c, false, !swapped);
        }

        /// <summary>
        /// This is the fallback when bisection finds no point. It descends into whichever half of a
        /// is contained, and with nothing contained it returns whichever of five candidates has the
        /// shortest gap to its projection.
        /// </summary>
        private Coordinate3 FindClosestApproach(SphericalEdge a, Length2 b, int c, int d, bool e)
        {
            if (!e && Length2.IsLessThan(GetLength(), b))
            {
                return this.Start;
            }

            SphericalEdge firstHalf = a.FirstHalf();
            SphericalEdge secondHalf = a.SecondHalf();
            if (firstHalf.IsWithin(this, d + 1, c))
            {
                return firstHalf.FindClosestApproach(this, b, d + 1, c, !e);
            }
            if (secondHalf.IsWithin(this, d + 1, c))
            {
                return secondHalf.FindClosestApproach(this, b, d + 1, c, !e);
            }

            Coordinate3 nearThisStart = a.Antipode(this.Start);
            Coordinate3 nearThisEnd = a.Antipode(this.End);
            Coordinate3 nearOtherStart = Antipode(a.Start);
            Coordinate3 nearOtherMiddle = Antipode(a.Midpoint());
            Coordinate3 nearOtherEnd = Antipode(a.End);
            List<Length2> gaps = new List<Length2> { new GreatCircleArc(this.Start, nearThisStart).GetLength() };
            gaps.Add(new GreatCircleArc(this.End, nearThisEnd).GetLength());
            gaps.Add(new GreatCircleArc(a.Start, nearOtherStart).GetLength());
            gaps.Add(new GreatCircleArc(a.Midpoint(), nearOtherMiddle).GetLength());
            gaps.Add(new GreatCircleArc(a.End, nearOtherEnd).GetLength());
            switch (gaps.IndexOf(gaps.Min()))
            {
                case 0: return (!e ? this.Start : nearThisStart);
                case 1: return (!e ? this.End : nearThisEnd);
                case 2: return (!e ? nearOtherStart : a.Start);
                case 3: return (!e ? nearOtherMiddle : a.Midpoint());
                case 4: return (!e ? nearOtherEnd : a.End);
                default: throw new Exception(ResourceStrings.GetString(80203));
            }
        }

        private bool HasEndpointOn(SphericalEdge a, Length2 b)
        {
            return a.PassesNear(this.Start, b) || a.PassesNear(this.End, b);
        }

        private bool PassesNear(Coordinate3 a, Length2 b)
        {
            if (!a.IsFartherThan(this.Start, b) || !a.IsFartherThan(this.End, b))
            {
                return true;
            }

            // Converts the tolerance to the box encoding. Nautical miles divided by 60 gives
            // degrees, and times 1e7 gives encoded units. Example: 0.01 NM gives 0.01 / 60 × 1e7 =
            // 1666 units.
            int margin = (int)(b.ValueIn(Length2.LengthUnit.NauticalMiles) / 60d * 1e+07);
            GeoBox pointBox = new GeoBox(a).Translate(margin, margin);
            // A box that reaches a pole covers every longitude, so it is widened to the full -180
            // to 180 range.
            if (pointBox.NorthValue == CoordinateEncoding.PoleValue || pointBox.SouthValue == -CoordinateEncoding.PoleValue)
            {
                pointBox = new GeoBox(pointBox.South, pointBox.North, -180d, 180d, Severity2.None);
            }
            if (!this.Bounds.Intersects(pointBox))
            {
                return false;
            }

            Coordinate3 projected = Antipode(a);
            if (a.IsFartherThan(projected, b))
            {
                return false;
            }

            Length2 toStart = ConnectTo(projected, this.Start).GetLength();
            Length2 toEnd = ConnectTo(projected, this.End).GetLength();
            // If the distances from the projected point to both ends add up to more than the edge
            // length plus 1, the point projects beyond an end of the edge.
            if (Length2.IsGreaterThan(Length2.Add(toStart, toEnd), Length2.Add(GetLength(), Length2.FromNullable(1d))))
            {
                return false;
            }
            // An edge that spans a pole can satisfy the sum test from its far side. So each half
            // is checked against the midpoint as well, with one meter of slack.
            if (!this.SpansPole)
            {
                return true;
            }

            Coordinate3 middle = Midpoint();
            Length2 toMiddle = ConnectTo(projected, middle).GetLength();
            Length2 startToMiddle = ConnectTo(this.Start, middle).GetLength();
            Length2 middleToEnd = Length2.Subtract(GetLength(), startToMiddle);
            if (Length2.IsGreaterThan(Length2.Add(toStart, toMiddle), Length2.Add(startToMiddle, Length2.Meter)))
            {
                return false;
            }
            if (Length2.IsGreaterThan(Length2.Add(toMiddle, toEnd), Length2.Add(middleToEnd, Length2.Meter)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A point alongside the edge is kept. Otherwise it snaps to the nearer endpoint, and a tie
        /// goes to Start.
        /// </summary>
        private Coordinate3 ClampToEdge(Coordinate3 a)
        {
            if (IsAlongside(a))
            {
                return (a);
            }

            Length2 A = this.ConnectTo(this.Start, a).GetLength();
            Length2 B = this.ConnectTo(this.End, a).GetLength();
            if (!Length2.IsLessThanOrEqual(A, B))
            {
                return (this.End);
            }
            return (this.Start);
        }

        /// <summary>
        /// Alongside means the angle between the edge and the point is under 90° at both ends, so
        /// the point projects between the ends.
        /// </summary>
        private bool IsAlongside(Coordinate3 a)
        {
            if (a.EqualsCoordinate(this.Start) || a.EqualsCoordinate(this.End))
            {
                return (true);
            }

            Angle heading1To = ChordBetween(this.Start, a);
            Angle heading2To = ChordBetween(this.End, a);
            Angle headingCornerMeTo1 = Angle.Subtract(heading1To, this.LowerChord).GetAcuteAngle();
            Angle headingCornerMeTo2 = Angle.Subtract(heading2To, this.UpperChord.Opposite()).GetAcuteAngle();
            return Angle.LessThan(headingCornerMeTo1, Heading90) && Angle.LessThan(headingCornerMeTo2, Heading90);
        }

        private bool Crosses(SphericalEdge a)
        {
            bool swapped;
            // When the first check already asked a, the second check from a's side is skipped.
            if (
                CheckCrossing(a, false, true, true, out swapped)
                && (swapped || a.CheckCrossing(this, false, true, true, out swapped))
                )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private enum Side
        {
            Low,
            High,
            LowTouch,
            HighTouch,
            Crossing,
            Undefined,
        }

        private enum Outcome
        {
            Yes,
            Decided,
            No,
            Retry,
        }

        /// <summary>
        /// Decides whether a crosses this edge, as seen from this edge's start or, with fromEnd,
        /// from its end. Retry tries once from the other end, and allowRetry is then false. Decided
        /// hands the question to a with both retry and swap disabled, which bounds the recursion at
        /// two levels. In that case swapped reports that a has already been consulted.
        /// </summary>
        private bool CheckCrossing(SphericalEdge a, bool fromEnd, bool allowRetry, bool allowSwap, out bool swapped)
        {
            swapped = false;

            bool? otherFromEnd;
            Outcome outcome = this.Classify(a, fromEnd, out otherFromEnd);

            switch (outcome)
            {
                case Outcome.Yes:
                    return true;
                case Outcome.Decided:
                    swapped = true;
                    if (!allowSwap)
                        return false;
                    bool ignored;
                    return a.CheckCrossing(this, otherFromEnd.Value, false, false, out ignored);
                case Outcome.No:
                    return false;
                case Outcome.Retry:
                    if (!allowRetry)
                        return false;
                    return this.CheckCrossing(a, !fromEnd, false, allowSwap, out swapped);
                default:
                    throw new Exception(string.Format(ResourceStrings.GetString(80316), outcome));
            }
        }

        private Outcome Classify(SphericalEdge a, bool fromEnd, out bool? otherFromEnd)
        {
            Side startSide = this.SideOf(a.Start, fromEnd);
            Side endSide = this.SideOf(a.End, fromEnd);
            return Resolve(startSide, endSide, out otherFromEnd);
        }

        /// <summary>
        /// Low on one side with High on the other is a clean crossing. A side paired with its own
        /// Touch value is decided from a's side, starting from its end or start as set in
        /// otherFromEnd. Any Undefined side forces a retry from the other end of this edge.
        /// </summary>
        private static Outcome Resolve(Side a, Side b, out bool? otherFromEnd)
        {
            otherFromEnd = null;
            if (a == Side.Undefined || b == Side.Undefined)
            {
                return Outcome.Retry;
            }
            if (a == Side.Low || a == Side.High)
            {
                if (b == Mirror(a))
                {
                    return Outcome.Yes;
                }
                if (a == Side.Low && b == Side.LowTouch || a == Side.High && b == Side.HighTouch)
                {
                    otherFromEnd = true;
                    return Outcome.Decided;
                }
                return Outcome.No;
            }
            if (b == Side.Low && a == Side.LowTouch || b == Side.High && a == Side.HighTouch)
            {
                otherFromEnd = false;
                return Outcome.Decided;
            }
            return Outcome.No;
        }

        /// <summary>
        /// A point within a millimeter of the reference end has no usable heading, so it is
        /// Undefined.
        /// </summary>
        private Side SideOf(Coordinate3 a, bool fromEnd)
        {
            Angle offset;
            if (fromEnd)
            {
                if (!this.End.IsFartherThan(a, Length2.Millimeter))
                {
                    return Side.Undefined;
                }
                offset = Angle.Subtract(ChordBetween(this.End, a), this.UpperChord.Opposite());
            }
            else
            {
                if (!this.Start.IsFartherThan(a, Length2.Millimeter))
                {
                    return Side.Undefined;
                }
                offset = Angle.Subtract(ChordBetween(this.Start, a), this.LowerChord);
            }
            return SideFromHeading(offset);
        }

        private static Side Mirror(Side a)
        {
            switch (a)
            {
                case Side.Low:
                    return Side.High;
                case Side.High:
                    return Side.Low;
                case Side.LowTouch:
                    return Side.HighTouch;
                case Side.HighTouch:
                    return Side.LowTouch;
                default:
                    return (a);
            }
        }

        /// <summary>
        /// Offset bands: 1e-5° or less either way is Undefined. Below 90 is Low, below 180 is
        /// HighTouch, exactly 180 is Crossing, up to 270 inclusive is LowTouch, and the rest is
        /// High.
        /// </summary>
        private static Side SideFromHeading(Angle a)
        {
            if (Angle.LessThanOrEqual(a.GetAcuteAngle(), HeadingEpsilon))
            {
                return Side.Undefined;
            }
            if (Angle.LessThan(a, Heading90))
            {
                return Side.Low;
            }
            if (Angle.LessThan(a, Heading180))
            {
                return Side.HighTouch;
            }
            if (Angle.AreEqual(a, Heading180))
            {
                return Side.Crossing;
            }
            if (Angle.LessThanOrEqual(a, Heading270))
            {
                return Side.LowTouch;
            }
            return Side.High;
        }

        /// <summary>
        /// This is the projection of the straight distance onto the edge's start heading. It goes
        /// negative for points behind Start.
        /// </summary>
        private Length2 DistanceAlong(Coordinate3 a)
        {
            return Length2.Multiply(Angle.Subtract(this.LowerChord, ChordBetween(this.Start, a)).GetCosine(), ConnectTo(this.Start, a).GetLength());
        }

        private Length2 ItemDistanceAlong<T>(T a)
            where T : IHasPoint
        {
            return Length2.Multiply(Angle.Subtract(this.LowerChord, ChordBetween(this.Start, a.Point)).GetCosine(), ConnectTo(this.Start, a.Point).GetLength());
        }

        private Length2 DistanceFromStart(Coordinate3 a)
        {
            return ConnectTo(this.Start, a).GetLength();
        }
    }
}
