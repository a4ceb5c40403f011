/*
 * Collects the ordered stops of a route request and the routing-point choices for them, then turns
 * these into a computed route. Construction fixes the points and creates one global CodeRegistry
 * plus one registry per gap between consecutive points. Callers adjust the flags, the registries
 * or the legacy string before calling BuildRoute. BuildRoute converts the points, builds either
 * per-leg RouteCatalog objects or a single parsed one, adds scan options, and passes them to the
 * plan's RoutePorts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal class RoutePlanner
    {
        readonly InstrumentCatalog _plan;
        readonly List<Waypoint5> _scheduleRequestPoints;
        /// <summary>
        /// Holds one registry per consecutive pair of points, so its count is one less than the
        /// number of points; GetLegDTO indexes it by leg.
        /// </summary>
        readonly List<CodeRegistry> _legsBetweenRequestPoints;

        bool _enableEcaScanning;
        bool _enableLoadLineZoneScanning;
        /// <summary>
        /// The two routing flags default to true and the two scan flags default to false; the
        /// routing flags reach only the per-leg DTOs built in GetLegDTO.
        /// </summary>
        bool _useEnvNavRegRouting = true;
        bool _useAntiPiracyRouting = true;
        readonly CodeRegistry _routingPoints;
        string _legacyRoutingString;

        /// <summary>
        /// Create container with at least two points
        /// </summary>
        /// <exception cref="ArgumentException">Enumeration contains less than two points</exception>
        /// <exception cref="ArgumentNullException">Enumeration is null</exception>
        internal RoutePlanner(InstrumentCatalog plan, IEnumerable<Port2> ports)
            : this(plan, GetPoints(ports))
        {
        }

        /// <summary>
        /// Create container with at least two points
        /// </summary>
        /// <exception cref="ArgumentException">Enumeration contains less than two points</exception>
        internal RoutePlanner(InstrumentCatalog plan, IEnumerable<Waypoint5> points)
        {
            _plan = plan;
            
            // ToList enumerates the source once; a null sequence makes ToList throw
            // ArgumentNullException.
            _scheduleRequestPoints = points.ToList();
            if (_scheduleRequestPoints.Count < 2)
            {
                throw new ArgumentException(Strings.ScheduleRouteRequestMustHaveAtLeastTwoPorts);
            }

            _routingPoints = new CodeRegistry(_plan.DatabaseRelease);
            _legsBetweenRequestPoints = new List<CodeRegistry>();
            // Example: four points give count 3, so three leg registries are created, each on the
            // same DatabaseRelease as the global one.
            int count = _scheduleRequestPoints.Count - 1;
            for (int i = 0; i < count; i++)
            {
                _legsBetweenRequestPoints.Add(new CodeRegistry(_plan.DatabaseRelease));
            }
        }

        /// <summary>
        /// Runs as an argument of the chained constructor, so a null sequence is rejected before
        /// any field is set.
        /// </summary>
        static List<Waypoint5> GetPoints(IEnumerable<Port2> ports)
        {
            if (ports == null)
            {
                throw new ArgumentNullException();
            }

            return ports.Select(f => new Waypoint5(f)).ToList();
        }

        public IReadOnlyList<Waypoint5> ScheduleRequestPoints
        {
            get { return _scheduleRequestPoints; }
        }

        /// <summary>
        /// Whether or not to scan port waypoints for routing into or out of an ECA
        /// </summary>
        public bool EnableEcaScanning
        {
            get { return _enableEcaScanning; }
            set { _enableEcaScanning = value; }
        }

        /// <summary>
        /// Whether or not to scan port waypoints for routing into or out a Load Line Zone
        /// </summary>
        public bool EnableLoadLineZoneScanning
        {
            get { return _enableLoadLineZoneScanning; }
            set { _enableLoadLineZoneScanning = value; }
        }
        public bool UseEnvNavRegRouting
        {
            get { return _useEnvNavRegRouting; }
            set { _useEnvNavRegRouting = value; }
        }
        public bool UseAntiPiracyRouting
        {
            get { return _useAntiPiracyRouting; }
            set { _useAntiPiracyRouting = value; }
        }

        public CodeRegistry RoutingPoints
        {
            get { return _routingPoints; }
        }

        public IReadOnlyList<CodeRegistry> Legs
        {
            get { return _legsBetweenRequestPoints; }
        }

        public string LegacyRoutingString
        {
            get
            {
                return _legacyRoutingString;
            }
            set
            {
                _legacyRoutingString = value;
            }
        }

        public RouteReport BuildRoute()
        {

            // Every point is converted first, so a point with neither a port nor coordinates fails
            // with InvalidOperationException before any planning work.
            var scheduleRequestPoints = _scheduleRequestPoints.Select(this.ToDto).ToList();

            // When the plan is not ready, any coordinate-based point makes the request fail with
            // LookupException; requests made only of ports go on.
            if (!_plan.IsReady())
            {
                if (
                    scheduleRequestPoints.Any(f => f.LocationPoint != null))
                {
                    throw new LookupException(Strings.Route_must_have_at_least_one_port_with_coordinates);
                }
            }

            // Leg DTOs may come from an iterator, so they are built only while RoutePorts
            // enumerates them, inside the try block.
            IEnumerable<RouteCatalog> legsDTOs = GetSortedLegDTOs();
            ScanOptions scanOptions = GetScanOptions();
           
            try
            {
                return new RouteReport(
                    _plan.PlanDisposition.RoutePorts(
                        scheduleRequestPoints,
                        legsDTOs,
                        scanOptions)
                    , this, _plan.DataVersionInfo);
            }
            catch (PortParseException x)
            {
                // Each catch rethrows a different exception type built from the message alone, and
                // PortException comes last so the more specific clauses take precedence.
                throw new LicenceFormatException(x.Message);
            }
            catch (PortLookupException y)
            {
                throw new PortStateException(y.Message);
            }
            catch (PortValidationException z)
            {
                throw new XmlParseException(z.Message);
            }
            catch (PortException e)
            {
                throw new LicensingException(e.Message);
            }

            
        }

        ScanOptions GetScanOptions()
        {
            // Starts from the plan's defaults and overrides only the two scan flags.
            ScanOptions scanOptions = _plan.PlanDisposition.CreateDefaultScanOptions();
            scanOptions.EnableEcaScanning = EnableEcaScanning;
            scanOptions.EnableLoadLineZoneScanning = EnableLoadLineZoneScanning;
            return scanOptions;
        }

        IEnumerable<RouteCatalog> GetSortedLegDTOs()
        {
            // Without a legacy string, one DTO is produced per leg; with one, the global registry
            // and every leg registry must report IsBalanced, otherwise CallSiteException is
            // thrown.
            if (string.IsNullOrEmpty(LegacyRoutingString))
            {
                return GetLegDTOs();
            }

            if (RoutingPoints.IsBalanced)
            {
                if (_legsBetweenRequestPoints.All(f => f.IsBalanced))
                {
                    // On this path the registries' Open and Close lists and the two routing flags
                    // are not applied; only the parsed string is used.
                    return ExtractLegacyRouting();
                }
                
            }

            throw new CallSiteException(Strings.InvalidRoutingPointsMustHaveAllPortsSpecWhenUsingCustomRoute);
        }

        IEnumerable<RouteCatalog> GetLegDTOs()
        {
            // Example: three points give legs 0 and 1.
            int count = ScheduleRequestPoints.Count() - 1;
            for (int i = 0; i < count; i++)
            {
                yield return GetLegDTO(i);
            }
        }

        IEnumerable<RouteCatalog> ExtractLegacyRouting()
        {
            return new List<RouteCatalog> { RouteConfigParser.ParseRouteConfig(LegacyRoutingString) };
        }

        RouteCatalog GetLegDTO(int legIndex)
        {
            RouteCatalog legDTO = _plan.PlanDisposition.CreateDefaultSegment();
            legDTO.UseAntiPiracyRouting = UseAntiPiracyRouting;
            legDTO.UseEnvNavRegRouting = UseEnvNavRegRouting;
            // Global routing points are applied first and the leg's own registry second, so for
            // the same code the leg's calls run last.
            CodeRegistry globalRoutes = RoutingPoints;
            SetRoutingPoints(globalRoutes, legDTO);

            CodeRegistry legRoute = _legsBetweenRequestPoints[legIndex];
            SetRoutingPoints(legRoute, legDTO);

            return legDTO;
        }

        void SetRoutingPoints(CodeRegistry toSet, RouteCatalog setInto)
        {
            // Open entries are applied before Close entries, so a code listed in both gets its
            // close call last.
            foreach (var p in toSet.Open)
            {
                GetDto(setInto, p).OpenIfFlagged();
            }
            foreach (var p in toSet.Close)
            {
                GetDto(setInto, p).CloseIfFlagged();
            }
        }

        static RegionEntry GetDto(RouteCatalog leg, string shortCode)
        {
            // Matching ignores case, so "abc" finds "ABC"; Single throws InvalidOperationException
            // when no routing point matches or more than one does.
            return leg.RoutingPoints.Single(f => string.Equals(f.ShortCode, shortCode, StringComparison.OrdinalIgnoreCase));
        }

        PortReference ToDto(Waypoint5 point)
        {
            // A port takes precedence over coordinates; a point with neither, such as one built
            // from a null port, throws InvalidOperationException.
            if (point.Port != null)
            {
                return new PortReference(point.Port.Port);
            }

            if (point.LocationPoint != null)
            {
                var p = point.LocationPoint.Value;
                return new PortReference(p.LatGeodetic, p.Longitude);
            }
            
            throw new InvalidOperationException();
        }       
    }
}
