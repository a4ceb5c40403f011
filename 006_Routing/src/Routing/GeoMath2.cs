/*
 * Geographic helpers for routing over HexCoordinate points: stepping a leg at a fixed length along
 * one bearing, recursively refining a leg until its great-circle and rhumb-line midpoints agree,
 * and testing whether segments cross. The crossing tests map each point to a (longitude, Mercator
 * y) pair through ToMercatorY and then solve the two line equations a*x + b*y = c with Cramer's
 * rule, so segments are treated as straight lines in Mercator space. ExceedsGap gates
 * IntersectLines. HasSelfIntersection combines a point-in-polygon check with SegmentsIntersect
 * over the polygon's edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal static class GeoMath2
    {
        private const double EPS = 0.00000001;

        /// <summary>
        /// Lazily yields start, then points advanced by rule along the start-to-end bearing, then
        /// end. Each point is stepped from the previous position, not recomputed from start. The
        /// cast truncates toward zero, so a separation of 25 with a rule of 10 gives steps = 2.
        /// </summary>
        public static IEnumerable<HexCoordinate> SubdividePath(HexCoordinate start, HexCoordinate end, Length3 rule)
        {
            yield return start;

            var line = new RhumbLine(start.ToGeoPoint(), end.ToGeoPoint());
            Angle2 bearing = line.Bearing;
            int steps = (int)(line.Separation() / rule);
            GeoCoordinate position = start.ToGeoPoint();
            for (int i = Constants.GetInt(12180); i < steps; i += Constants.GetInt(12196))
            {
                position = new RhumbLine(position, bearing, rule).EndPoint;
                yield return new HexCoordinate(position);
            }

            yield return end;
        }

        /// <summary>
        /// The list is seeded with p0 and the helper appends only segment end points, so the result
        /// is an ordered polyline from p0 to p1 with each joint present once.
        /// </summary>
        public static List<HexCoordinate> BuildPath(HexCoordinate p0, HexCoordinate p1, Length3 tolerance)
        {
            List<HexCoordinate> listResult = new List<HexCoordinate>() { p0 };
            BuildPathHelper(listResult, p0, p1, tolerance);
            return listResult;
        }

        private static void BuildPathHelper(List<HexCoordinate> result, HexCoordinate p0, HexCoordinate p1, Length3 tolerance)
        {
            // Measures the geodesic distance between the great-circle midpoint and the rhumb-line
            // midpoint; a larger gap means the rhumb line strays further from the shortest path
            // over this leg.
            var greatCircle = new GeodesicCurve(p0.ToGeoPoint(), p1.ToGeoPoint());
            var rhumbLine = new RhumbLine(p0.ToGeoPoint(), p1.ToGeoPoint());
            var midGap = new GeodesicCurve(greatCircle.Mid(), rhumbLine.Mid());
            if (midGap.Separation() > tolerance)
            {
                // The leg is split at the great-circle midpoint and the left half is refined
                // first, so points are appended in path order.
                var intermediateLoc = new HexCoordinate(greatCircle.Mid());
                BuildPathHelper(result, p0, intermediateLoc, tolerance);
                BuildPathHelper(result, intermediateLoc, p1, tolerance);
                return;
            }
            // Only p1 is added because p0 is already in the list, either from BuildPath or as the
            // end point of the previous segment.
            result.Add(p1);
        }

        /// <summary>
        /// True when the raw longitudes differ by more than HalfCircle, checked with the smaller
        /// value on the left. Both operands are widened to long before the sum. With HalfCircle =
        /// H, a = 10 and b = H + 20, the test is H + 10 &lt; H + 20, so it returns true.
        /// </summary>
        internal static bool ExceedsGap(HexCoordinate a, HexCoordinate b)
        {
            if (a.RawLongitude <= b.RawLongitude)
            {
                return (long)CoordinateConverter.HalfCircle + (long)a.RawLongitude < b.RawLongitude;
            }
            return (long)CoordinateConverter.HalfCircle + (long)b.RawLongitude < a.RawLongitude;
        }

        /// <summary>
        /// Returns null unless ExceedsGap holds. Otherwise intersects the Mercator line through the
        /// two points with a fixed second line built from constants, and builds the result from the
        /// inverse-projected y and a constant longitude.
        /// </summary>
        public static HexCoordinate? IntersectLines(HexCoordinate e1_1, HexCoordinate e1_2)
        {
            if (!ExceedsGap(e1_1, e1_2))
            {
                return null;
            }

            // ToXYPair wraps longitude with WrapToModulus, unlike the raw longitude that
            // SegmentsIntersect uses.
            var p1 = ToXYPair(e1_1);
            var p2 = ToXYPair(e1_2);
            p1.Item2 = ToMercatorY(p1.Item2);
            p2.Item2 = ToMercatorY(p2.Item2);
            var p3 = (Constants.GetDouble(7406), Constants.GetDouble(7414));
            var p4 = (Constants.GetDouble(7422), Constants.GetDouble(7430));
            var a1 = p2.Item2 - p1.Item2;
            var b1 = p1.Item1 - p2.Item1;
            var c1 = a1 * p1.Item1 + b1 * p1.Item2;
            var a2 = p4.Item2 - p3.Item2;
            var b2 = p3.Item1 - p4.Item1;
            var c2 = a2 * p3.Item1 + b2 * p3.Item2;
            // det is the determinant of the 2x2 coefficient matrix. Only y is solved here because
            // the returned longitude is fixed.
            var det = a1 * b2 - a2 * b1;
            if (det != Constants.GetDouble(7438))
            {
                var y = (a1 * c2 - a2 * c1) / det;
                return HexCoordinate.FromCoordinates(FromMercatorY(y), Constants.GetDouble(7446));
            }
            return null;
        }

        /// <summary>
        /// Clamps the latitude, then works on its magnitude in scaled-down units and restores the
        /// sign at the end, so ToMercatorY(-v) equals -ToMercatorY(v) within the clamped range.
        /// </summary>
        internal static double ToMercatorY(double latitude)
        {
            latitude = MathExtensions.Clamp(latitude, Constants.GetDouble(7454), Constants.GetDouble(7462));

            bool neg = latitude < Constants.GetDouble(7470);
            double lat;
            if (neg)
            {
                lat = -latitude;
            }
            else
            {
                lat = latitude;
            }
            var tmpA = MathExtensions.ScaleDown(lat);
            var tmpB = Math.Log(Math.Tan(Constants.GetDouble(7478) + tmpA / Constants.GetDouble(7486)));
            return MathExtensions.ScaleUp(neg ? -tmpB : tmpB);
        }

        /// <summary>
        /// Inverse of ToMercatorY, built the same way: |y| is scaled down, passed through
        /// atan(exp(...)) and scaled up, and the sign is reapplied afterwards.
        /// </summary>
        internal static double FromMercatorY(double y)
        {
            bool neg = y < Constants.GetDouble(7494);
            double magnitude;
            if (neg)
            {
                magnitude = -y;
            }
            else
            {
                magnitude = y;
            }
            double tmpA = MathExtensions.ScaleDown(magnitude);
            var result = Constants.GetDouble(7502) * Math.Atan(Math.Exp(tmpA)) - Constants.GetDouble(7510);
            return MathExtensions.ScaleUp(neg ? -result : result);
        }

        internal static (double, double) ToXYPair(in HexCoordinate pt)
        {
            return (MathExtensions.WrapToModulus(pt.Longitude, Constants.GetDouble(7518)), pt.Latitude);
        }

        /// <summary>
        /// If either endpoint lies inside the polygon, the method returns at once. Otherwise it
        /// visits edges in order and the first edge that SegmentsIntersect reports ends the walk.
        /// </summary>
        public static bool HasSelfIntersection(in HexCoordinate e1, in HexCoordinate e2, IList<HexCoordinate> face)
        {
            SwappedPointConverter converter = SwappedPointConverter.Instance;
            if (converter.IsInsidePolygon(e1, face) || converter.IsInsidePolygon(e2, face))
            {
                return Constants.GetInt(7526) != 0;
            }

            int count = face.Count();
            if (face[Constants.GetInt(7530)].Equals(count - Constants.GetInt(7534)))
            {
                int previous = Constants.GetInt(7538);
                int current = Constants.GetInt(7542);
                while (current < count - Constants.GetInt(7558))
                {
                    if (SegmentsIntersect(e1, e2, face[current], face[previous]))
                    {
                        return Constants.GetInt(7546) != 0;
                    }
                    current += Constants.GetInt(7550);
                    previous += Constants.GetInt(7554);
                }
            }
            else
            {
                int i = Constants.GetInt(7562);
                while (i < count)
                {
                    // The modulo wraps the last vertex back to index 0, so the closing edge of the
                    // ring is also tested.
                    int next = (i + Constants.GetInt(7566)) % count;
                    if (SegmentsIntersect(e1, e2, face[i], face[next]))
                    {
                        return Constants.GetInt(7570) != 0;
                    }
                    i += Constants.GetInt(7574);
                }
            }
            return Constants.GetInt(7578) != 0;
        }

        /// <summary>
        /// A bounding-rectangle check rejects far-apart segments before any projection. Otherwise
        /// the infinite lines are intersected and the point must fall within both segments' boxes.
        /// For (0,0)-(2,2) and (0,2)-(2,0): a1=2, b1=-2, c1=0, a2=-2, b2=-2, c2=-4 and det=-8,
        /// giving x=1 and y=1.
        /// </summary>
        public static bool SegmentsIntersect(HexCoordinate e1_1, HexCoordinate e1_2, HexCoordinate e2_1, HexCoordinate e2_2)
        {
            var edge1 = new LatLngRect(e1_1, e1_2);
            var edge2 = new LatLngRect(e2_1, e2_2);
            if (!edge1.Overlaps(edge2))
            {
                return Constants.GetInt(7582) != 0;
            }
            var p1 = ToCoordinatePair(e1_1);
            var p2 = ToCoordinatePair(e1_2);
            var p3 = ToCoordinatePair(e2_1);
            var p4 = ToCoordinatePair(e2_2);
            p1.Item2 = ToMercatorY(p1.Item2);
            p2.Item2 = ToMercatorY(p2.Item2);
            p3.Item2 = ToMercatorY(p3.Item2);
            p4.Item2 = ToMercatorY(p4.Item2);
            var a1 = p2.Item2 - p1.Item2;
            var b1 = p1.Item1 - p2.Item1;
            var c1 = a1 * p1.Item1 + b1 * p1.Item2;
            var a2 = p4.Item2 - p3.Item2;
            var b2 = p3.Item1 - p4.Item1;
            var c2 = a2 * p3.Item1 + b2 * p3.Item2;
            var det = a1 * b2 - a2 * b1;
            if (det != Constants.GetDouble(7586))
            {
                double x = (b2 * c1 - b1 * c2) / det;
                double y = (a1 * c2 - a2 * c1) / det;

                bool onLine1 = IsPointOnLine((x, y), p1, p2);
                bool onLine2 = IsPointOnLine((x, y), p3, p4);
                if (onLine1 && onLine2)
                {
                    return Constants.GetInt(7594) != 0;
                }
            }
            return Constants.GetInt(7598) != 0;
        }

        private static bool IsPointOnLine((double, double) i, (double, double) a, (double, double) b)
        {
            // The box spanned by a and b is shifted outward on each side by constant margins
            // before the containment test.
            var aTmp = (Math.Min(a.Item1, b.Item1)) - Constants.GetDouble(7602);
            var bTmp = (Math.Max(a.Item1, b.Item1)) + Constants.GetDouble(7610);
            var cTmp = (Math.Min(a.Item2, b.Item2)) - Constants.GetDouble(7618);
            var dTmp = (Math.Max(a.Item2, b.Item2)) + Constants.GetDouble(7626);
            if (aTmp <= i.Item1 && i.Item1 <= bTmp && cTmp <= i.Item2)
            {
                return (i.Item2 <= dTmp ? 0 : 1) == Constants.GetInt(7634);
            }

            return Constants.GetInt(7638) != 0;
        }

        internal static (double, double) ToCoordinatePair(in HexCoordinate pt)
        {
            // Longitude is kept raw here, without the wrap that ToXYPair applies.
            return (pt.Longitude, pt.Latitude);
        }
    }
}
