/*
 * Builds a view model that exposes one resolver for a route and one per waypoint. The constructor
 * first takes a header snapshot: the schema name and version from PricingConfig, the current UTC
 * time and the plan's VersionText. It wraps that header, the waypoint map and the zone collection
 * in a single RouteResolver. It then gives each waypoint a PlaceholderResolver that shares that
 * same resolver instance. RouteHeader answers key lookups against the snapshot and returns
 * OptionValue.Disabled for any key it does not know.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Routing
{
    internal class RouteViewModel3
    {
        private readonly IPackageResolver _route;
        private readonly List<IPackageResolver> _waypoints;

        public RouteViewModel3(
            LicenseManager licenseManager,
            MissionForm shipManoeuvrePlan,
            Route5 waypointZoneMap,
            RouteInfo zoneCollection)
        {
            // The timestamp is captured once here, so every later "Timestamp" lookup reports when
            // this view model was built, not when the key was resolved.
            var props = new RouteHeader(
                PricingConfig.SchemaName,
                PricingConfig.VersionNumber,
                DateTimeOffset.UtcNow,
                shipManoeuvrePlan.VersionText);

            var route = new RouteResolver(props, waypointZoneMap, zoneCollection);
            _route = route;
            // ToList runs the projection once, so the list follows the order of Waypoints at
            // construction time and does not see later changes to that collection.
            _waypoints = waypointZoneMap.Waypoints.Select<Waypoint4, IPackageResolver>(w => new PlaceholderResolver(route, w)).ToList();
        }

        public IPackageResolver Route
        {
            get { return _route; }
        }

        public List<IPackageResolver> Waypoints
        {
            get { return _waypoints; }
        }

    }

    internal class RouteHeader : IPackageResolver
    {
        private readonly string _schemaName;
        private readonly string _versionNumber;
        private readonly DateTimeOffset _timestamp;
        private readonly string _plannedMoveText;

        public RouteHeader(
            string schemaName,
            string versionNumber,
            DateTimeOffset timestamp,
            string plannedMoveText)
        {
            _schemaName = schemaName;
            _versionNumber = versionNumber;
            _timestamp = timestamp;
            _plannedMoveText = plannedMoveText;
        }

        /// <summary>
        /// Keys are checked in this order, ignoring case, with or without a "Route." prefix. An
        /// unknown key gives OptionValue.Disabled rather than throwing.
        /// </summary>
        public OptionValue Resolve(string key)
        {
            if (IsKey(key, "SchemaName"))
            {
                return OptionValue.Create(_schemaName);
            }
            if (IsKey(key, "VersionNumber"))
            {
                return OptionValue.Create(_versionNumber);
            }
            if (IsKey(key, "PlannedMoveText"))
            {
                return OptionValue.Create(_plannedMoveText);
            }
            if (IsKey(key, "Timestamp"))
            {
                return FormatTimestamp();
            }
            return OptionValue.Disabled;
        }

        private OptionValue FormatTimestamp()
        {
            // The "g" pattern gives a short date plus a short time in the current culture, so
            // seconds are dropped and the text changes with the user's locale.
            return OptionValue.Create(_timestamp.ToString("g", CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// "VERSIONNUMBER" and "route.versionnumber" both match "VersionNumber", but
        /// "Route.Route.VersionNumber" does not, because only one prefix is tried.
        /// </summary>
        private bool IsKey(string key, string name)
        {
            if (key.Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            if (key.Equals("Route." + name, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }
    }
}
