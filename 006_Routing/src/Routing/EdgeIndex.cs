/*
 * Stores route edges keyed by the node they lead to. EdgeIndex is a plain lookup of one edge per
 * destination node. SearchQueue also files each edge in buckets sorted by Distance, so the edge
 * with the smallest Distance can be taken first. It keeps its sorted buckets and its node map in
 * step, so a queued edge is in both or in neither.
 */
using System.Linq;
using System.Collections.Generic;

namespace Routing
{
    class EdgeIndex
    {
        /// <summary>
        /// Holds one edge per ToNode; a later edge for the same node replaces the earlier one.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<StationNode, RouteEdge> edgesByNode = new System.Collections.Generic.Dictionary<StationNode, RouteEdge>();

        public EdgeIndex()
        {
        }

        public EdgeIndex(IEnumerable<RouteEdge> edges)
        {
            // ToDictionary throws an ArgumentException if two edges share a ToNode, whereas Add
            // simply overwrites.
            edgesByNode = edges.ToDictionary(x => x.ToNode);
        }

        public int Count
        {
            get { return edgesByNode.Count; }
        }

        public void Add(RouteEdge newValue)
        {
            edgesByNode[newValue.ToNode] = newValue;
        }

        public RouteEdge Find(StationNode key)
        {
            // Stays null when no edge leads to key, so callers get null rather than an exception.
            RouteEdge value = null;
            edgesByNode.TryGetValue(key, out value);
            return value;
        }
    }

    class SearchQueue
    {
        /// <summary>
        /// Buckets of edges with equal Distance, in ascending key order; empty buckets are removed,
        /// so First always yields a non-empty bucket.
        /// </summary>
        private readonly System.Collections.Generic.SortedDictionary<double, List<RouteEdge>> SortedNodeInfo = new System.Collections.Generic.SortedDictionary<double, List<RouteEdge>>();
        private readonly System.Collections.Generic.Dictionary<StationNode, RouteEdge> edgesByNode = new System.Collections.Generic.Dictionary<StationNode, RouteEdge>();

        public SearchQueue()
        {
        }

        public void Add(RouteEdge node)
        {
            List<RouteEdge> nextLevel = null;
            RouteEdge same = null;
            // Any queued edge for the same node is dropped before the new one goes in, whatever
            // their Distances, so each node is queued at most once. Because RouteEdge fields are
            // readonly, GetKey on the stored edge gives the bucket it was filed under.
            if (edgesByNode.TryGetValue(node.ToNode, out same))
            {
                var oldKey = GetKey(same);
                SortedNodeInfo[oldKey].Remove(same);
                if (SortedNodeInfo[oldKey].Count == 0)
                    SortedNodeInfo.Remove(oldKey);
            }

            double key = GetKey(node);
            if (!SortedNodeInfo.TryGetValue(key, out nextLevel))
            {
                nextLevel = new List<RouteEdge>(EmbeddedData2.ReadInt32(2214));
                SortedNodeInfo[key] = nextLevel;
            }
            nextLevel.Add(node);
            edgesByNode[node.ToNode] = node;
        }

        public RouteEdge Dequeue()
        {
            // Throws an InvalidOperationException when the queue is empty.
            var ni = SortedNodeInfo.First();
            RouteEdge node = ni.Value[EmbeddedData2.ReadInt32(2218)];
            ni.Value.RemoveAt(EmbeddedData2.ReadInt32(2222));
            if (ni.Value.Count == 0)
                SortedNodeInfo.Remove(ni.Key);
            // Keeps the node map in step with the buckets, so Find no longer returns the dequeued
            // edge.
            edgesByNode.Remove(node.ToNode);
            return node;
        }

        public RouteEdge Find(StationNode toNode)
        {
            RouteEdge node;
            edgesByNode.TryGetValue(toNode, out node);
            return node;
        }
        private double GetKey(RouteEdge info)
        {
            // Cost plus Remaining, e.g. cost 3 and remaining 4 file the edge under key 7.
            return info.Distance;
        }
    }
}
