/*
 * Reads a routing data set from a binary stream: road graphs, routing points that link ids to
 * graph nodes, ports, and route records. Later readers resolve node ids and port codes against
 * objects returned by earlier ones, so the graphs must be read before connections and ports, and
 * ports before ReadRoutes. Each collection is prefixed by a 32-bit count. Field order inside each
 * record must match the writer exactly, because nothing in the stream lets the reader realign
 * after a mismatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Builds on BinaryReader, so every helper advances the same stream position and the calls must
    /// follow the written order.
    /// </summary>
    internal class RoutingDataReader : BinaryReader
    {
        public RoutingDataReader(Stream input) : base(input)
        { }
        public int ReadInt()
        {
            return ReadInt32();
        }

        public string ReadText()
        {
            return ReadString();
        }

        public DateTime ReadDateTime()
        {
            // The 64-bit value is DateTime's binary form, which FromBinary decodes together with
            // its Kind.
            return DateTime.FromBinary(ReadInt64());
        }

        /// <summary>
        /// Reads a node table and then a link table. Dictionary.Add throws on a duplicate node id,
        /// and a link that names an unknown id throws KeyNotFoundException.
        /// </summary>
        public RoadGraph ReadNetwork()
        {
            var n = ReadInt32();
            var nodes = new Dictionary<int, StationNode>();
            for (int i = 0; i < n; i += 1)
            {
                // C# evaluates arguments left to right, so the stream holds id, two strings, then
                // the two doubles in the same order ReadCoordinate reads them.
                var node = new StationNode(ReadInt32(), ReadString(), ReadString(), GeoCoordinate.Create2(ReadDouble(), ReadDouble(), Phase2.Default));
                nodes.Add(node.Id, node);
            }
            var linkCount = ReadInt32();
            for (int i = 0; i < linkCount; i += 1)
            {
                var n1 = nodes[ReadInt32()];
                var n2 = nodes[ReadInt32()];
                var oneway = ReadBoolean();
                var nameCount = ReadInt32();
                var names = new List<string>();
                for (int j = 0; j < nameCount; j += 1) names.Add(ReadString());
                // Both branches read the same three trailing values in argument order; only
                // one-way links go through AddLink, the others through Connect.
                if (oneway) n1.AddLink(ReadDouble(), ReadBoolean(), ReadDouble(), n2, names);
                else n1.Connect(ReadDouble(), ReadBoolean(), ReadDouble(), n2, names);
            }
            // The list follows the dictionary's enumeration order, which Dictionary does not
            // guarantee to match file order.
            return new RoadGraph(nodes.Values.ToList());
        }

        public List<string> ReadStringList()
        {
            var list = new List<string>();
            int n = ReadInt32();
            for (int i = 0; i < n; i += 1)
            {
                list.Add(ReadString());
            }
            return list;
        }

        public List<RegionEntry> ReadPlaces(List<RoutingPoint> routingPoints)
        {
            var places = new List<RegionEntry>();
            var n = ReadInt32();
            for (int i = 0; i < n; i += 1)
            {
                // The id, two strings, a flag, five more strings and a coordinate are read in
                // constructor-argument order; the extra codes follow as a counted list.
                var dls = new RegionEntry(ReadInt32(), ReadString(), ReadString(), ReadBoolean(),
                    ReadString(), ReadString(), ReadString(), ReadString(), ReadString(), ReadCoordinate());
                var codeCount = ReadInt32();
                for (int j = 0; j < codeCount; j += 1)
                {
                    dls.AdditionalCodes.Add(ReadString());
                }
                places.Add(dls);
            }
            return places;
        }

        private GeoCoordinate ReadCoordinate()
        {
            var lon = ReadDouble();
            var lat = ReadDouble();
            return GeoCoordinate.Create2(lon, lat, Phase2.Default);
        }

        public List<RoutingPoint> ReadRouteConnections(RoadGraph fullRouting, RoadGraph basicRouting)
        {
            var points = new List<RoutingPoint>();
            var count = ReadInt32();
            for (int i = 0; i < count; i += 1)
            {
                var rp = new RoutingPoint();

                rp.RoutingPointId = ReadInt32();

                var fullNodeId = ReadInt32();
                // An id of zero means no node, and the property keeps its default.
                if (fullNodeId != 0)
                {
                    rp.FullNode = fullRouting.GetWaypoint(fullNodeId);
                }

                var majorNodeId = ReadInt32();
                if (majorNodeId != 0)
                {
                    rp.MajorNode = basicRouting.GetWaypoint(majorNodeId);
                }

                // ReadNodeList returns null rather than an empty list when the count is zero, so
                // these properties can be null.
                rp.ExtraFullNodes = ReadNodeList(fullRouting);
                rp.ExtraMajorNodes = ReadNodeList(basicRouting);
                points.Add(rp);
            }
            return points;
        }

        private List<StationNode> ReadNodeList(RoadGraph routing)
        {
            List<StationNode> nodes = new List<StationNode>();
            var n = ReadInt32();
            // A zero count returns null, and the list allocated above is discarded; callers must
            // check for null.
            if (n == 0) return null;
            for (int i = 0; i < n; i += 1)
            {
                var nodeId = ReadInt32();
                nodes.Add(routing.GetWaypoint(nodeId));
            }
            return nodes;
        }

        public List<RoutingPort> ReadPorts(RoadGraph graph, Version version)
        {
            var ports = new List<RoutingPort>();
            var n = ReadInt32();
            for (int i = 0; i < n; i += 1)
            {
                var id = ReadInt32();
                var aliasCount = ReadInt32();
                var aliases = new List<PortSummary2>();
                for (int j = 0; j < aliasCount; j += 1)
                {
                    aliases.Add(new PortSummary2(ReadInt32(), ReadString(), ReadString()));
                }

                var name = ReadString();
                var country = ReadString();
                var code = ReadString();
                var locode = ReadString();
                var nodeId = ReadInt32();
                StationNode node = null;
                if (nodeId != 0) node = graph.GetWaypoint(nodeId);
                var lat_geodetic = ReadDouble();
                var lon = ReadDouble();
                var countryCode = ReadString();

                string timeZoneId = null;
                if (version > TimeZoneVersion)
                    timeZoneId = ReadString();
                // A missing or whitespace id gives a null TimeZone, while an id the system does
                // not know makes FindSystemTimeZoneById throw TimeZoneNotFoundException.
                TimeZoneInfo timeZoneInfo = string.IsNullOrWhiteSpace(timeZoneId) ? null : TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);

                bool isAssistedRoutingPort = ReadBoolean();
                List<StationNode> subNodes = null;
                var subNodesCount = ReadInt32();
                // A zero count leaves SubNodes null, not empty.
                if (subNodesCount != 0)
                {
                    subNodes = new List<StationNode>();
                    for (int j = 0; j < subNodesCount; j += 1)
                    {
                        var subNodeId = ReadInt32();
                        subNodes.Add(graph.GetWaypoint(subNodeId));
                    }
                }

                var port = new RoutingPort(id, aliases)
                {
                    Name = name,
                    Country = country,
                    Code = code,
                    Locode = locode,
                    Node = node,
                    LatGeodetic = lat_geodetic,
                    Lon = lon,
                    CountryCode = countryCode,
                    TimeZone = timeZoneInfo,
                    IsAssistedRoutingPort = isAssistedRoutingPort,
                    SubNodes = subNodes
                };
                ports.Add(port);
            }
            // The note section follows all ports and finds each port by Code. Single throws if no
            // port or more than one port has that code. The lookup runs only when the entry has
            // notes, so an entry with zero notes is not checked.
            var noteEntryCount = ReadInt32();
            for (int i = 0; i < noteEntryCount; i += 1)
            {
                var portCode = ReadString();
                var noteCount = ReadInt32();
                if (noteCount != 0)
                {
                    var notedPort = ports.Single(candidate => candidate.Code == portCode);
                    for (int j = 0; j < noteCount; j += 1)
                    {
                        var placeName = ReadString();
                        notedPort.AddNote(placeName);
                    }
                }
            }
            return ports;
        }

        /// <summary>
        /// basicPorts should be the list from ReadPorts, because each record is tied to its port
        /// through Single on the port code, which throws on no match or several matches.
        /// </summary>
        public List<PortRecord> ReadRoutes(List<RoutingPort> basicPorts, Version version)
        {
            var records = new List<PortRecord>();
            var n = ReadInt32();
            for (int i = 0; i < n; i += 1)
            {
                var id = ReadInt32();

                var aliasCount = ReadInt32();
                var aliases = new List<PortSummary2>();
                if (aliasCount != 0)
                {
                    for (int j = 0; j < aliasCount; j += 1)
                    {
                        aliases.Add(new PortSummary2(ReadInt32(), ReadString(), ReadString()));
                    }
                }

                var basicPortCode = ReadString();
                var port = basicPorts.Single(basicPort => basicPort.Code == basicPortCode);
                var name = ReadString();
                var country = ReadString();
                var code = ReadString();
                var locode = ReadString();
                var countryCode = ReadString();

                // The field order differs from ReadPorts: here the country code and the optional
                // time zone id come before the two coordinates.
                string timeZoneId = null;
                if (version > TimeZoneVersion)
                    timeZoneId = ReadString();

                var latGeodetic = ReadDouble();
                var lon = ReadDouble();
                // The time zone id is stored as the raw string and is not resolved to a
                // TimeZoneInfo here.
                var record = new PortRecord(id, name, country, code, locode, countryCode, timeZoneId, latGeodetic, lon, aliases, port);
                records.Add(record);
            }
            return records;
        }

        private Version TimeZoneVersion
        {
            get { return new Version("4.8.26.113"); }
        }
    }
}
