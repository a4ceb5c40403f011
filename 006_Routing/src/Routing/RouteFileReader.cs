/*
 * Reads a line-based text stream of '$'-prefixed, comma-separated records and turns it into
 * routes. ReadRecords splits each line into a name, its values and a trailing three-character tag,
 * and ReadWayPoints dispatches on the name. A RouteBuilder shared across records gathers the route
 * name, leg type and two angles, and a waypoint is emitted whenever a naming record arrives and
 * once more at the end. RouteMapper then copies each waypoint, its outgoing leg and any
 * per-waypoint timing and speed into Route5 and Waypoint4 objects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Routing
{
	internal class RouteFileReader : IDocumentReader
	{
		/// <summary>
		/// Compares the lower-cased extension of the path with a single resource string; any other
		/// extension is rejected.
		/// </summary>
		public bool CanRead(string path)
		{
			if (PathExtensions.GetLowerExtension(path) != ResourceStrings.GetString(39047))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Lazy iterator, so nothing is read until enumeration starts, and the reader, with the
		/// stream it wraps, is disposed when enumeration ends.
		/// </summary>
		private static IEnumerable<RouteFileReader.RawRecord> ReadRecords(Stream stream)
		{
			using (StreamReader reader = new StreamReader(stream))
			{
				string text;
				while ((text = reader.ReadLine()) != null)
				{
					if (!string.IsNullOrEmpty(text))
					{
						if (text[0] != '$')
							throw new InvalidDataException(ResourceStrings.GetString(466008));

						// For "$AB,1,2*3F" the tail is "*3F", so the text becomes "$AB,1,2",
						// giving Name "AB", Values {"1","2"} and Tag "3F". Without a '*' the tail
						// stays in the last value, and Tag is still the last three characters.
						string tail = text.Substring(text.Length - 3);
						if (tail[0] == '*')
						{
							text = text.Substring(0, text.Length - 3);
						}
						string[] fields = text.Split(',');
						yield return new RouteFileReader.RawRecord
						{
							Name = fields[0].TrimStart('$'),
							Values = fields.Skip(1).ToArray<string>(),
							Tag = tail.TrimStart('*')
						};
					}
				}
			}
		}//end of method

		private static IEnumerable<WayPoint2> ReadWayPoints(Stream stream)
		{
			// Indexed string tables; a record of this kind replaces the contents of one table.
			List<List<string>> tables = new List<List<string>>();
			RouteBuilder builder = new RouteBuilder();
			foreach (RouteFileReader.RawRecord record in
				RouteFileReader.ReadRecords(stream))
			{
				string[] values = record.Values;
				string name = record.Name;
				if (name == ResourceStrings.GetString(466051))
				{
					int tableCount = int.Parse(values[0], CultureInfo.InvariantCulture);
					// The index in the file counts from 1.
					int tableIndex = int.Parse(values[1], CultureInfo.InvariantCulture) - 1;
					// A different table count throws away every earlier table and makes that many
					// empty ones.
					if (tableCount != tables.Count)
					{
						tables = new List<List<string>>(tableCount);
						for (int l = 0; l < tableCount; l++)
						{
							tables.Add(new List<string>());
						}
					}
					List<string> list = tables[tableIndex];
					list.Clear();
					list.AddRange(values.Skip(2));
				}
				else if (name == ResourceStrings.GetString(466062))
				{
					if (values[0] != ResourceStrings.GetString(466082) && values[0] == ResourceStrings.GetString(466089))
					{
						builder.Name = values[1];
						RouteBuilder current = builder;
						RouteLeg2.LegKind legType;
						if (values.Last<string>() == ResourceStrings.GetString(74469))
						{
							legType = RouteLeg2.LegKind.Rhumb;
						}
						else
						{
							legType = RouteLeg2.LegKind.Standard;
						}
						current.LegType = legType;
					}
					// Builds from whatever angles earlier records left in the builder; nothing is
					// emitted until a name and both angles are set.
					WayPoint2 wayPoint = RouteFileReader.BuildWayPoint(builder);
					if (wayPoint != null)
					{
						yield return wayPoint;
					}
				}
				else if (name == ResourceStrings.GetString(466071))
				{
					builder.FromPoint = RouteFileReader.ParseAngle(values, 0);
					builder.ToPoint = RouteFileReader.ParseAngle(values, 2);
				}
			}
			// Flushes the builder state that remains after the last record.
			WayPoint2 lastWayPoint = RouteFileReader.BuildWayPoint(builder);
			if (lastWayPoint != null)
			{
				yield return lastWayPoint;
			}
		}//end of method

		private static WayPoint2 BuildWayPoint(RouteBuilder builder)
		{
			// A missing name or either angle still equal to Angle4.Unset means the data is not
			// complete yet.
			if (builder.Name == null || (Angle4.Equal(builder.FromPoint, Angle4.Unset) || Angle4.Equal(builder.ToPoint, Angle4.Unset)))
			{
				return null;
			}
			return builder.Build(true);
		}//end of method

		private static Angle4 ParseAngle(string[] values, int index)
		{
			string field = values[index];
			int hemisphere = RouteParsing.ParseHemisphere(values[index + 1]);
			// The last six characters are minutes and the rest is degrees: "4807.038" gives 48
			// degrees plus 7.038 arcminutes, which is then multiplied by the integer
			// ParseHemisphere returns.
			string minutes = field.Substring(field.Length - 6);
			string degrees = field.Substring(0, field.Length - 6);
			double minutesValue = RouteParsing.ParseDouble(minutes);
			double degreesValue = RouteParsing.ParseDouble(degrees);
			return Angle4.Multiply((double)hemisphere, Angle4.Add(Angle4.Multiply(degreesValue, Angle4.OneDegree), Angle4.Multiply(minutesValue, Angle4.OneArcminute)));
		}//end of method

		/// <summary>
		/// Every waypoint from the stream goes into one route, wrapped in a single schedule with no
		/// per-waypoint info.
		/// </summary>
		public List<RouteSchedule> ReadRoutes(Stream stream)
		{
			Route4 route = new Route4(RouteFileReader.ReadWayPoints(stream));
			return new List<RouteSchedule>
			{
				new RouteSchedule(route, null)
			};
		}//end of method

		public List<Route5> ParseRecords(Stream stream)
		{
			return (from schedule in this.ReadRoutes(stream)
					select RouteMapper.MapRoute(schedule)).ToList<Route5>();
		}//end of method

		private class RawRecord
		{
			public string Name;

			public string[] Values;

			public string Tag;
		}
	}//end of class

	internal class RouteMapper
	{
		internal static Route5 MapRoute(RouteSchedule schedule)
		{
			Route5 route = new Route5
			{
				Name = schedule.Route.Name
			};
			List<WayPoint2> wayPoints = schedule.Route.WayPoints;
			int count = wayPoints.Count;
			List<WayPoint> wayPointsInfo = schedule.WayPointsInfo;
			int infoCount = wayPointsInfo.Count;
			for (int i = 0; i < count; i++)
			{
				WayPoint2 wayPoint = wayPoints[i];
				// Legs are indexed by their start waypoint, so the final waypoint has no outgoing
				// leg.
				RouteLeg2 leg = ((i != count - 1) ? schedule.Route.RouteLegs[i] : null);
				// The info list may be shorter than the waypoint list; waypoints past its end get
				// null.
				WayPoint info = ((i < infoCount) ? wayPointsInfo[i] : null);
				route.Waypoints.Add(RouteMapper.MapWayPoint(wayPoint, leg, info));
			}
			return route;
		}//end of method

		private static Waypoint4 MapWayPoint(WayPoint2 wayPoint, RouteLeg2 leg, WayPoint info)
		{
			Waypoint4 result = new Waypoint4
			{
				Name = wayPoint.Name,
				Comment = string.Empty,
				Lat = wayPoint.Position.Latitude.Degrees,
				Lon = wayPoint.Position.Longitude.Degrees,
				Leg = new Leg3
				{
					GreatCircle = ((leg == null) ? false : (leg.RouteLegType == RouteLeg2.LegKind.Rhumb)),
					PlannedPortCrossTrack = wayPoint.PortXte,
					PlannedStbdCrossTrack = wayPoint.StbXte,
					PlannedSafeDepth = wayPoint.SafeDepth
				}
			};
			if (info != null)
			{
				result.Eta = info.Timestamp;
				// The ETA counts as fixed only when the info actually carries a timestamp.
				if (result.Eta != null)
				{
					result.EtaFixed = true;
				}
				result.Leg.Speed = info.Kind;
				// Speed counts as fixed only when it is valid and strictly greater than zero.
				if (result.Leg.Speed.IsValid && Angle3.GreaterThan(result.Leg.Speed, Angle3.Zero))
				{
					result.Leg.SpeedFixed = true;
				}
			}
			return result;
		}//end of method
	}//end of class
}
