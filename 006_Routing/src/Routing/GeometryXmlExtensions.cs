/*
 * Reads and writes a polygon as XML: a G child holds space-separated comma pairs of
 * invariant-culture numbers, and writing wraps G in a GL element, so reading expects that GL-level
 * element.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using GeolibWrapper;
using System.Globalization;

namespace Routing
{
    static class GeometryXmlExtensions
    {
        public static Polygon2 ToPositionCollection(this XElement element)
        {
            string[] positions = element.Element("G").Value.Split(' ');
            // Each pair is split and parsed once per index, so a pair with fewer than two parts
            // throws and any extra parts are ignored.
            return new Polygon2(positions.Select(position => GeoCoordinate.Create2(position.Split(',').Select(part => double.Parse(part, CultureInfo.InvariantCulture)).ToArray()[0], position.Split(',').Select(part => double.Parse(part, CultureInfo.InvariantCulture)).ToArray()[1], Phase2.Degrees)).ToList());
        }
        public static XElement ToXElement(this Polygon2 polygon)
        {
            // Invariant formatting keeps a dot as the decimal separator, matching the invariant
            // parsing on read.
            string text = string.Join(" ", polygon.Vertices.Select(position => position.RawLongitude.Value.ToString(NumberFormatInfo.InvariantInfo) + "," + position.Latitude.Value.ToString(NumberFormatInfo.InvariantInfo)));
            return new XElement("GL", new XElement("G", text));
        }
    }
}
