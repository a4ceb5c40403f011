/*
 * Loads the whole document into memory and returns one route schedule for each route element under
 * a single container element of the root. Each route takes its waypoints and leg kinds from a
 * points element inside one of two alternative children. A parallel list of timings is built from
 * the same waypoint elements by adding each one's offset in seconds to the route's start date.
 * ParseRecords then maps every schedule with RouteMapper.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    /*
        Whole-document route reader
        - reads every route with its waypoints and leg types
        - computes each waypoint's time from the route's start date and an offset in seconds
    */

    internal class XDocumentImporter : IDocumentReader
    {
        /// <summary>
        /// GetExtension keeps the leading dot, and the comparison ignores case.
        /// </summary>
        public bool CanRead(string fileName) => Path.GetExtension(fileName).Equals(ResourceStrings.GetString(103983), StringComparison.InvariantCultureIgnoreCase);

        public List<Route5> ParseRecords(Stream contents)
        {
            List<RouteSchedule> schedules = ReadTracks(contents);

            return schedules.Select(s => RouteMapper.MapRoute(s)).ToList();
        }

        internal List<RouteSchedule> ReadTracks(Stream contents)
        {
            XElement root = XmlExtensions.CloneElement(XDocument.Load(contents).Root);

            // A missing container element makes Element return null, so the chained call throws.
            return root.Element(ResourceStrings.GetString(104746))
                .Elements(ResourceStrings.GetString(104761))
                .Select(ParseRoute)
                .ToList();
        }

        private RouteSchedule ParseRoute(XElement node)
        {
            XElement configNode = node.Element(ResourceStrings.GetString(104776));
            XElement pointsNode;
            if (configNode != null)
            {
                pointsNode = configNode.Element(ResourceStrings.GetString(4596));
                return ParseRoute(node, pointsNode);
            }

            // This child is used only when the first one is absent; if it is missing as well, the
            // next line throws.
            XElement fallbackNode = node.Element(ResourceStrings.GetString(3748));
            pointsNode = fallbackNode.Element(ResourceStrings.GetString(4596));
            return ParseRoute(node, pointsNode);
        }

        private RouteSchedule ParseRoute(XElement node, XElement pointsNode)
        {
            IEnumerable<XElement> source = pointsNode.Elements(ResourceStrings.GetString(104789));
            Route4 route = new Route4(source.Select(ParseWayPoint));

            XAttribute nameAttr = node.Attribute(ResourceStrings.GetString(11696));
            if (nameAttr != null)
            {
                route.Name = nameAttr.Value;
            }

            // The start element is required; without it, reading Value throws.
            DateTime start = ParseDate(node.Element(ResourceStrings.GetString(104806)).Value);

            // The timings come from the same elements in the same order, so the timing at each
            // index belongs to the waypoint at that index.
            List<WayPoint> timings = source.Select(x => ParseTiming(x, start)).ToList();

            return new RouteSchedule(route, timings);
        }

        private DateTime ParseDate(string text)
        {
            // AssumeUniversal reads text without a zone as UTC but returns local time, so
            // ToUniversalTime turns the result back into a UTC value.
            return DateTime.ParseExact(text, ResourceStrings.GetString(104839), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
        }

        private WayPoint2 ParseWayPoint(XElement node)
        {
            string name = node.Attribute(ResourceStrings.GetString(11696)).Value;
            // The explicit casts throw when the element is missing or its text is not a valid
            // number.
            double latitude = (double)node.Element(ResourceStrings.GetString(37018));
            double longitude = (double)node.Element(ResourceStrings.GetString(37035));
            // Leg type may be absent here; a missing element gives a geodesic leg.
            string legType = (string)node.Element(ResourceStrings.GetString(104878));

            return new WayPoint2(name, string.Empty, Coordinate3.FromAngles(latitude, longitude, Severity2.None), GetLegKind(legType));
        }

        private RouteLeg2.LegKind GetLegKind(string from)
        {
            // This is a case-sensitive substring match, so any value containing the text gives
            // Rhumb.
            if (from != null && from.Contains(ResourceStrings.GetString(74469)))
            {
                return RouteLeg2.LegKind.Rhumb;
            }
            return RouteLeg2.LegKind.Geodesic;
        }

        private WayPoint ParseTiming(XElement node, DateTime start)
        {
            int seconds = (int)node.Element(ResourceStrings.GetString(104893));
            // For example, a start of 08:00:00 and an offset of 90 give 08:01:30.
            DateTime time = start + TimeSpan.FromSeconds(seconds);

            return new WayPoint { Timestamp = time };
        }
    }
}
