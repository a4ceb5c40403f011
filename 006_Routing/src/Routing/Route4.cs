/*
 * Builds a route from an ordered sequence of waypoints by joining each waypoint to the next one as
 * a leg and summing the leg lengths into a total. The constructor copies the waypoints to a list,
 * checks the count and sets every property before CreateRouteLegs runs, because that method reads
 * WayPoints and adds to RouteLegs and TotalDistance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class Route4
    {
        public Route4(IEnumerable<WayPoint2> wayPoints)
        {
            var parsedLines = wayPoints.ToList();

            // A route needs at least two waypoints, since one waypoint forms no leg.
            if (parsedLines.Count < 2)
                throw new ArgumentException(ResourceStrings.GetString(107545));

            this.Name = "";
            this.RouteLegs = new List<RouteLeg2>();
            this.TotalDistance = new Length2(0d, Length2.LengthUnit.Meters);
            this.WayPoints = parsedLines;

            this.CreateRouteLegs();
        }

        public string Name { get; set; }
        public Length2 TotalDistance { get; private set; }
        public List<RouteLeg2> RouteLegs { get; private set; }
        public List<WayPoint2> WayPoints { get; private set; }

        private void CreateRouteLegs()
        {
            WayPoint2 routeStart = null;
            var legPosition = 0;

            // Three waypoints A, B, C give leg A-B at position 0 and leg B-C at position 1.
            foreach (var wayPoint in this.WayPoints)
            {
                if (routeStart != null)
                {
                    // The leg kind comes from the leg's start waypoint, so the last waypoint's
                    // kind is never used.
                    RouteLeg2.LegKind routeLegType = routeStart.LegType;
                    var leg = new RouteLeg2(routeStart, wayPoint, routeLegType, legPosition);
                    this.RouteLegs.Add(leg);

                    this.TotalDistance = Length2.Add(this.TotalDistance, leg.LegLength);

                    legPosition++;
                }

                routeStart = wayPoint;
            }
        }
    }
}
