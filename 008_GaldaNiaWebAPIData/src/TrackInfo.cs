/*
 * Serializable batch of fixes for one vessel, with an optional serial number for the last fix.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData
{
    [DataContract]
    public class TrackInfo
    {
        [DataMember]
        public int VesselID { get; set; }

        [DataMember]
        public IEnumerable<Fix> Fixes { get; set; }

        [DataMember]
        public int? LastFixSerial { get; set; }
    }
}
