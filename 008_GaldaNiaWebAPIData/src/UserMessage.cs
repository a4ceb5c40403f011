/*
 * Serializable message for users, with an ID, title, text and link.
 */
using System.Runtime.Serialization;

namespace GaldaNia.Web.APIData
{
    [DataContract]
    public class UserMessage
    {
        [DataMember]
        public int UserMessageID { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// The link is stored as a plain string, and its format is not checked.
        /// </summary>
        [DataMember]
        public string Link { get; set; }
    }
}
