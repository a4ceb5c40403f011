/*
 * Builds, saves and reloads a latitude/longitude grid of cells, each holding a list of nearby
 * graph nodes and a bag of "bridge" nodes taken from edges whose paths pass through that cell.
 * Build first collects each directed edge of a RoadGraph once, with a path shape that depends on
 * whether it is one-way. It then resets the grid, walks every edge path tile by tile with NextTile
 * and FindTileNear, fills each square's nodes from the graph's spatial index, and writes a binary
 * cache and a text cache. Load reads the binary layout back into the grid, and GetCell looks up
 * the cell for a coordinate, returning an empty cell when none is stored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Routing
{
    internal class RouteGrid
    {
        internal const int NorthernBound = 78;
        internal const int SouthernBound = -57;
        internal const int WesternBound = -180;
        internal const int EasternBound = 180;
        /// <summary>
        /// Header prefix that both caches start with and that Load requires; built from the version
        /// passed to the constructor.
        /// </summary>
        private readonly string cachePrefix;

        /// <summary>
        /// Each distinct directed edge, keyed by GetEdgeKey, paired with the path shape used to
        /// walk it across tiles. It is filled by CollectEdges and read by AssignEdgesToCells.
        /// </summary>
        private readonly Dictionary<string, Tuple<Edge, Interval>> edges = new Dictionary<string, Tuple<Edge, Interval>>();

        /// <summary>
        /// Grid storage indexed by latitude and longitude minus offsets read from EmbeddedData2.
        /// Slots stay null until ResetCells fills them or Load writes them.
        /// </summary>
        private Cell[,] cells = new Cell[EmbeddedData2.ReadInt32(2114), EmbeddedData2.ReadInt32(2118)];

        /// <summary>
        /// Running count of processed edges, used only to print progress. It is never reset, so it
        /// keeps counting across Build calls.
        /// </summary>
        private int processedCount = EmbeddedData2.ReadInt32(2122);

        public RouteGrid(string version, DateTime created)
        {
            this.cachePrefix = "sweep_" + version;
        }

        /// <summary>
        /// Fills the grid from a binary cache in the layout WriteBinaryCache produces: a
        /// length-prefixed header string, then for each cell its latitude, longitude, node count,
        /// node ids, bridge count and bridge ids. Ids are turned back into nodes through
        /// graph.GetWaypoint. The grid is not reset first, so cells that are absent from the file
        /// keep their earlier contents or stay null.
        /// </summary>
        public void Load(RoadGraph graph, string path)
        {
            if (!File.Exists(path))
            {
                throw new PortException("Sweep cache file does not exist. Path = " + path);
            }

            // FileMode, FileAccess and FileShare are cast from integers read from EmbeddedData2.
            using (FileStream stream = new FileStream(path, (FileMode)EmbeddedData2.ReadInt32(1442), (FileAccess)EmbeddedData2.ReadInt32(1446), (FileShare)EmbeddedData2.ReadInt32(1450)))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // ReadString matches BinaryWriter.Write(string) in WriteBinaryCache. A header
                // without the expected prefix throws before any cell is read.
                this.ValidateHeader(reader.ReadString());
                // Records are read back to back until the end of the stream. A file cut off inside
                // a record makes a BinaryReader read fail with an end-of-stream exception.
                while (stream.Position < stream.Length)
                {
                    int latitude = reader.ReadInt32();

                    int longitude = reader.ReadInt32();

                    int nodeCount = reader.ReadInt32();

                    List<StationNode> nodes = new List<StationNode>();

                    int m = EmbeddedData2.ReadInt32(1454);

                    while (m < nodeCount)
                    {
                        nodes.Add(graph.GetWaypoint(reader.ReadInt32()));
                        m += EmbeddedData2.ReadInt32(1458);
                    }

                    int bridgeCount = reader.ReadInt32();

                    // Bridges are stored in a ConcurrentBag here as well, so a loaded cell has the
                    // same shape as a built one.
                    ConcurrentBag<StationNode> bridges = new ConcurrentBag<StationNode>();
                    for (int p = EmbeddedData2.ReadInt32(1462); p < bridgeCount; p += EmbeddedData2.ReadInt32(1466))
                    {
                        bridges.Add(graph.GetWaypoint(reader.ReadInt32()));
                    }
                    // The read latitude and longitude become array indices by subtracting embedded
                    // offsets. A value outside the grid throws IndexOutOfRangeException and stops
                    // the load.
                    this.cells[latitude - EmbeddedData2.ReadInt32(1470), longitude - EmbeddedData2.ReadInt32(1474)] = new Cell
                    {
                        Nodes = nodes,
                        Bridges = bridges
                    };
                }
            }
        }

        /// <summary>
        /// Accepts any header that starts with the prefix, so extra text after it is allowed.
        /// Otherwise it throws a PortException whose message is concatenated from the parts array,
        /// with each part stored at an index read from EmbeddedData2.
        /// </summary>
        private void ValidateHeader(string header)
        {
            if (!header.StartsWith(this.cachePrefix))
            {
                string[] parts = new string[EmbeddedData2.ReadInt32(1478)];
                parts[EmbeddedData2.ReadInt32(1482)] = "File is not a valid sweep cache file. File = \"";
                parts[EmbeddedData2.ReadInt32(1486)] = header;
                parts[EmbeddedData2.ReadInt32(1490)] = "\".  Expected to start with \"";
                parts[EmbeddedData2.ReadInt32(1494)] = this.cachePrefix;
                parts[EmbeddedData2.ReadInt32(1498)] = "\", but did not.";
                parts[EmbeddedData2.ReadInt32(1502)] = Environment.NewLine;
                parts[EmbeddedData2.ReadInt32(1506)] = "Skipping load of sweep data and cache rebuild has been attempted.";
                throw new PortException(string.Concat(parts));
            }
        }

        /// <summary>
        /// Maps a coordinate to its cell. It never returns null: coordinates outside the array and
        /// slots never filled both give a new empty Cell, whose Nodes and Bridges are null.
        /// </summary>
        public Cell GetCell(GeoCoordinate position)
        {
            // The int cast truncates toward zero, for example -2.5 becomes -2. The branch below
            // adjusts negative-side values using a threshold and an amount read from
            // EmbeddedData2.
            int latitude = (int)position.Latitude.Degrees;

            if (position.Latitude.Degrees < EmbeddedData2.ReadDouble(1510))
            {
                latitude -= EmbeddedData2.ReadInt32(1518);
            }

            int longitude = (int)position.Longitude.Degrees;

            if (position.Longitude.Degrees < EmbeddedData2.ReadDouble(1522))
            {
                longitude -= EmbeddedData2.ReadInt32(1530);
            }

            Cell cell = null;
            // An out-of-range index is swallowed on purpose, so a lookup outside the grid falls
            // through to the empty-cell result below.
            try
            {
                cell = this.cells[latitude - EmbeddedData2.ReadInt32(1534), longitude - EmbeddedData2.ReadInt32(1538)];
            }
            catch (IndexOutOfRangeException)
            {
            }

            if (cell == null)
            {
                cell = new Cell();
            }

            return cell;
        }

        /// <summary>
        /// Order matters: CollectEdges must fill the edges dictionary before BuildCells walks it.
        /// The upperAir flag only selects the output file names.
        /// </summary>
        public void Build(RoadGraph graph, bool upperAir)
        {
            this.CollectEdges(graph);
            this.BuildCells(graph, upperAir);
        }

        /// <summary>
        /// Visits every edge of every node. Because the key is "FromId_ToId", for example "12_7",
        /// the edges A→B and B→A are both kept, while a repeat of the same directed pair is
        /// skipped.
        /// </summary>
        private void CollectEdges(RoadGraph graph)
        {
            foreach (StationNode node in graph.Nodes)
            {
                foreach (Edge edge in node.Edges)
                {
                    string key = GetEdgeKey(edge);
                    if (!this.edges.ContainsKey(key))
                    {
                        Interval interval;
                        // One-way edges are walked along a GeodesicCurve, and all other edges
                        // along a RhumbLine between the same two endpoints.
                        if (edge.IsOneWay)
                        {
                            interval = new GeodesicCurve(ToCoordinate(edge.From), ToCoordinate(edge.To));
                        }
                        else
                        {
                            interval = new RhumbLine(ToCoordinate(edge.From), ToCoordinate(edge.To));
                        }
                        this.edges.Add(key, new Tuple<Edge, Interval>(edge, interval));
                    }
                }
            }
        }

        /// <summary>
        /// ResetCells must run first so every Bridges bag and Nodes list exists before the parallel
        /// passes add to them. Both cache files are then written from the finished grid.
        /// </summary>
        private void BuildCells(RoadGraph graph, bool upperAir)
        {
            this.ResetCells();
            this.AssignEdgesToCells();
            this.AssignNodesToCells(graph);
            string groundPath;
            if (!upperAir)
            {
                // These are relative paths, so the caches are created in the process's current
                // directory, whatever path Load was given.
                groundPath = "sweep_ground_cache";
            }
            else
            {
                groundPath = "upper_air_sweep_ground_cache";
            }
            this.WriteBinaryCache(groundPath);
            string textPath;
            if (!upperAir)
            {
                textPath = "sweep_path_cache";
            }
            else
            {
                textPath = "upper_air_sweep_path_cache";
            }
            this.WriteTextCache(textPath);
        }

        /// <summary>
        /// Replaces the grid with a new array and puts an empty Cell, with an empty bag and list,
        /// in every slot inside the latitude and longitude range read from EmbeddedData2. Any cell
        /// outside that range stays null.
        /// </summary>
        internal void ResetCells()
        {
            this.cells = new Cell[EmbeddedData2.ReadInt32(1542), EmbeddedData2.ReadInt32(1546)];
            int latitude = EmbeddedData2.ReadInt32(1550);
            while (latitude <= EmbeddedData2.ReadInt32(1578))
            {
                for (int longitude = EmbeddedData2.ReadInt32(1554); longitude <= EmbeddedData2.ReadInt32(1570); longitude += EmbeddedData2.ReadInt32(1566))
                {
                    this.cells[latitude - EmbeddedData2.ReadInt32(1558), longitude - EmbeddedData2.ReadInt32(1562)] = new Cell
                    {
                        Bridges = new ConcurrentBag<StationNode>(),
                        Nodes = new List<StationNode>()
                    };
                }
                latitude += EmbeddedData2.ReadInt32(1574);
            }
        }

        /// <summary>
        /// Runs ProcessEdge on all collected edges in parallel. Many edges can add to the same cell
        /// at the same time, which is why Cell.Bridges is a ConcurrentBag. The step count each call
        /// returns is not kept.
        /// </summary>
        private void AssignEdgesToCells()
        {
            Console.WriteLine(string.Format("{0}  Parallelized the creation of VisRadConnections; {1} connections found", DateTime.Now, this.edges.Count));

            Parallel.ForEach(this.edges.Values, edge =>
            {
                int steps = this.ProcessEdge(edge);
            });
            Console.WriteLine(string.Format("{0}  Done pre - calculating Ground Grid Squares", DateTime.Now));
        }

        /// <summary>
        /// Fills each square's Nodes list with the nodes FindNodesNear returns for it. Rows are
        /// handled one at a time, and the columns of a row run in parallel.
        /// </summary>
        private void AssignNodesToCells(RoadGraph graph)
        {
            Console.WriteLine(string.Format("{0}  Started Calculating Grid Squares", DateTime.Now));
            // The spatial index must exist before FindNearestIndexed is called inside the loop.
            graph.BuildSpatialIndex();
            // longitude and lastLongitude feed only the progress line printed for each row.
            int lastLongitude = EmbeddedData2.ReadInt32(1582);
            int longitude = EmbeddedData2.ReadInt32(1586);
            int row = EmbeddedData2.ReadInt32(1590);
            while (row < EmbeddedData2.ReadInt32(1610))
            {
                string format = "Lon  {0}  ;  {1}";
                int current = longitude;
                longitude = current + EmbeddedData2.ReadInt32(1594);
                Console.WriteLine(string.Format(format, current, lastLongitude));
                // The column indices for the row; the start and count of this range come from
                // EmbeddedData2.
                List<int> columns = Enumerable.ToList<int>(Enumerable.Range(EmbeddedData2.ReadInt32(1598), EmbeddedData2.ReadInt32(1602)));
                int currentRow = row;
                // Within one row, each column writes to a different cell, so each plain
                // List<StationNode> is written by only one thread at a time.
                Parallel.ForEach<int>(columns, column =>
                {
                    int top = currentRow + EmbeddedData2.ReadInt32(3572);
                    int right = column + EmbeddedData2.ReadInt32(3576);
                    Polygon2 square = CreateSquare(top, column, right, currentRow);
                    this.FindNodesNear(square, graph).ForEach(node => this.cells[currentRow - EmbeddedData2.ReadInt32(3580), column - EmbeddedData2.ReadInt32(3584)].Nodes.Add(node));
                });
                row += EmbeddedData2.ReadInt32(1606);
            }
            Console.WriteLine(string.Format("{0}  Done Calculating Grid Squares", DateTime.Now));
        }

        /// <summary>
        /// Walks one edge's path across the grid. It adds both endpoint nodes to the Bridges of the
        /// start tile and of each tile NextTile reaches, and returns how many steps were taken.
        /// </summary>
        internal int ProcessEdge(Tuple<Edge, Interval> entry)
        {
            // The shared counter is incremented from parallel callers. Every embedded-count
            // multiple prints the count as progress.
            this.processedCount += EmbeddedData2.ReadInt32(1614);
            if (this.processedCount % EmbeddedData2.ReadInt32(1618) == 0)
            {
                Console.Write(string.Format("{0}\t", this.processedCount));
            }
            int steps = EmbeddedData2.ReadInt32(1622);
            Edge edge = entry.Item1;
            Interval interval = entry.Item2;
            double startLatitude = interval.Start.Latitude.Degrees;
            // An edge whose latitude span or longitude span is below an embedded threshold returns
            // right away, before its endpoints are added to any cell.
            if (Math.Abs(startLatitude - interval.End.Latitude.Degrees) < EmbeddedData2.ReadDouble(1626))
            {
                return EmbeddedData2.ReadInt32(1642);
            }
            double startLongitude = interval.Start.Longitude.Degrees;
            if (Math.Abs(startLongitude - interval.End.Longitude.Degrees) < EmbeddedData2.ReadDouble(1634))
            {
                return EmbeddedData2.ReadInt32(1642);
            }
            // The target square comes from node coordinates rounded down, the same way the start
            // square is computed.
            int toLatitude = (int)Math.Floor(edge.To.LatGeodetic);
            int toLongitude = (int)Math.Floor(edge.To.Longitude);
            // Start tile by flooring the From node's coordinates, for example (45.7, -73.2) gives
            // tile (45, -74). Directions keeps TileKey's default single entry.
            TileKey start = new TileKey
            {
                Latitude = (int)Math.Floor(edge.From.LatGeodetic),
                Longitude = (int)Math.Floor(edge.From.Longitude)
            };
            // The start tile always gets the endpoints, even when no step is taken afterwards.
            AddEdgeEnds(edge, this.cells[start.Latitude - EmbeddedData2.ReadInt32(1646), start.Longitude - EmbeddedData2.ReadInt32(1650)].Bridges);
            TileKey tile = start;
            do
            {
                steps += EmbeddedData2.ReadInt32(1654);
                // NextTile returns null when the path crosses no side it is allowed to leave by,
                // which ends the walk.
                tile = NextTile(tile, interval);
                if (tile == null)
                {
                    break;
                }
                AddEdgeEnds(edge, this.cells[tile.Latitude - EmbeddedData2.ReadInt32(1658), tile.Longitude - EmbeddedData2.ReadInt32(1662)].Bridges);
                // Besides reaching the target tile itself, the walk also stops at the tiles beside
                // it checked below, and at the tile the loop condition tests with further embedded
                // offsets.
                if (tile.Latitude == toLatitude && tile.Longitude == toLongitude)
                {
                    break;
                }
                if (tile.Latitude == toLatitude)
                {
                    if (tile.Longitude + EmbeddedData2.ReadInt32(1666) == toLongitude)
                    {
                        break;
                    }
                }
                if (tile.Latitude + EmbeddedData2.ReadInt32(1670) == toLatitude && tile.Longitude == toLongitude)
                {
                    break;
                }
            }
            while (tile.Latitude + EmbeddedData2.ReadInt32(1674) != toLatitude || tile.Longitude + EmbeddedData2.ReadInt32(1678) != toLongitude);
            return steps;
        }

        /// <summary>
        /// Builds the four sides of the tile's square as RhumbLines between corner points derived
        /// from the tile's integer corner and embedded offsets. It returns the directions whose
        /// side the interval overlaps, leaving out those already in tile.Directions.
        /// </summary>
        internal static List<Direction2> GetOpenDirections(TileKey tile, Interval interval)
        {
            RhumbLine southSide = new RhumbLine(GeoCoordinate.Create2(tile.Latitude, tile.Longitude, (Phase2)EmbeddedData2.ReadInt32(1682)), GeoCoordinate.Create2(tile.Latitude, tile.Longitude + EmbeddedData2.ReadInt32(1686), (Phase2)EmbeddedData2.ReadInt32(1690)));
            RhumbLine westSide = new RhumbLine(GeoCoordinate.Create2((double)tile.Latitude, (double)tile.Longitude, (Phase2)EmbeddedData2.ReadInt32(1694)), GeoCoordinate.Create2((double)(tile.Latitude + EmbeddedData2.ReadInt32(1698)), (double)tile.Longitude, (Phase2)EmbeddedData2.ReadInt32(1702)));
            RhumbLine northSide = new RhumbLine(GeoCoordinate.Create2(tile.Latitude + EmbeddedData2.ReadInt32(1706), tile.Longitude, (Phase2)EmbeddedData2.ReadInt32(1710)), GeoCoordinate.Create2(tile.Latitude + EmbeddedData2.ReadInt32(1714), tile.Longitude + EmbeddedData2.ReadInt32(1718), (Phase2)EmbeddedData2.ReadInt32(1722)));
            RhumbLine eastSide = new RhumbLine(GeoCoordinate.Create2(tile.Latitude, tile.Longitude + EmbeddedData2.ReadInt32(1726), (Phase2)EmbeddedData2.ReadInt32(1730)), GeoCoordinate.Create2(tile.Latitude + EmbeddedData2.ReadInt32(1734), tile.Longitude + EmbeddedData2.ReadInt32(1738), (Phase2)EmbeddedData2.ReadInt32(1742)));
            // Sides are tested in the order north, south, east, west, and the list keeps that
            // order.
            List<Direction2> open = new List<Direction2>();
            if (interval.Overlaps(northSide))
            {
                open.Add((Direction2)EmbeddedData2.ReadInt32(1746));
            }
            if (interval.Overlaps(southSide))
            {
                open.Add((Direction2)EmbeddedData2.ReadInt32(1750));
            }
            if (interval.Overlaps(eastSide))
            {
                open.Add((Direction2)EmbeddedData2.ReadInt32(1754));
            }
            if (interval.Overlaps(westSide))
            {
                open.Add((Direction2)EmbeddedData2.ReadInt32(1758));
            }
            // Except also drops duplicate entries from the result.
            return Enumerable.ToList<Direction2>(Enumerable.Except<Direction2>(open, tile.Directions));
        }

        /// <summary>
        /// Tries, in a fixed order, the squares meeting at the corner (latitude, longitude), each marked as
        /// entered from two sides. It returns the first whose count of open sides matches the
        /// expected value, or null if none matches.
        /// </summary>
        internal static TileKey FindTileNear(int latitude, int longitude, Interval interval)
        {
            TileKey tile = new TileKey
            {
                Latitude = latitude,
                Longitude = longitude,
                Directions = new List<Direction2>
                {
                    (Direction2)EmbeddedData2.ReadInt32(1762),
                    (Direction2)EmbeddedData2.ReadInt32(1766)
                }
            };
            // A candidate is accepted only when its count of open sides equals an embedded value.
            // The candidates below are the neighbouring squares, with the latitude and/or
            // longitude lowered by embedded amounts.
            if (GetOpenDirections(tile, interval).Count == EmbeddedData2.ReadInt32(1770))
            {
                return tile;
            }
            tile = new TileKey
            {
                Latitude = latitude - EmbeddedData2.ReadInt32(1774),
                Longitude = longitude,
                Directions = new List<Direction2>
                {
                    (Direction2)EmbeddedData2.ReadInt32(1778),
                    (Direction2)EmbeddedData2.ReadInt32(1782)
                }
            };
            if (GetOpenDirections(tile, interval).Count == EmbeddedData2.ReadInt32(1786))
            {
                return tile;
            }
            tile = new TileKey
            {
                Latitude = latitude,
                Longitude = longitude - EmbeddedData2.ReadInt32(1790),
                Directions = new List<Direction2>
                {
                    (Direction2)EmbeddedData2.ReadInt32(1794),
                    (Direction2)EmbeddedData2.ReadInt32(1798)
                }
            };
            if (GetOpenDirections(tile, interval).Count == EmbeddedData2.ReadInt32(1802))
            {
                return tile;
            }
            tile = new TileKey
            {
                Latitude = latitude - EmbeddedData2.ReadInt32(1806),
                Longitude = longitude - EmbeddedData2.ReadInt32(1810),
                Directions = new List<Direction2>
                {
                    (Direction2)EmbeddedData2.ReadInt32(1814),
                    (Direction2)EmbeddedData2.ReadInt32(1818)
                }
            };
            if (GetOpenDirections(tile, interval).Count == EmbeddedData2.ReadInt32(1822))
            {
                return tile;
            }
            return null;
        }

        /// <summary>
        /// Picks the next tile for a path leaving this one. If the tile carries a marker direction,
        /// the search restarts at the corner of the interval's start, found through FindTileNear.
        /// Otherwise the north, south, west and east sides are tried in that order. A side counts
        /// only if the interval overlaps it and the tile's Directions pass the embedded check. The
        /// first match wins, so a path crossing both the north and east sides moves north.
        /// </summary>
        internal static TileKey NextTile(TileKey tile, Interval interval)
        {
            RhumbLine southSide = new RhumbLine(GeoCoordinate.Create2((double)tile.Latitude, (double)tile.Longitude, (Phase2)EmbeddedData2.ReadInt32(1826)), GeoCoordinate.Create2(tile.Latitude, tile.Longitude + EmbeddedData2.ReadInt32(1830), (Phase2)EmbeddedData2.ReadInt32(1834)));
            RhumbLine westSide = new RhumbLine(GeoCoordinate.Create2(tile.Latitude, tile.Longitude, (Phase2)EmbeddedData2.ReadInt32(1838)), GeoCoordinate.Create2(tile.Latitude + EmbeddedData2.ReadInt32(1842), tile.Longitude, (Phase2)EmbeddedData2.ReadInt32(1846)));
            RhumbLine northSide = new RhumbLine(GeoCoordinate.Create2(tile.Latitude + EmbeddedData2.ReadInt32(1850), tile.Longitude, (Phase2)EmbeddedData2.ReadInt32(1854)), GeoCoordinate.Create2(tile.Latitude + EmbeddedData2.ReadInt32(1858), (double)(tile.Longitude + EmbeddedData2.ReadInt32(1862)), (Phase2)EmbeddedData2.ReadInt32(1866)));
            RhumbLine eastSide = new RhumbLine(GeoCoordinate.Create2(tile.Latitude, tile.Longitude + EmbeddedData2.ReadInt32(1870), (Phase2)EmbeddedData2.ReadInt32(1874)), GeoCoordinate.Create2(tile.Latitude + EmbeddedData2.ReadInt32(1878), tile.Longitude + EmbeddedData2.ReadInt32(1882), (Phase2)EmbeddedData2.ReadInt32(1886)));
            if (tile.Directions.Contains((Direction2)EmbeddedData2.ReadInt32(1890)))
            {
                // The int casts truncate toward zero, like the lookup in GetCell rather than the
                // Math.Floor used in ProcessEdge.
                int startLatitude = (int)interval.Start.Latitude.Degrees;
                int startLongitude = (int)interval.Start.Longitude.Degrees;
                return FindTileNear(startLatitude, startLongitude, interval);
            }
            // Overlaps is computed before the test, and the non-short-circuit & evaluates both
            // operands. The returned neighbour's Directions list holds the single side it was
            // entered from.
            bool crossesNorth = interval.Overlaps(northSide);
            if (((tile.Directions.Contains((Direction2)EmbeddedData2.ReadInt32(1894)) ? 1 : 0) == EmbeddedData2.ReadInt32(1898)) & crossesNorth)
            {
                return new TileKey
                {
                    Longitude = tile.Longitude,
                    Latitude = tile.Latitude + EmbeddedData2.ReadInt32(1902),
                    Directions = new List<Direction2>
                    {
                        (Direction2)EmbeddedData2.ReadInt32(1906)
                    }
                };
            }
            bool crossesSouth = interval.Overlaps(southSide);
            if (((tile.Directions.Contains((Direction2)EmbeddedData2.ReadInt32(1910)) ? 1 : 0) == EmbeddedData2.ReadInt32(1914)) & crossesSouth)
            {
                return new TileKey
                {
                    Longitude = tile.Longitude,
                    Latitude = tile.Latitude - EmbeddedData2.ReadInt32(1918),
                    Directions = new List<Direction2>
                    {
                        (Direction2)EmbeddedData2.ReadInt32(1922)
                    }
                };
            }
            bool crossesWest = interval.Overlaps(westSide);
            if (((tile.Directions.Contains((Direction2)EmbeddedData2.ReadInt32(1926)) ? 1 : 0) == EmbeddedData2.ReadInt32(1930)) & crossesWest)
            {
                // The west neighbour's longitude is shifted by an embedded amount once it reaches
                // an embedded limit. The east branch below does the mirror-image shift.
                int westLongitude = tile.Longitude - EmbeddedData2.ReadInt32(1934);
                if (westLongitude <= EmbeddedData2.ReadInt32(1938))
                {
                    westLongitude = EmbeddedData2.ReadInt32(1942) + westLongitude;
                }
                return new TileKey
                {
                    Longitude = westLongitude,
                    Latitude = tile.Latitude,
                    Directions = new List<Direction2>
                    {
                        (Direction2)EmbeddedData2.ReadInt32(1946)
                    }
                };
            }
            bool crossesEast = interval.Overlaps(eastSide);
            if (((tile.Directions.Contains((Direction2)EmbeddedData2.ReadInt32(1950)) ? 1 : 0) == EmbeddedData2.ReadInt32(1954)) & crossesEast)
            {
                int eastLongitude = tile.Longitude + EmbeddedData2.ReadInt32(1958);
                if (eastLongitude >= EmbeddedData2.ReadInt32(1962))
                {
                    eastLongitude -= EmbeddedData2.ReadInt32(1966);
                }
                return new TileKey
                {
                    Longitude = eastLongitude,
                    Latitude = tile.Latitude,
                    Directions = new List<Direction2>
                    {
                        (Direction2)EmbeddedData2.ReadInt32(1970)
                    }
                };
            }
            // No allowed side is crossed, so the caller's walk ends here.
            return null;
        }

        /// <summary>
        /// Skips a node that is already in the bag. Checking and adding are two separate steps, and
        /// parallel callers can run between them.
        /// </summary>
        private static void AddEdgeEnds(Edge edge, ConcurrentBag<StationNode> bag)
        {
            if (!Enumerable.Contains<StationNode>(bag, edge.From))
            {
                bag.Add(edge.From);
            }
            if (!Enumerable.Contains<StationNode>(bag, edge.To))
            {
                bag.Add(edge.To);
            }
        }

        /// <summary>
        /// Writes the grid in the layout Load reads: the prefix header, then for each cell in the
        /// embedded latitude and longitude range, its coordinates, node count and ids, and bridge
        /// count and ids. Every cell in that range must be non-null, as ResetCells makes them.
        /// </summary>
        private void WriteBinaryCache(string path)
        {
            using (FileStream stream = new FileStream(path, (FileMode)EmbeddedData2.ReadInt32(1974)))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(this.cachePrefix);
                    int latitude = EmbeddedData2.ReadInt32(1978);
                    while (latitude < EmbeddedData2.ReadInt32(2014))
                    {
                        for (int longitude = EmbeddedData2.ReadInt32(1982); longitude < EmbeddedData2.ReadInt32(2006); longitude += EmbeddedData2.ReadInt32(2002))
                        {
                            writer.Write(latitude);
                            writer.Write(longitude);
                            List<StationNode> nodes = this.cells[latitude - EmbeddedData2.ReadInt32(1986), longitude - EmbeddedData2.ReadInt32(1990)].Nodes;
                            writer.Write(nodes.Count);

                            // The count written above includes null entries, but only non-null
                            // nodes get an id written.
                            foreach (StationNode node in nodes)
                            {
                                if (node != null)
                                {
                                    writer.Write(node.Id);
                                }
                            }

                            ConcurrentBag<StationNode> bridges = this.cells[latitude - EmbeddedData2.ReadInt32(1994), longitude - EmbeddedData2.ReadInt32(1998)].Bridges;

                            // A ConcurrentBag has no fixed order, so bridges are sorted by Id to
                            // make the output the same from one run to the next. OrderBy reads
                            // n.Id, so a null bridge would throw here.
                            List<StationNode> sorted = bridges.OrderBy(n => n.Id).ToList();
                            writer.Write(sorted.Count);

                            foreach (StationNode bridge in sorted)
                            {
                                if (bridge != null)
                                {
                                    writer.Write(bridge.Id);
                                }
                            }
                        }
                        latitude += EmbeddedData2.ReadInt32(2010);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a tab-separated text copy of the grid, one line per cell, after the prefix header
        /// line. Each line holds the coordinates, both counts, and comma-joined ids sorted
        /// ascending. Load does not read this file.
        /// </summary>
        private void WriteTextCache(string path)
        {
            using (FileStream stream = new FileStream(path, (FileMode)EmbeddedData2.ReadInt32(2018)))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.WriteLine(this.cachePrefix);
                    int latitude = EmbeddedData2.ReadInt32(2022);
                    while (latitude < EmbeddedData2.ReadInt32(2086))
                    {
                        int longitude = EmbeddedData2.ReadInt32(2026);
                        while (longitude < EmbeddedData2.ReadInt32(2078))
                        {
                            List<StationNode> nodes = this.cells[latitude - EmbeddedData2.ReadInt32(2030), longitude - EmbeddedData2.ReadInt32(2034)].Nodes;
                            ConcurrentBag<StationNode> bridges = this.cells[latitude - EmbeddedData2.ReadInt32(2038), longitude - EmbeddedData2.ReadInt32(2042)].Bridges;
                            // The six values go into slots whose indices are read from
                            // EmbeddedData2, and the slot order decides the order of the columns.
                            string format = "{0}\t{1}\t{2}\t{3}\t{4}\t{5}";
                            object[] values = new object[EmbeddedData2.ReadInt32(2046)];
                            values[EmbeddedData2.ReadInt32(2050)] = latitude;
                            values[EmbeddedData2.ReadInt32(2054)] = longitude;
                            values[EmbeddedData2.ReadInt32(2058)] = nodes.Count;
                            int nodeIndex = EmbeddedData2.ReadInt32(2062);
                            values[nodeIndex] = string.Join<int>(",", nodes.Select(n => n.Id).OrderBy(id => id));
                            values[EmbeddedData2.ReadInt32(2066)] = bridges.Count;
                            values[EmbeddedData2.ReadInt32(2070)] = string.Join<int>(",", bridges.Select(n => n.Id).OrderBy(id => id));

                            writer.WriteLine(string.Format(format, values));
                            longitude += EmbeddedData2.ReadInt32(2074);
                        }
                        latitude += EmbeddedData2.ReadInt32(2082);
                    }
                }
            }
        }

        /// <summary>
        /// Queries the graph's spatial index at the centre of the square's bounds. The second
        /// argument is read from EmbeddedData2.
        /// </summary>
        private List<StationNode> FindNodesNear(Polygon2 square, RoadGraph graph)
        {
            return graph.FindNearestIndexed(square.Bounds.Center.ToGeoCoordinate(), EmbeddedData2.ReadInt32(2090));
        }

        /// <summary>
        /// Corner order is top-left, top-right, bottom-right, bottom-left, with latitude from top
        /// or bottom and longitude from left or right.
        /// </summary>
        private static Polygon2 CreateSquare(int top, int left, int right, int bottom)
        {
            return new Polygon2(new List<GeoCoordinate>
            {
                GeoCoordinate.Create2(top, left, (Phase2)EmbeddedData2.ReadInt32(2094)),
                GeoCoordinate.Create2((double)top, (double)right, (Phase2)EmbeddedData2.ReadInt32(2098)),
                GeoCoordinate.Create2(bottom, right, (Phase2)EmbeddedData2.ReadInt32(2102)),
                GeoCoordinate.Create2(bottom, left, (Phase2)EmbeddedData2.ReadInt32(2106))
            });
        }

        /// <summary>
        /// Uses the node's geodetic latitude and its longitude, with a phase read from
        /// EmbeddedData2.
        /// </summary>
        private static GeoCoordinate ToCoordinate(StationNode node)
        {
            return GeoCoordinate.Create2(node.LatGeodetic, node.Longitude, (Phase2)EmbeddedData2.ReadInt32(2110));
        }

        /// <summary>
        /// For example, From.Id 12 and To.Id 7 give "12_7". The key is directional.
        /// </summary>
        private static string GetEdgeKey(Edge edge)
        {
            return edge.From.Id.ToString() + "_" + edge.To.Id.ToString();
        }

        /// <summary>
        /// A grid square's contents. Nodes is filled one thread at a time for each cell, while
        /// Bridges is added to concurrently across edges.
        /// </summary>
        public class Cell
        {
            public List<StationNode> Nodes;

            public ConcurrentBag<StationNode> Bridges;
        }

        /// <summary>
        /// A grid tile identified by its integer latitude and longitude, plus the sides it was
        /// entered from, which GetOpenDirections and NextTile use to avoid leaving the way they
        /// came.
        /// </summary>
        internal class TileKey
        {
            public int Latitude;

            public int Longitude;

            /// <summary>
            /// Defaults to one embedded direction. NextTile checks tiles that keep this default for
            /// its restart case.
            /// </summary>
            public List<Direction2> Directions = new List<Direction2>
            {
                (Direction2)EmbeddedData2.ReadInt32(3568)
            };

            /// <summary>
            /// Equality compares only Latitude and Longitude, and Directions is ignored. Any
            /// non-TileKey argument, including null, gives false.
            /// </summary>
            public override bool Equals(object x)
            {
                TileKey other = x as TileKey;
                if (other != null)
                {
                    if (this.Latitude == other.Latitude)
                    {
                        return this.Longitude == other.Longitude;
                    }
                }
                return false;
            }

            /// <summary>
            /// Casts a directly, so a null a throws NullReferenceException and an a of another type
            /// throws InvalidCastException.
            /// </summary>
            public bool AreEqual(object a, object b)
            {
                return ((TileKey)a).Equals(b);
            }

            /// <summary>
            /// The argument is ignored, and the hash is always that of this instance.
            /// </summary>
            public int ComputeHash(object a)
            {
                return this.Latitude.GetHashCode() + this.Longitude.GetHashCode();
            }

            /// <summary>
            /// Sums the two coordinates, which agrees with Equals. Tiles such as (2,3) and (3,2)
            /// share a hash but are not equal.
            /// </summary>
            public override int GetHashCode()
            {
                return this.Latitude.GetHashCode() + this.Longitude.GetHashCode();
            }
        }

        /// <summary>
        /// Directions are stored as integers and cast to this enum from values read from
        /// EmbeddedData2, not from these names.
        /// </summary>
        internal enum Direction2
        {
            None = 0,
            Up = 1,
            Down = 2,
            Left = 3,
            Right = 4
        }
    }
}
