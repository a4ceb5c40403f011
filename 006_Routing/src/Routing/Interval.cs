/*
 * Defines an abstract leg between two geographic coordinates. Subclasses supply the geometry:
 * bounds, length, bearings, advancing, midpoint, projection and sub-leg creation. On top of these
 * the base class lazily caches the bounding rectangle, the padded rectangle, the length and the
 * midpoint. It answers overlap questions through OverlapsWithin and the recursive Encloses. It
 * finds shared points through CollectCommonPoints, then GetCandidatesWithin and TrySplit, then the
 * recursive FindIntersections, FindCrossing and FindClosest. The recursions bisect legs with
 * LeftChild, RightChild, Span and MidpointOf, swapping the two legs' roles at each level. Paired
 * depth counters are compared against Depth to decide whether a leg is split further.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal abstract partial class Interval
    {
        private bool? shortCache;

        public abstract bool IsEmpty
        {
            get;
        }

        public abstract GeoCoordinate Start
        {
            get;
        }

        public abstract GeoCoordinate End
        {
            get;
        }

        /// <summary>
        /// Called by BoundingRect on first read. A result that reads as empty is not kept, so
        /// BuildBounds then runs again on every read.
        /// </summary>
        protected abstract LatLngRect BuildBounds();

        /// <summary>
        /// Feeds the cached Separation and the unsigned distances used by ProjectedDistance. Most
        /// other distances in this class are taken as Span(...).Separation() instead.
        /// </summary>
        protected abstract Length3 Measure(GeoCoordinate from, GeoCoordinate to);

        public abstract Angle2 StartBearing
        {
            get;
        }

        public abstract Angle2 EndBearing
        {
            get;
        }

        /// <summary>
        /// Used by IsInterior and SideOf to compare a point's bearing with StartBearing or
        /// EndBearing, and by ProjectedDistance for the bearing difference whose cosine scales the
        /// distance.
        /// </summary>
        public abstract Angle2 BearingBetween(GeoCoordinate from, GeoCoordinate to);

        /// <summary>
        /// FindIntersections calls this with a distance that is a table fraction of Separation. The
        /// result is the cut point for the head, tail and middle parts of the other leg.
        /// </summary>
        public abstract GeoCoordinate Advance(GeoCoordinate origin, Angle2 bearing, Length3 distance);

        /// <summary>
        /// Backs the cached Mid. It is also called directly in the bisection loops of
        /// FindIntersections, where the split point walks toward Start on each pass.
        /// </summary>
        internal abstract GeoCoordinate MidpointOf(GeoCoordinate from, GeoCoordinate to);

        /// <summary>
        /// Builds a new leg between two points. It serves for child legs and clipped legs, and also
        /// as a measuring tool: DistanceFromStart, PassesNear, SnapToEnd and ClipToRect take
        /// Span(a, b).Separation() as the distance between two points.
        /// </summary>
        public abstract Interval Span(GeoCoordinate from, GeoCoordinate to);

        /// <summary>
        /// Compared with the depth counters passed through Encloses and FindIntersections. A leg is
        /// bisected further while its counter is below this value.
        /// </summary>
        internal abstract int Depth
        {
            get;
        }

        /// <summary>
        /// Coincides gives its first early answer when the two kinds differ. Encloses checks for
        /// equal kinds together with IsPoint before recursing.
        /// </summary>
        public abstract ToggleState3 Kind
        {
            get;
        }

        /// <summary>
        /// Returns the foot of a point on this leg. PassesNear, CollectCommonPoints, Coincides,
        /// FindIntersections and FindClosest all measure a point against its foot.
        /// </summary>
        protected abstract GeoCoordinate Project(GeoCoordinate point);

        protected abstract bool IsSingular();

        /// <summary>
        /// ClipToRect, ClipWest and ClipEast use this to cut the leg at the west or east edge of a
        /// rectangle.
        /// </summary>
        protected abstract GeoCoordinate PointAtLongitude(Angle5 longitude);

        protected abstract bool IsPoint
        {
            get;
        }

        /// <summary>
        /// In the recursive Encloses, a leg that reports false here is split again whatever its
        /// depth counter.
        /// </summary>
        protected abstract bool IsUnbounded();

        /// <summary>
        /// When false, PassesNear returns before its two half-leg tests around Mid.
        /// </summary>
        protected abstract bool HasMiddle
        {
            get;
        }

        /// <summary>
        /// Each cache starts at a sentinel that its getter's emptiness or validity test treats as
        /// not yet computed. The getter fills it on first read. Nothing in this class clears the
        /// caches, so they hold the values for the Start and End seen on first use.
        /// </summary>
        private LatLngRect boundsCache = LatLngRect.Empty;
        private Length3 separationCache = Length3.Infinity;
        private GeoCoordinate midCache = GeoCoordinate.Invalid;
        private LatLngRect paddedRectCache = LatLngRect.Empty;

        protected Interval()
        {
        }

        /// <summary>
        /// These distances and angles are read from the Constants table once, at type
        /// initialisation. ZeroDistance is the padding that makes GetPaddedRect use the cached
        /// PaddedRect. UnitDistance is the default spacing used when merging points and the default
        /// tolerance for candidate search.
        /// </summary>
        internal static readonly Length3 ZeroDistance = Length3.FromMeters(Constants.GetDouble(4374));
        internal static readonly Length3 UnitDistance = Length3.FromMeters(Constants.GetDouble(4382));
        private static readonly Length3 ShortLength = Length3.FromMeters(Constants.GetDouble(4390));
        /// <summary>
        /// Origin and Corner both have longitude zero; their latitudes come from the table.
        /// </summary>
        protected static readonly GeoCoordinate Origin = GeoCoordinate.Create2(Angle5.FromRadians(Constants.GetDouble(4398)), Angle5.Zero);
        protected static readonly GeoCoordinate Corner = GeoCoordinate.Create2(Angle5.FromRadians(Constants.GetDouble(4406)), Angle5.Zero);
        /// <summary>
        /// Tolerance is the fixed distance that Coincides and the fallback of FindIntersections use
        /// when deciding whether two points or a point and a leg meet.
        /// </summary>
        private static readonly Length3 Tolerance = Length3.FromMeters(Constants.GetDouble(4414));
        protected static readonly Angle5 ScalarOne = Angle5.FromRadians(Constants.GetDouble(4422));
        private static readonly Angle5 AngleMargin = Angle5.FromRadians(Constants.GetDouble(4430));
        private static readonly Angle5 PoleLatitude = Angle5.FromRadians(Constants.GetDouble(4438));
        private static readonly Angle5 HalfTurn = Angle5.FromRadians(Constants.GetDouble(4446));
        private static readonly Angle5 FullTurn = Angle5.FromRadians(Constants.GetDouble(4454));
        /// <summary>
        /// WideSpan is AngleMargin scaled by a table factor. TrySplit leaves a leg unclipped when
        /// its bounding longitude span exceeds WideSpan.
        /// </summary>
        private static readonly Angle5 WideSpan = Angle5.Multiply(Constants.GetDouble(4462), AngleMargin);
        /// <summary>
        /// These four angles are the thresholds SignOf checks, in the order upper limit, tolerance,
        /// pivot, lower limit. IsInterior also uses AngleTolerance.
        /// </summary>
        private static readonly Angle2 AngleTolerance = Angle2.FromRadians(Constants.GetDouble(4470));
        private static readonly Angle2 AngleUpperLimit = Angle2.FromRadians(Constants.GetDouble(4478));
        private static readonly Angle2 AnglePivot = Angle2.FromRadians(Constants.GetDouble(4486));
        private static readonly Angle2 AngleLowerLimit = Angle2.FromRadians(Constants.GetDouble(4494));

        /// <summary>
        /// Lazily built with BuildBounds and then reused by overlap tests, NeedsSplit, TrySplit,
        /// clipping and PassesNear.
        /// </summary>
        public LatLngRect BoundingRect
        {
            get
            {
                if (boundsCache.IsEmpty)
                {
                    return boundsCache = BuildBounds();
                }

                return boundsCache;
            }
        }

        // The names other callers use for a leg's length, end bearings, points and validity
        // (IsValid holds whether both ends are valid, the negation of IsEmpty).
        public Length3 Distance() => Separation();

        protected LatLngRect Bounds => BoundingRect;

        public Angle2 InitialBearing => StartBearing;

        public Angle2 Bearing => StartBearing;

        public Angle2 Course => StartBearing;

        public Angle2 FinalBearing => EndBearing;

        public GeoCoordinate EndPoint => End;

        public GeoCoordinate Midpoint() => Mid();

        public GeoCoordinate MidPoint() => Mid();

        public bool IsValid => !IsEmpty;

        /// <summary>
        /// Measures Start to End once and caches the value. A result that reads as invalid is
        /// measured again on each call.
        /// </summary>
        public Length3 Separation()
        {
            if (!separationCache.IsValid)
            {
                return separationCache = Measure(Start, End);
            }

            return separationCache;
        }

        /// <summary>
        /// Mid is computed with MidpointOf between Start and End and cached. The left and right children
        /// split the leg at this point.
        /// </summary>
        public GeoCoordinate Mid()
        {
            if (!midCache.IsValid)
            {
                return midCache = MidpointOf(Start, End);
            }

            return midCache;
        }

        /// <summary>
        /// Mid is cached, but each call builds a new child leg through Span; child legs are never
        /// cached.
        /// </summary>
        internal Interval LeftChild()
        {
            return Span(Start, Mid());
        }

        internal Interval RightChild()
        {
            return Span(Mid(), End);
        }

        /// <summary>
        /// Converts IsShort to 0 or 1 and compares it with a table value. The answer depends only
        /// on whether Separation is below ShortLength.
        /// </summary>
        public bool HasZeroWidth()
        {
            return (IsShort() ? 1 : 0) == Constants.GetInt(3674);
        }

        /// <summary>
        /// If this leg has zero width, the other must too. Otherwise a fixed table value is
        /// returned without looking at the other leg. Every public entry that calls this throws
        /// ArgumentException when it returns false.
        /// </summary>
        public bool IsComparable(Interval other)
        {
            if (HasZeroWidth())
            {
                return other.HasZeroWidth();
            }

            return Constants.GetInt(3678) != 0;
        }

        /// <summary>
        /// Passing ZeroDistance lets both legs use their cached PaddedRect instead of building
        /// padded rectangles.
        /// </summary>
        public bool Overlaps(Interval other)
        {
            return OverlapsWithin(other, ZeroDistance);
        }

        /// <summary>
        /// The cheap tests run first. Disjoint padded rectangles give an immediate answer. Either
        /// leg having an end near the other gives a fixed answer. Only when neither holds does the
        /// recursive Encloses run.
        /// </summary>
        internal bool OverlapsWithin(Interval other, Length3 padding)
        {
            if (!IsComparable(other))
            {
                throw new ArgumentException(Messages.GetString(336));
            }

            LatLngRect ownRect = GetPaddedRect(padding);
            LatLngRect otherRect = other.GetPaddedRect(padding);
            if (!ownRect.Overlaps(in otherRect))
            {
                return Constants.GetInt(3682) != 0;
            }

            if (!EndsNear(other, padding))
            {
                if (!other.EndsNear(this, padding))
                {
                    return Encloses(other);
                }
            }

            return Constants.GetInt(3686) != 0;
        }

        /// <summary>
        /// Starts the recursive Encloses with both depth counters taken from the table.
        /// </summary>
        internal bool Encloses(Interval other)
        {
            if (!IsComparable(other))
            {
                throw new ArgumentException(Messages.GetString(336));
            }

            return Encloses(other, Constants.GetInt(3690), Constants.GetInt(3694));
        }

        public IEnumerable<GeoCoordinate> CommonPoints(Interval other)
        {
            return CollectCommonPoints(other, UnitDistance, ZeroDistance);
        }

        /// <summary>
        /// Starts from the interior candidates, then adds the other leg's ends projected onto this
        /// leg, then this leg's own ends. Each addition is checked against the spacing so that
        /// near-duplicates are handled. A disjoint padded-rectangle pair yields an empty sequence
        /// without any candidate search.
        /// </summary>
        internal IEnumerable<GeoCoordinate> CollectCommonPoints(Interval other, Length3 spacing, Length3 padding)
        {
            if (!IsComparable(other))
            {
                throw new ArgumentException(Messages.GetString(336));
            }

            LatLngRect ownRect = GetPaddedRect(padding);
            LatLngRect otherRect = other.GetPaddedRect(padding);
            if (!ownRect.Overlaps(in otherRect))
            {
                return Enumerable.Empty<GeoCoordinate>();
            }

            // Copied into a list because the steps below append, insert and reorder points.
            List<GeoCoordinate> points = GetCandidatesWithin(other, spacing).ToList();
            // Starts from a table value. It is set again only when an end projection is appended,
            // so reordering happens only when the appended points may be out of place.
            bool resort = Constants.GetInt(3698) != 0;
            if (PassesNear(other.Start, padding))
            {
                // The projection is snapped to the nearer end unless it is interior. All is true
                // on an empty list, so with no candidates the snapped point is always added.
                GeoCoordinate candidate = SnapToEnd(Project(other.Start));
                if (points.All(point => point.IsWithinDistance(candidate, spacing)))
                {
                    points.Add(candidate);
                    resort = Constants.GetInt(3702) != 0;
                }
            }

            // The same test for the other leg's End. It sees the list after the start projection
            // may have been added.
            if (PassesNear(other.End, padding))
            {
                GeoCoordinate candidate = SnapToEnd(Project(other.End));
                if (points.All(point => point.IsWithinDistance(candidate, spacing)))
                {
                    points.Add(candidate);
                    resort = Constants.GetInt(3706) != 0;
                }
            }

            if (resort)
            {
                // Reorders by unsigned distance from Start, so points appended at the end take
                // their place along the leg.
                points = OrderPoints(points).ToList();
            }

            // Start is inserted at a table index when the list is empty or its first point is
            // within spacing of Start. Because this follows the reordering, the first point is the
            // one nearest Start.
            if (other.PassesNear(Start, padding))
            {
                if (!points.Any() || points.First().IsWithinDistance(Start, spacing))
                {
                    points.Insert(Constants.GetInt(3710), Start);
                }
            }

            // End is appended under the same rule, tested against the last point after ordering.
            if (other.PassesNear(End, padding))
            {
                if (!points.Any() || points.Last().IsWithinDistance(End, spacing))
                {
                    points.Add(End);
                }
            }

            return points;
        }

        internal IEnumerable<GeoCoordinate> GetCandidates(Interval other)
        {
            return GetCandidatesWithin(other, UnitDistance);
        }

        /// <summary>
        /// A NaN length on either leg, or legs that coincide, produce no candidates. Otherwise
        /// TrySplit trims the legs to their overlapping part, and the expensive FindIntersections
        /// runs only if Encloses confirms contact.
        /// </summary>
        internal IEnumerable<GeoCoordinate> GetCandidatesWithin(Interval other, Length3 tolerance)
        {
            if (!IsComparable(other))
            {
                throw new ArgumentException(Messages.GetString(336));
            }

            if (Separation() == Length3.NaN || (other.Separation() == Length3.NaN || Coincides(other)))
            {
                return Enumerable.Empty<GeoCoordinate>();
            }

            Interval first, second;
            if (TrySplit(other, out first, out second))
            {
                if (!first.Encloses(second))
                {
                    return Enumerable.Empty<GeoCoordinate>();
                }

                // The depth counters and the swapped flag start from table values.
                return first.FindIntersections(second, tolerance, Constants.GetInt(3714), Constants.GetInt(3718), Constants.GetInt(3722) != 0);
            }

            return Enumerable.Empty<GeoCoordinate>();
        }

        /// <summary>
        /// Orders by signed ProjectedDistance, so points behind Start come first. OrderBy is
        /// stable, so points at equal distance keep their input order.
        /// </summary>
        public IEnumerable<GeoCoordinate> SortPoints(IEnumerable<GeoCoordinate> points)
        {
            return points.OrderBy(new Func<GeoCoordinate, Length3>(ProjectedDistance));
        }

        /// <summary>
        /// Each item is cast to IPointHolder. An item of a type that does not implement it throws
        /// InvalidCastException during enumeration, and a null item fails when Point is read.
        /// </summary>
        public IEnumerable<T> SortPoints<T>(IEnumerable<T> items)
        {
            return items.OrderBy(new Func<T, Length3>(HolderDistance<T>));
        }

        /// <summary>
        /// Unlike SortPoints, this uses the unsigned Span length from Start, so a point behind
        /// Start sorts by its absolute distance.
        /// </summary>
        internal IEnumerable<GeoCoordinate> OrderPoints(IEnumerable<GeoCoordinate> points)
        {
            return points.OrderBy(new Func<GeoCoordinate, Length3>(DistanceFromStart));
        }

        private bool IsShort()
        {
            return IsShort(ShortLength);
        }

        private bool IsShort(Length3 limit)
        {
            return Separation() < limit;
        }

        /// <summary>
        /// Tests proceed in order: equal Kind, whether Start matches the other leg's ends within
        /// Tolerance, how far Start is from its image on the other leg, then the same checks for
        /// End. Each early exit returns a table value.
        /// </summary>
        private bool Coincides(Interval other)
        {
            if (Kind != other.Kind)
            {
                return Constants.GetInt(3730) != 0;
            }

            int sameStart;
            if (Start.IsWithinDistance(other.Start, Tolerance))
            {
                // sameStart is the comparison of the Start-to-other.End test with a table value,
                // reached only when Start is within Tolerance of other.Start.
                sameStart = (Start.IsWithinDistance(other.End, Tolerance) ? 1 : 0) == Constants.GetInt(3734) ? 1 : 0;
            }
            else
            {
                sameStart = Constants.GetInt(3738);
            }

            bool apart;
            if (sameStart != 0)
            {
                apart = Constants.GetInt(3742) != 0;
            }
            else
            {
                // Project gives the image of Start on the other leg. The legs are treated as apart
                // when Start lies more than Tolerance from that image.
                GeoCoordinate image = other.Project(Start);
                apart = new RhumbLine(Start, image).Separation() > Tolerance;
            }

            if (!apart)
            {
                return Constants.GetInt(3746) != 0;
            }

            // End is compared with both ends of the other leg before its projected image is
            // measured.
            if (!End.IsWithinDistance(other.Start, Tolerance) || !End.IsWithinDistance(other.End, Tolerance))
            {
                return Constants.GetInt(3750) != 0;
            }

            GeoCoordinate endImage = other.Project(End);
            return new RhumbLine(End, endImage).Separation() > Tolerance;
        }

        /// <summary>
        /// Calls TrySplit only when NeedsSplit asks for it and ignores TrySplit's return value.
        /// Otherwise both legs pass through unchanged.
        /// </summary>
        private void Arrange(Interval other, out Interval first, out Interval second)
        {
            if (NeedsSplit(other))
            {
                TrySplit(other, out first, out second);
                return;
            }

            first = this;
            second = other;
        }

        /// <summary>
        /// Widths and gaps are longs in the rectangle's units. For example, with widths 100 and 80
        /// and cross gaps 300 and 20, smallest is 20. The right-edge gap and then the left-edge gap
        /// are compared with 20 divided by the table divisor, using integer division that
        /// truncates.
        /// </summary>
        private bool NeedsSplit(Interval other)
        {
            LatLngRect ownRect = BoundingRect;
            LatLngRect otherRect = other.BoundingRect;
            List<long> gaps = new List<long>();
            gaps.Add(ownRect.Width);
            gaps.Add(otherRect.Width);
            gaps.Add(Math.Abs(ownRect.Left - otherRect.Right));
            gaps.Add(Math.Abs(ownRect.Right - otherRect.Left));
            long smallest = gaps.Min();
            long rightGap = Math.Abs(ownRect.Right - otherRect.Right);
            long leftGap = Math.Abs(ownRect.Left - otherRect.Left);
            if (rightGap <= smallest / Constants.GetInt(3754))
            {
                return leftGap > smallest / Constants.GetInt(3758);
            }

            return Constants.GetInt(3762) != 0;
        }

        /// <summary>
        /// Returns the legs unchanged when their bounding rectangles do not intersect, or when both
        /// are wider in longitude than WideSpan. Otherwise it lays out the four west and east edges
        /// around the first overlap and sorts them. The owner tags at table positions then choose
        /// one of three clipping cases, each trimming one or both legs to the overlapping region.
        /// </summary>
        private bool TrySplit(Interval other, out Interval first, out Interval second)
        {
            IEnumerable<LatLngRect> overlaps = BoundingRect.Intersections(other.BoundingRect);
            if (!overlaps.Any())
            {
                first = this;
                second = other;
                return Constants.GetInt(3766) != 0;
            }

            if (Angle5.GreaterThan(BoundingRect.LongitudeSpan, WideSpan))
            {
                if (Angle5.GreaterThan(other.BoundingRect.LongitudeSpan, WideSpan))
                {
                    first = this;
                    second = other;
                    return Constants.GetInt(3770) != 0;
                }
            }

            LatLngRect overlap = overlaps.First();
            // The centre is the sum of the overlap's West and East divided by a table value, then
            // shifted by HalfTurn.
            Angle5 center = Angle5.Add(Angle5.FromRadians((overlap.West + overlap.East) / Constants.GetDouble(3774)), HalfTurn);
            // Each entry pairs an edge longitude with a table flag, so the sorted list still shows
            // which leg each edge belongs to.
            List<ValueTuple<Angle5, bool>> edges = new List<ValueTuple<Angle5, bool>>();
            edges.Add(new ValueTuple<Angle5, bool>(Angle5.FromRadians(BoundingRect.West), Constants.GetInt(3782) != 0));
            edges.Add(new ValueTuple<Angle5, bool>(Angle5.FromRadians(BoundingRect.East), Constants.GetInt(3786) != 0));
            edges.Add(new ValueTuple<Angle5, bool>(Angle5.FromRadians(other.BoundingRect.West), Constants.GetInt(3790) != 0));
            edges.Add(new ValueTuple<Angle5, bool>(Angle5.FromRadians(other.BoundingRect.East), Constants.GetInt(3794) != 0));

            for (int index = Constants.GetInt(3798); index < Constants.GetInt(3806); index += Constants.GetInt(3802))
            {
                // Each edge the loop visits is moved by FullTurn while it still compares greater
                // than the centre.
                while (Angle5.GreaterThan(edges[index].Item1, center))
                {
                    edges[index] = new ValueTuple<Angle5, bool>(Angle5.Add(edges[index].Item1, FullTurn), edges[index].Item2);
                }
            }

            // The comparer returns one table value for less, one for greater and one for equal, as
            // ordered by Angle5.
            edges.Sort((left, right) =>
            {
                if (!Angle5.Equal(left.Item1, right.Item1))
                {
                    if (!Angle5.GreaterThan(left.Item1, right.Item1))
                    {
                        return Constants.GetInt(12136);
                    }

                    return Constants.GetInt(12140);
                }

                return Constants.GetInt(12144);
            });

            for (int index = Constants.GetInt(3810); index < Constants.GetInt(3818); index += Constants.GetInt(3814))
            {
                while (Angle5.LessThan(edges[index].Item1, FullTurn))
                {
                    edges[index] = new ValueTuple<Angle5, bool>(Angle5.Subtract(edges[index].Item1, FullTurn), edges[index].Item2);
                }
            }

            bool ownWide = Angle5.GreaterThan(BoundingRect.LongitudeSpan, AngleMargin);
            bool otherWide = Angle5.GreaterThan(other.BoundingRect.LongitudeSpan, AngleMargin);
            // When the edges at the two table positions have the same owner tag, one leg is kept
            // whole and the other is clipped to where it meets the first leg's rectangle.
            if (edges[Constants.GetInt(3822)].Item2 == edges[Constants.GetInt(3826)].Item2)
            {
                if (edges[Constants.GetInt(3830)].Item2)
                {
                    if (Angle5.GreaterThan(other.BoundingRect.LongitudeSpan, WideSpan))
                    {
                        first = this;
                        second = other;
                        return Constants.GetInt(3834) != 0;
                    }

                    LatLngRect clip;
                    // A kept leg wider than AngleMargin gets its rectangle widened by AngleMargin
                    // east and west, with wrapped longitudes, before the intersection is taken.
                    if (!ownWide)
                    {
                        clip = BoundingRect;
                    }
                    else
                    {
                        Angle5 south = Angle5.FromRadians(BoundingRect.South);
                        GeoCoordinate southWest = GeoCoordinate.Create2(south, WrapLongitude(Angle5.Subtract(Angle5.FromRadians(BoundingRect.West), AngleMargin)));
                        Angle5 north = Angle5.FromRadians(BoundingRect.North);
                        clip = new LatLngRect(southWest, GeoCoordinate.Create2(north, WrapLongitude(Angle5.Add(Angle5.FromRadians(BoundingRect.East), AngleMargin))));
                    }

                    LatLngRect part = clip.Intersections(other.BoundingRect).First();
                    first = this;
                    second = other.ClipToRect(part);
                }
                else
                {
                    if (Angle5.GreaterThan(BoundingRect.LongitudeSpan, WideSpan))
                    {
                        first = this;
                        second = other;
                        return Constants.GetInt(3838) != 0;
                    }

                    LatLngRect clip;
                    if (!otherWide)
                    {
                        clip = other.BoundingRect;
                    }
                    else
                    {
                        Angle5 south = Angle5.FromRadians(other.BoundingRect.South);
                        GeoCoordinate southWest = GeoCoordinate.Create2(south, WrapLongitude(Angle5.Subtract(Angle5.FromRadians(other.BoundingRect.West), AngleMargin)));
                        Angle5 north = Angle5.FromRadians(other.BoundingRect.North);
                        clip = new LatLngRect(southWest, GeoCoordinate.Create2(north, WrapLongitude(Angle5.Add(Angle5.FromRadians(other.BoundingRect.East), AngleMargin))));
                    }

                    LatLngRect part = clip.Intersections(BoundingRect).First();
                    first = ClipToRect(part);
                    second = other;
                }
            }
            else
            {
                bool firstFlag = edges[Constants.GetInt(3842)].Item2;
                if (firstFlag == edges[Constants.GetInt(3846)].Item2)
                {
                    // This band runs from PoleLatitude down to its negation, between two sorted
                    // edges widened by AngleMargin. Each leg not wider than AngleMargin is clipped
                    // to the band; wider legs stay whole.
                    GeoCoordinate northWest = GeoCoordinate.Create2(PoleLatitude, WrapLongitude(Angle5.Subtract(edges[Constants.GetInt(3850)].Item1, AngleMargin)));
                    Angle5 southLatitude = Angle5.Negate(PoleLatitude);
                    ValueTuple<Angle5, bool> eastEdge = edges[Constants.GetInt(3854)];
                    LatLngRect band = new LatLngRect(northWest, GeoCoordinate.Create2(southLatitude, WrapLongitude(Angle5.Add(eastEdge.Item1, AngleMargin))));
                    if (ownWide)
                    {
                        first = this;
                    }
                    else
                    {
                        LatLngRect part = band.Intersections(BoundingRect).First();
                        first = ClipToRect(part);
                    }

                    if (otherWide)
                    {
                        second = other;
                    }
                    else
                    {
                        LatLngRect part = band.Intersections(other.BoundingRect).First();
                        second = other.ClipToRect(part);
                    }
                }
                else
                {
                    // The tag at a table position decides which leg is cut at the other leg's east
                    // edge and which at its west edge. Legs wider than AngleMargin are not cut.
                    if (edges[Constants.GetInt(3858)].Item2)
                    {
                        first = !ownWide ? ClipEast(other.BoundingRect) : this;
                        second = !otherWide ? other.ClipWest(BoundingRect) : other;
                    }
                    else
                    {
                        first = !ownWide ? ClipWest(other.BoundingRect) : this;
                        second = !otherWide ? other.ClipEast(BoundingRect) : other;
                    }
                }
            }

            return Constants.GetInt(3862) != 0;
        }

        /// <summary>
        /// The two cut points are ordered by their distance from Start, which keeps the clipped leg
        /// pointing the same way. For example, if the west point is 5 km from Start and the east
        /// point 2 km, westFarther is true and the result runs from east to west.
        /// </summary>
        private Interval ClipToRect(in LatLngRect rect)
        {
            GeoCoordinate west = PointAtLongitude(Angle5.FromRadians(rect.West));
            GeoCoordinate east = PointAtLongitude(Angle5.FromRadians(rect.East));
            bool westFarther = Span(Start, west).Separation() > Span(Start, east).Separation();
            return Span(westFarther ? east : west, westFarther ? west : east);
        }

        /// <summary>
        /// The end whose wrapped longitude offset from the rectangle's East is smaller is replaced
        /// by the cut point at the rectangle's West. The other end stays.
        /// </summary>
        private Interval ClipWest(in LatLngRect rect)
        {
            GeoCoordinate point = PointAtLongitude(Angle5.FromRadians(rect.West));
            Angle5 startOffset = Quotient(Start.Longitude, Angle5.FromRadians(rect.East));
            bool closerToStart = Angle5.LessThan(startOffset, Quotient(End.Longitude, Angle5.FromRadians(rect.East)));
            return Span(closerToStart ? point : Start, closerToStart ? End : point);
        }

        /// <summary>
        /// The mirror of ClipWest: the end whose offset from the rectangle's West is smaller is
        /// replaced by the cut point at its East.
        /// </summary>
        private Interval ClipEast(in LatLngRect rect)
        {
            GeoCoordinate point = PointAtLongitude(Angle5.FromRadians(rect.East));
            Angle5 startOffset = Quotient(Start.Longitude, Angle5.FromRadians(rect.West));
            bool closerToStart = Angle5.LessThan(startOffset, Quotient(End.Longitude, Angle5.FromRadians(rect.West)));
            return Span(closerToStart ? point : Start, closerToStart ? End : point);
        }

        /// <summary>
        /// Round-trips the angle through degrees-minutes-seconds form and back. The clipping
        /// rectangles apply it to longitudes widened by AngleMargin.
        /// </summary>
        private static Angle5 WrapLongitude(Angle5 angle)
        {
            return Angle2.ConvertToAngleValue(Angle5.ToDegreesMinutesSeconds(angle));
        }

        /// <summary>
        /// Computes first minus second through the same round trip, then subtracts FullTurn when
        /// the result is below HalfTurn.
        /// </summary>
        protected static Angle5 Average(Angle5 first, Angle5 second)
        {
            Angle5 result = Angle2.ConvertToAngleValue(Angle5.ToDegreesMinutesSeconds(Angle5.Subtract(first, second)));
            if (Angle5.LessThan(result, HalfTurn))
            {
                result = Angle5.Subtract(result, FullTurn);
            }

            return result;
        }

        /// <summary>
        /// The wrapped, normalised difference first minus second. ClipWest and ClipEast use it to
        /// compare each end's longitude with a rectangle edge.
        /// </summary>
        protected static Angle5 Quotient(Angle5 first, Angle5 second)
        {
            return Angle2.ConvertToAngleValue(Angle5.ToDegreesMinutesSeconds(Angle5.Subtract(first, second)).Normalized());
        }

        /// <summary>
        /// Any padding other than ZeroDistance rebuilds the rectangle on every call. It is the
        /// union of BoundingRect with padding-sized rectangles around Start and End.
        /// </summary>
        private LatLngRect GetPaddedRect(Length3 padding)
        {
            if (padding.IsEqualTo(ZeroDistance))
            {
                return PaddedRect;
            }

            LatLngRect rect = BoundingRect;
            LatLngRect startRect = new LatLngRect(new HexCoordinate(Start), padding);
            rect = rect.Union(in startRect);
            LatLngRect endRect = new LatLngRect(new HexCoordinate(End), padding);
            return rect.Union(in endRect);
        }

        /// <summary>
        /// The ZeroDistance case of GetPaddedRect, built once and cached.
        /// </summary>
        public LatLngRect PaddedRect
        {
            get
            {
                if (paddedRectCache.IsEmpty)
                {
                    LatLngRect rect = BoundingRect;
                    LatLngRect startRect = new LatLngRect(new HexCoordinate(Start), ZeroDistance);
                    rect = rect.Union(in startRect);
                    LatLngRect endRect = new LatLngRect(new HexCoordinate(End), ZeroDistance);
                    paddedRectCache = rect.Union(in endRect);
                }

                return paddedRectCache;
            }
        }

        /// <summary>
        /// After the rectangle rejection and Arrange, the recursion bisects the second leg while
        /// otherDepth is below its Depth, or whenever it is not unbounded. Each level swaps roles:
        /// the child becomes the receiver and the counters swap places. It then bisects the first
        /// leg the same way against this instance's Depth. When neither may split, both legs are
        /// compared as rhumb lines.
        /// </summary>
        private bool Encloses(Interval other, int depth, int otherDepth)
        {
            LatLngRect ownRect = BoundingRect;
            LatLngRect otherRect = other.BoundingRect;
            if (!ownRect.Overlaps(in otherRect))
            {
                return Constants.GetInt(3866) != 0;
            }

            Interval first, second;
            Arrange(other, out first, out second);
            // Legs IsConnected judges connected give a table answer without any bisection.
            if (first.IsConnected(second))
            {
                return Constants.GetInt(3870) != 0;
            }

            if (first.Kind == second.Kind)
            {
                if (first.IsPoint)
                {
                    return Constants.GetInt(3874) != 0;
                }
            }

            if (otherDepth < second.Depth || !second.IsUnbounded())
            {
                // The right child is tried only when the left child gives false.
                if (!second.LeftChild().Encloses(first, otherDepth + Constants.GetInt(3878), depth))
                {
                    return second.RightChild().Encloses(first, otherDepth + Constants.GetInt(3882), depth);
                }

                return Constants.GetInt(3886) != 0;
            }

            if (depth < Depth || !first.IsUnbounded())
            {
                if (!first.LeftChild().Encloses(second, depth + Constants.GetInt(3890), otherDepth))
                {
                    return first.RightChild().Encloses(second, depth + Constants.GetInt(3894), otherDepth);
                }

                return Constants.GetInt(3898) != 0;
            }

            RhumbLine firstLine = first.AsRhumbLine();
            RhumbLine secondLine = second.AsRhumbLine();
            return firstLine.IsConnected(secondLine);
        }

        /// <summary>
        /// A RhumbLine is returned as is; any other leg is rebuilt as a RhumbLine between its ends.
        /// </summary>
        private RhumbLine AsRhumbLine()
        {
            if (this is RhumbLine)
            {
                return this as RhumbLine;
            }

            return new RhumbLine(Start, End);
        }

        /// <summary>
        /// For connected legs, a leg whose ends lie on opposite sides of a table latitude is
        /// bisected first, the other leg before this one, while its counter is below Depth.
        /// Otherwise a single point comes from FindIntersection. For legs that are not connected,
        /// the other leg is cut into head, tail and middle parts to narrow the search. When no part
        /// encloses this leg, ends and midpoints near the other leg are collected instead.
        /// </summary>
        private List<GeoCoordinate> FindIntersections(Interval other, Length3 tolerance, int depth, int otherDepth, bool swapped)
        {
            if (IsConnected(other))
            {
                if (otherDepth < other.Depth)
                {
                    bool startNorth = other.Start.Latitude.Radians > Constants.GetDouble(3902);
                    // The split is taken only when one end is above the table latitude and the
                    // other is not.
                    if (startNorth != other.End.Latitude.Radians > Constants.GetDouble(3910))
                    {
                        GeoCoordinate split = other.Mid();
                        int offset = Constants.GetInt(3918);
                        List<GeoCoordinate> before, after;

                        do
                        {
                            Interval head = other.Span(other.Start, split);
                            Interval tail = other.Span(split, other.End);
                            before = head.Encloses(this, otherDepth + offset, depth) ? head.FindIntersections(this, tolerance, otherDepth + offset, depth, (swapped ? 1 : 0) == Constants.GetInt(3922)) : new List<GeoCoordinate>();
                            after = tail.Encloses(this, otherDepth + offset, depth) ? tail.FindIntersections(this, tolerance, otherDepth + offset, depth, (swapped ? 1 : 0) == Constants.GetInt(3926)) : new List<GeoCoordinate>();
                            // After the first pass the split moves to the point MidpointOf gives between
                            // Start and the current split, and offset changes for the later
                            // passes. This loop has no separate guard against running without end.
                            split = other.MidpointOf(other.Start, split);
                            offset = Constants.GetInt(3930);
                        }
                        while ((before.Count + after.Count) % Constants.GetInt(3934) == 0);

                        // Points found on the other leg's pieces are projected onto this leg
                        // before ordering.
                        List<GeoCoordinate> result = before.Concat(after).Select(new Func<GeoCoordinate, GeoCoordinate>(Project)).ToList();
                        // swapped decides which leg's Start the points are ordered from.
                        result = (swapped ? other : this).OrderPoints(result).ToList();
                        return result;
                    }
                }

                if (depth < Depth)
                {
                    bool startNorth = Start.Latitude.Radians > Constants.GetDouble(3938);
                    if (startNorth != End.Latitude.Radians > Constants.GetDouble(3946))
                    {
                        GeoCoordinate split = Mid();
                        int offset = Constants.GetInt(3954);
                        List<GeoCoordinate> before, after;

                        do
                        {
                            Interval head = Span(Start, split);
                            Interval tail = Span(split, End);
                            before = head.Encloses(other, depth + offset, otherDepth) ? head.FindIntersections(other, tolerance, depth + offset, otherDepth, swapped) : new List<GeoCoordinate>();
                            after = tail.Encloses(other, depth + offset, otherDepth) ? tail.FindIntersections(other, tolerance, depth + offset, otherDepth, swapped) : new List<GeoCoordinate>();
                            split = MidpointOf(Start, split);
                            offset = Constants.GetInt(3958);
                        }
                        while ((before.Count + after.Count) % Constants.GetInt(3962) == 0);

                        List<GeoCoordinate> result = before.Concat(after).ToList();
                        result = (swapped ? other : this).OrderPoints(result).ToList();
                        return result;
                    }
                }

                // The single point is wrapped in a list so all branches return the same type.
                return new List<GeoCoordinate>()
                {
                    FindIntersection(other, tolerance, depth, otherDepth, swapped)
                };
            }

            // The head and tail parts of the other leg are built by advancing along its StartBearing
            // bearing by fractions of its length, taken from lookups. Where both parts meet this
            // leg, one point is taken from each part.
            Interval headPart = other.Span(other.Start, other.Advance(other.Start, other.StartBearing, Constants.GetDouble(3966) * other.Separation()));
            Interval tailPart = other.Span(other.Advance(other.Start, other.StartBearing, Constants.GetDouble(3974) * other.Separation()), other.End);
            bool headEncloses = headPart.Encloses(this, otherDepth, depth);
            bool tailEncloses = tailPart.Encloses(this, otherDepth, depth);

            if (headEncloses & tailEncloses)
            {
                List<GeoCoordinate> points = new List<GeoCoordinate>();
                // Each part yields exactly one point, so this branch returns two points.
                points.Add(headPart.FindIntersection(this, tolerance, otherDepth, depth, (swapped ? 1 : 0) == Constants.GetInt(3982)));
                points.Add(tailPart.FindIntersection(this, tolerance, otherDepth, depth, (swapped ? 1 : 0) == Constants.GetInt(3986)));
                if (!swapped)
                {
                    points = OrderPoints(points).ToList();
                }

                return points;
            }

            GeoCoordinate middleStart = other.Advance(other.Start, other.StartBearing, Constants.GetDouble(3990) * other.Separation());
            GeoCoordinate middleEnd = other.Advance(other.Start, other.StartBearing, Constants.GetDouble(3998) * other.Separation());
            Interval middle = other.Span(middleStart, middleEnd);
            // The middle part is tried only when the head and tail do not both enclose this leg. A
            // head or tail that also encloses it extends the searched range to that end.
            if (middle.Encloses(this, otherDepth, depth))
            {
                if (headEncloses)
                {
                    return other.Span(other.Start, middleEnd).FindIntersections(this, tolerance, otherDepth, depth, (swapped ? 1 : 0) == Constants.GetInt(4006));
                }

                if (tailEncloses)
                {
                    return other.Span(middleStart, other.End).FindIntersections(this, tolerance, otherDepth, depth, (swapped ? 1 : 0) == Constants.GetInt(4010));
                }

                return middle.FindIntersections(this, tolerance, otherDepth, depth, (swapped ? 1 : 0) == Constants.GetInt(4014));
            }

            if (headEncloses)
            {
                return headPart.FindIntersections(this, tolerance, otherDepth, depth, (swapped ? 1 : 0) == Constants.GetInt(4018));
            }

            if (tailEncloses)
            {
                return tailPart.FindIntersections(this, tolerance, otherDepth, depth, (swapped ? 1 : 0) == Constants.GetInt(4022));
            }

            // The fallback collects ends of either leg lying within Tolerance of the other leg.
            // swapped decides whether each point or its projection is reported.
            List<GeoCoordinate> nearby = new List<GeoCoordinate>();
            if (other.PassesNear(Start, Tolerance))
            {
                nearby.Add(swapped ? other.Project(Start) : Start);
            }

            if (other.PassesNear(End, Tolerance))
            {
                nearby.Add(swapped ? other.Project(End) : End);
            }

            if (PassesNear(other.Start, Tolerance))
            {
                nearby.Add(swapped ? other.Start : Project(other.Start));
            }

            if (PassesNear(other.Mid(), Tolerance))
            {
                nearby.Add(swapped ? other.Mid() : Project(other.Mid()));
            }

            if (PassesNear(other.End, Tolerance))
            {
                nearby.Add(swapped ? other.End : Project(other.End));
            }

            // Walks from a table start index and drops an entry lying farther than tolerance from
            // the entry before it.
            int index = Constants.GetInt(4026);
            while (index < nearby.Count)
            {
                if (Span(nearby[index - Constants.GetInt(4030)], nearby[index]).Separation() > tolerance)
                {
                    nearby.RemoveAt(index);
                }

                index += Constants.GetInt(4034);
            }

            return (swapped ? other : this).OrderPoints(nearby).ToList();
        }

        /// <summary>
        /// A crossing found by FindCrossing wins. Only when it returns GeoCoordinate.Invalid does
        /// the nearest-point search in FindClosest run.
        /// </summary>
        private GeoCoordinate FindIntersection(Interval other, Length3 tolerance, int depth, int otherDepth, bool swapped)
        {
            GeoCoordinate crossing = FindCrossing(other, tolerance, depth, otherDepth, Constants.GetInt(4038) != 0, swapped);
            if (crossing.IsValid)
            {
                return crossing;
            }

            return FindClosest(other, tolerance, depth, otherDepth, swapped);
        }

        /// <summary>
        /// Descends through the other leg's children, swapping roles each level, until the current
        /// receiver is no longer than tolerance. It then returns that receiver's Start if known is
        /// set or Encloses confirms contact, and GeoCoordinate.Invalid otherwise.
        /// </summary>
        private GeoCoordinate FindCrossing(Interval other, Length3 tolerance, int depth, int otherDepth, bool known, bool swapped)
        {
            if (!swapped)
            {
                if (Separation() <= tolerance)
                {
                    if (known || Encloses(other, depth, otherDepth))
                    {
                        return Start;
                    }

                    return GeoCoordinate.Invalid;
                }
            }

            Interval left = other.LeftChild();
            if (left.Encloses(this, otherDepth + Constants.GetInt(4042), depth))
            {
                // The left child is preferred whenever it encloses this leg; the right child is
                // used without its own enclosure test.
                return left.FindCrossing(this, tolerance, otherDepth + Constants.GetInt(4046), depth, Constants.GetInt(4050) != 0, (swapped ? 1 : 0) == Constants.GetInt(4054));
            }

            return other.RightChild().FindCrossing(this, tolerance, otherDepth + Constants.GetInt(4058), depth, Constants.GetInt(4062) != 0, (swapped ? 1 : 0) == Constants.GetInt(4066));
        }

        /// <summary>
        /// Descends like FindCrossing but tests both children. If neither encloses this leg, it
        /// falls back to the five-distance comparison below. A receiver no longer than tolerance
        /// returns its Start without testing enclosure.
        /// </summary>
        private GeoCoordinate FindClosest(Interval other, Length3 tolerance, int depth, int otherDepth, bool swapped)
        {
            if (!swapped)
            {
                if (Separation() <= tolerance)
                {
                    return Start;
                }
            }

            Interval left = other.LeftChild();
            Interval right = other.RightChild();
            if (left.Encloses(this, otherDepth + Constants.GetInt(4070), depth))
            {
                return left.FindClosest(this, tolerance, otherDepth + Constants.GetInt(4074), depth, (swapped ? 1 : 0) == Constants.GetInt(4078));
            }

            if (right.Encloses(this, otherDepth + Constants.GetInt(4082), depth))
            {
                return right.FindClosest(this, tolerance, otherDepth + Constants.GetInt(4086), depth, (swapped ? 1 : 0) == Constants.GetInt(4090));
            }

            // At the leaf level the candidate closest point is chosen from five pairs. The first
            // two are this leg's ends against their projections on the other leg. The last three
            // are the other leg's start, Mid and end against their images on this leg. Ties go to
            // the earlier entry in the list.
            GeoCoordinate startImage = other.Project(Start);
            GeoCoordinate endImage = other.Project(End);
            GeoCoordinate otherStartImage = Project(other.Start);
            GeoCoordinate otherMidImage = Project(other.Mid());
            GeoCoordinate otherEndImage = Project(other.End);
            List<Length3> distances = new List<Length3>()
            {
                new RhumbLine(Start, startImage).Separation(), new RhumbLine(End, endImage).Separation(), new RhumbLine(other.Start, otherStartImage).Separation(), new RhumbLine(other.Mid(), otherMidImage).Separation(), new RhumbLine(other.End, otherEndImage).Separation()
            };

            // IndexOf finds the first entry equal to Min, which is where ties resolve. swapped
            // decides whether the reported point lies on this leg or on the other.
            switch (distances.IndexOf(distances.Min()))
            {
                case 0:
                    if (!swapped)
                    {
                        return Start;
                    }

                    return startImage;
                case 1:
                    if (!swapped)
                    {
                        return End;
                    }

                    return endImage;
                case 2:
                    if (!swapped)
                    {
                        return otherStartImage;
                    }

                    return other.Start;
                case 3:
                    if (!swapped)
                    {
                        return otherMidImage;
                    }

                    return other.Mid();
                case 4:
                    if (!swapped)
                    {
                        return otherEndImage;
                    }

                    return other.End;
                default:
                    throw new Exception(Messages.GetString(451));
            }
        }

        /// <summary>
        /// A table answer when the other leg passes near Start. Otherwise the answer is whether it
        /// passes near End.
        /// </summary>
        private bool EndsNear(Interval other, Length3 padding)
        {
            if (!other.PassesNear(Start, padding))
            {
                return other.PassesNear(End, padding);
            }

            return Constants.GetInt(4094) != 0;
        }

        /// <summary>
        /// Rejects in order of cost. First it checks the distances to both ends. Then a grid
        /// rectangle around the point, whose cell count is derived from padding and truncated to
        /// int, must overlap BoundingRect. Then the point's foot is compared with padding. Then a
        /// sum-of-distances test decides whether the foot lies along the leg or its halves.
        /// </summary>
        private bool PassesNear(GeoCoordinate point, Length3 padding)
        {
            if (!point.IsWithinDistance(Start, padding) || !point.IsWithinDistance(End, padding))
            {
                return Constants.GetInt(4098) != 0;
            }

            int cells = (int)(padding.GetValueIn((Length3.LengthUnit)Constants.GetInt(4102)) / Constants.GetDouble(4106) * Constants.GetDouble(4114));
            LatLngRect rect = new LatLngRect(point);
            LatLngRect area = rect.Expanded(cells, cells);
            // An area touching the maximum Y coordinate on either side is rebuilt with the same
            // south and north but with longitude bounds and phase taken from the table.
            if (area.MaxY == CoordinateConverter.MaxCoordinate || area.MinY == -CoordinateConverter.MaxCoordinate)
            {
                area = new LatLngRect(area.South, area.North, Constants.GetDouble(4122), Constants.GetDouble(4130), (Phase2)Constants.GetInt(4138));
            }

            rect = BoundingRect;
            if (!rect.Overlaps(in area))
            {
                return Constants.GetInt(4142) != 0;
            }

            GeoCoordinate foot = Project(point);
            if (point.IsWithinDistance(foot, padding))
            {
                return Constants.GetInt(4146) != 0;
            }

            Length3 toStart = Span(foot, Start).Separation();
            Length3 toEnd = Span(foot, End).Separation();
            // The foot counts as on the leg when its distances to both ends add up to about the
            // length. For example, on a 10 km leg a foot 4 km from Start and 6 km from End sums to
            // 10 km and passes. A foot 12 km and 2 km away sums to 14 km and fails.
            if (toStart + toEnd < Separation() + Length3.FromMeters(Constants.GetDouble(4150)))
            {
                return Constants.GetInt(4158) != 0;
            }

            if (!HasMiddle)
            {
                return Constants.GetInt(4162) != 0;
            }

            GeoCoordinate middle = Mid();
            Length3 toMiddle = Span(foot, middle).Separation();
            Length3 firstHalf = Span(Start, middle).Separation();
            // The second half is the total length minus the first half rather than a separate
            // measure. The two half tests add only Length3.Minimum of slack.
            Length3 secondHalf = Separation() - firstHalf;

            if (toStart + toMiddle < firstHalf + Length3.Minimum)
            {
                return Constants.GetInt(4166) != 0;
            }

            if (toMiddle + toEnd < secondHalf + Length3.Minimum)
            {
                return Constants.GetInt(4170) != 0;
            }

            return Constants.GetInt(4174) != 0;
        }

        /// <summary>
        /// An interior point is returned unchanged. Otherwise it snaps to the nearer end. For
        /// example, a point 3 km from Start and 5 km from End snaps to Start, and equal distances
        /// also give Start.
        /// </summary>
        private GeoCoordinate SnapToEnd(GeoCoordinate point)
        {
            if (IsInterior(point))
            {
                return point;
            }

            Length3 toStart = Span(Start, point).Separation();
            Length3 toEnd = Span(End, point).Separation();
            if (!(toStart <= toEnd))
            {
                return End;
            }

            return Start;
        }

        private bool IsInterior(GeoCoordinate point)
        {
            if (point.IsEqualTo(Start) || point.IsEqualTo(End))
            {
                return Constants.GetInt(4178) != 0;
            }

            // A point counts as interior when its bearing from Start differs from StartBearing by less
            // than AngleTolerance, and its bearing from End differs by less than AngleTolerance
            // from the value EndBearing.Increment() gives.
            Angle2 fromStart = BearingBetween(Start, point);
            Angle2 fromEnd = BearingBetween(End, point);
            Angle2 startOffset = Angle2.Subtract(fromStart, StartBearing).Normalized();
            Angle2 endOffset = Angle2.Subtract(fromEnd, EndBearing.Increment()).Normalized();
            if (Angle2.IsOrderedLess(startOffset, AngleTolerance))
            {
                return Angle2.IsOrderedLess(endOffset, AngleTolerance);
            }

            return Constants.GetInt(4182) != 0;
        }

        /// <summary>
        /// If the first side test succeeds with a definite outcome, the reverse test from the other
        /// leg is skipped.
        /// </summary>
        private bool IsConnected(Interval other)
        {
            bool definite;
            if (TestSide(other, Constants.GetInt(4186) != 0, Constants.GetInt(4190) != 0, Constants.GetInt(4194) != 0, out definite))
            {
                if (definite || other.TestSide(this, Constants.GetInt(4198) != 0, Constants.GetInt(4202) != 0, Constants.GetInt(4206) != 0, out definite))
                {
                    return Constants.GetInt(4210) != 0;
                }
            }

            return Constants.GetInt(4214) != 0;
        }

        /// <summary>
        /// Classifies the other leg's ends against this leg. A definite outcome may be checked back
        /// from the other leg, using the side found as its fromEnd. A conditional outcome is
        /// retried with fromEnd replaced by its comparison with a table value, and allowRetry set
        /// from the table.
        /// </summary>
        private bool TestSide(Interval other, bool fromEnd, bool allowRetry, bool checkBack, out bool definite)
        {
            definite = Constants.GetInt(4218) != 0;
            bool? side;
            Outcome outcome = Classify(other, fromEnd, out side);

            switch (outcome)
            {
                case Outcome.Unknown:
                    return Constants.GetInt(4222) != 0;
                case Outcome.Definite:
                    definite = Constants.GetInt(4226) != 0;
                    if (!checkBack)
                    {
                        return Constants.GetInt(4230) != 0;
                    }

                    bool ignored;
                    // side.Value throws if Combine left side null, so this branch relies on the
                    // Definite outcome coming from a branch of Combine that sets side.
                    return other.TestSide(this, side.Value, Constants.GetInt(4234) != 0, Constants.GetInt(4238) != 0, out ignored);
                case Outcome.Uncertain:
                    return Constants.GetInt(4242) != 0;
                case Outcome.Conditional:
                    if (!allowRetry)
                    {
                        return Constants.GetInt(4246) != 0;
                    }

                    return TestSide(other, (fromEnd ? 1 : 0) == Constants.GetInt(4250), Constants.GetInt(4254) != 0, checkBack, out definite);
                default:
                    throw new Exception(string.Format(Messages.GetString(564), outcome));
            }
        }

        /// <summary>
        /// Both of the other leg's ends are measured from the same end of this leg, chosen by
        /// fromEnd.
        /// </summary>
        private Outcome Classify(Interval other, bool fromEnd, out bool? side)
        {
            Sign2 startSign = SideOf(other.Start, fromEnd);
            Sign2 endSign = SideOf(other.End, fromEnd);
            return Combine(startSign, endSign, out side);
        }

        /// <summary>
        /// side stays null except in the two branches that set it. Every outcome is a table value
        /// cast to Outcome.
        /// </summary>
        private static Outcome Combine(Sign2 first, Sign2 second, out bool? side)
        {
            side = default(bool?);
            if ((int)first == Constants.GetInt(4258) || (int)second == Constants.GetInt(4262))
            {
                return (Outcome)Constants.GetInt(4266);
            }

            if (first == Sign2.Zero || (int)first == Constants.GetInt(4270))
            {
                if (second == Opposite(first))
                {
                    return (Outcome)Constants.GetInt(4274);
                }

                if (first == Sign2.Zero && (int)second == Constants.GetInt(4278) || (int)first == Constants.GetInt(4282) && (int)second == Constants.GetInt(4286))
                {
                    side = Constants.GetInt(4290) != 0;
                    return (Outcome)Constants.GetInt(4294);
                }

                return (Outcome)Constants.GetInt(4298);
            }

            if (second == Sign2.Zero && (int)first == Constants.GetInt(4302) || (int)second == Constants.GetInt(4306) && (int)first == Constants.GetInt(4310))
            {
                side = Constants.GetInt(4314) != 0;
                return (Outcome)Constants.GetInt(4318);
            }

            return (Outcome)Constants.GetInt(4322);
        }

        /// <summary>
        /// A point not within Length3.One of the chosen end gets a table sign without any bearing
        /// test. From End, the bearing is compared with EndBearing.Increment(); from Start, with
        /// StartBearing.
        /// </summary>
        private Sign2 SideOf(GeoCoordinate point, bool fromEnd)
        {
            Angle2 offset;
            if (fromEnd)
            {
                if (!End.IsWithinDistance(point, Length3.One))
                {
                    return (Sign2)Constants.GetInt(4326);
                }

                Angle2 bearing = BearingBetween(End, point);
                offset = Angle2.Subtract(bearing, EndBearing.Increment());
            }
            else
            {
                if (!Start.IsWithinDistance(point, Length3.One))
                {
                    return (Sign2)Constants.GetInt(4330);
                }

                offset = Angle2.Subtract(BearingBetween(Start, point), StartBearing);
            }

            return SignOf(offset);
        }

        /// <summary>
        /// The first matching threshold wins. Only the first test normalises the angle; the later
        /// tests compare the raw offset.
        /// </summary>
        private static Sign2 SignOf(Angle2 angle)
        {
            if (Angle2.IsOrderedNotGreater(angle.Normalized(), AngleUpperLimit))
            {
                return (Sign2)Constants.GetInt(4334);
            }

            if (Angle2.IsOrderedLess(angle, AngleTolerance))
            {
                return (Sign2)Constants.GetInt(4338);
            }

            if (Angle2.IsOrderedLess(angle, AnglePivot))
            {
                return (Sign2)Constants.GetInt(4342);
            }

            if (Angle2.EqualTo(angle, AnglePivot))
            {
                return (Sign2)Constants.GetInt(4346);
            }

            if (Angle2.IsOrderedNotGreater(angle, AngleLowerLimit))
            {
                return (Sign2)Constants.GetInt(4350);
            }

            return (Sign2)Constants.GetInt(4354);
        }

        /// <summary>
        /// The four named signs map through the table. Unbounded, Infinite and any other value are
        /// returned unchanged.
        /// </summary>
        private static Sign2 Opposite(Sign2 sign)
        {
            switch (sign)
            {
                case Sign2.Zero:
                    return (Sign2)Constants.GetInt(4358);
                case Sign2.Positive:
                    return (Sign2)Constants.GetInt(4362);
                case Sign2.Negative:
                    return (Sign2)Constants.GetInt(4366);
                case Sign2.Undefined:
                    return (Sign2)Constants.GetInt(4370);
                default:
                    return sign;
            }
        }

        /// <summary>
        /// This is the point's distance from Start projected onto the leg's StartBearing, found
        /// as the cosine of the bearing difference times the distance. A point behind Start gets a
        /// negative value.
        /// </summary>
        private Length3 ProjectedDistance(GeoCoordinate point)
        {
            // For example, a point 10 km from Start at a bearing 60° off StartBearing gives cos
            // 60° × 10 km = 5 km.
            return Angle2.Subtract(StartBearing, BearingBetween(Start, point)).Cosine() * Measure(Start, point);
        }

        /// <summary>
        /// The projected distance of the point an IPointHolder item holds (SortPoints).
        /// </summary>
        private Length3 HolderDistance<T>(T item)
        {
            return ProjectedDistance(((IPointHolder)item).Point);
        }

        /// <summary>
        /// Unsigned length from Start measured along this leg's own geometry through Span.
        /// OrderPoints uses it.
        /// </summary>
        private Length3 DistanceFromStart(GeoCoordinate point)
        {
            return Span(Start, point).Separation();
        }

        /// <summary>
        /// The outcome of classifying a leg's ends against another. TestSide handles each case and
        /// throws on any other value.
        /// </summary>
        private enum Outcome : int
        {
            Unknown = 0,
            Definite = 1,
            Uncertain = 2,
            Conditional = 3,
        }

        /// <summary>
        /// SortPoints&lt;T&gt; requires its items to implement this, reading each item's position
        /// through Point.
        /// </summary>
        public interface IPointHolder
        {
            GeoCoordinate Point
            {
                get;
            }
        }

        /// <summary>
        /// The sign values SideOf and SignOf produce and Combine reads. Opposite swaps only the
        /// first four.
        /// </summary>
        private enum Sign2 : int
        {
            Zero = 0,
            Positive = 1,
            Negative = 2,
            Undefined = 3,
            Unbounded = 4,
            Infinite = 5,
        }
    }
}
