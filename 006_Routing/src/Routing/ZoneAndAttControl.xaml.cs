/*
 * Parses route zone XML into zones and attention waypoints, then derives a filtered view of the
 * zones from a LayerFilter. The constructor reads the root's mk_Route element for the route id. It
 * parses every rz_zone beneath it, including its rzgi_intersection children, and every "Attention"
 * rz_zonedata entry. It then calls ApplyFilter, which rebuilds FilteredZones and ShowAtt and can
 * be called again later with other preferences. Parsing is strict: a missing required attribute, a
 * bad number or an unknown intersection type throws and aborts construction. It does not skip the
 * bad element.
 */
using OBBEBEX.Enums;
using OBBEBEX.Planning.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

namespace Routing
{
    /// <summary>
    /// Represents a collection of zones which may have been filtered by a LayerFilter.
    /// </summary>
    public class RouteInfo
    {
        #region Fields

        private int _routeId;
        private List<Zone2> _zones;
        private List<Zone2> _filteredZones;
        private List<Waypoint3> _attFeatures;
        private bool _showAtt;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the RouteInfo.
        /// </summary>
        /// <param name="routeZoneXmlString">The route zone XML.</param>
        /// <param name="userPreferences">The LayerFilter which will control filtering of the zones.</param>
        /// <param name="includeDgvZones">Specify whether zones of the DGV product are kept.</param>
        public RouteInfo(string routeZoneXmlString, LayerFilter userPreferences, bool includeDgvZones)
        {
            // Defaults are set before the early return, so a null or empty string gives empty
            // lists and RouteId 0. Because that return also skips ApplyFilter, FilteredZones stays
            // empty and ShowAtt stays false until ApplyFilter is called.
            RouteId = 0;
            Zones = new List<Zone2>();
            FilteredZones = new List<Zone2>();
            AttFeatures = new List<Waypoint3>();

            if (string.IsNullOrEmpty(routeZoneXmlString))
            {
                return;
            }

            // Malformed XML throws here.
            var xmlDoc = XDocument.Parse(routeZoneXmlString);

            var zoneNode = xmlDoc.Root;

            int routeId;
            // If mk_Route or its picklist_value attribute is absent or not an integer, RouteId
            // stays 0 and no zones or attention features are read, but the filter below still runs
            // over the empty lists.
            if (int.TryParse(zoneNode.Element("mk_Route")?.Attribute("picklist_value")?.Value, out routeId))
            {
                RouteId = routeId;
                var mkRouteZoneCollection = zoneNode?.Element("mk_Route");

                if (mkRouteZoneCollection != null)
                {
                    // Descendants finds rz_zone elements at any depth under mk_Route, not only its
                    // direct children.
                    var zones = mkRouteZoneCollection.Descendants("rz_zone")
                        .ToList().Select(ParseZone)
                        .ToList();

                    // Unless DGV zones are requested, remove them.
                    if (!includeDgvZones)
                    {
                        // The comparison ignores case, so "dgv" is removed too, and removal
                        // happens before Zones is assigned, so these zones never reach any filter.
                        zones.RemoveAll(a => a.Product.Equals("DGV", StringComparison.InvariantCultureIgnoreCase));
                    }

                    Zones = zones;
                    // An rz_zonedata element without a data_type attribute throws here rather than
                    // being skipped.
                    var attFeatures = mkRouteZoneCollection.Descendants("rz_zonedata")
                        .Where(a => a.Attribute("data_type").Value.Equals("Attention", StringComparison.InvariantCultureIgnoreCase))
                        .ToList().Select(ParseWaypoint).ToList();

                    AttFeatures = attFeatures;
                }
            }

            ApplyFilter(userPreferences);
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Kept private; callers reach it only through GetAttFeatures, which respects ShowAtt.
        /// </summary>
        private List<Waypoint3> AttFeatures
        {
            get { return _attFeatures; }
            set { _attFeatures = value; }
        }

        /// <summary>
        /// Property for the RouteId.
        /// </summary>
        public int RouteId
        {
            get { return _routeId; }
            set { _routeId = value; }
        }

        /// <summary>
        /// Property for the list of Zone2 objects.
        /// </summary>
        public List<Zone2> Zones
        {
            get { return _zones; }
            set { _zones = value; }
        }

        /// <summary>
        /// Read-only property for the list of Zone2 objects, filtered by the LayerFilter.
        /// </summary>
        public List<Zone2> FilteredZones
        {
            get { return _filteredZones; }
            private set { _filteredZones = value; }
        }

        /// <summary>
        /// Whether the Att should be shown.
        /// </summary>
        public bool ShowAtt
        {
            get { return _showAtt; }
            private set { _showAtt = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Applies the filter preferences to the collection of zones.
        /// </summary>
        public void ApplyFilter(LayerFilter preferences)
        {
            // FilteredZones is replaced on each call while Zones is left untouched, so filters do
            // not accumulate across calls.
            FilteredZones = Zones
                .Where(a => FilterZone(preferences, a)).ToList();

            // Attention visibility follows ShowTides; ShowOverlays only hides zones whose type is
            // "Att".
            ShowAtt = preferences.ShowTides;
        }

        public List<Waypoint3> GetAttFeatures()
        {
            // When shown, the stored list itself is returned, so caller changes to it persist;
            // when hidden, a fresh empty list is returned each time.
            return ShowAtt ? AttFeatures : new List<Waypoint3>();
        }

        /// <summary>
        /// A zone is rejected only when its Type matches, ignoring case, a type tied to a flag that
        /// is off. For example, with ShowMarpol false, "restrictedarea" gives false, while a type
        /// not listed here always gives true.
        /// </summary>
        private bool FilterZone(LayerFilter p, Zone2 z)
        {
            if (!p.ShowMarineServices)
            {
                if (z.Type.Equals("coarsePrediction", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            if (!p.ShowNavAreas)
            {
                if (z.Type.Equals("finePrediction", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            if (!p.ShowSars)
            {
                if (z.Type.Equals("portBlockPrediction", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            if (!p.ShowAenp)
            {
                if (z.Type.Equals("IntendedMove", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            if (!p.ShowZones)
            {
                if (z.Type.Equals("TowageSupportPrediction", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            if (!p.ShowOverlays)
            {
                if (z.Type.Equals("Att", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }

            if (!p.ShowMarpol)
            {
                if (z.Type.Equals("RestrictedArea", StringComparison.InvariantCultureIgnoreCase) ||
                    z.Type.Equals("ZonesOfTransits", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }
            if (!p.ShowLoadLines)
            {
                if (z.Type.Equals("Orangezone", StringComparison.InvariantCultureIgnoreCase))
                    return false;
            }
            return true;
        }

        #endregion Methods

        #region Parsing

        public static Waypoint3 ParseWaypoint(XElement el1)
        {
            // WayPointId is required; a missing or non-integer value throws.
            var attention = new Waypoint3 { WaypointId = int.Parse(el1.Attribute("WayPointId").Value) };

            var attributeImpA = el1.Attribute("ImpA");
            var attributeImpB = el1.Attribute("ImpB");
            var attributeImpP = el1.Attribute("ImpP");
            var attributeAreaStation = el1.Attribute("AreaStation");

            // NearestPort is set only when both ImpA and ImpB exist; otherwise ImpP and
            // AreaStation are ignored.
            if (attributeImpA != null && attributeImpB != null)
            {
                var attNearestPort = new PortPredictionRequest(attributeImpA.Value, attributeImpB.Value);

                if (attributeImpP != null)
                {
                    // Parsing uses the invariant culture with NumberStyles.Any, so "1,234.5" reads
                    // as 1234.5, and a non-numeric value throws.
                    attNearestPort.Prediction =
                        Length2.FromNullable(double.Parse(attributeImpP.Value, NumberStyles.Any,
                            CultureInfo.InvariantCulture));
                }

                if (attributeAreaStation != null)
                { 
                        PortState portState;

                        // Matching ignores case, and an unrecognised value leaves PortState
                        // unassigned instead of throwing.
                        if (Enum.TryParse(attributeAreaStation.Value, true, out portState))
                        {
                            attNearestPort.PortState = portState;
                        }
                }

                attention.NearestPort = attNearestPort;
            }
            return attention;
        }

        public static Zone2 ParseZone(XElement zoneElement)
        {
            var intersectionElements = zoneElement.Descendants("rzgi_intersection");
            var zoneGuid = zoneElement.Attribute("rz_guid").Value;
            var addr = zoneElement.Attribute("rz_address").Value;
            var product = zoneElement.Attribute("rz_product").Value;
            var type = zoneElement.Attribute("rz_type").Value;
            // Each channel must be an integer from 0 to 255; Convert.ToByte throws for values
            // outside that range.
            var r = Convert.ToByte(zoneElement.Attribute("rz_red").Value);
            var g = Convert.ToByte(zoneElement.Attribute("rz_green").Value);
            var b = Convert.ToByte(zoneElement.Attribute("rz_blue").Value);
            var color = Color.FromRgb(r, g, b);
            // The invariant culture means a dot is always the decimal separator, whatever the
            // user's locale.
            var distanceInZone = Convert.ToDouble(zoneElement.Attribute("distanceinzone").Value, CultureInfo.InvariantCulture);

            // This is the only optional zone attribute and is null when absent.
            var applicability = zoneElement.Attribute("applicability")?.Value;

            var zone = new Zone2()
            {
                Address = addr,
                Product = product,
                Name = zoneGuid,
                Type = type,
                Color = Color.FromRgb(r, g, b),                
                DistanceInZone = Length2.FromNullable(distanceInZone),
                Intersections = intersectionElements.Select(IntersectionElementToZoneIntersection).ToList(),
                Applicability = applicability
            };

            return zone;
        }

        private static RouteWaypoint IntersectionElementToZoneIntersection(XElement intersectionElement)
        {
            // Every attribute read here is required except ZoneEntryTimestamp, which may be absent
            // or empty.
            var id = Convert.ToInt32(intersectionElement.Attribute("WayPointId").Value, CultureInfo.InvariantCulture);
            var distance = Convert.ToDouble(intersectionElement.Attribute("PathLength").Value, CultureInfo.InvariantCulture);
            var intersectionType = intersectionElement.Attribute("IntersectionType").Value;
            var latitude = Convert.ToDouble(intersectionElement.Attribute("latitude").Value, CultureInfo.InvariantCulture);
            var longitude = Convert.ToDouble(intersectionElement.Attribute("longitude").Value, CultureInfo.InvariantCulture);
            var position = Coordinate3.FromAngles(latitude, longitude, Severity2.None);
            var zoneEntryTimestamp = GetTimestampFromAttribute(intersectionElement.Attribute("ZoneEntryTimestamp"));

            IntersectionType zoneType;
            // Matching ignores case; an unknown type throws, which aborts parsing of the whole
            // RouteInfo.
            if (!Enum.TryParse(intersectionType, true, out zoneType))
            {
                throw new ArgumentException(@"Zone type must be defined", nameof(intersectionType));
            }

            var zone = new RouteWaypoint
            {
                WaypointId = id,
                DistanceFromRouteStart = Length2.FromNullable(distance),
                Type = zoneType,
                Lat = latitude,
                Lon = longitude,
                Eta = AmendEtaInZone(zoneEntryTimestamp)
            };

            return zone;
        }

        /// <summary>
        /// This rounds up only; seconds below 30 are kept, not truncated. For example, 10:15:42
        /// gains 18 seconds to become 10:16:00, while 10:15:12 stays 10:15:12. Milliseconds are
        /// carried over, so 10:15:42.500 becomes 10:16:00.500.
        /// </summary>
        private static DateTime? AmendEtaInZone(
            DateTime? orignalEta)
        {
            if (orignalEta != null)
            {
                if (orignalEta.Value.Second >= 30)
                {
                    // Round up to the nearest minute
                    orignalEta = (orignalEta + new TimeSpan(0, 0, 0, 60 - orignalEta.Value.Second, 0));
                }
            }

            return orignalEta;
        }

        private static DateTime? GetTimestampFromAttribute(XAttribute timestamp)
        {
            // A missing or empty attribute gives a null Eta instead of an error.
            if (string.IsNullOrEmpty(timestamp?.Value)) return null;

            // Only the "O" round-trip format is accepted, and AssumeUniversal reads a value with
            // no offset as UTC; any other text throws ArgumentException.
            if (DateTime.TryParseExact(timestamp.Value, "O", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTime result))
                return result;
            throw new ArgumentException("Expected ISO 8601 format, but couldn't parse value", timestamp.Value);
        }

        #endregion Parsing
    }
}
