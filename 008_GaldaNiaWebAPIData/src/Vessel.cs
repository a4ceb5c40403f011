/*
 * Serializable vessel record with its identity and activity state. It can also carry an IMONumber,
 * ECDISModelInfo, and summaries of the last assessed and last purchased tracks. Members marked
 * EmitDefaultValue false are omitted when null. LastFixSerial and InReview are always written.
 */
using GaldaNia.Web.APIData.PAYS;
using System;
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData
{
    [DataContract]
    public class Vessel
    {
        [DataMember]
        public int VesselID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ExternalReference { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public DateTime ActiveSince { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string IMONumber { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string ECDISModelInfo { get; set; }

        /// <summary>
        /// Holds a full AssessedTrackInfo, where PAYSVesselInfo keeps only the timestamp.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public AssessedTrackInfo LastAssessed { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public AssessedTrackInfo LastPurchased { get; set; }

        [DataMember]
        public int? LastFixSerial { get; set; }

        [DataMember]
        public bool InReview { get; set; }
    }
}
