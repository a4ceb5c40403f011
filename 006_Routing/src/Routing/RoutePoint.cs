/*
 * RoutePoint holds one route point: its code, name and position, the distance and great-circle
 * flag of the leg from the previous point, and the Eca, AntiPiracy, LoadLine and Marpol zones
 * recorded for that leg. A point is built from a zone list, from a GeoPoint2 waypoint with no
 * zones, or copied from another point with a new leg distance. ShortCode resolves the code against
 * RouteCatalog.Entries.
 */
using System.Linq;

namespace Routing
{
    internal class RoutePoint
    {
        internal bool IsFixed;

        /// <summary>
        /// Cache for ShortCode. It is null until the first read and string.Empty after a lookup
        /// finds nothing.
        /// </summary>
        private string shortCode;
        private string code;
        private string name;
        private double distanceToPrevious;
        private bool greatCircleToPrevious;
        private Zone ecaZoneToPrevious;
        private Zone antiPiracyZoneToPrevious;
        private CodedZone loadLineZoneToPrevious;
        private Zone marpolZoneToPrevious;
        private double latGeodetic;
        private double longitude;

        /// <summary>
        /// Copies every leg and zone setting of source but replaces its leg distance. The shortCode
        /// cache is not copied, so the copy looks the code up again.
        /// </summary>
        internal RoutePoint(RoutePoint source, double distance)
        {
            IsFixed = source.IsFixed;
            Code = source.Code; Name = source.Name; GreatCircleToPrevious = source.GreatCircleToPrevious;
            EcaZoneToPrevious = source.EcaZoneToPrevious;
            AntiPiracyZoneToPrevious = source.AntiPiracyZoneToPrevious;
            LoadLineZoneToPrevious = source.LoadLineZoneToPrevious;
            MarpolZoneToPrevious = source.MarpolZoneToPrevious;
            LatGeodetic = source.LatGeodetic;
            Longitude = source.Longitude;
            DistanceToPrevious = distance;
        }

        internal RoutePoint(string pointCode, string pointName, bool isFixed, double distance, bool greatCircle, System.Collections.Generic.List<Zone> zones, double latitudeValue, double longitudeValue)
        {
            Code = pointCode;
            Name = pointName;
            IsFixed = isFixed;
            DistanceToPrevious = distance;
            GreatCircleToPrevious = greatCircle;
            if (zones != null)
            {
                // SingleOrDefault throws InvalidOperationException if the list holds more than one
                // zone of this stage. The LoadLine and Marpol lookups below take the first match
                // instead. With a null list, all four zone properties stay null.
                EcaZoneToPrevious = zones.SingleOrDefault(x => x.ZoneType == ProcessStage.Eca);
                AntiPiracyZoneToPrevious = zones.SingleOrDefault(x => x.ZoneType == ProcessStage.AntiPiracy);
                // If the first LoadLine zone is a plain Zone rather than a CodedZone, the as-cast
                // leaves this property null.
                LoadLineZoneToPrevious = zones.FirstOrDefault(x => x.ZoneType == ProcessStage.LoadLine) as CodedZone;
                MarpolZoneToPrevious = zones.FirstOrDefault(x => x.ZoneType == ProcessStage.Marpol);
            }
            LatGeodetic = latitudeValue;
            Longitude = longitudeValue;
        }

        internal RoutePoint(GeoPoint2 waypoint, double distance)
        {
            // Waypoints get the code "-", and the name "Waypoint" when they have no name of their
            // own. They carry no zones.
            Code = "-";
            Name = string.IsNullOrEmpty(waypoint.Name) ? "Waypoint" : waypoint.Name;
            IsFixed = waypoint.Fixed;
            DistanceToPrevious = distance;
            GreatCircleToPrevious = waypoint.GreatCircleToPrevious;
            EcaZoneToPrevious = null;
            AntiPiracyZoneToPrevious = null;
            LoadLineZoneToPrevious = null;
            MarpolZoneToPrevious = null;
            LatGeodetic = waypoint.LatGeodetic;
            Longitude = waypoint.Longitude;
        }

        public string Code { get { return code; } internal set { code = value; } }
        public string Name { get { return name; } internal set { name = value; } }
        public double DistanceToPrevious { get { return distanceToPrevious; } internal set { distanceToPrevious = value; } }
        public bool GreatCircleToPrevious { get { return greatCircleToPrevious; } internal set { greatCircleToPrevious = value; } }

        public Zone EcaZoneToPrevious { get { return ecaZoneToPrevious; } internal set { ecaZoneToPrevious = value; } }
        public Zone AntiPiracyZoneToPrevious { get { return antiPiracyZoneToPrevious; } internal set { antiPiracyZoneToPrevious = value; } }
        public CodedZone LoadLineZoneToPrevious { get { return loadLineZoneToPrevious; } internal set { loadLineZoneToPrevious = value; } }
        public Zone MarpolZoneToPrevious { get { return marpolZoneToPrevious; } internal set { marpolZoneToPrevious = value; } }

        public double LatGeodetic { get { return latGeodetic; } internal set { latGeodetic = value; } }
        public double Longitude { get { return longitude; } internal set { longitude = value; } }

        public string FormattedPosition
        {
            get
            {
                // A new GeoCoordinate is built on every read from a Phase2 value read from
                // EmbeddedData2. The invariant culture keeps the number format independent of the
                // machine's locale.
                GeoCoordinate coordinate = GeoCoordinate.Create2(LatGeodetic, Longitude, (Phase2)EmbeddedData2.ReadInt32(1310));
                return coordinate.ToString("0.0 NNW,0.0 EEE", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public string ShortCode
        {
            get
            {
                // Only a failed lookup is remembered. Once the cache holds string.Empty, every
                // read returns null without searching, while a code that was found is looked up
                // again on each read.
                if (shortCode == string.Empty) return null;
                shortCode = LookUpShortCode(this);
                if (shortCode == string.Empty) return null;
                return shortCode;
            }
        }

        public override string ToString() { return Code + " - " + Name; }

        private static string LookUpShortCode(RoutePoint point)
        {
            // Entries are scanned in catalog order, and the first whose Code or AdditionalCodes
            // matches the point's code supplies the short code. A point with no code, or with no
            // match, yields string.Empty.
            if (string.IsNullOrEmpty(point.Code)) return string.Empty;
            foreach (RegionEntry zone in RouteCatalog.Entries)
            {
                if (!string.IsNullOrEmpty(zone.Code) && zone.Code == point.Code) return zone.ShortCode;
                if (zone.AdditionalCodes.Any(code => code == point.Code)) return zone.ShortCode;
            }
            return string.Empty;
        }
    }
}
