/*
 * Represents a latitude/longitude box in scaled integer units whose longitude range may cross the
 * date line, which shows as West greater than East. Constructors build the four edges from points,
 * point pairs, a center with a radius, or unit-based values. Create returns Empty for inverted or
 * out-of-range latitudes. Union, Expand, Expanded and GrowTowards build new boxes through Create
 * and the shared UnionLongitudes helper. Subtract, Pieces, Intersections, Intersects2 and Contains
 * compare boxes case by case, depending on which ranges wrap. North and East are stored with an
 * added offset read from Numbers, while IsEmpty compares the raw fields, so default(LatLngRect),
 * with all fields zero, reads as empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Routing
{
	/// <summary>
	/// Readonly, so every operation produces a new value or assigns through this, ref or out.
	/// </summary>
	internal readonly struct LatLngRect : IEquatable<LatLngRect>
	{
		/// <summary>
		/// Raw north edge including the offset the private constructor adds; read North rather than
		/// this field.
		/// </summary>
		private readonly int _north;
		private readonly int _south;
		/// <summary>
		/// Raw east edge including an added offset; IsEmpty compares this raw value with _west.
		/// </summary>
		private readonly int _east;
		private readonly int _west;

		/// <summary>
		/// Converts latitudes with ToScaledLatitude and longitudes with ToScaledLongitude, then
		/// stores them without the latitude checks that Create performs.
		/// </summary>
		public LatLngRect(double north, double south, double east, double west, Phase2 unit)
			: this(CoordinateConverter.ToScaledLatitude(north, unit), CoordinateConverter.ToScaledLatitude(south, unit), CoordinateConverter.ToScaledLongitude(east, unit), CoordinateConverter.ToScaledLongitude(west, unit))
		{
		}

		/// <summary>
		/// Adds the offsets to north and east and does no validation, so callers needing rejection
		/// of bad latitudes go through Create.
		/// </summary>
		private LatLngRect(int north, int south, int east, int west)
		{
			this._north = north + Numbers.ReadInt32(1545);
			this._south = south;
			this._east = east + Numbers.ReadInt32(1549);
			this._west = west;
		}

		/// <summary>
		/// Degenerate box with all four edges on the point.
		/// </summary>
		public LatLngRect(HexCoordinate point)
			: this(point.Latitude, point.Latitude, point.Longitude, point.Longitude)
		{
		}

		public LatLngRect(GeoCoordinate coordinate)
		{
			// An invalid coordinate yields Empty rather than a box at some default location.
			if (coordinate.IsValid)
				this = new LatLngRect(new HexCoordinate(coordinate));
			else
				this = Empty;
		}

		public LatLngRect(HexCoordinate first, HexCoordinate second)
		{
			this._north = Math.Max(first.Latitude, second.Latitude) + Numbers.ReadInt32(1553);
			this._south = Math.Min(first.Latitude, second.Latitude);
			// Picks the shorter way round: when the longitudes lie more than MaxLongitude apart,
			// the box crosses the date line, so the larger longitude becomes West and the smaller
			// becomes East. For example, first at MaxLongitude-5 and second at -MaxLongitude+5
			// give West=MaxLongitude-5 and East=-MaxLongitude+5. The long casts keep MaxLongitude
			// plus a longitude from overflowing.
			if (first.Longitude > second.Longitude ? (long)CoordinateConverter.MaxLongitude + (long)second.Longitude < first.Longitude : (long)CoordinateConverter.MaxLongitude + (long)first.Longitude < second.Longitude)
			{
				this._east = Math.Min(first.Longitude, second.Longitude) + Numbers.ReadInt32(1557);
				this._west = Math.Max(first.Longitude, second.Longitude);
			}
			else
			{
				this._east = Math.Max(first.Longitude, second.Longitude) + Numbers.ReadInt32(1561);
				this._west = Math.Min(first.Longitude, second.Longitude);
			}
		}

		public LatLngRect(GeoCoordinate first, GeoCoordinate second)
		{
			// Each point becomes its own box and Union joins them. An invalid point contributes
			// Empty, so the result is the other point's box, and two invalid points give Empty.
			LatLngRect firstRect = new LatLngRect(first);
			LatLngRect secondRect = new LatLngRect(second);
			this = firstRect.Union(in secondRect);
		}

		/// <summary>
		/// Starts as a point box, which is kept for radii below one read threshold; radii above a
		/// second read threshold give the whole world.
		/// </summary>
		public LatLngRect(HexCoordinate center, Length3 radius)
		{
			this._north = center.Latitude + Numbers.ReadInt32(1565);
			this._south = center.Latitude;
			this._east = center.Longitude + Numbers.ReadInt32(1569);
			this._west = center.Longitude;
			if (radius < Length3.FromMeters(Numbers.ReadDouble(1573)))
				return;
			if (radius > Length3.FromMeters(Numbers.ReadDouble(1581)))
			{
				this = CreateFull();
				return;
			}
			// Latitude extent in scaled units, computed from the radius in a read unit multiplied
			// by read factors and Scale.
			double latitudeDelta = radius.GetValueIn((Length3.LengthUnit)Numbers.ReadInt32(1589)) / Numbers.ReadDouble(1593) * Numbers.ReadDouble(1601) * CoordinateConverter.Scale;
			double north = center.Latitude + latitudeDelta;
			double south = center.Latitude - latitudeDelta;
			// If the circle passes a pole, the box must span every longitude, so east and west are
			// set to the full range.
			if (north > CoordinateConverter.MaxLatitude)
			{
				if (south < -CoordinateConverter.MaxLatitude)
				{
					south = -CoordinateConverter.MaxLatitude;
				}
				// Clamps north to the pole, also clamps south if it overflows, and takes all
				// longitudes.
				this = Create(CoordinateConverter.MaxLatitude, (int)south, CoordinateConverter.MaxLongitude, -CoordinateConverter.MaxLongitude);
				return;
			}
			if (south < -CoordinateConverter.MaxLatitude)
			{
				// Only the south edge passed its pole; north is kept as computed.
				this = Create((int)north, -CoordinateConverter.MaxLatitude, CoordinateConverter.MaxLongitude, -CoordinateConverter.MaxLongitude);
				return;
			}
			// The longitude extent is scaled by the cosine-table factor for the center's latitude
			// band; once it reaches MaxLongitude, the box covers every longitude.
			double longitudeDelta = radius.GetValueIn((Length3.LengthUnit)Numbers.ReadInt32(1609)) * CosineTable.Lookup(center);
			double maxLongitude = CoordinateConverter.MaxLongitude;
			if (longitudeDelta >= maxLongitude)
			{
				this = Create((int)north, (int)south, CoordinateConverter.MaxLongitude, -CoordinateConverter.MaxLongitude);
				return;
			}
			double east = center.Longitude + longitudeDelta;
			double west = center.Longitude - longitudeDelta;
			// An edge pushed past the date line is moved back by fullCircle (MaxLongitude times a
			// read factor), which leaves West greater than East for a wrapping box.
			double fullCircle = Numbers.ReadDouble(1613) * CoordinateConverter.MaxLongitude;
			if (east > maxLongitude)
			{
				east -= fullCircle;
			}
			if (west < -maxLongitude)
			{
				west += fullCircle;
			}
			this = Create((int)north, (int)south, (int)east, (int)west);
		}

		/// <summary>
		/// Takes raw scaled edges and throws unless scale matches CoordinateConverter.Scale, so
		/// values in another scale cannot pass silently. The edges are not range-checked.
		/// </summary>
		public LatLngRect(int north, int south, int east, int west, int scale)
			: this(north, south, east, west)
		{
			if (scale != CoordinateConverter.Scale)
			{
				throw new InvalidOperationException(StringHeap.ReadString(711));
			}
		}

		/// <summary>
		/// World and Full both return this one shared value.
		/// </summary>
		private static readonly LatLngRect s_full = CreateFull();

		public static LatLngRect World => s_full;
		/// <summary>
		/// All fields zero, which IsEmpty reports as empty.
		/// </summary>
		private static readonly LatLngRect s_empty = default(LatLngRect);

		public static LatLngRect Full => s_full;

		/// <summary>
		/// An empty array gives default, which is empty; a null array throws at points.Length.
		/// </summary>
		public static LatLngRect BoundingRect(HexCoordinate[] points)
		{
			int count = points.Length;
			if (count == 0)
			{
				return default(LatLngRect);
			}
			// All four trackers start from one array element picked by a read index.
			ValueTuple<int, int> maxLatMaxLng = new ValueTuple<int, int>(points[Numbers.ReadInt32(1049)].Latitude, points[Numbers.ReadInt32(1053)].Longitude);
			ValueTuple<int, int> maxLatMinLng = maxLatMaxLng;
			ValueTuple<int, int> minLatMinLng = maxLatMaxLng;
			ValueTuple<int, int> minLatMaxLng = maxLatMaxLng;
			// The start index and the step are read values.
			int index = Numbers.ReadInt32(1057);
			while (index < count)
			{
				HexCoordinate point = points[index];
				maxLatMaxLng.Item1 = Math.Max(maxLatMaxLng.Item1, point.Latitude);
				maxLatMaxLng.Item2 = Math.Max(maxLatMaxLng.Item2, point.Longitude);
				maxLatMinLng.Item1 = Math.Max(maxLatMinLng.Item1, point.Latitude);
				maxLatMinLng.Item2 = Math.Min(maxLatMinLng.Item2, point.Longitude);
				minLatMinLng.Item1 = Math.Min(minLatMinLng.Item1, point.Latitude);
				minLatMinLng.Item2 = Math.Min(minLatMinLng.Item2, point.Longitude);
				minLatMaxLng.Item1 = Math.Min(minLatMaxLng.Item1, point.Latitude);
				minLatMaxLng.Item2 = Math.Max(minLatMaxLng.Item2, point.Longitude);
				index += Numbers.ReadInt32(1061);
			}
			// North comes from the largest latitude, South from the smallest, East from the
			// largest longitude and West from the smallest. Longitudes are compared as plain
			// integers, so the date line is not considered.
			return new LatLngRect(maxLatMaxLng.Item1, minLatMaxLng.Item1, maxLatMaxLng.Item2, minLatMinLng.Item2);
		}

		public static LatLngRect CreateFull()
		{
			return Create(CoordinateConverter.MaxLatitude, -CoordinateConverter.MaxLatitude, CoordinateConverter.MaxLongitude, -CoordinateConverter.MaxLongitude);
		}

		public static LatLngRect Empty => s_empty;

		/// <summary>
		/// Only latitudes decide validity: a north below -MaxLatitude or below south gives Empty,
		/// and the south-below-pole test is compared with a read value. East and west pass through
		/// unchecked, so wrapping pairs are allowed.
		/// </summary>
		public static LatLngRect Create(int north, int south, int east, int west)
		{
			int isValid;
			if (north >= -CoordinateConverter.MaxLatitude && north >= south)
			{
				isValid = (south < -CoordinateConverter.MaxLatitude ? 1 : 0) == Numbers.ReadInt32(1065) ? 1 : 0;
			}
			else
			{
				isValid = Numbers.ReadInt32(1069);
			}
			if (isValid == 0)
			{
				return Empty;
			}
			return new LatLngRect(north, south, east, west);
		}

		/// <summary>
		/// Removes an offset from the stored _north.
		/// </summary>
		public int North => _north - Numbers.ReadInt32(1073);

		public int South => _south;

		/// <summary>
		/// Removes an offset from the stored _east.
		/// </summary>
		public int East => _east - Numbers.ReadInt32(1077);

		public int West => _west;

		// The edge and size names Interval reads.
		public int Left => West;

		public int Right => East;

		public int MaxY => North;

		public int MinY => South;

		/// <summary>
		/// The date-line-aware size, as a long.
		/// </summary>
		public long Width => LongitudeSize;

		/// <summary>
		/// Converts to the unscaled unit by dividing by Scale.
		/// </summary>
		public double NorthDegrees => (double)North / (double)CoordinateConverter.Scale;

		public double SouthDegrees => (double)South / (double)CoordinateConverter.Scale;

		public double EastDegrees => (double)East / (double)CoordinateConverter.Scale;

		public double WestDegrees => (double)West / (double)CoordinateConverter.Scale;

		public HexCoordinate NorthWest => new HexCoordinate(North, West);

		public HexCoordinate NorthEast => new HexCoordinate(North, East);

		public HexCoordinate SouthEast => new HexCoordinate(South, East);

		public HexCoordinate SouthWest => new HexCoordinate(South, West);

		/// <summary>
		/// Outline points, and the count grows with width: four corners for narrow boxes, six with
		/// a middle meridian for medium ones, and eight for wider ones. The width thresholds are
		/// read values.
		/// </summary>
		public List<GeoCoordinate> Vertices
		{
			get
			{
				if (LongitudeSize < Numbers.ReadInt32(1081))
				{
					List<GeoCoordinate> corners = new List<GeoCoordinate>();
					corners.Add(NorthEast.ToGeoPoint());
					corners.Add(SouthEast.ToGeoPoint());
					corners.Add(SouthWest.ToGeoPoint());
					corners.Add(NorthWest.ToGeoPoint());
					return corners;
				}
				if (LongitudeSize < Numbers.ReadDouble(1085) * CoordinateConverter.Scale)
				{
					// The middle longitude comes from Center, so it is correct for a wrapping box
					// as well.
					double middle = Center.LongitudeDegrees;
					double west = (double)West / (double)CoordinateConverter.Scale;
					double east = (double)East / (double)CoordinateConverter.Scale;
					double north = (double)North / (double)CoordinateConverter.Scale;
					double south = (double)South / (double)CoordinateConverter.Scale;
					return new List<GeoCoordinate>
					{
						GeoCoordinate.Create2(north, west, (Phase2)Numbers.ReadInt32(1093)),
						GeoCoordinate.Create2(north, middle, (Phase2)Numbers.ReadInt32(1097)),
						GeoCoordinate.Create2(north, east, (Phase2)Numbers.ReadInt32(1101)),
						GeoCoordinate.Create2(south, east, (Phase2)Numbers.ReadInt32(1105)),
						GeoCoordinate.Create2(south, middle, (Phase2)Numbers.ReadInt32(1109)),
						GeoCoordinate.Create2(south, west, (Phase2)Numbers.ReadInt32(1113))
					};
				}
				double center = Center.LongitudeDegrees;
				double westEdge = (double)West / (double)CoordinateConverter.Scale;
				// firstStep and secondStep sit on either side of the center longitude. Each offset
				// is one of two read values, chosen by comparing the center with read bounds.
				double firstStep = center + (center - Numbers.ReadDouble(1117) <= Numbers.ReadDouble(1125) ? Numbers.ReadDouble(1141) : Numbers.ReadDouble(1133));
				double secondStep = center + (center + Numbers.ReadDouble(1149) >= Numbers.ReadDouble(1157) ? Numbers.ReadDouble(1173) : Numbers.ReadDouble(1165));
				double eastEdge = (double)East / (double)CoordinateConverter.Scale;
				double northEdge = (double)North / (double)CoordinateConverter.Scale;
				double southEdge = (double)South / (double)CoordinateConverter.Scale;
				// Runs along the north edge from west to east, then back along the south edge from
				// east to west, without repeating the first point.
				return new List<GeoCoordinate>
				{
					GeoCoordinate.Create2(northEdge, westEdge, (Phase2)Numbers.ReadInt32(1181)),
					GeoCoordinate.Create2(northEdge, firstStep, (Phase2)Numbers.ReadInt32(1185)),
					GeoCoordinate.Create2(northEdge, secondStep, (Phase2)Numbers.ReadInt32(1189)),
					GeoCoordinate.Create2(northEdge, eastEdge, (Phase2)Numbers.ReadInt32(1193)),
					GeoCoordinate.Create2(southEdge, eastEdge, (Phase2)Numbers.ReadInt32(1197)),
					GeoCoordinate.Create2(southEdge, secondStep, (Phase2)Numbers.ReadInt32(1201)),
					GeoCoordinate.Create2(southEdge, firstStep, (Phase2)Numbers.ReadInt32(1205)),
					GeoCoordinate.Create2(southEdge, westEdge, (Phase2)Numbers.ReadInt32(1209))
				};
			}
		}

		/// <summary>
		/// Compares the raw _west and _east fields, not the West and East properties, so the offset
		/// stored in _east takes part in the test.
		/// </summary>
		public bool IsEmpty => _west == _east;

		/// <summary>
		/// Passes the scaled size divided by Scale to Angle5.FromRadians in float precision.
		/// </summary>
		public Angle5 LatitudeSpan => Angle5.FromRadians((float)LatitudeSize / (float)CoordinateConverter.Scale);

		public Angle5 LongitudeSpan => Angle5.FromRadians((float)LongitudeSize / (float)CoordinateConverter.Scale);

		/// <summary>
		/// Empty gives a read value; otherwise the size is North minus South plus a read
		/// adjustment.
		/// </summary>
		public int LatitudeSize
		{
			get
			{
				if (IsEmpty)
				{
					return Numbers.ReadInt32(1213);
				}
				return North - South + Numbers.ReadInt32(1217);
			}
		}

		public long LongitudeSize
		{
			get
			{
				// A box that does not wrap measures East minus West directly, in long to avoid
				// overflow.
				if (East >= West)
				{
					return (long)East - (long)West + Numbers.ReadInt32(1221);
				}
				// A wrapping box adds FullCircle. For example, West=100 and East=-100 give
				// FullCircle-200 plus the adjustment.
				return CoordinateConverter.FullCircle + East - West + Numbers.ReadInt32(1225);
			}
		}

		/// <summary>
		/// Despite the name, this writes the overlap of this box and other into first and second,
		/// which both start as Empty. The return value is what Pieces uses as the number of outputs
		/// to yield.
		/// </summary>
		public int Subtract(out LatLngRect first, out LatLngRect second, in LatLngRect other)
		{
			first = Empty;
			second = Empty;
			if (other.IsEmpty)
			{
				return Numbers.ReadInt32(1229);
			}
			if (IsEmpty)
			{
				return Numbers.ReadInt32(1233);
			}
			int north = Math.Min(North, other.North);
			int south = Math.Max(South, other.South);
			// Latitude bands that do not meet leave both outputs Empty.
			if (north < south)
			{
				return Numbers.ReadInt32(1237);
			}
			// If this box spans every longitude, the overlap keeps other's longitude range
			// unchanged, whether or not it wraps.
			if (West <= -CoordinateConverter.MaxLongitude && East >= CoordinateConverter.MaxLongitude)
			{
				first = Create(north, south, other.East, other.West);
				return Numbers.ReadInt32(1241);
			}
			if (other.West <= -CoordinateConverter.MaxLongitude && other.East >= CoordinateConverter.MaxLongitude)
			{
				first = Create(north, south, East, West);
				return Numbers.ReadInt32(1245);
			}
			// The remaining cases split on wrap state; a wrapping range acts as two pieces, [West,
			// MaxLongitude] and [-MaxLongitude, East].
			if (East >= West)
			{
				if (other.East >= other.West)
				{
					int overlapEast = Math.Min(East, other.East);
					int overlapWest = Math.Max(West, other.West);
					if (overlapEast >= overlapWest)
					{
						first = Create(north, south, overlapEast, overlapWest);
						return Numbers.ReadInt32(1249);
					}
					return Numbers.ReadInt32(1253);
				}
				// This box is plain and other wraps, so this box is clipped against each half of
				// other. The first non-empty piece goes to first, and the next one goes to second.
				int count = Numbers.ReadInt32(1257);
				int upperEast = Math.Min(East, CoordinateConverter.MaxLongitude);
				int upperWest = Math.Max(West, other.West);
				if (upperEast >= upperWest)
				{
					first = Create(north, south, upperEast, upperWest);
					count += Numbers.ReadInt32(1261);
				}
				int lowerEast = Math.Min(East, other.East);
				int lowerWest = Math.Max(West, -CoordinateConverter.MaxLongitude);
				if (lowerEast >= lowerWest)
				{
					if (count > Numbers.ReadInt32(1265))
					{
						second = Create(north, south, lowerEast, lowerWest);
					}
					else
					{
						first = Create(north, south, lowerEast, lowerWest);
					}
					count += Numbers.ReadInt32(1269);
				}
				return count;
			}
			// This box wraps and other is plain; its halves are clipped against other in the same
			// way.
			if (other.East >= other.West)
			{
				int pieceCount = Numbers.ReadInt32(1273);
				int eastPartEast = Math.Min(CoordinateConverter.MaxLongitude, other.East);
				int eastPartWest = Math.Max(West, other.West);
				if (eastPartEast >= eastPartWest)
				{
					first = Create(north, south, eastPartEast, eastPartWest);
					pieceCount += Numbers.ReadInt32(1277);
				}
				int westPartEast = Math.Min(East, other.East);
				int westPartWest = Math.Max(-CoordinateConverter.MaxLongitude, other.West);
				if (westPartEast >= westPartWest)
				{
					if (pieceCount > Numbers.ReadInt32(1281))
					{
						second = Create(north, south, westPartEast, westPartWest);
						pieceCount += Numbers.ReadInt32(1285);
					}
					else
					{
						first = Create(north, south, westPartEast, westPartWest);
						pieceCount += Numbers.ReadInt32(1289);
					}
				}
				return pieceCount;
			}
			// Both boxes wrap. The inner piece crosses the date line, and an outer piece appears
			// when the ranges also meet away from it. For example, with this W=100, E=80 and other
			// W=50, E=30, the inner piece is [100→30] and the outer piece is [50,80].
			int innerEast = Math.Min(East, other.East);
			int innerWest = Math.Max(West, other.West);
			first = Create(north, south, innerEast, innerWest);
			int outerEast = Math.Max(East, other.East);
			int outerWest = Math.Min(West, other.West);
			if (outerEast >= outerWest)
			{
				second = Create(north, south, outerEast, outerWest);
				return Numbers.ReadInt32(1293);
			}
			return Numbers.ReadInt32(1297);
		}

		/// <summary>
		/// The iterator body runs only when enumeration starts; it calls Subtract then and yields
		/// the first count slots of a read-size array.
		/// </summary>
		public IEnumerable<LatLngRect> Pieces(LatLngRect other)
		{
			LatLngRect[] pieces = new LatLngRect[Numbers.ReadInt32(4279)];
			int count = Subtract(out pieces[Numbers.ReadInt32(4283)], out pieces[Numbers.ReadInt32(4287)], in other);
			for (int index = Numbers.ReadInt32(4291); index < count; index += Numbers.ReadInt32(4307))
			{
				yield return pieces[index];
			}
		}

		public bool Overlaps(in LatLngRect other) => Intersects2(in other);

		/// <summary>
		/// The boxes both rectangles cover: none when they miss, two when the longitude ranges meet
		/// on both sides of the date line. A range with West greater than East is split at the date
		/// line first.
		/// </summary>
		public IEnumerable<LatLngRect> Intersections(LatLngRect other)
		{
			if (IsEmpty || other.IsEmpty || !Intersects2(in other))
				yield break;
			int north = Math.Min(North, other.North), south = Math.Max(South, other.South);
			// The latitude overlap is shared by every piece. Each pair of date-line-split ranges
			// is clipped and kept when it is non-empty.
			foreach ((int west, int east) a in LongitudeRanges())
				foreach ((int west, int east) b in other.LongitudeRanges())
				{
					int west = Math.Max(a.west, b.west), east = Math.Min(a.east, b.east);
					if (west <= east && south <= north)
						yield return Create(north, south, east, west);
				}
		}

		/// <summary>
		/// A wrapping range splits at the date line into two halves; a plain range is yielded once.
		/// </summary>
		private IEnumerable<(int west, int east)> LongitudeRanges()
		{
			if (West <= East)
			{
				yield return (West, East);
				yield break;
			}
			yield return (West, CoordinateConverter.MaxLongitude);
			yield return (-CoordinateConverter.MaxLongitude, East);
		}

		public bool Overlaps(HexCoordinate point) => Intersects2(point);

		/// <summary>
		/// Empty boxes and disjoint latitude bands are rejected first; the longitude test then
		/// branches on which ranges wrap.
		/// </summary>
		public bool Intersects2(in LatLngRect other)
		{
			if (IsEmpty || other.IsEmpty)
			{
				return Numbers.ReadInt32(1305) != 0;
			}
			if (North < other.South || South > other.North)
			{
				return Numbers.ReadInt32(1309) != 0;
			}
			if (East >= West)
			{
				if (other.East >= other.West)
				{
					// Both ranges are plain: the result hinges on this East reaching other.West
					// and on this West not passing other.East.
					if (East >= other.West)
					{
						return (West > other.East ? 1 : 0) == Numbers.ReadInt32(1313);
					}
					return Numbers.ReadInt32(1317) != 0;
				}
				// This range is plain and other wraps: this range misses other only if it lies
				// inside the gap between other.East and other.West.
				if (East < other.West)
				{
					return (West > other.East ? 1 : 0) == Numbers.ReadInt32(1321);
				}
				return Numbers.ReadInt32(1325) != 0;
			}
			if (other.East >= other.West)
			{
				if (East < other.West)
				{
					return (West > other.East ? 1 : 0) == Numbers.ReadInt32(1329);
				}
				return Numbers.ReadInt32(1333) != 0;
			}
			// Both ranges wrap; the result is a fixed read value and the longitudes are not
			// compared.
			return Numbers.ReadInt32(1337) != 0;
		}

		public bool Intersects2(HexCoordinate point)
		{
			// A point is tested as a degenerate box.
			LatLngRect pointRect = new LatLngRect(point);
			return Intersects2(in pointRect);
		}

		public bool Intersects2(GeoCoordinate coordinate)
		{
			if (coordinate.IsValid)
			{
				LatLngRect pointRect = new LatLngRect(coordinate);
				return Intersects2(in pointRect);
			}
			// An invalid coordinate returns a read result without building a box.
			return Numbers.ReadInt32(1341) != 0;
		}

		public HexCoordinate Center
		{
			get
			{
				// Empty returns a fixed point built from read values.
				if (IsEmpty)
				{
					return new HexCoordinate(Numbers.ReadInt32(1345), Numbers.ReadInt32(1349));
				}
				// Latitude and longitude sums are taken in long and divided by read divisors, so
				// the int edges cannot overflow.
				long latitude = ((long)North + (long)South) / Numbers.ReadInt32(1353);
				long longitudeSum = ((long)East + (long)West) / Numbers.ReadInt32(1357);
				int offset;
				// For a wrapping box, the sum is shifted by MaxLongitude and then folded back by
				// FullCircle into [-MaxLongitude, MaxLongitude].
				if (East >= West)
				{
					offset = Numbers.ReadInt32(1361);
				}
				else
				{
					offset = CoordinateConverter.MaxLongitude;
				}
				long longitude = longitudeSum - offset;
				if (longitude > CoordinateConverter.MaxLongitude)
				{
					longitude -= CoordinateConverter.FullCircle;
				}
				if (longitude < -CoordinateConverter.MaxLongitude)
				{
					longitude += CoordinateConverter.FullCircle;
				}
				return new HexCoordinate((int)latitude, (int)longitude);
			}
		}

		/// <summary>
		/// Despite the name, this returns a length: the two sizes are raised to read powers and
		/// combined under a square root, with the longitude term weighted by a cosine. The result
		/// is then scaled by read factors into a read unit. Empty and point boxes give NaN.
		/// </summary>
		public Length3 GetCenterPoint()
		{
			if (IsEmpty || North == South && East == West)
			{
				return Length3.NaN;
			}
			long latitudeSize = LatitudeSize;
			long longitudeSize = LongitudeSize;
			int latitude;
			// The cosine latitude is South, the negated North, or a read value, depending on how
			// the box sits against read thresholds.
			if (South >= Numbers.ReadInt32(1365))
			{
				latitude = South;
			}
			else if (North <= Numbers.ReadInt32(1369))
			{
				latitude = -North;
			}
			else
			{
				latitude = Numbers.ReadInt32(1373);
			}
			return new Length3(Math.Sqrt(Math.Pow(latitudeSize, Numbers.ReadDouble(1377)) + Math.Pow(longitudeSize, Numbers.ReadDouble(1385)) * Math.Cos(MathExtensions.ScaleDown((double)latitude / (double)CoordinateConverter.Scale))) * Numbers.ReadDouble(1393) * Numbers.ReadDouble(1401) / CoordinateConverter.Scale, (Length3.LengthUnit)Numbers.ReadInt32(1409));
		}

		/// <summary>
		/// An empty operand returns the other box unchanged. Latitudes take the outer edges,
		/// longitudes are merged by UnionLongitudes, and Create validates the result.
		/// </summary>
		public LatLngRect Union(in LatLngRect other)
		{
			if (other.IsEmpty)
			{
				return this;
			}
			if (IsEmpty)
			{
				return other;
			}
			int north = Math.Max(North, other.North);
			int south = Math.Min(South, other.South);
			int east, west;
			UnionLongitudes(out east, out west, East, West, other.East, other.West);
			return Create(north, south, east, west);
		}

		public LatLngRect Union(HexCoordinate point)
		{
			if (IsEmpty)
			{
				return new LatLngRect(point);
			}
			// A point already inside returns this box, skipping the longitude merge.
			if (Contains(point))
			{
				return this;
			}
			int north = Math.Max(North, point.Latitude);
			int south = Math.Min(South, point.Latitude);
			int east, west;
			UnionLongitudes(out east, out west, East, West, point.Longitude, point.Longitude);
			return Create(north, south, east, west);
		}

		/// <summary>
		/// In-place form of Union(point), writing the result through ref.
		/// </summary>
		public static void Expand(ref LatLngRect rect, HexCoordinate point)
		{
			if (rect.IsEmpty)
			{
				rect = new LatLngRect(point);
				return;
			}
			if (rect.Contains(point))
			{
				return;
			}
			int north = Math.Max(rect.North, point.Latitude);
			int south = Math.Min(rect.South, point.Latitude);
			int east, west;
			UnionLongitudes(out east, out west, rect.East, rect.West, point.Longitude, point.Longitude);
			rect = Create(north, south, east, west);
		}

		/// <summary>
		/// In-place form of Union(in LatLngRect).
		/// </summary>
		public static void Expand(ref LatLngRect rect, in LatLngRect other)
		{
			if (other.IsEmpty)
			{
				return;
			}
			if (rect.IsEmpty)
			{
				rect = other;
				return;
			}
			int north = Math.Max(rect.North, other.North);
			int south = Math.Min(rect.South, other.South);
			int east, west;
			UnionLongitudes(out east, out west, rect.East, rect.West, other.East, other.West);
			rect = Create(north, south, east, west);
		}

		/// <summary>
		/// A latitude outside the box gives a read result at once; the longitude test then branches
		/// on whether the box wraps.
		/// </summary>
		public bool Contains(HexCoordinate point)
		{
			if (North < point.Latitude || South > point.Latitude)
			{
				return Numbers.ReadInt32(1413) != 0;
			}
			if (West > East)
			{
				if (West > point.Longitude)
				{
					return (East < point.Longitude ? 1 : 0) == Numbers.ReadInt32(1417);
				}
				return Numbers.ReadInt32(1421) != 0;
			}
			if (West <= point.Longitude)
			{
				return (East < point.Longitude ? 1 : 0) == Numbers.ReadInt32(1425);
			}
			return Numbers.ReadInt32(1429) != 0;
		}

		/// <summary>
		/// When both boxes wrap or neither does, West and East compare directly. When only this box
		/// wraps, other's range is checked against it. When only other wraps, the result is a fixed
		/// read value.
		/// </summary>
		public bool Contains(in LatLngRect other)
		{
			if (North < other.North || South > other.South)
			{
				return Numbers.ReadInt32(1433) != 0;
			}
			bool wraps = West > East;
			bool otherWraps = other.West > other.East;
			if (wraps == otherWraps)
			{
				if (West <= other.West)
				{
					return (East < other.East ? 1 : 0) == Numbers.ReadInt32(1437);
				}
				return Numbers.ReadInt32(1441) != 0;
			}
			if (wraps)
			{
				if (West > other.West)
				{
					return (East < other.East ? 1 : 0) == Numbers.ReadInt32(1445);
				}
				return Numbers.ReadInt32(1449) != 0;
			}
			return Numbers.ReadInt32(1453) != 0;
		}

		/// <summary>
		/// Adds margins on each side. Latitude edges clamp at the poles, and longitude edges fold
		/// across the date line.
		/// </summary>
		public LatLngRect Expanded(int latitudeMargin, int longitudeMargin)
		{
			if (IsEmpty)
			{
				return this;
			}
			int north = North;
			int south = South;
			if (latitudeMargin != 0)
			{
				if (latitudeMargin < CoordinateConverter.MaxLatitude - north)
				{
					north += latitudeMargin;
				}
				else
				{
					north = CoordinateConverter.MaxLatitude;
				}
				if (latitudeMargin < CoordinateConverter.MaxLatitude + south)
				{
					south -= latitudeMargin;
				}
				else
				{
					south = -CoordinateConverter.MaxLatitude;
				}
				// A negative margin large enough to cross the edges collapses both onto one
				// latitude between them, using a read divisor.
				if (north < south)
				{
					int middle = (south - north) / Numbers.ReadInt32(1457);
					north += middle;
					south = north;
				}
			}
			long east = East;
			long west = West;
			if (longitudeMargin != 0)
			{
				// The new width is a read multiple of the margin added to LongitudeSize; a width
				// of at least FullCircle gives the full longitude range. For example, W=0, E=100
				// with margin 10 moves East to 110 and West to -10.
				long width = (long)Numbers.ReadInt32(1461) * (long)longitudeMargin + LongitudeSize;
				if (width < CoordinateConverter.FullCircle)
				{
					// When the total width would be negative, both edges move to the middle of
					// the current range. This keeps the box from inverting.
					long shift = width < Numbers.ReadInt32(1465) ? -LongitudeSize / Numbers.ReadInt32(1469) : longitudeMargin;
					east += shift;
					if (east > CoordinateConverter.MaxLongitude)
					{
						east -= CoordinateConverter.FullCircle;
					}
					if (east < -CoordinateConverter.MaxLongitude)
					{
						east += CoordinateConverter.FullCircle;
					}
					west = width < Numbers.ReadInt32(1465) ? east : west - shift;
					if (west > CoordinateConverter.MaxLongitude)
					{
						west -= CoordinateConverter.FullCircle;
					}
					if (west < -CoordinateConverter.MaxLongitude)
					{
						west += CoordinateConverter.FullCircle;
					}
				}
				else
				{
					east = CoordinateConverter.MaxLongitude;
					west = -CoordinateConverter.MaxLongitude;
				}
			}
			return Create(north, south, (int)east, (int)west);
		}

		/// <summary>
		/// Despite the name, this shifts the whole box by the offset from `from` to `to`. The
		/// latitude shift is clamped so the box stays within the poles and keeps its height. For
		/// example, a 20-unit shift with North at MaxLatitude-5 moves the box only 5 units.
		/// </summary>
		public LatLngRect GrowTowards(HexCoordinate from, HexCoordinate to)
		{
			long north = North;
			long south = South;
			long east = East;
			long west = West;
			long latitudeShift = to.Latitude - from.Latitude;
			if (north + latitudeShift > CoordinateConverter.MaxLatitude)
			{
				latitudeShift = CoordinateConverter.MaxLatitude - north;
			}
			else if (south + latitudeShift < -CoordinateConverter.MaxLatitude)
			{
				latitudeShift = -CoordinateConverter.MaxLatitude - south;
			}
			north += latitudeShift;
			south += latitudeShift;
			long longitudeShift = (long)to.Longitude - (long)from.Longitude;
			east += longitudeShift;
			// Each longitude edge moves on its own and folds back by a read multiple of
			// LongitudeWrap when it leaves ±LongitudeWrap.
			if (east > CoordinateConverter.LongitudeWrap)
			{
				east -= CoordinateConverter.LongitudeWrap * Numbers.ReadInt32(1473);
			}
			else if (east < -CoordinateConverter.LongitudeWrap)
			{
				east += CoordinateConverter.LongitudeWrap * Numbers.ReadInt32(1477);
			}
			west += longitudeShift;
			if (west > CoordinateConverter.LongitudeWrap)
			{
				west -= CoordinateConverter.LongitudeWrap * Numbers.ReadInt32(1481);
			}
			else if (west < -CoordinateConverter.LongitudeWrap)
			{
				west += CoordinateConverter.LongitudeWrap * Numbers.ReadInt32(1485);
			}
			return Create((int)north, (int)south, (int)east, (int)west);
		}

		public override string ToString()
		{
			// North, south, east and west degrees fill args slots at read indices, and the read
			// format string sets the layout. The invariant culture keeps decimal separators
			// independent of locale.
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = StringHeap.ReadString(650);
			object[] args = new object[Numbers.ReadInt32(1489)];
			args[Numbers.ReadInt32(1493)] = NorthDegrees;
			args[Numbers.ReadInt32(1497)] = SouthDegrees;
			args[Numbers.ReadInt32(1501)] = EastDegrees;
			args[Numbers.ReadInt32(1505)] = WestDegrees;
			return string.Format(invariantCulture, format, args);
		}

		/// <summary>
		/// Computes the shortest longitude range covering both inputs on the circle. A wrapping
		/// range is unrolled by adding FullCircle to its East, and the two ranges are then ordered
		/// by west edge. Overlapping ranges merge, or become the full circle if together they cover
		/// it. A second range that reaches round to the first merges across the date line. Disjoint
		/// ranges are joined across the smaller gap.
		/// </summary>
		private static void UnionLongitudes(out int east, out int west, int east1, int west1, int east2, int west2)
		{
			long firstWest = west1;
			long firstEast = east1;
			long secondWest = west2;
			long secondEast = east2;
			if (firstEast < firstWest)
			{
				firstEast += CoordinateConverter.FullCircle;
			}
			if (secondEast < secondWest)
			{
				secondEast += CoordinateConverter.FullCircle;
			}
			if (firstWest > secondWest)
			{
				long swapWest = secondWest;
				secondWest = firstWest;
				firstWest = swapWest;
				long swapEast = secondEast;
				secondEast = firstEast;
				firstEast = swapEast;
			}
			if (secondEast > firstEast)
			{
				if (secondWest <= firstEast)
				{
					if (secondEast >= firstWest + CoordinateConverter.FullCircle)
					{
						west = -CoordinateConverter.MaxLongitude;
						east = CoordinateConverter.MaxLongitude;
						return;
					}
					firstEast = secondEast;
				}
				else if (secondEast >= firstWest + CoordinateConverter.FullCircle)
				{
					firstWest = secondWest;
					firstEast = Math.Max(firstEast, secondEast - CoordinateConverter.FullCircle);
				}
				else
				{
					// For example, first [10,20] and second [30,40] give eastGap=10 and
					// westGap=FullCircle-30. With FullCircle above 40, eastGap is smaller, so the
					// result is [10,40].
					long eastGap = secondWest - firstEast;
					long westGap = CoordinateConverter.FullCircle + firstWest - secondEast;
					if (eastGap >= westGap)
					{
						firstWest = secondWest;
					}
					else
					{
						firstEast = secondEast;
					}
				}
			}
			// Unrolled edges past MaxLongitude fold back by FullCircle, which leaves West greater
			// than East if the merge crossed the date line.
			if (firstWest > CoordinateConverter.MaxLongitude)
			{
				firstWest -= CoordinateConverter.FullCircle;
			}
			if (firstEast > CoordinateConverter.MaxLongitude)
			{
				firstEast -= CoordinateConverter.FullCircle;
			}
			west = (int)firstWest;
			east = (int)firstEast;
		}

		public override bool Equals(object o)
		{
			if (o is LatLngRect)
			{
				return Equals((LatLngRect)o);
			}
			// Any object that is not a LatLngRect returns a read result.
			return Numbers.ReadInt32(1509) != 0;
		}

		public bool Equals(LatLngRect other)
		{
			// Two empty boxes compare as equal whatever their stored fields hold.
			if (IsEmpty && other.IsEmpty)
			{
				return Numbers.ReadInt32(1513) != 0;
			}
			// North and South must match exactly. East and West match either exactly or when both
			// sit at ±MaxLongitude, so +MaxLongitude and -MaxLongitude count as the same edge.
			if (North == other.North && South == other.South && (East == other.East || (Math.Abs(East) == CoordinateConverter.MaxLongitude && Math.Abs(other.East) == CoordinateConverter.MaxLongitude)))
			{
				if (West != other.West)
				{
					if (Math.Abs(West) == CoordinateConverter.MaxLongitude)
					{
						return Math.Abs(other.West) == CoordinateConverter.MaxLongitude;
					}
					return Numbers.ReadInt32(1517) != 0;
				}
				return Numbers.ReadInt32(1521) != 0;
			}
			return Numbers.ReadInt32(1525) != 0;
		}

		/// <summary>
		/// Empty boxes hash to 0, and ±MaxLongitude is normalized to +MaxLongitude, matching the
		/// normalization in Equals. The raw _north field is mixed in together with South.
		/// </summary>
		public override int GetHashCode()
		{
			if (IsEmpty)
			{
				return 0;
			}
			int east = Math.Abs(East) == CoordinateConverter.MaxLongitude ? CoordinateConverter.MaxLongitude : East;
			int west = Math.Abs(West) == CoordinateConverter.MaxLongitude ? CoordinateConverter.MaxLongitude : West;
			return ((_north.GetHashCode() * Numbers.ReadInt32(1529) + South.GetHashCode()) * Numbers.ReadInt32(1533) + east.GetHashCode()) * Numbers.ReadInt32(1537) + west.GetHashCode();
		}

		public static bool IsEqual(LatLngRect left, LatLngRect right)
		{
			return left.Equals(right);
		}

		public static bool IsNotEqual(LatLngRect left, LatLngRect right)
		{
			// Negates IsEqual by comparing its result with a read value.
			return (IsEqual(left, right) ? 1 : 0) == Numbers.ReadInt32(1541);
		}

		/// <summary>
		/// Per-degree factors that the radius constructor uses to turn a length into a longitude
		/// extent.
		/// </summary>
		private static class CosineTable
		{
			private const int EntryCount = 81;

			private static readonly int[] s_factors;

			static CosineTable()
			{
				s_factors = new int[Numbers.ReadInt32(4239)];
				for (int degree = Numbers.ReadInt32(4243); degree < Numbers.ReadInt32(4263); degree += Numbers.ReadInt32(4259))
				{
					// Each entry is Scale divided by a read factor times the cosine of the angle
					// built from the degree plus a read offset.
					s_factors[degree] = (int)(CoordinateConverter.Scale / (Numbers.ReadDouble(4247) * Math.Cos(Angle5.FromRadians(degree + Numbers.ReadInt32(4255)).Radians)));
				}
			}

			public static int Lookup(HexCoordinate point)
			{
				// The index is the absolute whole-degree latitude (integer division by Scale),
				// clamped between read bounds so no latitude can index outside the table.
				return s_factors[MathExtensions.Clamp(Math.Abs(point.Latitude / CoordinateConverter.Scale), Numbers.ReadInt32(4231), Numbers.ReadInt32(4235))];
			}
		}
	}
}
