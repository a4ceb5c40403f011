/*
 * Exports a route as an XML document whose sections are mostly lists of property elements, each
 * with a name attribute and a value attribute. Write builds a header section whose first property
 * is the output file's base name and whose other properties are fixed. It then adds several empty
 * sections and one element per waypoint. Each waypoint element holds the name, id, formatted
 * latitude and longitude, a leg type from GetLegType, and optional speed and cross-track values.
 * More empty sections follow, and the whole tree is saved to outputPath.
 */
#pragma warning disable 1591

using System.Text;
using System.Windows.Controls;
using System.Xml.Linq;
using System.IO;
using System.Globalization;

namespace Routing
{
    class XmlVoyageExporter : ILogWriter
    {
        public void Write(Route5 route, string outputPath)
        {
            XDocument document = new XDocument();

            XElement root = new XElement(ResourceStrings.GetString(69896));

            XElement header = new XElement(ResourceStrings.GetString(105243));

            // The header's first property records the output file name without its extension; for
            // example, route.xml gives route.
            header.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(11696)), new XAttribute(ResourceStrings.GetString(112958), Path.GetFileNameWithoutExtension(outputPath))));
            header.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114365)), new XAttribute(ResourceStrings.GetString(112958), ResourceStrings.GetString(112424))));
            // These header properties are written with the value 0 whatever the route holds.
            header.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114402)), new XAttribute(ResourceStrings.GetString(112958), 0)));
            header.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114441)), new XAttribute(ResourceStrings.GetString(112958), 0)));
            header.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114480)), new XAttribute(ResourceStrings.GetString(112958), 0)));
            header.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114533)), new XAttribute(ResourceStrings.GetString(112958), 0)));

            root.Add(header);
            // This section and the ones added after the waypoints have no children, and their
            // order under root follows the order of these Add calls.
            root.Add(new XElement(ResourceStrings.GetString(114580)));
            root.Add(new XElement(ResourceStrings.GetString(114597)));

            XElement waypoints = new XElement(ResourceStrings.GetString(105224));
            // Waypoints are written in route order; an empty route still produces the waypoints
            // element, just with no children.
            foreach (Waypoint4 waypoint in route.Waypoints)
            {
                XElement waypointElement = new XElement(ResourceStrings.GetString(70860));

                XElement properties = new XElement(ResourceStrings.GetString(105243));
                properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(11696)), new XAttribute(ResourceStrings.GetString(112958), waypoint.Name)));

                properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114099)), new XAttribute(ResourceStrings.GetString(112958), waypoint.Id)));

                // Latitude and longitude both go through FormatDegreesMinutes, whose flag picks
                // the latitude or longitude hemisphere suffixes.
                properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(37018)), new XAttribute(ResourceStrings.GetString(112958), FormatDegreesMinutes(waypoint.Lat, true))));
                properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(37035)), new XAttribute(ResourceStrings.GetString(112958), FormatDegreesMinutes(waypoint.Lon, false))));

                // GetLegType handles a missing leg itself, so this property is written for every
                // waypoint.
                properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114622)), new XAttribute(ResourceStrings.GetString(112958), GetLegType(waypoint))));

                // Speed is written only when the waypoint has a leg and that leg's speed has a
                // value; otherwise the property is left out rather than written as 0.
                if (waypoint.Leg != null)
                {
                    if (waypoint.Leg.Speed.HasValue)
                    {
                        double speed = waypoint.Leg.Speed.ValueIn(Angle3.AngleUnit.Minutes);
                        properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114639)), new XAttribute(ResourceStrings.GetString(112958), speed)));
                    }
                }

                if (waypoint.Leg != null)
                {
                    if (waypoint.Leg.PlannedPortCrossTrack.HasValue)
                    {
                        // Port cross-track is written in nautical miles only when it is set and
                        // strictly greater than zero, so a zero limit leaves no property.
                        if (Length2.IsGreaterThan(waypoint.Leg.PlannedPortCrossTrack, Length2.Zero))
                        {
                            properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(106823)), new XAttribute(ResourceStrings.GetString(112958), waypoint.Leg.PlannedPortCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles))));
                        }
                    }
                }

                if (waypoint.Leg != null)
                {
                    if (waypoint.Leg.PlannedStbdCrossTrack.HasValue)
                    {
                        // Starboard cross-track follows the same rule as port.
                        if (Length2.IsGreaterThan(waypoint.Leg.PlannedStbdCrossTrack, Length2.Zero))
                        {
                            properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(106840)), new XAttribute(ResourceStrings.GetString(112958), waypoint.Leg.PlannedStbdCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles))));
                        }
                    }
                }

                // Each waypoint ends with three properties fixed at 0.
                properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114646)), new XAttribute(ResourceStrings.GetString(112958), 0)));
                properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114402)), new XAttribute(ResourceStrings.GetString(112958), 0)));
                properties.Add(new XElement(ResourceStrings.GetString(105264), new XAttribute(ResourceStrings.GetString(164), ResourceStrings.GetString(114480)), new XAttribute(ResourceStrings.GetString(112958), 0)));
                waypointElement.Add(properties);

                waypoints.Add(waypointElement);
            }

            root.Add(waypoints);
            root.Add(new XElement(ResourceStrings.GetString(114671)));
            root.Add(new XElement(ResourceStrings.GetString(114696)));
            root.Add(new XElement(ResourceStrings.GetString(114719)));
            root.Add(new XElement(ResourceStrings.GetString(114742)));
            root.Add(new XElement(ResourceStrings.GetString(114761)));
            root.Add(new XElement(ResourceStrings.GetString(114597)));
            root.Add(new XElement(ResourceStrings.GetString(5783)));
            root.Add(new XElement(ResourceStrings.GetString(114798)));
            root.Add(new XElement(ResourceStrings.GetString(114819)));
            root.Add(new XElement(ResourceStrings.GetString(114832)));
            root.Add(new XElement(ResourceStrings.GetString(114861)));

            document.Add(root);
            // XDocument.Save replaces any existing file at outputPath.
            document.Save(outputPath);
        }

        /// <summary>
        /// Splits decimal degrees by truncating toward zero, so -0.25 yields degrees 0 and minutes
        /// -15. The negative branch flips both signs and picks the other suffix, writing 0 and 15
        /// with the negative-hemisphere suffix. Minutes use the invariant culture, so the decimal
        /// separator does not depend on the thread culture.
        /// </summary>
        internal static string FormatDegreesMinutes(double value, bool isLatitude)
        {
            int degrees = (int)value;

            double minutes = (value - degrees) * 60;

            if (value >= 0)
            {
                return string.Format(ResourceStrings.GetString(114880), degrees, minutes.ToString(ResourceStrings.GetString(114165), CultureInfo.InvariantCulture), isLatitude ? ResourceStrings.GetString(109618) : ResourceStrings.GetString(2797));
            }

            return string.Format(ResourceStrings.GetString(114880), -degrees, (-minutes).ToString(ResourceStrings.GetString(114165), CultureInfo.InvariantCulture), isLatitude ? ResourceStrings.GetString(2789) : ResourceStrings.GetString(109621));
        }

        /// <summary>
        /// Returns 1 when the waypoint has no leg or its leg's GreatCircle flag is clear, and 2
        /// only when that flag is set.
        /// </summary>
        private static int GetLegType(Waypoint4 waypoint)
        {
            if (waypoint.Leg == null)
            {
                return 1;
            }

            if (!waypoint.Leg.GreatCircle)
            {
                return 1;
            }

            return 2;
        }
    }
}
