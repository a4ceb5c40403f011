/*
 * Groups routes and exposes their combined bounding box, a test of whether any route's polygon
 * contains a given polygon, and an XML round trip through a Polygons element that holds each
 * route's Polygon element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
namespace Routing;
public class RouteCollection
{
    private GeoBox bounds;
    private readonly Route3[] routes;
    public GeoBox Bounds
    {
        get
        {
            // While the cached box reports invalid, it is rebuilt by unioning every route's Bounds
            // into it, so once the result is valid it is reused.
            if (bounds.IsInvalid)
            {
                foreach (Route3 route in routes)
                {
                    bounds = bounds.Union(route.Bounds);
                }
            }
            return bounds;
        }
    }
    public IEnumerable<Route3> Routes
    {
        get
        {
            return routes;
        }
    }
    public RouteCollection(IEnumerable<Route3> routes)
    {
        this.routes = routes.ToArray();
    }
    public bool ContainsSegment(SphericalPolygon segment)
    {
        // An empty collection returns false.
        return routes.Any((Route3 route) => route.Polygon.Contains(segment));
    }
    public XElement ToXml()
    {
        return new XElement("Polygons", routes.Select((Route3 route) => route.ToXml()));
    }
    public static RouteCollection FromXml(XElement element)
    {
        return new RouteCollection(from polygon in element.Elements("Polygon")
                                   select Route3.Parse(polygon));
    }
}
