/*
 * Defines a catalog of product definitions keyed by numeric id, and a small geometry model of 2-D
 * points with an optional depth. Points are built either from scaled integers, directly or through
 * GeometryFactory, or from plain doubles. PointRoute and PointPath are point lists that join
 * incoming sequences and drop a leading point that repeats their current last point within 1e-06.
 * Closeness is tested by the tolerance-based IsDistinctFrom and AreDistinct methods, while the two
 * equality comparers match fields exactly for use in hashed collections. The sounding variant
 * carries a depth into its distinctness tests, Equals and text form.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
    internal static class FeatureCatalog
    {
        /// <summary>
        /// The property is expression-bodied, so every read builds and fills a new dictionary, and
        /// changes made through a cast on one read never reach the next. Each key repeats the id
        /// passed as the third argument to Create.
        /// </summary>
        public static IReadOnlyDictionary<uint, ProductDefinition> Products
          => new Dictionary<uint, ProductDefinition>
        {
            { 22284, ProductDefinition.Create( ResourceStrings.GetString(350778), ResourceStrings.GetString(350803), 22284u, LoadCase.Option0) },
            { 30317, ProductDefinition.Create( "", ResourceStrings.GetString(350816), 30317u, LoadCase.Option0, TimeSlot.Slot7, ChartFlags.ShowLegend) },
            { 40101, ProductDefinition.Create( "", ResourceStrings.GetString(350829), 40101u, LoadCase.Option0, TimeSlot.Slot7, ChartFlags.ShowLegend) },
            { 40110, ProductDefinition.Create( "", ResourceStrings.GetString(350842), 40110u, LoadCase.Option0, TimeSlot.Slot7, ChartFlags.ShowLegend) },
            { 40111, ProductDefinition.Create( "", ResourceStrings.GetString(350855), 40111u, LoadCase.Option0, TimeSlot.Slot7, ChartFlags.ShowLegend) },
            { 40117, ProductDefinition.Create( "", ResourceStrings.GetString(350868), 40117u, LoadCase.Option0, TimeSlot.Slot7, ChartFlags.ShowLegend) },
            { 40123, ProductDefinition.Create( "", ResourceStrings.GetString(350881), 40123u, LoadCase.Option0, TimeSlot.Slot7, ChartFlags.ShowLegend) },
            { 40125, ProductDefinition.Create( "", ResourceStrings.GetString(350894), 40125u, LoadCase.Option0, TimeSlot.Slot7, ChartFlags.ShowLegend) },
            { 40129, ProductDefinition.Create( "", ResourceStrings.GetString(350907), 40129u, LoadCase.Option0, TimeSlot.Slot7, ChartFlags.ShowLegend) },
            { 47001, ProductDefinition.Create( "", ResourceStrings.GetString(350920), 47001u, LoadCase.Option0) },
            { 47002, ProductDefinition.Create( "", ResourceStrings.GetString(350933), 47002u, LoadCase.Option0) },
            { 47003, ProductDefinition.Create( "", ResourceStrings.GetString(350946), 47003u, LoadCase.Option0) },
            { 47004, ProductDefinition.Create( "", ResourceStrings.GetString(350959), 47004u, LoadCase.Option0) },
            { 47005, ProductDefinition.Create( "", ResourceStrings.GetString(350972), 47005u, LoadCase.Option0) },
            { 47006, ProductDefinition.Create( "", ResourceStrings.GetString(350985), 47006u, LoadCase.Option0) },
            { 47007, ProductDefinition.Create( "", ResourceStrings.GetString(350998), 47007u, LoadCase.Option0) },
            { 47008, ProductDefinition.Create( "", ResourceStrings.GetString(351011), 47008u, LoadCase.Option0) },
            { 47009, ProductDefinition.Create( "", ResourceStrings.GetString(351024), 47009u, LoadCase.Option0) },
            { 47010, ProductDefinition.Create( "", ResourceStrings.GetString(351037), 47010u, LoadCase.Option0) },
        };
    }

    class PointRoute : System.Collections.Generic.List<GeoPoint3>
    {
        /// <summary>
        /// Nested routes kept alongside the route's own points; AppendDistinct never adds to this
        /// list.
        /// </summary>
        private readonly System.Collections.Generic.List<PointRoute> rings = new System.Collections.Generic.List<PointRoute>();

        public System.Collections.Generic.List<PointRoute> Rings { get { return rings; } }

        /// <summary>
        /// Appends points to the end of this route, skipping the first incoming point when it
        /// coincides with the current last point. For example, if the route ends at (1.0, 2.0) and
        /// points starts at (1.0000005, 2.0), both differences are within 1e-06. The incoming
        /// duplicate is skipped, and the existing last point stays.
        /// </summary>
        public void AppendDistinct(System.Collections.Generic.List<GeoPoint3> points)
        {
            int startIndex = 0;
            // On an empty route there is nothing to join against, so every incoming point is
            // added.
            if (Count > 0)
            {
                if (!GeoPoint3.AreDistinct2(points[0], base[Count - 1], 1e-06))
                    startIndex = 1;
            }

            int index = startIndex;
            while (index < points.Count)
            {
                Add(points[index]);
                index++;
            }
        }
    }

    class PointPath : System.Collections.Generic.List<GeoPoint3>
    {
        /// <summary>
        /// Produces one point per line, each followed by a newline, so an empty path yields an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            foreach (GeoPoint3 point in this)
                builder.Append(point + System.Environment.NewLine);

            return builder.ToString();
        }

        /// <summary>
        /// Same joining rule as PointRoute.AppendDistinct: a leading point within 1e-06 of the
        /// current last point is dropped.
        /// </summary>
        internal void AppendDistinct(System.Collections.Generic.List<GeoPoint3> points)
        {
            int startIndex = 0;
            if (Count > 0)
            {
                if (!GeoPoint3.AreDistinct2(points[0], base[Count - 1], 1e-06))
                    startIndex = 1;
            }
            for (int index = startIndex; index < points.Count; index++)
                Add(points[index]);
        }
    }

    class GeoPoint3 : System.IEquatable<GeoPoint3>
    {
        public readonly double Latitude;
        public readonly double Longitude;

        /// <summary>
        /// Divides the integers by a shared scale, so longitude 12345678 with scale 10000000
        /// becomes 1.2345678. A zero scale gives infinity or NaN through double division rather
        /// than throwing.
        /// </summary>
        public GeoPoint3(int longitude, int latitude, uint scale)
        {
            Longitude = longitude / (double)scale;
            Latitude = latitude / (double)scale;
        }

        public GeoPoint3(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        /// <summary>
        /// The comparison is strict, so a difference of exactly epsilon on both axes counts as the
        /// same point. A null other always counts as distinct.
        /// </summary>
        public bool IsDistinctFrom2(GeoPoint3 other, double epsilon = 1e-06)
        {
            if (ReferenceEquals(other, null))
                return true;

            var dLon = System.Math.Abs(Longitude - other.Longitude);
            var dLat = System.Math.Abs(Latitude - other.Latitude);
            var lonDiffers = dLon > epsilon;
            var latDiffers = dLat > epsilon;
            return lonDiffers || latDiffers;
        }

        /// <summary>
        /// If both are null, they are not distinct. If only first is null, they are. Otherwise the
        /// result of first.IsDistinctFrom2 is returned.
        /// </summary>
        public static bool AreDistinct2(GeoPoint3 first, GeoPoint3 second, double epsilon = 1e-06)
        {
            return !ReferenceEquals(first, null) ? first.IsDistinctFrom2(second, epsilon) : !ReferenceEquals(second, null);
        }

        #region Honestly no way around this.
        [System.Obsolete("Zalvedor.S57.Geo.Point's implementation of IEquatable<Point> and GetHashCode() is deprecated - use IsDistinctFrom()", false)]
        public bool Equals(GeoPoint3 other)
        {
            if (ReferenceEquals(other, null))
                return false;
            // The tolerance is strict here too, so a difference of exactly 1e-6 on either axis
            // makes the points unequal.
            return Math.Abs(Longitude - other.Longitude) < 1e-6 && Math.Abs(Latitude - other.Latitude) < 1e-6;
        }

        [System.Obsolete("Zalvedor.S57.Geo.Point's implementation of IEquatable<Point> and GetHashCode() is deprecated - use AreDistinct()", false)]
        public static bool operator ==(GeoPoint3 first, GeoPoint3 second)
        {
            // Reference equality covers two nulls and the same instance before any field is read.
            if (ReferenceEquals(first, second))
                return true;
            if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
                return false;
            return first.Equals(second);
        }

        [System.Obsolete("Zalvedor.S57.Geo.Point's implementation of IEquatable<Point> and GetHashCode() is deprecated - use AreDistinct()", false)]
        public static bool operator !=(GeoPoint3 first, GeoPoint3 second)
        {
            return !(first == second);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // A non-null object of another type becomes null through the cast, so
            // Equals(GeoPoint3) returns false.
            return Equals(obj as GeoPoint3);
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so (1, 2) and (2, 1) share a hash code.
            return Longitude.GetHashCode() ^ Latitude.GetHashCode();
        }
        #endregion

        public string ToDisplayString()
        {
            return ToString();
        }

        public override string ToString()
        {
            double longitude = Longitude;
            // Longitudes above 180 are shown shifted by 360, so 190 prints as -170. Exactly 180 is
            // left as it is, and the stored field does not change.
            if (longitude > 180)
                longitude = longitude - 360;
            return Latitude + ResourceStrings.GetString(9898) + longitude;
        }
    }

    /// <summary>
    /// Matches points by exact double equality, with no tolerance. Two nulls are equal, and a null
    /// is never equal to a non-null point.
    /// </summary>
    class GeoPointComparer : System.Collections.Generic.EqualityComparer<GeoPoint3>
    {
        public override bool Equals(GeoPoint3 first, GeoPoint3 second)
        {
            if (ReferenceEquals(first, null))
                return ReferenceEquals(second, null);
            if (ReferenceEquals(second, null))
                return false;
            // Because of double ==, a point with a NaN coordinate is not equal even to itself
            // under this comparer.
            return first.Longitude == second.Longitude && first.Latitude == second.Latitude;
        }

        public override int GetHashCode(GeoPoint3 p)
        {
            if (ReferenceEquals(p, null))
                throw new ArgumentNullException(ResourceStrings.GetString(351050));
            int hcode = 0;
            // Fields are folded in order with a multiplier, so unlike GeoPoint3.GetHashCode,
            // swapping longitude and latitude generally changes the hash.
            hcode = 688453 * hcode + p.Longitude.GetHashCode();
            hcode = 688453 * hcode + p.Latitude.GetHashCode();
            return hcode;
        }
    }

    /// <summary>
    /// Both methods are virtual, so a derived factory can return its own subtypes of these points.
    /// </summary>
    class GeometryFactory
    {
        public virtual GeoPoint3 CreatePoint(int longitude, int latitude, uint scale)
        {
            return new GeoPoint3(longitude, latitude, scale);
        }

        public virtual SoundingPoint2 CreateSoundingPoint(int longitude, int latitude, uint scale, int depth, uint depthScale)
        {
            return new SoundingPoint2(longitude, latitude, scale, depth, depthScale);
        }
    }

    class SoundingPoint2 : GeoPoint3, System.IEquatable<SoundingPoint2>
    {
        public readonly double Depth;

        public SoundingPoint2(int longitude, int latitude, uint scale, int depth, uint depthScale) : base(longitude, latitude, scale)
        {
            // Depth has its own scale, independent of the coordinate scale; depth 1234 with
            // depthScale 100 gives 12.34.
            Depth = depth / (double)depthScale;
        }

        public SoundingPoint2(double longitude, double latitude, double depth) : base(longitude, latitude)
        {
            Depth = depth;
        }

        public bool IsDistinctFrom3(SoundingPoint2 other, double epsilon = 1e-06)
        {
            if (!ReferenceEquals(other, null))
            {
                // Coordinates use the epsilon tolerance, but depth is compared exactly, so depths
                // 5.0 and 5.0000001 at the same position are distinct.
                if (!base.IsDistinctFrom2(other, epsilon))
                    return !Depth.Equals(other.Depth);
                return true;
            }
            return true;
        }

        public static bool AreDistinct3(SoundingPoint2 first, SoundingPoint2 second, double epsilon = 1e-06)
        {
            // The null handling matches GeoPoint3.AreDistinct2.
            return !ReferenceEquals(first, null) ? first.IsDistinctFrom3(second, epsilon) : !ReferenceEquals(second, null);
        }

        #region Honestly no way around this.
        [System.Obsolete("Zalvedor.S57.Geo.SoundingPoint's implementation of IEquatable<SoundingPoint> is deprecated - use IsDistinctFrom() or AreDistinct()", false)]
        public bool Equals(SoundingPoint2 other)
        {
            // The base Equals returns false for null, so other.Depth is read only when other is
            // non-null and close on both axes.
            if (base.Equals((GeoPoint3)other))
                return Depth.Equals(other.Depth);
            return false;
        }

        public override string ToString()
        {
            // Unlike the base ToString, longitude is printed as stored, without wrapping above
            // 180. Depth is formatted with the invariant culture, while latitude and longitude use
            // the current culture through concatenation.
            return Latitude + ResourceStrings.GetString(9898) + Longitude + ResourceStrings.GetString(14363) + Depth.ToString(ResourceStrings.GetString(351053), System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
    }

    class SoundingPointComparer : System.Collections.Generic.EqualityComparer<SoundingPoint2>
    {
        public override bool Equals(SoundingPoint2 first, SoundingPoint2 second)
        {
            if (ReferenceEquals(first, null))
                return ReferenceEquals(second, null);
            if (ReferenceEquals(second, null))
                return false;
            // All three fields must match exactly, with no tolerance on position or depth.
            return first.Longitude == second.Longitude && first.Latitude == second.Latitude && first.Depth == second.Depth;
        }

        public override int GetHashCode(SoundingPoint2 sp)
        {
            if (ReferenceEquals(sp, null))
                throw new ArgumentNullException(ResourceStrings.GetString(351062));
            int hcode = 0;
            // Same order-sensitive folding as GeoPointComparer, with depth folded in last.
            hcode = 472393 * hcode + sp.Longitude.GetHashCode();
            hcode = 472393 * hcode + sp.Latitude.GetHashCode();
            hcode = 472393 * hcode + sp.Depth.GetHashCode();
            return hcode;
        }
    }
}
