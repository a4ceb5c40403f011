/*
 * A value-type geographic point that stores latitude and longitude as integers scaled by
 * CoordinateEncoding.Factor. It can be built from a Coordinate3, from doubles in a given unit,
 * from raw encoded ints, or from "lat,lon" degree text. Degree properties and ToCoordinate3 divide
 * by the same factor. Matches, and so Equals, reads an encoded longitude of -HalfTurn as
 * +HalfTurn. IsFarFrom turns a distance into an encoded-unit limit and rejects cheaply before a
 * cosine-scaled check.
 */
using System;
using System.Globalization;

namespace Routing
{
    public struct GeoPoint : IPageSource, IEquatable<GeoPoint>, IResultProvider
    {
        private readonly int encodedLatitude;
        private readonly int encodedLongitude;

        public GeoPoint(Coordinate3 coordinate)
        {
            // The cast truncates toward zero rather than rounding, and no range check is made.
            encodedLatitude =
                (int) (coordinate.Latitude.Degrees *
                       CoordinateEncoding.Factor);
            encodedLongitude =
                (int) (coordinate.Longitude.Degrees *
                       CoordinateEncoding.Factor);
        }

        public GeoPoint(double latitude, double longitude, Severity2 unit)
        {
            encodedLatitude = CoordinateEncoding.EncodeLatitude(latitude, unit);
            encodedLongitude = CoordinateEncoding.EncodeLongitude(longitude, unit);
        }

        public GeoPoint(int latitude, int longitude)
        {
            encodedLatitude = latitude;
            encodedLongitude = longitude;
        }

        public static GeoPoint Parse(string text)
        {
            // Needs at least two comma-separated parts; any after the second are ignored. A
            // missing comma throws IndexOutOfRangeException when parts[1] is read, and
            // invariant-culture parsing needs '.' as the decimal point.
            var parts = text.Split(',');

            var latitude = double.Parse(parts[0], CultureInfo.InvariantCulture);
            var longitude = double.Parse(parts[1], CultureInfo.InvariantCulture);

            return FromDegrees(latitude, longitude);
        }

        public static GeoPoint FromDegrees(double latitude, double longitude)
        {
            return new GeoPoint(latitude, longitude, Severity2.None);
        }

        public Coordinate3 ToCoordinate3()
        {
            // A latitude of int.MinValue makes this return a default Coordinate3 instead of
            // converting; only latitude is checked.
            if (encodedLatitude != int.MinValue)
            {
                var latitude = (double) encodedLatitude / CoordinateEncoding.Factor;
                var longitude = (double) encodedLongitude / CoordinateEncoding.Factor;

                return Coordinate3.FromAngles(latitude, longitude, Severity2.None);
            }

            return new Coordinate3();
        }

        public int EncodedLatitude
        {
            get { return encodedLatitude; }
        }

        public int EncodedLongitude
        {
            get { return encodedLongitude; }
        }

        public double LatitudeDegrees
        {
            get { return (double) encodedLatitude / CoordinateEncoding.Factor; }
        }

        public double LongitudeDegrees
        {
            get { return (double) encodedLongitude / CoordinateEncoding.Factor; }
        }

        // In encoded units, as every caller reads them (the planners clip and unwrap in these units).
        public int Longitude
        {
            get { return encodedLongitude; }
        }

        public int Latitude
        {
            get { return encodedLatitude; }
        }

        public bool IsFarFrom(GeoPoint other, Length2 distance)
        {
            // Equal points are never far apart, even when the distance is zero or invalid.
            if (Equals(other))
            {
                return false;
            }

            // Any other point counts as far when the distance is invalid or zero.
            if (!distance.IsValid
                || Length2.IsEqual(distance, Length2.Zero))
            {
                return true;
            }

            // One nautical mile is taken as one minute of arc, so nautical miles divided by 60
            // gives degrees. For example, 60 NM gives a limit of exactly Factor.
            var limit = (int) (CoordinateEncoding.Factor *
                           distance.ValueIn(Length2.LengthUnit.NauticalMiles) *
                           1.0d / 60.0d);

            var latitudeDifference = encodedLatitude - other.encodedLatitude;

            if (latitudeDifference > limit || latitudeDifference < -limit)
            {
                return true;
            }

            // The difference is taken as a long so it cannot overflow int. It is then wrapped into
            // the range -HalfTurn to HalfTurn, so points on either side of the wrap come out
            // close.
            var longitudeDifference = (long) encodedLongitude - other.encodedLongitude;

            if (longitudeDifference > CoordinateEncoding.HalfTurn)
            {
                longitudeDifference -= CoordinateEncoding.FullTurn;
            }
            else if (longitudeDifference < -CoordinateEncoding.HalfTurn)
            {
                longitudeDifference += CoordinateEncoding.FullTurn;
            }

            var largerLatitude = Math.Max(Math.Abs(encodedLatitude), Math.Abs(other.encodedLatitude));

            // Below 60 degrees the cosine is above 0.5, so a longitude gap more than twice the
            // limit is already too far on the ground. Halving it gives an early reject; above 60
            // degrees that bound no longer holds.
            if (largerLatitude < 60 * CoordinateEncoding.Factor)
            {
                var halfLongitudeDifference = (int) longitudeDifference / 2;

                if (halfLongitudeDifference > limit || halfLongitudeDifference < -limit)
                {
                    return true;
                }
            }

            // Without the cosine the east-west gap is overstated, so a sum within the limit proves
            // the points are near.
            var latitudeSquare = MathExtensions2.Square(latitudeDifference);
            var longitudeSquare = MathExtensions2.Square(longitudeDifference);
            var limitSquare = MathExtensions2.Square(limit);

            if (latitudeSquare + longitudeSquare <= limitSquare)
            {
                return false;
            }

            // The larger absolute latitude has the smaller cosine, so the final test uses the
            // smallest east-west scale of the two points.
            var cosine = Math.Cos(MathExtensions2.ToRadians((double) largerLatitude /
                                                       CoordinateEncoding.Factor));

            return latitudeSquare + MathExtensions2.Square(cosine) * longitudeSquare > limitSquare;
        }

        public GeoBox Bounds
        {
            get { return new GeoBox(this); }
        }

        public override bool Equals(object o)
        {
            if (o is GeoPoint loc)
            {
                return Equals(loc);
            }

            return false;
        }

        public bool Equals(GeoPoint other)
        {
            return Matches(this, other);
        }

        public override int GetHashCode()
        {
            return (encodedLatitude * 397) ^ encodedLongitude;
        }

        public static bool Matches(GeoPoint a, GeoPoint b)
        {
            // -HalfTurn is mapped to +HalfTurn before comparing, so those two encodings match when
            // latitudes are equal.
            var longitudeA = a.encodedLongitude == -CoordinateEncoding.HalfTurn
                ? CoordinateEncoding.HalfTurn
                : a.encodedLongitude;
            var longitudeB = b.encodedLongitude == -CoordinateEncoding.HalfTurn
                ? CoordinateEncoding.HalfTurn
                : b.encodedLongitude;

            return a.encodedLatitude == b.encodedLatitude && longitudeA == longitudeB;
        }

        public static bool Differs(GeoPoint a, GeoPoint b)
        {
            return !Matches(a, b);
        }

        public override string ToString()
        {
            // Degrees are formatted with the invariant culture into a resource-supplied format
            // string.
            return string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(81093),
                LatitudeDegrees, LongitudeDegrees);
        }
    }
}
