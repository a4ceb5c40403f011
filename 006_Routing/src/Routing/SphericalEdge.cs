/*
 * Provides the shared geometry for an edge between two points on a sphere, while subclasses supply
 * the path itself through the abstract bearing, projection, midpoint, Depth and ConnectTo members.
 * The sameness, shared-point and intersection queries first throw an ArgumentException for any
 * edge that passes within UnitTolerance of a pole. The sameness and intersection queries then
 * discard pairs whose padded extents do not meet. Containment (IsWithin) trims both edges to their
 * common longitude range and halves them recursively, and a bearing-based side test (Crosses) can
 * settle the answer at each level. Intersection search builds on containment: it bisects while the
 * two edges swap roles, and a swapped flag tracks which edge's frame each result belongs to. Each
 * instance lazily caches its padded extents and its pole-touch result and never clears either.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Apart from the few GreatCircleArc measurements, every query here is built from Start, End,
    /// Bounds and the abstract members, so a new edge kind only has to implement those members
    /// consistently.
    /// </summary>
    public abstract class SphericalEdge
    {
        /// <summary>
        /// Serves both as the default sameness tolerance and as the padding of the cached Extents
        /// box. GetExtents returns that cache only when it is handed exactly this tolerance.
        /// </summary>
        internal static readonly Length2 DefaultTolerance = Length2.FromNullable(0.01);
        /// <summary>
        /// This is the distance that decides whether an edge touches a pole. Only results computed
        /// with this tolerance are stored in touchesPoleCache.
        /// </summary>
        private static readonly Length2 UnitTolerance = Length2.FromNullable(1d);
        /// <summary>
        /// Has the same value as DefaultTolerance but is a separate field. It is the point-merging
        /// tolerance for IntersectionsWith and SharedPoints.
        /// </summary>
        internal static readonly Length2 NearTolerance = Length2.FromNullable(0.01);
        /// <summary>
        /// Used by CoincidesWith and by the last-resort near-point collection in FindIntersections,
        /// where a looser match than the default is accepted.
        /// </summary>
        private static readonly Length2 CoarseTolerance = Length2.FromNullable(0.1);
        /// <summary>
        /// Both poles are built at latitude ±90 with longitude zero. They are only used as targets
        /// for PassesNear, which measures distance, so the longitude chosen does not affect the
        /// result.
        /// </summary>
        protected static readonly Coordinate3 NorthPole = Coordinate3.FromAngles(Angle4.FromDegrees(90d), Angle4.Zero);
        protected static readonly Coordinate3 SouthPole = Coordinate3.FromAngles(Angle4.FromDegrees(-90d), Angle4.Zero);
        protected static readonly Angle4 AlmostStraightAngle = Angle4.FromDegrees(179.9);
        /// <summary>
        /// This is 0.01 degrees. It marks an edge as narrow in TryAlignOverlap and is the margin
        /// added on each side when a narrow box is widened.
        /// </summary>
        private static readonly Angle4 SmallAngle = Angle4.FromDegrees(0.01);
        private static readonly Angle4 Degrees90 = Angle4.FromDegrees(90d);
        private static readonly Angle4 Degrees180 = Angle4.FromDegrees(180d);
        private static readonly Angle4 Degrees360 = Angle4.FromDegrees(360d);
        /// <summary>
        /// 2.5 × 0.01 = 0.025 degrees. When both edges are narrower than this, TryAlignOverlap
        /// leaves them untrimmed.
        /// </summary>
        private static readonly Angle4 NarrowWidth = Angle4.Multiply(2.5, SmallAngle);
        private static readonly Angle Heading90 = Angle.FromDegrees(90d);
        /// <summary>
        /// An offset whose acute angle is within 1e-5 degrees of the edge's own bearing makes
        /// SideFromHeading return Undefined, which in turn forces a retry from the other end.
        /// </summary>
        private static readonly Angle HeadingEpsilon = Angle.FromDegrees(1e-5);
        private static readonly Angle Heading180 = Angle.FromDegrees(180d);
        private static readonly Angle Heading270 = Angle.FromDegrees(270d);

        /// <summary>
        /// Filled by the Extents getter on first read while it reports IsEmpty. Nothing resets it
        /// afterwards, so it reflects Start, End and Bounds as they were at that first read.
        /// </summary>
        private GeoBox cachedExtents = GeoBox.Invalid();
        /// <summary>
        /// Stays null until TouchesPole runs with UnitTolerance. It then holds that one result, and
        /// calls with any other tolerance neither read nor write it.
        /// </summary>
        private bool? touchesPoleCache;

        /// <summary>
        /// Lets OrderAlongEdge&lt;T&gt; sort arbitrary items by the coordinate they expose, using
        /// the same signed distance as the coordinate overload.
        /// </summary>
        public interface IHasPoint
        {
            Coordinate3 Point { get; }
        }

        /// <summary>
        /// The subclass MidpointOf decides what the middle of the path is. FirstHalf, SecondHalf,
        /// PassesNear and the splits in FindIntersections all depend on it.
        /// </summary>
        public Coordinate3 Midpoint()
        {
            return (MidpointOf(this.Start, this.End));
        }

        public abstract bool IsValid { get; }
        public abstract Coordinate3 Start { get; }
        public abstract Coordinate3 End { get; }

        /// <summary>
        /// The two halves share the midpoint, so together they cover the whole edge. Recursive
        /// bisection in IsWithin, BisectForIntersection and FindClosestApproach relies on this.
        /// </summary>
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
        /// An edge counts as defined when it does not pass within UnitTolerance of either pole. The
        /// result is cached after the first call.
        /// </summary>
        public bool IsDefined()
        {
            return (!TouchesPole());
        }

        /// <summary>
        /// Short-circuits, so other's pole test, and with it other's cache, is only computed when
        /// this edge is defined.
        /// </summary>
        public bool AreBothDefined(SphericalEdge other)
        {
            if (this.IsDefined())
            {
                return (other.IsDefined());
            }
            return (false);
        }

        public abstract Angle StartBearing { get; }
        public abstract Angle EndBearing { get; }
        // The initial bearing under the names the route writers and RouteLeg2 read.
        public Angle Course => StartBearing;
        public Angle Bearing => StartBearing;
        public Angle FinalBearing => EndBearing;
        public abstract Angle BearingBetween(Coordinate3 start, Coordinate3 end);
        public abstract Coordinate3 Destination(Coordinate3 origin, Angle bearing, Length2 distance);
        internal abstract Coordinate3 MidpointOf(Coordinate3 first, Coordinate3 second);
        public abstract SphericalEdge ConnectTo(Coordinate3 start, Coordinate3 end);
        /// <summary>
        /// IsWithin and FindIntersections keep halving an edge while their depth counter is below
        /// this value.
        /// </summary>
        internal abstract int Depth { get; }
        public abstract OptionState Hemisphere { get; }
        /// <summary>
        /// The result may lie beyond Start or End. PassesNear checks the span separately, and
        /// ClampToEdge pulls such points back onto an endpoint.
        /// </summary>
        protected abstract Coordinate3 Project(Coordinate3 point);
        protected abstract bool IsAntipodal();
        /// <summary>
        /// The clipping helpers use this to cut the edge where it reaches a box's west or east
        /// longitude.
        /// </summary>
        protected abstract Coordinate3 PointAtLongitude(Angle4 longitude);
        protected abstract bool IsCrossingPole { get; }
        protected abstract bool IsTerminal();
        protected abstract bool SpansPole { get; }

        /// <summary>
        /// Passing DefaultTolerance lets GetExtents reuse the cached Extents box instead of
        /// rebuilding it.
        /// </summary>
        public bool IsSameAs(SphericalEdge other)
        {
            return (this.IsSameAsWithin(other, DefaultTolerance));
        }

        /// <summary>
        /// Uses three stages: padded extents that do not meet reject at once, an endpoint of either
        /// edge lying within tolerance of the other accepts at once, and otherwise the recursive
        /// containment test decides. Two edges that only meet at an endpoint therefore already
        /// count as the same.
        /// </summary>
        internal bool IsSameAsWithin(SphericalEdge other, Length2 tolerance)
        {
            if (!AreBothDefined(other))
            {
                throw new ArgumentException(ResourceStrings.GetString(80088));
            }

            // The boxes are padded by tolerance around each endpoint, so edges whose endpoints are
            // close but fall on opposite sides of a box border still reach the later stages.
            GeoBox extentBox1 = GetExtents(tolerance);
            GeoBox extentBox2 = other.GetExtents(tolerance);
            if (!extentBox1.Intersects(extentBox2))
            {
                return (false);
            }

            if (this.HasEndpointOn(other, tolerance) || other.HasEndpointOn(this, tolerance))
            {
                return (true);
            }
            return (this.IsWithin(other));
        }

        /// <summary>
        /// Starts the recursive containment test with both depth counters at zero.
        /// </summary>
        internal bool IsWithin(SphericalEdge other)
        {
            if (!AreBothDefined(other))
            {
                throw new ArgumentException(ResourceStrings.GetString(80088));
            }
            return this.IsWithin(other, 0, 0);
        }

        public IEnumerable<Coordinate3> IntersectionsWith(SphericalEdge other)
        {
            return (this.IntersectionsWithin(other, NearTolerance, DefaultTolerance));
        }

        /// <summary>
        /// pointTolerance is the distance below which two points count as one, and edgeTolerance is how near an endpoint
        /// must be to an edge. Endpoints of other that lie on this edge are added as their projection
        /// clamped to this edge, unless an existing point lies within pointTolerance. The list is re-sorted only
        /// if such a point was added.
        /// </summary>
        internal IEnumerable<Coordinate3> IntersectionsWithin(SphericalEdge other, Length2 pointTolerance, Length2 edgeTolerance)
        {
            if (!AreBothDefined(other))
            {
                throw new ArgumentException(ResourceStrings.GetString(80088));
            }

            GeoBox extentBox1 = GetExtents(edgeTolerance);
            GeoBox extentBox2 = other.GetExtents(edgeTolerance);
            if (!extentBox1.Intersects(extentBox2))
            {
                return Enumerable.Empty<Coordinate3>();
            }

            // The bisection-based shared points come back sorted along this edge. The point list
            // is built on top of them.
            List<Coordinate3> fudgeIPs = this.SharedPointsWithin(other, pointTolerance).ToList();
            bool fudged = false;
            // An endpoint of other that lies near this edge is added at its projection onto this
            // edge. If that projection falls past an end, ClampToEdge replaces it with the nearer
            // endpoint.
            if (this.PassesNear(other.Start, edgeTolerance))
            {
                Coordinate3 startCandidate = ClampToEdge(Project(other.Start));
                // A candidate is added only if it is farther than pointTolerance from every point
                // already held, so a crossing that was found twice stays as one point.
                if (fudgeIPs.All(p => p.IsFartherThan(startCandidate, pointTolerance)))
                {
                    fudgeIPs.Add(startCandidate);
                    fudged = true;
                }
            }

            if (this.PassesNear(other.End, edgeTolerance))
            {
                Coordinate3 endCandidate = ClampToEdge(Project(other.End));
                if (fudgeIPs.All(p => p.IsFartherThan(endCandidate, pointTolerance)))
                {
                    fudgeIPs.Add(endCandidate);
                    fudged = true;
                }
            }

            // SortPoints orders by distance from Start. The list must be sorted here, because the
            // checks below treat the first element as nearest Start and the last as nearest End.
            if (fudged)
            {
                fudgeIPs = SortPoints(fudgeIPs).ToList();
            }

            // This edge's Start is put at the front when other passes near it, unless the first
            // point already lies within pointTolerance of Start.
            if (other.PassesNear(this.Start, edgeTolerance))
            {
                if (!fudgeIPs.Any() || fudgeIPs.First().IsFartherThan(this.Start, pointTolerance))
                {
                    fudgeIPs.Insert(0, this.Start);
                }
            }

            // Likewise, End is appended last unless the final point already lies within
            // pointTolerance of it.
            if (other.PassesNear(this.End, edgeTolerance))
            {
                if (!fudgeIPs.Any() || fudgeIPs.Last().IsFartherThan(this.End, pointTolerance))
                {
                    fudgeIPs.Add(this.End);
                }
            }

            return (fudgeIPs);
        }

        internal IEnumerable<Coordinate3> SharedPoints(SphericalEdge other)
        {
            return (this.SharedPointsWithin(other, NearTolerance));
        }

        internal IEnumerable<Coordinate3> SharedPointsWithin(SphericalEdge other, Length2 tolerance)
        {
            if (!AreBothDefined(other))
            {
                throw new ArgumentException(ResourceStrings.GetString(80088));
            }

            // Edges of zero length, and edges that CoincidesWith reports as lying along each
            // other, give an empty result before any trimming or bisection is done.
            if (Length2.IsEqual(this.GetLength(), Length2.Zero) || Length2.IsEqual(other.GetLength(), Length2.Zero) || this.CoincidesWith(other))
            {
                return Enumerable.Empty<Coordinate3>();
            }

            SphericalEdge loFragThis, hiFragThis;
            // TryAlignOverlap returns false only when the bounds share no area, and then there is
            // nothing to search.
            if (TryAlignOverlap(other, out loFragThis, out hiFragThis))
            {
                // The trimmed pieces must still reach each other. Otherwise the bisection below
                // would have no meeting point to converge on.
                if (!loFragThis.IsWithin(hiFragThis))
                {
                    return Enumerable.Empty<Coordinate3>();
                }

                // Both depth counters start at zero and swapped starts false, so the points come
                // back sorted along loFragThis, the trimmed piece of this edge.
                return loFragThis.FindIntersections(hiFragThis, tolerance, 0, 0, false);
            }
            else
            {
                return Enumerable.Empty<Coordinate3>();
            }
        }

        /// <summary>
        /// DistanceAlong is a signed key, so points lying behind Start sort before it. For example,
        /// a point 10 from Start at 60 degrees off the start bearing gets cos 60 × 10 = 5.
        /// </summary>
        public IEnumerable<Coordinate3> OrderAlongEdge(IEnumerable<Coordinate3> points)
        {
            return (points.OrderBy(p => DistanceAlong(p)));
        }

        public IEnumerable<T> OrderAlongEdge<T>(IEnumerable<T> items)
            where T : IHasPoint
        {
            return (items.OrderBy(item => ItemDistanceAlong(item)));
        }

        /// <summary>
        /// Unlike OrderAlongEdge, this key is the plain distance from Start. A point behind Start
        /// therefore sorts by how far away it is and not by which side it is on.
        /// </summary>
        internal IEnumerable<Coordinate3> SortPoints(IEnumerable<Coordinate3> points)
        {
            return (points.OrderBy(p => DistanceFromStart(p)));
        }

        private bool TouchesPole()
        {
            return (this.TouchesPole(UnitTolerance));
        }

        /// <summary>
        /// The cache is read and written only for UnitTolerance. Every other tolerance recomputes
        /// both pole distances on every call.
        /// </summary>
        private bool TouchesPole(Length2 tolerance)
        {
            if (touchesPoleCache.HasValue)
            {
                if (tolerance.IsEqualTo(UnitTolerance))
                {
                    return (touchesPoleCache.Value);
                }
            }

            bool touches =
                this.PassesNear(NorthPole, tolerance)
                || this.PassesNear(SouthPole, tolerance);

            if (tolerance.IsEqualTo(UnitTolerance))
            {
                touchesPoleCache = touches;
            }
            return (touches);
        }

        /// <summary>
        /// Returns true when both edges are in the same hemisphere and each end of this edge lies
        /// within CoarseTolerance of an end of other or of its projection onto other. Only the
        /// projection distance is measured, not whether the projection falls inside other's span.
        /// </summary>
        private bool CoincidesWith(SphericalEdge other)
        {
            if (this.Hemisphere != other.Hemisphere)
            {
                return (false);
            }

            bool startNearOther = !this.Start.IsFartherThan(other.Start, CoarseTolerance)
                || !this.Start.IsFartherThan(other.End, CoarseTolerance);
            // Start must be near one of other's endpoints or near its foot on other's path.
            // Failing both ends the test.
            if (!startNearOther
                && !Length2.IsLessThan(new GreatCircleArc(this.Start, other.Project(this.Start)).GetLength(), CoarseTolerance))
            {
                return (false);
            }

            if (!this.End.IsFartherThan(other.Start, CoarseTolerance)
                || !this.End.IsFartherThan(other.End, CoarseTolerance))
            {
                return (true);
            }

            return Length2.IsLessThan(new GreatCircleArc(this.End, other.Project(this.End)).GetLength(), CoarseTolerance);
        }

        /// <summary>
        /// Trims the edges only when their bounds are offset enough to matter. Otherwise, or when
        /// there is no overlap to trim to, the edges are used as they are.
        /// </summary>
        private void PrepareForContainment(SphericalEdge other, out SphericalEdge thisPiece, out SphericalEdge otherPiece)
        {
            if (this.HasSignificantOffset(other) && this.TryAlignOverlap(other, out thisPiece, out otherPiece))
            {
                return;
            }

            thisPiece = this;
            otherPiece = other;
            return;
        }

        /// <summary>
        /// Takes the smallest of the two spans and the two cross gaps (one box's east minus the
        /// other's west). A shift of more than a tenth of that value at the west or east edges
        /// counts as significant. Example: spans 1000 and 800 with cross gaps 900 and 100 give a
        /// minimum of 100 and a threshold of 10 (integer division), so a west-edge difference of 50
        /// returns true.
        /// </summary>
        private bool HasSignificantOffset(SphericalEdge other)
        {
            List<long> areas = new List<long>();
            areas.Add(this.Bounds.SpanValue);
            areas.Add(other.Bounds.SpanValue);
            areas.Add((long)Math.Abs(this.Bounds.EastValue - other.Bounds.WestValue));
            areas.Add((long)Math.Abs(this.Bounds.WestValue - other.Bounds.EastValue));

            long minArea = areas.Min();
            long areaA = Math.Abs(this.Bounds.WestValue - other.Bounds.WestValue);
            long areaB = Math.Abs(this.Bounds.EastValue - other.Bounds.EastValue);
            return (areaA > (minArea / 10)) || (areaB > (minArea / 10));
        }

        /// <summary>
        /// Trims both edges to the part where their longitude ranges overlap, so that later
        /// bisection starts on comparable pieces. It returns false only when the bounds share no
        /// area. In that case thisPiece and otherPiece are the untouched edges.
        /// </summary>
        private bool TryAlignOverlap(SphericalEdge other, out SphericalEdge thisPiece, out SphericalEdge otherPiece)
        {
            // The code treats an empty result as no common area and returns before any trimming.
            IEnumerable<GeoBox> sharedSquares = this.Bounds.SubtractPieces(other.Bounds);
            if (!sharedSquares.Any())
            {
                thisPiece = this;
                otherPiece = other;
                return false;
            }

            // When both edges are narrower than 0.025 degrees, they are accepted as comparable
            // without cutting.
            if (Angle4.LessThan(this.Bounds.LongitudeSpan, NarrowWidth)
                && Angle4.LessThan(other.Bounds.LongitudeSpan, NarrowWidth))
            {
                thisPiece = this;
                otherPiece = other;
                return true;
            }

            GeoBox intersectionSquare = sharedSquares.First();
            // The threshold is the longitude opposite the centre of the first shared box. Corners
            // are unwrapped relative to it, so ranges that cross the ±180 line still sort in their
            // true order.
            Angle4 cornerThresh = Angle4.Add(Angle4.FromDegrees((intersectionSquare.West + intersectionSquare.East) / 2d), Degrees180);
            List<Tuple<Angle4, bool>> corners = new List<Tuple<Angle4, bool>>();
            corners.Add(Tuple.Create(Angle4.FromDegrees(this.Bounds.West), true));
            corners.Add(Tuple.Create(Angle4.FromDegrees(this.Bounds.East), true));
            corners.Add(Tuple.Create(Angle4.FromDegrees(other.Bounds.West), false));
            corners.Add(Tuple.Create(Angle4.FromDegrees(other.Bounds.East), false));
            // Each corner is raised by 360 until it is no longer below the threshold. Example:
            // with an overlap centred at 170 the threshold is 350, and corners 160, 175 and -175
            // become 520, 535 and 545, which keeps -175 just east of 175.
            for (int i = 0; i < 4; i++)
            {
                while (Angle4.LessThan(corners[i].Item1, cornerThresh))
                {
                    corners[i] = Tuple.Create(Angle4.Add(corners[i].Item1, Degrees360), corners[i].Item2);
                }
            }
            // Ascending order. Item2 marks which edge a corner came from: true for this, false for
            // other.
            corners.Sort((x, y) => Angle4.Equal(x.Item1, y.Item1) ? 0 : !Angle4.LessThan(x.Item1, y.Item1) ? 1 : -1);
            // Brings the corners back to at most 360 degrees, so corners[1].Item1 can be used as a
            // longitude below. For example, 520 becomes 160.
            for (int i = 0; i < 4; i++)
            {
                while (Angle4.GreaterThan(corners[i].Item1, Degrees360))
                {
                    corners[i] = Tuple.Create(Angle4.Subtract(corners[i].Item1, Degrees360), corners[i].Item2);
                }
            }

            // These use SmallAngle (0.01 degrees), which is tighter than NarrowWidth. A narrow
            // edge is never clipped here, because cutting it at longitudes could leave almost
            // nothing.
            bool thisIsNarrow = Angle4.LessThan(this.Bounds.LongitudeSpan, SmallAngle);
            bool otherIsNarrow = Angle4.LessThan(other.Bounds.LongitudeSpan, SmallAngle);
            // The two middle sorted corners belong to the same edge. This means one edge's
            // longitude range lies inside the other's. Only the wider edge is clipped, to the
            // first piece where its box meets the inner edge's box (SubtractPieces gives the
            // overlap).
            if ((corners[1].Item2 == corners[2].Item2))
            {
                // This edge's corners are the two middle ones, so its range lies inside other's
                // and other is the one that gets clipped.
                if (corners[1].Item2 == true)
                {
                    // If the outer edge is itself narrower than NarrowWidth, both edges are
                    // accepted untouched.
                    if (Angle4.LessThan(other.Bounds.LongitudeSpan, NarrowWidth))
                    {
                        thisPiece = this;
                        otherPiece = other;
                        return true;
                    }
                    // A very narrow inner box is widened by 0.01 degrees on each side, so the
                    // piece taken from it has some longitude width to clip against.
                    GeoBox closeToBMoveSquare = !thisIsNarrow
                        ? this.Bounds
                        : new GeoBox(
                            Coordinate3.FromAngles(Angle4.FromDegrees(this.Bounds.South), NormalizeLongitude(Angle4.Subtract(Angle4.FromDegrees(this.Bounds.West), SmallAngle))),
                            Coordinate3.FromAngles(Angle4.FromDegrees(this.Bounds.North), NormalizeLongitude(Angle4.Add(Angle4.FromDegrees(this.Bounds.East), SmallAngle))));
                    GeoBox firstBoxToCrossMe = closeToBMoveSquare.SubtractPieces(other.Bounds).First();
                    thisPiece = this;
                    otherPiece = other.ClipToBox(firstBoxToCrossMe);
                }
                else
                {
                    // This is the mirror case: other's range lies inside this edge's, so this edge
                    // is the one clipped.
                    if (Angle4.LessThan(this.Bounds.LongitudeSpan, NarrowWidth))
                    {
                        thisPiece = this;
                        otherPiece = other;
                        return true;
                    }

                    GeoBox closeToAMoveSquare = !otherIsNarrow
                        ? other.Bounds
                        : new GeoBox(
                            Coordinate3.FromAngles(Angle4.FromDegrees(other.Bounds.South), NormalizeLongitude(Angle4.Subtract(Angle4.FromDegrees(other.Bounds.West), SmallAngle))),
                            Coordinate3.FromAngles(Angle4.FromDegrees(other.Bounds.North), NormalizeLongitude(Angle4.Add(Angle4.FromDegrees(other.Bounds.East), SmallAngle))));
                    GeoBox firstBoxToCrossB = closeToAMoveSquare.SubtractPieces(this.Bounds).First();
                    thisPiece = ClipToBox(firstBoxToCrossB);
                    otherPiece = other;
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
                    thisPiece = this.ClipToBox(firstBoxToCrossMe);
                }
                else
                {
                    thisPiece = this;
                }

                if (!otherIsNarrow)
                {
                    GeoBox firstBoxToCrossB = closeMeMoveSquare.SubtractPieces(other.Bounds).First();
                    otherPiece = other.ClipToBox(firstBoxToCrossB);
                }
                else
                {
                    otherPiece = other;
                }
            }
            else if (corners[1].Item2)
            {
                thisPiece = thisIsNarrow
                    ? this : ClipAtEastEdge(other.Bounds);
                otherPiece = otherIsNarrow
                    ? other : other.ClipAtWestEdge(this.Bounds);
            }
            else
            {
                // The corners interleave in the order this, other, this, other. The overlap runs
                // from other's west to this edge's east, so the cuts are mirrored.
                thisPiece = thisIsNarrow
                    ? this : ClipAtWestEdge(other.Bounds);
                otherPiece = otherIsNarrow
                    ? other : other.ClipAtEastEdge(this.Bounds);
            }
            return true;
        }

        /// <summary>
        /// Cuts the edge at the box's west and east longitudes and orders the two cut points by
        /// their distance from Start along this edge kind, which keeps the edge's direction.
        /// Example: cut points 30 and 70 from Start give an edge running from the first to the
        /// second.
        /// </summary>
        private SphericalEdge ClipToBox(GeoBox box)
        {
            Coordinate3 A = PointAtLongitude(Angle4.FromDegrees(box.West));
            Coordinate3 B = PointAtLongitude(Angle4.FromDegrees(box.East));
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
        /// Replaces the endpoint whose longitude is farther from the box's east side with the cut
        /// at the box's west longitude, and keeps the other endpoint. sda is true when Start is the
        /// farther one.
        /// </summary>
        private SphericalEdge ClipAtWestEdge(GeoBox box)
        {
            Coordinate3 A = PointAtLongitude(Angle4.FromDegrees(box.West));
            Coordinate3 B = this.Start;
            Angle4 f1 = AddAnglesWrapped(B.Longitude, Angle4.FromDegrees(box.East));
            B = this.End;
            bool sda = Angle4.GreaterThan(f1, AddAnglesWrapped(B.Longitude, Angle4.FromDegrees(box.East)));

            return (
                this.ConnectTo(
                    sda ? A : this.Start
                    , sda ? this.End : A));
        }

        /// <summary>
        /// Mirror of ClipAtWestEdge. The endpoint farther in longitude from the box's west side is
        /// replaced with the cut at the box's east longitude.
        /// </summary>
        private SphericalEdge ClipAtEastEdge(GeoBox box)
        {
            Coordinate3 B = PointAtLongitude(Angle4.FromDegrees(box.East));
            Coordinate3 A = this.Start;
            Angle4 f1 = AddAnglesWrapped(A.Longitude, Angle4.FromDegrees(box.West));
            A = this.End;
            bool sda = Angle4.GreaterThan(f1, AddAnglesWrapped(A.Longitude, Angle4.FromDegrees(box.West)));

            return (this.ConnectTo(sda ? B : this.Start, sda ? this.End : B));
        }

        private static Angle4 NormalizeLongitude(Angle4 angle)
        {
            // Goes through DMS form and Angle.ConvertToUnitValue. The clipping boxes use it after
            // adding or subtracting SmallAngle around a longitude.
            return (Angle.ConvertToUnitValue(Angle4.ConvertToDms(angle)));
        }

        /// <summary>
        /// Computes the difference a − b, normalizes it, and shifts any value above 180 down by 360
        /// into a signed range. For example, a normalized 270 becomes −90.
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
            // Takes the difference a − b and folds it with GetAcuteAngle. The clip helpers use it
            // as a longitude gap that ignores direction.
            return (Angle.ConvertToUnitValue(Angle4.ConvertToDms(Angle4.Subtract(a, b)).GetAcuteAngle()));
        }

        public GeoBox Extents
        {
            get
            {
                if (this.cachedExtents.IsEmpty)
                {
                    // Bounds alone may not fully enclose the endpoints with margin, so a
                    // DefaultTolerance box around each endpoint is merged in.
                    this.cachedExtents = this.Bounds
                        .Union(new GeoBox(new GeoPoint(this.Start), DefaultTolerance))
                        .Union(new GeoBox(new GeoPoint(this.End), DefaultTolerance));
                }
                return (cachedExtents);
            }
        }

        private GeoBox GetExtents(Length2 tolerance)
        {
            if (tolerance.IsEqualTo(DefaultTolerance))
            {
                return Extents;
            }
            else
            {
                // For any other tolerance the padded box is rebuilt on each call and never stored.
                GeoBox extents =
                    Bounds.Union(new GeoBox(new GeoPoint(Start), tolerance))
                    .Union(new GeoBox(new GeoPoint(End), tolerance))
                    ;
                return extents;
            }
        }

        /// <summary>
        /// Recursive containment test. smallDepth is the depth reached on the small edge and largeDepth the depth on
        /// the large one. The large edge is halved first, until its Depth is reached and it is
        /// terminal. Then the small edge is halved. Only at the bottom are the pieces compared as
        /// plain great-circle arcs.
        /// </summary>
        private bool IsWithin(SphericalEdge other, int smallDepth, int largeDepth)
        {
            // Bounds that do not touch cannot contain each other, so this rejects cheaply before
            // any trimming or halving.
            if (!this.Bounds.Intersects(other.Bounds))
            {
                return (false);
            }

            SphericalEdge small, large;
            this.PrepareForContainment(other, out small, out large);

            // A detected crossing settles containment at any depth.
            if (small.Crosses(large))
            {
                return (true);
            }

            // A small piece in the same hemisphere as the large one that crosses the pole is
            // treated as not contained.
            if (small.Hemisphere == large.Hemisphere
                && small.IsCrossingPole)
            {
                return false;
            }

            // The called edge always takes the first counter as its own. Each call passes the
            // half's counter first, so the two counters swap roles along with the edges at every
            // level.
            if (largeDepth < large.Depth || !large.IsTerminal())
            {
                if (!large.FirstHalf().IsWithin(small, largeDepth + 1, smallDepth)
                    && !large.SecondHalf().IsWithin(small, largeDepth + 1, smallDepth))
                    return false;
                else
                    return true;
            }
            // Reached only once the large edge is at its Depth and terminal. Note that the counter
            // is compared with this edge's Depth.
            if (smallDepth < this.Depth || !small.IsTerminal())
            {
                if (!small.FirstHalf().IsWithin(large, smallDepth + 1, largeDepth)
                    && !small.SecondHalf().IsWithin(large, smallDepth + 1, largeDepth))
                    return false;
                else
                    return true;
            }

            // At the bottom of the recursion both pieces are reduced to great-circle arcs, and the
            // arc crossing test gives the final answer.
            GreatCircleArc smallArc = small.ToGreatCircleArc();
            GreatCircleArc largeArc = large.ToGreatCircleArc();
            return smallArc.Crosses(largeArc);
        }

        private GreatCircleArc ToGreatCircleArc()
        {
            // An existing arc is reused. Any other edge kind is replaced by the arc through its
            // two endpoints.
            if (this is GreatCircleArc)
            {
                return this as GreatCircleArc;
            }
            return new GreatCircleArc(this.Start, this.End);
        }

        /// <summary>
        /// Finds where this edge and other meet. The flag swapped marks that the two edges have swapped roles
        /// through the recursion, and each recursive call passes !swapped whenever it swaps them. Results
        /// are therefore sorted along whichever edge was the caller's own: other when swapped is set, this
        /// otherwise.
        /// </summary>
        private List<Coordinate3> FindIntersections(SphericalEdge other, Length2 tolerance, int depth, int otherDepth, bool swapped)
        {
            // A crossing means the edges meet. The hemisphere splits below are tried first, and
            // only without a split is a single point returned.
            if (Crosses(other))
            {
                // If other crosses this edge and its ends lie in different hemispheres (latitude above
                // zero against zero or below), split other. Each half is searched on its own, so the
                // searches do not depend on the sign of the latitude.
                if (otherDepth < other.Depth
                    && (other.Start.Latitude.Degrees > 0d) != (other.End.Latitude.Degrees > 0d))
                {
                    Coordinate3 split = other.Midpoint();
                    int step = 1;
                    List<Coordinate3> firstFound, secondFound;
                    // The first pass splits at other's midpoint. Each later pass moves the split
                    // halfway back toward other.Start. The loop ends once the two halves report an odd
                    // number of points in total. Step drops to 0 after the first pass, so repeat
                    // passes do not deepen the recursion any further.
                    do
                    {
                        SphericalEdge firstPart = other.ConnectTo(other.Start, split);
                        SphericalEdge secondPart = other.ConnectTo(split, other.End);
                        // Each part is searched only if it still reaches this edge. A part that
                        // does not reach it adds an empty list, and the roles are swapped by
                        // passing !swapped.
                        firstFound = firstPart.IsWithin(this, otherDepth + step, depth) ? firstPart.FindIntersections(this, tolerance, otherDepth + step, depth, !swapped) : new List<Coordinate3>();
                        secondFound = secondPart.IsWithin(this, otherDepth + step, depth) ? secondPart.FindIntersections(this, tolerance, otherDepth + step, depth, !swapped) : new List<Coordinate3>();
                        split = other.MidpointOf(other.Start, split);
                        step = 0;
                    } while ((firstFound.Count + secondFound.Count) % 2 == 0);
                    // These points were found with other's halves as the caller, so each is projected
                    // onto this edge before the points are sorted.
                    List<Coordinate3> found = firstFound.Concat(secondFound).Select(p => Project(p)).ToList();
                    return (swapped ? other : this).SortPoints(found).ToList();
                }

                // This is the same hemisphere split, applied to this edge when other could not be
                // split. Here this edge stays the caller, so no projection is needed.
                if (depth < this.Depth
                    && (this.Start.Latitude.Degrees > 0d) != (this.End.Latitude.Degrees > 0d))
                {
                    Coordinate3 split = this.Midpoint();
                    int step = 1;
                    List<Coordinate3> firstFound, secondFound;
                    do
                    {
                        SphericalEdge firstPart = ConnectTo(this.Start, split);
                        SphericalEdge secondPart = ConnectTo(split, this.End);
                        firstFound = firstPart.IsWithin(other, depth + step, otherDepth) ? firstPart.FindIntersections(other, tolerance, depth + step, otherDepth, swapped) : new List<Coordinate3>();
                        secondFound = secondPart.IsWithin(other, depth + step, otherDepth) ? secondPart.FindIntersections(other, tolerance, depth + step, otherDepth, swapped) : new List<Coordinate3>();
                        split = MidpointOf(this.Start, split);
                        step = 0;
                    } while ((firstFound.Count + secondFound.Count) % 2 == 0);
                    List<Coordinate3> found = firstFound.Concat(secondFound).ToList();
                    return (swapped ? other : this).SortPoints(found).ToList();
                }

                // With no split possible, the crossing is taken as exactly one point, found by
                // bisection or by the closest-approach fallback.
                return new List<Coordinate3> { FindSingleIntersection(other, tolerance, depth, otherDepth, swapped) };
            }

            // The two parts leave a gap of 1% of other's length around its middle. For a length of 100
            // the lower part is 0 to 49.5 and the upper part is 50.5 to 100. If both parts are
            // within this edge, the edges meet twice, once on each side.
            SphericalEdge lowerPart = other.ConnectTo(other.Start, other.Destination(other.Start, other.StartBearing, Length2.Multiply(0.495, other.GetLength())));
            SphericalEdge upperPart = other.ConnectTo(other.Destination(other.Start, other.StartBearing, Length2.Multiply(0.505, other.GetLength())), other.End);
            bool lowerInside = lowerPart.IsWithin(this, otherDepth, depth);
            bool upperInside = upperPart.IsWithin(this, otherDepth, depth);
            if (lowerInside && upperInside)
            {
                // Each half is searched separately with the roles swapped, giving one point on
                // each side of the gap.
                List<Coordinate3> both = new List<Coordinate3>
                {
                    lowerPart.FindSingleIntersection(this, tolerance, otherDepth, depth, !swapped),
                    upperPart.FindSingleIntersection(this, tolerance, otherDepth, depth, !swapped)
                };
                // When swapped is set, the points belong to other's frame, and the caller sorts them itself.
                if (!swapped)
                {
                    both = SortPoints(both).ToList();
                }
                return both;
            }

            // The middle part covers 49% to 51% of other, which spans the 1% gap. For a length of
            // 100 it runs from 49 to 51.
            Coordinate3 nearMiddle = other.Destination(other.Start, other.StartBearing, Length2.Multiply(0.49, other.GetLength()));
            Coordinate3 farMiddle = other.Destination(other.Start, other.StartBearing, Length2.Multiply(0.51, other.GetLength()));
            SphericalEdge middlePart = other.ConnectTo(nearMiddle, farMiddle);
            // If the middle reaches this edge, the search part is extended into whichever outer
            // part also reaches it. For length 100, that is 0 to 51 with the lower part and 49 to
            // 100 with the upper part, otherwise just 49 to 51.
            if (middlePart.IsWithin(this, otherDepth, depth))
            {
                if (lowerInside)
                {
                    return other.ConnectTo(other.Start, farMiddle).FindIntersections(this, tolerance, otherDepth, depth, !swapped);
                }
                if (upperInside)
                {
                    return other.ConnectTo(nearMiddle, other.End).FindIntersections(this, tolerance, otherDepth, depth, !swapped);
                }
                return middlePart.FindIntersections(this, tolerance, otherDepth, depth, !swapped);
            }
            // Only one outer part reaches this edge, so the search narrows to that part with the
            // roles swapped.
            if (lowerInside)
            {
                return lowerPart.FindIntersections(this, tolerance, otherDepth, depth, !swapped);
            }
            if (upperInside)
            {
                return upperPart.FindIntersections(this, tolerance, otherDepth, depth, !swapped);
            }

            // Nothing is contained at this tolerance. As a last step, endpoints and other's midpoint
            // that lie within CoarseTolerance of the other edge are collected. Each is taken in
            // the caller's frame as set by swapped.
            List<Coordinate3> nearPoints = new List<Coordinate3>();
            if (other.PassesNear(this.Start, CoarseTolerance))
            {
                nearPoints.Add(swapped ? other.Project(this.Start) : this.Start);
            }
            if (other.PassesNear(this.End, CoarseTolerance))
            {
                nearPoints.Add(swapped ? other.Project(this.End) : this.End);
            }
            if (PassesNear(other.Start, CoarseTolerance))
            {
                nearPoints.Add(swapped ? other.Start : Project(other.Start));
            }
            if (PassesNear(other.Midpoint(), CoarseTolerance))
            {
                nearPoints.Add(swapped ? other.Midpoint() : Project(other.Midpoint()));
            }
            if (PassesNear(other.End, CoarseTolerance))
            {
                nearPoints.Add(swapped ? other.End : Project(other.End));
            }
            // Drops each point that lies closer than tolerance to the point kept before it. The i-- makes
            // the loop re-check the same index after a removal, so runs of three or more near
            // points collapse to one.
            for (int i = 1; i < nearPoints.Count; i++)
            {
                if (Length2.IsLessThan(ConnectTo(nearPoints[i - 1], nearPoints[i]).GetLength(), tolerance))
                {
                    nearPoints.RemoveAt(i);
                    i--;
                }
            }
            // The points are sorted along the caller's own edge: other when swapped is set, this
            // edge otherwise.
            return (swapped ? other : this).SortPoints(nearPoints).ToList();
        }

        private Coordinate3 FindSingleIntersection(SphericalEdge other, Length2 tolerance, int depth, int otherDepth, bool swapped)
        {
            // An invalid result means a second half reached by bisection was no longer contained.
            // In that case the nearest-approach search gives the answer instead.
            Coordinate3 found = BisectForIntersection(other, tolerance, depth, otherDepth, true, swapped);
            if (found.IsValid)
            {
                return found;
            }
            return FindClosestApproach(other, tolerance, depth, otherDepth, swapped);
        }

        /// <summary>
        /// Halves other alternately with this edge, swapping roles each step, until the caller's own
        /// edge is shorter than tolerance. A second half that is no longer contained yields an invalid
        /// point.
        /// </summary>
        private Coordinate3 BisectForIntersection(SphericalEdge other, Length2 tolerance, int depth, int otherDepth, bool isFirstHalf, bool swapped)
        {
            // The length stop applies only in the unswapped frame. This makes the final point the
            // start of a short piece of the caller's own edge.
            if (!swapped && Length2.IsLessThan(GetLength(), tolerance))
            {
                // A first half was reached after a containment check, so it is accepted. A second
                // half was taken without one, so it is checked here.
                if (isFirstHalf || IsWithin(other, depth, otherDepth))
                {
                    return this.Start;
                }
                return Coordinate3.Invalid();
            }

            SphericalEdge firstHalf = other.FirstHalf();
            if (firstHalf.IsWithin(this, otherDepth + 1, depth))
            {
                return firstHalf.BisectForIntersection(this, tolerance, otherDepth + 1, depth, true, !swapped);
            }
            // The second half is taken without a containment test, because the first half failed
            // its test. Its result is confirmed only at the bottom of the recursion.
            return other.SecondHalf().BisectForIntersection(this, tolerance, otherDepth + 1, depth, false, !swapped);
        }

        /// <summary>
        /// This is the fallback when bisection finds no point. It descends into whichever half of other
        /// is contained, and with nothing contained it returns whichever of five candidates has the
        /// shortest gap to its projection.
        /// </summary>
        private Coordinate3 FindClosestApproach(SphericalEdge other, Length2 tolerance, int depth, int otherDepth, bool swapped)
        {
            if (!swapped && Length2.IsLessThan(GetLength(), tolerance))
            {
                return this.Start;
            }

            SphericalEdge firstHalf = other.FirstHalf();
            SphericalEdge secondHalf = other.SecondHalf();
            if (firstHalf.IsWithin(this, otherDepth + 1, depth))
            {
                return firstHalf.FindClosestApproach(this, tolerance, otherDepth + 1, depth, !swapped);
            }
            if (secondHalf.IsWithin(this, otherDepth + 1, depth))
            {
                return secondHalf.FindClosestApproach(this, tolerance, otherDepth + 1, depth, !swapped);
            }

            // Five candidates are compared: this edge's ends against other, and other's start,
            // midpoint and end against this edge. The smallest gap wins, and each case returns the
            // point in the caller's frame. For example, if other.End has the smallest gap, the
            // unswapped result is its projection onto this edge.
            Coordinate3 nearThisStart = other.Project(this.Start);
            Coordinate3 nearThisEnd = other.Project(this.End);
            Coordinate3 nearOtherStart = Project(other.Start);
            Coordinate3 nearOtherMiddle = Project(other.Midpoint());
            Coordinate3 nearOtherEnd = Project(other.End);
            List<Length2> gaps = new List<Length2> { new GreatCircleArc(this.Start, nearThisStart).GetLength() };
            gaps.Add(new GreatCircleArc(this.End, nearThisEnd).GetLength());
            gaps.Add(new GreatCircleArc(other.Start, nearOtherStart).GetLength());
            gaps.Add(new GreatCircleArc(other.Midpoint(), nearOtherMiddle).GetLength());
            gaps.Add(new GreatCircleArc(other.End, nearOtherEnd).GetLength());
            switch (gaps.IndexOf(gaps.Min()))
            {
                case 0: return (!swapped ? this.Start : nearThisStart);
                case 1: return (!swapped ? this.End : nearThisEnd);
                case 2: return (!swapped ? nearOtherStart : other.Start);
                case 3: return (!swapped ? nearOtherMiddle : other.Midpoint());
                case 4: return (!swapped ? nearOtherEnd : other.End);
                default: throw new Exception(ResourceStrings.GetString(80203));
            }
        }

        /// <summary>
        /// Tests in one direction only: the endpoints of this edge against other's path.
        /// IsSameAsWithin calls it both ways round.
        /// </summary>
        private bool HasEndpointOn(SphericalEdge other, Length2 tolerance)
        {
            return other.PassesNear(this.Start, tolerance) || other.PassesNear(this.End, tolerance);
        }

        private bool PassesNear(Coordinate3 point, Length2 tolerance)
        {
            // An endpoint within tolerance accepts at once, without projecting.
            if (!point.IsFartherThan(this.Start, tolerance) || !point.IsFartherThan(this.End, tolerance))
            {
                return true;
            }

            // Converts the tolerance from nautical miles to degrees (60 per degree) and multiplies
            // by 1e7, which gives the integer margin passed to Translate. Example: 1 nautical mile
            // gives 1/60 × 1e7 = 166666.
            int margin = (int)(tolerance.ValueIn(Length2.LengthUnit.NauticalMiles) / 60d * 1e+07);
            GeoBox pointBox = new GeoBox(point).Translate(margin, margin);
            // A box that reaches a pole value is widened to every longitude, because near a pole
            // points at any longitude can lie within tolerance.
            if (pointBox.NorthValue == CoordinateEncoding.PoleValue || pointBox.SouthValue == -CoordinateEncoding.PoleValue)
            {
                pointBox = new GeoBox(pointBox.South, pointBox.North, -180d, 180d, Severity2.None);
            }
            if (!this.Bounds.Intersects(pointBox))
            {
                return false;
            }

            Coordinate3 projected = Project(point);
            // The point must lie within tolerance of its projection onto the path.
            if (point.IsFartherThan(projected, tolerance))
            {
                return false;
            }

            Length2 toStart = ConnectTo(projected, this.Start).GetLength();
            Length2 toEnd = ConnectTo(projected, this.End).GetLength();
            // The projection must lie between the ends. Its distances to Start and End may exceed
            // the edge length by at most 1. Example: on an edge of length 100, a foot 5 past End
            // gives 105 + 5 = 110 > 101, so the method returns false.
            if (Length2.IsGreaterThan(Length2.Add(toStart, toEnd), Length2.Add(GetLength(), Length2.FromNullable(1d))))
            {
                return false;
            }
            // The single between-the-ends test above is enough for an edge that does not span a
            // pole.
            if (!this.SpansPole)
            {
                return true;
            }

            // For an edge that spans a pole, the same between test is repeated on each half around
            // the midpoint, with a one-metre slack each time.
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

        private Coordinate3 ClampToEdge(Coordinate3 point)
        {
            // A point that is alongside the edge is kept as it is. Any other point snaps to the
            // nearer endpoint, with a tie going to Start.
            if (IsAlongside(point))
            {
                return (point);
            }

            Length2 A = this.ConnectTo(this.Start, point).GetLength();
            Length2 B = this.ConnectTo(this.End, point).GetLength();
            if (!Length2.IsLessThanOrEqual(A, B))
            {
                return (this.End);
            }
            return (this.Start);
        }

        /// <summary>
        /// The point is alongside when its bearing from Start is within 90 degrees of the start
        /// bearing and its bearing from End is within 90 degrees of the reversed end bearing. This
        /// places it between the two ends. A point straight behind Start gives 180 and fails.
        /// </summary>
        private bool IsAlongside(Coordinate3 point)
        {
            if (point.EqualsCoordinate(this.Start) || point.EqualsCoordinate(this.End))
            {
                return (true);
            }

            Angle heading1To = BearingBetween(this.Start, point);
            Angle heading2To = BearingBetween(this.End, point);
            Angle headingCornerMeTo1 = Angle.Subtract(heading1To, this.StartBearing).GetAcuteAngle();
            Angle headingCornerMeTo2 = Angle.Subtract(heading2To, this.EndBearing.Opposite()).GetAcuteAngle();
            return Angle.LessThan(headingCornerMeTo1, Heading90) && Angle.LessThan(headingCornerMeTo2, Heading90);
        }

        /// <summary>
        /// The edges cross only when this edge's test passes and other's own test also passes. The
        /// second test is skipped when the first one already handed the question to other.
        /// </summary>
        private bool Crosses(SphericalEdge other)
        {
            bool swapped;
            // When the first check already asked other, the second check from other's side is skipped.
            if (
                CheckCrossing(other, false, true, true, out swapped)
                && (swapped || other.CheckCrossing(this, false, true, true, out swapped))
                )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// SideFromHeading assigns these by offset from the edge's bearing: Low below 90, HighTouch
        /// from 90 to below 180, Crossing at exactly 180, LowTouch up to 270, and High above that.
        /// Undefined is used for an offset within epsilon of zero or an endpoint within a
        /// millimetre.
        /// </summary>
        private enum Side
        {
            Low,
            High,
            LowTouch,
            HighTouch,
            Crossing,
            Undefined,
        }

        /// <summary>
        /// Yes and No are final answers. Decided passes the question to the other edge, and Retry
        /// repeats the test from this edge's other end.
        /// </summary>
        private enum Outcome
        {
            Yes,
            Decided,
            No,
            Retry,
        }

        /// <summary>
        /// Decides whether other crosses this edge, as seen from this edge's start or, with fromEnd,
        /// from its end. Retry tries once from the other end, and allowRetry is then false. Decided
        /// hands the question to other with both retry and swap disabled, which bounds the recursion at
        /// two levels. In that case swapped reports that other has already been consulted.
        /// </summary>
        private bool CheckCrossing(SphericalEdge other, bool fromEnd, bool allowRetry, bool allowSwap, out bool swapped)
        {
            swapped = false;

            bool? otherFromEnd;
            Outcome outcome = this.Classify(other, fromEnd, out otherFromEnd);

            switch (outcome)
            {
                case Outcome.Yes:
                    return true;
                case Outcome.Decided:
                    swapped = true;
                    if (!allowSwap)
                        return false;
                    bool ignored;
                    // Resolve always sets otherFromEnd before returning Decided, so .Value has a
                    // value here. Both flags are false, so other cannot retry or pass the question
                    // back.
                    return other.CheckCrossing(this, otherFromEnd.Value, false, false, out ignored);
                case Outcome.No:
                    return false;
                case Outcome.Retry:
                    if (!allowRetry)
                        return false;
                    // allowRetry is false on this call, so an edge gets at most one retry from its
                    // opposite end.
                    return this.CheckCrossing(other, !fromEnd, false, allowSwap, out swapped);
                default:
                    throw new Exception(string.Format(ResourceStrings.GetString(80316), outcome));
            }
        }

        private Outcome Classify(SphericalEdge other, bool fromEnd, out bool? otherFromEnd)
        {
            // Both endpoints of other are placed relative to one end of this edge, chosen by
            // fromEnd.
            Side startSide = this.SideOf(other.Start, fromEnd);
            Side endSide = this.SideOf(other.End, fromEnd);
            return Resolve(startSide, endSide, out otherFromEnd);
        }

        /// <summary>
        /// Low on one side with High on the other is a clean crossing. A side paired with its own
        /// Touch value is decided from the other edge's side, starting from its end or start as set in
        /// otherFromEnd. Any Undefined side forces a retry from the other end of this edge.
        /// </summary>
        private static Outcome Resolve(Side startSide, Side endSide, out bool? otherFromEnd)
        {
            otherFromEnd = null;
            if (startSide == Side.Undefined || endSide == Side.Undefined)
            {
                return Outcome.Retry;
            }
            // The start is on a clean side. Example: Low with High is a clean crossing and gives
            // Yes.
            if (startSide == Side.Low || startSide == Side.High)
            {
                if (endSide == Mirror(startSide))
                {
                    return Outcome.Yes;
                }
                if (startSide == Side.Low && endSide == Side.LowTouch || startSide == Side.High && endSide == Side.HighTouch)
                {
                    otherFromEnd = true;
                    return Outcome.Decided;
                }
                return Outcome.No;
            }
            // The start is a Touch value and the end is its matching clean side, so other is
            // asked, starting from its start.
            if (endSide == Side.Low && startSide == Side.LowTouch || endSide == Side.High && startSide == Side.HighTouch)
            {
                otherFromEnd = false;
                return Outcome.Decided;
            }
            return Outcome.No;
        }

        private Side SideOf(Coordinate3 point, bool fromEnd)
        {
            Angle offset;
            if (fromEnd)
            {
                // The bearing from an endpoint to a point within a millimetre of it is not
                // meaningful, so Undefined forces a retry from the other end.
                if (!this.End.IsFartherThan(point, Length2.Millimeter))
                {
                    return Side.Undefined;
                }
                // From the end, the offset is measured against the reversed end bearing, which
                // means looking back along the edge toward Start.
                offset = Angle.Subtract(BearingBetween(this.End, point), this.EndBearing.Opposite());
            }
            else
            {
                if (!this.Start.IsFartherThan(point, Length2.Millimeter))
                {
                    return Side.Undefined;
                }
                offset = Angle.Subtract(BearingBetween(this.Start, point), this.StartBearing);
            }
            return SideFromHeading(offset);
        }

        /// <summary>
        /// Swaps Low with High and LowTouch with HighTouch, and leaves Crossing and Undefined
        /// unchanged.
        /// </summary>
        private static Side Mirror(Side side)
        {
            switch (side)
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
                    return (side);
            }
        }

        private static Side SideFromHeading(Angle offset)
        {
            // An offset this close to the bearing leaves the point effectively on the edge's line,
            // so no side can be chosen.
            if (Angle.LessThanOrEqual(offset.GetAcuteAngle(), HeadingEpsilon))
            {
                return Side.Undefined;
            }
            if (Angle.LessThan(offset, Heading90))
            {
                return Side.Low;
            }
            if (Angle.LessThan(offset, Heading180))
            {
                return Side.HighTouch;
            }
            if (Angle.AreEqual(offset, Heading180))
            {
                return Side.Crossing;
            }
            if (Angle.LessThanOrEqual(offset, Heading270))
            {
                return Side.LowTouch;
            }
            return Side.High;
        }

        private Length2 DistanceAlong(Coordinate3 point)
        {
            // Projects the distance from Start onto the start bearing: the cosine of the bearing
            // difference times the distance along this edge kind. Points at more than 90 degrees
            // off the bearing get negative values.
            return Length2.Multiply(Angle.Subtract(this.StartBearing, BearingBetween(this.Start, point)).GetCosine(), ConnectTo(this.Start, point).GetLength());
        }

        private Length2 ItemDistanceAlong<T>(T item)
            where T : IHasPoint
        {
            // Uses the same signed projection as DistanceAlong, applied to item.Point.
            return Length2.Multiply(Angle.Subtract(this.StartBearing, BearingBetween(this.Start, item.Point)).GetCosine(), ConnectTo(this.Start, item.Point).GetLength());
        }

        private Length2 DistanceFromStart(Coordinate3 point)
        {
            // An unsigned distance from Start, measured by this edge kind's own ConnectTo.
            return ConnectTo(this.Start, point).GetLength();
        }
    }
}
