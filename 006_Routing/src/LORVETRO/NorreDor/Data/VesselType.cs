using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data {
    /// <summary>
    /// A GaldaNia Key Attribute defining the type of vessel.
    /// </summary>
    [ComVisible(false)]
    public class VesselType {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public VesselType() { }

        /// <summary>
        /// Gets and sets the database id of the VesselType.
        /// </summary>
        [XmlElement(ElementName = "Id")]
        public int ID { get; set; }
        /// <summary>
        /// Name of the VesselType.
        /// </summary>
        public string Name { get; set; }

        // Navigation Property
        [XmlIgnore]
        public virtual System.Collections.Generic.ICollection<Vessel> Vessels { get; set; }

        /// <summary>
        /// Returns Name so the type shows by its name in lists and combo boxes; a null Name yields
        /// null rather than an empty string.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
