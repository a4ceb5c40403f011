/*
 * Provides planar polygon tests on coordinates, using longitude as x and latitude as y.
 * PointInPolygon first checks the bounding box, then decides containment by summing the signed
 * angles each edge subtends at the point. SegmentCrossesPolygon tests a segment against every edge
 * through SegmentsIntersect, including the closing edge from the last vertex back to the first.
 */
using System;
using LORVETRO.NorreDor.RouteCalculator;
using Bathymetry = LORVETRO.NorreDor.Bathymetry;

namespace Routing {
    internal static class PolygonGeometry {
        public static bool PointInPolygon(Bathymetry.Coordinate p, Polygon poly) {
            // Points outside the bounding box are rejected without computing the angle sum. A
            // polygon with no points leaves the sum at 0, so the result is also false.
            if (poly.BoundingBox.Contains(p)) {
                var sum = 0.0;
                var c = poly.Count;
                for (var i = 0; i < c; i++) {
                    double x1;
                    double y1;
                    double x2;
                    double y2;
                    // The last edge wraps from the final vertex back to vertex 0, closing the
                    // ring.
                    if (i == c - 1) {
                        x1 = poly.Points[i].Longitude - p.Longitude;
                        x2 = poly.Points[0].Longitude - p.Longitude;
                        y1 = poly.Points[i].Latitude - p.Latitude;
                        y2 = poly.Points[0].Latitude - p.Latitude;
                    }
                    else {
                        x1 = poly.Points[i].Longitude - p.Longitude;
                        x2 = poly.Points[i + 1].Longitude - p.Longitude;
                        y1 = poly.Points[i].Latitude - p.Latitude;
                        y2 = poly.Points[i + 1].Latitude - p.Latitude;
                    }
                    var dist1 = Math.Sqrt(x1 * x1 + y1 * y1);
                    var dist2 = Math.Sqrt(x2 * x2 + y2 * y2);
                    if (Math.Abs(dist1) < double.Epsilon || Math.Abs(dist2) < double.Epsilon) {
                        ///<summary>If longitude and latitude of point p are equal to that of vertex of polygon</summary>
                        return true;
                    }
                    // z is the cross product of the two vectors from p and gives the turning
                    // direction; ca is the cosine of the angle between them.
                    var z = x1 * y2 - y1 * x2;
                    var ca = (x1 * x2 + y1 * y2) / (dist1 * dist2);
                    // A cosine near -1 puts the two vertices about 180 degrees apart as seen from
                    // p. The tolerance lets p count as on the edge despite rounding.
                    if (ca <= -0.999999) {
                        ///<summary>If point p lies on one of the polygon sides</summary>
                        return true;
                    }
                    // Rounding can push ca just above 1, where Math.Acos would give NaN, so that
                    // case is taken as a zero angle.
                    var ia = ca < 1.0 ? Math.Acos(ca) : 0.0;
                    if (z < 0.0) {
                        ia = -ia;
                    }
                    sum += ia;
                }
                sum = Math.Abs(sum);
                // For a point inside, the signed angles add up to about 2 pi; for a point outside,
                // they cancel to about 0. Comparing sum with 2 pi minus sum amounts to sum greater
                // than pi. Example: the centre of a square sees each edge at 90 degrees, so the
                // sum is 2 pi and the result is true.
                return sum > 2 * Math.PI - sum;
            }
            return false;
        }

        public static bool SegmentCrossesPolygon(Bathymetry.Coordinate c0, Bathymetry.Coordinate c1, Polygon poly) {
            // Stops at the first intersecting edge. The polygon needs at least one point, because
            // the closing edge reads Points[cc - 1].
            var cc = poly.Count;
            for (var i = 0; i < cc - 1; i++) {
                if (SegmentsIntersect(c0, c1, poly.Points[i], poly.Points[i + 1])) {
                    return true;
                }
            }
            return SegmentsIntersect(c0, c1, poly.Points[cc - 1], poly.Points[0]);
        }

        public static bool SegmentsIntersect(Bathymetry.Coordinate seg0start, Bathymetry.Coordinate seg0end, Bathymetry.Coordinate seg1start, Bathymetry.Coordinate seg1end) {
            // When both segments collapse to single points the answer is false, whether or not
            // those points coincide.
            if (Math.Abs(seg0start.Longitude - seg0end.Longitude) < double.Epsilon) {
                ///<summary>If a point</summary>
                if (Math.Abs(seg0start.Latitude - seg0end.Latitude) < double.Epsilon) {
                    if (Math.Abs(seg1start.Longitude - seg1end.Longitude) < double.Epsilon) {
                        ///<summary>If b point</summary>
                        if (Math.Abs(seg1start.Latitude - seg1end.Latitude) < double.Epsilon) {
                            if (Math.Abs(seg0start.Longitude - seg1start.Longitude) < double.Epsilon) {
                                ///<summary>If A=B</summary>
                                if (Math.Abs(seg0start.Latitude - seg1start.Latitude) < double.Epsilon) {
                                    return false; ///< It is not so, because A<->B
                                }
                            }
                            return false;
                        }
                    }
                }
            }

            // The denominator is the cross product of the two direction vectors. Below 1e-6 the
            // segments are parallel or collinear and are reported as not intersecting, even where
            // they overlap.
            var denominator = (seg1end.Latitude - seg1start.Latitude) * (seg0end.Longitude - seg0start.Longitude) - (seg1end.Longitude - seg1start.Longitude) * (seg0end.Latitude - seg0start.Latitude);
            if (Math.Abs(denominator) < 0.000001) {
                return false;
            }

            // aa and bb are the cross products of each segment's endpoints, used in the
            // determinant form of the line-line intersection that gives x (longitude) and y
            // (latitude).
            var aa = seg0start.Latitude * seg0end.Longitude - seg0start.Longitude * seg0end.Latitude;
            var bb = seg1start.Latitude * seg1end.Longitude - seg1start.Longitude * seg1end.Latitude;
            var x = ((seg1end.Longitude - seg1start.Longitude) * aa - (seg0end.Longitude - seg0start.Longitude) * bb) / denominator;
            var y = ((seg1end.Latitude - seg1start.Latitude) * aa - (seg0end.Latitude - seg0start.Latitude) * bb) / denominator;
            // Each segment's parameter at the intersection is measured on longitude, or on
            // latitude when the longitude span is under 1e-6, so the code does not divide by a
            // near-zero span.
            var dist1 = Math.Abs(seg0end.Longitude - seg0start.Longitude) > 0.000001 ? (x - seg0start.Longitude) / (seg0end.Longitude - seg0start.Longitude) : (y - seg0start.Latitude) / (seg0end.Latitude - seg0start.Latitude);
            var dist2 = Math.Abs(seg1end.Longitude - seg1start.Longitude) > 0.000001 ? (x - seg1start.Longitude) / (seg1end.Longitude - seg1start.Longitude) : (y - seg1start.Latitude) / (seg1end.Latitude - seg1start.Latitude);
            // The inclusive bounds count a touch at an endpoint as an intersection. Example: (lat
            // 0, lon 0)-(2, 2) against (2, 0)-(0, 2) gives denominator -8, aa 0 and bb 4. The
            // segments meet at x = 1, y = 1 with both parameters 0.5, so the result is true.
            return dist1 >= 0 && dist1 <= 1 && dist2 >= 0 && dist2 <= 1;
        }
    }
}
