/*
 * A plain mutable holder that pairs a waypoint ID with a nearest-port prediction request. They
 * start as 0 and null.
 */
namespace Routing
{
    public class Waypoint3
    {
        private int _waypointId;
        private PortPredictionRequest _nearestPort;

        public Waypoint3() 
        {
        }

        public int WaypointId { get => _waypointId; set => _waypointId = value; }
        public PortPredictionRequest NearestPort { get => _nearestPort; set => _nearestPort = value; }
    }
}
