/*
 * Abstract base for requests about one vessel's track between two position times.
 * SetAdjustmentsRequest and SetCellsRequest add their own payloads.
 */
using System;
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData.PAYS
{
    [DataContract]
    public abstract class AssessedTrackRequest
    {
        [DataMember]
        public int VesselID { get; set; }
        [DataMember]
        public DateTime FromVesselPositionTime { get; set; }
        [DataMember]
        public DateTime ToVesselPositionTime { get; set; }
    }
}
