/*
 * Serializable description of a downloadable update from one Version to another, with its URL,
 * file name, size and a checksum string.
 */
using System;
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData
{
    [DataContract]
    public class AvailableUpdate
    {
        [DataMember]
        public int AvailableUpdateID { get; set; }

        [DataMember]
        public string UpdateURL { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long FileSizeKb { get; set; }

        [DataMember]
        public string Md5 { get; set; }

        /// <summary>
        /// Both version ends use System.Version, unlike SoftwareUpdate, which keeps its version as
        /// a plain string.
        /// </summary>
        [DataMember]
        public Version FromVersionNumber { get; set; }

        [DataMember]
        public Version ToVersionNumber { get; set; }
    }
}
