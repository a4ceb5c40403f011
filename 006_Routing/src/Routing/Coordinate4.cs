namespace Routing
{
    /// <summary>
    /// A placemark position of the KML export: longitude first, then latitude (both in radians),
    /// and the altitude written after them.
    /// </summary>
    internal class Coordinate4
    {
        public Coordinate4(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public double Altitude { get; set; }
    }
}
