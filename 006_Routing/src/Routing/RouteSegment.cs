/*
 * Describes one stop on a route: its node, the distance from the stop before it, and whether that
 * leg is flagged great-circle, copied by index from a route report's parallel lists.
 */
namespace Routing
{
    internal class RouteSegment {
        private double distanceToPrevious;
        private StationNode node;
		private bool greatCircleToPrevious;

        public RouteSegment() { }

        public double DistanceToPrevious
        {
            get { return distanceToPrevious; }
            set { distanceToPrevious = value; }
        }

        public StationNode Node
        {
            get { return node; }
            set { node = value; }
        }

        public bool GreatCircleToPrevious
        {
            get { return greatCircleToPrevious; }
            set { greatCircleToPrevious = value; }
        }
	}
}
