/*
 * A named owner of vessels, also linked to groupings. It prints as its name and can list its
 * vessels as one comma-separated string.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class ShipOwner
    {
        public ShipOwner()
        {
        }

        [XmlElement("Id")]
        public int ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Vessels has no default here, so it must be assigned before this is read, because
        /// string.Join rejects a null sequence.
        /// </summary>
        [XmlIgnore]
        public string VesselsAsString => string.Join(", ", Vessels);

        public virtual Collection<Vessel> Vessels { get; set; }

        public virtual Collection<Grouping> Groupings { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
