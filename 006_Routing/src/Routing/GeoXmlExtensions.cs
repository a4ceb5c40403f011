/*
 * Converts between SphericalPolygon and a small XML form. The form is a "polygon" element holding
 * one "exterior" element, whose text is space-separated "a,b" degree pairs that are parsed and
 * written with the invariant culture.
 */
using System;
using System.IO.Compression;
using System.Xml.Linq;
using System.Linq;
using System.Windows;
using Ionic.Zip;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Globalization;
using System.Xml.Schema;

namespace Routing {
    internal static class GeoXmlExtensions {
        public static SphericalPolygon ToLatLonPath(this XElement element) {
            // A missing exterior element makes Element return null and throws. Empty text or a
            // double space yields an empty token, which double.Parse rejects.
            return new SphericalPolygon(element.Element("exterior").Value.Split(' ').Select(point => {
                double[] values = point.Split(',').Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                return Coordinate3.FromAngles(values[0], values[1], Severity2.None);
            }).ToList());
        }

        public static XElement ToXElement(this SphericalPolygon polygon) {
            var points = polygon.Vertices;
            // Each vertex is written as latitude then longitude, for example "10.5,20 11,21".
            var ertst = string.Join(@" ", points.Select(point => point.Latitude.Degrees.ToString(CultureInfo.InvariantCulture) + "," + point.Longitude.Degrees.ToString(CultureInfo.InvariantCulture)));
            return new XElement("polygon", new XElement("exterior", ertst));
        }
    }
}
