/*
 * A named group that links users to email entries, vessels, a role string and a transformation
 * script, with flags for editing categories and hiding inactive vessels. Two groups count as equal
 * when their IDs match.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class SecurityGroup : IEquatable<SecurityGroup>
    {
        public SecurityGroup()
        {
        }

        [XmlElement("Id")]
        public int ID { get; set; }

        public string Name { get; set; }

        public virtual Collection<Email> Emails { get; set; } = new Collection<Email>();

        public bool? CanEditCategories { get; set; }

        public bool HideInactiveVesselsInReport { get; set; }

        /// <summary>
        /// Display text that is left out of XML. It joins each vessel's ToString with ", " and
        /// needs Vessels to be non-null.
        /// </summary>
        [XmlIgnore]
        public string VesselsAsString => string.Join(", ", Vessels);

        public string TransformationScript { get; set; }

        public string Roles { get; set; }

        public virtual Collection<User> Users { get; set; }

        public virtual Collection<Vessel> Vessels { get; set; } = new Collection<Vessel>();

        /// <summary>
        /// Equality looks only at ID, so name and members are ignored. A null other gives false
        /// because the int is then compared with a null int?.
        /// </summary>
        public bool Equals(SecurityGroup other)
        {
            return ID == (other?.ID);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
