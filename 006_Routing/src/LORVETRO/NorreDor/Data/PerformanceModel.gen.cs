/*
 * Stores a named performance model with three groups of coefficients, for hull, propeller and
 * engine, each made of an epoch date, an offset and a trend; nothing here evaluates them.
 */
using System;

namespace LORVETRO.NorreDor.Data {
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PerformanceModel {
        public PerformanceModel() {
        }

        /// <summary>
        /// The key here is a 64-bit long.
        /// </summary>
        public long Id {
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

        #region Linear Equation Coefficients
        /// <summary>
        /// Each group's three values are independent and unchecked; the epoch defaults to
        /// DateTime.MinValue, and offset and trend default to 0 until set.
        /// </summary>
        public DateTime HullPerformanceEpoch {
            get;
            set;
        }

        public double HullPerformanceOffset {
            get;
            set;
        }

        public double HullPerformanceTrend {
            get;
            set;
        }

        public DateTime PropellerPerformanceEpoch {
            get;
            set;
        }

        public double PropellerPerformanceOffset {
            get;
            set;
        }

        public double PropellerPerformanceTrend {
            get;
            set;
        }

        public DateTime EnginePerformanceEpoch {
            get;
            set;
        }

        public double EnginePerformanceOffset {
            get;
            set;
        }

        public double EnginePerformanceTrend {
            get;
            set;
        }
        #endregion
    }
}
