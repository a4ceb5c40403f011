/*
 * Reads an XML document of Transaction elements and turns it into route records.
 * StreamTransactions walks the document lazily with an XmlReader and hands each Transaction
 * element to ParseTransaction, which builds a WayPoint2. As a side effect, ParseTransaction also
 * collects any RoadKilometer values into a shared list field. BuildGroups pairs the parsed
 * transactions with that list, and ParseRecords maps the result into Route5 records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Routing {
    internal class CatalogReader : IDocumentReader {
        /// <summary>
        /// Replaced at the start of each enumeration. It gets one entry for each Transaction that
        /// has a RoadKilometer child, named with that transaction's index.
        /// </summary>
        private List<WayPoint> _roadKilomeerCounterElements;

        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        public CatalogReader() {
        }

        /// <summary>
        /// Any() stops after the first Transaction, so only that much of the file is parsed. Any
        /// exception, including a namespace mismatch, yields false. This also resets the kilometer
        /// list.
        /// </summary>
        public bool CanRead (string path) {
            if (PathExtensions.GetLowerExtension(path) != ".xml") {
                return false;
            }

            try {
                using (FileStream stream = File.OpenRead(path)) {
                    return StreamTransactions(stream).Any();
                }
            }
            catch (Exception) { // Catch all for any xml exception is returned because the file does not contain transactions.
                return false;
            }
        }

        private IEnumerable<WayPoint2> StreamTransactions(Stream stream) {
            _roadKilomeerCounterElements = new List<WayPoint>();

            XmlReaderSettings settings = new XmlReaderSettings {
                DtdProcessing = DtdProcessing.Ignore
            };
            using (XmlReader reader = XmlReader.Create(stream, settings)) {
                reader.MoveToContent();

                // A root element without a namespace is accepted. Any other namespace than the
                // schema-instance one throws.
                if (!string.IsNullOrEmpty(reader.NamespaceURI)) {
                    XNamespace namespaceUri = reader.NamespaceURI;
                    if (namespaceUri != Xsi) {
                        throw new InvalidDataException($"Expected namespace: \"{Xsi}\", got: \"{reader.NamespaceURI}\".");
                    }
                }
                
                // One-based position, which becomes the waypoint name and links kilometer entries
                // to their transaction.
                int index = 1;
                while (true) {
                    // XNode.ReadFrom consumes the whole element and leaves the reader on the
                    // following node. That is why the loop continues without Read, which would
                    // skip an adjacent Transaction.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Transaction") {
                        WayPoint2 element = ParseTransaction((XElement) XNode.ReadFrom(reader), index);
                        yield return element;
                        index++;
                        continue;
                    }
                    
                    if (false == reader.Read())
                    {
                        break;
                    }
                } // while
            }
        }

        private WayPoint2 ParseTransaction (XElement element, int index) {
            
            XElement trxIdEl = element.Element(element.Name.Namespace + "TransactionId");
            string trxId = trxIdEl?.Value;

            Angle4 lane     = Angle4.Multiply(RouteParsing.ParseDouble(trxId), Angle4.OneRadian);
            Angle4 exitLane = Angle4.Multiply(RouteParsing.ParseDouble(element.Element(element.Name.Namespace + "CaptureStartTime")?.Value), Angle4.OneRadian);

            // A value of 1 maps to kind 0, and any other number maps to 1; for example, "2" gives
            // 1. A missing element makes int.Parse throw.
            RouteLeg2.LegKind       coupling  = (RouteLeg2.LegKind)(int.Parse(element.Element(element.Name.Namespace + "NherVehicleCouplingType")?.Value) == 1 ? 0 : 1);
            XElement                classMatch = element.Element(element.Name.Namespace + "Classification");
            Length2 classMatchEnum = Length2.Empty;
            // Without Classification the length stays Empty. The IsValid check below then decides
            // whether both XTE values are set.
            if (classMatch != null) {
                classMatchEnum = Length2.Multiply(RouteParsing.ParseDouble(element.Element(element.Name.Namespace + "Classification")?.Value), Length2.Meter);
            }

            WayPoint2 transaction =
                new WayPoint2(element.Element(element.Name.Namespace + "ExternalIdentifier")?.Value,
                                index.ToString(),
                                Coordinate3.FromAngles(lane, exitLane),
                                coupling);
            
            if (classMatchEnum.IsValid) {
                transaction.PortXte = classMatchEnum;
                transaction.StbXte  = classMatchEnum;
            }
            XElement kmElement = element.Element(element.Name.Namespace + "RoadKilometer");
            if (kmElement != null) {
                // The invariant culture means "12.5" parses the same on every machine locale.
                double kmCounter = Double.Parse(kmElement.Value, CultureInfo.InvariantCulture);
                _roadKilomeerCounterElements.Add(
                    new WayPoint { Name = index.ToString(), Kind = new Angle3(kmCounter, Angle3.AngleUnit.Minutes) });
            }
            return transaction;
        }

        internal List<RouteSchedule> BuildGroups(Stream fs) {
            // The kilometer list read next only reflects this stream if Route4 enumerates the
            // sequence in its constructor.
            Route4 data = new Route4(StreamTransactions(fs));
            return new List<RouteSchedule> { new RouteSchedule(data, _roadKilomeerCounterElements) };
        }

        public List<Route5> ParseRecords(Stream fs) {
            return BuildGroups(fs).Select(p => RouteMapper.MapRoute(p)).ToList();
        }
    }
}
