/*
 * Supports clipping of rings whose edges are straight segments or circular arcs (SmoothCurve)
 * against a latitude/longitude box held in ClipBounds. Orientation tests sum signed cross products
 * of consecutive vertices, with longitudes shifted against a reference so a ring crossing the wrap
 * seam stays continuous; the curve version adds a sector term for each arc through its center.
 * AddClippedVertex appends to the vertex list and rewrites entries of the parallel codes list with
 * out-codes from ComputeOutCode, which tests the sampled bounding box of each edge against the
 * four bounds. FindOffsetIntersection locates where an arc meets a latitude line, returning up to
 * two longitudes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal sealed partial class Polygon2
    {
        /// <summary>
        /// Returns a fixed result once the list reaches a size threshold; otherwise scans curves at
        /// a configured stride and returns one fixed result on the first arc found, or another if
        /// none is.
        /// </summary>
        private static bool HasBoundaryEdge(List<SmoothCurve> curves)
        {
            // The size check runs first, so long lists skip the scan entirely.
            if (curves.Count >= Constants.GetInt(2874))
                return Constants.GetInt(2878) != 0;

            int count = curves.Count;
            for (int x = Constants.GetInt(2882); x < count; x += Constants.GetInt(2890))
            {
                if (curves[x].IsArc)
                    return Constants.GetInt(2886) != 0;
            }
            return Constants.GetInt(2894) != 0;
        }

        /// <summary>
        /// Computes a signed, shoelace-style sum over the vertices to decide orientation; any index
        /// into an empty list throws, so the list must be non-empty.
        /// </summary>
        private static bool IsClockwise(List<GeoCoordinate> points, double reference)
        {
            int count = points.Count;
            GeoCoordinate point = points[count - Constants.GetInt(2898)];
            Angle5 angle = point.Longitude;
            // The origin comes from vertices counted back from the end of the list; subtracting it
            // keeps the products small and shared by all terms.
            double originX = WrapToReference(angle.Value, reference);
            point = points[count - Constants.GetInt(2902)];
            angle = point.Latitude;
            double originY = angle.Value;
            double sum = Constants.GetDouble(2906);
            double previousX = Constants.GetDouble(2914);
            double previousY = Constants.GetDouble(2922);
            for (int i = Constants.GetInt(2930); i < count; i += Constants.GetInt(2934))
            {
                GeoCoordinate current = points[i];
                angle = current.Longitude;
                double x = WrapToReference(angle.Value, reference) - originX;
                angle = current.Latitude;
                double y = angle.Value - originY;
                // Cross product of the previous and current translated vertices: previous (1, 0)
                // and current (0, 1) give 0*0 - 1*1 = -1, so the sign of the total follows the
                // turning direction.
                sum += x * previousY - y * previousX;
                previousX = x;
                previousY = y;
            }
            // Orientation depends only on whether the sum reaches a threshold; that outcome is
            // then compared against a configured value.
            return (!(sum >= Constants.GetDouble(2938)) ? 1 : 0) == Constants.GetInt(2946);
        }

        /// <summary>
        /// Same orientation sum as the point version, but each curve contributes its Start, and an
        /// arc ending at that start replaces the straight chord with a path through the arc center
        /// plus a sector term.
        /// </summary>
        private static bool IsClockwise(List<SmoothCurve> curves, double reference)
        {
            int count = curves.Count;
            SmoothCurve curve = curves[count - Constants.GetInt(2950)];
            GeoCoordinate point = curve.Start;
            Angle5 angle = point.Longitude;
            double originX = WrapToReference(angle.Value, reference);
            curve = curves[count - Constants.GetInt(2954)];
            point = curve.Start;
            angle = point.Latitude;
            double originY = angle.Value;
            double sum = Constants.GetDouble(2958);
            double previousX = Constants.GetDouble(2966);
            double previousY = Constants.GetDouble(2974);
            for (int i = Constants.GetInt(2982); i < count; i += Constants.GetInt(3030))
            {
                SmoothCurve current = curves[i];
                point = current.Start;
                angle = point.Longitude;
                double x = WrapToReference(angle.Value, reference) - originX;
                angle = point.Latitude;
                double y = angle.Value - originY;
                List<SmoothCurve> list = curves;
                // For i of zero, count stands in for i so the lookback wraps to the end of the
                // list instead of going negative.
                int index = i != 0 ? i : count;
                SmoothCurve previous = list[index - Constants.GetInt(2986)];
                if (previous.IsArc)
                {
                    GeoCoordinate center = previous.Center;
                    angle = center.Longitude;
                    double centerX = WrapToReference(angle.Value, reference) - originX;
                    angle = center.Latitude;
                    double centerY = angle.Value - originY;
                    // Links the previous vertex to the arc center, opening the fan that the sector
                    // term and the line-99 term close.
                    sum += centerX * previousY - centerY * previousX;
                    double fromX = previousX - centerX;
                    double fromY = previousY - centerY;
                    double toX = x - centerX;
                    double toY = y - centerY;
                    double fromLength = MathExtensions.Square(fromX) + MathExtensions.Square(fromY);
                    double toLength = MathExtensions.Square(toX) + MathExtensions.Square(toY);
                    // The square root of the product of the squared radii equals the radius
                    // squared when start and end lie on the same circle.
                    double radiusProduct = Math.Sqrt(fromLength * toLength);
                    // Math.Acos returns NaN outside [-1, 1], so the cosine ratio is clamped before
                    // the call; this gives the unsigned angle between the two radii.
                    double sweep = Math.Acos(MathExtensions.Clamp((fromX * toX + fromY * toY) / radiusProduct, Constants.GetDouble(2990), Constants.GetDouble(2998)));
                    // When the arc's stored direction agrees with the left-turn test, the Acos
                    // angle is reflected against a constant so the sweep matches the arc's actual
                    // direction.
                    if (previous.IsClockwise == IsLeftTurn(fromX, fromY, Constants.GetDouble(3006), Constants.GetDouble(3014), toX, toY))
                        sweep = Constants.GetDouble(3022) - sweep;
                    // The sweep's sign follows the arc direction, so clockwise and
                    // counterclockwise arcs add area with opposite signs.
                    if (!previous.IsClockwise)
                        sweep = -sweep;
                    sum += radiusProduct * sweep;
                    // Setting previous to the center lets the term below connect the center to the
                    // current start.
                    previousX = centerX;
                    previousY = centerY;
                }
                sum += x * previousY - y * previousX;
                previousX = x;
                previousY = y;
            }
            return (!(sum >= Constants.GetDouble(3034)) ? 1 : 0) == Constants.GetInt(3042);
        }

        /// <summary>
        /// Shifts a longitude by one fixed period: above-threshold references move larger values
        /// down, other references move smaller values up; only a single shift is applied.
        /// </summary>
        private static double WrapToReference(double value, double reference)
        {
            if (reference >= Constants.GetDouble(3046))
            {
                if (value > reference)
                    return value - Constants.GetDouble(3054);
            }
            else if (value < reference)
                return value + Constants.GetDouble(3062);
            return value;
        }

        /// <summary>
        /// Returns a fixed result without touching codes when there are no vertices; otherwise it
        /// returns another fixed result after updating codes.
        /// </summary>
        private bool AddClippedVertex(List<SmoothCurve> vertices, List<int> codes, int flags, GeoCoordinate point, ClipBounds bounds)
        {
            if (!vertices.Any())
                return Constants.GetInt(3070) != 0;
            // Only when the selected flag bit is set and the longitude gap to the last vertex
            // exceeds a threshold is a midpoint curve inserted.
            if ((flags & Constants.GetInt(3074)) > Constants.GetInt(3078))
            {
                if (AngularSeparation(vertices.Last().Start, point, bounds.Tolerance) > Constants.GetDouble(3082))
                {
                    GeoCoordinate last = vertices.Last().Start;
                    Angle5 angle = last.Longitude;
                    double lastLongitude = WrapNearReference(angle.Value, bounds.Tolerance);
                    angle = point.Longitude;
                    double pointLongitude = WrapNearReference(angle.Value, bounds.Tolerance);
                    // Both longitudes are wrapped against the same reference before averaging, so
                    // the mean is taken within one continuous range.
                    double middleLongitude = (lastLongitude + pointLongitude) / Constants.GetDouble(3090);
                    angle = point.Latitude;
                    SmoothCurve middle = new SmoothCurve(GeoCoordinate.Create2(angle.Value, middleLongitude, (Phase2)Constants.GetInt(3098)), point);
                    // Codes the segment from the last vertex to the new midpoint, merges in flags,
                    // then appends the midpoint with a fresh starting code.
                    codes[codes.Count - Constants.GetInt(3102)] = ComputeOutCode(bounds, vertices.Last(), middle.Start) | flags;
                    vertices.Add(middle);
                    codes.Add(Constants.GetInt(3106));
                }
            }
            // After an insertion vertices.Last() is the midpoint, so this code covers midpoint to
            // point; without one it covers last vertex to point.
            codes[codes.Count - Constants.GetInt(3110)] = ComputeOutCode(bounds, vertices.Last(), point) | flags;
            return Constants.GetInt(3114) != 0;
        }

        /// <summary>
        /// Compares longitudes only, after wrapping both near the same reference; latitude does not
        /// affect the separation.
        /// </summary>
        private static double AngularSeparation(GeoCoordinate first, GeoCoordinate second, double reference)
        {
            Angle5 angle = first.Longitude;
            double firstLongitude = WrapNearReference(angle.Value, reference);
            angle = second.Longitude;
            return Math.Abs(WrapNearReference(angle.Value, reference) - firstLongitude);
        }

        /// <summary>
        /// References above an upper threshold pull low values up by a period; references below a
        /// lower threshold push high values down; references in between leave the value unchanged.
        /// </summary>
        private static double WrapNearReference(double value, double reference)
        {
            if (reference > Constants.GetDouble(3118))
            {
                if (value < reference - Constants.GetDouble(3126))
                    return value + Constants.GetDouble(3134);
            }
            else if (reference < Constants.GetDouble(3142) && value > reference + Constants.GetDouble(3150))
                return value - Constants.GetDouble(3158);
            return value;
        }

        /// <summary>
        /// Like WrapNearReference, but the value is tested against fixed limits rather than against
        /// the reference itself.
        /// </summary>
        private static double UnwrapAngle(double value, double reference)
        {
            if (reference > Constants.GetDouble(3166))
            {
                if (value > Constants.GetDouble(3174))
                    return value - Constants.GetDouble(3182);
            }
            else if (reference < Constants.GetDouble(3190) && value < Constants.GetDouble(3198))
                return value + Constants.GetDouble(3206);
            return value;
        }

        /// <summary>
        /// Builds an out-code from the bounding box of the curve sampled up to point: latitudes
        /// come from the corners converted with ToGeoPoint, longitudes straight from the corners
        /// after wrapping near bounds.Tolerance.
        /// </summary>
        private static int ComputeOutCode(ClipBounds bounds, SmoothCurve curve, GeoCoordinate point)
        {
            LatLngRect rect = curve.SampleTo(point);
            HexCoordinate corner = rect.SouthWest;
            GeoCoordinate position = corner.ToGeoPoint();
            Angle5 angle = position.Latitude;
            double firstLatitude = angle.Value;
            corner = rect.NorthEast;
            position = corner.ToGeoPoint();
            angle = position.Latitude;
            double secondLatitude = angle.Value;
            corner = rect.SouthWest;
            double firstLongitude = WrapNearReference(corner.Longitude, bounds.Tolerance);
            corner = rect.NorthEast;
            double secondLongitude = WrapNearReference(corner.Longitude, bounds.Tolerance);
            int result = Constants.GetInt(3214);
            // For each of the four bounds at most one of two bits is set; the second corner is
            // tested only when the first test fails.
            if (secondLatitude > bounds.Lower)
                result |= Constants.GetInt(3218);
            else if (firstLatitude > bounds.Lower)
                result |= Constants.GetInt(3222);
            if (firstLatitude < bounds.Upper)
                result |= Constants.GetInt(3226);
            else if (secondLatitude < bounds.Upper)
                result |= Constants.GetInt(3230);
            if (firstLongitude > bounds.Offset)
                result |= Constants.GetInt(3234);
            else if (secondLongitude > bounds.Offset)
                result |= Constants.GetInt(3238);
            if (secondLongitude < bounds.Scale)
                result |= Constants.GetInt(3242);
            else if (firstLongitude < bounds.Scale)
                result |= Constants.GetInt(3246);
            return result;
        }

        /// <summary>
        /// Edges 0 to 3 test against Lower, Upper, Offset and Scale in turn; any other edge value
        /// returns a fixed result.
        /// </summary>
        private static bool IsInsideEdge(ClipBounds bounds, GeoCoordinate point, int edge)
        {
            switch (edge)
            {
                case 0:
                    return (!(point.Latitude.Value <= bounds.Lower) ? 1 : 0) == Constants.GetInt(3250);
                case 1:
                    return (!(point.Latitude.Value >= bounds.Upper) ? 1 : 0) == Constants.GetInt(3254);
                case 2:
                    // Longitudes are wrapped against bounds.Tolerance here, the same way
                    // ComputeOutCode wraps them, so both tests agree across the seam.
                    return (!(WrapNearReference(point.Longitude.Value, bounds.Tolerance) <= bounds.Offset) ? 1 : 0) == Constants.GetInt(3258);
                case 3:
                    return (!(WrapNearReference(point.Longitude.Value, bounds.Tolerance) >= bounds.Scale) ? 1 : 0) == Constants.GetInt(3262);
                default:
                    return Constants.GetInt(3266) != 0;
            }
        }

        /// <summary>
        /// Both outputs get initial values so every return path leaves them assigned; the returned
        /// code tells which outputs hold crossing longitudes.
        /// </summary>
        private int FindOffsetIntersection(out double first, out double second, GeoCoordinate start, GeoCoordinate end, GeoCoordinate center, double offsetLatitude, double latitude, double reference, bool clockwise)
        {
            first = Constants.GetDouble(3270);
            second = Constants.GetDouble(3278);
            GeoCoordinate offsetPoint = GeoCoordinate.Create2(offsetLatitude, Constants.GetDouble(3286), (Phase2)Constants.GetInt(3294));
            Length3 offsetDistance = offsetPoint.Forward();
            Length3 centerDistance = center.Forward();
            Length3 distance = RhumbLine.ComputeOffset(start, center);
            Length3 difference = centerDistance - offsetDistance;
            // When the arc radius is at most the distance difference between center and offset
            // latitude, the circle cannot reach the line, and the method returns early.
            if (distance <= difference.Abs())
                return Constants.GetInt(3298);
            Angle5 angle = center.Latitude;
            double centerLatitude = angle.Value;
            angle = center.Longitude;
            double centerLongitude = WrapNearReference(angle.Value, reference);
            Length3 span = offsetDistance - centerDistance;
            double latitudeOffset = latitude - centerLatitude;
            double scaled;
            // Below a small length threshold, the difference is too close to zero to divide by, so
            // the scale comes from center.Reverse instead.
            if (!(span.Abs() < new Length3(Constants.GetDouble(3302), (Length3.LengthUnit)Constants.GetInt(3310))))
                scaled = distance * latitudeOffset / span;
            else
                scaled = distance / center.Reverse((Phase2)Constants.GetInt(3314));
            double halfWidth = Math.Sqrt(Math.Pow(scaled, Constants.GetDouble(3318)) - Math.Pow(latitudeOffset, Constants.GetDouble(3326)));
            angle = center.Latitude;
            // A null crossing angle means no usable intersection, and the method returns a
            // distinct code.
            double? crossing = FindCrossingAngle(angle.Value, distance, offsetLatitude, latitude, halfWidth);
            if (!crossing.HasValue)
                return Constants.GetInt(3334);
            // The two candidates sit on the target latitude at equal longitude offsets either side
            // of the arc center.
            GeoCoordinate lowPoint = GeoCoordinate.Create(latitude, centerLongitude - crossing.Value, (Phase2)Constants.GetInt(3338));
            GeoCoordinate highPoint = GeoCoordinate.Create(latitude, centerLongitude + crossing.Value, (Phase2)Constants.GetInt(3342));
            // Each candidate counts only if it lies within the arc from start to end in the arc's
            // direction.
            bool lowValid = IsCounterClockwise(center, start, end, clockwise, lowPoint);
            bool highValid = IsCounterClockwise(center, start, end, clockwise, highPoint);
            if (lowValid & highValid)
            {
                angle = start.Longitude;
                double startOffset = WrapNearReference(angle.Value, reference) - centerLongitude;
                angle = end.Longitude;
                double endOffset = WrapNearReference(angle.Value, reference) - centerLongitude;
                double lowOffset = -crossing.Value;
                double highOffset = crossing.Value;
                bool lowFirst;
                // With start and end on the same side of the center longitude, the start's
                // nearness to the target latitude decides ordering: if nearer, the candidate
                // closest in longitude to start comes first, otherwise the farther one does.
                if ((startOffset > Constants.GetDouble(3346)) == (endOffset > Constants.GetDouble(3354)))
                {
                    angle = start.Latitude;
                    double startLatitude = angle.Value - centerLatitude;
                    angle = end.Latitude;
                    double endLatitude = angle.Value - centerLatitude;
                    double targetLatitude = latitude - centerLatitude;
                    lowFirst = Math.Abs(startLatitude - targetLatitude) < Math.Abs(endLatitude - targetLatitude) ? Math.Abs(startOffset - lowOffset) < Math.Abs(startOffset - highOffset) : Math.Abs(startOffset - highOffset) < Math.Abs(startOffset - lowOffset);
                }
                else
                    lowFirst = Math.Abs(startOffset - lowOffset) < Math.Abs(startOffset - highOffset);
                if (lowFirst)
                {
                    angle = lowPoint.Longitude;
                    first = angle.Value;
                    angle = highPoint.Longitude;
                    second = angle.Value;
                }
                else
                {
                    angle = highPoint.Longitude;
                    first = angle.Value;
                    angle = lowPoint.Longitude;
                    second = angle.Value;
                }
                return Constants.GetInt(3362);
            }
            // With a single valid candidate only first is set; second keeps its initial value.
            if (lowValid)
            {
                angle = lowPoint.Longitude;
                first = angle.Value;
                return Constants.GetInt(3366);
            }
            if (highValid)
            {
                angle = highPoint.Longitude;
                first = angle.Value;
                return Constants.GetInt(3370);
            }
            return Constants.GetInt(3374);
        }
    }
}
