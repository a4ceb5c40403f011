using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class ActivityType
    {

        public ActivityType()
        {
        }

        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public string Formula { get; set; }


        [XmlIgnore]
        public Vessel Vessel { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Equality uses Name only, so two types with the same name are equal whatever their ID or
        /// Vessel. GetHashCode also uses Name only, to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as ActivityType;

            if (item == null)
            {
                return false;
            }

            return item.Name == Name; 
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
    }
}
