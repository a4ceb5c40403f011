/*
 * Describes a route by its short code, name and routing points, all set once by the internal
 * constructor and read-only from outside.
 */
using System.Collections.Generic;
using System.IO.Compression;

namespace Routing {
    internal class Route2 {
        public string ShortCode { get; private set; }

        public string Name { get; private set; }

        public IEnumerable<RoutingPoint2> RoutingPoints {
            get;
            private set;
        }

        internal Route2(
            string shortCode,
            string name,
            IEnumerable<RoutingPoint2> routingPoints) {

            ShortCode = shortCode;
            Name = name;
            RoutingPoints = routingPoints;
        }
    }
}
