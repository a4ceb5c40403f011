using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Routing
{
	class SectionFileReader : IDocumentReader
	{
		private static readonly char[] TrimChars = {'[', ']'};

		private class Section2
		{
			public int Kind;
			public string[] Lines;
		}

		private static IEnumerable<Section2> ReadSections(Stream a)
		{
			using (var c = new StreamReader(a))
			{
				var d = c.ReadLine();
				
				if(!d.StartsWith("[FORMAT 3.0B"))
				{
					ThrowCorrupt();
				}

				while (!c.EndOfStream)
				{
					// A header such as "[3,2]" loses its brackets and then splits into kind and
					// line count; blank lines between sections are skipped.
					var b = c.ReadLine()?.Trim(TrimChars);

					if (string.IsNullOrEmpty(b))
					{
						continue;
					}

					var e = b.Split(',');
					if (2 != e.Length)
					{
						ThrowCorrupt();
					}
					var kind = int.Parse(e[0], CultureInfo.InvariantCulture);
					var count = int.Parse(e[1], CultureInfo.InvariantCulture);
					// Exactly count lines follow the header; past end of stream they come back
					// null.
					var lines = new string[count];
					for (var index = 0; index < count; index++)
					{
						lines[index] = c.ReadLine();
					}
					yield return new Section2 {Kind = kind, Lines = lines};
				}
			}
		}

		/// <exception cref="InvalidDataException"></exception>
		private static void ThrowCorrupt()
		{
			throw new InvalidDataException("Binary 3.0 file corrupt empty line or station not found");
		}

		public bool Exists(string a)
		{
			if (PathExtensions.GetLowerExtension(a) != ".bin")
			{
				return false;
			}
			return true;
		}

		internal List<RouteSchedule> ParseEntries(Stream a)
		{
			var b = new List<WayPoint2>();
			foreach(var c in ReadSections(a))
			{
				// Only kind-3 sections carry positions; other kinds are still read line by line in
				// ReadSections so the reader stays aligned with the next header.
				if (c.Kind != 3) continue;
				
				// The first two lines of a position section are taken as latitude then longitude,
				// each scaled as a count of radians.
				var e = Angle4.Multiply(Angle4.OneRadian, RouteParsing.ParseDouble(c.Lines[0]));
				var d = Angle4.Multiply(Angle4.OneRadian, RouteParsing.ParseDouble(c.Lines[1]));
				var f = RouteLeg2.LegKind.Geodesic;
				b.Add(new WayPoint2("", "", Coordinate3.FromAngles(e, d), f));
				
			}

			// All waypoints from the file form a single route, so the list always has one entry,
			// even when no position section was found.
			return new List<RouteSchedule>
			{
				new RouteSchedule(new Route4(b), null)
			};
		}

		public List<Route5> ParseRecords(Stream a)
		{
			var schedules = ParseEntries(a);
			return schedules.Select(schedule => RouteMapper.MapRoute(schedule)).ToList();
		}
	}
}
