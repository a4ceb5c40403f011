/*
 * Records optional piston cooling pressures and temperatures before the cooler and at the engine
 * inlet, with the engine performance reports linked to it.
 */
using System.Collections.ObjectModel;

namespace LORVETRO.NorreDor.Data {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PistonCooling {




        public PistonCooling() {
        }

        [System.Xml.Serialization.XmlElement("Id")]
        public int ID {
            get;
            set;
        }

        public double? PressureBeforeCooler {
            get;
            set;
        }

        public double? PressureEngineInlet {
            get;
            set;
        }

        public double? TemperatureBeforeCooler {
            get;
            set;
        }

        public double? TemperatureEngineInlet {
            get;
            set;
        }

        #region ONE-TO-MANY
        /// <summary>
        /// Has no initializer, so it is null until assigned.
        /// </summary>
        public virtual Collection<EnginePerformanceReport> EnginePerformanceReports {
            get;
            set;
        } // ONE-TO-MANY




        #endregion ONE-TO-MANY
    }

}
