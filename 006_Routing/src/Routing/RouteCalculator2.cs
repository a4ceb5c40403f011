/*
 * Computes a route over a detailed road graph and, where it can, replaces the middle stretch with
 * a path over a coarser major graph. FindRoute turns excluded routing point ids into node lists
 * for both graphs and routes over the full graph. It then looks for an entry node scanning the
 * route forwards and an exit node scanning it backwards; if both exist, differ and the major graph
 * links them, MergeRoutes splices head, major path and tail into one RouteResult. A grid session
 * started by StartSession or StartSessionWithFlag lets BuildSnapshot answer position queries, with
 * a nearest-waypoint lookup on the full graph as fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Routing;

namespace Routing
{
    /// <summary>
    /// Both graphs and the routing points are fixed at construction; only grid changes afterwards,
    /// replaced each time a session starts.
    /// </summary>
    internal class RouteCalculator2
    {
        private readonly RoadGraph fullGraph;
        private readonly RoadGraph majorGraph;
        /// <summary>
        /// Null until a session starts; HasSession and BuildSnapshot test it.
        /// </summary>
        private RouteGrid grid;
        private readonly List<RoutingPoint> routingPoints;
        /// <summary>
        /// Keyed by node Id, filled only in the constructor and read by FindTransitionNode when
        /// major edges are not used.
        /// </summary>
        private readonly Dictionary<int, StationNode> transitionNodes = new Dictionary<int, StationNode>( );

        internal RouteCalculator2(RoadGraph fullGraph, RoadGraph majorGraph, List<RoutingPoint> routingPoints, List<string> nodeCodes)
        {
            this.fullGraph = fullGraph;
            this.majorGraph = majorGraph;
            this.routingPoints = routingPoints;
            // Codes with no major-graph match are skipped, and a node reached by several codes is
            // stored once because of the ContainsKey check.
            foreach( string code in nodeCodes )
            {
                StationNode node = FindMajorNodeByCode( code );
                if( node != null )
                {
                    if (!transitionNodes.ContainsKey(node.Id))
                    {
                        transitionNodes.Add( node.Id, node );
                    }
                }
            }
        }

        internal static readonly string StartNodeError = EmbeddedStringTable.ReadString(5233);
        internal static readonly string EndNodeError = EmbeddedStringTable.ReadString(5278);
        /// <summary>
        /// Replaces any earlier grid, loading its contents from the file against the full graph.
        /// </summary>
        internal void StartSession(string gridName, DateTime timestamp, string fileName)
        {
            grid = new RouteGrid(gridName, timestamp);
            grid.Load(fullGraph, fileName);
        }

        internal bool HasSession()
        {
            return grid != null;
        }

        /// <summary>
        /// Same as StartSession, but the grid is built from the full graph instead of read from a
        /// file.
        /// </summary>
        internal void StartSessionWithFlag(string gridName, DateTime timestamp, bool upperAir)
        {
            grid = new RouteGrid( gridName, timestamp );
            grid.Build(fullGraph, upperAir);
        }

        /// <summary>
        /// Throws ZoneDataException when start or end is excluded (unless ignoreExclusions is set)
        /// or when the full graph finds no route; otherwise returns the full route, possibly with
        /// its middle swapped for a major-graph path.
        /// </summary>
        internal RouteResult FindRoute(StationNode start, StationNode end, bool routeOption, List<int> excludedPointIds, List<string> codes, bool useMajorEdges, bool ignoreExclusions)
        {
            List<StationNode> excludedFullNodes = new List<StationNode>();
            List<StationNode> excludedMajorNodes = new List<StationNode>();
            // Ids that match no routing point are skipped; FirstOrDefault takes the first point
            // carrying the id.
            foreach( int pointId in excludedPointIds )
            {
                RoutingPointFilter filter = new RoutingPointFilter();
                filter.routingPointId = pointId;
                RoutingPoint point = routingPoints.FirstOrDefault( filter.MatchesPointId );
                if (point != null)
                {
                    if (point.FullNode != null)
                    {
                        excludedFullNodes.Add(point.FullNode);
                    }
                    if (point.ExtraFullNodes != null)
                    {
                        excludedFullNodes.AddRange(point.ExtraFullNodes);
                    }
                    excludedMajorNodes.Add(point.MajorNode);
                    if (point.ExtraMajorNodes != null)
                    {
                        excludedMajorNodes.AddRange(point.ExtraMajorNodes);
                    }
                }
            }
            // Start and end are checked only against the full-graph exclusions; the exclusion
            // lists and the flag are still passed to both graph searches.
            if (!ignoreExclusions)
            {
                if (excludedFullNodes.Contains(start))
                {
                    throw new ZoneDataException(StartNodeError);
                }
                if (excludedFullNodes.Contains(end))
                {
                    throw new ZoneDataException(EndNodeError);
                }
            }
            RouteReport2 fullRoute = fullGraph.FindRoute(start, end, routeOption, excludedFullNodes, codes, ignoreExclusions);
            if (fullRoute != null)
            {
                // Copying to an array makes Reverse below the LINQ version, which yields a new
                // sequence, instead of List.Reverse, which would reorder fullRoute.Nodes in place.
                StationNode[] routeNodes = new StationNode[fullRoute.Nodes.Count];
                fullRoute.Nodes.CopyTo( routeNodes );
                // Entry is the first transition node met from the start; exit is the first met
                // from the end, which is the last one along the route.
                StationNode entryNode = FindTransitionNode( routeNodes.ToList(), useMajorEdges);
                StationNode exitNode = FindTransitionNode( routeNodes.Reverse().ToList(), useMajorEdges);
                // With no usable pair, or entry and exit being the same node, the full route is
                // returned unchanged.
                if (entryNode == null || exitNode == null || entryNode.Id == exitNode.Id)
                {
                    return ToRouteResult(fullRoute);
                }
                // Major-graph exclusions apply here; if this search fails the full route is still
                // returned.
                RouteReport2 majorRoute = majorGraph.FindRoute(entryNode, exitNode, routeOption, excludedMajorNodes, codes, ignoreExclusions);
                if (majorRoute == null)
                {
                    return ToRouteResult(fullRoute);
                }
                return MergeRoutes(fullRoute, majorRoute);
            }
            throw new ZoneDataException(EmbeddedStringTable.ReadString(5037));
        }

        /// <summary>
        /// Returns the grid cell's bridges and its nodes sorted nearest first when the cell holds
        /// anything; with no session or an empty cell, it returns nearest waypoints from the full
        /// graph and an empty bridge bag.
        /// </summary>
        internal RouteGrid.Cell BuildSnapshot(GeoCoordinate position)
        {
            if (grid != null)
            {
                RouteGrid.Cell cell = grid.GetCell(position);
                if (cell.Bridges.Any() || cell.Nodes.Any())
                {
                    return new RouteGrid.Cell
                    {
                        Bridges = cell.Bridges,
                        Nodes = SortByDistance(position, cell.Nodes)
                    };
                }
            }
            return new RouteGrid.Cell
            {
                Nodes = fullGraph.FindNearestWaypoints(position, EmbeddedData2.ReadInt32(2126)),
                Bridges = new System.Collections.Concurrent.ConcurrentBag<StationNode>()
            };
        }

        /// <summary>
        /// Measures the geodesic separation from position to each node and orders ascending;
        /// OrderBy is stable, so nodes at equal distance keep their input order.
        /// </summary>
        private List<StationNode> SortByDistance(GeoCoordinate position, List<StationNode> nodes)
        {
            List<Tuple<Length3, StationNode>> distances = new List<Tuple<Length3, StationNode>>();
            foreach( StationNode node in nodes )
            {
                GeodesicCurve curve = new GeodesicCurve( position, GeoCoordinate.Create2( node.LatGeodetic, node.Longitude, (Phase2)EmbeddedData2.ReadInt32( 2130 ) ));
                Length3 length = curve.Separation();
                distances.Add( new Tuple<Length3, StationNode>( length, node ) );
            }
            // The selector delegates are created once, stored in static fields and reused by later
            // calls.
            IOrderedEnumerable<Tuple<Length3, StationNode>> ordered = distances.OrderBy( CallbackCache.item1Selector ?? ( CallbackCache.item1Selector = CallbackCache.Instance.GetItem1));
            return ordered.Select(CallbackCache.item2Selector ?? (CallbackCache.item2Selector = CallbackCache.Instance.GetItem2)).ToList();
        }

        /// <summary>
        /// Returns a major-graph node or null. With useMajorEdges, it picks the first list node
        /// present in the major graph that has an edge to the major node a fixed offset further
        /// along the list; otherwise it picks the first node whose Id is in transitionNodes. The
        /// exit search passes the reversed route, so the edge test follows list order, not route
        /// order.
        /// </summary>
        private StationNode FindTransitionNode(List<StationNode> nodes, bool useMajorEdges)
        {
	        int index;
            NextNodeFilter filter;
            StationNode majorNode;
            if (useMajorEdges)
            {
                index = EmbeddedData2.ReadInt32( 2134 );
                while (index < nodes.Count)
                {
                    filter = new NextNodeFilter();
                    // FindMajorNodeById scans all major nodes, so this loop costs route length
                    // times major node count.
                    majorNode = FindMajorNodeById( nodes[index].Id );
                    if (majorNode != null && index + EmbeddedData2.ReadInt32( 2138 ) < nodes.Count)
                    {
                        filter.nextNode = FindMajorNodeById( nodes[index + EmbeddedData2.ReadInt32( 2142 )].Id );
                        if (filter.nextNode != null)
                        {
                            // SingleOrDefault throws if majorNode has more than one edge to the
                            // same target.
                            if (majorNode.Edges.SingleOrDefault(filter.MatchesNextNode) != null)
                            {
                                return majorNode;
                            }
                        }
                    }
                    index += EmbeddedData2.ReadInt32( 2146 );
                }
                return null;
            }
	        // Without major edges, membership in the constructor-built dictionary alone decides.
	        int position = EmbeddedData2.ReadInt32( 2150 );
            while (position < nodes.Count)
            {
                if (transitionNodes.ContainsKey(nodes[position].Id))
                {
                    return transitionNodes[nodes[position].Id];
                }
                position += EmbeddedData2.ReadInt32( 2154 );
            }
            return null;
        }

        /// <summary>
        /// Linear scan; returns null when no node has the id and throws when several do.
        /// </summary>
        private StationNode FindMajorNodeById(int id)
        {
            NodeIdFilter filter = new NodeIdFilter();
            filter.nodeId = id;
            return majorGraph.Nodes.SingleOrDefault(filter.MatchesId);
        }

        /// <summary>
        /// String == is an ordinal, case-sensitive match; throws when several major nodes share the
        /// code.
        /// </summary>
        private StationNode FindMajorNodeByCode(string code)
        {
            NodeCodeFilter filter = new NodeCodeFilter();
            filter.nodeCode = code;
            return majorGraph.Nodes.SingleOrDefault(filter.MatchesCode);
        }

        private RouteResult ToRouteResult(RouteReport2 report)
        {
            return BuildResult(report.Nodes, report.Distances, report.Flags);
        }

        /// <summary>
        /// The three lists are parallel: each visited index pairs nodes[i] with distances[i] and
        /// greatCircleFlags[i], so distances and flags must be at least as long as nodes.
        /// </summary>
        private RouteResult BuildResult(List<StationNode> nodes, List<double> distances, List<bool> greatCircleFlags)
        {
            RouteResult result = new RouteResult();
            List<RouteSegment> segments = new List<RouteSegment>();
            int index = EmbeddedData2.ReadInt32( 2158 );
            while (index < nodes.Count())
            {
                segments.Add(new RouteSegment
                {
                    Node = nodes[index],
                    DistanceToPrevious = distances[index],
                    GreatCircleToPrevious = greatCircleFlags[index]
                });
                index += EmbeddedData2.ReadInt32( 2162 );
            }
            result.RouteNodes = segments;
            // Sums the whole distances list, whichever indices the loop visited.
            result.Distance = distances.Sum();
            return result;
        }

        /// <summary>
        /// Finds in the full route the positions of the major route's boundary nodes, then copies
        /// full-route entries up to entryIndex, the major route entries, and full-route entries
        /// after exitIndex. Each entry keeps the distance and flag of its own report.
        /// </summary>
        private RouteResult MergeRoutes(RouteReport2 fullRoute, RouteReport2 majorRoute)
        {
	        int entryIndex = EmbeddedData2.ReadInt32( 2166 );
	        int exitIndex = EmbeddedData2.ReadInt32( 2170 );
	        int index = EmbeddedData2.ReadInt32( 2174 );
            // The scan runs to the end, so if a boundary node appears more than once the last
            // match wins; with no match the index keeps its initial value.
            while (index < fullRoute.Nodes.Count)
            {
                if (fullRoute.Nodes[index].Id == majorRoute.Nodes[EmbeddedData2.ReadInt32( 2178 )].Id)
                {
                    entryIndex = index;
                }
                if (fullRoute.Nodes[index].Id == majorRoute.Nodes[majorRoute.Nodes.Count - EmbeddedData2.ReadInt32( 2182 )].Id)
                {
                    exitIndex = index;
                }
                index += EmbeddedData2.ReadInt32( 2186 );
            }
            List<StationNode> nodes = new List<StationNode>();
            List<double> distances = new List<double>();
            List<bool> greatCircleFlags = new List<bool>();
            int headIndex;
            // The head includes entryIndex itself.
            for (headIndex = EmbeddedData2.ReadInt32( 2190 ); headIndex <= entryIndex; headIndex += EmbeddedData2.ReadInt32( 2194 ))
            {
                nodes.Add(fullRoute.Nodes[headIndex]);
                distances.Add(fullRoute.Distances[headIndex]);
                greatCircleFlags.Add(fullRoute.Flags[headIndex]);
            }
            int majorIndex = EmbeddedData2.ReadInt32( 2198 );
            while (majorIndex < majorRoute.Nodes.Count)
            {
                nodes.Add(majorRoute.Nodes[majorIndex]);
                distances.Add(majorRoute.Distances[majorIndex]);
                greatCircleFlags.Add(majorRoute.Flags[majorIndex]);
                majorIndex += EmbeddedData2.ReadInt32( 2202 );
            }
            // The tail starts past exitIndex, skipping the full-route part the major path
            // replaces.
            int tailIndex = exitIndex + EmbeddedData2.ReadInt32( 2206 );
            while (tailIndex < fullRoute.Nodes.Count)
            {
                nodes.Add(fullRoute.Nodes[tailIndex]);
                distances.Add(fullRoute.Distances[tailIndex]);
                greatCircleFlags.Add(fullRoute.Flags[tailIndex]);
                tailIndex += EmbeddedData2.ReadInt32( 2210 );
            }
            return BuildResult(nodes, distances, greatCircleFlags);
        }

        /// <summary>
        /// Carries the id FindRoute looks up so MatchesPointId can serve as a predicate.
        /// </summary>
        private sealed class RoutingPointFilter {
            public int routingPointId;
            internal bool MatchesPointId(RoutingPoint point)
            {
                return point.RoutingPointId == routingPointId;
            }
        }
        /// <summary>
        /// Holds no state of its own; the static fields keep delegates bound to the single
        /// Instance.
        /// </summary>
        [System.Serializable]
        private sealed class CallbackCache
        {
            public static Func<Tuple<Length3, StationNode>, Length3> item1Selector;
            public static Func<Tuple<Length3, StationNode>, StationNode> item2Selector;
            public static readonly CallbackCache Instance = new CallbackCache();
            internal Length3 GetItem1(Tuple<Length3, StationNode> entry)
            {
                return entry.Item1;
            }
            internal StationNode GetItem2(Tuple<Length3, StationNode> entry)
            {
                return entry.Item2;
            }
        }
        private sealed class NextNodeFilter {
            public StationNode nextNode;
            /// <summary>
            /// Compares by Id, not by reference, so nodes from different graphs can match.
            /// </summary>
            internal bool MatchesNextNode(Edge edge)
            {
                return edge.To.Id == nextNode.Id;
            }
        }
        private sealed class NodeIdFilter {
            public int nodeId;
            internal bool MatchesId(StationNode node)
            {
                return node.Id == nodeId;
            }
        }
        private sealed class NodeCodeFilter {
            public string nodeCode;
            internal bool MatchesCode(StationNode node)
            {
                return node.Code == nodeCode;
            }
        }
    }
}
