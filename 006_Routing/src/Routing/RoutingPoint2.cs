/*
 * Describes a routing point by its short code, name, default open state and location; the location
 * is turned from a GeoCoordinate into a GeoPoint4 when the point is built.
 */
using System.IO.Compression;

namespace Routing {
    internal class RoutingPoint2 {
        public string ShortCode { get; private set; }

        public string Name { get; private set; }

        public bool OpenByDefault { get; private set; }

        public GeoPoint4 Location { get; private set; }

        internal RoutingPoint2(
            string shortCode,
            string name,
            bool openByDefault,
            GeoCoordinate coordinate) {

            ShortCode = shortCode;
            Name = name;
            OpenByDefault = openByDefault;
            // Only the coordinate's latitude and longitude values are kept; the GeoCoordinate
            // itself is not stored.
            Location = new GeoPoint4(
                coordinate.Latitude
                .Value,
                coordinate.Longitude
                .Value);
        }
    }
}
