// Stand-in for the track point type of the geodesy library wrapper (namespace GeolibWrapper):
// a position on a track and the bearing of the track there (radians from north).
namespace GeolibWrapper
{
    public class GeoPair
    {
        public GeoPair(LatLon position, double bearing)
        {
            Position = position;
            Bearing = bearing;
        }

        public LatLon Position { get; }

        public double Bearing { get; }
    }
}
