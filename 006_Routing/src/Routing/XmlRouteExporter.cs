/*
 * Writes a route as XML with one waypoint element per route waypoint, in order. Each element
 * carries the latitude and longitude exactly as stored, with no normalization, plus a segment type
 * and an empty waypointEta.
 */
using System.Xml.Linq;
using System.IO;
using Zalvedor.RouteFormats;

namespace Routing
{
    class XmlRouteExporter : ILogWriter
    {
        public XmlRouteExporter()
        {
        }

        public void Write(Route5 route, string path)
        {
            XDocument xDocument = new XDocument();
            XNamespace xmlns = XNamespace.Get("http://cargotec.fi/rapsodi/T2Routeplan/V1.0");
            XElement xElement = new XElement(xmlns + "route", new XAttribute("routeName", Path.GetFileNameWithoutExtension(path)));

            // The waypoints and waypointEta elements are created without the namespace, so they
            // sit in no namespace while route and waypoint use it.
            XElement xElement3 = new XElement("waypoints");
            foreach (var current in route.Waypoints)
            {
                XElement pp = new XElement(xmlns + "waypoint", new XAttribute("plannedLatitude", current.Lat), new XAttribute("plannedLongitude", current.Lon), new XAttribute("segmentType", GetSegmentType(current)));
                pp.Add(new XElement("waypointEta"));
                xElement3.Add(pp);
            }

            xElement.Add(xElement3);
            xDocument.Add(xElement);
            xDocument.Save(path);
        }

        /// <summary>
        /// Only a great-circle leg gives "OrthodromeRaw"; a missing leg or a rhumb leg gives
        /// "RumblineRaw", spelled as the code writes it.
        /// </summary>
        private static string GetSegmentType(Waypoint4 waypoint)
        {
            if (waypoint.Leg == null)
            {
                return "RumblineRaw";
            }
            if (!waypoint.Leg.GreatCircle)
            {
                return "RumblineRaw";
            }
            return "OrthodromeRaw";
        }
    }

}
