/*
 * Serializable description of a downloadable software update. Unlike AvailableUpdate, it keeps
 * size, checksum and version as plain strings.
 */
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData
{
    [DataContract]
    public class SoftwareUpdate
    {
        [DataMember]
        public int SoftwareUpdateID { get; set; }

        [DataMember]
        public string UpdateURL { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string FileSize { get; set; }

        [DataMember]
        public string CheckSum { get; set; }

        [DataMember]
        public string VersionNumber { get; set; }
    }
}
