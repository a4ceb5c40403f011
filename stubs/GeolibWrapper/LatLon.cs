// Stand-in for the position type of the geodesy library wrapper (namespace GeolibWrapper), which
// can't be had here. Latitude and longitude are in radians, as the route calculator hands them in.
namespace GeolibWrapper
{
    public class LatLon
    {
        public LatLon(double lat, double lon)
        {
            Lat = lat;
            Lon = lon;
        }

        public double Lat { get; set; }

        public double Lon { get; set; }

        public double GetLat()
        {
            return Lat;
        }

        public double GetLon()
        {
            return Lon;
        }
    }
}
