/*
 * Wraps a VesselTrack, loading and saving it as JSON and merging newly fetched fixes into it for
 * one vessel.
 */
using GaldaNia.Web.APIData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    class TrackDocument
    {
        VesselTrack track = new VesselTrack();

        public TrackDocument()
        {
        }

        public TrackDocument(DateTime? fromDate)
        {
            // fromDate must have a value; reading Value on a null DateTime? throws
            // InvalidOperationException.
            track.FromDate = fromDate.Value;
        }

        internal TrackDocument(VesselTrack track)
        {
            this.track = track;
        }

        public IEnumerable<Fix> Fixes => track.Fixes;

        internal static TrackDocument Load(System.IO.Stream stream)
        {
            return new TrackDocument(stream.ReadJson<VesselTrack>());
        }

        internal void Save(System.IO.Stream stream)
        {
            JsonStreamExtensions.WriteJson(track, stream);
        }

        internal void MergeFixes(VesselInfo vessel, List<Fix> fixes, DateTime from, DateTime to)
        {
            // Zero or less means no vessel is bound yet.
            if (track.VesselID > 0)
            {
                if (vessel.VesselID != track.VesselID)
                    throw new InvalidOperationException("Inconsistent reollection");
            }
            track.VesselID = vessel.VesselID;

            // With no fixes, only VesselID changes.
            if (fixes.Any())
            {
                // New fixes replace every stored fix at or after the first new fix's time: stored
                // 10:00, 11:00 and 12:00 plus new fixes from 11:00 keep only 10:00 before
                // appending.
                track.Fixes.RemoveAll(fix => fix.Time >= fixes.First().Time);
                track.Fixes.AddRange(fixes);
                track.LastUpdated = DateTimeOffset.UtcNow;
                track.FromDate = from;
                track.ToDate = to;
            }
        }
    }
}
