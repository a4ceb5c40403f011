/*
 * Extends the base performance indicators with the logged data sets held for the record. It adds a
 * weight, speed-through-water and speed-over-ground slopes, standard deviations of shaft and
 * engine speed, pitch, roll and heading, and a consolidated depth. The parameterless constructor
 * leaves LoggedDataSets null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORVETRO.NorreDor.Data {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PerformanceIndicatorsLoggedData : PerformanceIndicatorsBase {
        #region Constructors
        public PerformanceIndicatorsLoggedData()
            : base() {
        }


        public PerformanceIndicatorsLoggedData(SeaReport seaReport, IList<LoggedData> loggedDataSets)
            : base(seaReport) {
            // Collection<T> wraps the given list rather than copying it, so later changes to that
            // list show through here; a null list throws ArgumentNullException, after the base has
            // already checked the sea report.
            LoggedDataSets = new Collection<LoggedData>(loggedDataSets);
        }

        #endregion Constructors

        #region PrimaryKeys
        public System.Collections.Generic.ICollection<LoggedData> LoggedDataSets {
            get;
            set;
        }
        #endregion PrimaryKeys

        #region Telerik properties links
        public double? Weight {
            get;
            set;
        }

        public double? SpeedThroughWaterSlope {
            get;
            set;
        }

        public double? SpeedOverGroundSlope {
            get;
            set;
        }

        public double? StandardDeviationShaftSpeed {
            get;
            set;
        }

        public double? StandardDeviationEngineSpeed {
            get;
            set;
        }

        public double? StandardDeviationPitch {
            get;
            set;
        }

        public double? StandardDeviationRoll {
            get;
            set;
        }

        public double? StandardDeviationHeading {
            get;
            set;
        }

        public double? ConsolidatedDepth {
            get;
            set;
        }

        #endregion
    }
}
