/*
 * Describes a fuel consumer on a vessel: a name, a level label and unit, and a table of levels
 * with their SFOC values. The vessel link is kept out of XML.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class FuelConsumer
    {
        [XmlElement("Id")]
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string LevelName { get; set; }

        public string LevelUnit { get; set; }

        [XmlIgnore]
        public virtual Vessel Vessel { get; set; }

        public virtual Collection<FuelConsumerDetail> FuelConsumerDetails { get; set; }

        public FuelConsumer Clone()
        {
            // Each detail is copied into a new FuelConsumerDetail that carries only ID, Level and
            // SFOC, so edits to the clone's table do not reach the source. LevelName and LevelUnit
            // must be non-null because they are trimmed.
            FuelConsumer o = new FuelConsumer { ID = this.ID, Name = this.Name, Description = this.Description, LevelName = this.LevelName.Trim(), LevelUnit = this.LevelUnit.Trim(), FuelConsumerDetails = this.FuelConsumerDetails == null ? null : new Collection<FuelConsumerDetail>(this.FuelConsumerDetails.Select(details => new FuelConsumerDetail { ID = details.ID, Level = details.Level, SFOC = details.SFOC }).ToArray()) };
            o.Vessel = this.Vessel;
            return o;
        }
    }
}
