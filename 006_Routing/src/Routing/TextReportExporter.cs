/*
 * Writes a route as a plain-text report: a fixed header block with the waypoint count and route
 * name, then a block of key and value lines for each waypoint. Write streams lines straight to the
 * file, using FormatDegrees for positions, GetLegType for the leg kind and GetCrossTrackLimit for
 * the port and starboard limit lines.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace Routing
{
	internal class TextReportExporter : ILogWriter
	{
		public TextReportExporter()
		{
		}

		public void Write(Route5 route, string fileName)
		{
			// new StreamWriter(path) creates or overwrites the file. The using block flushes and
			// closes it even if a later line throws.
			using (StreamWriter writer = new StreamWriter(fileName))
			{
				writer.WriteLine(ResourceStrings.GetString(113449));
				writer.WriteLine(string.Format(ResourceStrings.GetString(113466), route.Waypoints.Count));
				// The route name is the file name without its folder or extension.
				writer.WriteLine(ResourceStrings.GetString(113493) + Path.GetFileNameWithoutExtension(fileName));
				writer.WriteLine(ResourceStrings.GetString(113512));
				writer.WriteLine(ResourceStrings.GetString(113533));
				writer.WriteLine(ResourceStrings.GetString(113544));
				writer.WriteLine(ResourceStrings.GetString(113555));
				// Waypoint blocks are numbered from 1.
				int index = 1;
				foreach (Waypoint4 waypoint in route.Waypoints)
				{
					writer.WriteLine(string.Format(ResourceStrings.GetString(113568), index));
					writer.WriteLine(ResourceStrings.GetString(113595) + waypoint.Name);
					writer.WriteLine(ResourceStrings.GetString(113612) + FormatDegrees(waypoint.Lat));
					writer.WriteLine(ResourceStrings.GetString(113621) + FormatDegrees(waypoint.Lon));
					writer.WriteLine(ResourceStrings.GetString(113630));
					writer.WriteLine(ResourceStrings.GetString(113643));
					writer.WriteLine(ResourceStrings.GetString(113664));
					writer.WriteLine(ResourceStrings.GetString(113685));
					writer.WriteLine(ResourceStrings.GetString(113706));
					// The port and starboard lines both print GetCrossTrackLimit, so they always
					// show the same value, formatted with invariant culture.
					StreamWriter portWriter = writer;
					string portKey = ResourceStrings.GetString(113729);
					double crossTrack = GetCrossTrackLimit(waypoint);
					portWriter.WriteLine(portKey + crossTrack.ToString(CultureInfo.InvariantCulture));
					writer.WriteLine(GetLegType(waypoint));
					StreamWriter starboardWriter = writer;
					string starboardKey = ResourceStrings.GetString(113752);
					crossTrack = GetCrossTrackLimit(waypoint);
					starboardWriter.WriteLine(starboardKey + crossTrack.ToString(CultureInfo.InvariantCulture));
					writer.WriteLine(ResourceStrings.GetString(113777));
					writer.WriteLine(ResourceStrings.GetString(113800));
					writer.WriteLine(ResourceStrings.GetString(113825));
					writer.WriteLine(ResourceStrings.GetString(113844));
					writer.WriteLine(ResourceStrings.GetString(113867));
					writer.WriteLine(ResourceStrings.GetString(113884));
					writer.WriteLine(ResourceStrings.GetString(113905));
					index++;
				}
			}
		}

		/// <summary>
		/// Returns the smaller of the planned starboard and port cross-track distances in meters.
		/// It returns 0 when the waypoint has no leg or either distance is missing. Example: port
		/// 50 m and starboard 30 m give 30.
		/// </summary>
		private double GetCrossTrackLimit(Waypoint4 waypoint)
		{
			if ((waypoint.Leg == null))
			{
				return (0);
			}
			if ((!waypoint.Leg.PlannedPortCrossTrack.HasValue || !waypoint.Leg.PlannedStbdCrossTrack.HasValue))
			{
				return (0);
			}
			return (Math.Min(waypoint.Leg.PlannedStbdCrossTrack.Meters, waypoint.Leg.PlannedPortCrossTrack.Meters));
		}

		/// <summary>
		/// No leg and a non-great-circle leg produce the same text. Only a great-circle leg
		/// produces the other.
		/// </summary>
		private static string GetLegType(Waypoint4 waypoint)
		{
			if ((waypoint.Leg == null))
			{
				return (ResourceStrings.GetString(113914));
			}
			if (!waypoint.Leg.GreatCircle)
			{
				return (ResourceStrings.GetString(113914));
			}
			return (ResourceStrings.GetString(113935));
		}

		/// <summary>
		/// Formats the same way as the XML exporter: the value goes through Angle4 and is printed
		/// with invariant culture.
		/// </summary>
		private static string FormatDegrees(double value)
		{
			double degrees = Angle4.FromDegrees(value).Degrees;
			return degrees.ToString(CultureInfo.InvariantCulture);
		}
	}
}
