/*
 * Pairs a Route4 with a list of WayPoint entries; a null list is replaced by an empty one, so
 * WayPointsInfo is never null after construction.
 */
using System.Collections.Generic;

namespace Routing
{
    internal class RouteSchedule
    {
        public Route4 Route { get; private set; }
        public List<WayPoint> WayPointsInfo { get; private set; }

        public RouteSchedule(Route4 route, List<WayPoint> wayPointsInfo = null)
        {
            Route = route;
            WayPointsInfo = wayPointsInfo ?? new List<WayPoint>();
        }
    }
}
