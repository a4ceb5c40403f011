/*
 * Short serializable vessel summary with its ID, name and company name. IMONumber is omitted when
 * null, and PAYSVesselInfo extends this class.
 */
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData
{
    [DataContract]
    public class VesselInfo
    {
        [DataMember]
        public int VesselID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string CompanyName { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string IMONumber { get; set; }
    }
}
