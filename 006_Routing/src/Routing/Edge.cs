using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// A representation of an outgoing route from a node on the _map
    /// </summary>
    class Edge
    {

        /// <summary>
        /// Weight of the road
        /// </summary>
        private readonly double weight;

        /// <summary>
        /// Indicated whether the road is a one-way road
        /// </summary>
        private readonly bool isOneWay;

        /// <summary>
        /// Descriptors of the road
        /// </summary>
        private readonly List<string> tags;

        /// <summary>
        /// Distance coefficient of the road
        /// </summary>
        private readonly double distanceCoefficient;

        /// <summary>
        /// From and To are settable after construction, so an edge is usable for routing only once
        /// To has been assigned.
        /// </summary>
        private StationNode from;

        private StationNode to;

        /// <summary>
        /// Tags is stored without copying; routing calls Any on it, so it should not be null when
        /// excluded tags are given.
        /// </summary>
        public Edge(double weight, bool isOneWay, double distanceCoefficient, List<string> tags)
        {
            this.weight = weight;
            this.isOneWay = isOneWay;
            this.distanceCoefficient = distanceCoefficient;
            this.tags = tags;
        }

        public double Weight
        {
            get
            {
                return this.weight;
            }
        }

        public bool IsOneWay
        {
            get
            {
                return this.isOneWay;
            }
        }

        public double DistanceCoefficient
        {
            get
            {
                return this.distanceCoefficient;
            }
        }

        public List<string> Tags
        {
            get
            {
                return this.tags;
            }
        }

        public StationNode From
        {
            get
            {
                return this.from;
            }
            set
            {
                this.from = value;
            }
        }

        public StationNode To
        {
            get
            {
                return this.to;
            }
            set
            {
                this.to = value;
            }
        }
    }
}
