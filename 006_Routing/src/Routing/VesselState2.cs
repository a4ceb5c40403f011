/*
 * Mutable per-vessel record holding the vessel's info, the serial and time of its last fix, and a
 * list of CachedFile2 entries; LastFixTime is null until assigned.
 */
using System;
using System.Collections.Generic;
using GaldaNia.Web.APIData;

namespace Routing
{
    internal class VesselState2
    {
        private VesselInfo vessel;
        private int lastFixSerial;
        private DateTime? lastFixTime;
        private List<CachedFile2> files = new List<CachedFile2>();

        public VesselInfo Vessel { get => vessel; set => vessel = value; }
        public int LastFixSerial { get => lastFixSerial; set => lastFixSerial = value; }
        public DateTime? LastFixTime { get => lastFixTime; set => lastFixTime = value; }
        public List<CachedFile2> Files { get => files; set => files = value; }
    }
}
