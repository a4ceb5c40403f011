/*
 * Extends VesselInfo with the last assessed and purchased times and a review flag. Null times and
 * a false InReview are left out of the serialized output.
 */
using System;
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData.PAYS
{
    [DataContract]
    public class PAYSVesselInfo : VesselInfo
    {
        [DataMember(EmitDefaultValue = false)]
        public DateTime? LastAssessedTimestamp { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime? LastPurchasedTimestamp { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool InReview { get; set; }
    }
}
