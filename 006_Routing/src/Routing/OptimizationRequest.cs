/*
 * Bundles the inputs for optimizing a route from one of its waypoints: direction, route, origin
 * id, a leg-exclusion flag and a cancellation token. The origin waypoint is resolved once in the
 * constructor, which throws if the route has none with that id. The route's waypoint sequence is
 * then split around that origin, giving the waypoints before it or the origin and those after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class OptimizationRequest
    {
        private readonly Direction3 approach;
        private readonly Route5 inputRoute;
        private readonly int fromId;
        private readonly bool excludeShallowLegs;
        private readonly System.Threading.CancellationToken cancellation;
        private readonly Waypoint4 optimizeFrom;

        public OptimizationRequest(
            Direction3 approach, 
            Route5 inputRoute, 
            int fromId, 
            bool excludeShallowLegs, 
            System.Threading.CancellationToken cancellation)
        {
            this.approach = approach;
            this.inputRoute = inputRoute;
            this.fromId = fromId;
            this.excludeShallowLegs = excludeShallowLegs;
            this.cancellation = cancellation;
            // Resolving the origin here lets every later member read it without searching again.
            this.optimizeFrom = inputRoute.Waypoints.Find(waypoint => waypoint.Id == fromId);

            if (OptimizeFrom == null)
            {
                throw new ArgumentException(ResourceStrings.GetString(71613));
            }
        }

        internal Direction3 Approach => this.approach;

        internal Route5 InputRoute => this.inputRoute;

        internal int FromId => this.fromId;

        internal bool ExcludeShallowLegs => this.excludeShallowLegs;

        internal System.Threading.CancellationToken Cancellation => this.cancellation;

        internal Waypoint4 OptimizeFrom => this.optimizeFrom;

        /// <summary>
        /// Falls back to a resource string when the origin's name is null, empty or whitespace.
        /// </summary>
        internal string OptimizeFromName =>
            !string.IsNullOrWhiteSpace(OptimizeFrom.Name)
            ? OptimizeFrom.Name
            : ResourceStrings.GetString(71580);

        internal string RouteName => this.InputRoute.Name;

        /// <summary>
        /// Starts at the first waypoint with FromId and keeps it plus every later waypoint not
        /// inserted by optimization; for ids 1, 2, 3 (inserted), 4 and FromId 2 the result is
        /// waypoints 2 and 4.
        /// </summary>
        internal Waypoint4[] GetWaypointsAfterOrigin() =>
            this.InputRoute
                .Waypoints
                .SkipWhile(waypoint => waypoint.Id != this.FromId)
                .Where(waypoint => waypoint.Id == this.FromId || !waypoint.InsertedByRouteOptimization)
                .ToArray();

        /// <summary>
        /// Lazily yields the waypoints ahead of the first one with FromId, in route order; that
        /// waypoint and all after it are never returned.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<Waypoint4> EnumerateOtherWaypoints()
        {
            foreach (Waypoint4 waypoint in InputRoute.Waypoints)
            {
                if (waypoint.Id != FromId)
                    yield return waypoint;
                else
                    break;
            }
        }
    }
}
