using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Routing
{
    /// <summary>
    /// Writes a route as the bracketed key text that GpsTrackReader reads back: one entry per
    /// waypoint with its quoted name, its position as signed degrees, minutes and seconds, the
    /// cross-track limit in meters and the leg kind, each entry closed by a blank line.
    /// </summary>
    internal class TextReportWriter : ILogWriter
    {
        public void Write(Route5 route, string path)
        {
            var sb = new StringBuilder();
            foreach (var w in route.Waypoints)
            {
                sb.AppendLine("[Fuel] \"" + w.Name + "\"");
                sb.AppendLine("[-ID] " + FormatAngle(w.Lat, 2) + " " + FormatAngle(w.Lon, 3));
                // The reader applies the one value to both sides, so the port limit is written.
                if (w.Leg != null && w.Leg.PlannedPortCrossTrack.IsValid)
                {
                    sb.AppendLine("[PortFuel] " + w.Leg.PlannedPortCrossTrack.Meters.ToString(CultureInfo.InvariantCulture));
                }
                // "mt" reads back as LegKind.Geodesic, which RouteMapper makes a rhumb line leg; any
                // other value reads back as a great circle leg.
                sb.AppendLine("[MassUnits] " + (w.Leg != null && w.Leg.GreatCircle ? "gc" : "mt"));
                sb.AppendLine();
            }
            File.WriteAllText(path, sb.ToString());
        }

        /// <summary>
        /// Degrees padded to the given digits, two minute digits, then seconds, with a leading '-'
        /// for south or west; e.g. -12.504167 with two degree digits gives "-123015.00".
        /// </summary>
        private static string FormatAngle(double value, int degreeDigits)
        {
            var totalSeconds = Math.Round(Math.Abs(value) * 3600.0, 2);
            var degrees = (int)(totalSeconds / 3600.0);
            var minutes = (int)((totalSeconds - degrees * 3600.0) / 60.0);
            var seconds = totalSeconds - degrees * 3600.0 - minutes * 60.0;
            return (value < 0.0 ? "-" : "")
                + degrees.ToString(new string('0', degreeDigits), CultureInfo.InvariantCulture)
                + minutes.ToString("00", CultureInfo.InvariantCulture)
                + seconds.ToString("00.00", CultureInfo.InvariantCulture);
        }
    }
}
