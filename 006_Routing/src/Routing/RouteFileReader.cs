using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Routing
{
	internal class RouteFileReader : IDocumentReader
	{
		public bool Exists(string a)
		{
			if (PathExtensions.GetLowerExtension(a) != ResourceStrings.GetString(39047))
			{
				return false;
			}
			return true;
		}

		private static IEnumerable<RouteFileReader.RawRecord> ReadRecords(Stream a)
		{
			using (StreamReader reader = new StreamReader(a))
			{
				string text;
				while ((text = reader.ReadLine()) != null)
				{
					if (!string.IsNullOrEmpty(text))
					{
						if (text[0] != '$')
							throw new InvalidDataException(ResourceStrings.GetString(466008));

						// Assumes at least three characters per line; a shorter non-empty line
						// makes Substring throw ArgumentOutOfRangeException.
						string c = text.Substring(text.Length - 3);
						// A trailing checksum is exactly '*' plus two characters; it is stripped
						// before splitting so it never lands in the last field.
						if (c[0] == '*')
						{
							text = text.Substring(0, text.Length - 3);
						}
						string[] array = text.Split(',');
						// Records are yielded lazily, so the stream stays open until the caller
						// finishes enumerating.
						yield return new RouteFileReader.RawRecord
						{
							Name = array[0].TrimStart('$'),
							Values = array.Skip(1).ToArray<string>(),
							Tag = c.TrimStart('*')
						};
					}
				}
			}
		}//end of method

		private static IEnumerable<WayPoint2> ReadWayPoints(Stream a)
		{
			List<List<string>> tables = new List<List<string>>();
			RouteBuilder builder = new RouteBuilder();
			foreach (RouteFileReader.RawRecord record in
				RouteFileReader.ReadRecords(a))
			{
				string[] c = record.Values;
				string name = record.Name;
				if (name == ResourceStrings.GetString(466051))
				{
					int i = int.Parse(c[0], CultureInfo.InvariantCulture);
					int j = int.Parse(c[1], CultureInfo.InvariantCulture) - 1;
					// The first field gives the total count of table slots; when it changes, all
					// slots are rebuilt, dropping earlier contents.
					if (i != tables.Count)
					{
						tables = new List<List<string>>(i);
						for (int l = 0; l < i; l++)
						{
							tables.Add(new List<string>());
						}
					}
					// The second field is one-based, so "1" selects slot 0; an index outside the
					// slot count throws.
					List<string> list = tables[j];
					list.Clear();
					list.AddRange(c.Skip(2));
				}
				else if (name == ResourceStrings.GetString(466062))
				{
					// The first comparison adds nothing, because the second already requires the
					// value to equal a different string.
					if (c[0] != ResourceStrings.GetString(466082) && c[0] == ResourceStrings.GetString(466089))
					{
						builder.Name = c[1];
						RouteBuilder current = builder;
						RouteLeg2.LegKind legType;
						if (c.Last<string>() == ResourceStrings.GetString(74469))
						{
							legType = RouteLeg2.LegKind.Rhumb;
						}
						else
						{
							legType = RouteLeg2.LegKind.Standard;
						}
						current.LegType = legType;
					}
					// The builder keeps the last name and both angles, so each record of this kind
					// may emit a waypoint from values set by earlier records.
					WayPoint2 wayPoint = RouteFileReader.BuildWayPoint(builder);
					if (wayPoint != null)
					{
						yield return wayPoint;
					}
				}
				else if (name == ResourceStrings.GetString(466071))
				{
					builder.FromPoint = RouteFileReader.ParseAngle(c, 0);
					builder.ToPoint = RouteFileReader.ParseAngle(c, 2);
				}
			}
			// Emits one final waypoint from whatever the builder holds after the last record.
			WayPoint2 lastWayPoint = RouteFileReader.BuildWayPoint(builder);
			if (lastWayPoint != null)
			{
				yield return lastWayPoint;
			}
		}//end of method

		private static WayPoint2 BuildWayPoint(RouteBuilder a)
		{
			// A waypoint needs a name and both angles set; otherwise nothing is produced.
			if (a.Name == null || (Angle4.Equal(a.FromPoint, Angle4.Unset) || Angle4.Equal(a.ToPoint, Angle4.Unset)))
			{
				return null;
			}
			return a.Build(true);
		}//end of method

		private static Angle4 ParseAngle(string[] a, int b)
		{
			string c = a[b];
			int i = RouteParsing.ParseHemisphere(a[b + 1]);
			// The last six characters are minutes and the rest are degrees, e.g. "5230.500" gives
			// 52 degrees plus 30.500 arcminutes.
			string minutes = c.Substring(c.Length - 6);
			string degrees = c.Substring(0, c.Length - 6);
			double d = RouteParsing.ParseDouble(minutes);
			double e = RouteParsing.ParseDouble(degrees);
			// The hemisphere value sets the sign of the whole angle.
			return Angle4.Multiply((double)i, Angle4.Add(Angle4.Multiply(e, Angle4.OneDegree), Angle4.Multiply(d, Angle4.OneArcminute)));
		}//end of method

		public List<RouteSchedule> ReadRoutes(Stream a)
		{
			Route4 b = new Route4(RouteFileReader.ReadWayPoints(a));
			return new List<RouteSchedule>
			{
				new RouteSchedule(b, null)
			};
		}//end of method

		public List<Route5> ParseRecords(Stream a)
		{
			return (from schedule in this.ReadRoutes(a)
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
		internal static Route5 MapRoute(RouteSchedule a)
		{
			Route5 b = new Route5
			{
				Name = a.Route.Name
			};
			List<WayPoint2> wayPoints = a.Route.WayPoints;
			int count = wayPoints.Count;
			List<WayPoint> wayPointsInfo = a.WayPointsInfo;
			int num = wayPointsInfo.Count;
			for (int i = 0; i < count; i++)
			{
				WayPoint2 wayPoint = wayPoints[i];
				// The final waypoint has no outgoing leg.
				RouteLeg2 leg = ((i != count - 1) ? a.Route.RouteLegs[i] : null);
				// Waypoint info may hold fewer entries than the route; missing entries give null.
				WayPoint info = ((i < num) ? wayPointsInfo[i] : null);
				b.Waypoints.Add(RouteMapper.MapWayPoint(wayPoint, leg, info));
			}
			return b;
		}//end of method

		private static Waypoint4 MapWayPoint(WayPoint2 a, RouteLeg2 b, WayPoint c)
		{
			Waypoint4 m = new Waypoint4
			{
				Name = a.Name,
				Comment = string.Empty,
				Lat = a.Position.Latitude.Degrees,
				Lon = a.Position.Longitude.Degrees,
				Leg = new Leg3
				{
					GreatCircle = ((b == null) ? false : (b.RouteLegType == RouteLeg2.LegKind.Rhumb)),
					PlannedPortCrossTrack = a.PortXte,
					PlannedStbdCrossTrack = a.StbXte,
					PlannedSafeDepth = a.SafeDepth
				}
			};
			if (c != null)
			{
				m.Eta = c.Timestamp;
				if (m.Eta != null)
				{
					m.EtaFixed = true;
				}
				m.Leg.Speed = c.Kind;
				// A speed marks the leg as fixed only when it is valid and greater than zero.
				if (m.Leg.Speed.IsValid && Angle3.GreaterThan(m.Leg.Speed, Angle3.Zero))
				{
					m.Leg.SpeedFixed = true;
				}
			}
			return m;
		}//end of method
	}//end of class
}
