/*
 * Holds a shape as lists of geographic points, where the first list is the outline and any later
 * lists are inner segments. It converts the shape to and from a text format of space-separated
 * "latitude,longitude" pairs, wrapped in Polygon and Polyline XML elements. Parse and FromStrings
 * turn that text into GeoPoints and pass them to the list-of-lists constructor, and ToXml writes
 * the same order back. Bounds and Polygon are derived from the outline only, and Polygon is built
 * on first access and then cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
namespace Routing;
public class Route3
{
    /// <summary>
    /// The constructor copies each polyline into its own list, and index 0 is the outline. With no
    /// polylines at all, Outline, and so Bounds and Polygon, throw from First.
    /// </summary>
    private List<List<GeoPoint>> segments;
    private SphericalPolygon polygon;
    public IList<GeoPoint> Outline
    {
        get
        {
            return this.segments.First();
        }
    }
    public IEnumerable<IList<GeoPoint>> InnerSegments
    {
        get
        {
            return this.segments.Skip(1);
        }
    }
    public SphericalPolygon Polygon
    {
        get
        {
            // Inner segments play no part in this polygon.
            return this.polygon ?? (this.polygon = new SphericalPolygon(Outline.Select(point => point.ToCoordinate3()).ToList()));
        }
    }
    public GeoBox Bounds
    {
        get
        {
            if (!Outline.Any())
            {
                return GeoBox.Invalid();
            }
            GeoPoint point = Outline[0];
            int maxLatitude = point.EncodedLatitude;
            int minLatitude = maxLatitude;
            point = Outline[0];
            int maxLongitude = point.EncodedLongitude;
            int minLongitude = maxLongitude;
            // The loop starts at 1 because point 0 already seeds all four extremes; for example,
            // encoded latitudes 5, 2 and 9 give a max of 9 and a min of 2.
            for (int i = 1; i < Outline.Count; i++)
            {
                point = Outline[i];
                maxLatitude = Math.Max(maxLatitude, point.EncodedLatitude);
                minLatitude = Math.Min(minLatitude, point.EncodedLatitude);
                maxLongitude = Math.Max(maxLongitude, point.EncodedLongitude);
                minLongitude = Math.Min(minLongitude, point.EncodedLongitude);
            }
            return GeoBox.FromBounds(maxLatitude, minLatitude, maxLongitude, minLongitude);
        }
    }
    public static Route3 FromStrings(IEnumerable<string> polylines)
    {
        IEnumerable<IEnumerable<GeoPoint>> points = polylines.Select(delegate (string polyline)
        {
            char[] spaceSeparators = new char[1] { ' ' };
            IEnumerable<GeoPoint> enumerable = polyline.Split(spaceSeparators).Select(delegate (string coordinate)
            {
                char[] commaSeparators = new char[1] { ',' };
                // Each token is parsed in invariant culture, so "1.5,2" gives 1.5 and 2. Values
                // after the second are ignored, a token with fewer than two values throws, and the
                // empty tokens left by doubled spaces fail to parse.
                double[] values = coordinate.Split(commaSeparators).Select((string value) => double.Parse(value, CultureInfo.InvariantCulture))
                    .ToArray();
                return new GeoPoint(values[0], values[1], Severity2.None);
            });
            return enumerable;
        });
        return new Route3(points);
    }
    public static Route3 Parse(string xml)
    {
        return Parse(XElement.Parse(xml));
    }
    public Route3(IEnumerable<GeoPoint> polygon)
        : this(new IEnumerable<GeoPoint>[1] { polygon })
    {
    }
    public Route3(IEnumerable<IEnumerable<GeoPoint>> polylines)
    {
        this.segments = polylines.Select((IEnumerable<GeoPoint> polyline) => polyline.ToList()).ToList();
    }
    public XElement ToXml()
    {
        return new XElement("Polygon", this.segments.Select((List<GeoPoint> polyline) => new XElement("Polyline", string.Join(" ", polyline.Select((GeoPoint point) => string.Format(CultureInfo.InvariantCulture, "{0},{1}", point.Latitude, point.Longitude))))));
    }
    public static Route3 Parse(XElement element)
    {
        // Every Polyline element is read in order. The first is the outline and any others are
        // inner segments, matching what ToXml writes.
        return FromStrings(element.Elements("Polyline").Select((XElement polyline) => polyline.Value).ToList());
    }
}
