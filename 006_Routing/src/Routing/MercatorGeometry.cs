/*
 * Plane geometry on longitude and latitude points: tests whether a point lies in a ring by winding
 * number, whether a segment meets a polygon, and where a segment crossing the antimeridian meets
 * longitude 180. Segment intersections are solved in a Mercator plane, where latitude is replaced
 * by its projected value in degrees, so lines match their look on a Mercator map; ring containment
 * uses raw degrees. IntersectsPolygon combines IsInsideRing on both endpoints with
 * SegmentsIntersect over the ring edges. Both line solvers write each line as A·x + B·y = C and
 * apply Cramer's rule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Routing
{
    static class MercatorGeometry
    {
        const double Epsilon = 0.00000001; //very small number, fairly accurate.
        /// <summary>
        /// Latitudes are clamped to this range before projection; at ±90 the tangent in
        /// ProjectLatitude diverges and the logarithm becomes infinite.
        /// </summary>
        const double MaxLatitude = 85.05112878001758;

        /// <summary>
        /// True when the encoded longitudes differ by strictly more than AntimeridianThreshold,
        /// whichever argument is larger.
        /// </summary>
        public static bool IsLessWrapped(GeoPoint a, GeoPoint b)
        {
            if (a.EncodedLongitude <= b.EncodedLongitude)
            {
                return (long)CoordinateEncoding.AntimeridianThreshold + a.EncodedLongitude < b.EncodedLongitude;
            }
            return (long)CoordinateEncoding.AntimeridianThreshold + b.EncodedLongitude < a.EncodedLongitude;
        }
        /// <summary>
        /// Returns null unless IsLessWrapped holds or when both normalized longitudes coincide. The
        /// crossing reduces to interpolating projected latitude at longitude 180: for a at (170, 0)
        /// and b at (-170, 10), b becomes 190, latitude 10 projects to about 10.05, halfway gives
        /// about 5.025, which unprojects to about 5.02 degrees.
        /// </summary>
        public static GeoPoint? FindIntersection(GeoPoint a, GeoPoint b)
        {
            if (!IsLessWrapped(a, b)) //no antimeridian
                return null;

            //Shift longitude by 360 so the longitude is in between [0, 360]. Otherwise this calculation won't work.
            (double longitude, double latitude) a_ = NormalizeCoordinate(in a);
            (double longitude, double latitude) b_ = NormalizeCoordinate(in b);

            //expand Latitude to compensate for Mercator distortion. Approaching the poles, the line will be stretched outwards.
            a_.latitude = ProjectLatitude(a_.latitude);
            b_.latitude = ProjectLatitude(b_.latitude);

            (double longitude, double latitude) p1 = (180, 90);
            (double longitude, double latitude) p2 = (180, -90);

            //Calculate the cross point of the lines
            double A = b_.latitude - a_.latitude;
            double B = a_.longitude - b_.longitude;
            double C = A * a_.longitude + B * a_.latitude;

            // The second line is vertical at longitude 180, so E is 0 and det reduces to 180·B,
            // which is 0 only when both points share a normalized longitude.
            double D = p2.latitude - p1.latitude;
            double E = p1.longitude - p2.longitude;
            double F = D * p1.longitude + E * p1.latitude;

            double det = A * E - D * B;
            if (det == 0) return null;

            // Only latitude is solved, since longitude is known to be 180; it is still a projected
            // value until UnprojectLatitude converts it.
            double y_ = (A * F - D * C) / det;

            return GeoPoint.FromDegrees(UnprojectLatitude(y_), 180);
        }

        [Pure]
        static (double, double) LongitudeLatitude(in GeoPoint a)
        {
            return (a.LongitudeDegrees, a.LatitudeDegrees);
        }

        [Pure]
        internal static (double, double) NormalizeCoordinate(in GeoPoint a)
        {
            // Wrapping with period 360 puts points on both sides of the antimeridian on one
            // continuous axis; latitude passes through unchanged.
            double lon = MathExtensions2.WrapPeriod(a.LongitudeDegrees, 360);
            return (lon, a.LatitudeDegrees);
        }

        /// <summary>
        /// Winding number with longitude as x and latitude as y. When the sequence ends, a closing
        /// edge from the last vertex back to the first is added unless they are equal, so a single
        /// vertex yields 0. An edge rising from at or below the reference latitude to above it adds
        /// 1 if the reference is left of it; an edge falling from above to at or below subtracts 1
        /// if it is right.
        /// </summary>
        static int WContainmentCount(in GeoPoint reference, IEnumerable<GeoPoint> poly)
        {
            IEnumerator<GeoPoint> e = poly.GetEnumerator();
            if (!e.MoveNext())
            {
                return 0;  //empty polygon...
            }
            double py = reference.LatitudeDegrees;

            int wn = 0;    // the  winding number counter
            GeoPoint c = e.Current;
            var (cx, cy) = LongitudeLatitude(in c);
            GeoPoint a = c;
            GeoPoint b = a;
            var (bx, by) = (cx, cy);

            bool cont;
            do
            {
                cont = e.MoveNext();
                if (cont)//otherwise reuse previous current
                {
                    a = b;
                    b = e.Current;
                }
                else
                {
                    if (bx == cx && by == cy)//We reached the end, wrap around
                        return wn;
                    a = b;
                    b = c;
                }

                // by still holds the previous end vertex, which is this edge's start, so it is
                // kept before being overwritten.
                double pby = by;
                (bx, by) = LongitudeLatitude(in b);

                if (pby <= py)
                {  // start y <= P.y
                    if (by > py)
                    {      // an upward crossing
                        if (IsLeft(in a, in b, in reference) > 0)   // P left of  edge
                            wn++;            // have  a valid up intersect
                    }
                }
                else if (by <= py)
                {   // a downward crossing
                    if (IsLeft(in a, in b, in reference) < 0)  // P right of  edge
                        wn--;            // have  a valid down intersect
                }
            } while (cont);
            return wn;
        }

        /// <summary>
        /// Cross product of a→b and a→c: positive when c is left of the directed edge, negative
        /// when right. For a (0,0), b (1,0), c (0,1) it gives 1·1 − 0·0 = 1. Magnitudes within
        /// ±5e-323 are reported as 0.
        /// </summary>
        [Pure]
        static double IsLeft(in GeoPoint a, in GeoPoint b, in GeoPoint c)
        {
            double A = (b.LongitudeDegrees - a.LongitudeDegrees) * (c.LatitudeDegrees - a.LatitudeDegrees) - (c.LongitudeDegrees - a.LongitudeDegrees) * (b.LatitudeDegrees - a.LatitudeDegrees);
            if (A > 5e-323 || A < -5e-323)
            {
                return A;
            }
            else
            {
                return 0;
            }
        }

        [Pure]
        public static bool IsInsideRing(in GeoPoint reference, IEnumerable<GeoPoint> poly)
        {
            // Any nonzero winding counts as inside, so rings traced in either direction work.
            return WContainmentCount(in reference, poly) != 0;
        }

        /// <summary>
        /// The inside test catches segments lying wholly within the ring, which cross no edge.
        /// </summary>
        public static bool IntersectsPolygon(in GeoPoint a, in GeoPoint b, IList<GeoPoint> poly)
        {
            if (IsInsideRing(in a, poly) || IsInsideRing(in b, poly))
                return true;
            int len = poly.Count();
            bool antimeridian = poly[0].Equals(len - 1);
            // This branch pairs consecutive entries only, with no edge from the last entry back to
            // the first; the other branch adds that closing edge by modulo, so with 4 vertices i =
            // 3 pairs with j = 0.
            if (antimeridian)
            {
                int i = 1;
                for (int j = 0; j < len - 1; j++, i++)
                {
                    if (SegmentsIntersect(a, b, poly[j], poly[i]))
                        return true;
                }
            }
            else
            {
                for (int i = 0; i < len; i++)
                {
                    int j = (i + 1) % len;
                    if (SegmentsIntersect(a, b, poly[i], poly[j]))
                        return true;
                }
            }
            return false;
        }

        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            if (value.CompareTo(max) > 0) return max;
            return value;
        }

        public static double ToRadians(double degrees)
        {
            return degrees * (Math.PI / 180);
        }
        public static double ToDegrees(double radians)
        {
            return radians * (180 / Math.PI);
        }
        /// <summary>
        /// Forward Mercator, ln(tan(π/4 + φ/2)), in degrees so it mixes with longitudes; the
        /// magnitude is projected and the sign restored. For 45, tan(67.5°) ≈ 2.414, ln ≈ 0.881 rad
        /// ≈ 50.5.
        /// </summary>
        internal static double ProjectLatitude(double latitude)
        {
            latitude = Clamp(latitude, -MaxLatitude, MaxLatitude);
            bool negative = latitude < 0;
            latitude = negative ? -latitude : latitude;

            double radians = ToRadians(latitude);
            double projected = Math.Log(Math.Tan(Math.PI / 4 + radians / 2));

            return ToDegrees(negative ? -projected : projected);
        }
        /// <summary>
        /// Inverse of ProjectLatitude, 2·atan(e^y) − π/2 on the magnitude with the sign restored.
        /// </summary>
        internal static double UnprojectLatitude(double projectedLatitude)
        {
            bool negative = projectedLatitude < 0;
            projectedLatitude = negative ? -projectedLatitude : projectedLatitude;

            double radians = ToRadians(projectedLatitude);
            double latitude = 2 * Math.Atan(Math.Exp(radians)) - Math.PI / 2;

            return ToDegrees(negative ? -latitude : latitude);
        }
        public static bool SegmentsIntersect(GeoPoint a, GeoPoint b, GeoPoint c, GeoPoint d)
        {
            // The bounding-box test on raw coordinates rejects distant segments before projecting
            // and solving.
            var line1 = new GeoBox(a, b);
            var line2 = new GeoBox(c, d);

            if (!line1.Intersects(line2))
            {                return false;            }

            var (x1, y1) = LongitudeLatitude(in a);
            var (x2, y2) = LongitudeLatitude(in b);
            var (x3, y3) = LongitudeLatitude(in c);
            var (x4, y4) = LongitudeLatitude(in d);

            y1 = ProjectLatitude(y1);
            y2 = ProjectLatitude(y2);
            y3 = ProjectLatitude(y3);
            y4 = ProjectLatitude(y4);

            {
                double A = y2 - y1;
                double B = x1 - x2;
                double C = A * x1 + B * y1;

                double D = y4 - y3;
                double E = x3 - x4;
                double F = D * x3 + E * y3;

                double det = A * E - D * B;

                // Parallel and collinear segments both give det 0 and report no intersection.
                if (det == 0)
                    return false;

                // For (0,0)–(2,2) and (0,2)–(2,0): A=2, B=−2, C=0, D=−2, E=−2, F=−4, det=−8,
                // giving (1, 1).
                double lon = (E * C - B * F) / det;
                double lat = (A * F - D * C) / det;

                var pt = (lon, lat);

                // The solved point lies on both infinite lines; it is on both segments only if it
                // also falls within each segment's box.
                return IsWithinBounds(pt, (x1, y1), (x2, y2)) && IsWithinBounds(pt, (x3, y3), (x4, y4));
            }
        }

        /// <summary>
        /// Inclusive box test padded by Epsilon so points computed on an endpoint, or on a vertical
        /// or horizontal segment whose box has zero width, are not lost to rounding.
        /// </summary>
        public static bool IsWithinBounds((double x, double y) pt, (double x, double y) a, (double x, double y) b)
        {
            double minX = Math.Min(a.x, b.x) - Epsilon;
            double maxX = Math.Max(a.x, b.x) + Epsilon;

            double minY = Math.Min(a.y, b.y) - Epsilon;
            double maxY = Math.Max(a.y, b.y) + Epsilon;

            if (minX <= pt.x && pt.x <= maxX && minY <= pt.y && pt.y <= maxY)
            {
                return true;
            }

            return false;
        }


    }
}
