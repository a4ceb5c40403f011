/*
 * Holds a route leg's planned limits, its speed with fixed and errored flags, and its distance and
 * bearing, and can copy part of them.
 */
namespace Routing
{
    public class Leg3
    {
        public int WaypointId { get; set; }
        public bool GreatCircle { get; set; }
        public Length2 PlannedPortCrossTrack { get; set; }
        public Length2 PlannedStbdCrossTrack { get; set; }
        public Length2 PlannedSafeDepth { get; set; }
        public Angle3 Speed { get; set; }
        public bool SpeedFixed { get; set; }
        public bool SpeedErrored { get; set; }
        public Length2 Distance { get; set; }
        public double BearingToNext { get; set; }

        internal Leg3 Clone()
        {
            // The copy takes GreatCircle, the cross-track limits and the speed with its flags;
            // WaypointId, PlannedSafeDepth, Distance and BearingToNext keep their defaults.
            return new Leg3
                {
                    GreatCircle = GreatCircle,
                    PlannedPortCrossTrack = PlannedPortCrossTrack,
                    PlannedStbdCrossTrack = PlannedStbdCrossTrack,
                    Speed = Speed,
                    SpeedFixed = SpeedFixed,
                    SpeedErrored = SpeedErrored
                };
        }
    }
}
