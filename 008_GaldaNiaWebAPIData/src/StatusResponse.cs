/*
 * The outcome of a call such as Adjustment.Validate. ErrorMessage is left out of the output when
 * null.
 */
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData
{
    [DataContract]
    public class StatusResponse
    {
        [DataMember]
        public Status Status { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ErrorMessage { get; set; }
    }
}
