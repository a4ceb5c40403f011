/*
 * Reads a route document forward-only with XmlReader and turns it into one route schedule without
 * timings. ReadWayPoints keeps one builder for default leg values and a second working builder.
 * Each default element updates the defaults and resets the working builder to them. Each waypoint
 * element is applied to the working builder, which is then built into a waypoint. ParseRecords is
 * the entry point: ReadTracks wraps the lazily produced waypoints in one route, and RouteMapper
 * maps it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Routing
{
    /*
        Streaming route reader
        - checks the root element and its namespace
        - reads the shared default leg settings
        - yields one waypoint for each waypoint element, based on those defaults
    */

    internal class StreamingXmlImporter : IDocumentReader
    {
        static readonly XNamespace ns = (XNamespace)ResourceStrings.GetString(104675);

        public bool CanRead(string fileName) => PathExtensions.GetLowerExtension(fileName) == ResourceStrings.GetString(103882);

        /// <summary>
        /// Iterator method: nothing here, including the root check and its exception, runs until
        /// the returned sequence is enumerated, so the stream must stay open until then.
        /// </summary>
        private static IEnumerable<WayPoint2> ReadWayPoints(Stream contents)
        {
            RouteBuilder defaultBuilder = new RouteBuilder();
            // Values a waypoint sets stay in this builder for later waypoints until the next
            // default element reassigns it from defaultBuilder.
            RouteBuilder builder = new RouteBuilder();

            XmlReaderSettings settings = new XmlReaderSettings();
            // Ignore skips a DTD instead of throwing on it, which the default Prohibit setting
            // would do.
            settings.DtdProcessing = DtdProcessing.Ignore;

            using (XmlReader reader = XmlReader.Create(contents, settings))
            {
                reader.MoveToContent();

                if (reader.Name != ResourceStrings.GetString(69896) || reader.NamespaceURI != ResourceStrings.GetString(104675))
                    throw new InvalidDataException(ResourceStrings.GetString(465613));

                // Elements are matched by Name only. Unrecognised elements and all other node
                // kinds fall through to Read, which also descends into their children.
                while (true)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        string name = reader.Name;
                        if (name == ResourceStrings.GetString(112708))
                        {
                            // Reading the element moves the reader past it, so no extra Read here
                            ReadLegData(reader, defaultBuilder);
                            // Copying the new defaults into the working builder discards values
                            // that earlier waypoints left in it.
                            builder.Assign(defaultBuilder);
                            continue;
                        }

                        if (name == ResourceStrings.GetString(70860))
                        {
                            ReadLegData(reader, builder);
                            yield return builder.Build(true);
                            continue;
                        }
                    }

                    if (!reader.Read())
                        break;
                }
            }
        }

        private static void ReadLegData(XmlReader reader, RouteBuilder builder)
        {
            // Reads the whole element so that its attributes and children can be queried
            XElement element = (XElement)XNode.ReadFrom(reader);

            XAttribute nameAttr = element.Attribute(ResourceStrings.GetString(164));
            if (nameAttr != null) builder.Name = (string)nameAttr;

            double distance = 0d;
            // A value is applied, as metres, only if it parses with the invariant culture and is
            // greater than zero. For example, 50 gives a 50 m default, while 0 or -5 skips
            // ApplyDefaultXte.
            if (RouteParsing.TryParseValue<double>(element.Element(ns + ResourceStrings.GetString(104579))?.Element(ns + ResourceStrings.GetString(104586))?.Value, RouteParsing.WithInvariantCulture<double>(double.Parse), ref distance) && distance > 0d)
                builder.ApplyDefaultXte(Length2.Multiply(distance, Length2.Meter));

            RouteParsing.TryParseValue<Angle4>(element.Element(ns + ResourceStrings.GetString(104607))?.Attribute(ResourceStrings.GetString(104624)), ParseAngle, ref builder.FromPoint);
            RouteParsing.TryParseValue<Angle4>(element.Element(ns + ResourceStrings.GetString(104607))?.Attribute(ResourceStrings.GetString(104641)), ParseAngle, ref builder.ToPoint);
            RouteParsing.TryParseValue<RouteLeg2.LegKind>(element.Element(ns + ResourceStrings.GetString(104660))?.Value, ParseLegKind, ref builder.LegType);
        }

        private static Angle4 ParseAngle(string text)
        {
            return Angle4.Multiply(RouteParsing.ParseInvariant<double>(text, double.Parse), Angle4.OneDegree);
        }

        private static RouteLeg2.LegKind ParseLegKind(string text)
        {
            // Only an exact, case-sensitive match selects Rhumb; any other text gives Geodesic.
            if (text != ResourceStrings.GetString(107644))
            {
                return RouteLeg2.LegKind.Geodesic;
            }
            return RouteLeg2.LegKind.Rhumb;
        }

        internal List<RouteSchedule> ReadTracks(Stream contents)
        {
            Route4 route = new Route4(ReadWayPoints(contents));

            // One schedule holds the whole route, and its timings are null because this format
            // supplies no waypoint times.
            return new List<RouteSchedule> { new RouteSchedule(route, null) };
        }

        public List<Route5> ParseRecords(Stream contents)
        {
            List<RouteSchedule> schedules = ReadTracks(contents);

            return schedules.Select(s => RouteMapper.MapRoute(s)).ToList();
        }
    }
}
