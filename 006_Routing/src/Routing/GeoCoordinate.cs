using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Routing
{
    /// <summary>
    /// A struct representing a geodetic position, i.e. a position on or in the
    /// vicinity of the Earth, with a geodetic latitude and longitude.
    /// </summary>
    [ByRefInput]
    internal partial struct GeoCoordinate : IFormattable, IEquatable<GeoCoordinate>
    {
        /// <summary>
        /// The first group gives the ellipsoid axes and their ratio. ComputeCartesian uses its own
        /// factor from Numbers, not these fields.
        /// </summary>
        internal const double SemiMajorAxisMeters = 6378137.0, SemiMinorAxisMeters = 6356752.3142, AxisRatio = 0.996647189328169; // WGS84 constants
        /// <summary>
        /// The eccentricity and series coefficients for the meridian arc sit here as named
        /// constants. Forward and Inverse read their own factors from Numbers instead.
        /// </summary>
        private const double MajorAxis = 6378137.0, MinorAxis = 6356752.3142, EccentricitySquared = 0.006694380004260835, SeriesFactor = 0.9983242984492565, SeriesTerm1 = 0.0025146070658313307, SeriesTerm2 = 2.6390466054977716e-06, SeriesTerm3 = 3.4180461082234063e-09;

        /// <summary>
        /// Both fields are raw degrees. An undefined position stores the same sentinel in both, and
        /// IsValid checks only latitude against NaN.
        /// </summary>
        private readonly double latitude, longitude;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoCoordinate"/> struct.
        /// </summary>
        private GeoCoordinate(double lat, double lon)
        {
            // Check that the latitude and longitude lie within range.
            if (Numbers.GetDouble(3159) <= lat && lat <= Numbers.GetDouble(3167) && Numbers.GetDouble(3175) <= lon && lon <= Numbers.GetDouble(3183))
            {
                // Normalize the longitude.
                if (lon > Numbers.GetDouble(3191)) lon -= Numbers.GetDouble(3199);

                // Set the fields to the specified latitude and longitude.
                latitude = lat;
                // Longitude is stored only after the optional one-step wrap above, so callers may
                // pass either longitude convention that the range check accepts.
                longitude = lon;
            }
            else
            {
                // Mark the position as undefined.
                latitude = longitude = Numbers.GetDouble(3207);
            }
        }

        /// <summary>
        /// This pattern splits a format string into a style group and a precision group, which
        /// FormatCoordinate reads by group index.
        /// </summary>
        private static Regex FormatPattern = new Regex(StringHeap.ReadString(1281));

        /// <summary>
        /// Creates a position from a latitude and a longitude.
        /// </summary>
        /// <param name="latitude">The latitude of the position.</param>
        /// <param name="longitude">The longitude of the position.</param>
        /// <returns>A geodetic position.</returns>
        public static GeoCoordinate Create2(Angle5 latitude, Angle5 longitude)
        {
            // The constructor does the range check, so an out-of-range angle yields an undefined
            // position instead of throwing.
            return new GeoCoordinate
            (
                latitude.Degrees,
                longitude.Degrees
            );
        }

        /// <summary>
        /// Creates a position from a latitude and a longitude given in a unit.
        /// </summary>
        /// <param name="latitude">The latitude of the position.</param>
        /// <param name="longitude">The longitude of the position.</param>
        /// <param name="unit">An optional angular unit.</param>
        /// <returns>A geodetic position.</returns>
        public static GeoCoordinate Create2(double latitude, double longitude, Phase2 unit = Phase2.Initial)
        {
            // Both values go through the same unit conversion before the range check, so the check
            // always works in degrees.
            return new GeoCoordinate
            (
                Angle5.ConvertFromUnit(unit, latitude),
                Angle5.ConvertFromUnit(unit, longitude)
            );
        }

        /// <summary>
        /// Creates a position, projecting the latitude.
        /// </summary>
        /// <param name="latitude">The latitude of the position.</param>
        /// <param name="longitude">The longitude of the position.</param>
        /// <returns>A geodetic position.</returns>
        public static GeoCoordinate FromGeocentric(Angle5 latitude, Angle5 longitude)
        {
            // Only the latitude is projected. Longitude is the same in every latitude convention,
            // so it passes through unchanged.
            return new GeoCoordinate
            (
                GeoProjection.LatitudeDivideLarge(latitude.Degrees),
                longitude.Degrees
            );
        }

        /// <summary>
        /// Creates a position from values given in a unit, projecting the latitude.
        /// </summary>
        /// <param name="latitude">The latitude of the position.</param>
        /// <param name="longitude">The longitude of the position.</param>
        /// <param name="unit">The angular unit.</param>
        /// <returns>A geodetic position.</returns>
        public static GeoCoordinate FromGeocentric(double latitude, double longitude, Phase2 unit)
        {
            return new GeoCoordinate
            (
                GeoProjection.LatitudeDivideLarge(Angle5.ConvertFromUnit(unit, latitude)),
                Angle5.ConvertFromUnit(unit, longitude)
            );
        }

        /// <summary>
        /// Creates a position, projecting the latitude.
        /// </summary>
        /// <param name="latitude">The latitude of the position.</param>
        /// <param name="longitude">The longitude of the position.</param>
        /// <returns>A geodetic position.</returns>
        public static GeoCoordinate FromCartesian(Angle5 latitude, Angle5 longitude)
        {
            return new GeoCoordinate
            (
                GeoProjection.LatitudeDivideSmall(latitude.Degrees),
                longitude.Degrees
            );
        }

        /// <summary>
        /// Creates a position from values given in a unit, projecting the latitude.
        /// </summary>
        /// <param name="latitude">The latitude of the position.</param>
        /// <param name="longitude">The longitude of the position.</param>
        /// <param name="unit">The angular unit.</param>
        /// <returns>A geodetic position.</returns>
        public static GeoCoordinate FromCartesian(double latitude, double longitude, Phase2 unit)
        {
            return new GeoCoordinate
            (
                GeoProjection.LatitudeDivideSmall(Angle5.ConvertFromUnit(unit, latitude)),
                Angle5.ConvertFromUnit(unit, longitude)
            );
        }

        /// <summary>
        /// Creates a position from a conformal latitude.
        /// </summary>
        /// <param name="latitude">The latitude of the position.</param>
        /// <param name="longitude">The longitude of the position.</param>
        /// <returns>A geodetic position.</returns>
        public static GeoCoordinate FromConformal(Angle5 latitude, Angle5 longitude)
        {
            return new GeoCoordinate
            (
                GeoProjection.GeodeticFromConformal(latitude.Degrees),
                longitude.Degrees
            );
        }

        /// <summary>
        /// Creates a position from a conformal latitude given in a unit.
        /// </summary>
        /// <param name="latitude">The latitude of the position.</param>
        /// <param name="longitude">The longitude of the position.</param>
        /// <param name="unit">The angular unit.</param>
        /// <returns>A geodetic position.</returns>
        public static GeoCoordinate FromConformal(double latitude, double longitude, Phase2 unit)
        {
            return new GeoCoordinate
            (
                GeoProjection.GeodeticFromConformal(Angle5.ConvertFromUnit(unit, latitude)),
                Angle5.ConvertFromUnit(unit, longitude)
            );
        }

        /// <summary>
        /// Converts a spatial vector to a geodetic position.
        /// </summary>
        /// <param name="vector">The spatial vector to convert.</param>
        /// <returns>A geodetic position.</returns>
        public static GeoCoordinate FromVector(Vector3D2 vector)
        {
            // This delegates to the generic vector conversion, so any vector type it supports
            // follows the same path.
            return ConvertVector<Vector3D2>(vector);
        }

        /// <summary>
        /// Converts three spatial components to a geodetic position.
        /// </summary>
        /// <param name="x">The first component.</param>
        /// <param name="y">The second component.</param>
        /// <param name="z">The third component.</param>
        /// <returns>A geodetic position.</returns>
        /// <summary>
        /// The components are read as the unit vector of the reduced latitude, so scaling the
        /// distance from the axis by b/a gives back the geodetic latitude.
        /// </summary>
        private static GeoCoordinate ConvertVector<T>(T vector) where T : IInterval<double>
        {
            double r = Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
            return Create2(Math.Atan2(vector.Z, r * AxisRatio), Math.Atan2(vector.Y, vector.X), Phase2.Radians);
        }

        public static GeoCoordinate FromVector(double x, double y, double z)
        {
            return FromVector(new Vector3D2(x, y, z));
        }

        /// <summary>
        /// Gets an undefined geodetic position.
        /// </summary>
        public static GeoCoordinate Undefined => new GeoCoordinate(Numbers.GetDouble(2359), Numbers.GetDouble(2367));

        // The names other callers use for the undefined position, the axes and Create2.
        public static GeoCoordinate Empty => Undefined;

        public static GeoCoordinate Invalid => Undefined;

        internal static double SemiMajorAxis => SemiMajorAxisMeters;

        internal static double SemiMinorAxis => SemiMinorAxisMeters;

        internal static double PolarScale => AxisRatio;

        public static GeoCoordinate FromDegrees(double latitude, double longitude, Phase2 unit) => Create2(latitude, longitude, unit);

        public static GeoCoordinate Create(double latitude, double longitude, Phase2 unit) => Create2(latitude, longitude, unit);

        /// <summary>
        /// Gets a value indicating whether this instance is defined.
        /// </summary>
        public bool IsValid => (double.IsNaN(latitude) ? 1 : 0) == Numbers.GetInt32(2375);

        /// <summary>
        /// Determines the hash code for the current position.
        /// </summary>
        /// <returns>
        /// The hash code for the current instance.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash uses the Latitude and Longitude properties rather than the fields, so an
            // undefined position hashes the NaN angles those properties return.
            return ((Numbers.GetInt32(2379) * Numbers.GetInt32(2383) + Latitude.Degrees.GetHashCode()) * Numbers.GetInt32(2387) + Longitude.Degrees.GetHashCode());
        }

        /// <summary>
        /// Gets the equatorial radius of the ellipsoid, i.e. the semimajor axis.
        /// </summary>
        public static double EquatorialRadius => Numbers.GetDouble(2391);

        /// <summary>
        /// Gets the polar radius of the ellipsoid, i.e. the semiminor axis.
        /// </summary>
        public static double PolarRadius => Numbers.GetDouble(2399);

        /// <summary>
        /// Gets the first eccentricity squared of the ellipsoid.
        /// </summary>
        public static double FirstEccentricitySquared => Numbers.GetDouble(2407);

        /// <summary>
        /// Gets the second eccentricity squared of the ellipsoid.
        /// </summary>
        public static double SecondEccentricitySquared => Numbers.GetDouble(2415);

        /// <summary>
        /// The geodetic latitude of this position.
        /// </summary>
        public Angle5 Latitude
        {
            // Every latitude accessor returns NaN for an undefined position instead of projecting
            // the sentinel value.
            get
            {
                if (!IsValid)
                {
                    return Angle5.NotANumber;
                }
                return new Angle5(latitude);
            }
        }

        /// <summary>
        /// The isometric latitude of this position.
        /// </summary>
        public Angle5 IsometricLatitude
        {
            get
            {
                if (!IsValid)
                {
                    return Angle5.NotANumber;
                }
                return new Angle5(GeoProjection.IsometricLatitude(latitude));
            }
        }

        /// <summary>
        /// The latitude of this position, scaled twice.
        /// </summary>
        public Angle5 DoubleScaledLatitude
        {
            get
            {
                if (!IsValid)
                {
                    return Angle5.NotANumber;
                }
                return new Angle5(GeoProjection.LatitudeMultiplyTwice(latitude));
            }
        }

        /// <summary>
        /// The latitude of this position, scaled once.
        /// </summary>
        public Angle5 ScaledLatitude
        {
            get
            {
                if (!IsValid)
                {
                    return Angle5.NotANumber;
                }
                return new Angle5(GeoProjection.LatitudeMultiplyFirst(latitude));
            }
        }

        /// <summary>
        /// The geodetic longitude of this position.
        /// </summary>
        public Angle5 Longitude
        {
            get
            {
                if (!IsValid)
                {
                    return Angle5.NotANumber;
                }
                return new Angle5(longitude);
            }
        }

        /// <summary>
        /// The stored longitude as it is, without the validity check of Longitude.
        /// </summary>
        public Angle5 RawLongitude => new Angle5(longitude);

        /// <summary>
        /// Cartesian coordinates of this geodetic position on the unit sphere.
        /// </summary>
        public Coordinate2 ToVector3()
        {
            return ComputeCartesian();
        }

        /// <summary>
        /// Computes the meridian arc length from the equator to the latitude of this position.
        /// </summary>
        public Length3 Forward()
        {
            double a = Latitude.Radians;
            // The series is odd in latitude. It is evaluated on the magnitude, and the sign is
            // restored at the end, so north and south arcs are mirror images.
            bool negative = a < Numbers.GetDouble(2423);
            if (negative) { a = -a; }
            double sin_α = Math.Sin(Numbers.GetDouble(2431) * a);
            double sin_2α = Math.Sin(Numbers.GetDouble(2439) * a);
            double sin_3α = Math.Sin(Numbers.GetDouble(2447) * a);
            // This is a truncated series: a linear term minus sine terms of rising multiples of
            // the latitude, scaled to a length.
            double i = Numbers.GetDouble(2455) * (Numbers.GetDouble(2463) * a - Numbers.GetDouble(2471) * sin_α + Numbers.GetDouble(2479) * sin_2α - Numbers.GetDouble(2487) * sin_3α);
            return new Length3(negative ? -i : i, (Length3.LengthUnit)Numbers.GetInt32(2495));
        }

        /// <summary>
        /// Computes the latitude reached by a meridian arc of the given length,
        /// iterating until the arc matches.
        /// </summary>
        public static double Inverse(Phase2 unit, Length3 distance)
        {
            double c = distance.GetMeters();
            bool negative = c < Numbers.GetDouble(2499);
            if (negative) c = -c;
            // The first guess treats the arc as lying on a circle. The loop below then corrects
            // it.
            double latitude = c / (PolarRadius * Numbers.GetDouble(2507));
            double tolerance = Numbers.GetDouble(2515);
            int i = Numbers.GetInt32(2523);
            // The iteration count is capped. If the tolerance is never met, the loop falls through
            // and returns the last estimate, not an error.
            while (i < Numbers.GetInt32(2623))
            {
                double sin1 = Math.Sin(Numbers.GetDouble(2527) * latitude), sin2 = Math.Sin(Numbers.GetDouble(2535) * latitude), sin3 = Math.Sin(Numbers.GetDouble(2543) * latitude);
                // This recomputes the arc for the current latitude with the same series shape as
                // Forward, so the two stay inverse to each other only while their coefficients
                // agree.
                double y = PolarRadius * (Numbers.GetDouble(2551) * latitude - Numbers.GetDouble(2559) * sin1 + Numbers.GetDouble(2567) * sin2 - Numbers.GetDouble(2575) * sin3);
                double d = c - y;
                if (Math.Abs(d) < tolerance)
                {
                    // Once converged, the latitude is clamped to an upper bound before the sign is
                    // restored, so a long arc cannot report a latitude past that bound.
                    if (latitude > Numbers.GetDouble(2583)) latitude = Numbers.GetDouble(2591);
                    if (negative) latitude = -latitude;
                    // The loop works in radians. Unless radians were requested, the result is
                    // scaled to degrees and then converted to the requested unit.
                    if (unit != (Phase2)Numbers.GetInt32(2599)) return Angle5.ConvertToUnit(unit, MathExtensions.ScaleUp(latitude));
                    return latitude;
                }
                double sinLat = Math.Sin(latitude);
                double ratio = Numbers.GetDouble(2603) - Numbers.GetDouble(2611) * sinLat * sinLat;
                double ratioCubed = ratio * Math.Sqrt(ratio);
                double meridianFactor = ratioCubed / (EquatorialRadius * (1.0 - FirstEccentricitySquared));
                // This is a Newton-style step. The arc error is multiplied by the local meridian
                // factor, which follows from the latitude's sine through the eccentricity term, to
                // give a latitude correction.
                double increment = d * meridianFactor;
                latitude += increment;
                i += Numbers.GetInt32(2619);
            }
            // The non-converged exit applies only the sign and unit conversion. It skips the clamp
            // used on the converged path.
            if (negative) latitude = -latitude;
            if (unit != (Phase2)Numbers.GetInt32(2627)) return Angle5.ConvertToUnit(unit, MathExtensions.ScaleUp(latitude));
            return latitude;
        }

        /// <summary>
        /// Computes the radius of the parallel through this position, optionally
        /// scaled by an angle given in a unit.
        /// </summary>
        public Length3 Reverse(Phase2 unit)
        {
            double sin1 = Latitude.Cosine(), sin2 = Latitude.Sine();
            // The parallel radius comes from the cosine of the latitude divided by the square root
            // of the eccentricity term, so it shrinks toward zero at the poles.
            double se = PolarRadius * sin1 / Math.Sqrt(Numbers.GetDouble(2631) - Numbers.GetDouble(2639) * sin2 * sin2);
            Length3 γ = new Length3(se, (Length3.LengthUnit)Numbers.GetInt32(2647));
            // With a unit given, the radius is treated as an angle in that unit and rescaled
            // through Length3.Minimum instead of returned in meters.
            if (unit != (Phase2)Numbers.GetInt32(2651)) return Angle5.ConvertFromUnit(unit, MathExtensions.ScaleDown(γ.GetMeters())) * Length3.Minimum;
            return γ;
        }

        /// <summary>
        /// Returns a string representation of a coordinate value.
        /// </summary>
        /// <param name="provider">The provider used to format the value.</param>
        /// <param name="value">The value to format.</param>
        /// <param name="format">The format specification.</param>
        /// <param name="hemispheres">The hemisphere characters.</param>
        /// <returns>The value as a string.</returns>
        public static string FormatCoordinate(IFormatProvider provider, double value, string format, string hemispheres)
        {
            Match m = FormatPattern.Match(format);
            string style = StringHeap.ReadString(1080);
            int precision = Numbers.GetInt32(2655);
            // When the pattern does not fully match, the default style and precision set above are
            // kept. A failed precision parse leaves precision at whatever TryParse writes.
            if (m != null)
                if (m.Groups.Count == Numbers.GetInt32(2659))
                {
                    style = m.Groups[Numbers.GetInt32(2663)].Value;
                    int.TryParse(m.Groups[Numbers.GetInt32(2667)].Value, (NumberStyles)Numbers.GetInt32(2671), provider, out precision);
                }
            // Degrees, minutes and seconds are split from the magnitude. The hemisphere letter
            // alone carries the sign.
            int degree = Math.Abs((int)value);
            double minute = Math.Abs(value - (int)value) * Numbers.GetDouble(2675);
            double second = Math.Abs(minute - (int)minute) * Numbers.GetDouble(2683);
            // If rounding at the chosen precision would push the minutes to the carry value, the
            // degree is bumped and the minutes reset, so the output never shows a full unit of
            // minutes.
            if (Math.Abs(Math.Round(minute, precision) - Numbers.GetDouble(2691)) < Math.Pow(Numbers.GetDouble(2699), -precision))
            {
                degree = Math.Abs(degree) + Numbers.GetInt32(2707);
                minute = Numbers.GetDouble(2711);
            }
            string dds = StringHeap.ReadString(1085) + precision.ToString() + StringHeap.ReadString(1094);
            if (style != null)
            {
                if (style == StringHeap.ReadString(1))
                {
                    dds = StringHeap.ReadString(1085) + precision.ToString() + StringHeap.ReadString(1109);
                    // The hemisphere string is indexed by sign, so it must hold at least the two
                    // characters this method indexes.
                    return string.Format(provider, dds, Math.Abs(value), value >= Numbers.GetDouble(2719) ? hemispheres[Numbers.GetInt32(2731)] : hemispheres[Numbers.GetInt32(2727)]);
                }
                if (style == StringHeap.ReadString(1080))
                {
                    dds = StringHeap.ReadString(1120) + precision.ToString() + StringHeap.ReadString(1139);
                    return string.Format(provider, dds, degree, minute, value >= Numbers.GetDouble(2735) ? hemispheres[Numbers.GetInt32(2747)] : hemispheres[Numbers.GetInt32(2743)]);
                }
                if (style == StringHeap.ReadString(1097))
                {
                    // Seconds get the same rounding carry as minutes above, this time carrying
                    // into the minutes.
                    if (Math.Abs(Math.Round(second, precision) - Numbers.GetDouble(2751)) < Math.Pow(Numbers.GetDouble(2759), -precision))
                    {
                        minute = Math.Abs(minute) + Numbers.GetDouble(2767);
                        second = Numbers.GetDouble(2775);
                    }
                    dds = StringHeap.ReadString(1152) + precision.ToString() + StringHeap.ReadString(1181);
                    return string.Format(provider, dds, degree, (int)minute, second, value >= Numbers.GetDouble(2803) ? hemispheres[Numbers.GetInt32(2815)] : hemispheres[Numbers.GetInt32(2811)]);
                }
                if (style == StringHeap.ReadString(1104))
                {
                    dds = StringHeap.ReadString(1085) + precision.ToString() + StringHeap.ReadString(1094);
                    return string.Format(provider, dds, value);
                }
            }
            // An unrecognised style falls back to plain decimal degrees at the parsed precision.
            return string.Format(provider, dds, value);
        }

        /// <summary>
        /// Returns a string representation of the current position.
        /// </summary>
        /// <returns>The current position as a string.</returns>
        public override string ToString()
        {
            // This uses a fixed format and the current culture. The overload with a format
            // delegates back here when the format is null or empty.
            return (ToString(StringHeap.ReadString(1194), CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Returns a string representation of the current position.
        /// </summary>
        /// <param name="format">The value used to format the value.</param>
        /// <returns>The current position as a string.</returns>
        public string FormatWith(string format)
        {
            // An undefined position formats as an empty string rather than the sentinel numbers.
            if (!IsValid) return string.Empty;
            return (ToString(format, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Returns a string representation of the current position.
        /// </summary>
        /// <param name="format">The value used to format the value.</param>
        /// <param name="provider">The provider used to format the value.</param>
        /// <returns>The current position as a string.</returns>
        public string ToString(string format, IFormatProvider provider)
        {
            if (!IsValid) return string.Empty;

            if (string.IsNullOrEmpty(format))
            {
                return ToString();
            }

            // Latitude and longitude are formatted independently with the same format, each with
            // its own pair of hemisphere letters.
            string lat = FormatCoordinate(provider, latitude, format, StringHeap.ReadString(1203)),
            lon = FormatCoordinate(provider, longitude, format, StringHeap.ReadString(1208));

            return string.Format(provider, StringHeap.ReadString(1213), lat, lon);
        }

        /// <summary>
        /// Converts the string representation of a geodetic position to its
        /// latitude-longitude value equivalent.
        /// </summary>
        /// <param name="s">A string containing a geodetic position to convert.</param>
        /// <param name="symbols">The symbols used for parsing.</param>
        /// <returns>
        /// A geodetic position that is equivalent to the geodetic position contained
        /// in <paramref name="s"/>.
        /// </returns>
        public static GeoCoordinate Parse(string s, SymbolTable symbols)
        {
            GeoCoordinate result;
            // A parse failure throws here. TryParse instead reports it through its return value
            // with an undefined result.
            if (!TryParse(s, out result, symbols)) throw new InvalidOperationException(StringHeap.ReadString(1230) + s);
            return result;
        }

        /// <summary>
        /// Converts the string representation of a geodetic position to its position
        /// equivalent. A return value indicates whether the operation succeeded.
        /// </summary>
        /// <param name="s">A string containing a geodetic position to convert.</param>
        /// <param name="result">
        /// When this method returns, contains a geodetic position equivalent to the
        /// geodetic position contained in <paramref name="s"/>, if the conversion
        /// succeeded, or an undefined geodetic position if the conversion failed.
        /// </param>
        /// <param name="symbols">The symbols used for parsing.</param>
        /// <returns>
        /// <see langword="true"/> if the <paramref name="s"/> parameter was converted
        /// successfully; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool TryParse(string s, out GeoCoordinate result, SymbolTable symbols)
        {
            // One cursor is threaded through every parse step by ref, so steps must run in this
            // order: latitude, then separator, then longitude.
            int position = Numbers.GetInt32(2819);
            // With no symbol table supplied, a default one is built in a fixed parse mode.
            if (symbols == null) symbols = new SymbolTable((SymbolTable.ParseMode)Numbers.GetInt32(2823));

            Angle5 lat = ParseCoordinate(Numbers.GetInt32(2827) != 0, s, ref position, symbols);
            if (!lat.IsValid)
            {
                result = Undefined;
                return Numbers.GetInt32(2831) != 0;
            }
            // The separator is optional. Whether it matched is not checked, so adjacent
            // coordinates still parse.
            bool found = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(2835), s, ref position, symbols); // Skip the separator.
            Angle5 lon = ParseCoordinate(Numbers.GetInt32(2839) != 0, s, ref position, symbols);
            if (!lon.IsValid)
            {
                result = Undefined;
                return Numbers.GetInt32(2843) != 0;
            }
            // Magnitudes outside range are rejected here, so they give false rather than reaching
            // the constructor, which would silently mark them undefined.
            if (lat.Abs().ValueIn((Phase2)Numbers.GetInt32(2847)) > Numbers.GetDouble(2851)
                || lon.Abs().ValueIn((Phase2)Numbers.GetInt32(2859)) > Numbers.GetDouble(2863))
            {
                result = Undefined;
                return Numbers.GetInt32(2871) != 0;
            }
            result = new GeoCoordinate(lat.ValueIn((Phase2)Numbers.GetInt32(2875)), lon.ValueIn((Phase2)Numbers.GetInt32(2879)));
            return Numbers.GetInt32(2883) != 0;
        }

        /// <summary>
        /// Parses one coordinate, latitude or longitude, from a string.
        /// </summary>
        /// <param name="isLatitude">Whether a latitude is parsed.</param>
        /// <param name="s">A string containing a coordinate to convert.</param>
        /// <param name="position">The parsing position.</param>
        /// <param name="symbols">The symbols used for parsing.</param>
        /// <returns>The parsed angle, or the default angle if parsing failed.</returns>
        private static Angle5 ParseCoordinate(bool isLatitude, string s, ref int position, SymbolTable symbols)
        {
            // The leading symbol matches only advance the cursor. Their results are not used to
            // change the value.
            bool lenient = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(2887), s, ref position, symbols),
             sign = TryMatch((SymbolTable.SymbolKind)(isLatitude ? Numbers.GetInt32(2895) : Numbers.GetInt32(2891)), s, ref position, symbols),
             optional_sign = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(2899), s, ref position, symbols);
            Angle5 degrees = ParseAngle(s, ref position, symbols);
            if (!degrees.IsValid) return default(Angle5);
            // A trailing hemisphere symbol must belong to the right axis. A symbol for the other
            // axis fails the whole coordinate.
            SymbolTable.SymbolKind? sep = symbols.MatchKind(s, ref position);
            if (sep.HasValue)
            {
                if (isLatitude)
                {
                    if (sep != (SymbolTable.SymbolKind)Numbers.GetInt32(2903))
                    {
                        if (sep != (SymbolTable.SymbolKind)Numbers.GetInt32(2907))
                        {
                            return default(Angle5); // North/south mismatch.
                        }
                    }
                }
                if (!isLatitude)
                {
                    if (sep != (SymbolTable.SymbolKind)Numbers.GetInt32(2911))
                    {
                        if (sep != (SymbolTable.SymbolKind)Numbers.GetInt32(2915))
                        {
                            return default(Angle5); // East/west mismatch.
                        }
                    }
                }
                // The southern and western symbols flip the sign by multiplying by a factor.
                if (sep == (SymbolTable.SymbolKind)Numbers.GetInt32(2919) || sep == (SymbolTable.SymbolKind)Numbers.GetInt32(2923))
                {
                    degrees = Angle5.Multiply(degrees, Numbers.GetDouble(2927));
                }
            }
            return degrees;
        }

        /// <summary>
        /// Converts a string angle to an angle.
        /// </summary>
        /// <param name="s">A string containing an angle to convert.</param>
        /// <param name="position">The parsing position.</param>
        /// <param name="symbols">The symbols used for parsing.</param>
        /// <returns>The parsed angle, or the default angle if parsing failed.</returns>
        private static Angle5 ParseAngle(string s, ref int position, SymbolTable symbols)
        {
            bool yesSign = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(2935), s, ref position, symbols);
            double take;
            bool hasDecimal;
            // The degrees part is required. Minutes and seconds are optional and are added on top
            // of it.
            if (!TryParseNumber((SymbolTable.SymbolKind)Numbers.GetInt32(2939), s, ref position, symbols, out take, out hasDecimal)) return default(Angle5);
            Angle5 degrees = new Angle5(take, (Phase2)Numbers.GetInt32(2943));
            double minutes;
            if (TryParseNumber((SymbolTable.SymbolKind)Numbers.GetInt32(2947), s, ref position, symbols, out minutes, out hasDecimal))
            {
                degrees = Angle5.Add(degrees, new Angle5(minutes, (Phase2)Numbers.GetInt32(2951)));
                // Seconds are tried only when the minutes were a whole number. A decimal minute
                // value already carries the fraction.
                if (!hasDecimal)
                {
                    double seconds;
                    if (TryParseNumber((SymbolTable.SymbolKind)Numbers.GetInt32(2955), s, ref position, symbols, out seconds, out hasDecimal))
                        degrees = Angle5.Add(degrees, new Angle5(seconds, (Phase2)Numbers.GetInt32(2959)));
                }
            }

            if (yesSign) degrees = Angle5.Multiply(degrees, Numbers.GetDouble(2963));
            return degrees;
        }

        /// <summary>
        /// Parses a string to try to find a valid number.
        /// </summary>
        /// <param name="unit">The unit symbol that may follow the number.</param>
        /// <param name="s">The string to parse.</param>
        /// <param name="position">The parsing position.</param>
        /// <param name="symbols">The symbols used for parsing.</param>
        /// <param name="value">The parsed number.</param>
        /// <param name="hasDecimal">
        /// Output flag indicates if a decimal number ('44.123') could
        /// be parsed alternatively to an integer ('44').
        /// </param>
        /// <returns>Whether a number was parsed.</returns>
        private static bool TryParseNumber(SymbolTable.SymbolKind unit, string s, ref int position, SymbolTable symbols, out double value, out bool hasDecimal)
        {
            // Only ASCII-style digits are taken, so a leading sign or space makes the integer part
            // empty and the number fails.
            string intStr = new string(s.Substring(position).ToCharArray().TakeWhile<char>(char.IsDigit).ToArray());

            hasDecimal = Numbers.GetInt32(2971) != 0;

            int i32;

            if (int.TryParse(intStr, out i32))
            {
                position = position + intStr.Length;

                // Unit and quote symbols after the integer part are consumed so that the decimal
                // separator check below starts at the right place. Their results are ignored.
                bool tha = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(2975), s, ref position, symbols),
                 sec = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(2979), s, ref position, symbols),
                 dol = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(2983), s, ref position, symbols),
                 nym = TryMatch(unit, s, ref position, symbols),
                 dot = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(2987), s, ref position, symbols);
                if (TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(2991), s, ref position, symbols))
                {
                    string fracStr = new string(s.Substring(position).ToCharArray().TakeWhile<char>(char.IsDigit).ToArray());
                    double f64;
                    if (double.TryParse(fracStr, (NumberStyles)Numbers.GetInt32(2995), CultureInfo.InvariantCulture, out f64))
                    {
                        // The integer and fraction strings are rejoined with a fixed separator and
                        // parsed with the invariant culture, so the input's decimal symbol comes
                        // only from the symbol table, never from the culture.
                        var integral_and_fraction = intStr + StringHeap.ReadString(487) + fracStr;
                        value = double.Parse(integral_and_fraction, (NumberStyles)Numbers.GetInt32(2999), CultureInfo.InvariantCulture);
                        hasDecimal = Numbers.GetInt32(3003) != 0;
                        position = position + fracStr.Length;

                        bool thaf = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(3007), s, ref position, symbols),
                        secf = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(3011), s, ref position, symbols),
                        dolf = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(3015), s, ref position, symbols),
                        nymf = TryMatch(unit, s, ref position, symbols),
                        dotf = TryMatch((SymbolTable.SymbolKind)Numbers.GetInt32(3019), s, ref position, symbols);

                        return Numbers.GetInt32(3023) != 0;
                    }
                }
                // If the decimal symbol is not followed by digits, the integer value is returned,
                // and the cursor stays past the decimal symbol.
                value = i32;
                return Numbers.GetInt32(3027) != 0;
            }
            value = Numbers.GetDouble(3031);
            return Numbers.GetInt32(3039) != 0;
        }

        /// <summary>
        /// Verifies if <paramref name="s"/> contains a symbol of the given <paramref name="kind"/>
        /// at the specified <paramref name="position"/>, advancing the position on a match.
        /// </summary>
        /// <param name="kind">The kind of symbol to look for.</param>
        /// <param name="s">The string to search.</param>
        /// <param name="position">The position to start searching.</param>
        /// <param name="symbols">The symbols used for parsing.</param>
        /// <returns>
        /// <see langword="true"/> if the symbol was found; <see langword="false"/> otherwise.
        /// </returns>
        private static bool TryMatch(SymbolTable.SymbolKind kind, string s, ref int position, SymbolTable symbols)
        {
            return symbols.TryMatchAt(kind, s, ref position);
        }

        /// <summary>
        /// Returns <see langword="true"/> if the <paramref name="other"/> parameter is
        /// equal to this instance and <see langword="false"/> otherwise.
        /// </summary>
        /// <param name="other">The Position to compare to this instance.</param>
        /// <returns>
        /// <see langword="true"/> if the <paramref name="other"/> parameter is equal to this instance and <see langword="false"/> otherwise.
        /// </returns>
        public bool Equals(GeoCoordinate other)
        {
            // Undefined positions take a separate path: their sentinel is NaN, and NaN never
            // compares equal, so equality is decided from the validity flags alone.
            if (!IsValid || !other.IsValid)
            {
                if (!IsValid) return (other.IsValid ? 1 : 0) == Numbers.GetInt32(3043);
                return Numbers.GetInt32(3047) != 0;
            }
            return (latitude == other.latitude && longitude == other.longitude) ? Numbers.GetInt32(3051) != 0 : Numbers.GetInt32(3055) != 0;
        }

        /// <summary>
        /// Returns <see langword="true"/> if the <paramref name="other"/> parameter is
        /// a <see cref="GeoCoordinate"/> with the same value as this instance and
        /// <see langword="false"/> otherwise.
        /// </summary>
        /// <param name="other">The object to compare to this instance.</param>
        /// <returns>
        /// <see langword="true"/> if the <paramref name="other"/> parameter is a
        /// <see cref="GeoCoordinate"/> and is equal to this instance and <see langword="false"/> otherwise.
        /// </returns>
        public override bool Equals(object other)
        {
            if (other is GeoCoordinate)
            {
                return Equals((GeoCoordinate)other);
            }
            return Numbers.GetInt32(3059) != 0;
        }

        /// <summary>
        /// Returns a value indicating whether the two positions are equal.
        /// </summary>
        /// <param name="left">The first position.</param>
        /// <param name="right">The second position.</param>
        /// <returns>
        /// <see langword="true"/> if the value of <paramref name="left"/> is equal to
        /// the value of <paramref name="right"/>; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator ==(GeoCoordinate left, GeoCoordinate right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Returns a value indicating whether the two positions are not equal.
        /// </summary>
        /// <param name="left">The first position.</param>
        /// <param name="right">The second position.</param>
        /// <returns>
        /// <see langword="true"/> if the value of <paramref name="left"/> is not equal
        /// to the value of <paramref name="right"/>; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator !=(GeoCoordinate left, GeoCoordinate right)
        {
            // This is the negation of Equals, so undefined positions follow the same rule as ==.
            return (left.Equals(right) ? 1 : 0) == Numbers.GetInt32(3063);
        }

        /// <summary>
        /// Returns <see langword="true"/> if the <paramref name="other"/> parameter is
        /// equal to this instance and <see langword="false"/> otherwise.
        /// </summary>
        /// <param name="other">The Position to compare to this instance.</param>
        /// <returns>
        /// <see langword="true"/> if the <paramref name="other"/> parameter is equal to this instance and <see langword="false"/> otherwise.
        /// </returns>
        public bool IsEqualTo(GeoCoordinate other)
        {
            return Equals(other);
        }

        /// <summary>
        /// Tests if another position lies within the given distance of this position.
        /// </summary>
        public bool IsWithinDistance(GeoCoordinate other, Length3 distance)
        {
            if (!IsValid || !other.IsValid)
                return (IsValid == other.IsValid ? 1 : 0) == Numbers.GetInt32(3067);
            if (!distance.IsValid) return (Equals(other) ? 1 : 0) == Numbers.GetInt32(3071);
            if (distance == Length3.NaN) return (Equals(other) ? 1 : 0) == Numbers.GetInt32(3075);
            // The distance is turned into an angular limit in degrees so that it can be compared
            // directly with coordinate differences.
            double deltaLimit = Math.Abs(distance.GetValueIn((Length3.LengthUnit)Numbers.GetInt32(3079)) / Numbers.GetDouble(3083));
            double latitudeDelta = Math.Abs(Latitude.Degrees - other.Latitude.Degrees);
            double longitudeDelta = Math.Abs(Longitude.Degrees - other.Longitude.Degrees);
            // The longitude difference is wrapped so that two points on either side of the
            // antimeridian count as close.
            if (longitudeDelta > Numbers.GetDouble(3091)) longitudeDelta = Numbers.GetDouble(3099) - longitudeDelta;
            double maxLatitude = (Latitude.Degrees >= other.Latitude.Degrees) ?
                Latitude.Degrees : other.Latitude.Degrees;
            // This is a cheap reject: if the latitude gap alone exceeds the limit, longitude
            // cannot bring the points closer.
            if (latitudeDelta - deltaLimit > Numbers.GetDouble(3107))
                return Numbers.GetInt32(3115) != 0;
            // This is a cheap accept on the flat degree grid. It errs toward acceptance, because
            // real longitude spacing is never wider than at the equator.
            if (MathExtensions.Square(latitudeDelta) + MathExtensions.Square(longitudeDelta) <=
                MathExtensions.Square(deltaLimit))
                return Numbers.GetInt32(3119) != 0;
            // The cosine at the higher-magnitude latitude gives the narrowest longitude spacing of
            // the two points.
            double cosMaxLatitude = Math.Cos(MathExtensions.ScaleDown(maxLatitude));
            return MathExtensions.Square(latitudeDelta) + MathExtensions.Square(cosMaxLatitude) * MathExtensions.Square(longitudeDelta) > MathExtensions.Square(deltaLimit);
        }

        private Coordinate2 ComputeCartesian()
        {
            if (!IsValid) return default(Coordinate2);
            // The latitude is reduced through its tangent before projecting onto the sphere, so z
            // is not the plain sine of the geodetic latitude.
            double tau = Math.Atan(Latitude.Tangent() * Numbers.GetDouble(3151)), cosTau = Math.Cos(tau);
            double x = cosTau * Longitude.Cosine();
            double y = cosTau * Longitude.Sine();
            double z = Math.Sin(tau);
            return Coordinate2.FromCartesian(x, y, z);
        }

        /// <summary>
        /// Formatting options for a geodetic position.
        /// </summary>
        public class FormatOptions
        {
            private CoordinateFormat format;
            private uint precision;

            /// <summary>
            /// Initializes a new instance of the <see cref="FormatOptions"/> class.
            /// </summary>
            public FormatOptions()
            {
            }

            /// <summary>
            /// Gets or sets the format.
            /// </summary>
            public CoordinateFormat Format
            {
                get { return format; }
                set { format = value; }
            }

            /// <summary>
            /// Gets or sets the precision.
            /// </summary>
            public uint Precision
            {
                get { return precision; }
                set { precision = value; }
            }
        }

        /// <summary>
        /// These are the geodetic formats.
        /// </summary>
        public enum CoordinateFormat
        {
            /// <summary>
            /// Decimal degrees.
            /// </summary>
            Degrees = 0,

            /// <summary>
            /// Degrees and minutes.
            /// </summary>
            DegreesMinutes = 1,

            /// <summary>
            /// Degrees, minutes and seconds.
            /// </summary>
            DegreesMinutesSeconds = 2,

            /// <summary>
            /// Radians.
            /// </summary>
            Radians = 3,
        }
    }
}
