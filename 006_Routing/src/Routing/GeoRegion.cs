/*
 * Models one edge of a region boundary on the globe: either a great-circle segment from a start
 * point (P2), or a circular arc around a centre (P1) that starts at P2, with Left choosing the
 * sweep direction. The edge stores only its start, so the following vertex is passed in as next to
 * BuildPath, AddInterpolatedPoints and Intersects, which bound, densify and cross-test the edge
 * from start to next. Intersects first compares the boxes from BuildPath and only then tests both
 * edges as straight segments on a flat latitude/longitude plane. Arc densification reads a
 * smoothness factor held in static state shared by every instance.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
    public struct GeoRegion
    {
        /// <summary>
        /// Shared by every GeoRegion; scales the tolerance-to-radius ratio in GetStepAngle and is
        /// set to 0.5 on first use.
        /// </summary>
        private static double _smoothnessFactor;
        /// <summary>
        /// Becomes true the first time GetStepAngle runs, so the 0.5 default is written only once.
        /// </summary>
        private static bool _smoothnessFactorSet;
        private Coordinate3 _p2;
        private bool _arcPath;
        private bool _left;
        /// <summary>
        /// Arc centre; default for straight edges.
        /// </summary>
        private Coordinate3 _p1;
        /// <summary>
        /// For arcs, a point on the circle halfway in bearing between start and end, not the end
        /// itself; DiffersFrom compares it and AddInterpolatedPoints uses it to tell a full circle
        /// from an empty sweep.
        /// </summary>
        private Coordinate3 _p3;
        /// <summary>
        /// Distance from centre to start; every interpolated and quadrant point of the arc is
        /// placed at this range.
        /// </summary>
        private Length2 _radius;

        /// <summary>
        /// Builds an arc edge: p1 is the centre, p2 the start, p3 the end, and left makes bearings
        /// from the centre increase from start toward end. The end itself is not kept, so it must
        /// be passed again as next.
        /// </summary>
        public GeoRegion(Coordinate3 p1, Coordinate3 p2, Coordinate3 p3, bool left)
        {
            _p1 = p1;
            _p2 = p2;
            _left = left;
            _p3 = CreateMidpoint(p1, p2, p3, left);
            _arcPath = true;
            _radius = new GreatCircleArc(p1, p2).GetLength();
        }

        /// <summary>
        /// Builds a straight edge starting at position, with no centre, no mid point and zero
        /// radius.
        /// </summary>
        public GeoRegion(Coordinate3 position, Coordinate3 reference)
        {
            _p2 = position;
            _left = false;
            _p1 = default(Coordinate3);
            _p3 = default(Coordinate3);
            _arcPath = false;
            _radius = Length2.Zero;
        }

        // arcsin(x) / x in degrees, sampled at x = 0.00, 0.05, ... 1.00
        private static double[] ArcSineFactors = new double[] { 57.296, 57.320, 57.392, 57.513, 57.685, 57.910, 58.192, 58.535, 58.945, 59.430, 60.000, 60.667, 61.450, 62.372, 63.467, 64.787, 66.413, 68.484, 71.286, 75.584, 90.000 };

        public static double SmoothnessFactor
        {
            get { return _smoothnessFactor; }
            private set { _smoothnessFactor = value; }
        }

        /// <summary>
        /// Tests whether edge s1 running to p1 crosses edge s2 running to p2. Arcs count only
        /// through their boxes; the final test joins each start to its next point with a straight
        /// line in degrees.
        /// </summary>
        internal static bool Intersects(GeoRegion s1, Coordinate3 p1, GeoRegion s2, Coordinate3 p2)
        {
            GeoBox box1 = s1.BuildPath(p1);
            GeoBox box2 = s2.BuildPath(p2);
            if (!box2.Intersects(box1))
            {
                return false;
            }

            Coordinate3 start1 = s1.P2;
            Coordinate3 start2 = s2.P2;

            // Longitudes are unwrapped against the centre of the combined box so all four points
            // sit on one side of the antimeridian; e.g. with a centre at 179, a point at -179
            // becomes about 181.
            box2 = box2.Union(box1);
            GeoPoint center = box2.Center;
            double referenceLon = center.LongitudeDegrees;

            FlatPoint a = new FlatPoint(start1.Latitude.Degrees, NormalizeLongitude(start1.Longitude.Degrees, referenceLon));
            FlatPoint b = new FlatPoint(p1.Latitude.Degrees, NormalizeLongitude(p1.Longitude.Degrees, referenceLon));
            FlatPoint c = new FlatPoint(start2.Latitude.Degrees, NormalizeLongitude(start2.Longitude.Degrees, referenceLon));
            FlatPoint d = new FlatPoint(p2.Latitude.Degrees, NormalizeLongitude(p2.Longitude.Degrees, referenceLon));

            return FlatPoint.SegmentsIntersect(a, b, c, d);
        }

        public Coordinate3 P2
        {
            get { return _p2; }
        }

        public Coordinate3 P1
        {
            get { return _p1; }
        }

        public Coordinate3 P3
        {
            get { return _p3; }
        }

        // The edge's start (P2), arc centre (P1) and turn direction (Left) under the names
        // SphericalPolygon and IntersectionEnumerator read; the four-point constructor takes them
        // in the order centre, start, end, direction.
        public Coordinate3 Start => _p2;

        public Coordinate3 Center => _p1;

        /// <summary>
        /// True when bearings from the centre increase from start to end, clockwise on a compass,
        /// which is how BuildPath, AddInterpolatedPoints and CreateMidpoint read Left.
        /// </summary>
        public bool Clockwise => _left;

        public bool IsArc
        {
            get { return _arcPath; }
        }

        /// <summary>
        /// Reports equal within tolerance when the starts match, both are the same kind and, for
        /// arcs, the mid points match; centre and radius are not compared.
        /// </summary>
        internal bool DiffersFrom(GeoRegion other, Length2 tolerance)
        {
            if (P2.IsFartherThan(other.P2, tolerance))
            {
                return true;
            }

            if (IsArc != other.IsArc)
            {
                return true;
            }

            if (IsArc)
            {
                if (P3.IsFartherThan(other.P3, tolerance))
                {
                    return true;
                }
            }

            return false;
        }

        public bool Left
        {
            get { return _left; }
        }

        /// <summary>
        /// Bounds the edge from its start to next. A straight edge uses the box of its two ends; an
        /// arc also adds the circle's extreme points (bearings 90, 180, 270, 360) that its sweep
        /// passes.
        /// </summary>
        public GeoBox BuildPath(Coordinate3 next)
        {
            GeoBox box = new GeoBox(P2, next);
            if (IsArc)
            {
                // Quadrants number 0 NE, 1 SE, 2 SW, 3 NW around the centre, so counting upward
                // follows increasing bearing.
                int startQuadrant = GetQuadrant(_p1, _p2);
                int endQuadrant = GetQuadrant(_p1, next);
                if (startQuadrant == endQuadrant)
                {
                    // Both ends in one quadrant: if the turn sense of centre, start, next
                    // disagrees with Left, the sweep goes nearly all the way round, so all four
                    // extremes are added.
                    if ((Orientation(_p1, _p2, next) > 0) != Left)
                    {
                        Length2 radius = _radius;
                        for (int i = 0; i < 4; i++)
                        {
                            box = box.Union(new GeoPoint(GetQuadrantPoint(_p1, radius, i)).Bounds);
                        }
                    }
                }
                else
                {
                    Length2 radius = _radius;
                    if (Left)
                    {
                        // Left sweeps by increasing bearing, leaving quadrant q through bearing
                        // 90*(q+1); e.g. start 3, end 1 adds the north point (q=3) and the east
                        // point (q=0).
                        for (int q = startQuadrant; q != endQuadrant; q = (q + 1) & 3)
                        {
                            box = box.Union(new GeoPoint(GetQuadrantPoint(_p1, radius, q)).Bounds);
                        }
                    }
                    else
                    {
                        // Right turns leave quadrant q through bearing 90*q, the point of index
                        // (q+3)&3; e.g. start 1, end 3 adds east (q=1) and north (q=0).
                        for (int q = startQuadrant; q != endQuadrant; q = (q - 1) & 3)
                        {
                            box = box.Union(new GeoPoint(GetQuadrantPoint(_p1, radius, (q + 3) & 3)).Bounds);
                        }
                    }
                }
            }

            return box;
        }

        /// <summary>
        /// Appends points after the start up to and including next, creating the list when null.
        /// Arcs are stepped by bearing around the centre; straight edges go to Subdivide.
        /// </summary>
        public void AddInterpolatedPoints(ref List<GeoPoint> ret, Coordinate3 next, Length2 tolerance)
        {
            if (ret == null) ret = new List<GeoPoint>();

            if (_arcPath)
            {
                Length2 radius = _radius;
                double stepAngle = GetStepAngle(radius, tolerance);
                GreatCircleArc startArc = new GreatCircleArc(_p1, _p2);
                GreatCircleArc endArc = new GreatCircleArc(_p1, next);
                Angle startBearing = startArc.Bearing;
                Angle endBearing = endArc.Bearing;
                Angle sweep = _left ? Angle.Subtract(endBearing, startBearing) : Angle.Subtract(startBearing, endBearing);
                double sweepDegrees = sweep.Degrees;

                // Start and next within 1 m while the mid point is away from both means a closed
                // full circle, so the sweep becomes 360 degrees instead of about zero.
                if (!_p2.IsFartherThan(next, new Length2(1d, Length2.LengthUnit.Meters)) && _p3.IsFartherThan(_p2, new Length2(1d, Length2.LengthUnit.Meters)))
                {
                    if (_p3.IsFartherThan(next, new Length2(1d, Length2.LengthUnit.Meters)))
                    {
                        sweepDegrees = 360d;
                    }
                }

                // Truncated count of whole steps; e.g. a 90 degree sweep with 20 degree steps
                // gives 4, so points at 20, 40 and 60 degrees are added and next closes the arc. A
                // step under 1e-10 yields no intermediate points.
                int steps = (int)(stepAngle < 1e-10 ? 0d : sweepDegrees / stepAngle);
                Angle step = new Angle(stepAngle, Severity2.None);
                // Right-hand arcs step toward decreasing bearing.
                if (!Left)
                {
                    step = Angle.Negate(step);
                }

                for (int i = 1; i < steps; i++)
                {
                    Angle bearing = Angle.Add(startBearing, Angle.Scale(step, (double)i));
                    GreatCircleArc arc = new GreatCircleArc(_p1, bearing, radius);
                    ret.Add(new GeoPoint(arc.End));
                }
                ret.Add(new GeoPoint(next));
                return;
            }

            Subdivide(ref ret, _p2, next, tolerance);
        }

        /// <summary>
        /// Recursively halves the great-circle segment, appending points after from and ending with
        /// to. latAngle folds the slope in degrees into 0 to pi/4, so it is 0 for due east-west or
        /// north-south runs and largest on diagonals; a north-south run (lonDiff 0) gives atan of
        /// infinity, pi/2, which folds to 0.
        /// </summary>
        private void Subdivide(ref List<GeoPoint> ret, Coordinate3 from, Coordinate3 to, Length2 tolerance)
        {
            double lonDiff = Math.Abs(from.Longitude.Degrees - to.Longitude.Degrees);
            if (lonDiff > 180d)
            {
                lonDiff = 360d - lonDiff;
            }

            double latDiff = Math.Abs(from.Latitude.Degrees - to.Latitude.Degrees);
            double maxLat = Math.Max(Math.Abs(from.Latitude.Degrees), Math.Abs(to.Latitude.Degrees));

            GreatCircleArc arc = new GreatCircleArc(from, to);

            double latAngle = Math.Abs(Math.Atan(latDiff / lonDiff));
            if (latAngle > Math.PI / 4.0)
                latAngle = Math.PI / 2.0 - latAngle;

            // Ranges 0 to 1, growing with diagonal slope and with latitude; e.g. a 45 degree slope
            // reaching 45 degrees latitude gives 1 * 0.5 = 0.5.
            double angleMultiplier = latAngle / (Math.PI / 4.0) * (maxLat / 90d);

            // Split when the weighted length exceeds 100000 tolerances.
            if (Length2.IsGreaterThan(Length2.Multiply(arc.GetLength(), angleMultiplier), Length2.Multiply(tolerance, 100000d)))
            {
                Subdivide(ref ret, from, arc.Midpoint(), tolerance);
                Subdivide(ref ret, arc.Midpoint(), to, tolerance);
                return;
            }

            // Also split sloped segments spanning much latitude far from the equator; e.g. latDiff
            // 5 with maxLat 50 gives 250 > 200.
            if (latDiff * maxLat > 200d && latAngle > 1e-05)
            {
                Subdivide(ref ret, from, arc.Midpoint(), tolerance);
                Subdivide(ref ret, arc.Midpoint(), to, tolerance);
                return;
            }

            // A short sloped segment gets one extra midpoint; an axis-aligned one gets only its
            // end.
            if (latAngle > 1e-05)
            {
                ret.Add(new GeoPoint(arc.Midpoint()));
                ret.Add(new GeoPoint(to));
                return;
            }

            ret.Add(new GeoPoint(to));
        }

        /// <summary>
        /// A chord over angle theta bows out r*(1-cos(theta/2)) = 2r*sin^2(theta/4), so theta =
        /// 4*asin(sqrt(factor*tol/r)) bows at most 2*factor*tol, which is tolerance at the 0.5
        /// default. E.g. tol/r 0.02 gives ratio 0.01, root 0.1, asin about 5.739 and a 22.96 degree
        /// step.
        /// </summary>
        private double GetStepAngle(Length2 radius, Length2 tolerance)
        {
            if (!_smoothnessFactorSet)
            {
                _smoothnessFactorSet = true;
                SmoothnessFactor = 0.5;
            }

            double ratio = SmoothnessFactor * Length2.Divide(tolerance, radius);
            // At ratio 0.5 the formula reaches 4*asin(0.707) = 180 degrees; from there one 360
            // degree step is used.
            if (ratio >= 0.5)
            {
                return 360d;
            }

            double root = Math.Sqrt(ratio);
            return 4d * ArcSineDegrees(root);
        }

        /// <summary>
        /// Approximates asin(x) in degrees as the table entry nearest |x| times x; e.g. x 0.1 picks
        /// index 2 (57.392) for 5.739. Indexes past 20 are capped at the x = 1 entry.
        /// </summary>
        private double ArcSineDegrees(double x)
        {
            int index = (int)Math.Abs(x / 0.05 + 0.5);
            if (index >= 20)
            {
                index = 20;
            }
            return ArcSineFactors[index] * x;
        }

        /// <summary>
        /// Longitude is unwrapped against the centre first so a point across the antimeridian lands
        /// on the correct side. Points on an axis fall into the south or west quadrant.
        /// </summary>
        private int GetQuadrant(Coordinate3 center, Coordinate3 point)
        {
            double latDiff = point.Latitude.Degrees - center.Latitude.Degrees;
            double lon = NormalizeLongitude(point.Longitude.Degrees, center.Longitude.Degrees);
            double lonDiff = lon - center.Longitude.Degrees;

            if (latDiff > 0d)
            {
                return lonDiff > 0d ? 0 : 3;
            }

            return lonDiff > 0d ? 1 : 2;
        }

        /// <summary>
        /// Returns the circle point at bearing 90*(quadrant+1). East and west points (even
        /// quadrants) are pushed out by 1% to 100%, growing with radius over 200 NM and latitude
        /// over 65 degrees; e.g. 100 NM at latitude 65 gives scale 0.5 and 150 NM, while near the
        /// equator it clamps to 101 NM.
        /// </summary>
        private Coordinate3 GetQuadrantPoint(Coordinate3 center, Length2 radius, int quadrant)
        {
            Angle bearing = Angle.FromDegrees(90d * (quadrant + 1));
            if ((quadrant & 1) == 0)
            {
                double ratio = Length2.Divide(radius, new Length2(200d, Length2.LengthUnit.NauticalMiles));
                double scale = ratio * Math.Abs(center.Latitude.Degrees) / 65d;
                radius = Length2.Add(radius, Length2.Multiply(radius, MathExtensions2.Clamp(scale, 0.01, 1d)));
            }

            return new GreatCircleArc(center, bearing, radius).End;
        }

        /// <summary>
        /// Shifts lon by a full turn, plus a tiny extra, when it lies more than 180 degrees from
        /// referenceLon; a reference of exactly 0 leaves lon unchanged.
        /// </summary>
        private static double NormalizeLongitude(double lon, double referenceLon)
        {
            if (referenceLon > 0d)
            {
                if (lon < referenceLon - 180d)
                {
                    return lon + 360.00000001;
                }
            }
            else if (referenceLon < 0d && lon > referenceLon + 180d)
            {
                return lon - 360.00000001;
            }

            return lon;
        }

        /// <summary>
        /// Sign of the cross product of a and b measured from c, with longitude as x and latitude
        /// as y: 1 for clockwise, -1 for counter-clockwise, 0 for collinear.
        /// </summary>
        private int Orientation(Coordinate3 a, Coordinate3 b, Coordinate3 c)
        {
            double lonA = a.Longitude.Degrees - c.Longitude.Degrees;
            double latA = a.Latitude.Degrees - c.Latitude.Degrees;
            double lonB = b.Longitude.Degrees - c.Longitude.Degrees;
            double latB = b.Latitude.Degrees - c.Latitude.Degrees;
            double cross = lonA * latB - lonB * latA;

            if (cross < 0d)
            {
                return 1;
            }
            if (cross > 0d)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Point on the circle at the mean of the start and end bearings from p1, turned 180
        /// degrees when that mean lies outside the sweep; e.g. bearings 10 and 90 give 50 when
        /// isLeft and 230 otherwise.
        /// </summary>
        private static Coordinate3 CreateMidpoint(Coordinate3 p1, Coordinate3 p2, Coordinate3 p3, bool isLeft)
        {
            GreatCircleArc vec1 = new GreatCircleArc(p1, p2);
            GreatCircleArc vec2 = new GreatCircleArc(p1, p3);

            double ang1 = vec1.Bearing.Degrees;
            double ang2 = vec2.Bearing.Degrees;

            double angMid = (ang1 + ang2) * 0.5;
            if (ang2 > ang1)
            {
                if (!isLeft)
                    angMid += 180.0;
            }
            else
            {
                if (isLeft)
                    angMid += 180.0;
            }

            if (angMid >= 360.0)
            {
                angMid -= 360.0;
            }
            Angle mid = new Angle(angMid, Severity2.None);

            Length2 distance = new GreatCircleArc(p1, p2).GetLength();

            return new GreatCircleArc(p1, mid, distance).End;
        }

        /// <summary>
        /// Latitude and longitude in degrees treated as plane coordinates.
        /// </summary>
        private struct FlatPoint
        {
            private double _lat;
            private double _lon;

            public FlatPoint(double lat, double lon) : this()
            {
                Lat = lat;
                Lon = lon;
            }

            public double Lat
            {
                get { return _lat; }
                set { _lat = value; }
            }

            public double Lon
            {
                get { return _lon; }
                set { _lon = value; }
            }

            /// <summary>
            /// Treats one degree on either axis as 60 NM, with no narrowing of longitude toward the
            /// poles.
            /// </summary>
            public bool IsFartherThan(FlatPoint other, Length2 distance)
            {
                return Math.Pow(Lat - other.Lat, 2d) + Math.Pow(Lon - other.Lon, 2d) > Math.Pow(distance.ValueIn(Length2.LengthUnit.NauticalMiles) / 60d, 2d);
            }

            /// <summary>
            /// Straight segment crossing test. Segments with endpoints within 1/6000 NM of each
            /// other are reported as not crossing, so edges that only meet at a shared vertex do
            /// not count.
            /// </summary>
            public static bool SegmentsIntersect(FlatPoint a, FlatPoint b, FlatPoint c, FlatPoint d)
            {
                Length2 minDistance = new Length2(0.00016666666666666666, Length2.LengthUnit.NauticalMiles);
                if (!a.IsFartherThan(c, minDistance) || !a.IsFartherThan(d, minDistance) || !b.IsFartherThan(c, minDistance) || !b.IsFartherThan(d, minDistance))
                {
                    return false;
                }

                // Disjoint latitude ranges cannot cross.
                if (Math.Max(a.Lat, b.Lat) < Math.Min(c.Lat, d.Lat))
                {
                    return false;
                }

                if (Math.Max(c.Lat, d.Lat) < Math.Min(a.Lat, b.Lat))
                {
                    return false;
                }

                // A collinear endpoint counts only if it lies on the other segment; otherwise a
                // crossing needs c and d on opposite sides of ab and a and b on opposite sides of
                // cd.
                int o1 = Orientation(a, b, c);
                if (o1 == 0)
                {
                    if (OnSegment(a, b, c))
                    {
                        return true;
                    }
                }
                else
                {
                    int o2 = Orientation(a, b, d);
                    if (o2 == 0)
                    {
                        if (OnSegment(a, b, d))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        int o3 = Orientation(c, d, a);
                        if (o3 == 0)
                        {
                            if (OnSegment(c, d, a))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            int o4 = Orientation(c, d, b);
                            if (o4 == 0)
                            {
                                if (OnSegment(c, d, b))
                                {
                                    return true;
                                }
                            }
                            else if (((o1 == -1) ^ (o2 == -1)) && ((o3 == -1) ^ (o4 == -1)))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Same sign convention as the outer Orientation, but cross products within 1e-10 count
            /// as collinear.
            /// </summary>
            private static int Orientation(FlatPoint a, FlatPoint b, FlatPoint c)
            {
                double lonA = a.Lon - c.Lon;
                double latA = a.Lat - c.Lat;
                double lonB = b.Lon - c.Lon;
                double latB = b.Lat - c.Lat;
                double cross = lonA * latB - lonB * latA;

                if (cross < -1e-10)
                {
                    return 1;
                }
                if (cross > 1e-10)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Tests c against the span from a to b along longitude when ab is nearly level
            /// (latitude gap under 0.01 degrees), else along latitude; the span includes a and
            /// excludes b.
            /// </summary>
            private static bool OnSegment(FlatPoint a, FlatPoint b, FlatPoint c)
            {
                if (Math.Abs(a.Lat - b.Lat) < 0.01)
                {
                    return (a.Lon <= c.Lon && c.Lon < b.Lon) || (a.Lon > c.Lon && c.Lon >= b.Lon);
                }

                return (a.Lat <= c.Lat && c.Lat < b.Lat) || (a.Lat > c.Lat && c.Lat >= b.Lat);
            }
        }
    }
}
