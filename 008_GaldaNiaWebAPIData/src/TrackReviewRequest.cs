/*
 * Serializable request that names a vessel and gives a free text description for a track review.
 */
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData
{
    [DataContract]
    public class TrackReviewRequest
    {
        [DataMember]
        public int VesselID { get; set; }
        [DataMember]
        public string Description { get; set; }
    }
}
