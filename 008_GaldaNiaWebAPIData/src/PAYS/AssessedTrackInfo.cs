/*
 * Serializable summary of an assessed track span: its start and end, when and by whom it was
 * processed, and whether cells were set. The optional adjustments are left out of the serialized
 * output when null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData.PAYS
{
    [DataContract]
    public class AssessedTrackInfo
    {
        [DataMember]
        public DateTime StartDate { get; set; }
        [DataMember]
        public DateTime EndDate { get; set; }
        [DataMember]
        public DateTime ProcessedDate { get; set; }
        [DataMember]
        public string ProcessedUser { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public IEnumerable<Adjustment> Adjustments { get; set; }

        [DataMember]
        public bool HasAssessedCells { get; set; }
    }
}
