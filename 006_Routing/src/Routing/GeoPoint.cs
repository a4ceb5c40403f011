using System;
using System.Globalization;

namespace Routing
{
    public struct GeoPoint : IPageSource, IEquatable<GeoPoint>, IResultProvider
    {
        private readonly int encodedLatitude;
        private readonly int encodedLongitude;

        public GeoPoint(Coordinate3 a)
        {
            encodedLatitude =
                (int) (a.Latitude.Degrees *
                       CoordinateEncoding.Factor);
            encodedLongitude =
                (int) (a.Longitude.Degrees *
                       CoordinateEncoding.Factor);
        }

        public GeoPoint(double a, double b, Severity2 c)
        {
            encodedLatitude = CoordinateEncoding.EncodeLatitude(a, c);
            encodedLongitude = CoordinateEncoding.EncodeLongitude(b, c);
        }

        public GeoPoint(int a, int b)
        {
            encodedLatitude = a;
            encodedLongitude = b;
        }

        public static GeoPoint Parse(string a)
        {
            // Expects "lat,lon" with invariant-culture numbers; fewer than two parts throws.
            var d = a.Split(',');

            var b = double.Parse(d[0], CultureInfo.InvariantCulture);
            var c = double.Parse(d[1], CultureInfo.InvariantCulture);

            return FromDegrees(b, c);
        }

        public static GeoPoint FromDegrees(double a, double b)
        {
            return new GeoPoint(a, b, Severity2.None);
        }

        public Coordinate3 GetResult()
        {
            // int.MinValue as the latitude marks a point with no position, and it yields a default
            // Coordinate3.
            if (encodedLatitude != int.MinValue)
            {
                var e = (double) encodedLatitude / CoordinateEncoding.Factor;
                var a = (double) encodedLongitude / CoordinateEncoding.Factor;

                return Coordinate3.FromAngles(e, a, Severity2.None);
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

        /// <summary>
        /// Reports whether the two points are more than the given distance apart, using a
        /// flat-earth approximation; identical points are never far apart.
        /// </summary>
        public bool IsFarFrom(GeoPoint a, Length2 b)
        {
            if (Equals(a))
            {
                return false;
            }

            if (!b.IsValid
                || Length2.IsEqual(b, Length2.Zero))
            {
                // An invalid or zero distance counts as far for any two unequal points, since
                // equal ones returned above.
                return true;
            }

            // One nautical mile is one arc minute, so the distance becomes encoded degrees by
            // dividing by 60; for example 120 NM gives 2 degrees times Factor.
            var c = (int) (CoordinateEncoding.Factor *
                           b.ValueIn(Length2.LengthUnit.NauticalMiles) *
                           1.0d / 60.0d);

            var d = encodedLatitude - a.encodedLatitude;

            if (d > c || d < -c)
            {
                return true;
            }

            // Held in a long so the difference of two ints cannot overflow before it is wrapped.
            var e = (long) encodedLongitude - a.encodedLongitude;

            // Wraps the longitude difference into one half turn each way, so points on either side
            // of the date line come out close together.
            if (e > CoordinateEncoding.HalfTurn)
            {
                e -= CoordinateEncoding.FullTurn;
            }
            else if (e < -CoordinateEncoding.HalfTurn)
            {
                e += CoordinateEncoding.FullTurn;
            }

            var i = Math.Max(Math.Abs(encodedLatitude), Math.Abs(a.encodedLatitude));

            // Below 60 degrees latitude the cosine is at least one half, so a longitude gap more
            // than twice the limit is far without any trigonometry.
            if (i < 60 * CoordinateEncoding.Factor)
            {
                var j = (int) e / 2;

                if (j > c || j < -c)
                {
                    return true;
                }
            }

            var l = MathExtensions2.Square(d);
            var m = MathExtensions2.Square(e);
            var n = MathExtensions2.Square(c);

            // Cosine is at most one, so if the unscaled sum is within the limit the scaled one is
            // as well.
            if (l + m <= n)
            {
                return false;
            }

            // Uses the larger absolute latitude, which gives the smaller cosine and a shorter
            // east-west distance.
            var o = Math.Cos(MathExtensions2.ToRadians((double) i /
                                                       CoordinateEncoding.Factor));

            return l + MathExtensions2.Square(o) * m > n;
        }

        public GeoBox Pages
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

        /// <summary>
        /// Does not fold the two date-line longitudes together, so those equal points can hash
        /// differently.
        /// </summary>
        public override int GetHashCode()
        {
            return (encodedLatitude * 397) ^ encodedLongitude;
        }

        public static bool Matches(GeoPoint a, GeoPoint b)
        {
            // East and west at the date line count as the same longitude.
            var c = a.encodedLongitude == -CoordinateEncoding.HalfTurn
                ? CoordinateEncoding.HalfTurn
                : a.encodedLongitude;
            var d = b.encodedLongitude == -CoordinateEncoding.HalfTurn
                ? CoordinateEncoding.HalfTurn
                : b.encodedLongitude;

            return a.encodedLatitude == b.encodedLatitude && c == d;
        }

        public static bool Differs(GeoPoint a, GeoPoint b)
        {
            return !Matches(a, b);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(81093),
                LatitudeDegrees, LongitudeDegrees);
        }
    }
}
