/*
 * Stores a geographic position as two integers counted in CoordinateEncoding units. It can be
 * built from a Coordinate3, from degrees, from raw units or from "lat,lon" text. It converts back
 * to degrees, Angle4 values, a Coordinate3, a GeoPoint or a one-point GeoBox. Equality and hashing
 * compare the raw units, but treat a longitude of -HalfCircle as +HalfCircle, so the two values
 * count as the same position.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Routing {
    [StructLayout(LayoutKind.Sequential)]
    internal struct TileIndex3
    : IPageSource
    , IEquatable<TileIndex3>
    , IResultProvider
    {
        int latitudeUnits;
        int longitudeUnits;

        public TileIndex3(Coordinate3 coordinate) {
            // Latitude is clamped to ±87.31 degrees before scaling, and the int cast truncates
            // toward zero. Longitude is scaled without clamping.
            latitudeUnits = (int)( MercatorGeometry.Clamp<double>(coordinate.Latitude.Degrees, -87.31, 87.31) * CoordinateEncoding.UnitsPerDegree );
            longitudeUnits = (int)( coordinate.Longitude.Degrees * CoordinateEncoding.UnitsPerDegree );
        }

        public TileIndex3(double latitude, double longitude, Severity2 severity) {
            // Unlike the Coordinate3 constructor, this one leaves the conversion and any range
            // handling to CoordinateEncoding, using the given severity.
            latitudeUnits = CoordinateEncoding.EncodeRawDegrees(latitude, severity);
            longitudeUnits = CoordinateEncoding.EncodeLongitude(longitude, severity);
        }

        public TileIndex3(int latitude, int longitude) {
            latitudeUnits = latitude;
            longitudeUnits = longitude;
        }

        public static TileIndex3 Parse(string text) {
            // The text needs at least two comma-separated parts, or the indexing throws. Parts
            // after the second are ignored, and both values are read as degrees with the invariant
            // culture.
            string[] parts = text.Split(new char[] { ',' });
            double latitude = double.Parse(parts[0], CultureInfo.InvariantCulture);
            double longitude = double.Parse(parts[1], CultureInfo.InvariantCulture);
            return FromDegrees(latitude, longitude);
        }

        public static TileIndex3 FromDegrees(double latitude, double longitude) {
            return new TileIndex3(latitude, longitude, Severity2.None);
        }

        public static TileIndex3
        From<Geometry>(Geometry source)
        where Geometry : IResultProvider {
            return new TileIndex3(source.ToCoordinate3());
        }

        public Coordinate3 ToCoordinate3() {
            // A latitude of int.MinValue marks an empty index and maps to the default Coordinate3.
            if (latitudeUnits == int.MinValue)
                return default(Coordinate3);
            else {
                double latitude = ((double)latitudeUnits / CoordinateEncoding.UnitsPerDegree);
                double longitude = ((double)longitudeUnits / CoordinateEncoding.UnitsPerDegree);
                return Coordinate3.FromClampedLatitude(latitude, longitude, Severity2.None);
            }
        }

        /// <summary>
        /// The stored latitude degrees pass through Wgs84Mercator.InverseIsometricLatitude before
        /// the point is built, while the longitude is used as stored.
        /// </summary>
        public GeoPoint ToEnvelope() {
            return ( GeoPoint
                   .FromDegrees
                   ( Wgs84Mercator
                   . InverseIsometricLatitude
                   ( LatitudeDegrees
                   ), LongitudeDegrees
                   ));
        }

        public int LatitudeUnits { get { return latitudeUnits; } }
        public int LongitudeUnits { get { return longitudeUnits; } }

        public double LatitudeDegrees { get { return ((double)latitudeUnits / CoordinateEncoding.UnitsPerDegree); } }
        public double LongitudeDegrees { get { return ((double)longitudeUnits / CoordinateEncoding.UnitsPerDegree); } }

        public Angle4
        Longitude {
            get {
                return Angle4.Multiply(Angle4.OneDegree, LongitudeDegrees);
            }
        }

        public Angle4
        Latitude {
            get {
                return Angle4.Multiply(Angle4.OneDegree, LatitudeDegrees);
            }
        }

        public GeoBox Bounds {
            get {
                return new GeoBox(ToCoordinate3());
            }
        }

        public override bool Equals(object o) {
            if (o is TileIndex3) {
                return Equals((TileIndex3)o);
            }
            return false;
        }

        public bool Equals(TileIndex3 other) {
            return AreEqual(this, other);
        }

        public override int GetHashCode() {
            // Folding -HalfCircle the same way AreEqual does keeps equal values on equal hashes.
            // The multiplication binds tighter than the XOR.
            return latitudeUnits * 397 ^ (longitudeUnits == -CoordinateEncoding.HalfCircle ? CoordinateEncoding.HalfCircle : longitudeUnits);
        }

        public static bool AreEqual(TileIndex3 left, TileIndex3 right) {
            int leftLongitude = left.longitudeUnits == -CoordinateEncoding.HalfCircle ? CoordinateEncoding.HalfCircle : left.longitudeUnits;
            int rightLongitude = right.longitudeUnits == -CoordinateEncoding.HalfCircle ? CoordinateEncoding.HalfCircle : right.longitudeUnits;
            return left.latitudeUnits == right.latitudeUnits && leftLongitude == rightLongitude;
        }

        public static bool AreNotEqual(TileIndex3 left, TileIndex3 right) { return !AreEqual(left, right); }

        /// <summary>
        /// Writes degrees in the same invariant "lat,lon" form that Parse reads.
        /// </summary>
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, @"{0},{1}", LatitudeDegrees, LongitudeDegrees); }
    }
}
