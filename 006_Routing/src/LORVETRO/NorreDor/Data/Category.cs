/*
 * A named vessel category within a Grouping, holding the reference speed, reference draught
 * percentage and reference sea state used for it. ToString shows the Name, so lists display
 * categories by name.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class Category : ISetupBase
    {
        public Category()
        {}

        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        public string Name { get; set; }
        public virtual Grouping Grouping { get; set; }
        public virtual Collection<Vessel> Vessels { get; set; }
        public double ReferenceSpeed { get; set; }
        public double ReferenceDraughtPercentage { get; set; }
        public int ReferenceSeaState { get; set; }

        public override string ToString()
        {
            // Returns null when Name is unset.
            return Name;
        }
    }
}
