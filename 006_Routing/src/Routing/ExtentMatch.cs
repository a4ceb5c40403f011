namespace Routing
{
    class ExtentMatch
    {
        private readonly Vector2 station;
        private ScaledPoint2 owner;
        private Coordinate3 region;
        private bool inExtent;
        internal ExtentMatch(Coordinate3 coordinate, ScaledPoint2 point, IWeatherSource source)
        {
            Region = coordinate;
            Owner = point;
            // Station is written only by the source's out parameter; when TryProject returns
            // false its value is whatever the source left there, so check bInExtent before reading
            // Station.
            bInExtent = source.TryProject(out station, coordinate);
        }
        public ScaledPoint2 Owner
        {
            get { return owner; }
            private set { owner = value; }
        }
        public Coordinate3 Region
        {
            get { return region; }
            private set { region = value; }
        }
        public bool bInExtent
        {
            get { return inExtent; }
            private set { inExtent = value; }
        }
        public Vector2 Station
        {
            get { return station; }
        }
    }
}
