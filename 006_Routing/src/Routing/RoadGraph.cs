/*
 * Holds a list of station nodes keyed by id and answers two kinds of question: the cheapest route
 * between two nodes, and which nodes lie nearest a geographic position. FindRoute runs an A-star
 * search that moves RouteEdge entries from a SearchQueue into an EdgeIndex of visited entries, and
 * BuildReport then walks parent links back through that index to produce the path. Nearest-node
 * lookups either scan every node or query a spatial index with a widening box. The index is only
 * assigned in BuildSpatialIndex, so that method must run before FindNearestIndexed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{

    /// <summary>
    /// Road graph of station nodes with routing and nearest-node lookups.
    /// </summary>
    class RoadGraph
    {

        private readonly List<StationNode> nodes;

        private ItemCache<NodeEntry> spatialIndex;

        private readonly Dictionary<int, StationNode> nodesById = new Dictionary<int, StationNode>();

        internal RoadGraph(List<StationNode> nodes)
        {
            this.nodes = nodes;
            foreach (StationNode current in this.nodes)
            {
                // Dictionary.Add throws ArgumentException when two nodes share an Id, so node ids
                // must be unique for construction to succeed.
                this.nodesById.Add(current.Id, current);
            }
        }

        public List<StationNode> Nodes
        {
            get
            {
                return this.nodes;
            }
        }

        /// <summary>
        /// Retrieves a node with all its information.
        /// </summary>
        internal StationNode GetWaypoint(int id)
        {
            // The dictionary indexer throws KeyNotFoundException for an id that was not in the
            // constructor's list.
            return this.nodesById[id];
        }

        /// <summary>
        /// A-star routing with configuration.
        /// </summary>
        /// <param name="start">Start node</param>
        /// <param name="destination">Destination node</param>
        /// <param name="useDistanceCoefficient">If true, the road's distance coefficient influences the travel cost</param>
        /// <param name="avoidNodes">Avoid passing through these nodes</param>
        /// <param name="avoidTags">Avoid traveling over roads containing these keywords</param>
        /// <param name="ignoreAvoidNodes">If true, the nodes to avoid are not taken into account</param>
        /// <returns>If no route is found, returns null.</returns>
        internal RouteReport2 FindRoute(StationNode start, StationNode destination, bool useDistanceCoefficient, List<StationNode> avoidNodes, List<string> avoidTags, bool ignoreAvoidNodes)
        {
            TagFilter filter = new TagFilter();
            filter.excludedTags = avoidTags;
            SearchQueue queue = new SearchQueue();
            EdgeIndex visited = new EdgeIndex();
            // The seed entry has no FromNode, which is the marker BuildReport uses to stop its
            // backward walk; its cost, estimate and length are all zero.
            queue.Add(new RouteEdge(start, null, 0.0, 0.0, 0.0, false));
            while (true)
            {
                RouteEdge tentativeRoute;
                // The search ends when Dequeue throws InvalidOperationException, which is treated
                // as an exhausted queue; the method then falls through to return null.
                try
                {
                    tentativeRoute = queue.Dequeue();
                }
                catch (InvalidOperationException)
                {
                    break;
                }
                // The entry is recorded before the destination check so that its cost is visible
                // to later comparisons and its node can be found as a parent when the path is
                // rebuilt.
                visited.Add(tentativeRoute);
                if (tentativeRoute.ToNode == destination)
                {
                    return this.BuildReport(tentativeRoute, visited);
                }
                foreach (Edge current in tentativeRoute.ToNode.Edges)
                {
                    // An edge is skipped if any of its tags is in avoidTags; the tag check is
                    // bypassed entirely when that list is empty, and the predicate delegate is
                    // created once and cached on the filter.
                    if (filter.excludedTags.Count <= 0 || !current.Tags.Any(filter.filterDelegate ?? (filter.filterDelegate = new Func<string, bool>(filter.HasExcludedTag))))
                    {
                        StationNode to = current.To;
                        // The destination is always reachable even if it appears in avoidNodes,
                        // and ignoreAvoidNodes bypasses the list for every node.
                        if (ignoreAvoidNodes || to == destination || !avoidNodes.Contains(to))
                        {
                            double edgeCost = current.Weight;
                            if (useDistanceCoefficient)
                            {
                                // For example, weight 100 with coefficient 1.5 costs 150, but the
                                // RouteEdge below still records the raw weight 100 as the step's
                                // length.
                                edgeCost = current.Weight * current.DistanceCoefficient;
                            }
                            double cost = tentativeRoute.Cost + edgeCost;
                            // Straight-line metres to the destination, passed to the queue entry
                            // as the estimate of remaining cost.
                            double remaining = this.SphericalDistance(to, destination);
                            RouteEdge queued = queue.Find(to);
                            // A new entry is queued only if neither a queued nor a visited entry
                            // for the same node is strictly cheaper; equal cost still enqueues, so
                            // queued cost 10 against new cost 10 adds another entry.
                            if (queued == null || !(queued.Cost < cost))
                            {
                                RouteEdge closed = visited.Find(to);
                                if (closed == null || !(closed.Cost < cost))
                                {
                                    queue.Add(new RouteEdge(to, tentativeRoute.ToNode, cost, remaining, current.Weight, current.IsOneWay));
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        internal List<StationNode> FindNearestWaypoints(GeoCoordinate position, int count)
        {
            // Brute-force scan that computes the geodesic separation to every node, so the cost
            // grows with the node count.
            List<Tuple<Length3, StationNode>> list = new List<Tuple<Length3, StationNode>>();
            foreach (StationNode current in this.nodes)
            {
                GeodesicCurve curve = new GeodesicCurve(position, GeoCoordinate.Create2(current.LatGeodetic, current.Longitude, Phase2.Geodetic));
                Length3 item = curve.Separation();
                list.Add(new Tuple<Length3, StationNode>(item, current));
            }
            // Sorted by separation and truncated; fewer than count nodes are returned when the
            // graph is smaller.
            return (from entry in list.OrderBy((Tuple<Length3, StationNode> t) => t.Item1).Take(count)
                    select entry.Item2).ToList();
        }

        /// <summary>
        /// Finds the nodes near the cursor through the spatial index, widening the search box until the quantity requirement is met.
        /// </summary>
        /// <param name="position">Cursor Geo-location</param>
        /// <param name="count">Quantity requirement</param>
        /// <returns>A list of nodes in ascending order of distance to the reference point</returns>
        internal List<StationNode> FindNearestIndexed(GeoCoordinate position, int count)
        {
            // The search box starts at one nautical mile and grows by half a mile per pass, giving
            // 1, 1.5, 2 and so on.
            Length3 currentEpsilon = new Length3(1f, Length3.LengthUnit.NauticalMile);
            LatLngRect box;
            IEnumerable<NodeEntry> ctv;
            do
            {
                box = new LatLngRect(new HexCoordinate(position), currentEpsilon);
                ctv = this.spatialIndex.Fetch(ref box).ToList<NodeEntry>();
                currentEpsilon = currentEpsilon + new Length3(0.5f, Length3.LengthUnit.NauticalMile);
            } 
            while (ctv.Count<NodeEntry>() < count && ctv.Count<NodeEntry>() < this.nodes.Count);
            List<Tuple<Length3, StationNode>> list = new List<Tuple<Length3, StationNode>>();
            foreach (NodeEntry current in ctv)
            {
                NodeEntry node = current;
                GeodesicCurve curve = new GeodesicCurve(position, GeoCoordinate.Create2(node.Node.LatGeodetic, node.Node.Longitude, Phase2.Geodetic));
                Length3 item = curve.Separation();
                list.Add(new Tuple<Length3, StationNode>(item, node.Node));
            }
            // Candidates from the box are ranked by exact geodesic separation before taking the
            // first count.
            return (from entry in list.OrderBy((Tuple<Length3, StationNode> t) => t.Item1).Take(count)
                    select entry.Item2).ToList();
        }

        internal void BuildSpatialIndex()
        {
            // The index spans the whole world rectangle so that every node can be inserted
            // regardless of position.
            this.spatialIndex = new ItemCache<NodeEntry>(LatLngRect.World);
            foreach (StationNode current in this.nodes)
            {
                this.spatialIndex.Insert(new NodeEntry(current));
            }
        }

        private static double ToRadians(double degrees)
        {
            // The multiplier is pi/180, so 90 degrees becomes about 1.5708 radians.
            return degrees * 0.017453292519943295;
        }

        /// <summary>
        /// Latitude and Longitude model distances, using spherical geometry, i.e. the spherical law of cosines.
        /// </summary>
        /// <param name="from">The first node</param>
        /// <param name="to">The second node</param>
        /// <returns>The distance in meters between the two points along the model of the earth, disregarding any obstacles etc.</returns>
        private double SphericalDistance(StationNode from, StationNode to)
        {
            double fromLatitude = RoadGraph.ToRadians(from.LatGeodetic);
            double toLatitude = RoadGraph.ToRadians(to.LatGeodetic);
            double longitudeDelta = RoadGraph.ToRadians(to.Longitude - from.Longitude);
            double earthRadius = 6371000.0;
            double cosine = Math.Sin(fromLatitude) * Math.Sin(toLatitude) + Math.Cos(fromLatitude) * Math.Cos(toLatitude) * Math.Cos(longitudeDelta);
            // Rounding can push the sum slightly past 1 for identical or very close points, and
            // Acos would then return NaN; clamping keeps it in range.
            cosine = Math.Max(-1.0, Math.Min(1.0, cosine));
            // For example, two equator points one degree of longitude apart give an angle of
            // 0.01745 rad, which is about 111195 m.
            return earthRadius * Math.Acos(cosine);
        }

        /// <summary>
        /// Search tree path to costs and directions.
        /// </summary>
        private RouteReport2 BuildReport(RouteEdge last, EdgeIndex visited)
        {
            List<StationNode> pathNodes = new List<StationNode>();
            List<double> distances = new List<double>();
            List<bool> majorFlags = new List<bool>();
            RouteEdge step = last;
            // The walk starts at the destination entry and follows FromNode lookups in the visited
            // index until it reaches the seed, so the lists come out in reverse order.
            while (step != null)
            {
                pathNodes.Add(step.ToNode);
                distances.Add(step.Length);
                majorFlags.Add(step.IsMajor);
                if (step.FromNode != null)
                {
                    step = visited.Find(step.FromNode);
                }
                else
                {
                    step = null;
                }
            }
            // All three lists are reversed together so that index i refers to the same step in
            // each; the first distance is the seed's zero.
            pathNodes.Reverse();
            distances.Reverse();
            majorFlags.Reverse();
            return new RouteReport2(pathNodes, distances, majorFlags);
        }

        /// <summary>
        /// Carries the excluded tags for one search and caches the predicate delegate so that the
        /// same Func is reused for every edge.
        /// </summary>
        private sealed class TagFilter
        {

            public List<string> excludedTags;

            public Func<string, bool> filterDelegate;

            internal bool HasExcludedTag(string tag)
            {
                return this.excludedTags.Contains(tag);
            }
        }
    }
}
