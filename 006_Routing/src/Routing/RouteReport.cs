using System.Collections.Generic;
using System.Linq;

namespace Routing {
    /// <summary>
    /// The details of a route.
    /// </summary>
    public class RouteReport {
        private readonly Voyage2 voyage;

        /// <summary>
        /// Gets the total distance of the route, including all legs.
        /// </summary>
        public double TotalDistance {
            get { return voyage.TotalDistance; }
        }

        readonly IEnumerable<ZoneDistance> ecaZoneDistances;

        /// <summary>
        /// Gets the zone distances on the route, listed in the order that the
        /// ECAs must be travelled through.
        /// </summary>
        public IEnumerable<ZoneDistance> EcaZoneDistances {
            get { return ecaZoneDistances; }
        }

        readonly IReadOnlyList<RouteLeg3> legs;

        public IReadOnlyList<RouteLeg3> Legs {
            get { return legs; }
        }

        readonly ReleaseInfo dataVersionInfo;

        public ReleaseInfo DataVersionInfo {
            get { return dataVersionInfo; }
        }

        /// <summary>
        /// Gets the current data updating time for the PRIRORIO data and ECA boundary data
        /// </summary>
        public System.DateTime DataUpdateTime
        {
            // Reports the licence expiry date as the data update time.
            get { return LicenceDefaults.ExpiryDate; }
        }

        /// <summary>
        /// Gets the current data version for the PRIRORIO data and ECA boundary data
        /// </summary>
        public string DataVersion
        {
            get { return "1.0"; }
        }

        internal RouteReport(
            Voyage2 sourceVoyage,
            RoutePlanner planner,
            ReleaseInfo versionInfo) {

            voyage = sourceVoyage;
            dataVersionInfo = versionInfo;
            // Materialised once so every read of EcaZoneDistances returns the same objects in
            // voyage order.
            ecaZoneDistances = voyage
                .ZoneDistances
                .Select(zone => new ZoneDistance(zone))
                .ToList();

            var routeLegs = new List<RouteLeg3>();

            // Leg i runs from waypoint i to waypoint i + 1, so the planner needs at least one more
            // waypoint than the voyage has legs.
            for (var index = 0; index < voyage
                .Legs.Count; index++) {

                routeLegs.Add(new RouteLeg3(
                    voyage.Legs[index],
                    planner.ScheduleRequestPoints[index],
                    planner.ScheduleRequestPoints[index + 1]));
            }

            legs = routeLegs;
        }
    }
}
