/*
 * Converts between latitude/longitude and a projected plane in which only latitude is transformed
 * and longitude passes through unchanged. Three shared instances choose the latitude formula: the
 * isometric-latitude helpers, a spherical Mercator formula clamped near the poles, or identity.
 * ToProjected passes the projected latitude first and longitude second, and Unproject reads them
 * back from DegreesX and DegreesY. ComputeScaleFactors turns the view's latitude span and scale
 * into weights through ComputeBlendWeight.
 */
using System;

namespace Routing;

internal abstract class MapProjection {
    private class EquirectangularProjection : MapProjection {
        public override bool IsCylindrical => true;
        public override double UnprojectLatitude(double value) => Wgs84Mercator.InverseIsometricLatitude(value);
        public override double ProjectLatitude(double latitude) => Wgs84Mercator.GeodeticToIsometricLatitude(latitude);

        public override void ComputeScaleFactors(out double horizontalScale, out double verticalScale, TrimState state, Angle4 center, Angle4 halfSpan, int scale) { 
            verticalScale = ComputeBlendWeight(state, center, halfSpan, scale);
            horizontalScale = verticalScale;
        }
        /// <summary>
        /// Tile latitude is returned unchanged here, skipping the base conversion through
        /// InverseIsometricLatitude.
        /// </summary>
        public override double ProjectY(TileIndex3 tile) => tile.LatitudeDegrees;
    }
    private class MercatorProjection : MapProjection {
        public override bool IsCylindrical => true;

        public override double UnprojectLatitude(double value) {
            // Works on the absolute value and restores the sign afterwards, because the formula is
            // symmetric about the equator.
            var radians = MathExtensions2.ToRadians(value < 0 ? -value : value);
            var result = 2 * Math.Atan(Math.Exp(radians)) - Math.PI / 2;
            return MathExtensions2.ToDegrees(value >= 0 ? result : -result);
        }

        public override double ProjectLatitude(double latitude) {
            // Clamping keeps tan finite near the poles; at ±85.051129 the projected value reaches
            // about ±180 after ToDegrees.
            latitude = MercatorGeometry.Clamp(latitude, -85.051129, 85.051129);
            var radians = MathExtensions2.ToRadians(latitude < 0 ? -latitude : latitude);
            var result = Math.Log(Math.Tan(Math.PI / 4 + radians / 2));
            return MathExtensions2.ToDegrees(latitude >= 0 ? result : -result);
        }
        public override void ComputeScaleFactors(out double horizontalScale, out double verticalScale, TrimState state, Angle4 center, Angle4 halfSpan, int scale) {
            verticalScale = ComputeBlendWeight(state, center, halfSpan, scale);
            horizontalScale = verticalScale;
        }
    }
    private class PlanarProjection : MapProjection {
        public override bool IsCylindrical => false;
        public override double UnprojectLatitude(double value) {
            return value;
        }
        public override double ProjectLatitude(double latitude) {
            return latitude;
        }

        public override void ComputeScaleFactors(out double horizontalScale, out double verticalScale, TrimState state, Angle4 center, Angle4 halfSpan, int scale) {
            // Only the vertical axis is weighted; the horizontal factor stays fixed at 1.
            horizontalScale = 1;
            verticalScale = ComputeBlendWeight(state, center, halfSpan, scale);
        }
    }

    public static readonly MapProjection Equirectangular = new EquirectangularProjection();
    public static readonly MapProjection Mercator = new MercatorProjection();
    public static readonly MapProjection Planar = new PlanarProjection();

    public virtual double ProjectY(GeoPoint point) => ProjectLatitude(point.LatitudeDegrees);
    /// <summary>
    /// Tile latitude is treated as an isometric value and turned back into geodetic latitude before
    /// this projection's own formula runs.
    /// </summary>
    public virtual double ProjectY(TileIndex3 tile) => ProjectLatitude(Wgs84Mercator.InverseIsometricLatitude(tile.LatitudeDegrees));

    public abstract double ProjectLatitude(double latitude);
    public abstract double UnprojectLatitude(double value);

    public abstract void ComputeScaleFactors(out double horizontalScale, out double verticalScale, TrimState state, Angle4 center, Angle4 halfSpan, int scale);
    public abstract bool IsCylindrical { get; }

    /// <summary>
    /// South-west becomes the minimum corner and north-east the maximum corner.
    /// </summary>
    public GridBox ToProjectedBounds(GeoBox box) {
        var min = ToProjected(box.SouthWest);
        var max = ToProjected(box.NorthEast);

        return new(min, max);
    }

    public ScaledPoint2 ToProjected(Coordinate3 coordinate) => 
        ToProjected(new GeoPoint(coordinate));

    public ScaledPoint2 ToProjected(GeoPoint point) =>
        new(ProjectY(point), point.LongitudeDegrees, Severity2.None);

    public Coordinate3 Unproject(ScaledPoint2 point) => 
        Coordinate3.FromAngles(UnprojectLatitude(point.DegreesX), point.DegreesY, Severity2.None);
    public void Unproject(ScaledPoint2 point, out GeoPoint result) => 
        result = GeoPoint.FromDegrees(UnprojectLatitude(point.DegreesX), point.DegreesY);
    public void Unproject(ScaledPoint2 point, out TileIndex3 result) => 
        result = TileIndex3.From(GeoPoint.FromDegrees(UnprojectLatitude(point.DegreesX), point.DegreesY));

    public ScaledPoint2 ToProjected(TileIndex3 tile) => 
        new(ProjectY(tile), tile.LongitudeDegrees, Severity2.None);

    /// <summary>
    /// Clamps both ends of the span to ±89.9, orders them in case halfSpan is negative, and returns
    /// the cosine of their midpoint. Example: center 80, halfSpan 20 gives ends 89.9 and 60,
    /// midpoint 74.95, cosine about 0.26.
    /// </summary>
    private static double MeanLatitudeCosine(Angle4 center, Angle4 halfSpan) {
        var upper = Math.Min(center.ValueIn(Severity2.None) + halfSpan.ValueIn(Severity2.None), 90d - 0.1);
        var lower = Math.Max(center.ValueIn(Severity2.None) - halfSpan.ValueIn(Severity2.None), -90d + 0.1);
        var high = Math.Max(upper, lower);
        var low = Math.Min(upper, lower);

        return Math.Cos(MathExtensions2.ToRadians((high + low) / 2));
    }

    /// <summary>
    /// Only TrimState.Option2 is accepted and any other state throws. Below scale 1e6 the weight is
    /// the mean-latitude cosine, above 25e6 it is 1, and in between it rises linearly from that
    /// cosine to 1. Example: cosine 0.5 at scale 13e6 gives (0.5·13e6 − 1e6 + 0.5·25e6)/24e6 =
    /// 0.75.
    /// </summary>
    internal static double ComputeBlendWeight(TrimState state, Angle4 center, Angle4 halfSpan, int scale) {
        if (state == TrimState.Option2)
        {
            if (scale > 25e+6) { return 1; }

            var weight = MeanLatitudeCosine(center, halfSpan);

            if (scale < 1e+6) { return weight; }
            else { return ((1 - weight) * scale - 1e+6 + weight * 25e+6) / 24e+6; }
        }
        else
            throw new ArgumentException(ResourceStrings.GetString(81834), ResourceStrings.GetString(36332));

    }
}
