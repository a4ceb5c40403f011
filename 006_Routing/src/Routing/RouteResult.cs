/*
 * Holds a computed route: its ordered segments and Distance, set by the route calculator to the
 * sum of the distance list it was built from.
 */
using System.Collections.Generic;

namespace Routing
{
    internal class RouteResult {
        private List<RouteSegment> routeNodes;
		private double distance;

        public RouteResult() { }

        public List<RouteSegment> RouteNodes
        {
            get { return routeNodes; }
            set { routeNodes = value; }
        }

        public double Distance
        {
            get { return distance; }
            set { distance = value; }
        }
	}
}
