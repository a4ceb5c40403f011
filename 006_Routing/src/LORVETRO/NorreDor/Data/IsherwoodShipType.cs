using System.Collections.Generic;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Vessel type, used by Isherwood method.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class IsherwoodShipType
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public IsherwoodShipType()
        {
        }

        #region Properties

        /// <summary>
        /// Get or set identifier.
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }

        /// <summary>
        /// Get or set type name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Get or set associated vessels.
        /// </summary>
        [XmlIgnore]
        public virtual ICollection<Vessel> Vessels { get; set; }
        #endregion

        #region Overrides

        /// <summary>
        /// Return ship type name.
        /// </summary>
        /// <returns>Name as a string.</returns>
        public override string ToString()
        {
            // Returns null when Name is not set.
            return this.Name;
        }
        #endregion
    }
}
