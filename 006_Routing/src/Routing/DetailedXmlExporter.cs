/*
 * Writes a route to an XML file with one routePosition element per waypoint, in waypoint order.
 * Each element carries the name, normalized latitude and longitude, an empty eta, a position type,
 * a cross-track distance and a speed. XDocument.Save replaces any existing file at the path.
 */
using System;
using System.Xml.Linq;
using System.IO;
using Zalvedor.RouteFormats;

namespace Routing
{
    class DetailedXmlExporter : ILogWriter
    {
        public DetailedXmlExporter()
        {
        }

        public void Write(Route5 route, string path)
        {
            XDocument xDocument = new XDocument();
            // Only the root element gets this namespace, so the children built from plain strings
            // are in no namespace and LINQ to XML writes them with an empty default namespace.
            XElement routeElement = new XElement(XNamespace.Get("http://raytheon.com/XVoyage/Route") + "route");
            routeElement.Add(new XElement("name", Path.GetFileNameWithoutExtension(path)));
            foreach (var current in route.Waypoints)
            {
                // Stays 0.0 when the waypoint has no leg or the leg's speed is unset.
                double speed = 0.0;
                if (current.Leg != null && current.Leg.Speed.IsSet)
                {
                    speed = current.Leg.Speed.ValueIn(Angle3.AngleUnit.Minutes);
                }
                XElement positionElement = new XElement("routePosition", new XElement("name", current.Name), new XElement("latitude", NormalizeAngle(current.Lat)), new XElement("longitude", NormalizeAngle(current.Lon)), new XElement("eta"), new XElement("routepositionType", GetPositionType(current)));
                double crossTrack = 0.0;
                if (current.Leg != null)
                {
                    // The larger of the port and starboard values is written as one figure, e.g.
                    // port 0.1 and starboard 0.25 give 0.25; without a leg it stays 0.0.
                    crossTrack = Math.Max(current.Leg.PlannedPortCrossTrack.Value, current.Leg.PlannedStbdCrossTrack.Value);
                }
                positionElement.Add(new XElement("crossTrackErrorDistance", crossTrack));
                positionElement.Add(new XElement("speed", speed));
                routeElement.Add(positionElement);
            }
            xDocument.Add(routeElement);
            xDocument.Save(path);
        }

        /// <summary>
        /// Returns 2 only when the waypoint's leg is great circle; a missing leg or a rhumb leg
        /// gives 1.
        /// </summary>
        private static int GetPositionType(Waypoint4 waypoint)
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

        private static double NormalizeAngle(double degrees)
        {
            return Angle4.FromDegrees(degrees).Normalized;
        }
    }
}
