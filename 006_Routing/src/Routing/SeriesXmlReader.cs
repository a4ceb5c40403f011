/*
 * Reads a namespaced XML route document from a stream and turns it into route records.
 * ParseRecords calls ReadSections, which wraps the lazily produced waypoint sequence from
 * ReadWayPoints in a single Route4 and RouteSchedule. ReadWayPoints streams through the document
 * with an XmlReader and loads each point or leg element as an XElement. Cross-track limits from
 * point elements are carried into the shared leg builder. Each leg element then yields one built
 * waypoint.
 */
namespace Routing
{
    using System.Linq;

    internal class SeriesXmlReader : IDocumentReader
    {
        /// <summary>
        /// Built from the same resource id that ReadWayPoints checks as the root namespace, so
        /// child lookups in ReadLeg and ReadXte use that namespace.
        /// </summary>
        private static global::System.Xml.Linq.XNamespace RouteNamespace = ResourceStrings.GetString(106857);
        public bool CanRead(string fileName)
        {
            // Compares the lower-cased extension, so a match does not depend on the letter case of
            // the file name.
            return PathExtensions.GetLowerExtension(fileName) == ResourceStrings.GetString(103947);
        }

        /// <summary>
        /// This is an iterator, so nothing is read from the stream until the sequence is
        /// enumerated. The reader is disposed when enumeration ends.
        /// </summary>
        private static global::System.Collections.Generic.IEnumerable<WayPoint2> ReadWayPoints(global::System.IO.Stream stream)
        {
            {
                global::System.Xml.XmlReaderSettings settings = new global::System.Xml.XmlReaderSettings();
                settings.DtdProcessing = global::System.Xml.DtdProcessing.Ignore;
                using (global::System.Xml.XmlReader reader = global::System.Xml.XmlReader.Create(stream, settings))
                {
                    reader.MoveToContent();
                    // A root element with the wrong name or namespace fails before any waypoint is
                    // produced.
                    if (reader.Name != ResourceStrings.GetString(69896) || reader.NamespaceURI != ResourceStrings.GetString(106857))
                    {
                        string message = ResourceStrings.GetString(466173);
                        throw new global::System.IO.InvalidDataException(message);
                    }

                    RouteBuilder pointBuilder = new RouteBuilder();
                    // One legBuilder instance is reused for every leg, and Build(true) is called
                    // once per leg element.
                    RouteBuilder legBuilder = new RouteBuilder();
                    while (true)
                    {
                        switch (reader.NodeType)
                        {
                            case global::System.Xml.XmlNodeType.Element:
                                if (reader.Name == ResourceStrings.GetString(105243))
                                {
                                    global::System.Xml.Linq.XElement pointElement = (global::System.Xml.Linq.XElement)global::System.Xml.Linq.XNode.ReadFrom(reader);
                                    ReadXte(pointElement, pointBuilder);
                                    legBuilder.Assign(pointBuilder);
                                    // XNode.ReadFrom already moves the reader past the element, so
                                    // skipping reader.Read() here keeps the following sibling from
                                    // being skipped.
                                    continue;
                                }
                                else if (reader.Name == ResourceStrings.GetString(70860))
                                {
                                    global::System.Xml.Linq.XElement legElement = (global::System.Xml.Linq.XElement)global::System.Xml.Linq.XNode.ReadFrom(reader);
                                    ReadLeg(legElement, legBuilder);
                                    yield return legBuilder.Build(true);
                                    continue;
                                }

                                break;
                        }

                        if (!reader.Read())
                            break;
                    }
                }
            }
        }

        private static void ReadLeg(System.Xml.Linq.XElement element, RouteBuilder builder)
        {
            ReadXte(element.Element(RouteNamespace + ResourceStrings.GetString(105243)), builder);
            // Attribute text is parsed in invariant culture as degrees, so "12.5" becomes 12.5 ×
            // Angle4.OneDegree.
            builder.FromPoint = RouteParsing.ParseValue(element.Attribute(ResourceStrings.GetString(104624)), text => Angle4.Multiply(double.Parse(text, global::System.Globalization.CultureInfo.InvariantCulture), Angle4.OneDegree));
            builder.ToPoint = RouteParsing.ParseValue(element.Attribute(ResourceStrings.GetString(104641)), text => Angle4.Multiply(double.Parse(text, global::System.Globalization.CultureInfo.InvariantCulture), Angle4.OneDegree));
            // A missing attribute gives null through ?. and, like any other unmatched value,
            // selects RhumbLine.
            builder.LegType = element.Attribute(ResourceStrings.GetString(104660))?.Value == ResourceStrings.GetString(106800) ? RouteLeg2.LegKind.GreatCircle : RouteLeg2.LegKind.RhumbLine;
        }

        private static void ReadXte(System.Xml.Linq.XElement element, RouteBuilder builder)
        {
            // ReadLeg passes null when a leg has no nested point element, and this leaves the
            // builder unchanged.
            if (element == null)
                return;

            // ToDictionary throws on duplicate keys, and a missing key attribute fails on .Value.
            // Keys other than the two matched below are ignored.
            foreach (var entry in element.Elements(RouteNamespace + ResourceStrings.GetString(105264)).ToDictionary(item => item.Attribute(ResourceStrings.GetString(164)).Value, item => item.Value))
            {
                string key = entry.Key;

                if (key == ResourceStrings.GetString(106823))
                {
                    // Values are in nautical miles, so "0.5" gives 0.5 × Length2.NauticalMile.
                    builder.PortXte = Length2.Multiply(double.Parse(entry.Value, global::System.Globalization.CultureInfo.InvariantCulture), Length2.NauticalMile);
                }
                else if (key == ResourceStrings.GetString(106840))
                {
                    builder.StbXte = Length2.Multiply(double.Parse(entry.Value, global::System.Globalization.CultureInfo.InvariantCulture), Length2.NauticalMile);
                }

            }
        }

        internal global::System.Collections.Generic.List<RouteSchedule> ReadSections(global::System.IO.Stream stream)
        {
            Route4 route = new Route4(ReadWayPoints(stream));
            // Always returns exactly one section, holding the whole route and a null second
            // argument.
            return new global::System.Collections.Generic.List<RouteSchedule>() { new RouteSchedule(route, null) };
        }

        public global::System.Collections.Generic.List<Route5> ParseRecords(global::System.IO.Stream stream)
        {
            global::System.Collections.Generic.List<RouteSchedule> sections = ReadSections(stream);
            // Returns one Route5 per section, each produced by RouteMapper.MapRoute.
            return sections.Select(section => RouteMapper.MapRoute(section)).ToList();
        }

    }
}
