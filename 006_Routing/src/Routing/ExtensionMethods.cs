/*
 * Writes a route, its waypoints, legs and property maps as nested XML, and computes figures for
 * the whole route from waypoint data: its duration from ETAs or from leg distance and speed, its
 * total distance summed over legs, and whether all ETAs can be used. All element and attribute
 * names are looked up in ResourceStrings by number.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Routing
{
    internal static class RouteXmlWriter2
    {
        public static XElement ToXml(Route5 route)
        {
            // LINQ to XML skips null content and enumerates nested arrays, so each conditional
            // that yields null just leaves its attributes out. Booleans such as AutoRoute,
            // EtaFixed and SpeedFixed are written as 0 or 1. A null waypoint name becomes an empty
            // string, and an ETA is converted to UTC and formatted with invariant culture. Speed
            // attributes appear only when the waypoint has a leg with a speed, and ids are written
            // only when they are positive. The distance tables date is written only when its year
            // is after 2010.
            return new
                XElement(
                    ResourceStrings.GetString(69976),
                    new XAttribute(ResourceStrings.GetString(69983), 1),
                    new XElement(
                        ResourceStrings.GetString(69896),
                        new XAttribute(ResourceStrings.GetString(164), route.Name),
                        new XAttribute(ResourceStrings.GetString(29653), route.Comment),
                        new XAttribute(ResourceStrings.GetString(28343), Convert.ToInt32(route.AutoRoute)),
                        PropertiesToXml(route.Properties),
                        route.Waypoints.Select(
                            w =>
                            new XElement(
                                ResourceStrings.GetString(70007),
                                new XAttribute(ResourceStrings.GetString(150), w.Lat),
                                new XAttribute(ResourceStrings.GetString(157), w.Lon),
                                new XAttribute(ResourceStrings.GetString(164), w.Name ?? string.Empty),
                                new XAttribute(ResourceStrings.GetString(464480), w.Leg?.GreatCircle ?? false),
                                new XAttribute(ResourceStrings.GetString(29653), w.Comment),
                                PropertiesToXml(w.Properties),
                                w.Id > 0 ? new XAttribute(ResourceStrings.GetString(69907), w.Id) : null,
                                w.InsertedByRouteOptimization
                                    ? new XAttribute(ResourceStrings.GetString(70269), true)
                                    : null,
                                w.Eta.HasValue
                                    ? new object[]
                                        {
                                            new XAttribute(
                                                ResourceStrings.GetString(36341),
                                                w.Eta.Value.ToUniversalTime().ToString(ResourceStrings.GetString(77429), System.Globalization.CultureInfo.InvariantCulture)),
                                            new XAttribute(ResourceStrings.GetString(70062), Convert.ToInt32(w.EtaFixed)),
                                            new XAttribute(ResourceStrings.GetString(70082), Convert.ToInt32(w.EtaErrored))
                                        }
                                    : null,
                                w.Leg != null
                                    ? new object[]
                                        {
                                            w.Leg.Speed.HasValue
                                                ? new object[]
                                                    {
                                                        new XAttribute(ResourceStrings.GetString(70146), w.Leg.Speed.Value),
                                                        new XAttribute(ResourceStrings.GetString(70202), Convert.ToInt32(w.Leg.SpeedFixed)),
                                                        new XAttribute(ResourceStrings.GetString(70163), Convert.ToInt32(w.Leg.SpeedErrored))
                                                    }
                                                : null
                                        }
                                    : null)),
                        route.Id > 0 ? new XAttribute(ResourceStrings.GetString(69907), route.Id) : null,
                        (route.DistanceTablesDate.Year > 2010
                             ? new[] { new XAttribute(ResourceStrings.GetString(69912), route.DistanceTablesDate.ToString(ResourceStrings.GetString(69955), System.Globalization.CultureInfo.InvariantCulture)) }
                             : null)));
        }

        /// <summary>
        /// A null map still yields an empty element, so the output always has this element;
        /// otherwise each entry becomes one attribute named by its key.
        /// </summary>
        private static XElement PropertiesToXml(AttributeMap properties)
        {
            if (properties == null)
            {
                return new XElement(ResourceStrings.GetString(69996));
            }

            return new XElement(ResourceStrings.GetString(69996), properties.attributes.Select(kvp => new XAttribute(kvp.Key, kvp.Value)));
        }
    }

    internal static class RouteExtensions2
    {
        public static TimeSpan GetDuration(this Route5 route)
        {
            var totalDuration = TimeSpan.Zero;

            // An empty route returns zero.
            if (route.Waypoints.Any())
            {
                var first = route.Waypoints.First().Eta;
                var last = route.Waypoints.Last().Eta;
                var fixedOrErrored = route.Waypoints.First().EtaErrored || route.Waypoints.Last().EtaErrored;

                // When both end ETAs exist and neither is errored, the duration is the last ETA
                // minus the first, e.g. 08:00 to 14:30 gives 6.5 hours, and leg speeds are
                // ignored.
                if (first.HasValue && last.HasValue && (fixedOrErrored == false))
                {
                    return last.Value - first.Value;
                }

                // Otherwise leg durations are summed, and waypoints without a leg are skipped.
                foreach (var waypoint in route.Waypoints.Where(w => w.Leg != null))
                {
                    if (waypoint.Leg.Speed.HasValue && (waypoint.Leg.Speed.Value > 0))
                    {
                        // Nautical miles divided by knots is taken as hours, e.g. 12 and 6 give 2
                        // hours.
                        totalDuration += TimeSpan.FromHours(waypoint.Leg.Distance.NauticalMiles / waypoint.Leg.Speed.ValueIn(Angle3.AngleUnit.Minutes));
                    }
                    else
                    {
                        // One leg with no speed, or a speed of zero or less, makes the whole
                        // result zero rather than a partial sum.
                        return TimeSpan.Zero;
                    }
                }
            }

            return totalDuration;
        }

        public static Length2 GetTotalDistance(this Route5 route)
        {
            // Uses the leg of every waypoint except the last and leaves out distances without a
            // value, e.g. 1000 m, none and 500 m give 1500 m.
            var legs = route.Waypoints.Take(route.Waypoints.Count - 1).Select(w => w.Leg.Distance);
            return Length2.FromNullable(legs.Where(d => d.HasValue).Sum(d => d.Meters));
        }

        public static bool AllEtasValid(this Route5 route)
        {
            // True only when every waypoint has an ETA and none is errored; an empty route gives
            // true.
            return route.Waypoints.Where(w => (w.Eta.HasValue == false) || w.EtaErrored).Any() == false;
        }
    }
}
