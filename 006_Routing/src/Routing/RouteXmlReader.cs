/*
 * Builds a Route5 from route XML text. ParseRoute first fills the route with defaults and returns
 * it unchanged for null or empty text; otherwise it reads the root's Route element for route
 * attributes, then its Waypoint descendants, then the root's RouteList for the other routes in the
 * voyage. Waypoints are built in document order by CreateWaypoint, each taking its great-circle
 * and speed defaults from the previous waypoint's leg. IsSignificantWaypoint decides whether a
 * waypoint is flagged as significant. The last waypoint's leg is cleared after the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    internal static class RouteXmlReader
    {
        public static Route5 ParseRoute(string text)
        {
            // These defaults are what callers get back for empty input, so a missing route still
            // has a non-null waypoint list and property map.
            var route = new Route5();

            // Set defaults
            route.Id = 0;
            route.Name = null;
            route.AutoRoute = false;
            route.DistanceTablesDate = DateTime.MinValue;
            route.Waypoints = new List<Waypoint4>();
            route.Properties = new AttributeMap(null);

            // Special case - no file exists
            if (string.IsNullOrEmpty(text))
            {
                return route;
            }

            // Read XML as XDocument
            var document = XDocument.Parse(text);
            var xml      = document.Root;
            // The Route element and its ID, Name, Comment and AutoRoute attributes are required;
            // if any is absent, the accesses below throw instead of falling back to defaults.
            var ele_r    = xml.Element("Route");

            // Extract available route properties
            route.Properties = new AttributeMap(ele_r.Element("ExtraVariables"));

            // Extract route basics
            route.Id         = (int) ele_r.Attribute("ID");
            route.Name       = ele_r.Attribute("Name").Value;
            // The first Replace turns every line break into the stored "\n\n" marker, and the
            // second turns every marker into a real line break. The comment therefore always
            // ends up with real line breaks, whichever form it was saved in.
            route.Comment    = ele_r.Attribute("Comment").Value.Replace("\r\n", @"\n\n")
                                                                  .Replace(@"\n\n", "\r\n");
            // AutoRoute is stored as an integer, so "0" gives false and any other integer, such as
            // "1" or "2", gives true; a non-numeric value makes int.Parse throw.
            route.AutoRoute  = Convert.ToBoolean(int.Parse(ele_r.Attribute("AutoRoute").Value));

            // Read distance tables date if possible
            var att = ele_r.Attribute("DistanceTablesDate");
            if (att != null && att.Value != null)
            {
                // The "dd-MM-yyyy HH:mm:ss" form is tried first, so "05-03-2021 14:30:00" is 5
                // March. Any other text goes through the XAttribute-to-DateTime conversion, which
                // reads XML date format and throws if the value is not in that form either.
                var success   = DateTime.TryParseExact(att.Value, "dd-MM-yyyy HH:mm:ss",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var tables);
                route.DistanceTablesDate = success ? tables : (DateTime) att;
            }

            // Split waypoints out
            var eleWaypoints = ele_r.Descendants("Waypoint").ToList();

            // Create waypoints
            Waypoint4 prev = null;
            // The count is passed into CreateWaypoint so it can tell the first and last waypoint
            // apart; both are always significant.
            for (int i = 0, c = eleWaypoints.Count; i < c; i++)
            {
                // Get this waypoint's element and previous waypoint element
                var waypoint = CreateWaypoint(eleWaypoints[i], prev, i,  c);

                // Chain the current waypoint for next iteration
                prev = waypoint;

                // Add current waypoint to collection
                route.Waypoints.Add(waypoint);
            }

            // Last leg should be null (there's no next waypoint)
            if (route.Waypoints.Any())
            {
                // CreateWaypoint always builds a leg, so this is the only place a leg becomes
                // null. During the loop every prev after the first therefore still has a leg to
                // copy defaults from.
                route.Waypoints.Last().Leg = null;
            }

            // Read other routes in voyage
            var eleOtherRoutes = xml.Element("RouteList");
            // RouteList is read from the document root, beside Route rather than inside it; when
            // it is absent an empty list is stored.
            route.OtherRoutesInVoyage = ParseOtherRoutes(eleOtherRoutes);

            return route;
        }

        public static List<OtherRoute> ParseOtherRoutes(XElement routeList)
        {
            if (routeList == null)
            {
                return new List<OtherRoute>();
            }

            // The ID, Active and HiddenOnChart casts throw when their attribute is missing,
            // whereas a missing Name casts to null and a missing OriginalRouteId gives 0. Select
            // is lazy, so ToList below is where these errors surface.
            var orgs = routeList.Elements("Route").Select(rs => new OtherRoute
            {
                Id               = (int    ) rs.Attribute("ID"),
                Name             = (String ) rs.Attribute("Name"),
                Active           = (Boolean) rs.Attribute("Active"),
                OriginalRouteId  = GetOriginalRouteId(rs),
                HiddenOnChart    = (Boolean) rs.Attribute("HiddenOnChart")
            });

            return orgs.ToList();
        }

        /// <summary>
        /// Gets an element's original route
        /// </summary>
        private static int GetOriginalRouteId(XElement ele)
        {
            XAttribute att;
            att = ele.Attribute("OriginalRouteId");
            // Routes without an OriginalRouteId attribute get 0.
            return att != null ? (int) att : 0;
        }

        /// <summary>
        /// Create a waypoint given a waypoint XML element and previous waypoint
        /// </summary>
        private static Waypoint4 CreateWaypoint(XElement wp, Waypoint4 prev, int index, int count)
        {
            // Defaults from previous waypoint
            var greatCircle    = false;
            // The first waypoint has no prev, so it compares against a rhumb-line leg with zero
            // speed. Later waypoints compare against the previous leg's values.
            var speed          = Angle3.Zero;
            if (prev != null)
            {
                if (prev.Leg != null)
                {
                    greatCircle    = prev.Leg.GreatCircle;
                    speed          = prev.Leg.Speed;
                }
            }

            // Function variables
            var id             = int.Parse(wp.Attribute("ID").Value);
            var name           = wp.Attribute("Name").Value;
            var comment        = wp.Attribute("Comment").Value;
            var eta            = (DateTimeOffset?) wp.Attribute("ETA");
            // Each of these flags is true when its attribute is present with any value other than
            // "0", including an empty string, and false when the attribute is absent.
            var eta_fixed      = wp.Attribute("FixedETA")           is XAttribute eta_fixed_xml      && eta_fixed_xml.Value      != "0";
            var eta_errored    = wp.Attribute("FixedETAOutOfRange") is XAttribute eta_errored_xml    && eta_errored_xml.Value    != "0";
            var lat            = Double.Parse(wp.Attribute("Latitude" ).Value, CultureInfo.InvariantCulture);
            var lon            = Double.Parse(wp.Attribute("Longitude").Value, CultureInfo.InvariantCulture);
            var tweaked_leg    = wp.Attribute("Tweaked")            is XAttribute tweaked_leg_xml    && tweaked_leg_xml.Value    != "0";
            // gc marks a change of leg type from the previous waypoint. For example, a previous
            // rhumb-line leg (false) followed by Tweaked="1" gives true, while two great-circle
            // legs in a row give false.
            var gc             = tweaked_leg != greatCircle;
            var speed_xml      = wp.Attribute("Speed");
            // A missing Speed becomes NaN degrees rather than zero, so it can't count as a speed
            // change.
            var speed2         = Angle3.FromDegrees(speed_xml != null  ? double.Parse(speed_xml.Value, CultureInfo.InvariantCulture) : double.NaN);
            var speed_errored  = wp.Attribute("FixedSpeedOutOfRange") is XAttribute speed_errored_xml && speed_errored_xml.Value != "0";
            // A speed only counts as changed when it is valid, not flagged out of range, and
            // differs from the previous leg's speed. For example, 12 after 10 counts, but 10 after
            // 10 does not.
            var speed_changed  = speed2.IsValid && !speed_errored && Angle3.NotEqual(Angle3.Subtract(speed2, speed), Angle3.Zero);
            var speed_fixed    = wp.Attribute("FixedSpeed" )        is XAttribute speed_fixed_xml    && speed_fixed_xml.Value    != "0";
            var dist_to_next_s = wp.Attribute("DistanceToNext");
            var dist_to_next   = Length2.FromNullable(dist_to_next_s != null ? double.Parse(dist_to_next_s.Value, CultureInfo.InvariantCulture) : double.NaN);
            var brng_to_next_s = wp.Attribute("BearingToNext");
            var brng_to_next   = brng_to_next_s != null ? double.Parse(brng_to_next_s.Value, CultureInfo.InvariantCulture) : double.NaN;
            // The two error flags are OR-ed into one argument because any error makes the waypoint
            // significant.
            var sig            = IsSignificantWaypoint(name, comment, eta_fixed, speed_fixed, speed_changed, gc, eta_errored|speed_errored, index, count);

            // Create leg
            var leg = new Leg3
            {
                WaypointId    = id,
                GreatCircle   = tweaked_leg,
                Speed         = speed2,
                SpeedFixed    = speed_fixed,
                SpeedErrored  = speed_errored,
                Distance      = dist_to_next,
                BearingToNext = brng_to_next,
            };

            // Extract properties
            var props = new AttributeMap(wp.Element("ExtraVariables"));

            // Create waypoint
            var waypoint = new Waypoint4
            {
                Id            = id,
                Name          = name,
                Comment       = comment,
                Eta           = eta?.UtcDateTime,
                EtaFixed      = eta_fixed,
                EtaErrored    = eta_errored,
                Lat           = lat,
                Lon           = lon,
                Leg           = leg,
                IsSignificant = sig,
                InsertedByRouteOptimization = props.GetBool("ins_by_route_opti"),
                Properties    = props,
            };

            return waypoint;
        }

        /// <summary>
        /// Check if the waypoint is significant
        /// </summary>
        private static Boolean IsSignificantWaypoint(String name, String comment, Boolean eta_fixed, Boolean speed_fixed, Boolean speed_changed, Boolean gc, Boolean errored, int index, int count)
        {
            // Checks run in a fixed order, and the first match wins. Endpoints come first, so a
            // single-waypoint route has index 0 == count - 1 and is significant.
            if (index == 0 || index == count - 1)
            {
                return true;
            }
            if (!string.IsNullOrWhiteSpace(comment))
            {
                return true;
            }
            if (eta_fixed || speed_fixed)
            {
                return true;
            }
            if (speed_changed || gc)
            {
                return true;
            }
            if (errored)
            {
                return true;
            }
            // Only an otherwise plain waypoint reaches this point. A name like "Waypoint-7" or an
            // empty name is treated as unremarkable, while any other name such as "Buoy" keeps it
            // significant. Name comes from Attribute.Value, so it isn't null here.
            if (name.StartsWith("Waypoint-") || string.IsNullOrEmpty(name))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Holds a parsed route. ParseRoute assigns every property, including OtherRoutesInVoyage, so
    /// nothing depends on the field initialisers when a route is read from XML.
    /// </summary>
    public class Route5
    {

        private int _id;
        private String _name = String.Empty;
        private String _comment = String.Empty;
        private List<Waypoint4> _waypoints = new List<Waypoint4>();
        private Boolean _autoRoute;
        private DateTime _distanceTablesDate;
        private AttributeMap _properties = new AttributeMap();
        private List<OtherRoute> _otherRoutesInVoyage = new List<OtherRoute>();


        public Route5()
        {

        }

        public Route5(IEnumerable<Waypoint4> waypoints)
        {
            // ToList copies the sequence into a new list, so later changes to the caller's
            // collection don't affect the route; a null argument throws.
            Waypoints = waypoints.ToList();
        }

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                _comment = value;
            }
        }

        public List<Waypoint4> Waypoints
        {
            get
            {
                return _waypoints;
            }
            set
            {
                _waypoints = value;
            }
        }

        public bool AutoRoute
        {
            get
            {
                return _autoRoute;
            }
            set
            {
                _autoRoute = value;
            }
        }

        public DateTime DistanceTablesDate
        {
            get
            {
                return _distanceTablesDate;
            }
            set
            {
                _distanceTablesDate = value;
            }
        }

        public AttributeMap Properties
        {
            get
            {
                return _properties;
            }
            set
            {
                _properties = value;
            }
        }

        // The planned drafts are kept in Properties under their own names, in meters, where
        // DraftPlanViewModel reads the value it sends to the host.
        public Length2 PlannedBowDraft
        {
            get { return Length2.FromNullable(_properties.GetDouble("PlannedBowDraft")); }
            // The value is written in meters with invariant culture, so the decimal separator does
            // not depend on the machine's locale and the text parses back the same way.
            set { _properties.SetValue("PlannedBowDraft", value.Meters.ToString(CultureInfo.InvariantCulture)); }
        }

        public Length2 PlannedAftDraft
        {
            get { return Length2.FromNullable(_properties.GetDouble("PlannedAftDraft")); }
            set { _properties.SetValue("PlannedAftDraft", value.Meters.ToString(CultureInfo.InvariantCulture)); }
        }

        public Length2 Beam
        {
            // Beam and Draught keep their values under the ROE_beam and ROE_draught keys, in
            // meters, and use the same invariant-culture writing as the planned drafts.
            get => new Length2(Properties.GetDouble("ROE_beam"), Length2.LengthUnit.Meters);
            set => Properties.SetValue("ROE_beam"  , Convert.ToString(value.Meters, CultureInfo.InvariantCulture));
        }

        public Length2 Draught
        {
            get => new Length2(Properties.GetDouble("ROE_draught"), Length2.LengthUnit.Meters);
            set => Properties.SetValue("ROE_draught", Convert.ToString(value.Meters, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Writes straight into the route's Properties map, the same map the draft, beam and
        /// draught properties read from.
        /// </summary>
        public void SetProperty(string name, string value)
        {
            Properties.SetValue(name, value);
        }

        public List<OtherRoute> OtherRoutesInVoyage
        {
            get
            {
                return _otherRoutesInVoyage;
            }
            set
            {
                _otherRoutesInVoyage = value;
            }
        }

    }

    /// <summary>
    /// Plain holder for one entry of the voyage's RouteList, filled by ParseOtherRoutes.
    /// </summary>
    public class OtherRoute
    {
        private string _name;
        private int _id;
        private bool _active;
        private int _originalRouteId;
        private bool _hiddenOnChart;

        public OtherRoute()
        {
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public bool Active
        {
            get => _active;
            set => _active = value;
        }

        public int OriginalRouteId
        {
            get => _originalRouteId;
            set => _originalRouteId = value;
        }

        public bool HiddenOnChart
        {
            get => _hiddenOnChart;
            set => _hiddenOnChart = value;
        }
    }


}
