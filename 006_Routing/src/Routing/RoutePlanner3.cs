/*
 * Loads a routing network from an AES-encrypted stream and answers port-to-port and point-to-point
 * voyage queries over it. Each constructor first reads the key, IV and a compression flag from
 * EmbeddedData2; DecryptAndParse then reads the decrypted stream in a fixed order into a
 * RouteCalculator2, the port and route lists and the shared RouteCatalog entries, and finally
 * loads four zone lists from ZoneCatalog. Routing turns port codes, ports or free positions into
 * PortReference lists. Free positions are attached to network nodes through FindBestStartCandidate
 * and FindBestEndNode, both of which call FindRoute with the catalog's open regions. The ScanZones
 * overloads then split route points where a path crosses a zone boundary and total the distance
 * run inside each ECA zone.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Routing
{
    /// <summary>
    /// Reads the encrypted routing network and zone data and calculates port to port voyages.
    /// </summary>
    internal partial class RoutePlanner3
    {
        /// <summary>
        /// Filled only at the end of DecryptAndParse from a ZoneCatalog, not from the stream; the
        /// ScanZones overload taking ScanOptions includes each list only when its matching Enable
        /// flag is set.
        /// </summary>
        private List<Zone> ecaZones;
        private List<Zone> antiPiracyZones;
        private List<Zone> loadLineZones;
        private List<Zone> marpolZones;
        /// <summary>
        /// Created in DecryptAndParse from both graphs, the connections and the area codes. It
        /// stays null after the RoutePlanner3(bool) constructor until DecryptAndParse runs, which
        /// is why ApplyRouteOptions and SetAllowRouting check it first.
        /// </summary>
        private RouteCalculator2 calculator;
        /// <summary>
        /// Filled by ReadRoutes, which needs the already-read ports list.
        /// </summary>
        private List<PortRecord> portRecords;
        /// <summary>
        /// Every port lookup searches this list, so nothing here can resolve a code before
        /// DecryptAndParse has run.
        /// </summary>
        private List<RoutingPort> ports;
        /// <summary>
        /// Read from EmbeddedData2 by every constructor before any decryption, and passed unchanged
        /// to Aes.CreateDecryptor in DecryptAndParse.
        /// </summary>
        private readonly byte[] key;
        private readonly byte[] iv;
        private const int DefaultLimit = 13;
        /// <summary>
        /// Set by every constructor from an embedded Int32, where any nonzero value means true.
        /// </summary>
        public bool UseCompression;
        /// <summary>
        /// When not null, GetAntiPiracyCodes returns this list itself, whatever the catalog's
        /// anti-piracy setting, so it replaces the default code rather than adding to it.
        /// </summary>
        public List<string> ExtraAreaCodes;

        /// <summary>
        /// Creates a new instance from the embedded resource.
        /// </summary>
        public RoutePlanner3()
        {
            // The byte count is stored as an Int32 and the bytes follow four bytes later (860 then
            // 864); the IV below uses the same layout.
            key = new byte[EmbeddedData2.ReadInt32(860)];
            EmbeddedData2.ReadBytesInto(key, 864);
            iv = new byte[EmbeddedData2.ReadInt32(897)];
            EmbeddedData2.ReadBytesInto(iv, 901);
            UseCompression = EmbeddedData2.ReadInt32(918) != 0;

            Assembly assembly = typeof(RoutePlanner3).GetTypeInfo().Assembly;
            // Tries the primary resource name first. GetManifestResourceStream returns null when a
            // name is absent, which is what the checks below rely on.
            using (Stream file = assembly.GetManifestResourceStream(EmbeddedStringTable.ReadString(2695)))
            {
                if (file != null)
                {
                    ReadStreamSimple(file);
                    // Returns early so the fallback resource is never opened when the primary one
                    // exists.
                    return;
                }
                using (Stream fallback = assembly.GetManifestResourceStream(EmbeddedStringTable.ReadString(2738)))
                {
                    if (fallback == null)
                    {
                        // Neither resource was found, so construction fails instead of leaving the
                        // calculator and port lists null.
                        throw new PortException(EmbeddedStringTable.ReadString(2791));
                    }
                    ReadStreamSimple(fallback);
                }
            }
        }

        /// <summary>
        /// Creates a new instance from a stream.
        /// </summary>
        /// <param name="stream">Data stream</param>
        public RoutePlanner3(Stream stream)
        {
            // Same length-then-bytes layout as the parameterless constructor, at a separate set of
            // offsets. The caller keeps ownership of the stream: it is read here, and the
            // CryptoStream wrapping it is disposed inside DecryptAndParse.
            key = new byte[EmbeddedData2.ReadInt32(922)];
            EmbeddedData2.ReadBytesInto(key, 926);
            iv = new byte[EmbeddedData2.ReadInt32(959)];
            EmbeddedData2.ReadBytesInto(iv, 963);
            UseCompression = EmbeddedData2.ReadInt32(980) != 0;
            ReadStreamSimple(stream);
        }

        /// <summary>
        /// Sets up only the key, IV and flag and loads nothing. Callers must run DecryptAndParse
        /// before routing or reading zones and ports, since those fields are still null.
        /// </summary>
        internal RoutePlanner3(bool empty)
        {
            key = new byte[EmbeddedData2.ReadInt32(984)];
            EmbeddedData2.ReadBytesInto(key, 988);
            iv = new byte[EmbeddedData2.ReadInt32(1021)];
            EmbeddedData2.ReadBytesInto(iv, 1025);
            UseCompression = EmbeddedData2.ReadInt32(1042) != 0;
        }

        /// <summary>
        /// Static values read from the string table when the type is first initialised, so every
        /// instance shares them.
        /// </summary>
        internal static string DataResourceName = EmbeddedStringTable.ReadString(2856);
        /// <summary>
        /// The single area code GetAntiPiracyCodes sends to the calculator when a catalog asks for
        /// anti-piracy routing.
        /// </summary>
        internal static string AntiPiracyRoutingCode = EmbeddedStringTable.ReadString(2881);
        internal static string ConfigResourceName = EmbeddedStringTable.ReadString(2900);

        /// <summary>
        /// Wraps DecryptAndParse between a Stopwatch start and stop.
        /// </summary>
        private void ReadStreamSimple(Stream stream)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            DecryptAndParse(stream);
            stopWatch.Stop();
        }

        /// <summary>
        /// The stream is read strictly in sequence, so each read below depends on the ones before
        /// it having consumed exactly their own bytes; reordering them would misread the rest of
        /// the data.
        /// </summary>
        internal void DecryptAndParse(Stream stream)
        {
            // The array size and the one assigned slot come from embedded data; any slot not
            // assigned keeps the default 0.
            int[] supportedVersions = new int[EmbeddedData2.ReadInt32(92)];
            supportedVersions[EmbeddedData2.ReadInt32(96)] = EmbeddedData2.ReadInt32(100);

            using (Aes cryptic = Aes.Create())
            {
                // Aes.Create defaults to CBC mode with PKCS7 padding, so the key and IV must match
                // the data's encryption or reading fails.
                ICryptoTransform decryptor = cryptic.CreateDecryptor(key, iv);
                using (CryptoStream cs = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                using (RoutingDataReader reader = new RoutingDataReader(cs))
                {
                    // The version is the first Int32 after decryption. An unlisted value throws
                    // PortException, whose message lists all supported versions joined by a
                    // separator.
                    int version = reader.ReadInt();
                    if (!supportedVersions.Contains(version))
                    {
                        throw new PortException(string.Format(EmbeddedStringTable.ReadString(1079), version, string.Join(EmbeddedStringTable.ReadString(1253), supportedVersions)));
                    }

                    // Reads DataVersion and DataDate, which ReadPorts and ReadRoutes need below
                    // through new Version(DataVersion).
                    ReadHeader(reader);

                    // The forward and reverse graphs are read first because ReadRouteConnections
                    // resolves connections against both.
                    RoadGraph network = reader.ReadNetwork();
                    RoadGraph reverseNetwork = reader.ReadNetwork();
                    List<string> areaCodes = reader.ReadStringList();
                    List<RoutingPoint> connections = reader.ReadRouteConnections(network, reverseNetwork);
                    // RouteCatalog.Entries is static, so every load replaces the entries that all
                    // instances clone in CreateDefaultSegment.
                    RouteCatalog.Entries = reader.ReadPlaces(connections);
                    calculator = new RouteCalculator2(network, reverseNetwork, connections, areaCodes);
                    // new Version throws when DataVersion is not a well-formed version string, and
                    // this happens before the ports are read.
                    ports = reader.ReadPorts(network, new Version(DataVersion));
                    portRecords = reader.ReadRoutes(ports, new Version(DataVersion));
                }
            }

            // Runs after the decrypting stream is disposed; zones come from ZoneCatalog, not from
            // the stream.
            ZoneCatalog zoneCatalog = new ZoneCatalog();
            ecaZones = zoneCatalog.GetEcaZones();
            antiPiracyZones = zoneCatalog.GetAntiPiracyZones();
            loadLineZones = zoneCatalog.GetLoadLineZones();
            marpolZones = zoneCatalog.GetMarpolZones();
        }

        private void ReadHeader(RoutingDataReader reader)
        {
            DataVersion = reader.ReadText();
            DataDate = reader.ReadDateTime();
        }

        /// <summary>
        /// Starts a calculator session from the loaded header and the option string; does nothing
        /// when no data has been parsed.
        /// </summary>
        public void ApplyRouteOptions(string routeOptions)
        {
            if (calculator != null)
            {
                calculator.StartSession(DataVersion, DataDate, routeOptions);
            }
        }

        /// <summary>
        /// Forwards to the calculator and does not load anything itself.
        /// </summary>
        public bool IsNetworkLoaded()
        {
            return calculator.HasSession();
        }

        /// <summary>
        /// Same as ApplyRouteOptions but passes a single routing flag instead of an option string.
        /// </summary>
        public void SetAllowRouting(bool allow)
        {
            if (calculator != null)
            {
                calculator.StartSessionWithFlag(DataVersion, DataDate, allow);
            }
        }

        /// <summary>
        /// Set only by ReadHeader during DecryptAndParse.
        /// </summary>
        public string DataVersion { get; private set; }

        public DateTime DataDate { get; private set; }

        /// <summary>
        /// Each get wraps the live list in a new ReadOnlyCollection. That is a view, not a copy,
        /// and its constructor throws if the list is still null.
        /// </summary>
        public IReadOnlyList<Zone> EcaZones
        {
            get { return new ReadOnlyCollection<Zone>(ecaZones); }
        }

        public IReadOnlyList<Zone> PiracyZones
        {
            get { return new ReadOnlyCollection<Zone>(antiPiracyZones); }
        }

        public IReadOnlyList<Zone> LLZones
        {
            get { return new ReadOnlyCollection<Zone>(loadLineZones); }
        }

        public IReadOnlyList<Zone> MarpolZones
        {
            get { return new ReadOnlyCollection<Zone>(marpolZones); }
        }

        /// <summary>
        /// Resolves six fixed codes through GetPortByCode on every read. Any one that cannot be
        /// resolved throws PortLoadException instead of being left out.
        /// </summary>
        public IReadOnlyList<RoutingPort> Ports
        {
            get
            {
                return new ReadOnlyCollection<RoutingPort>(new List<RoutingPort>
                {
                    GetPortByCode(EmbeddedStringTable.ReadString(1258)),
                    GetPortByCode(EmbeddedStringTable.ReadString(1269)),
                    GetPortByCode(EmbeddedStringTable.ReadString(1290)),
                    GetPortByCode(EmbeddedStringTable.ReadString(1317)),
                    GetPortByCode(EmbeddedStringTable.ReadString(1336)),
                    GetPortByCode(EmbeddedStringTable.ReadString(1361))
                });
            }
        }

        public IReadOnlyList<RoutingPort> AllPorts
        {
            get { return new ReadOnlyCollection<RoutingPort>(ports); }
        }

        public IReadOnlyList<PortRecord> PortRecords
        {
            get { return new ReadOnlyCollection<PortRecord>(portRecords); }
        }

        /// <summary>
        /// Clones the static RouteCatalog.Entries, so callers can open or close regions without
        /// touching the shared entries.
        /// </summary>
        public RouteCatalog CreateDefaultSegment()
        {
            return RouteCatalog.CloneEntries();
        }

        public ScanOptions CreateDefaultScanOptions()
        {
            return ScanOptions.Create();
        }

        /// <summary>
        /// Matching ignores case through ToLower on both sides and tries, in order, port code, port
        /// name, alias name and alias code, taking the first hit in each pass. For example, "abc"
        /// finds a port coded "ABC" before any port named "abc" is checked.
        /// </summary>
        private RoutingPort GetPortByCode(string code)
        {
            RoutingPort port = ports.FirstOrDefault(t => t.Code.ToLower() == code.ToLower());
            if (port == null)
            {
                port = ports.FirstOrDefault(t => t.Name.ToLower() == code.ToLower());
                if (port == null)
                {
                    port = FindPortByAlias(code);
                    if (port == null)
                    {
                        throw new PortLoadException(EmbeddedStringTable.ReadString(1384) + code);
                    }
                }
            }
            return port;
        }

        /// <summary>
        /// ToList runs every lookup at once, so one unknown code throws before any routing starts.
        /// </summary>
        private List<RoutingPort> GetPortsByCode(IEnumerable<string> codes)
        {
            return codes.Select(GetPortByCode).ToList();
        }

        private RoutingPort FindPortByAlias(string code)
        {
            // Alias names are searched across all ports before any alias codes, so a name match on
            // a later port wins over a code match on an earlier one.
            RoutingPort port = ports.FirstOrDefault(t => t.Aliases.Select(alias => alias.Name.ToLower()).Contains(code.ToLower()));
            if (port == null)
            {
                port = ports.FirstOrDefault(t => t.Aliases.Select(alias => alias.Code.ToLower()).Contains(code.ToLower()));
            }
            return port;
        }

        /// <summary>
        /// Verifies the port sequence given by codes.
        /// </summary>
        public bool ContainsBlockedPort(IEnumerable<string> portNames)
        {
            return ContainsBlockedPort(GetPortsByCode(portNames));
        }

        /// <summary>
        /// Checks whether the first port of a pair lists the second port's code in its
        /// ExcludedCodes. Index starts at 1 and steps by 2, so for ports A, B, C, D only A→B and
        /// C→D are compared. Fewer than two ports returns false.
        /// </summary>
        public bool ContainsBlockedPort(IEnumerable<RoutingPort> routePorts)
        {
            List<RoutingPort> portList = routePorts.ToList();
            int index = 1;
            while (index < portList.Count)
            {
                if (portList[index - 1].ExcludedCodes.Contains(portList[index].Code))
                {
                    return true;
                }
                index += 2;
            }
            return false;
        }

        /// <summary>
        /// Resolves both codes with GetPortByCode and delegates to the RoutingPort overload.
        /// </summary>
        public double GetTotalDistance(string from, string to, RouteCatalog catalog = null, ScanOptions options = null)
        {
            return GetTotalDistance(GetPortByCode(from), GetPortByCode(to), catalog, options);
        }

        /// <summary>
        /// When options are given, this switches off all four zone scans on the caller's own
        /// ScanOptions object. The scans are switched off because only the total distance is
        /// returned.
        /// </summary>
        public double GetTotalDistance(RoutingPort from, RoutingPort to, RouteCatalog catalog = null, ScanOptions options = null)
        {
            if (options == null)
            {
                options = ScanOptions.Create();
            }
            options.EnableEcaScanning = false;
            options.EnableAntipiracyScanning = false;
            options.EnableLoadLineZoneScanning = false;
            options.EnableMarpolScanning = false;
            return RoutePorts(new List<RoutingPort> { from, to }, ToCatalogList(catalog), options).TotalDistance;
        }

        /// <summary>
        /// Two-point form of the code-list overload; a null catalog becomes an empty catalog list.
        /// </summary>
        public Voyage2 RoutePorts(string from, string to, RouteCatalog catalog = null, ScanOptions options = null)
        {
            Voyage2 voyage = RoutePorts(new List<string> { from, to }, catalog, options);
            return voyage;
        }

        /// <summary>
        /// Codes are wrapped lazily as PortReference; the port lookup happens later, when segments
        /// are built.
        /// </summary>
        public Voyage2 RoutePorts(IEnumerable<string> routePoints, IEnumerable<RouteCatalog> catalogs = null, ScanOptions options = null)
        {
            IEnumerable<PortReference> nodes = routePoints.Select(code => new PortReference(code));
            return RoutePorts(nodes, catalogs, options);
        }

        public Voyage2 RoutePorts(IEnumerable<string> routePoints, RouteCatalog catalog, ScanOptions options = null)
        {
            IEnumerable<PortReference> nodes = routePoints.Select(code => new PortReference(code));
            return RoutePorts(nodes, ToCatalogList(catalog), options);
        }

        public Voyage2 RoutePorts(RoutingPort from, RoutingPort to, RouteCatalog catalog = null, ScanOptions options = null)
        {
            RoutingPort[] locations = new[] { from, to };
            return RoutePorts(locations, ToCatalogList(catalog), options);
        }

        public Voyage2 RoutePorts(IEnumerable<RoutingPort> routePorts, IEnumerable<RouteCatalog> catalogs = null, ScanOptions options = null)
        {
            IEnumerable<PortReference> nodes = routePorts.Select(port => new PortReference(port));
            return RoutePorts(nodes, catalogs, options);
        }

        public Voyage2 RoutePorts(PortReference from, PortReference to, RouteCatalog catalog = null, ScanOptions options = null)
        {
            PortReference[] locations = new[] { from, to };
            return RoutePorts(locations, ToCatalogList(catalog), options);
        }

        /// <summary>
        /// Only references with a LocationPoint are checked, and VerifyNode throws on an
        /// out-of-range latitude or longitude before any routing work starts. The materialised list
        /// is then handed on to RoutePorts.
        /// </summary>
        public Voyage2 RoutePorts(IEnumerable<PortReference> routePoints, IEnumerable<RouteCatalog> catalogs = null, ScanOptions options = null)
        {
            List<PortReference> nodeList = routePoints.ToList();
            foreach (PortReference node in nodeList.Where(node1 => node1.LocationPoint != null))
            {
                VerifyNode(node.LocationPoint.LatGeodetic, node.LocationPoint.Longitude);
            }
            return RoutePorts(nodeList, catalogs, options);
        }

        /// <summary>
        /// Gives an empty list for null, so later code can test catalogs.Count instead of checking
        /// for null.
        /// </summary>
        private List<RouteCatalog> ToCatalogList(RouteCatalog catalog)
        {
            List<RouteCatalog> catalogs = new List<RouteCatalog>();
            if (catalog != null)
            {
                catalogs.Add(catalog);
            }
            return catalogs;
        }

        /// <summary>
        /// Finds the network node nearest to a free start position by measuring candidate routes to
        /// what comes next. If the next segment is a port, all bridges and nodes of the start cell
        /// are tried against the port's node or its sub nodes. If it is a free point, both sides
        /// are cut to embedded counts with Take and the point is kept for a tail measurement. If
        /// the next segment has neither, there are no targets and only the seed candidate remains.
        /// </summary>
        private RouteCandidate FindBestStartCandidate(RouteCalculator2 routeCalculator, GeoCoordinate start, RouteSegment2 next, RouteCatalog catalog, ScanOptions options)
        {
            List<StationNode> targets = new List<StationNode>();
            List<StationNode> startNodes = new List<StationNode>();
            RouteGrid.Cell startCell = routeCalculator.BuildSnapshot(start);
            GeoCoordinate nextPoint = GeoCoordinate.Empty;
            if (next.Port != null)
            {
                if (next.Port.IsAssistedRoutingPort)
                {
                    targets.AddRange(next.Port.SubNodes);
                }
                else
                {
                    targets.Add(next.Port.Node);
                }
                startNodes.AddRange(startCell.Bridges);
                startNodes.AddRange(startCell.Nodes);
            }
            else if (next.NodeSourcePoint != GeoCoordinate.Empty)
            {
                startNodes.AddRange(startCell.Bridges.Take(EmbeddedData2.ReadInt32(168)));
                startNodes.AddRange(startCell.Nodes.Take(EmbeddedData2.ReadInt32(172)));
                RouteGrid.Cell nextCell = routeCalculator.BuildSnapshot(next.NodeSourcePoint);
                IEnumerable<StationNode> nextBridges = nextCell.Bridges.Take(EmbeddedData2.ReadInt32(176));
                IEnumerable<StationNode> nextNodes = nextCell.Nodes.Take(EmbeddedData2.ReadInt32(180));
                targets.AddRange(nextBridges);
                targets.AddRange(nextNodes);
                nextPoint = next.NodeSourcePoint;
            }

            // The seed candidate holds an embedded starting distance and no nodes, and it acts as
            // the first bound that real candidates must beat.
            ConcurrentBag<RouteCandidate> candidates = new ConcurrentBag<RouteCandidate>
            {
                new RouteCandidate
                {
                    Distance = new Length3(EmbeddedData2.ReadDouble(184), (Length3.LengthUnit)EmbeddedData2.ReadInt32(192))
                }
            };
            // Targets are evaluated in parallel. The bag is safe for concurrent adds, but a
            // worker's bound can be out of date, so several candidates may be added and the final
            // OrderBy picks the shortest.
            Parallel.ForEach(targets, target => EvaluateStartNode(catalog, options, start, startNodes, target, candidates, nextPoint));
            // The failure test compares the bag's size with an embedded count. Otherwise the
            // shortest entry is returned, and that is still the seed if no route beat it.
            if (candidates.Count == EmbeddedData2.ReadInt32(196))
            {
                throw new PortLookupException(EmbeddedStringTable.ReadString(1463));
            }
            return candidates.OrderBy(candidate => candidate.Distance).FirstOrDefault();
        }

        /// <summary>
        /// Runs on a worker thread for one target and tries every start node against it. Pairs
        /// whose route throws ZoneDataException are skipped instead of failing the whole search.
        /// </summary>
        private void EvaluateStartNode(RouteCatalog catalog, ScanOptions options, GeoCoordinate start, List<StationNode> startNodes, StationNode target, ConcurrentBag<RouteCandidate> candidates, GeoCoordinate nextPoint)
        {
            foreach (StationNode startNode in startNodes)
            {
                RouteResult route;
                try
                {
                    route = FindRoute(startNode, target, catalog, options);
                }
                catch (ZoneDataException)
                {
                    continue;
                }
                // The calculator's raw distance is wrapped as a Length3 in an embedded unit so it
                // can be compared with candidate distances and added to geodesic separations.
                Length3 distance = new Length3(route.Distance, (Length3.LengthUnit)EmbeddedData2.ReadInt32(200));
                // Reads the current best from a snapshot of the bag; other workers may add shorter
                // candidates after this read.
                Length3 closestSoFar = candidates.OrderBy(candidate => candidate.Distance).Select(candidate => candidate.Distance).FirstOrDefault();
                // A cheap first test on network distance alone. The geodesic lead and tail are
                // only computed for pairs that could still win, since they only add length.
                if (distance < closestSoFar)
                {
                    // Adds the geodesic distance from the free start position to the chosen
                    // network node.
                    GeodesicCurve lead = new GeodesicCurve(start, GeoCoordinate.Create2(startNode.LatGeodetic, startNode.Longitude, (Phase2)EmbeddedData2.ReadInt32(204)));
                    distance = distance + lead.Separation();
                    // Only a free-point next segment gets a tail from the target node to that
                    // point; a port target is reached on the network itself.
                    if (nextPoint != GeoCoordinate.Empty)
                    {
                        GeodesicCurve tail = new GeodesicCurve(GeoCoordinate.Create2(target.LatGeodetic, target.Longitude, (Phase2)EmbeddedData2.ReadInt32(208)), nextPoint);
                        distance = distance + tail.Separation();
                    }
                    if (distance < closestSoFar)
                    {
                        candidates.Add(new RouteCandidate { TargetNode = target, CandidateNode = startNode, Distance = distance });
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the start search for a free end position: every bridge and node in the end cell
        /// is tried against the previous segment's port node or sub nodes, or else its NodeOut.
        /// Unlike the start search this runs sequentially. If there are no sources or every route
        /// throws, no node is set and PortLookupException is raised.
        /// </summary>
        private StationNode FindBestEndNode(RouteCalculator2 routeCalculator, GeoCoordinate end, RouteSegment2 previous, RouteCatalog catalog, ScanOptions options)
        {
            List<StationNode> endNodes = new List<StationNode>();
            RouteGrid.Cell endCell = routeCalculator.BuildSnapshot(end);
            endNodes.AddRange(endCell.Bridges);
            endNodes.AddRange(endCell.Nodes);
            List<StationNode> sources = new List<StationNode>();
            if (previous.Port != null)
            {
                if (previous.Port.IsAssistedRoutingPort)
                {
                    sources.AddRange(previous.Port.SubNodes);
                }
                else
                {
                    sources.Add(previous.Port.Node);
                }
            }
            else if (previous.NodeOut != null)
            {
                sources.Add(previous.NodeOut);
            }

            RouteCandidate best = new RouteCandidate
            {
                Distance = new Length3(EmbeddedData2.ReadDouble(212), (Length3.LengthUnit)EmbeddedData2.ReadInt32(220))
            };
            foreach (StationNode endNode in endNodes)
            {
                best = EvaluateEndNode(catalog, options, end, sources, endNode, best);
            }
            if (best.CandidateNode == null)
            {
                throw new PortLookupException(EmbeddedStringTable.ReadString(1538));
            }
            return best.CandidateNode;
        }

        /// <summary>
        /// Updates best in place and returns the same object, so the caller's loop carries the
        /// bound forward from one end node to the next.
        /// </summary>
        private RouteCandidate EvaluateEndNode(RouteCatalog catalog, ScanOptions options, GeoCoordinate end, List<StationNode> sources, StationNode endNode, RouteCandidate best)
        {
            foreach (StationNode source in sources)
            {
                RouteResult route;
                try
                {
                    route = FindRoute(source, endNode, catalog, options);
                }
                catch (ZoneDataException)
                {
                    continue;
                }
                Length3 distance = new Length3(route.Distance, (Length3.LengthUnit)EmbeddedData2.ReadInt32(224));
                if (distance < best.Distance)
                {
                    // Adds the geodesic distance between the free end position and the candidate
                    // end node before the final comparison.
                    GeodesicCurve tail = new GeodesicCurve(end, GeoCoordinate.Create2(endNode.LatGeodetic, endNode.Longitude, (Phase2)EmbeddedData2.ReadInt32(228)));
                    distance = distance + tail.Separation();
                    if (distance < best.Distance)
                    {
                        best.CandidateNode = endNode;
                        best.Distance = distance;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Turns references into RouteSegment2 items. Port references become port segments. A free
        /// position followed by another reference is tied to the network with
        /// FindBestStartCandidate. When both are free positions, one call produces the start and
        /// end segments together and the loop skips ahead past the second. A free position at the
        /// end is tied with FindBestEndNode against the last segment already built.
        /// </summary>
        private List<RouteSegment2> BuildSegments(List<PortReference> nodes, List<RouteCatalog> catalogs, ScanOptions options)
        {
            List<RouteSegment2> segments = new List<RouteSegment2>();
            for (int index = EmbeddedData2.ReadInt32(232); index < nodes.Count; index += EmbeddedData2.ReadInt32(320))
            {
                if (nodes[index].Port != null || nodes[index].PortNameOrCode != null)
                {
                    segments.Add(new RouteSegment2(GetPort(nodes[index])));
                }
                else if (nodes[index].LocationPoint != null)
                {
                    if (index + EmbeddedData2.ReadInt32(236) < nodes.Count)
                    {
                        RouteSegment2 next = null;
                        if (nodes[index + EmbeddedData2.ReadInt32(240)].Port != null || nodes[index + EmbeddedData2.ReadInt32(244)].PortNameOrCode != null)
                        {
                            next = new RouteSegment2(GetPort(nodes[index + EmbeddedData2.ReadInt32(248)]));
                        }
                        // This test follows the port test without else, so a following free
                        // position replaces any port-based next segment.
                        if (nodes[index + EmbeddedData2.ReadInt32(252)].LocationPoint != null)
                        {
                            GeoCoordinate nextPoint = GeoCoordinate.Create2(nodes[index + EmbeddedData2.ReadInt32(256)].LocationPoint.LatGeodetic, nodes[index + EmbeddedData2.ReadInt32(260)].LocationPoint.Longitude, (Phase2)EmbeddedData2.ReadInt32(264));
                            next = new RouteSegment2((StationNode)null, nextPoint);
                        }
                        GeoCoordinate start = GeoCoordinate.Create2(nodes[index].LocationPoint.LatGeodetic, nodes[index].LocationPoint.Longitude, (Phase2)EmbeddedData2.ReadInt32(268));
                        // The catalogs list is either one shared entry or one entry per position,
                        // chosen by comparing its count with an embedded value. An empty list
                        // makes this indexer throw.
                        RouteCatalog catalog = catalogs.Count == EmbeddedData2.ReadInt32(272) ? catalogs[EmbeddedData2.ReadInt32(276)] : catalogs[index];
                        RouteCandidate candidate = FindBestStartCandidate(calculator, start, next, catalog, options);
                        segments.Add(new RouteSegment2(start, candidate.CandidateNode));
                        if (nodes[index + EmbeddedData2.ReadInt32(280)].LocationPoint != null)
                        {
                            GeoCoordinate endPoint = GeoCoordinate.Create2(nodes[index + EmbeddedData2.ReadInt32(284)].LocationPoint.LatGeodetic, nodes[index + EmbeddedData2.ReadInt32(288)].LocationPoint.Longitude, (Phase2)EmbeddedData2.ReadInt32(292));
                            // The same candidate supplies both nodes: the start segment uses its
                            // CandidateNode and this end segment uses its TargetNode, so the two
                            // positions are joined through one measured network route.
                            segments.Add(new RouteSegment2(candidate.TargetNode, endPoint));
                            index += EmbeddedData2.ReadInt32(296);
                            continue;
                        }
                    }
                    if (index + EmbeddedData2.ReadInt32(300) == nodes.Count)
                    {
                        GeoCoordinate end = GeoCoordinate.Create2(nodes[index].LocationPoint.LatGeodetic, nodes[index].LocationPoint.Longitude, (Phase2)EmbeddedData2.ReadInt32(304));
                        RouteCatalog catalog = catalogs.Count == EmbeddedData2.ReadInt32(308) ? catalogs[EmbeddedData2.ReadInt32(316)] : catalogs[index - EmbeddedData2.ReadInt32(312)];
                        StationNode endNode = FindBestEndNode(calculator, end, segments.Last(), catalog, options);
                        segments.Add(new RouteSegment2(endNode, end));
                    }
                }
                else
                {
                    // A reference with no port, no name and no position cannot be placed on the
                    // network.
                    throw new PortLoadException(EmbeddedStringTable.ReadString(1609));
                }
            }
            return segments;
        }

        /// <summary>
        /// An attached RoutingPort wins over a name or code. The name or code goes through
        /// GetPortByCode, which throws when it is unknown.
        /// </summary>
        private RoutingPort GetPort(PortReference node)
        {
            if (node.Port != null)
            {
                return node.Port;
            }
            if (node.PortNameOrCode != null)
            {
                return GetPortByCode(node.PortNameOrCode);
            }
            throw new PortLoadException(EmbeddedStringTable.ReadString(1658));
        }

        /// <summary>
        /// Scans arbitrary points against ECA zones only. A zone's distance is the sum of
        /// DistanceToPrevious over points whose EcaZoneToPrevious is that exact Zone object,
        /// compared by reference. Zones at or below the embedded threshold are left out.
        /// </summary>
        public IReadOnlyList<ZoneDistance2> GetEcaDistances(IEnumerable<GeoPoint2> points)
        {
            IReadOnlyList<RoutePoint> routePoints;
            return GetEcaDistances(points, out routePoints);
        }

        public IReadOnlyList<ZoneDistance2> GetEcaDistances(IEnumerable<GeoPoint2> points, out IReadOnlyList<RoutePoint> routePoints)
        {
            routePoints = ScanZones(ToRoutePoints(points).ToList(), ecaZones);
            List<ZoneDistance2> distances = new List<ZoneDistance2>();
            foreach (Zone zone in EcaZones)
            {
                double distance = routePoints.Where(point => ReferenceEquals(point.EcaZoneToPrevious, zone)).Sum(point => point.DistanceToPrevious);
                if (distance > EmbeddedData2.ReadDouble(324))
                {
                    distances.Add(new ZoneDistance2(zone, distance));
                }
            }
            return distances;
        }

        /// <summary>
        /// The latitude message is formatted with two embedded integers. The longitude check has
        /// its own message.
        /// </summary>
        private static void VerifyNode(double latitude, double longitude)
        {
            if (!ValidateLatitude(latitude))
            {
                throw new PortValidationException(string.Format(EmbeddedStringTable.ReadString(1759), EmbeddedData2.ReadInt32(332), EmbeddedData2.ReadInt32(336)));
            }
            if (!ValidateLongitude(longitude))
            {
                throw new PortValidationException(EmbeddedStringTable.ReadString(1850));
            }
        }

        /// <summary>
        /// NaN counts as a valid latitude and the bounds are inclusive. For example, 90 and NaN
        /// pass while 90.5 fails.
        /// </summary>
        private static bool ValidateLatitude(double latitude)
        {
            if (double.IsNaN(latitude))
            {
                return true;
            }
            return !((latitude > 90) || (latitude < -90));
        }

        /// <summary>
        /// Unlike latitude, NaN fails here. The bounds are inclusive, so −180 and 180 pass while
        /// 180.5 fails.
        /// </summary>
        private static bool ValidateLongitude(double longitude)
        {
            return !double.IsNaN(longitude) && !((longitude > 180) || (longitude < -180));
        }

        /// <summary>
        /// Opens flagged catalog regions for ports whose code starts with one of three embedded
        /// prefixes. For each relevant catalog, four matches are tried in order: code substring,
        /// numbered neighbour codes, exact indicative position, then name containment. The first
        /// match that finds any regions opens them and moves on to the next catalog.
        /// </summary>
        private void OpenPortRegions(List<RouteSegment2> segments, List<RouteCatalog> catalogs)
        {
            for (int index = EmbeddedData2.ReadInt32(640); index < segments.Count; index += EmbeddedData2.ReadInt32(708))
            {
                RoutingPort port = segments[index].Port;
                if (port == null)
                {
                    continue;
                }
                if (!(port.Code.StartsWith(EmbeddedStringTable.ReadString(2610)) || port.Code.StartsWith(EmbeddedStringTable.ReadString(2615)) || port.Code.StartsWith(EmbeddedStringTable.ReadString(2620))))
                {
                    continue;
                }

                List<int> catalogIndexes;
                // With a single shared catalog, or for the first segment, one fixed catalog index
                // is used. The last segment uses one index offset from its own, and a middle
                // segment uses that offset index together with its own index.
                if (catalogs.Count == EmbeddedData2.ReadInt32(644) || index == 0)
                {
                    catalogIndexes = new List<int> { EmbeddedData2.ReadInt32(648) };
                }
                else if (index == segments.Count - EmbeddedData2.ReadInt32(652))
                {
                    catalogIndexes = new List<int> { index - EmbeddedData2.ReadInt32(656) };
                }
                else
                {
                    catalogIndexes = new List<int> { index - EmbeddedData2.ReadInt32(660), index };
                }

                foreach (int catalogIndex in catalogIndexes)
                {
                    // Matches when the port code appears inside the region code, its information
                    // text or any additional code, so a short port code can match several regions.
                    IEnumerable<RegionEntry> codeMatches = catalogs[catalogIndex].Regions.Where(region =>
                        region.Code.Contains(port.Code)
                        || region.Information.Contains(port.Code)
                        || region.AdditionalCodes.Exists(code => code.Contains(port.Code)));
                    // The Where query runs for Count and again for ToList; OpenIfFlagged is called
                    // on each match.
                    if (codeMatches != null && codeMatches.Count() > EmbeddedData2.ReadInt32(664))
                    {
                        codeMatches.ToList().ForEach(region => region.OpenIfFlagged());
                        continue;
                    }

                    if (port.Code.EndsWith(EmbeddedStringTable.ReadString(2625)))
                    {
                        // int.Parse throws FormatException when the characters taken after the
                        // embedded start offset are not all digits.
                        int number = int.Parse(port.Code.Substring(EmbeddedData2.ReadInt32(668)));
                        // For a code of the form prefix+N, the two neighbour codes are the same
                        // prefix with N minus one embedded step and N plus another, so a numbered
                        // port can match its adjacent numbered regions.
                        List<string> neighbourCodes = new List<string>
                        {
                            port.Code.Substring(EmbeddedData2.ReadInt32(672), EmbeddedData2.ReadInt32(676)) + (number - EmbeddedData2.ReadInt32(680)).ToString(),
                            port.Code.Substring(EmbeddedData2.ReadInt32(684), EmbeddedData2.ReadInt32(688)) + (number + EmbeddedData2.ReadInt32(692)).ToString()
                        };
                        IEnumerable<RegionEntry> neighbourMatches = catalogs[catalogIndex].Regions.Where(region =>
                            neighbourCodes.Contains(region.Code)
                            || neighbourCodes.Contains(region.Information)
                            || region.AdditionalCodes.Exists(code => neighbourCodes.Contains(code)));
                        if (neighbourMatches != null && neighbourMatches.Count() > EmbeddedData2.ReadInt32(696))
                        {
                            neighbourMatches.ToList().ForEach(region => region.OpenIfFlagged());
                            continue;
                        }
                    }

                    // Needs exact floating-point equality of degrees, so a region only matches
                    // when its indicative point is stored with the very same values as the port.
                    IEnumerable<RegionEntry> positionMatches = catalogs[catalogIndex].Regions.Where(region =>
                        region.IndicativePointPosition.Latitude.Degrees == port.LatGeodetic
                        && region.IndicativePointPosition.Longitude.Degrees == port.Lon);
                    if (positionMatches != null && positionMatches.Count() > EmbeddedData2.ReadInt32(700))
                    {
                        positionMatches.ToList().ForEach(region => region.OpenIfFlagged());
                        continue;
                    }

                    IEnumerable<RegionEntry> nameMatches = catalogs[catalogIndex].Regions.Where(region => port.Name.Contains(region.Name));
                    if (nameMatches != null && nameMatches.Count() > EmbeddedData2.ReadInt32(704))
                    {
                        nameMatches.ToList().ForEach(region => region.OpenIfFlagged());
                    }
                }
            }
        }

        /// <summary>
        /// Builds a coordinate from a RoutePoint using an embedded Phase2 value, the same way the
        /// other coordinate builders in this class do.
        /// </summary>
        private GeoCoordinate ToCoordinate(RoutePoint point)
        {
            return GeoCoordinate.Create2(point.LatGeodetic, point.Longitude, (Phase2)EmbeddedData2.ReadInt32(712));
        }

        /// <summary>
        /// Builds a fresh RoutePoint with the same fields but with the zone list taken from the
        /// current inside flags.
        /// </summary>
        private RoutePoint WithZoneFlags(RoutePoint point, Dictionary<Zone, bool> insideZones)
        {
            List<Zone> zones = GetActiveZones(insideZones);
            return new RoutePoint(point.Code, point.Name, point.IsFixed, point.DistanceToPrevious, point.GreatCircleToPrevious, zones, point.LatGeodetic, point.Longitude);
        }

        /// <summary>
        /// Collects zones currently flagged as inside. Overlap resolution runs only when the number
        /// of active zones of one embedded zone type exceeds an embedded limit.
        /// </summary>
        private static List<Zone> GetActiveZones(Dictionary<Zone, bool> insideZones)
        {
            List<Zone> active = insideZones.Where(pair => pair.Value).Select(pair => pair.Key).ToList();
            if (active.Count(zone => (int)zone.ZoneType == EmbeddedData2.ReadInt32(2952)) > EmbeddedData2.ReadInt32(716))
            {
                return ResolveOverlappingZones(active);
            }
            return active;
        }

        /// <summary>
        /// Changes and returns the list it receives. GetActiveZones passes a fresh ToList result,
        /// so the shared inside flags are not affected.
        /// </summary>
        private static List<Zone> ResolveOverlappingZones(List<Zone> zones)
        {
            List<Zone> matching = zones.Where(zone => (int)zone.ZoneType == EmbeddedData2.ReadInt32(2956)).ToList();
            if (matching.Count() < EmbeddedData2.ReadInt32(720))
            {
                return zones;
            }
            // Too many zones of the type throws. Fewer than the lower limit are returned
            // untouched.
            if (matching.Count() > EmbeddedData2.ReadInt32(724))
            {
                string names = string.Join(EmbeddedStringTable.ReadString(1253), matching.Select(zone => zone.Name));
                throw new Exception(EmbeddedStringTable.ReadString(2628) + names);
            }
            // Both embedded zone names must be present among the matching zones; any other
            // combination is reported as an error listing their names.
            if (!matching.Exists(zone => zone.Name == EmbeddedStringTable.ReadString(6152)) || !matching.Exists(zone => zone.Name == EmbeddedStringTable.ReadString(6205)))
            {
                string names = string.Join(EmbeddedStringTable.ReadString(1253), matching.Select(zone => zone.Name));
                throw new Exception(EmbeddedStringTable.ReadString(2628) + names);
            }
            // Single throws if the first name occurs more than once. Otherwise exactly that zone
            // is removed, and the second named zone stays in the list.
            Zone removed = zones.Single(zone => zone.Name == EmbeddedStringTable.ReadString(6152));
            int position = zones.IndexOf(removed);
            zones.RemoveAt(position);
            return zones;
        }

        /// <summary>
        /// Builds the label of an inserted crossing point. Events of one edge kind come first,
        /// sorted by zone name, then events of the other kind, each wrapped in embedded text and
        /// joined by the shared separator.
        /// </summary>
        private string DescribeZones(RouteNodeEntry entry)
        {
            IEnumerable<string> first = entry.EventingZones
                .Where(zone => (int)zone.Type == EmbeddedData2.ReadInt32(2960))
                .OrderBy(zone => zone.Zone.Name)
                .Select(zone => EmbeddedStringTable.ReadString(6226) + zone.Zone.Name + EmbeddedStringTable.ReadString(6237));
            IEnumerable<string> second = entry.EventingZones
                .Where(zone => (int)zone.Type == EmbeddedData2.ReadInt32(2964))
                .OrderBy(zone => zone.Zone.Name)
                .Select(zone => EmbeddedStringTable.ReadString(6248) + zone.Zone.Name + EmbeddedStringTable.ReadString(6237));
            return string.Join(EmbeddedStringTable.ReadString(1253), first.Concat(second));
        }

        /// <summary>
        /// Replaces every leg's points with scanned points first, because the ECA totals below read
        /// the zone references those points carry. SetNotices is always called, even with an empty
        /// list.
        /// </summary>
        private void ScanZones(Voyage2 voyage, ScanOptions options)
        {
            foreach (Leg2 leg in voyage.Legs)
            {
                leg.SetPoints(ScanZones(leg.Points, options));
            }

            List<ZoneDistance2> notices = new List<ZoneDistance2>();
            if (options.EnableEcaScanning)
            {
                foreach (Zone zone in EcaZones)
                {
                    double distance = voyage.Legs.Sum(leg => leg.Points
                        .Where(point => ReferenceEquals(point.EcaZoneToPrevious, zone))
                        .Sum(point => point.DistanceToPrevious));
                    if (distance > EmbeddedData2.ReadDouble(728))
                    {
                        notices.Add(new ZoneDistance2(zone, distance));
                    }
                }
            }
            voyage.SetNotices(notices);
        }

        /// <summary>
        /// Builds one zone list from the enabled categories in a fixed order: ECA, anti-piracy,
        /// load line, MARPOL.
        /// </summary>
        private List<RoutePoint> ScanZones(IReadOnlyList<RoutePoint> points, ScanOptions options)
        {
            List<Zone> zones = new List<Zone>();
            if (options.EnableEcaScanning)
            {
                zones.AddRange(ecaZones);
            }
            if (options.EnableAntipiracyScanning)
            {
                zones.AddRange(antiPiracyZones);
            }
            if (options.EnableLoadLineZoneScanning)
            {
                zones.AddRange(loadLineZones);
            }
            if (options.EnableMarpolScanning)
            {
                zones.AddRange(marpolZones);
            }
            return ScanZones(points, (IReadOnlyList<Zone>)zones);
        }

        /// <summary>
        /// Splits every stretch between consecutive points at zone boundary crossings, inserting
        /// named points and keeping a per-zone inside flag as it walks along the route.
        /// </summary>
        private List<RoutePoint> ScanZones(IReadOnlyList<RoutePoint> points, IReadOnlyList<Zone> zones)
        {
            // With no zones there is nothing to split, and a plain copy of the list is returned.
            if (!zones.Any())
            {
                return new List<RoutePoint>(points);
            }

            List<RoutePoint> result = new List<RoutePoint>();
            RoutePoint lastAdded = null;
            // First throws on an empty point list. Aggregate without a seed throws for a zone with
            // no areas. Otherwise a zone starts as inside when any of its areas overlaps the first
            // point.
            GeoCoordinate start = ToCoordinate(points.First());
            Dictionary<Zone, bool> insideZones = zones.ToDictionary(zone => zone, zone => zone.Areas.Select(area => area.Overlaps(start)).Aggregate((x, y) => x | y));
            result.Add(WithZoneFlags(points[EmbeddedData2.ReadInt32(736)], insideZones));

            for (int i = EmbeddedData2.ReadInt32(740); i < points.Count; i += EmbeddedData2.ReadInt32(772))
            {
                int previousIndex = i - EmbeddedData2.ReadInt32(744);
                int currentIndex = i;
                GeoCoordinate from = GeoCoordinate.Create2(points[previousIndex].LatGeodetic, points[previousIndex].Longitude, (Phase2)EmbeddedData2.ReadInt32(748));
                GeoCoordinate to = GeoCoordinate.Create2(points[currentIndex].LatGeodetic, points[currentIndex].Longitude, (Phase2)EmbeddedData2.ReadInt32(752));
                // Each point's GreatCircleToPrevious chooses whether its incoming stretch is
                // measured along a geodesic or a rhumb line, and crossing points are searched
                // along that same path.
                Interval interval = CreateInterval(from, to, points[currentIndex].GreatCircleToPrevious);
                List<RouteNodeEntry> crossings = FindZoneCrossings(interval, zones, insideZones);
                GeoCoordinate lastPoint = from;

                foreach (RouteNodeEntry crossing in crossings)
                {
                    if (lastAdded != null)
                    {
                        // Once a point has been inserted, a crossing is dropped when it lies
                        // farther than Length3.Minimum from that point and none of its events
                        // passes the test below. The test compares each event's edge kind and its
                        // zone's current flag with embedded values.
                        if (!crossing.Point.IsWithinDistance(ToCoordinate(lastAdded), Length3.Minimum)
                            && !crossing.EventingZones.Any(entry =>
                            {
                                if ((int)entry.Type == EmbeddedData2.ReadInt32(2988) && insideZones[entry.Zone])
                                {
                                    return EmbeddedData2.ReadInt32(3000) != 0;
                                }
                                if ((int)entry.Type == 0)
                                {
                                    return (insideZones[entry.Zone] ? 1 : 0) == EmbeddedData2.ReadInt32(2992);
                                }
                                return EmbeddedData2.ReadInt32(2996) != 0;
                            }))
                        {
                            continue;
                        }
                    }

                    // The inserted point's distance covers only the stretch from the previous
                    // crossing, or the stretch start, up to this crossing.
                    Interval part = CreateInterval(lastPoint, crossing.Point, points[currentIndex].GreatCircleToPrevious);
                    string name = DescribeZones(crossing);
                    int isFixed = EmbeddedData2.ReadInt32(756);
                    double distance = part.Separation().GetValueIn((Length3.LengthUnit)EmbeddedData2.ReadInt32(760));
                    bool greatCircle = points[currentIndex].GreatCircleToPrevious;
                    // Zones are read before the flags change, so the inserted point records the
                    // zones in force on the stretch leading up to it.
                    List<Zone> activeZones = GetActiveZones(insideZones);
                    double latitude = crossing.Point.Latitude.Degrees;
                    RoutePoint routePoint = new RoutePoint(null, name, isFixed != 0, distance, greatCircle, activeZones, latitude, crossing.Point.Longitude.Degrees);
                    result.Add(routePoint);
                    lastAdded = routePoint;
                    lastPoint = crossing.Point;
                    foreach (EventingZoneEntry entry in crossing.EventingZones)
                    {
                        // Each zone named by the crossing gets a new flag from comparing its old
                        // flag, as 0 or 1, with an embedded value.
                        insideZones[entry.Zone] = (insideZones[entry.Zone] ? 1 : 0) == EmbeddedData2.ReadInt32(764);
                    }
                }

                if (crossings.Any())
                {
                    // Writes the remaining distance, from the last crossing to the point, onto the
                    // original RoutePoint object. This way the lengths of the inserted points and
                    // the original point together cover the stretch.
                    Interval tail = CreateInterval(lastPoint, to, points[currentIndex].GreatCircleToPrevious);
                    RoutePoint current = points[currentIndex];
                    current.DistanceToPrevious = tail.Separation().GetValueIn((Length3.LengthUnit)EmbeddedData2.ReadInt32(768));
                }
                result.Add(WithZoneFlags(points[currentIndex], insideZones));
            }
            return result;
        }

        /// <summary>
        /// Lazy iterator that measures each point against the one before it, using the same
        /// geodesic-or-rhumb choice as the scan. The first point gets an embedded distance instead.
        /// </summary>
        private IEnumerable<RoutePoint> ToRoutePoints(IEnumerable<GeoPoint2> points)
        {
            GeoPoint2 previous = null;
            foreach (GeoPoint2 point in points)
            {
                if (previous == null)
                {
                    yield return new RoutePoint(point, EmbeddedData2.ReadDouble(3028));
                }
                else
                {
                    GeoCoordinate from = GeoCoordinate.Create2(previous.LatGeodetic, previous.Longitude, (Phase2)EmbeddedData2.ReadInt32(3048));
                    GeoCoordinate to = GeoCoordinate.Create2(point.LatGeodetic, point.Longitude, (Phase2)EmbeddedData2.ReadInt32(3052));
                    Interval interval = CreateInterval(from, to, point.GreatCircleToPrevious);
                    Length3 separation = interval.Separation();
                    yield return new RoutePoint(point, separation.GetValueIn((Length3.LengthUnit)EmbeddedData2.ReadInt32(3056)));
                }
                previous = point;
            }
        }

        /// <summary>
        /// Finds the points where an interval enters or leaves each zone. Every area is clipped and
        /// areas without hits are dropped. Hits across more areas than an embedded limit are merged
        /// and sorted along the interval; otherwise the zone is used only when exactly the expected
        /// number of areas was hit.
        /// </summary>
        private List<RouteNodeEntry> FindZoneCrossings(Interval interval, IReadOnlyList<Zone> zones, IReadOnlyDictionary<Zone, bool> insideZones)
        {
            List<RouteNodeEntry> entries = new List<RouteNodeEntry>();
            foreach (Zone zone in zones)
            {
                bool inside = insideZones[zone];
                List<List<Polygon2.Segment>> clipped = zone.Areas
                    .Select(area => area.ClipSegments(interval).ToList())
                    .Where(segments => segments.Any())
                    .ToList();

                List<Polygon2.Segment> zoneSegments;
                if (clipped.Count > EmbeddedData2.ReadInt32(780))
                {
                    zoneSegments = interval.SortPoints(clipped.SelectMany(segments => segments)).ToList();
                }
                else
                {
                    if (clipped.Count != EmbeddedData2.ReadInt32(784))
                    {
                        continue;
                    }
                    zoneSegments = clipped[EmbeddedData2.ReadInt32(788)];
                }

                Polygon2.Segment skipped = null;
                foreach (Polygon2.Segment segment in zoneSegments)
                {
                    // A segment whose kind does not fit the zone's current flag is held as skipped
                    // instead of recorded.
                    bool isSecondKind = (int)segment.Type == EmbeddedData2.ReadInt32(792);
                    if ((int)segment.Type == EmbeddedData2.ReadInt32(796) && !inside || isSecondKind & inside)
                    {
                        skipped = segment;
                    }
                    else
                    {
                        if (skipped != null)
                        {
                            // A recorded segment is dropped when the held one is farther than an
                            // embedded distance in metres and of a different kind.
                            if (!skipped.Point.IsWithinDistance(segment.Point, Length3.FromMeters(EmbeddedData2.ReadDouble(800))) && skipped.Type != segment.Type)
                            {
                                continue;
                            }
                        }
                        entries.Add(new RouteNodeEntry(segment.Point, zone, segment.Type));
                        // Each recorded crossing updates the local flag, so the next segment of
                        // the same zone is judged against the new state.
                        inside = (inside ? 1 : 0) == EmbeddedData2.ReadInt32(808);
                    }
                }
            }

            // For each existing entry whose point is not within the embedded distance of the new
            // entry, the new entry's first event is appended to that entry. The merged flag, taken
            // from embedded values, then decides whether the new entry is also kept.
            List<RouteNodeEntry> unique = new List<RouteNodeEntry>();
            foreach (RouteNodeEntry entry in entries)
            {
                bool merged = EmbeddedData2.ReadInt32(812) != 0;
                foreach (RouteNodeEntry existing in unique)
                {
                    if (!entry.Point.IsWithinDistance(existing.Point, Length3.FromMeters(EmbeddedData2.ReadDouble(816))))
                    {
                        existing.EventingZones.Add(entry.EventingZones[EmbeddedData2.ReadInt32(824)]);
                        merged = EmbeddedData2.ReadInt32(828) != 0;
                    }
                }
                if (!merged)
                {
                    unique.Add(entry);
                }
            }

            // Sorting along the interval happens only when the events cover more distinct zone
            // names than an embedded count; otherwise the per-zone order from the loop above is
            // kept.
            if (entries.Select(entry => entry.EventingZones[EmbeddedData2.ReadInt32(2968)].Zone.Name).Distinct().Count() > EmbeddedData2.ReadInt32(832))
            {
                unique = interval.SortPoints(unique).ToList();
            }
            foreach (RouteNodeEntry entry in unique)
            {
                entry.RemovePairedZones();
            }
            // Entries left with no events after RemovePairedZones are removed, so they add no
            // points to the route.
            return unique.Where(entry => entry.EventingZones.Any()).ToList();
        }

        /// <summary>
        /// True gives a geodesic and false a rhumb line between the same two coordinates.
        /// </summary>
        private Interval CreateInterval(GeoCoordinate from, GeoCoordinate to, bool greatCircle)
        {
            if (greatCircle)
            {
                return new GeodesicCurve(from, to);
            }
            return new RhumbLine(from, to);
        }

        private double GetLegDistance(Leg2 leg)
        {
            return leg.Distance;
        }

        /// <summary>
        /// A port gives its single node, or its full sub-node list when it uses assisted routing.
        /// Any other segment gives a one-element list with NodeIn, or NodeOut if NodeIn is null.
        /// </summary>
        private List<StationNode> GetNodes(RouteSegment2 segment)
        {
            if (segment.Port != null)
            {
                if (!segment.Port.IsAssistedRoutingPort)
                {
                    return new List<StationNode> { segment.Port.Node };
                }
                return segment.Port.SubNodes;
            }
            return new List<StationNode> { segment.NodeIn ?? segment.NodeOut };
        }

        /// <summary>
        /// Starts from one empty chain and lets ExpandChains add one node per segment.
        /// </summary>
        private List<RouteChain> BuildChains(List<RouteSegment2> segments)
        {
            List<RouteChain> chains = new List<RouteChain> { new RouteChain() };
            return ExpandChains(segments, EmbeddedData2.ReadInt32(836), chains);
        }

        /// <summary>
        /// Recurses once per segment. Copies are taken before the first node is appended in place,
        /// and every further node of the segment adds one new chain per copy. So the chain count is
        /// multiplied by one plus the number of extra nodes taken at each segment.
        /// </summary>
        private List<RouteChain> ExpandChains(List<RouteSegment2> segments, int index, List<RouteChain> chains)
        {
            if (index >= segments.Count)
            {
                return chains;
            }
            List<StationNode> nodes = GetNodes(segments[index]);
            List<RouteChain> copies = chains.Select(chain => new RouteChain(chain)).ToList();
            foreach (RouteChain chain in chains)
            {
                chain.Add(nodes[EmbeddedData2.ReadInt32(840)]);
            }
            if (nodes.Count > EmbeddedData2.ReadInt32(844))
            {
                for (int nodeIndex = EmbeddedData2.ReadInt32(848); nodeIndex < nodes.Count; nodeIndex += EmbeddedData2.ReadInt32(852))
                {
                    foreach (RouteChain copy in copies)
                    {
                        RouteChain chain = new RouteChain(copy);
                        chain.Add(nodes[nodeIndex]);
                        chains.Add(chain);
                    }
                }
            }
            return ExpandChains(segments, index + EmbeddedData2.ReadInt32(856), chains);
        }

        /// <summary>
        /// Passes the ids of regions whose IsOpen state matches an embedded flag, together with the
        /// catalog's routing switches and the advanced voyage options.
        /// options.AdvancedVoyageOptions must not be null.
        /// </summary>
        private RouteResult FindRoute(StationNode from, StationNode to, RouteCatalog catalog, ScanOptions options)
        {
            List<int> regionIds = catalog.Regions
                .Where(region => (region.IsOpen ? 1 : 0) == EmbeddedData2.ReadInt32(2972))
                .Select(region => region.Id)
                .ToList();
            return calculator.FindRoute(from, to, catalog.UseEnvNavRegRouting, regionIds, GetAntiPiracyCodes(catalog.UseAntiPiracyRouting), options.AdvancedVoyageOptions.UseFullMajorRouteSplicing, options.AdvancedVoyageOptions.IgnoreAllRouting);
        }

        /// <summary>
        /// ExtraAreaCodes is returned as the same list instance, so changes the calculator makes to
        /// it would show through the public field.
        /// </summary>
        private List<string> GetAntiPiracyCodes(bool useAntiPiracy)
        {
            if (ExtraAreaCodes != null)
            {
                return ExtraAreaCodes;
            }
            List<string> codes = new List<string>();
            if (useAntiPiracy)
            {
                codes.Add(AntiPiracyRoutingCode);
            }
            return codes;
        }

        /// <summary>
        /// Mutable result of the start and end searches. Distance includes any geodesic lead or
        /// tail, and TargetNode is only set by the start search.
        /// </summary>
        private class RouteCandidate
        {
            public StationNode CandidateNode;
            public Length3 Distance;
            public StationNode TargetNode;
        }

        /// <summary>
        /// A crossing position with one or more zone events. It implements IPointHolder so that
        /// Interval.SortPoints can order entries along an interval.
        /// </summary>
        private class RouteNodeEntry : Interval.IPointHolder
        {
            private readonly GeoCoordinate point;
            private readonly List<EventingZoneEntry> eventingZones = new List<EventingZoneEntry>();

            public RouteNodeEntry(GeoCoordinate point, Zone zone, Polygon2.EdgeKind type)
            {
                this.point = point;
                EventingZones.Add(new EventingZoneEntry(zone, type));
            }

            public GeoCoordinate Point
            {
                get { return point; }
            }

            public List<EventingZoneEntry> EventingZones
            {
                get { return eventingZones; }
            }

            /// <summary>
            /// Removes every event of a zone that appears more than an embedded number of times at
            /// this point. The distinct zones are copied with ToList first, so RemoveAll does not
            /// change the sequence being looped over.
            /// </summary>
            public void RemovePairedZones()
            {
                foreach (Zone zone in EventingZones.Select(entry => entry.Zone).Distinct().ToList())
                {
                    if (EventingZones.Count(entry => ReferenceEquals(entry.Zone, zone)) > EmbeddedData2.ReadInt32(2940))
                    {
                        EventingZones.RemoveAll(entry => ReferenceEquals(entry.Zone, zone));
                    }
                }
            }
        }

        /// <summary>
        /// Fixed pair of a zone and the edge kind at which the crossing met it.
        /// </summary>
        private class EventingZoneEntry
        {
            private readonly Zone zone;
            private readonly Polygon2.EdgeKind type;

            public EventingZoneEntry(Zone zone, Polygon2.EdgeKind type)
            {
                this.zone = zone;
                this.type = type;
            }

            public Zone Zone
            {
                get { return zone; }
            }

            public Polygon2.EdgeKind Type
            {
                get { return type; }
            }
        }

        /// <summary>
        /// One candidate sequence of network nodes, one per segment. The copy constructor copies
        /// the nodes so that branches in ExpandChains can grow apart.
        /// </summary>
        private class RouteChain : List<StationNode>
        {
            public RouteChain()
            {
            }

            public RouteChain(IEnumerable<StationNode> nodes) : base(nodes)
            {
            }
        }
    }
}
