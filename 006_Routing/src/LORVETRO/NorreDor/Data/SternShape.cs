/*
 * A named stern shape with an optional short coefficient, shared by hulls. The hull list is left
 * out of XML, and the shape prints as its name.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class SternShape
    {
        public SternShape()
        {
        }

        [XmlElement("Id")]
        public int ID { get; set; }

        public short? Coefficient { get; set; }

        public string Name { get; set; }

        [XmlIgnore]
        public virtual ICollection<Hull> Hulls { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
