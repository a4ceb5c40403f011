/*
 * Mutable holder tying a numeric id to a FullNode, a MajorNode and lists of extra nodes of each
 * kind. Every property is a plain get/set with no checks.
 */
using System.Collections.Generic;

namespace Routing
{
    class RoutingPoint
    {
        private int _RoutingPointId;
        private StationNode _FullNode;
        private StationNode _MajorNode;
        /// <summary>
        /// Both lists stay null until assigned, because the constructor leaves them unset.
        /// </summary>
        private List<StationNode> _ExtraFullNodes;
        private List<StationNode> _ExtraMajorNodes;

        public RoutingPoint()
        {
        }

        public int RoutingPointId
        {
            get { return _RoutingPointId; }
            set { _RoutingPointId = value; }
        }

        public StationNode FullNode
        {
            get { return _FullNode; }
            set { _FullNode = value; }
        }

        public StationNode MajorNode
        {
            get { return _MajorNode; }
            set { _MajorNode = value; }
        }

        public List<StationNode> ExtraFullNodes
        {
            get { return _ExtraFullNodes; }
            set { _ExtraFullNodes = value; }
        }

        public List<StationNode> ExtraMajorNodes
        {
            get { return _ExtraMajorNodes; }
            set { _ExtraMajorNodes = value; }
        }
    }
}
