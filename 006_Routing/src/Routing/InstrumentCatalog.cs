namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Wraps access to the routing data.
    /// </summary>
    internal class InstrumentCatalog
    {
        internal readonly RoutePlanner3 Source;
        private readonly Lazy<StopCollection> stops;
        private readonly Lazy<IEnumerable<ZoneDescriptor>> zones;
        private readonly Lazy<PortSummaryCollection> portSummaries;
        private readonly Lazy<IEnumerable<RoutingPoint2>> routingPoints;
        private readonly Lazy<IEnumerable<Route2>> routes;
        private readonly Lazy<IEnumerable<string>> shortCodes;
        private readonly ReleaseInfo releaseInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentCatalog"/> class.
        /// </summary>
        public InstrumentCatalog()
        {
            this.Source = new RoutePlanner3();
            // Taken from the source once at construction, so DataVersionInfo does not follow later
            // changes to the source, such as LoadSource.
            this.releaseInfo = new ReleaseInfo(
                this.Source.DataDate,
                this.Source.DataVersion);

            // Each Lazy uses the default thread-safe mode, so its factory runs once and a thrown
            // exception is cached and rethrown on later reads.
            this.stops = new Lazy<StopCollection>(
                () => new StopCollection(this.Source.AllPorts));

            // Not materialized, so each enumeration of Zones creates fresh ZoneDescriptor objects.
            this.zones = new Lazy<IEnumerable<ZoneDescriptor>>(
                () => this.Source.EcaZones.Concat(this.Source.PiracyZones).Concat(this.Source.LLZones).Concat(this.Source.MarpolZones).Select(s => new ZoneDescriptor(s)));

            // Forces the Stops value, so stops are always loaded before the port summaries.
            this.portSummaries = new Lazy<PortSummaryCollection>(
                () => new PortSummaryCollection(
                    this.Source.PortRecords,
                    this.Stops));

            // ToList keeps one fixed set of RoutingPoint2 instances, so the rules matched in
            // GetRulePoints and the codes in ShortCodes all refer to the same objects.
            this.routingPoints = new Lazy<IEnumerable<RoutingPoint2>>(
                () => this.Source.CreateDefaultSegment()
                        .Filters
                        .Select(s => new RoutingPoint2(s.ShortCode, s.Name, s.IsOpen, s.IndicativePointPosition))
                        .ToList());

            // The Select is not materialized, so the collection is rebuilt, and a new Route2 is
            // created for each rule, every time Routes is enumerated.
            this.routes = new Lazy<IEnumerable<Route2>>(
                () => RouteCatalog.Rules.Select(
                        a => new Route2(a.ShortCode, a.Name, this.GetRulePoints(a))));

            // Reading this forces both RoutingPoints and Routes, so a bad rule code surfaces here
            // too; routing point codes come first, then route codes, and duplicates are kept.
            this.shortCodes = new Lazy<IEnumerable<string>>(
                () => this.RoutingPoints
                    .Select(s => s.ShortCode)
                    .Concat(this.Routes.Select(s => s.ShortCode)).ToList());
        }

        /// <summary>
        /// Gets the route planner.
        /// </summary>
        /// <value>The route planner.</value>
        internal RoutePlanner3 Planner => this.Source;

        /// <summary>
        /// Gets the route planner that works out the route of a request.
        /// </summary>
        internal RoutePlanner3 PlanDisposition => this.Source;

        /// <summary>
        /// Gets the codes a routing-option registry accepts: those of all routing points and routes.
        /// </summary>
        internal IEnumerable<string> DatabaseRelease => this.ShortCodes;

        /// <summary>
        /// Gets the data version info.
        /// </summary>
        /// <value>The data version info.</value>
        public ReleaseInfo DataVersionInfo => this.releaseInfo;

        /// <summary>
        /// Gets the port summaries.
        /// </summary>
        /// <value>The port summaries.</value>
        public PortSummaryCollection PortSummaries => this.portSummaries.Value;

        /// <summary>
        /// Gets the routing points.
        /// </summary>
        /// <value>The routing points.</value>
        public IEnumerable<RoutingPoint2> RoutingPoints => this.routingPoints.Value;

        /// <summary>
        /// Gets the routes.
        /// </summary>
        /// <value>The routes.</value>
        public IEnumerable<Route2> Routes => this.routes.Value;

        /// <summary>
        /// Gets the stops.
        /// </summary>
        /// <value>The stops.</value>
        public StopCollection Stops => this.stops.Value;

        /// <summary>
        /// Gets the zones.
        /// </summary>
        /// <value>The zones.</value>
        public IEnumerable<ZoneDescriptor> Zones => this.zones.Value;

        /// <summary>
        /// Gets the expiry date of the licence defaults.
        /// </summary>
        /// <value>The expiry date of the licence defaults.</value>
        public DateTime DataDate => LicenceDefaults.ExpiryDate;

        /// <summary>
        /// Gets the schema number.
        /// </summary>
        /// <value>The schema number.</value>
        public string DataVersion => @"2.9";

        /// <summary>
        /// Loads the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <exception cref="LicensingException">The source could not be applied.</exception>
        public void LoadSource(string source)
        {
            // Only PortException is translated, and the original is kept as the inner exception;
            // other exceptions pass through unchanged.
            try
            {
                this.Source.ApplyRouteOptions(source);
            }
            catch (PortException ex)
            {
                throw new LicensingException(
                    @"You do not have write access to the selected location or the file is being used by another program.  Please check your file location and try again.",
                    ex);
            }
        }

        /// <summary>
        /// Determines whether the route network is loaded.
        /// </summary>
        /// <returns><c>true</c> if the route network is loaded; otherwise, <c>false</c>.</returns>
        public bool IsReady()
        {
            return this.Source.IsNetworkLoaded();
        }

        /// <summary>
        /// Plans a route through the specified ports.
        /// </summary>
        /// <param name="ports">The ports.</param>
        /// <returns>The route planner.</returns>
        public RoutePlanner Query(IEnumerable<Port2> ports)
        {
            return new RoutePlanner(this, ports);
        }

        /// <summary>
        /// Plans a route through the specified waypoints.
        /// </summary>
        /// <param name="waypoints">The waypoints.</param>
        /// <returns>The route planner.</returns>
        public RoutePlanner Query(IEnumerable<Waypoint5> waypoints)
        {
            return new RoutePlanner(this, waypoints);
        }

        /// <summary>
        /// Plans a route between two ports.
        /// </summary>
        /// <param name="first">The first port.</param>
        /// <param name="second">The second port.</param>
        /// <returns>The route planner.</returns>
        public RoutePlanner Query(Port2 first, Port2 second)
        {
            // The two ports are passed in order as a two-element sequence, so first is the start
            // of the route.
            return this.Query(new[] { first, second });
        }

        /// <summary>
        /// Plans a route between two ports given by short code or name.
        /// </summary>
        /// <param name="first">The first port's short code or name.</param>
        /// <param name="second">The second port's short code or name.</param>
        /// <returns>The route planner.</returns>
        public RoutePlanner Query(string first, string second)
        {
            // The first port is resolved before the second, so when both ids are unknown the
            // exception names the first.
            return this.Query(this.FindPort(first), this.FindPort(second));
        }

        /// <summary>
        /// Finds a port by short code or name.
        /// </summary>
        /// <param name="id">The short code or name.</param>
        /// <returns>The port.</returns>
        /// <exception cref="System.InvalidOperationException">No port matches the id.</exception>
        internal Port2 FindPort(string id)
        {
            // A short code match wins over a name match, so an id that is one port's code and
            // another port's name resolves to the code match.
            var port = this.Stops.FindByShortCode(id) ??
                    this.Stops.FindByName(id);

            // Neither lookup found the id, including a null id if the lookups allow one; the
            // caller gets an exception instead of a null port.
            if (port == null)
            {
                throw new System.InvalidOperationException("Can't find container item for ID: " + id);
            }

            return port;
        }

        /// <summary>
        /// Gets the short codes of all routing points and routes.
        /// </summary>
        /// <value>The short codes.</value>
        internal IEnumerable<string> ShortCodes => this.shortCodes.Value;

        /// <summary>
        /// Gets the routing points named by a route rule.
        /// </summary>
        /// <param name="rule">The route rule.</param>
        /// <returns>The routing points of the rule.</returns>
        private IEnumerable<RoutingPoint2> GetRulePoints(RouteCatalog.RouteRule rule)
        {
            foreach (var c in rule.Codes)
            {
                // Single throws if a rule code matches no routing point or matches more than one
                // (compared case-insensitively), and because this is an iterator the throw happens
                // while the route's points are enumerated, not when the Route2 is built.
                var foundPort = this.RoutingPoints.Single(z => string.Equals(z.ShortCode, c, StringComparison.OrdinalIgnoreCase));
                yield return foundPort;
            }
        }
    }
}
