using System;
using System.Globalization;

namespace Routing
{
	/// <summary>
	/// A position held as two scaled integers (CoordinateConverter units): the integer form of
	/// GeoCoordinate that the boxes, tiles and planners work in.
	/// </summary>
	internal struct HexCoordinate : IEquatable<HexCoordinate>
	{
		private readonly int latitude;
		private readonly int longitude;

		public HexCoordinate(int latitude, int longitude)
		{
			this.latitude = latitude;
			this.longitude = longitude;
		}

		public HexCoordinate(double latitude, double longitude, Phase2 unit)
		{
			this.latitude = CoordinateConverter.ToScaledLatitude(latitude, unit);
			this.longitude = CoordinateConverter.ToScaledLongitude(longitude, unit);
		}

		public HexCoordinate(GeoCoordinate coordinate)
			: this(coordinate.Latitude.Degrees, coordinate.Longitude.Degrees, Phase2.Degrees)
		{
		}

		public static HexCoordinate FromCoordinates(double latitude, double longitude)
		{
			return new HexCoordinate(latitude, longitude, Phase2.Degrees);
		}

		public int Latitude
		{
			get { return latitude; }
		}

		public int Longitude
		{
			get { return longitude; }
		}

		public double LatitudeDegrees
		{
			get { return (double)latitude / CoordinateConverter.Scale; }
		}

		public double LongitudeDegrees
		{
			get { return (double)longitude / CoordinateConverter.Scale; }
		}

		public int RawLatitude
		{
			get { return latitude; }
		}

		public int RawLongitude
		{
			get { return longitude; }
		}

		public GeoCoordinate ToGeoPoint()
		{
			return GeoCoordinate.Create2(LatitudeDegrees, LongitudeDegrees, Phase2.Degrees);
		}

		public GeoCoordinate ToGeoCoordinate()
		{
			return ToGeoPoint();
		}

		/// <summary>
		/// True when both offsets, with the longitude taken the short way round, are within reach:
		/// the length is turned into scaled units of arc at one nautical mile to the minute.
		/// </summary>
		public bool IsWithinReach(HexCoordinate other, Length3 distance)
		{
			double reach = distance.GetValueIn(Length3.LengthUnit.NauticalMile) / 60.0 * CoordinateConverter.Scale;
			long dLongitude = Math.Abs((long)longitude - other.longitude);
			if (dLongitude > CoordinateConverter.HalfCircle)
				dLongitude = CoordinateConverter.FullCircle - dLongitude;
			return Math.Abs((long)latitude - other.latitude) <= reach && dLongitude <= reach;
		}

		public override bool Equals(object o)
		{
			return o is HexCoordinate other && Equals(other);
		}

		public bool Equals(HexCoordinate other)
		{
			return latitude == other.latitude && longitude == other.longitude;
		}

		public override int GetHashCode()
		{
			return (latitude * 397) ^ longitude;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1}", LatitudeDegrees, LongitudeDegrees);
		}
	}
}
