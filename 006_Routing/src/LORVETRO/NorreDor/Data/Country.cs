using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class Country
    {
        public Country()
        { }

        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Is the country part of the Monitoring, Reporting and Verification scheme for report to the Europan Union?
        /// </summary>
        public bool IsMRV { get; set; }
        public virtual Collection<Port> Ports { get; set; }

        /// <summary>
        /// Only the country with ID 42 counts as the routing-point country.
        /// </summary>
        [XmlIgnore]
        public bool IsRoutingPoint
        {
            get
            {
                // Changing this ID changes which ports count as routing points.
                return ID == 42;
            }
        }
    }
}
