using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Routing
{
    /// <summary>
    /// Writes a route as NMEA 0183 sentences in the form RouteFileReader reads back: for each
    /// waypoint a position sentence (latitude and longitude as degrees and minutes with their
    /// hemisphere letters) followed by a name sentence, whose last field marks a great circle leg.
    /// </summary>
    internal class CoordinateListWriter : ILogWriter
    {
        public void Write(Route5 route, string path)
        {
            var sb = new StringBuilder();
            foreach (var w in route.Waypoints)
            {
                sb.Append('$').Append(ResourceStrings.GetString(466071)).Append(',')
                    .Append(FormatAngle(w.Lat, 2)).Append(',').Append(w.Lat < 0.0 ? 'S' : 'N').Append(',')
                    .Append(FormatAngle(w.Lon, 3)).Append(',').Append(w.Lon < 0.0 ? 'W' : 'E').AppendLine();
                // The reader takes the leg kind from the last field: the marker gives LegKind.Rhumb,
                // which RouteMapper makes a great circle leg; anything else a rhumb line leg.
                var greatCircle = w.Leg != null && w.Leg.GreatCircle;
                sb.Append('$').Append(ResourceStrings.GetString(466062)).Append(',')
                    .Append(ResourceStrings.GetString(466089)).Append(',')
                    .Append(w.Name).Append(',')
                    .Append(greatCircle ? ResourceStrings.GetString(74469) : string.Empty).AppendLine();
            }
            File.WriteAllText(path, sb.ToString());
        }

        /// <summary>
        /// Degrees padded to the given digits, then minutes as six characters, e.g. 52.5 with two
        /// degree digits gives "5230.000".
        /// </summary>
        private static string FormatAngle(double value, int degreeDigits)
        {
            var abs = Math.Abs(value);
            var degrees = (int)abs;
            var minutes = Math.Round((abs - degrees) * 60.0, 3);
            if (minutes >= 60.0)
            {
                degrees++;
                minutes = 0.0;
            }
            return degrees.ToString(new string('0', degreeDigits), CultureInfo.InvariantCulture)
                + minutes.ToString("00.000", CultureInfo.InvariantCulture);
        }
    }
}
