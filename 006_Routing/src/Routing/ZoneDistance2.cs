/*
 * Pairs a zone with a distance. Both values come from the constructor and can be reassigned only
 * within this assembly.
 */
namespace Routing
{
    internal class ZoneDistance2
    {
        private Zone zone;
        public Zone Zone { get { return zone; } internal set { zone = value; } }
        private double distance;
        public double Distance { get { return distance; } internal set { distance = value; } }

        internal ZoneDistance2(Zone zone, double distance)
        {
            Zone = zone;
            Distance = distance;
        }
    }
}
