namespace Routing
{
    public class ZoneDistance
    {
        private double distance;
        private string zoneName;
        /// <summary>
        /// Creates the wrapper.
        /// </summary>
        /// <param name="source">The zone distance to wrap.</param>
        internal ZoneDistance(ZoneDistance2 source)
        {
            // Values are copied at construction, so later changes to source are not seen. A null
            // source or Zone throws NullReferenceException.
            Distance = source.Distance;
            ZoneName = source.Zone.Name;
        }

        /// <summary>
        /// Gets the distance to the zone.
        /// </summary>
        public double Distance
        {
            get { return distance; }
            private set { distance = value; }
        }

        /// <summary>
        /// Name of the zone as taken from the source's Zone when the wrapper was built.
        /// </summary>
        public string ZoneName
        {
            get { return zoneName; }
            private set { zoneName = value; }
        }
    }
}
