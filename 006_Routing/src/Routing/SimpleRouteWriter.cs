/*
 * Writes a route as a smaller XML file in a single pass over its waypoints: a root with a fixed
 * attribute, a child carrying the file's name stem, and a waypoint list. That list opens with one
 * element of three 0.1 values and then holds one element per waypoint with id, position and port
 * and starboard cross-track. The two private helpers supply the cross-track values and return 0
 * when the waypoint has no leg or the value is invalid. The document is built in memory and saved
 * once at the end.
 */
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Routing
{
    internal class SimpleRouteWriter : ILogWriter
    {
        public SimpleRouteWriter()
        {
        }

        public void Write(
            Route5 route,
            string fileName)
        {
            XDocument document = new XDocument();
            XElement root = new XElement(
                    XName.Get(ResourceStrings.GetString(112651)),
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(73547)),
                        ResourceStrings.GetString(78664)));
            root.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112666)),
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(112687)),
                        Path.GetFileNameWithoutExtension(fileName)))
                );
            XElement waypointsElement = new XElement(
                XName.Get(ResourceStrings.GetString(105224)));
            // This first child holds three fixed 0.1 values, and its first two attribute names
            // reuse the ids used for the per-waypoint port and starboard cross-track attributes.
            waypointsElement.Add(
                new XElement(
                    XName.Get(ResourceStrings.GetString(112708)),
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(105206)),
                        0.1),
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(105215)),
                        0.1),
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(112725)),
                        0.1))
                );
            foreach (Waypoint4 waypoint in route.Waypoints)
            {
                XElement waypointElement = new XElement(
                    XName.Get(ResourceStrings.GetString(70860)));
                waypointElement.Add(
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(69907)),
                        waypoint.Id)
                    );
                // Latitude and longitude are written as stored, without the ×60 scaling
                // RouteXmlWriter applies.
                waypointElement.Add(
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(150)),
                        waypoint.Lat)
                    );
                waypointElement.Add(
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(157)),
                        waypoint.Lon)
                    );
                // Both helpers fall back to 0, so every waypoint element carries both attributes.
                waypointElement.Add(
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(105206)),
                        GetPortCrossTrack(waypoint))
                    );
                waypointElement.Add(
                    new XAttribute(
                        XName.Get(ResourceStrings.GetString(105215)),
                        GetStarboardCrossTrack(waypoint))
                    );
                waypointsElement.Add(waypointElement);
            }

            root.Add(waypointsElement);
            document.Add(root);
            // Creates the file or overwrites an existing one at that path.
            document.Save(fileName);
        }

        /// <summary>
        /// Returns the planned port cross-track converted with ValueIn, or 0 when Leg is null or
        /// the value is invalid.
        /// </summary>
        private double GetPortCrossTrack(Waypoint4 waypoint)
        {
            if (waypoint.Leg != null)
            {
                if (waypoint.Leg.PlannedPortCrossTrack.IsValid)
                {
                    return waypoint.Leg.PlannedPortCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles);
                }
            }
            return 0;
        }

        /// <summary>
        /// Mirrors GetPortCrossTrack for the starboard value with the same 0 fallback.
        /// </summary>
        private double GetStarboardCrossTrack(Waypoint4 waypoint)
        {
            if (waypoint.Leg != null)
            {
                if (waypoint.Leg.PlannedStbdCrossTrack.IsValid)
                {
                    return waypoint.Leg.PlannedStbdCrossTrack.ValueIn(Length2.LengthUnit.NauticalMiles);
                }
            }
            return 0;
        }
    }
}
