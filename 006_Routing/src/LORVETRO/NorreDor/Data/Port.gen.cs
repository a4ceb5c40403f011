/*
 * Describes a port by Unctad value, code, name and alias, with a country, related sea reports, two
 * voyage collections and a position. Both constructors create the position, and Lat and Lon read
 * and write its radians directly. So Lat and Lon carry the coordinates in XML, where Position
 * itself is ignored.
 */
namespace LORVETRO.NorreDor.Data {
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Diagnostics.DebuggerDisplay("{Name,nq}")]
    public class Port {

        public Port() {
            Position = new Position();
        }

        public Port(int id)
            : this() {
            this.ID = id;
        }

        [System.Xml.Serialization.XmlElement("Id")]
        public int ID {
            get;
            set;
        }

        public string Unctad {
            get;
            set;
        }

        public double? Lat
        {
            get
            {
               // Throws NullReferenceException if Position was set to null; the coordinate's
               // getter derives the hemisphere letter from any nonzero radians.
               return Position.Lat.Radians;  
            }
            set
            {
                Position.Lat.Radians = value;
            }
        }

        public double? Lon
        {
            get
            {
                return Position.Lon.Radians;
            }
            set
            {
                Position.Lon.Radians = value;
            }
        }

        public string Code {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore()]
        public Position Position {
            get;
            set;
        }

        public string Alias {
            get;
            set;
        }

        public virtual Country Country {
            get;
            set;
        } // MANY-TO-ONE

        [System.Xml.Serialization.XmlIgnore()]
        public virtual System.Collections.Generic.ICollection<SeaReport> SeaReports {
            get;
            set;
        } // ONE-TO-MANY

        [System.Xml.Serialization.XmlIgnore()]
        public virtual System.Collections.Generic.ICollection<Voyage> Voyages {
            get;
            set;
        } // ONE-TO-MANY

        [System.Xml.Serialization.XmlIgnore()]
        public virtual System.Collections.Generic.ICollection<Voyage> Voyages1 {
            get;
            set;
        } // ONE-TO-MANY

        /// <summary>
        /// Returns Name, which may be null; the debugger display shows the same name without
        /// quotes.
        /// </summary>
        public override string ToString() {
            return this.Name;
        }
    }
}
