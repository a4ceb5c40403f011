/*
 * Parses a text format whose first line must begin with a fixed format tag, followed by sections
 * that each start with a bracketed "kind,count" header and then exactly count lines. ReadSections
 * yields the sections lazily, ParseEntries turns every kind-3 section into one geodesic waypoint,
 * and ParseRecords maps the result through RouteMapper.
 */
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

		/// <summary>
		/// Disposing the StreamReader when enumeration ends also closes the caller's stream. Lines
		/// that are blank or only brackets are skipped.
		/// </summary>
		private static IEnumerable<Section2> ReadSections(Stream stream)
		{
			using (var reader = new StreamReader(stream))
			{
				var formatLine = reader.ReadLine();
				
				if(!formatLine.StartsWith("[FORMAT 3.0B"))
				{
					ThrowCorrupt();
				}

				while (!reader.EndOfStream)
				{
					var headerLine = reader.ReadLine()?.Trim(TrimChars);

					if (string.IsNullOrEmpty(headerLine))
					{
						continue;
					}

					var parts = headerLine.Split(',');
					if (2 != parts.Length)
					{
						ThrowCorrupt();
					}
					// For "[3,2]", kind is 3 and the next two lines become the section body.
					var kind = int.Parse(parts[0], CultureInfo.InvariantCulture);
					var count = int.Parse(parts[1], CultureInfo.InvariantCulture);
					var lines = new string[count];
					for (var index = 0; index < count; index++)
					{
						lines[index] = reader.ReadLine();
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

		public bool CanRead(string path)
		{
			if (PathExtensions.GetLowerExtension(path) != ".bin")
			{
				return false;
			}
			return true;
		}

		internal List<RouteSchedule> ParseEntries(Stream stream)
		{
			var wayPoints = new List<WayPoint2>();
			foreach(var section in ReadSections(stream))
			{
				// Other kinds are ignored, but ReadSections has already consumed their lines.
				if (section.Kind != 3) continue;
				
				// The first body line is latitude and the second is longitude, each scaled by one
				// radian.
				var latitude = Angle4.Multiply(Angle4.OneRadian, RouteParsing.ParseDouble(section.Lines[0]));
				var longitude = Angle4.Multiply(Angle4.OneRadian, RouteParsing.ParseDouble(section.Lines[1]));
				var legKind = RouteLeg2.LegKind.Geodesic;
				wayPoints.Add(new WayPoint2("", "", Coordinate3.FromAngles(latitude, longitude), legKind));
				
			}

			// One schedule is returned, even when no waypoints were found.
			return new List<RouteSchedule>
			{
				new RouteSchedule(new Route4(wayPoints), null)
			};
		}

		public List<Route5> ParseRecords(Stream stream)
		{
			var schedules = ParseEntries(stream);
			return schedules.Select(schedule => RouteMapper.MapRoute(schedule)).ToList();
		}
	}
}
