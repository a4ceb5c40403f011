/*
 * Describes a model test with its water temperature, an optional form factor, its observations and
 * the vessels linked to it.
 */
namespace LORVETRO.NorreDor.Data {

    [System.Runtime.InteropServices.ComVisible(false)]
    public class ModelTest {

        /// <summary>
        /// Starts as an empty collection so observations can be added at once; Vessels has no
        /// initializer and stays null until set.
        /// </summary>
        public virtual System.Collections.ObjectModel.Collection<ModelTestObservation> Observations { get; set; } = new System.Collections.ObjectModel.Collection<ModelTestObservation>();




        public ModelTest() {
        }
        /// <summary>
        /// ID is written to XML as an element named Id.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Id")]
        public int ID {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        public string Description {
            get;
            set;
        }

        public double WaterTemperature {
            get;
            set;
        }

        public double? FormFactor {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore()]
        public virtual System.Collections.Generic.ICollection<Vessel> Vessels {
            get;
            set;
        }

    }

}
