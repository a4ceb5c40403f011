/*
 * Stores a latitude and longitude in degrees as a value type whose validity rests on a nullable
 * inner pair, so every public reader checks IsValid first and falls back to Angle4.Unset, an empty
 * string or a default result. Factory methods turn angles in various units, some passed through a
 * Wgs84Mercator latitude transform, or a 3D point into degrees, and all end in the private
 * constructor, which range-checks and normalizes. Derived values are computed on first use and
 * cached in this instance's fields. Parsing threads one position index by ref through
 * SymbolSubstituter token matches; formatting builds patterns from ResourceStrings.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Routing
{
	/// <summary>
	/// default(Coordinate3) leaves latLon null, so it counts as invalid and equals Invalid().
	/// </summary>
	public struct Coordinate3 : IFormattable, IEquatable< Coordinate3 >, IResultProvider
	{
		public class FormatOptions
		{
			public CoordinateFormat Format { get; set; }
			public uint Precision { get; set; }
		}

		/// <summary>
		/// These caches start at their type's default and count as empty until their IsValid or
		/// IsDefined check passes; a copy of the struct taken before a cache is filled does not see
		/// the stored value.
		/// </summary>
		Angle4 isometricLatitude;
		Coordinate5 cartesian;
		Length2 meridionalArc;
		Length2 primeVerticalRadius;
		
		public enum CoordinateFormat
		{
			DecimalDegrees,
			DegreesDecimalMinutes,
			DegreesMinutesSeconds,
			UtmGrid
		}
		
		private struct LatLon2
		{
			public readonly double Latitude;
			public readonly double Longitude;
			public LatLon2(double latitude, double longitude)
			{
				// Values in [-180, 180] pass through unchanged, and anything above 180 moves down
				// one turn, so 200 is stored as -160.
				if (180d < longitude) longitude -= 360d;
				Latitude = latitude;
				Longitude = longitude;
			}
		}

		internal const double SemiMajorAxis = 6378137.0;
		internal const double SemiMinorAxis = 6356752.3142;
		internal const double AxisRatio = 0.996647189328169;
		// The b/a axis ratio under the name Wgs84Mercator reads: its square is 1 - e², the factor of
		// the isometric latitude derivative.
		internal const double ReferenceScale = AxisRatio;
		internal const double EquatorialRadius = 6378137.0;
		internal const double PolarRadius = 6356752.3142;
		/// <summary>
		/// The meridian-arc series coefficients shared by MeridionalArc and
		/// LatitudeFromMeridianArc; the inverse only converges on the forward result if both use
		/// the same set.
		/// </summary>
		const double FirstEccentricitySquared = 0.006694380004260835;
		const double EccentricityQuarterComplement = 0.9983242984492565;
		const double SeriesCoefficientA2 = 0.0025146070658313307;
		const double SeriesCoefficientA4 = 2.6390466054977716e-06;
		const double SeriesCoefficientA6 = 3.4180461082234063e-09;

		/// <summary>
		/// A null value means invalid.
		/// </summary>
		LatLon2? latLon;

		/// <summary>
		/// Accepts latitude in [-90, 90] and longitude in [-180, 360]; anything else, NaN (every
		/// comparison fails), or valid == false leaves latLon null. For example (10, 200) is stored
		/// as (10, -160), while (10, 361) is invalid.
		/// </summary>
		private Coordinate3(double latitude, double longitude, bool valid = true)
		{
			// A struct constructor must assign every field, so each cache starts empty here.
			isometricLatitude = default(Angle4);
			cartesian = default(Coordinate5);
			meridionalArc = default(Length2);
			primeVerticalRadius = default(Length2);
			
			if (valid &&
				-90d <= latitude && latitude <= 90d &&
				-180 <= longitude && longitude <= 360d)
			{
				latLon = new LatLon2(latitude, longitude);
			}
			else
				latLon = null;
		}

		public static Coordinate3 FromAngles( Angle4 latitude, Angle4 longitude )
		{
			return new Coordinate3( latitude.Degrees, longitude.Degrees );
		}

		public static Coordinate3 FromAngles( double latitude, double longitude, Severity2 unit = Severity2.None )
		{
			return new Coordinate3( Angle4.UnitToDegrees( unit, latitude ), Angle4.UnitToDegrees( unit, longitude ) );
		}

		/// <summary>
		/// This and the following factory pairs differ only in which Wgs84Mercator transform runs
		/// on the degree latitude; the constructor's range check applies to the transformed value,
		/// and longitude passes through untouched.
		/// </summary>
		public static Coordinate3 FromReversedLatitude( Angle4 latitude, Angle4 longitude )
		{
			return new Coordinate3( Wgs84Mercator.GeodeticToGeocentricLatitudeApprox( latitude.Degrees ), longitude.Degrees );
		}

		public static Coordinate3 FromReversedLatitude( double latitude, double longitude, Severity2 unit )
		{
			return new Coordinate3( Wgs84Mercator.GeodeticToGeocentricLatitudeApprox( Angle4.UnitToDegrees( unit, latitude ) ), Angle4.UnitToDegrees( unit, longitude ) );
		}

		public static Coordinate3 FromHalfTurnLatitude( Angle4 latitude, Angle4 longitude )
		{
			return new Coordinate3( Wgs84Mercator.GeodeticToGeocentricLatitude( latitude.Degrees ), longitude.Degrees );
		}

		public static Coordinate3 FromHalfTurnLatitude( double latitude, double longitude, Severity2 unit )
		{
			return new Coordinate3( Wgs84Mercator.GeodeticToGeocentricLatitude( Angle4.UnitToDegrees( unit, latitude ) ), Angle4.UnitToDegrees( unit, longitude ) );
		}

		public static Coordinate3 FromClampedLatitude( Angle4 latitude, Angle4 longitude )
		{
			return new Coordinate3( Wgs84Mercator.InverseIsometricLatitude( latitude.Degrees ), longitude.Degrees );
		}

		public static Coordinate3 FromClampedLatitude( double latitude, double longitude, Severity2 unit )
		{
			return new Coordinate3( Wgs84Mercator.InverseIsometricLatitude( Angle4.UnitToDegrees( unit, latitude ) ), Angle4.UnitToDegrees( unit, longitude ) );
		}

		/// <summary>
		/// Vector3D has to satisfy the IExtremes&lt;double&gt; constraint of FromCartesianPoint.
		/// </summary>
		public static Coordinate3 FromPoint( Vector3D point )
		{
			return FromCartesianPoint( point );
		}

		public static Coordinate3 FromPoint( double x, double y, double z )
		{
			return FromPoint( new Vector3D( x, y, z ) );
		}

		public static Coordinate3 Invalid()
		{
			// valid is false, so the zero angles are never stored.
			return new Coordinate3( 0d, 0d, false );
		}

		public bool IsValid
		{
			get { return latLon.HasValue; }
		}

		public override int GetHashCode()
		{
			// Every invalid coordinate reads Angle4.Unset here and so hashes alike, which matches
			// Equals treating all invalid values as equal.
			int latHash = Latitude.Degrees.GetHashCode();
			int lonHash = Longitude.Degrees.GetHashCode();
			return (17 * 23 + latHash) * 23 + lonHash;
		}

		public static double MajorAxis
		{
			get { return SemiMajorAxis; }
		}

		public static double MinorAxis
		{
			get { return SemiMinorAxis; }
		}

		public static double MinorToMajorRatio
		{
			get { return AxisRatio; }
		}

		public Angle4 Latitude
		{
			get { return IsValid ? new Angle4( latLon.Value.Latitude ) : Angle4.Unset; }
		}

		public Angle4 IsometricLatitude
		{
			get
			{
				// The assignment inside the expression stores the result in this instance, so
				// later reads on the same variable skip the Wgs84Mercator call.
				return IsValid ?
					isometricLatitude.IsValid ?
						isometricLatitude
						:
						isometricLatitude = new Angle4( Wgs84Mercator.GeodeticToIsometricLatitude( latLon.Value.Latitude ) )
					:
						Angle4.Unset;
			}
		}

		// The latitude that FromClampedLatitude takes back, under the name SphericalPolygon reads.
		public Angle4 ClampedLatitude => IsometricLatitude;

		public Angle4 SquaredGeodeticLatitude
		{
			// Unlike IsometricLatitude, this and GeodeticLatitude are recomputed on each read.
			get { return IsValid ? new Angle4( Wgs84Mercator.GeocentricToGeodeticLatitudeSquared( latLon.Value.Latitude ) ) : Angle4.Unset; }
		}

		public Angle4 GeodeticLatitude
		{
			get { return IsValid ? new Angle4( Wgs84Mercator.GeocentricToGeodeticLatitude( latLon.Value.Latitude ) ) : Angle4.Unset; }
		}

		public Angle4 Longitude
		{
			get { return IsValid ? new Angle4( latLon.Value.Longitude ) : Angle4.Unset; }
		}

		public Coordinate5 ToCartesian()
		{
			if ( !cartesian.IsDefined )
				cartesian = ComputeCartesian();

			return cartesian;
		}

		public Length2 MeridionalArc()
		{
			// Works on |φ| and restores the sign, so the arc is odd in latitude. The series is
			// a·(A0·φ − A2·sin2φ + A4·sin4φ − A6·sin6φ); at the equator every sine is 0 and the
			// arc is 0 m.
			if ( !meridionalArc.IsValid )
			{
				double b = Latitude.Radians;
				bool c = b < 0d;
				if ( c )
					b = -b;
				double d2 = Math.Sin( 2 * b );
				double d4 = Math.Sin( 4 * b );
				double d6 = Math.Sin( 6 * b );
				double s = SemiMajorAxis * ( EccentricityQuarterComplement * b - SeriesCoefficientA2 * d2 + SeriesCoefficientA4 * d4 - SeriesCoefficientA6 * d6 );
				meridionalArc = new Length2( c ? -s : s, Length2.LengthUnit.Meters );
			}

			return meridionalArc;
		}

		/// <summary>
		/// Inverts MeridionalArc. The first guess keeps only the linear term, e = |arc| / (a·A0);
		/// each pass evaluates the forward series, takes the residual g in meters and adds g·r.
		/// Because MinorAxis·MinorToMajorRatio equals b²/a, r = (1 − e² sin²φ)^1.5 / (b²/a) is the
		/// reciprocal of the meridian radius of curvature. Severity2.Error returns the radian value
		/// itself; other units go through degrees and Angle4.DegreesToUnit.
		/// </summary>
		public static double LatitudeFromMeridianArc( Severity2 unit, Length2 arc )
		{
			double c = arc.Meters;
			bool d = c < 0d;
			if ( d )
				c = -c;
			double e = c / ( MajorAxis * EccentricityQuarterComplement );
			// Tolerance is in meters, since c comes from arc.Meters.
			const double f = 0.000000005;
			for ( int i = 0; i < 10; ++i )
			{
				double d2 = Math.Sin( 2 * e );
				double d4 = Math.Sin( 4 * e );
				double d6 = Math.Sin( 6 * e );
				double s = MajorAxis * ( EccentricityQuarterComplement * e - SeriesCoefficientA2 * d2 + SeriesCoefficientA4 * d4 - SeriesCoefficientA6 * d6 );
				double g = c - s;
				if ( Math.Abs( g ) < f )
				{
					// Rounding near the pole can push the estimate past π/2, so a converged result
					// is clamped before the sign comes back.
					if ( e > Math.PI / 2 )
						e = Math.PI / 2;
					if ( d )
						e = -e;
					return unit == Severity2.Error ? e : Angle4.DegreesToUnit( unit, MathExtensions2.ToDegrees( e ) );
				}
				double sinEE = Math.Sin( e );
				double k = 1.0 - FirstEccentricitySquared * sinEE * sinEE;
				double r = k * Math.Sqrt( k ) / ( MinorAxis * MinorToMajorRatio );
				double w = g * r;
				e = e + w;
			}

			// After ten passes without convergence the latest estimate is returned with its sign
			// but without the pole clamp.
			if ( d )
				e = -e;

			return unit == Severity2.Error ? e : Angle4.DegreesToUnit( unit, MathExtensions2.ToDegrees( e ) );
		}

		public Length2 ComputePrimeVerticalRadius( Severity2 unit )
		{
			if ( !primeVerticalRadius.IsValid )
			{
				// The cached value is a·cos φ / √(1 − e² sin²φ), which at the equator gives
				// 6378137 m and falls to 0 at the poles.
				double s = MajorAxis * Latitude.Cos()
				/ Math.Sqrt( 1.0 - FirstEccentricitySquared * Latitude.Sin() * Latitude.Sin() );
				primeVerticalRadius = new Length2( s, Length2.LengthUnit.Meters );
			}

			// The cache holds meters whatever unit is asked for; Severity2.Error returns that
			// number as is, while other units pass it through MathExtensions2.ToRadians and
			// Angle4.UnitToDegrees and still label the result meters.
			return new Length2( unit == Severity2.Error ? primeVerticalRadius.Meters : Angle4.UnitToDegrees( unit, MathExtensions2.ToRadians( primeVerticalRadius.Meters ) ), Length2.LengthUnit.Meters );
		}

		public static string FormatDegrees( IFormatProvider provider, double value, string format, string hemispheres )
		{
			Regex sb = new Regex( ResourceStrings.GetString( 383351 ) );
			Match m = sb.Match( format );
			string formatType = ResourceStrings.GetString( 128433 );
			// Group 1 of the resource pattern picks the format type and group 2 the number of
			// decimals; without a three-group match the defaults stay, with 4 decimals.
			int prec = 4;
			if ( m != null && m.Groups.Count == 3 )
			{
				formatType = m.Groups[ 1 ].Value;
				int.TryParse( m.Groups[ 2 ].Value, NumberStyles.Integer, provider, out prec );
			}

			// Degrees truncate toward zero and all three parts are made non-negative, since the
			// sign is carried only by the hemisphere letter: -12.5 gives 12°, 30′, 0″ and
			// hemispheres[1]. hemispheres must hold at least two characters.
			int degrees = Math.Abs( ( int )value );
			double minutes = Math.Abs( value - ( int )value ) * 60d;
			double seconds = Math.Abs( ( minutes - ( int )minutes ) * 60d );

			// Stops minutes from printing as 60 after rounding: 10.99999999 at 4 decimals gives
			// 59.9999994 minutes, which rounds to 60.0000, so the output becomes 11° 0′.
			if ( Math.Abs( Math.Round( minutes, prec ) - 60.0 ) < Math.Pow( 10.0, -prec ) )
			{
				degrees = Math.Abs( degrees ) + 1;
				minutes = 0.0;
				seconds = 0.0;
			}

			string s = ResourceStrings.GetString( 383398 ) + prec + ResourceStrings.GetString( 383407 );

			if ( formatType == ResourceStrings.GetString( 103289 ) )
			{
				s = ResourceStrings.GetString( 383398 ) + prec + ResourceStrings.GetString( 383415 );
				// This branch prints the unsplit absolute value, so the minute rollover above has
				// no effect on it.
				return string.Format( provider, s, Math.Abs( value ), value >= 0 ? hemispheres[ 0 ] : hemispheres[ 1 ] );
			}

			if ( formatType == ResourceStrings.GetString( 128433 ) )
			{
				s = ResourceStrings.GetString( 383426 ) + prec + ResourceStrings.GetString( 383445 );
				return string.Format( provider, s, degrees, minutes, value >= 0 ? hemispheres[ 0 ] : hemispheres[ 1 ] );
			}

			if ( formatType == ResourceStrings.GetString( 21771 ) )
			{
				// The same rollover one level down, turning seconds that round to 60 into one more
				// minute.
				if ( Math.Abs( Math.Round( seconds, prec ) - 60.0 ) < Math.Pow( 10.0, -prec ) )
				{
					minutes = Math.Abs( minutes ) + 1;
					seconds = 0.0;
				}

				s = ResourceStrings.GetString( 383458 ) + prec + ResourceStrings.GetString( 383487 );
				return string.Format( provider, s, degrees, ( int )minutes, seconds, value >= 0 ? hemispheres[ 0 ] : hemispheres[ 1 ] );
			}

			if ( formatType == ResourceStrings.GetString( 383410 ) )
			{
				s = ResourceStrings.GetString( 383398 ) + prec + ResourceStrings.GetString( 383407 );
				return string.Format( provider, s, value );
			}

			// A format type matching none of the branches falls back to the signed decimal pattern
			// built before the branches.
			return string.Format( provider, s, value );
		}

		public override string ToString()
		{
			return ToString( ResourceStrings.GetString( 383500 ), CultureInfo.CurrentCulture );
		}

		public string ToFormattedString( string format )
		{
			return IsValid ? ToString( format, CultureInfo.CurrentCulture ) : string.Empty;
		}

		public string ToString( string format, IFormatProvider provider )
		{
			if ( !IsValid )
				return string.Empty;

			// An empty format goes through the parameterless ToString, which supplies the resource
			// default.
			if ( string.IsNullOrEmpty( format ) )
				return ToString();

			LatLon2 value = latLon.Value;
			// Both axes share one format string and differ only in the hemisphere letters handed
			// in.
			string latText = FormatDegrees( provider, value.Latitude, format, ResourceStrings.GetString( 37368 ) );
			string lonText = FormatDegrees( provider, value.Longitude, format, ResourceStrings.GetString( 37363 ) );

			return string.Format( provider, ResourceStrings.GetString( 383509 ), latText, lonText );
		}

		public static Coordinate3 Parse( string text, SymbolSubstituter substituter )
		{
			Coordinate3 result;
			if ( !TryParse( text, out result, substituter ) )
				throw new InvalidOperationException( ResourceStrings.GetString( 383526 ) + text );

			return result;
		}

		/// <summary>
		/// The single index i goes by ref through every helper, so each step starts where the last
		/// one stopped: latitude, an optional Acute separator, then longitude. Characters left
		/// after the longitude are not examined. A null substituter is replaced by one at
		/// SubstitutionLevel.None.
		/// </summary>
		public static bool TryParse( string text, out Coordinate3 result, SymbolSubstituter substituter )
		{
			int i = 0;

			if ( substituter == null )
				substituter = new SymbolSubstituter( SymbolSubstituter.SubstitutionLevel.None );

			Angle4 lat = ParseAngle( true, text, ref i, substituter );
			if ( !lat.IsValid )
			{
				result = default( Coordinate3 );
				return false;
			}

			MatchToken( SymbolSubstituter.SymbolToken.Acute, text, ref i, substituter );

			Angle4 lon = ParseAngle( false, text, ref i, substituter );
			if ( !lon.IsValid )
			{
				result = default( Coordinate3 );
				return false;
			}

			// Longitude is limited to ±180 here, narrower than the constructor's upper bound of
			// 360.
			if ( lat.Abs().ValueIn( Severity2.None ) > 90.0 ||
				lon.Abs().ValueIn( Severity2.None ) > 180 )
			{
				result = default( Coordinate3 );
				return false;
			}

			result = new Coordinate3( lat.ValueIn( Severity2.None )
			, lon.ValueIn( Severity2.None ) );
			return true;
		}

		/// <summary>
		/// Latitude and longitude accept different separators and different trailing tokens. After
		/// the number, a token found by FindToken must be one of the two allowed for this axis or
		/// the angle fails; RightDoubleQuote for latitude or Ellipsis for longitude negates it, and
		/// no trailing token keeps the parsed sign.
		/// </summary>
		static Angle4 ParseAngle( bool isLatitude, string text, ref int position, SymbolSubstituter substituter )
		{
			bool isNegative = MatchToken( SymbolSubstituter.SymbolToken.DoublePrime, text, ref position, substituter );
			bool containsOther = MatchToken( isLatitude ? SymbolSubstituter.SymbolToken.Spacing : SymbolSubstituter.SymbolToken.Blank, text, ref position, substituter );
			MatchToken( SymbolSubstituter.SymbolToken.DoublePrime, text, ref position, substituter );

			Angle4 r = ParseDegreesMinutesSeconds( text, ref position, substituter );
			if ( !r.IsValid )
				return default( Angle4 );

			SymbolSubstituter.SymbolToken? f = substituter.FindToken( text, ref position );
			if ( f.HasValue )
			{
				if ( isLatitude )
				{
					if ( f != SymbolSubstituter.SymbolToken.RightSingleQuote &&
						f != SymbolSubstituter.SymbolToken.RightDoubleQuote )
						return default( Angle4 );
				}
				if ( !isLatitude )
				{
					if ( f != SymbolSubstituter.SymbolToken.GreekTonos &&
						f != SymbolSubstituter.SymbolToken.Ellipsis )
						return default( Angle4 );
				}

				if ( f == SymbolSubstituter.SymbolToken.RightDoubleQuote ||
				    f == SymbolSubstituter.SymbolToken.Ellipsis )
				  r = Angle4.Multiply( r, -1 );
			}

			return r;
		}

		/// <summary>
		/// Builds the angle from up to three numbers: the first in Severity2.None, then an optional
		/// second in Severity2.Info and a third in Severity2.Warning, each added to the total. A
		/// fractional second number ends the chain, but a fractional first number does not stop the
		/// second. A leading Ordinal token negates the whole sum at the end.
		/// </summary>
		static Angle4 ParseDegreesMinutesSeconds( string text, ref int position, SymbolSubstituter substituter )
		{
			bool ia = MatchToken( SymbolSubstituter.SymbolToken.Ordinal, text, ref position, substituter );
			double aa;
			bool ignoreRest;
			if ( ! ParseNumber( SymbolSubstituter.SymbolToken.Degree, text, ref position, substituter, out aa, out ignoreRest ) )
				return default( Angle4 );

			Angle4 r = new Angle4( aa, Severity2.None );

			double ab;
			if ( ParseNumber( SymbolSubstituter.SymbolToken.Bullet, text, ref position, substituter, out ab, out ignoreRest ) )
			{
				r = Angle4.Add( r, new Angle4( ab, Severity2.Info ) );
				double ac;
				if ( !ignoreRest && ParseNumber( SymbolSubstituter.SymbolToken.MiddleDot, text, ref position, substituter, out ac, out ignoreRest ) )
					r = Angle4.Add( r, new Angle4( ac, Severity2.Warning ) );
			}

			if ( ia )
				r = Angle4.Multiply( r, -1 );

			return r;
		}

		/// <summary>
		/// Reads the run of digits at position; with no digits, or more than int can hold, it
		/// returns false with value 0 and position unchanged. Optional marker tokens and the
		/// terminator are then consumed. If a Prime token follows, the next digit run becomes the
		/// fraction: digits 12, Prime, 5 give s = "12" and ss = "5", joined by the resource
		/// separator and parsed with the invariant culture. If no digits follow the Prime, the
		/// Prime stays consumed and the integer is returned.
		/// </summary>
		static bool ParseNumber( SymbolSubstituter.SymbolToken terminator, string text, ref int position, SymbolSubstituter substituter, out double value, out bool hasFraction )
		{
			hasFraction = false;

			string s = new string( text.Substring( position ).ToCharArray().TakeWhile( char.IsDigit ).ToArray() );

			int intVal;
			if ( int.TryParse( s, out intVal ) )
			{
				position += s.Length;

				bool g = MatchToken( SymbolSubstituter.SymbolToken.DoublePrime, text, ref position, substituter );
				bool h = MatchToken( SymbolSubstituter.SymbolToken.Apostrophe, text, ref position, substituter );
				bool j = MatchToken( SymbolSubstituter.SymbolToken.DoublePrime, text, ref position, substituter );
				MatchToken( terminator, text, ref position, substituter );
				bool l = MatchToken( SymbolSubstituter.SymbolToken.DoublePrime, text, ref position, substituter );
				if ( MatchToken( SymbolSubstituter.SymbolToken.Prime, text, ref position, substituter ) )
				{
					string ss = new string( text.Substring( position ).ToCharArray().TakeWhile( char.IsDigit ).ToArray() );
					double dd;
					if ( double.TryParse( ss, NumberStyles.Any, CultureInfo.InvariantCulture, out dd ) )
					{
						string af = s + ResourceStrings.GetString( 61712 ) + ss;
						value = double.Parse( af, NumberStyles.Any, CultureInfo.InvariantCulture );

						hasFraction = true;

						position += ss.Length;

						bool k = MatchToken( SymbolSubstituter.SymbolToken.DoublePrime, text, ref position, substituter );
						bool n = MatchToken( SymbolSubstituter.SymbolToken.Apostrophe, text, ref position, substituter );
						bool o = MatchToken( SymbolSubstituter.SymbolToken.DoublePrime, text, ref position, substituter );
						bool p = MatchToken( terminator, text, ref position, substituter );
						bool q = MatchToken( SymbolSubstituter.SymbolToken.DoublePrime, text, ref position, substituter );
						return true;
					}
				}

				value = intVal;

				return true;
			}

			value = 0.0;
			return false;
		}

		static bool MatchToken( SymbolSubstituter.SymbolToken token, string text, ref int position, SymbolSubstituter substituter )
		{
			return substituter.TryMatchToken( token, text, ref position );
		}

		public bool Equals( Coordinate3 other )
		{
			// Two invalid values are equal and one invalid value never is. Otherwise the stored
			// degrees are compared exactly after longitude normalization, so longitudes 200 and
			// -160 match.
			if ( !IsValid || !other.IsValid )
				return !IsValid && !other.IsValid;

			LatLon2 a = latLon.Value;
			LatLon2 b = other.latLon.Value;
			return a.Latitude == b.Latitude && a.Longitude == b.Longitude;
		}

		public override bool Equals( object other )
		{
			if ( other is Coordinate3 )
				return Equals( (Coordinate3)other );

			return false;
		}

		public static bool operator ==( Coordinate3 left, Coordinate3 right )
		{
			return left.Equals( right );
		}

		public static bool operator !=( Coordinate3 left, Coordinate3 right )
		{
			return !left.Equals( right );
		}

		public bool EqualsCoordinate( Coordinate3 other )
		{
			return Equals( other );
		}

		/// <summary>
		/// Exactly one invalid side counts as farther and two invalid sides do not. An invalid or
		/// zero distance reduces the test to inequality.
		/// </summary>
		public bool IsFartherThan( Coordinate3 other, Length2 distance )
		{
			if ( !IsValid || !other.IsValid )
				return IsValid != other.IsValid;

			if ( !distance.IsValid )
				return !Equals( other );

			if ( Length2.IsEqual( distance, Length2.Zero ) )
				return !Equals( other );

			// One nautical mile is treated as one arc minute, so 60 NM gives d = 1°.
			double d = Math.Abs( distance.ValueIn( Length2.LengthUnit.NauticalMiles ) / 60 );

			double lat1 = Latitude.Degrees;
			double lat2 = other.Latitude.Degrees;

			double lon1 = Longitude.Degrees;
			double lon2 = other.Longitude.Degrees;

			double dp = Math.Abs( lon1 - lon2 );

			// Takes the shorter way round the antimeridian: longitudes 170 and -170 give 20, not
			// 340.
			if ( dp > 180 )
				dp = 360 - dp;

			// The larger signed latitude sets the cosine that scales the longitude difference.
			double a1 = Latitude.Degrees >= other.Latitude.Degrees ? Latitude.Degrees : other.Latitude.Degrees;

			double al = Math.Abs( lat1 - lat2 );

			// The latitude gap alone already exceeds d, so the coordinates are farther apart.
			if ( al - d > 0 )
				return true;

			// cos ≤ 1 can only shrink the longitude term, so a point within d before scaling is
			// also within d after it.
			if ( MathExtensions2.Square( al ) + MathExtensions2.Square( dp ) <= MathExtensions2.Square( d ) )
				return false;

			double cosLat = Math.Cos( MathExtensions2.ToRadians( a1 ) );
			// An equirectangular check. With d = 1°, points at (0, 0) and (0, 1.5) give 2.25 > 1
			// and are farther; at latitude 60 the cosine 0.5 gives 0.25 · 2.25 = 0.5625 < 1 and
			// they are not.
			return MathExtensions2.Square( al ) + MathExtensions2.Square( cosLat ) * MathExtensions2.Square( dp ) > MathExtensions2.Square( d );
		}

		static Coordinate3 FromCartesianPoint<TPoint>( TPoint point ) where TPoint : IExtremes<double>
		{
			// r is the distance from the z axis. Multiplying it by AxisRatio undoes the
			// tan·AxisRatio step in ComputeCartesian, so a point from ToCartesian maps back to its
			// latitude. Atan2 keeps the longitude in (−π, π], and the radians go to FromAngles
			// with Severity2.Error.
			double r = Math.Sqrt( Math.Pow( point.X, 2 ) + Math.Pow( point.Y, 2 ) );
			double lat = Math.Atan2( point.Z, r * AxisRatio );
			double lon = Math.Atan2( point.Y, point.X );
			return FromAngles( lat, lon, Severity2.Error );
		}

		Coordinate5 ComputeCartesian()
		{
			if ( !IsValid )
				return default( Coordinate5 );

			// θ = atan(AxisRatio·tan φ), and the vector (cos θ cos λ, cos θ sin λ, sin θ) has
			// length 1. For example, φ = 0 and λ = 90° give about (0, 1, 0).
			double lat = Latitude.Tan() * AxisRatio;
			double theta = Math.Atan( lat );
			double costheta = Math.Cos( theta );
			double a = costheta * Longitude.Cos();
			double b = costheta * Longitude.Sin();
			double c = Math.Sin( theta );
			return Coordinate5.FromComponents( a, b, c );
		}

		Coordinate3 IResultProvider.ToCoordinate3()
		{
			// Returns this coordinate as it is, with any caches already filled.
			return this;
		}
	}
}
