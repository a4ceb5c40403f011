using System.Globalization;
using System.IO;
using System.Text;

namespace Routing
{
    /// <summary>
    /// Writes a route as the sectioned key text that RecordParser reads back: the signature line
    /// the reader checks, then one section per waypoint of "key: value" lines (name, position,
    /// cross-track limit in nautical miles, leg kind, speed, ETA), each closed by a blank line.
    /// </summary>
    internal class DetailedReportWriter : ILogWriter
    {
        public void Write(Route5 route, string path)
        {
            var sb = new StringBuilder();
            // RecordParser accepts a file only when its first eight bytes are this text in UTF-8.
            sb.AppendLine("Chart sy");
            foreach (var w in route.Waypoints)
            {
                sb.AppendLine();
                AppendField(sb, 107145, "\"" + w.Name + "\"");
                AppendField(sb, 37018, w.Lat.ToString(CultureInfo.InvariantCulture));
                AppendField(sb, 37035, w.Lon.ToString(CultureInfo.InvariantCulture));
                if (w.Leg != null)
                {
                    if (w.Leg.PlannedPortCrossTrack.IsValid)
                    {
                        AppendField(sb, 114252, w.Leg.PlannedPortCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles).ToString(CultureInfo.InvariantCulture));
                    }
                    AppendField(sb, 465908, w.Leg.GreatCircle ? ResourceStrings.GetString(368644) : string.Empty);
                    if (w.Leg.Speed.IsValid)
                    {
                        AppendField(sb, 114639, w.Leg.Speed.ValueIn(Angle3.AngleUnit.Degrees).ToString(CultureInfo.InvariantCulture));
                    }
                }
                if (w.Eta.HasValue)
                {
                    AppendField(sb, 105711, w.Eta.Value.ToString("s", CultureInfo.InvariantCulture));
                }
            }
            // The reader closes a section only at a blank line, so the last one needs it too.
            sb.AppendLine();
            File.WriteAllText(path, sb.ToString());
        }

        private static void AppendField(StringBuilder sb, int key, string value)
        {
            sb.Append(ResourceStrings.GetString(key)).Append(": ").AppendLine(value);
        }
    }
}
