/*
 * Mutable record pairing a last-updated timestamp with a list of VesselState2 entries; the list
 * starts empty, but its setter accepts any replacement.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
    class FleetSnapshot
    {
        private DateTimeOffset lastUpdated;
        private List<VesselState2> entries =
            new List<VesselState2>();

        public DateTimeOffset LastUpdated { get => lastUpdated; set => lastUpdated = value; }
        public List<VesselState2> Entries { get => entries; set => entries = value; }
    }
}
