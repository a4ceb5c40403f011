/*
 * A path piece that runs from a start point to an end given by the caller, either as an arc around
 * a center or as a straight rhumb-line leg; the end is never stored, so every method takes it
 * again. SampleTo builds a bounding box, and DoCurvesIntersect uses two such boxes as a quick
 * reject before testing straight chords with the nested GeoPoint type. AppendFlattened turns the
 * piece into points, either by stepping bearings round the arc or by halving a rhumb line
 * recursively. Every branch result and threshold is read through Constants, and the correction
 * table and smoothness factor are static state shared by all instances.
 */
namespace Routing
{
    internal struct SmoothCurve
    {
        /// <summary>
        /// Shared by every instance and filled lazily on the first ComputeAngleStep call, not in
        /// the static constructor.
        /// </summary>
        private static double smoothnessFactor;
        public static double SmoothnessFactor
        {
            get
            {
                return smoothnessFactor;
            }
            private set
            {
                smoothnessFactor = value;
            }
        }
        /// <summary>
        /// Filled once by the static constructor; ScaleByTable reads one entry from it as a
        /// multiplier.
        /// </summary>
        private static double[] correctionTable;
        private static bool smoothnessFactorInitialized;
        private GeoCoordinate start;
        public GeoCoordinate Start
        {
            get
            {
                return start;
            }
        }
        /// <summary>
        /// Chooses the arc branch or the line branch in SampleTo and AppendFlattened, and is
        /// compared between curves in IsSameAs through IsArc.
        /// </summary>
        private bool useArc;
        /// <summary>
        /// Set by the caller for the arc form and read from Constants for the line form; it fixes
        /// the order of the quadrant walk in SampleTo and the sign of the bearing step in
        /// AppendFlattened.
        /// </summary>
        private bool clockwise;
        /// <summary>
        /// GeoCoordinate.Empty for the line form, so only arc branches should read it.
        /// </summary>
        private GeoCoordinate center;
        public GeoCoordinate Center
        {
            get
            {
                return center;
            }
        }
        /// <summary>
        /// Holds the point halfway round the sweep; IsSameAs compares it between arcs, and
        /// AppendFlattened checks it against start and end before fixing the sweep to a constant.
        /// </summary>
        private GeoCoordinate midPoint;
        public GeoCoordinate MidPoint
        {
            get
            {
                return midPoint;
            }
        }
        /// <summary>
        /// Rhumb distance from center to start, or NaN for the line form; AppendFlattened places
        /// every generated arc point at this one radius.
        /// </summary>
        private Length3 radius;
        public SmoothCurve(GeoCoordinate arcCenter, GeoCoordinate arcStart, GeoCoordinate arcEnd, bool isClockwise)
        {
            center = arcCenter;
            start = arcStart;
            clockwise = isClockwise;
            // Computed from the end that is passed in here, because the end is not kept after
            // construction.
            midPoint = ComputeMidPoint(arcCenter, arcStart, arcEnd, isClockwise);
            useArc = Constants.GetInt(840) != 0;
            // ComputeMidPoint measures this same center-to-start distance again for its own
            // projection.
            radius = new RhumbLine(arcCenter, arcStart).Distance();
        }
        public SmoothCurve(GeoCoordinate lineStart, GeoCoordinate lineEnd)
        {
            start = lineStart;
            clockwise = Constants.GetInt(844) != 0;
            center = GeoCoordinate.Empty;
            midPoint = GeoCoordinate.Empty;
            useArc = Constants.GetInt(848) != 0;
            // NaN marks that no radius exists; only code guarded by useArc reads it.
            radius = Length3.NaN;
        }
        /// <summary>
        /// Runs once before the type is first used; the table length comes from Constants, and
        /// LoadArray fills the table from a separate constant offset.
        /// </summary>
        static SmoothCurve()
        {
            double[] table = new double[Constants.GetInt(852)];
            Constants.LoadArray(table, 856);
            correctionTable = table;
        }
        /// <summary>
        /// Only the four endpoints reach the final test, so an arc's bulge counts only through the
        /// box check that comes first.
        /// </summary>
        internal static bool DoCurvesIntersect(SmoothCurve first, GeoCoordinate firstEnd, SmoothCurve second, GeoCoordinate secondEnd)
        {
            GeoCoordinate firstTarget = firstEnd;
            GeoCoordinate secondTarget = secondEnd;
            LatLngRect firstBounds = first.SampleTo(firstTarget);
            LatLngRect secondBounds = second.SampleTo(secondTarget);
            // Disjoint boxes give a constant result at once and skip the coordinate conversion
            // below.
            if (!secondBounds.Overlaps(ref firstBounds))
            {
                return Constants.GetInt(304) != 0;
            }
            GeoCoordinate firstStart = first.Start;
            GeoCoordinate secondStart = second.Start;
            // The combined box gives one shared reference longitude, so all four ends are shifted
            // against the same frame.
            secondBounds = secondBounds.Union(ref firstBounds);
            HexCoordinate boundsCenter = secondBounds.Center;
            double referenceLongitude = boundsCenter.Longitude;
            Angle5 angle = firstStart.Latitude;
            double firstStartLatitude = angle.Degrees;
            angle = firstStart.Longitude;
            // Each end becomes a plain degree pair, with its longitude shifted by
            // NormalizeLongitude against the reference.
            GeoPoint firstStartPoint = new GeoPoint(firstStartLatitude, NormalizeLongitude(angle.Degrees, referenceLongitude));
            angle = firstTarget.Latitude;
            double firstEndLatitude = angle.Degrees;
            angle = firstTarget.Longitude;
            GeoPoint firstEndPoint = new GeoPoint(firstEndLatitude, NormalizeLongitude(angle.Degrees, referenceLongitude));
            angle = secondStart.Latitude;
            double secondStartLatitude = angle.Degrees;
            angle = secondStart.Longitude;
            GeoPoint secondStartPoint = new GeoPoint(secondStartLatitude, NormalizeLongitude(angle.Degrees, referenceLongitude));
            angle = secondTarget.Latitude;
            double secondEndLatitude = angle.Degrees;
            angle = secondTarget.Longitude;
            GeoPoint secondEndPoint = new GeoPoint(secondEndLatitude, NormalizeLongitude(angle.Degrees, referenceLongitude));
            return GeoPoint.DoSegmentsIntersect(firstStartPoint, firstEndPoint, secondStartPoint, secondEndPoint);
        }
        public bool IsArc
        {
            get
            {
                return useArc;
            }
        }
        /// <summary>
        /// Tests the start first, then the arc kind, then the midpoint for arcs only. Center and
        /// radius are not compared directly, and two line pieces are never compared past the kind
        /// test.
        /// </summary>
        internal bool IsSameAs(SmoothCurve other, Length3 tolerance)
        {
            GeoCoordinate point = Start;
            // A start farther than tolerance from the other start (IsWithinDistance is true then)
            // decides the result at once, before the arc kind or the midpoint is considered.
            if (point.IsWithinDistance(other.Start, tolerance))
            {
                return Constants.GetInt(312) != 0;
            }
            if (IsArc != other.IsArc)
            {
                return Constants.GetInt(316) != 0;
            }
            if (IsArc)
            {
                point = MidPoint;
                if (point.IsWithinDistance(other.MidPoint, tolerance))
                {
                    return Constants.GetInt(320) != 0;
                }
            }
            return Constants.GetInt(324) != 0;
        }
        public bool IsClockwise
        {
            get
            {
                return clockwise;
            }
        }
        public LatLngRect SampleTo(GeoCoordinate end)
        {
            // The start-to-end box is the result for a line; an arc only widens it.
            LatLngRect bounds = new LatLngRect(Start, end);
            if (IsArc)
            {
                // GetQuadrant classifies each end by where it lies relative to the center.
                int startQuadrant = GetQuadrant(center, start);
                int endQuadrant = GetQuadrant(center, end);
                if (startQuadrant == endQuadrant)
                {
                    // Both ends in one quadrant do not settle the extent on their own: the turn of
                    // center, start and end is compared with the direction, and only when they
                    // disagree are the quadrant points over a constant range added.
                    if (GetOrientation(center, start, end) > Constants.GetInt(328) != IsClockwise)
                    {
                        Length3 arcRadius = radius;
                        int quadrant = Constants.GetInt(332);
                        while (quadrant < Constants.GetInt(340))
                        {
                            // GetQuadrantPoint gives a point at the radius on a heading derived
                            // from the index, which stretches the box out to the arc's side.
                            bounds = bounds.Union(new HexCoordinate(GetQuadrantPoint(center, arcRadius, quadrant)));
                            quadrant += Constants.GetInt(336);
                        }
                    }
                }
                else
                {
                    Length3 arcRadius = radius;
                    if (IsClockwise)
                    {
                        int quadrant = startQuadrant;
                        while (quadrant != endQuadrant)
                        {
                            bounds = bounds.Union(new HexCoordinate(GetQuadrantPoint(center, arcRadius, quadrant)));
                            // + binds tighter than &, so this is (quadrant + k) & mask: the index
                            // steps and is masked to stay within the range the mask allows.
                            quadrant = quadrant + Constants.GetInt(344) & Constants.GetInt(348);
                        }
                    }
                    else
                    {
                        int quadrant = startQuadrant;
                        while (quadrant != endQuadrant)
                        {
                            GeoCoordinate quadrantCenter = center;
                            Length3 quadrantRadius = arcRadius;
                            int nextQuadrant = quadrant + Constants.GetInt(352);
                            int quadrantMask = Constants.GetInt(356);
                            bounds = bounds.Union(new HexCoordinate(GetQuadrantPoint(quadrantCenter, quadrantRadius, nextQuadrant & quadrantMask)));
                            quadrant = quadrant - Constants.GetInt(360) & Constants.GetInt(364);
                        }
                    }
                }
            }
            return bounds;
        }
        /// <summary>
        /// The list is passed by ref, so a null list is replaced with a new one the caller then
        /// sees. Points are added after any already present, and the line branch never adds its own
        /// start.
        /// </summary>
        public void AppendFlattened(ref System.Collections.Generic.List<HexCoordinate> points, GeoCoordinate end, Length3 tolerance)
        {
            if (points == null)
            {
                points = new System.Collections.Generic.List<HexCoordinate>();
            }
            if (useArc)
            {
                Length3 arcRadius = radius;
                // Larger tolerance or smaller radius gives a larger step, and so fewer points.
                double angleStep = ComputeAngleStep(arcRadius, tolerance);
                RhumbLine toStart = new RhumbLine(center, start);
                RhumbLine toEnd = new RhumbLine(center, end);
                Angle2 startBearing = toStart.Bearing;
                Angle2 endBearing = toEnd.Bearing;
                // The difference is taken in the order that matches the direction, so that the
                // sweep measures the angle actually travelled.
                Angle2 sweep = clockwise ? Angle2.Subtract(endBearing, startBearing) : Angle2.Subtract(startBearing, endBearing);
                double sweepRadians = sweep.InRadians();
                // When start and end compare one way and the midpoint compares another way with
                // both, the sweep is replaced by a constant instead of the bearing difference.
                if (!start.IsWithinDistance(end, new Length3(Constants.GetDouble(368), (Length3.LengthUnit)Constants.GetInt(376))))
                {
                    if (midPoint.IsWithinDistance(start, new Length3(Constants.GetDouble(380), (Length3.LengthUnit)Constants.GetInt(388))))
                    {
                        if (midPoint.IsWithinDistance(end, new Length3(Constants.GetDouble(392), (Length3.LengthUnit)Constants.GetInt(400))))
                        {
                            sweepRadians = Constants.GetDouble(404);
                        }
                    }
                }
                // The cast truncates toward zero: a sweep of 1.0 radian with a step of 0.3 gives
                // 3.33, so three points. A step below the threshold uses a constant count instead
                // of dividing.
                int stepCount = (int)(angleStep < Constants.GetDouble(412) ? Constants.GetDouble(420) : sweepRadians / angleStep);
                Angle2 step = new Angle2(angleStep, (Phase2)Constants.GetInt(428));
                if (!IsClockwise)
                {
                    // The sweep was made positive by the order of subtraction, so direction enters
                    // here only through the sign of the step.
                    step = -step;
                }
                int index = Constants.GetInt(432);
                while (index < stepCount)
                {
                    // Each point is the center projected along a rhumb line at startBearing +
                    // index*step, at the stored radius.
                    Angle2 bearing = Angle2.Add(startBearing, step * (double)index);
                    RhumbLine line = new RhumbLine(center, bearing, arcRadius);
                    points.Add(new HexCoordinate(line.EndPoint));
                    index += Constants.GetInt(436);
                }
                points.Add(new HexCoordinate(end));
                return;
            }
            AppendSubdivided(ref points, start, end, tolerance);
        }
        /// <summary>
        /// Estimates how far a straight rhumb segment strays and halves it until each part is
        /// within tolerance. Only the far end of each part is appended, so points come out in order
        /// from the start toward `to`.
        /// </summary>
        private void AppendSubdivided(ref System.Collections.Generic.List<HexCoordinate> points, GeoCoordinate from, GeoCoordinate to, Length3 tolerance)
        {
            Angle5 angle = from.Longitude;
            double fromLongitude = angle.Degrees;
            angle = to.Longitude;
            double longitudeSpan = System.Math.Abs(fromLongitude - angle.Degrees);
            if (longitudeSpan > Constants.GetDouble(440))
            {
                // A longitude gap over the constant is folded by subtracting it from a constant,
                // so the shorter way round is measured.
                longitudeSpan = Constants.GetDouble(448) - longitudeSpan;
            }
            angle = from.Latitude;
            double fromLatitude = angle.Degrees;
            angle = to.Latitude;
            double latitudeSpan = System.Math.Abs(fromLatitude - angle.Degrees);
            angle = from.Latitude;
            double fromAbsoluteLatitude = System.Math.Abs(angle.Degrees);
            angle = to.Latitude;
            double maxLatitude = System.Math.Max(fromAbsoluteLatitude, System.Math.Abs(angle.Degrees));
            RhumbLine line = new RhumbLine(from, to);
            // With no longitude gap and a nonzero latitude gap, the quotient is positive infinity
            // and Atan returns π/2.
            double slope = System.Math.Abs(System.Math.Atan(latitudeSpan / longitudeSpan));
            if (slope > Constants.GetDouble(456))
            {
                slope = Constants.GetDouble(464) - slope;
            }
            // Deviation grows linearly with both the folded slope and the larger absolute
            // latitude; doubling maxLatitude doubles it.
            double deviation = slope / Constants.GetDouble(472) * (maxLatitude / Constants.GetDouble(480));
            if (line.Distance() * deviation > tolerance * Constants.GetDouble(488))
            {
                // The left half is recursed on first so that its points precede those of the right
                // half; the midpoint is shared, not added twice.
                AppendSubdivided(ref points, from, line.MidPoint(), tolerance);
                AppendSubdivided(ref points, line.MidPoint(), to, tolerance);
                return;
            }
            // A second rule for splitting, based on latitude span times latitude together with
            // slope, applies even when the tolerance test passed.
            if (latitudeSpan * maxLatitude > Constants.GetDouble(496))
            {
                if (slope > Constants.GetDouble(504))
                {
                    AppendSubdivided(ref points, from, line.MidPoint(), tolerance);
                    AppendSubdivided(ref points, line.MidPoint(), to, tolerance);
                    return;
                }
            }
            if (slope > Constants.GetDouble(512))
            {
                // For a steep enough slope one extra midpoint is added instead of recursing
                // further.
                points.Add(new HexCoordinate(line.MidPoint()));
                points.Add(new HexCoordinate(to));
                return;
            }
            points.Add(new HexCoordinate(to));
        }
        /// <summary>
        /// Turns a chord tolerance into a bearing step for a circle of the given radius, using the
        /// square root of the scaled ratio corrected by the table.
        /// </summary>
        private double ComputeAngleStep(Length3 arcRadius, Length3 tolerance)
        {
            if (!smoothnessFactorInitialized)
            {
                // The first call sets the flag and the shared smoothness factor, so later
                // calls reuse that value. SmoothnessFactor is static, so this setting affects
                // every instance.
                smoothnessFactorInitialized = true;
                SmoothnessFactor = Constants.GetDouble(524);
            }
            double ratio = SmoothnessFactor * (tolerance / arcRadius);
            if (ratio >= Constants.GetDouble(532))
            {
                // At or past the cap a fixed step is used, which skips the root and the table
                // lookup.
                return Constants.GetDouble(540);
            }
            double root = System.Math.Sqrt(ratio);
            return Constants.GetDouble(548) * ScaleByTable(root);
        }
        /// <summary>
        /// Picks a multiplier from the table by a linear index of value, so the correction is
        /// piecewise over ranges of value.
        /// </summary>
        private double ScaleByTable(double value)
        {
            // Abs keeps the index from going negative, and the cast truncates it; indexes at or
            // above the limit are replaced by a single constant index.
            int index = (int)System.Math.Abs(value * Constants.GetDouble(556) + Constants.GetDouble(564));
            if (index >= Constants.GetInt(572))
            {
                index = Constants.GetInt(576);
            }
            return correctionTable[index] * value;
        }
        /// <summary>
        /// Two threshold tests, one on the latitude difference and one on the longitude difference,
        /// give four possible results.
        /// </summary>
        private int GetQuadrant(GeoCoordinate origin, GeoCoordinate point)
        {
            Angle5 angle = point.Latitude;
            double pointLatitude = angle.Degrees;
            angle = origin.Latitude;
            double latitudeDelta = pointLatitude - angle.Degrees;
            angle = point.Longitude;
            double pointLongitude = angle.Degrees;
            angle = origin.Longitude;
            // The point's longitude is normalized against the origin before subtracting, so a
            // point just across the wrap counts on the near side.
            double normalizedLongitude = NormalizeLongitude(pointLongitude, angle.Degrees);
            angle = origin.Longitude;
            double longitudeDelta = normalizedLongitude - angle.Degrees;
            if (latitudeDelta > Constants.GetDouble(580))
            {
                if (!(longitudeDelta > Constants.GetDouble(588)))
                {
                    return Constants.GetInt(596);
                }
                return Constants.GetInt(600);
            }
            if (!(longitudeDelta > Constants.GetDouble(604)))
            {
                return Constants.GetInt(612);
            }
            return Constants.GetInt(616);
        }
        /// <summary>
        /// The heading is a constant times (quadrant + constant) in radians, and the point lies
        /// along that rhumb line from the origin.
        /// </summary>
        private GeoCoordinate GetQuadrantPoint(GeoCoordinate origin, Length3 distance, int quadrant)
        {
            Angle2 bearing = Angle2.FromRadians(Constants.GetDouble(620) * (quadrant + Constants.GetInt(628)));
            // Only indices with the tested bit clear are lengthened; the others keep the plain
            // distance.
            if ((quadrant & Constants.GetInt(632)) == 0)
            {
                double ratio = distance / new Length3(Constants.GetDouble(636), (Length3.LengthUnit)Constants.GetInt(644));
                Angle5 latitude = origin.Latitude;
                // The factor grows with both the distance ratio and the absolute latitude, and is
                // clamped before it lengthens the distance.
                double factor = ratio * System.Math.Abs(latitude.Degrees) / Constants.GetDouble(648);
                distance = distance + distance * MathExtensions.Clamp(factor, Constants.GetDouble(656), Constants.GetDouble(664));
            }
            return new RhumbLine(origin, bearing, distance).EndPoint;
        }
        /// <summary>
        /// At most one branch applies for a given reference, and a reference between both bounds
        /// leaves the longitude unchanged.
        /// </summary>
        private static double NormalizeLongitude(double longitude, double reference)
        {
            if (reference > Constants.GetDouble(672))
            {
                if (longitude < reference - Constants.GetDouble(680))
                {
                    return longitude + Constants.GetDouble(688);
                }
            }
            else if (reference < Constants.GetDouble(696))
            {
                if (longitude > reference + Constants.GetDouble(704))
                {
                    return longitude - Constants.GetDouble(712);
                }
            }
            return longitude;
        }
        /// <summary>
        /// Cross product of first and second measured from pivot in raw degrees, without longitude
        /// normalization. With the pivot at the origin, first at (lon 1, lat 0) and second at (lon
        /// 0, lat 1), the cross product is 1*1 - 0*0 = 1.
        /// </summary>
        private int GetOrientation(GeoCoordinate first, GeoCoordinate second, GeoCoordinate pivot)
        {
            Angle5 angle = first.Longitude;
            double firstLongitude = angle.Degrees;
            angle = pivot.Longitude;
            double firstDeltaX = firstLongitude - angle.Degrees;
            angle = first.Latitude;
            double firstLatitude = angle.Degrees;
            angle = pivot.Latitude;
            double firstDeltaY = firstLatitude - angle.Degrees;
            angle = second.Longitude;
            double secondLongitude = angle.Degrees;
            angle = pivot.Longitude;
            double secondDeltaX = secondLongitude - angle.Degrees;
            angle = second.Latitude;
            double secondLatitude = angle.Degrees;
            angle = pivot.Latitude;
            double secondDeltaY = secondLatitude - angle.Degrees;
            double cross = firstDeltaX * secondDeltaY - secondDeltaX * firstDeltaY;
            if (cross < Constants.GetDouble(768))
            {
                return Constants.GetInt(776);
            }
            if (cross > Constants.GetDouble(780))
            {
                return Constants.GetInt(788);
            }
            return Constants.GetInt(792);
        }
        /// <summary>
        /// Averages the start and end bearings in radians, adds a constant when the bearing order
        /// and the direction disagree so the result falls on the travelled side, wraps it past a
        /// constant, and projects at the start radius.
        /// </summary>
        private static GeoCoordinate ComputeMidPoint(GeoCoordinate arcCenter, GeoCoordinate arcStart, GeoCoordinate arcEnd, bool isClockwise)
        {
            RhumbLine toStart = new RhumbLine(arcCenter, arcStart);
            RhumbLine toEnd = new RhumbLine(arcCenter, arcEnd);
            Angle2 startBearing = toStart.Bearing;
            Angle2 endBearing = toEnd.Bearing;
            double startRadians = startBearing.InRadians();
            double endRadians = endBearing.InRadians();
            double midRadians = (startRadians + endRadians) * Constants.GetDouble(796);
            if (endRadians > startRadians)
            {
                if (!isClockwise)
                {
                    midRadians += Constants.GetDouble(804);
                }
            }
            else if (isClockwise)
            {
                midRadians += Constants.GetDouble(812);
            }
            if (midRadians >= Constants.GetDouble(820))
            {
                midRadians -= Constants.GetDouble(828);
            }
            Angle2 midBearing = new Angle2(midRadians, (Phase2)Constants.GetInt(836));
            RhumbLine radiusLine = new RhumbLine(arcCenter, arcStart);
            Length3 arcRadius = radiusLine.Distance();
            return new RhumbLine(arcCenter, midBearing, arcRadius).EndPoint;
        }
        /// <summary>
        /// A bare degree pair for planar tests; no earth distances are used inside it.
        /// </summary>
        private struct GeoPoint
        {
            private double latitude;
            private double longitude;
            public GeoPoint(double lat, double lon)
            {
                // In a struct constructor, the fields must be assigned before property setters may
                // be called on this, which the default assignment does.
                this = default(GeoPoint);
                Lat = lat;
                Lon = lon;
            }
            public double Lat
            {
                [Tag]
                get
                {
                    return latitude;
                }
                set
                {
                    latitude = value;
                }
            }
            public double Lon
            {
                [Tag]
                get
                {
                    return longitude;
                }
                set
                {
                    longitude = value;
                }
            }
            public bool IsOutsideRadius(GeoPoint other, Length3 radius)
            {
                // Compares powers of the raw degree differences with the radius, converted to a
                // constant unit and divided by a constant, so a longitude gap weighs the same at
                // every latitude.
                return System.Math.Pow(Lat - other.Lat, Constants.GetDouble(11948)) + System.Math.Pow(Lon - other.Lon, Constants.GetDouble(11956)) > System.Math.Pow(radius.GetValueIn((Length3.LengthUnit)Constants.GetInt(11964)) / Constants.GetDouble(11968), Constants.GetDouble(11976));
            }
            /// <summary>
            /// Returns a constant result early when any end pair lies within the minimum gap or
            /// when the latitude ranges do not overlap; after that, orientation tests decide. There
            /// is no longitude range test before them.
            /// </summary>
            public static bool DoSegmentsIntersect(GeoPoint firstStart, GeoPoint firstEnd, GeoPoint secondStart, GeoPoint secondEnd)
            {
                Length3 minimumGap = new Length3(Constants.GetDouble(11984), (Length3.LengthUnit)Constants.GetInt(11992));
                if (!firstStart.IsOutsideRadius(secondStart, minimumGap) || !firstStart.IsOutsideRadius(secondEnd, minimumGap) || !firstEnd.IsOutsideRadius(secondStart, minimumGap) || !firstEnd.IsOutsideRadius(secondEnd, minimumGap))
                {
                    return Constants.GetInt(11996) != 0;
                }
                double firstMaxLat = System.Math.Max(firstStart.Lat, firstEnd.Lat);
                double secondMinLat = System.Math.Min(secondStart.Lat, secondEnd.Lat);
                if (firstMaxLat < secondMinLat)
                {
                    return Constants.GetInt(12000) != 0;
                }
                double firstMinLat = System.Math.Min(firstStart.Lat, firstEnd.Lat);
                if (System.Math.Max(secondStart.Lat, secondEnd.Lat) < firstMinLat)
                {
                    return Constants.GetInt(12004) != 0;
                }
                // Each later orientation is computed only when the previous one is nonzero; a zero
                // leads to the IsOnSegment check for that end.
                int side1 = GetOrientation(firstStart, firstEnd, secondStart);
                if (side1 == 0)
                {
                    if (IsOnSegment(firstStart, firstEnd, secondStart))
                    {
                        return Constants.GetInt(12008) != 0;
                    }
                }
                else
                {
                    int side2 = GetOrientation(firstStart, firstEnd, secondEnd);
                    if (side2 == 0)
                    {
                        if (IsOnSegment(firstStart, firstEnd, secondEnd))
                        {
                            return Constants.GetInt(12012) != 0;
                        }
                    }
                    else
                    {
                        int side3 = GetOrientation(secondStart, secondEnd, firstStart);
                        if (side3 == 0)
                        {
                            if (IsOnSegment(secondStart, secondEnd, firstStart))
                            {
                                return Constants.GetInt(12016) != 0;
                            }
                        }
                        else
                        {
                            int side4 = GetOrientation(secondStart, secondEnd, firstEnd);
                            if (side4 == 0)
                            {
                                if (IsOnSegment(secondStart, secondEnd, firstEnd))
                                {
                                    return Constants.GetInt(12020) != 0;
                                }
                            }
                            else if (side1 == Constants.GetInt(12024) ^ side2 == Constants.GetInt(12028))
                            {
                                if (side3 == Constants.GetInt(12032) ^ side4 == Constants.GetInt(12036))
                                {
                                    return Constants.GetInt(12040) != 0;
                                }
                            }
                        }
                    }
                }
                return Constants.GetInt(12044) != 0;
            }
            /// <summary>
            /// The same cross product as the outer GetOrientation, applied to GeoPoint degrees.
            /// </summary>
            private static int GetOrientation(GeoPoint first, GeoPoint second, GeoPoint pivot)
            {
                double firstDeltaX = first.Lon - pivot.Lon;
                double firstDeltaY = first.Lat - pivot.Lat;
                double secondDeltaX = second.Lon - pivot.Lon;
                double secondDeltaY = second.Lat - pivot.Lat;
                double cross = firstDeltaX * secondDeltaY - secondDeltaX * firstDeltaY;
                if (cross < Constants.GetDouble(12048))
                {
                    return Constants.GetInt(12056);
                }
                if (cross > Constants.GetDouble(12060))
                {
                    return Constants.GetInt(12068);
                }
                return Constants.GetInt(12072);
            }
            /// <summary>
            /// A segment with almost no latitude change is checked along longitude, any other along
            /// latitude, so a nearly flat segment is not judged on a near-zero range.
            /// </summary>
            private static bool IsOnSegment(GeoPoint segmentStart, GeoPoint segmentEnd, GeoPoint point)
            {
                if (System.Math.Abs(segmentStart.Lat - segmentEnd.Lat) < Constants.GetDouble(12076))
                {
                    // A point in the half-open range from start up to end gives one constant;
                    // otherwise the checks below handle a segment whose start lies past the point.
                    if (!(segmentStart.Lon <= point.Lon) || !(point.Lon < segmentEnd.Lon))
                    {
                        if (segmentStart.Lon > point.Lon)
                        {
                            // A point below the start is then compared with the end, and the
                            // result is 1 when it also lies below the end; that 1 or 0 is checked
                            // against a constant.
                            return (!(point.Lon >= segmentEnd.Lon) ? 1 : 0) == Constants.GetInt(12084);
                        }
                        return Constants.GetInt(12088) != 0;
                    }
                    return Constants.GetInt(12092) != 0;
                }
                if (!(segmentStart.Lat <= point.Lat) || !(point.Lat < segmentEnd.Lat))
                {
                    if (segmentStart.Lat > point.Lat)
                    {
                        return (!(point.Lat >= segmentEnd.Lat) ? 1 : 0) == Constants.GetInt(12096);
                    }
                    return Constants.GetInt(12100) != 0;
                }
                return Constants.GetInt(12104) != 0;
            }
        }
    }
}
