/*
 * Resolves template placeholder keys for one waypoint of a route into display values. A resolver
 * call delegates first to the route-level resolver, and only if that yields no enabled value does
 * it try the waypoint keys, then the waypoint's own attributes. Each formatter reads the waypoint
 * given at construction, and the distance formatters also walk the route's waypoint list around
 * it. Zone2 carries zone data whose intersection list is matched against the waypoint by id.
 */
using Routing;
using System;
using System.Collections.Generic;

using System.Globalization;
using System.Linq;

namespace Routing {
    class PlaceholderResolver : IPackageResolver {
        RouteResolver routeResolver;
        Waypoint4 waypoint;
        public PlaceholderResolver(RouteResolver resolver, Waypoint4 currentWaypoint) {
            routeResolver = resolver;
            waypoint = currentWaypoint;
        }
        /// <summary>
        /// Order matters: a route-level value shadows any waypoint key of the same name, and the
        /// named keys shadow custom attributes, which are tried last before Disabled.
        /// </summary>
        public OptionValue Resolve(string key) {
            OptionValue result = routeResolver.Resolve(key);
            if (result.IsEnabled)
                return result;
            if (MatchesKey(key, ResourceStrings.GetString(36962)))
                return OptionValue.Create(waypoint.Name);
            if (MatchesKey(key, ResourceStrings.GetString(36987)))
                return OptionValue.Create(waypoint.Comment);
            if (MatchesKey(key, ResourceStrings.GetString(37018)))
                return FormatLatitude();
            if (MatchesKey(key, ResourceStrings.GetString(37035)))
                return FormatLongitude();
            if (MatchesKey(key, ResourceStrings.GetString(37054)))
                return FormatEta(waypoint);
            if (MatchesKey(key, ResourceStrings.GetString(37077)))
                return FormatLegDistance();
            if (MatchesKey(key, ResourceStrings.GetString(37108)))
                return FormatDistanceToEnd();
            if (MatchesKey(key, ResourceStrings.GetString(37153)))
                return FormatDistanceFromStart();
            if (MatchesKey(key, ResourceStrings.GetString(37206)))
                return FormatBearing();
            if (MatchesKey(key, ResourceStrings.GetString(37247)))
                return FormatSpeed();
            if (MatchesKey(key, ResourceStrings.GetString(37286)))
                return FormatZoneIntersections();
            // Custom attribute keys are looked up exactly as passed, without the prefix handling
            // that MatchesKey applies.
            if (waypoint.Properties.HasAttribute(key))
                return OptionValue.Create(waypoint.Properties.GetString(key));
            return OptionValue.Disabled;
        }
        /// <summary>
        /// Gathers every zone intersection whose WaypointId equals this waypoint's Id across all
        /// zones, sorts them by DistanceFromRouteStart and joins one formatted entry per
        /// intersection. With no matches string.Join yields an empty string, so the result is still
        /// enabled, not Disabled.
        /// </summary>
        OptionValue FormatZoneIntersections() {
            List<Tuple<Zone2, RouteWaypoint>> intersections = new List<Tuple<Zone2, RouteWaypoint>>();
            foreach (Zone2 zone in routeResolver.RouteFeatures.Zones)
                foreach (RouteWaypoint intersection in zone.Intersections)
                    if (intersection.WaypointId == waypoint.Id)
                        intersections.Add(new Tuple<Zone2, RouteWaypoint>(zone, intersection));
            IOrderedEnumerable<Tuple<Zone2, RouteWaypoint>> ordered = intersections.OrderBy(item => item.Item2.DistanceFromRouteStart);
            return OptionValue.Create(string.Join(ResourceStrings.GetString(5823), ordered.Select(item => string.Format(ResourceStrings.GetString(457668), item.Item2.Type, item.Item1.Type, item.Item1.Name))));
        }
        /// <summary>
        /// Accepts the name either bare or with one fixed prefix, both compared case-insensitively
        /// with the invariant culture.
        /// </summary>
        bool MatchesKey(string key, string name) {
            if (key.Equals(name, System.StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (key.Equals(ResourceStrings.GetString(37335) + name, System.StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }
        /// <summary>
        /// Disabled when the target is null or has no ETA; otherwise formatted with the current
        /// culture.
        /// </summary>
        OptionValue FormatEta(Waypoint4 target) {
            if (target == null)
                return OptionValue.Disabled;
            DateTime? eta = target.Eta;
            if (!eta.HasValue)
                return OptionValue.Disabled;
            DateTime value = eta.Value;
            return OptionValue.Create(value.ToString(ResourceStrings.GetString(16431), CultureInfo.CurrentCulture));
        }
        /// <summary>
        /// Longitude and latitude share the same format string and differ only in the final
        /// argument passed to FormatDegrees.
        /// </summary>
        OptionValue FormatLongitude() {
            return OptionValue.Create(Coordinate3.FormatDegrees(CultureInfo.CurrentCulture, waypoint.Lon, ResourceStrings.GetString(37354), ResourceStrings.GetString(37363)));
        }
        OptionValue FormatLatitude() {
            return OptionValue.Create(Coordinate3.FormatDegrees(CultureInfo.CurrentCulture, waypoint.Lat, ResourceStrings.GetString(37354), ResourceStrings.GetString(37368)));
        }
        /// <summary>
        /// Disabled when there is no leg, the leg reports a speed error, or the speed has no value;
        /// all three must pass before formatting.
        /// </summary>
        OptionValue FormatSpeed() {
            if (waypoint.Leg == null)
                return OptionValue.Disabled;
            if (waypoint.Leg.SpeedErrored)
                return OptionValue.Disabled;
            Angle3 speed = waypoint.Leg.Speed;
            if (!speed.HasValue)
                return OptionValue.Disabled;
            return OptionValue.Create(speed.Format(Angle3.AngleUnit.Minutes, ResourceStrings.GetString(7625), CultureInfo.CurrentCulture));
        }
        /// <summary>
        /// Only a missing leg yields Disabled; BearingToNext is otherwise always formatted.
        /// </summary>
        OptionValue FormatBearing() {
            if (waypoint.Leg == null)
                return OptionValue.Disabled;
            return OptionValue.Create(Angle.FromDegrees(new double?(waypoint.Leg.BearingToNext)).ToString());
        }
        /// <summary>
        /// TakeWhile stops before the current waypoint, so only earlier waypoints' legs count.
        /// Waypoints without a leg or distance are skipped. Example: legs A=1000 m, B=2000 m,
        /// C=3000 m with current B gives 1000 m.
        /// </summary>
        OptionValue FormatDistanceFromStart() {
            IEnumerable<Waypoint4> waypoints = routeResolver.RouteModel.Waypoints.TakeWhile(IsNotCurrent);
            double total = waypoints.Select(item => item.Leg?.Distance ?? default(Length2)).Where(distance => distance.HasValue).Sum(distance => distance.Meters);
            return FormatDistance(Length2.FromNullable(new double?(total)));
        }
        /// <summary>
        /// SkipWhile starts at the current waypoint inclusive, so its own leg counts: with the same
        /// example, B and C give 5000 m. If the waypoint is not in the list, every waypoint is
        /// skipped and the sum is 0.
        /// </summary>
        OptionValue FormatDistanceToEnd() {
            IEnumerable<Waypoint4> waypoints = routeResolver.RouteModel.Waypoints.SkipWhile(IsNotCurrentWaypoint);
            double total = waypoints.Select(item => item.Leg?.Distance ?? default(Length2)).Where(distance => distance.HasValue).Sum(distance => distance.Meters);
            return FormatDistance(Length2.FromNullable(new double?(total)));
        }
        OptionValue FormatLegDistance() {
            return FormatDistance(waypoint.Leg?.Distance ?? default(Length2));
        }
        /// <summary>
        /// Both IsValid and HasValue must hold; output is in nautical miles with a null format
        /// provider rather than the current culture.
        /// </summary>
        OptionValue FormatDistance(Length2 distance) {
            if (distance.IsValid)
                if (distance.HasValue)
                    return OptionValue.Create(distance.Format(Length2.LengthUnit.NauticalMiles, ResourceStrings.GetString(7625), null));
            return OptionValue.Disabled;
        }
        /// <summary>
        /// Compares by reference through object casts, so any equality overload on Waypoint4 is
        /// bypassed and only the exact instance counts as current.
        /// </summary>
        bool IsNotCurrent(Waypoint4 item) {
            return !((object) item == (object) waypoint);
        }
        bool IsNotCurrentWaypoint(Waypoint4 item) {
            return !((object) item == (object) waypoint);
        }
    }
    /// <summary>
    /// Plain data holder for a zone; the resolver reads Name, Type and Intersections from it.
    /// </summary>
    public class Zone2 {
        string address;
        string product;
        string name;
        string type;
        System.Windows.Media.Color color;
        Length2 distanceInZone;
        /// <summary>
        /// Each entry's WaypointId ties it to a route waypoint; the resolver iterates this list
        /// directly.
        /// </summary>
        List<RouteWaypoint> intersections;
        string applicability;
        public Zone2() {
        }
        public string Address {
            get {
                return address;
            }
            set {
                address = value;
            }
        }
        public string Product {
            get {
                return product;
            }
            set {
                product = value;
            }
        }
        public string Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }
        public string Type {
            get {
                return type;
            }
            set {
                type = value;
            }
        }
        public System.Windows.Media.Color Color {
            get {
                return color;
            }
            set {
                color = value;
            }
        }
        public Length2 DistanceInZone {
            get {
                return distanceInZone;
            }
            set {
                distanceInZone = value;
            }
        }
        public List<RouteWaypoint> Intersections {
            get {
                return intersections;
            }
            set {
                intersections = value;
            }
        }
        public string Applicability {
            get {
                return applicability;
            }
            // The setter is internal, so code outside this assembly can read Applicability but not
            // change it.
            internal set {
                applicability = value;
            }
        }
    }
}
