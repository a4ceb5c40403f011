namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The routing data behind RouteRepository: finds ports and sets up route requests on the
    /// routing network. The network is read once, when it is first needed.
    /// </summary>
    internal class RoutingDataSource
    {
        private static readonly Lazy<InstrumentCatalog> SharedCatalog = new Lazy<InstrumentCatalog>(() => new InstrumentCatalog());

        private readonly Lazy<InstrumentCatalog> catalog;

        public RoutingDataSource()
            : this(SharedCatalog)
        {
        }

        internal RoutingDataSource(Lazy<InstrumentCatalog> catalog)
        {
            this.catalog = catalog;
        }

        private InstrumentCatalog Catalog => this.catalog.Value;

        /// <summary>
        /// Gets the ports known to routing.
        /// </summary>
        public IEnumerable<Port2> DistanceTables => this.Catalog.Stops;

        public Port2 FindPort(string name)
        {
            return this.Catalog.FindPort(name);
        }

        /// <summary>
        /// Gets the name of the routing point with the given short code, or the code itself when no
        /// routing point has it.
        /// </summary>
        public string FindStationName(string shortCode)
        {
            RoutingPoint2 point = this.Catalog.RoutingPoints.FirstOrDefault(p => string.Equals(p.ShortCode, shortCode, StringComparison.OrdinalIgnoreCase));
            return point != null ? point.Name : shortCode;
        }

        /// <summary>
        /// Sets up a route between two ports given by short code or name.
        /// </summary>
        public RoutePlanner BuildRoute(string startPoint, string endPoint, IEnumerable<Harbour> managementPoints, bool antiPiracyRouting)
        {
            return this.Configure(this.Catalog.Query(startPoint, endPoint), managementPoints, antiPiracyRouting);
        }

        /// <summary>
        /// Sets up a route from a position to a port given by short code or name.
        /// </summary>
        public RoutePlanner BuildRoute(double fromLatitude, double fromLongitude, string endPoint, IEnumerable<Harbour> managementPoints, bool antiPiracyRouting)
        {
            var points = new[] { new Waypoint5(fromLatitude, fromLongitude), new Waypoint5(this.FindPort(endPoint)) };
            return this.Configure(this.Catalog.Query(points), managementPoints, antiPiracyRouting);
        }

        /// <summary>
        /// Each management point opens or closes its routing option for the whole route.
        /// </summary>
        private RoutePlanner Configure(RoutePlanner planner, IEnumerable<Harbour> managementPoints, bool antiPiracyRouting)
        {
            planner.UseAntiPiracyRouting = antiPiracyRouting;
            foreach (Harbour point in managementPoints ?? Enumerable.Empty<Harbour>())
            {
                (point.Open ? planner.RoutingPoints.Open : planner.RoutingPoints.Close).AddCode(point.ShortCode);
            }

            return planner;
        }
    }
}
