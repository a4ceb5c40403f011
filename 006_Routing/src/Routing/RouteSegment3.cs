/*
 * Exposes one computed route point to callers. Its position and short code are taken once at
 * construction, while the name, the great-circle flag and the zone data are read live from the
 * underlying RoutePoint; the distance from the start is supplied by the caller.
 */
namespace Routing
{
    public class RouteSegment3
    {
        internal readonly RoutePoint Source;
        private readonly double _distanceFromStart;
        private string _routingPoint;

        internal RouteSegment3(RoutePoint source, double distanceFromStart)
        {
            Source = source;
            // Location is a value fixed at construction.
            Location = new GeoPoint4(Source.LatGeodetic, Source.Longitude);
            RoutingPoint = source.ShortCode;
            _distanceFromStart = distanceFromStart;
        }

        public GeoPoint4 Location { get; }

        public string Name
        {
            get { return Source.Name; }
        }

        public double DistanceFromStart
        {
            get { return _distanceFromStart; }
        }

        public bool GreatCircleToPrevious
        {
            get { return Source.GreatCircleToPrevious; }
        }

        public string EcaZoneToPrevious
        {
            get
            {
                // An absent zone is reported as an empty string rather than null; the ECA zone
                // yields its Name while the load line zone yields its Code.
                if(Source.EcaZoneToPrevious == null)
                {
                    return "";
                }

                return Source.EcaZoneToPrevious.Name;
            }
        }

        public string LoadLineZoneToPrevious
        {
            get
            {
                if (Source.LoadLineZoneToPrevious == null)
                {
                    return "";
                }

                return Source.LoadLineZoneToPrevious.Code;
            }
        }

        public string RoutingPoint
        {
            get { return _routingPoint; }
            private set
            {
                _routingPoint = value;
            }
        }

    }
}
