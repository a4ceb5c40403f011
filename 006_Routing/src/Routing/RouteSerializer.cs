/*
 * Turns a Route5 into XML: a route element holding a waypointlist named by the route, then one
 * waypoint element per waypoint with name, lat and lon.
 */
using System.Xml.Linq;

namespace Routing
{
    class RouteSerializer
    {
        public static XElement Serialize(Route5 route)
        {
            var xRoute = new XElement("route",
                    new XElement("waypointlist", new XAttribute("routetype", route.Name)
                )
            );

            foreach(var point in route.Waypoints)
            {
                var xPoint = new XElement("waypoint",
                    new XAttribute("name", point.Name),
                    new XAttribute("lat", point.Lat),
                    new XAttribute("lon", point.Lon));
                // Only waypoints with a leg get a speed, taken from the leg's GreatCircle value.
                if(point.Leg != null)
                {
                    xPoint.Add(new XAttribute("speed", point.Leg.GreatCircle));
                }
                xRoute.Add(xPoint);
            }

            return xRoute;
        }
    }
}
