/*
 * Wraps a Leg2 between two waypoints, passing its distance through and building a segment list
 * once in the constructor, where each segment carries the running distance from the start of the
 * leg.
 */
using System.Collections.Generic;

namespace Routing {
    /// <summary>
    /// A passage between <see cref="Waypoint5"/>'s.
    /// </summary>
    public class RouteLeg3 {
        private readonly Leg2 leg;

        public Waypoint5 Start { get; private set; }

        public Waypoint5 End { get; private set; }

        public double Distance {
            get { return leg.Distance; }
        }

        /// <summary>
        /// Despite its name, this returns the segments built from the leg's points.
        /// </summary>
        public IReadOnlyList<RouteSegment3> Waypoints {
            get { return segments; }
        }

        readonly IReadOnlyList<RouteSegment3>
            segments;

        internal RouteLeg3(
            Leg2 sourceLeg,
            Waypoint5 start,
            Waypoint5 end) {

            leg = sourceLeg;
            Start = start;
            End = end;

            segments = BuildSegments(
                leg.Points);
        }

        List<RouteSegment3> BuildSegments(
            IEnumerable<RoutePoint> points) {

            var result = new List<RouteSegment3>();
            var distance = 0.0;

            foreach (var point in points) {
                // For points with DistanceToPrevious values of 0, 5 and 3, the segments get
                // distances 0, 5 and 8.
                distance += point.DistanceToPrevious;
                result.Add(new RouteSegment3(point, distance));
            }

            return result;
        }
    }
}
