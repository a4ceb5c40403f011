/*
 * Request carrying adjustments for a range of a vessel's track. The constructor starts an empty
 * list, so a new instance can be added to right away.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData.PAYS
{
    [DataContract]
    public class SetAdjustmentsRequest : AssessedTrackRequest
    {
        public SetAdjustmentsRequest()
        {
            Adjustments = new List<Adjustment>();
        }

        [DataMember]
        public ICollection<Adjustment> Adjustments { get; set; }
    }
}
