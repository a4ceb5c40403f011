/*
 * ZoneCatalog turns each descriptor set from its one ResourceLoader2 into a list of zones, with
 * one getter per ProcessStage. Each call builds a fresh list.
 */
using System.Linq;

namespace Routing
{
    internal class ZoneCatalog
    {
        private ResourceLoader2 loader;

        internal ZoneCatalog() { loader = new ResourceLoader2(); }

        public System.Collections.Generic.List<Zone> GetEcaZones() { return BuildZones(loader.LoadPlainEntries(), ProcessStage.Eca); }
        public System.Collections.Generic.List<Zone> GetAntiPiracyZones() { return BuildZones(loader.LoadAlternateEntries(), ProcessStage.AntiPiracy); }
        public System.Collections.Generic.List<Zone> GetLoadLineZones() { return BuildZones(loader.LoadFlaggedEntries(), ProcessStage.LoadLine); }
        public System.Collections.Generic.List<Zone> GetMarpolZones() { return BuildZones(loader.LoadDetailedEntries(), ProcessStage.Marpol); }

        private System.Collections.Generic.List<Zone> BuildZones(System.Collections.Generic.IEnumerable<RouteDescriptor> descriptors, ProcessStage zoneType)
        {
            System.Collections.Generic.List<Zone> zones = new System.Collections.Generic.List<Zone>();
            foreach (RouteDescriptor item in descriptors)
            {
                // Descriptors are grouped by PrimaryName. The first one creates the zone, as a
                // CodedZone with Tag as its code when it is an ExtendedRouteDescriptor. Later ones
                // only add a polygon, so their SecondaryName and Tag are ignored. For example,
                // descriptors A, B, A give two zones, and A has two areas. SingleOrDefault never
                // sees duplicates, because each name is added only once.
                Zone existing = zones.SingleOrDefault(x => x.Name == item.PrimaryName);
                GeoCoordinate[] coordinateArray = item.Routes;
                if (existing == null)
                {
                    if (item is ExtendedRouteDescriptor)
                        zones.Add(new CodedZone(zoneType, item.PrimaryName, new Polygon2(coordinateArray), item.SecondaryName, (item as ExtendedRouteDescriptor).Tag));
                    else
                        zones.Add(new Zone(zoneType, item.PrimaryName, new Polygon2(coordinateArray), item.SecondaryName));
                }
                else existing.AddArea(new Polygon2(coordinateArray));
            }
            return zones;
        }
    }
}
