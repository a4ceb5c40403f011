/*
 * Immutable edge from one StationNode to another, carrying a cost, a remaining amount, a length
 * and a major flag. SearchQueue sorts edges by Distance, and both it and EdgeIndex key them by
 * ToNode.
 */
namespace Routing
{
    class RouteEdge
    {
        private readonly double _Length;
        private readonly double _Remaining;
        private readonly bool _IsMajor;
        private readonly StationNode _ToNode;
        private readonly StationNode _FromNode;
        private readonly double _Cost;

        /// <summary>
        /// The destination comes before the origin in the argument order.
        /// </summary>
        public RouteEdge(StationNode toNode, StationNode fromNode, double cost, double remaining, double length, bool isMajor)
        {
            _FromNode = fromNode;
            _ToNode = toNode;
            _Cost = cost;
            _Remaining = remaining;
            _Length = length;
            _IsMajor = isMajor;
        }

        public StationNode ToNode
        {
            get { return _ToNode; }
        }

        public StationNode FromNode
        {
            get { return _FromNode; }
        }

        public double Distance
        {
            // Adds Cost and Remaining, e.g. 2.5 and 1.5 give 4.0, the key SearchQueue sorts by.
            get { return _Cost + Remaining; }
        }

        public double Cost
        {
            get { return _Cost; }
        }

        public double Remaining
        {
            get { return _Remaining; }
        }

        public double Length
        {
            get { return _Length; }
        }

        public bool IsMajor
        {
            get { return _IsMajor; }
        }
    }
}
