/*
 * Serialized track record: vessel ID, update stamp, required start date, optional end date and a
 * list of fixes that starts empty.
 */
using GaldaNia.Web.APIData;
using System;
using System.Collections.Generic;

namespace Routing
{
    class VesselTrack
    {
        /// <summary>
        /// TrackDocument.MergeFixes treats a value of zero or less as unassigned.
        /// </summary>
        private int vesselID;
        private DateTimeOffset lastUpdated;
        private DateTime fromDate;
        private DateTime? toDate;
        private List<Fix> fixes = new List<Fix>();

        public int VesselID { get => vesselID; set => vesselID = value; }
        public DateTimeOffset LastUpdated { get => lastUpdated; set => lastUpdated = value; }
        public DateTime FromDate { get => fromDate; set => fromDate = value; }
        public DateTime? ToDate { get => toDate; set => toDate = value; }
        public List<Fix> Fixes { get => fixes; set => fixes = value; }
    }
}
