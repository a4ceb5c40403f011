/*
 * Holds a mail recipient tied to a security group, with flags that choose which kinds of report or
 * attachment the address receives; the identifier is serialized as Id.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class Email
    {
        [XmlElement("Id")]
        public int ID { get; set; }

        public string Address { get; set; }

        public virtual SecurityGroup SecurityGroup { get; set; }

        public bool ReceiveReceipt { get; set; }

        public bool ReceiveDailyReport { get; set; }

        public bool ReceiveTransformedReport { get; set; }

        public bool ReceiveHtmlAttachment { get; set; }
    }
}
