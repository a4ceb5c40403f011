/*
 * Represents one requested stop, either a port or a latitude/longitude pair; each constructor sets
 * only one of them, and RoutePlanner.ToDto prefers the port when it is set.
 */
namespace Routing
{
    public class Waypoint5
    {
        readonly Port2 _port;
        readonly GeoPoint4? _locationPoint;

        public Waypoint5(Port2 port)
        {
            _port = port;
        }

        public Waypoint5(double lat, double lon)
        {
            _locationPoint = new GeoPoint4(lat, lon);
        }

        public Port2 Port
        {
            get
            {
                return _port;
            }
        }

        public GeoPoint4? LocationPoint
        {
            get
            {
                return _locationPoint;
            }
        }
    }
}
