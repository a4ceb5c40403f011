/*
 * Holds one point of a route: geodetic latitude and longitude in degrees, an optional name, a
 * fixed-position flag, and whether the leg arriving from the previous point follows a great
 * circle. Values are set through either constructor and afterwards only by code in the same
 * assembly, since every setter is internal.
 */
namespace Routing
{
    internal class GeoPoint2
    {
        public GeoPoint2(bool greatCiricleToPrevious, double latGeodetic, double longitude, string name = "", bool fixedPosition = true)
        {
            GreatCircleToPrevious = greatCiricleToPrevious;

            LatGeodetic = latGeodetic;
            Longitude = longitude;

            Name = name;

            Fixed = fixedPosition;
        }

        /// <summary>
        /// Unpacks the latitude and longitude of the GeoCoordinate as degrees and passes them to
        /// the main constructor, so both constructors store the same form.
        /// </summary>
        public GeoPoint2(bool greatCiricleToPrevious, GeoCoordinate pos, string name = "", bool fixedPosition = true)
          : this(greatCiricleToPrevious, pos.Latitude.Degrees, pos.Longitude.Degrees, name, fixedPosition)
        {
        }

        public bool GreatCircleToPrevious
        {
            get { return greatCircleToPrevious; }
            internal set { greatCircleToPrevious = value; }
        }
        private bool greatCircleToPrevious;

        public double LatGeodetic
        {
            get { return latGeodetic; }
            internal set { latGeodetic = value; }
        }
        private double latGeodetic;

        public double Longitude
        {
            get { return longitude; }
            internal set { longitude = value; }
        }
        private double longitude;

        public string Name
        {
            get { return name; }
            internal set { name = value; }
        }
        private string name;

        public bool Fixed
        {
            get { return isFixed; }
            internal set { isFixed = value; }
        }
        private bool isFixed;
    }
}
