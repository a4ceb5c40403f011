using System;

namespace Routing
{

    /// <summary>
    /// Node wrapper for the spatial index
    /// </summary>
    class NodeEntry : IGeoBounded, IEquatable<NodeEntry>
    {

        /// <summary>
        /// Spatial designation of the node in geo-space
        /// </summary>
        private readonly LatLngRect boundingBox;

        /// <summary>
        /// The wrapped _map node
        /// </summary>
        private readonly StationNode node;

        /// <param name="node">The node to be wrapped.</param>
        public NodeEntry(StationNode node)
        {
            this.node = node;
            // The box is a single point, so the index stores each node by its position alone.
            this.boundingBox = new LatLngRect(GeoCoordinate.Create2(node.LatGeodetic, node.Longitude, Phase2.Geodetic));
        }

        public LatLngRect BoundingBox
        {
            get
            {
                return this.boundingBox;
            }
        }

        public StationNode Node
        {
            get
            {
                return this.node;
            }
        }

        public bool Equals(NodeEntry other)
        {
            // GetHashCode is not overridden to match, so hashed collections will not group equal
            // entries.
            return other != null && this.BoundingBox.Equals(other.BoundingBox);
        }
    }
}
