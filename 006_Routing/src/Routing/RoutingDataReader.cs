using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Routing
{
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
            // FromBinary restores both ticks and DateTimeKind from the 64-bit value.
            return DateTime.FromBinary(ReadInt64());
        }

        public RoadGraph ReadNetwork()
        {
            var n = ReadInt32();
            var d = new Dictionary<int, StationNode>();
            for (int i = 0; i < n; i += 1)
            {
                // C# evaluates arguments left to right, so the stream order is id, two strings,
                // then two doubles. The doubles are passed to Create2 in the same order
                // ReadCoordinate uses.
                var t = new StationNode(ReadInt32(), ReadString(), ReadString(), GeoCoordinate.Create2(ReadDouble(), ReadDouble(), Phase2.Default));
                // A repeated node id throws ArgumentException.
                d.Add(t.Id, t);
            }
            var m = ReadInt32();
            for (int i = 0; i < m; i += 1)
            {
                // Links refer to node ids, so every node must be read before any link. An id with
                // no node throws KeyNotFoundException.
                var n1 = d[ReadInt32()];
                var n2 = d[ReadInt32()];
                var oneway = ReadBoolean();
                var p = ReadInt32();
                var l = new List<string>();
                for (int j = 0; j < p; j += 1) l.Add(ReadString());
                // Both branches consume the same double, bool and double after the name list. Only
                // the one-way flag chooses between AddLink and Connect.
                if (oneway) n1.AddLink(ReadDouble(), ReadBoolean(), ReadDouble(), n2, l);
                else n1.Connect(ReadDouble(), ReadBoolean(), ReadDouble(), n2, l);
            }
            return new RoadGraph(d.Values.ToList());
        }

        public List<string> ReadStringList()
        {
            var l = new List<string>();
            int n = ReadInt32();
            for (int i = 0; i < n; i += 1)
            {
                l.Add(ReadString());
            }
            return l;
        }

        public List<RegionEntry> ReadPlaces(List<RoutingPoint> routingPoints)
        {
            var l = new List<RegionEntry>();
            var n = ReadInt32();
            for (int i = 0; i < n; i += 1)
            {
                var dls = new RegionEntry(ReadInt32(), ReadString(), ReadString(), ReadBoolean(),
                    ReadString(), ReadString(), ReadString(), ReadString(), ReadString(), ReadCoordinate());
                var m = ReadInt32();
                for (int j = 0; j < m; j += 1)
                {
                    dls.AdditionalCodes.Add(ReadString());
                }
                l.Add(dls);
            }
            return l;
        }

        private GeoCoordinate ReadCoordinate()
        {
            var lon = ReadDouble();
            var lat = ReadDouble();
            return GeoCoordinate.Create2(lon, lat, Phase2.Default);
        }

        public List<RoutingPoint> ReadRouteConnections(RoadGraph fullRouting, RoadGraph basicRouting)
        {
            var d = new List<RoutingPoint>();
            var q = ReadInt32();
            for (int i = 0; i < q; i += 1)
            {
                var rp = new RoutingPoint();

                rp.RoutingPointId = ReadInt32();

                var fullNodeId = ReadInt32();
                // Zero means the point has no node in the full network.
                if (fullNodeId != 0)
                {
                    rp.FullNode = fullRouting.GetWaypoint(fullNodeId);
                }

                // Zero means the point has no node in the basic network.
                var majorNodeId = ReadInt32();
                if (majorNodeId != 0)
                {
                    rp.MajorNode = basicRouting.GetWaypoint(majorNodeId);
                }

                rp.ExtraFullNodes = ReadNodeList(fullRouting);
                rp.ExtraMajorNodes = ReadNodeList(basicRouting);
                d.Add(rp);
            }
            return d;
        }

        private List<StationNode> ReadNodeList(RoadGraph routing)
        {
            List<StationNode> l = new List<StationNode>();
            var n = ReadInt32();
            // A zero count yields null rather than an empty list, so callers must null-check
            // ExtraFullNodes and ExtraMajorNodes.
            if (n == 0) return null;
            for (int i = 0; i < n; i += 1)
            {
                var nodeId = ReadInt32();
                l.Add(routing.GetWaypoint(nodeId));
            }
            return l;
        }

        public List<RoutingPort> ReadPorts(RoadGraph graph, Version version)
        {
            var l = new List<RoutingPort>();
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
                // Zero means the port is not tied to a graph node.
                if (nodeId != 0) node = graph.GetWaypoint(nodeId);
                // Here latitude is read before longitude, the reverse of ReadCoordinate.
                var lat_geodetic = ReadDouble();
                var lon = ReadDouble();
                var countryCode = ReadString();

                string timeZoneId = null;
                if (version > TimeZoneVersion)
                    timeZoneId = ReadString();
                // A blank or missing id gives a null TimeZone. An id unknown to this machine makes
                // FindSystemTimeZoneById throw TimeZoneNotFoundException.
                TimeZoneInfo timeZoneInfo = string.IsNullOrWhiteSpace(timeZoneId) ? null : TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);

                bool isAssistedRoutingPort = ReadBoolean();
                List<StationNode> subNodes = null;
                var subNodesCount = ReadInt32();
                // With no sub-nodes, SubNodes stays null rather than empty.
                if (subNodesCount != 0)
                {
                    subNodes = new List<StationNode>();
                    for (int j = 0; j < subNodesCount; j += 1)
                    {
                        var subNodeId = ReadInt32();
                        subNodes.Add(graph.GetWaypoint(subNodeId));
                    }
                }

                var p = new RoutingPort(id, aliases)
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
                l.Add(p);
            }
            // Notes are stored after all ports, keyed by port code, so every port must already be
            // in the list.
            var e = ReadInt32();
            for (int i = 0; i < e; i += 1)
            {
                var portCode = ReadString();
                var m = ReadInt32();
                if (m != 0)
                {
                    // Single throws if no port, or more than one port, has this code. The lookup
                    // happens only when at least one note follows, so an entry with zero notes
                    // never needs a matching port.
                    var r = l.Single(pv0 => pv0.Code == portCode);
                    for (int j = 0; j < m; j += 1)
                    {
                        var placeName = ReadString();
                        r.AddNote(placeName);
                    }
                }
            }
            return l;
        }

        public List<PortRecord> ReadRoutes(List<RoutingPort> basicPorts, Version version)
        {
            var l = new List<PortRecord>();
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

                var country = ReadString();
                // The string read here is matched against basic port codes, not countries. Single
                // throws unless exactly one port matches.
                var port = basicPorts.Single(pv0 => pv0.Code == country);
                var name = ReadString();
                var country2 = ReadString();
                var code = ReadString();
                var locode = ReadString();
                var countryCode = ReadString();

                string timeZoneId = null;
                // In route records the optional time-zone id comes before the coordinates. In port
                // records it comes after the country code, so the two layouts differ.
                if (version > TimeZoneVersion)
                    timeZoneId = ReadString();

                var latGeodetic = ReadDouble();
                var lon = ReadDouble();
                var p = new PortRecord(id, name, country2, code, locode, countryCode, timeZoneId, latGeodetic, lon, aliases, port);
                l.Add(p);
            }
            return l;
        }

        /// <summary>
        /// Streams newer than this version carry a time-zone id per port and per route.
        /// </summary>
        private Version TimeZoneVersion
        {
            get { return new Version("4.8.26.113"); }
        }
    }
}
