/*
 * Holds a user's login, password, URL and security group, with ID serialized to XML as the "Id"
 * element.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class User
    {
        public User()
        {
        }

        [XmlElement("Id")]
        public int ID { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string Url { get; set; }

        public virtual SecurityGroup SecurityGroup { get; set; }
    }
}
