/*
 * Holds one model test measurement: aft and fore draughts, speed, total resistance and its
 * coefficients, Froude number and propeller power, plus optional propulsion factors and a link
 * back to its test.
 */
namespace LORVETRO.NorreDor.Data {

    [System.Runtime.InteropServices.ComVisible(false)]
    public class ModelTestObservation {




        public ModelTestObservation() {
        }
        [System.Xml.Serialization.XmlElement("Id")]
        public int ID {
            get;
            set;
        }

        public double DraughtAft {
            get;
            set;
        }

        public double DraughtFore {
            get;
            set;
        }

        public double Speed {
            get;
            set;
        }

        public double TotalResistance {
            get;
            set;
        }

        public double AllowanceCoefficient {
            get;
            set;
        }

        public double ResiduaryCoefficient {
            get;
            set;
        }

        public double OnePlusFormfactor {
            get;
            set;
        }

        public double FroudeNumber {
            get;
            set;
        }

        /// <summary>
        /// Wake, thrust deduction and relative rotative efficiency are nullable and may stay unset,
        /// while the other measured values default to 0.
        /// </summary>
        public double? Wake {
            get;
            set;
        }

        public double? ThrustDeduction {
            get;
            set;
        }

        public double? RelativeRotativeEfficiency {
            get;
            set;
        }

        public double PropellerPower {
            get;
            set;
        }

        /// <summary>
        /// Ignored by XmlSerializer so that a test written with its Observations does not loop back
        /// through each observation's ModelTest.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public virtual ModelTest ModelTest {
            get;
            set;
        }

    }

}
