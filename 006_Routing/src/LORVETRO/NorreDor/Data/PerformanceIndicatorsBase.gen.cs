/*
 * Holds one set of performance indicators for a time span tied to a sea report. It stores measured
 * and estimated values, and its getters derive ratios, differences and a midpoint time from them.
 * Start and end are labeled UTC when assigned, records sort by start time, and a flags quality
 * value can be tested for all or any bits. Derived getters use nullable arithmetic, so any unset
 * operand makes the result null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace LORVETRO.NorreDor.Data {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PerformanceIndicatorsBase : System.IComparable<PerformanceIndicatorsBase> {

        /// <summary>
        /// Backing field for SeaReport; null after the parameterless constructor.
        /// </summary>
        private SeaReport seaReport;
        private DateTime startDateTime;
        private DateTime endDateTime;

        #region Constructors
        public PerformanceIndicatorsBase() {
            // Exceptions starts empty in both constructors, because the sea report constructor
            // chains here first.
            this.Exceptions = new Collection<System.Exception>();
            SystemBuildNo = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build;
        }

        public PerformanceIndicatorsBase(SeaReport seaReport)
            : this() {
            // Rejects null after the parameterless chain has already run, so nothing but the
            // defaults is set when it throws.
            if (seaReport == null) {
                throw new ArgumentNullException("seaReport");
            }
            this.seaReport = seaReport;
        }

        #endregion Constructors

        [System.Xml.Serialization.XmlElement("Id")]
        public int ID {
            get;
            set;
        }

        #region Functions
        /// <summary>
        /// True only when every bit of pi is set: with quality A|B, pi A gives true and pi A|C
        /// gives false; pi 0 always gives true.
        /// </summary>
        public bool IsPerformanceIndicatorQuality(PerformanceIndicatorQuality pi) {
            return ((PerformanceIndicatorQuality & pi) == pi);
        }
        /// <summary>
        /// True when any bit of pi is set: with quality A|B, pi A|C gives true; pi 0 always gives
        /// false.
        /// </summary>
        public bool HasPerformanceIndicatorQuality(PerformanceIndicatorQuality pi) {
            return ((PerformanceIndicatorQuality & pi) != 0);
        }
        #endregion Functions

#region PrimaryKeys

        /// <summary>
        /// Writable and may be replaced or set to null; ExceptionString needs it non-null.
        /// </summary>
        public System.Collections.Generic.ICollection<System.Exception> Exceptions {
            get;
            set;
        }

        public string ExceptionString {
            get {
                // Folds left to right, each step writing the previous text, a colon and the
                // exception's ToString, so e1 and e2 give ": e1: e2" with a leading ": "; an empty
                // collection gives an empty string and a null one makes Aggregate throw
                // ArgumentNullException.
                return Exceptions.Aggregate<System.Exception, string>(string.Empty, (current, ex) => String.Format("{0}: {1}", current, ex));
            }
        }

        public bool IsDirty {
            get;
            set;
        }

        /// <summary>
        /// Unlike the constructor, this setter accepts null.
        /// </summary>
        public virtual SeaReport SeaReport {
            get {
                return seaReport;
            }
            set {
                seaReport = value;
            }
        }

        public int SystemBuildNo {
            get;
            set;
        }

        public DateTime StartDateTime {
            get {
                return startDateTime;
            }
            set {
                // SpecifyKind relabels the value as UTC without shifting the clock, so 10:00 local
                // is stored as 10:00 UTC; EndDateTime does the same.
                startDateTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }

        public DateTime EndDateTime {
            get {
                return endDateTime;
            }
            set {
                endDateTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public DateTime MeanDateTime {
            get {
                var start = StartDateTime;
                // Adds half the span, in whole ticks by integer division, to the start: 08:00 to
                // 10:00 gives 09:00, and with both unset it returns DateTime.MinValue; being
                // computed, it is left out of XML.
                return DateTime.SpecifyKind(start.AddTicks((EndDateTime - StartDateTime).Ticks / 2), DateTimeKind.Utc);
            }
        }

        #endregion PrimaryKeys

        /// <summary>
        /// Used as a set of bit flags by the two quality methods.
        /// </summary>
        public Data.PerformanceIndicatorQuality PerformanceIndicatorQuality {
            get;
            set;
        }

        #region Telerik Properties
        public double? SpeedIndexPropeller {
            get;
            set;
        }

        public double? ConsumptionIndexPropeller {
            get;
            set;
        }

        public double? SpeedIndexHull {
            get;
            set;
        }

        public double? ConsumptionIndexHull {
            get;
            set;
        }

        public double? SpeedIndexCombined {
            get;
            set;
        }

        public double? ConsumptionIndexCombined {
            get;
            set;
        }
        #endregion

        #region Indicators

        public double DistanceThroughWater {
            get;
            set;
        }

        public double AverageSpeed {
            get;
            set;
        }

        public double? FuelOilConsumptionIsoCorrected {
            get;
            set;
        }

        //mechanical

        public double? ShaftPowerEstimate {
            get;
            set;
        }

        public double? ShaftPower {
            get;
            set;
        }

        public double? ShaftThrustEstimate {
            get;
            set;
        }

        public double? ShaftThrust {
            get;
            set;
        }

        public double? ShaftPowerEstimateFromRPM00 {
            get;
            set;
        }

        public double? PropellerRevolutions {
            get;
            set;
        }

        public double? AdvanceRatioEstimate00 {
            get;
            set;
        }

        public double? PowerRevolutionIndex00 {
            get {
                // Measured shaft power over the power estimated from revolutions, so 9000 over
                // 10000 gives 0.9; a null operand gives null, and a zero estimate gives infinity
                // or NaN instead of an exception, as double division does.
                return ShaftPower / ShaftPowerEstimateFromRPM00;
            }
        }

        public double? PowerEstimateRevolutionIndex00 {
            get {
                // Same ratio, using the power estimate in place of the measured power.
                return ShaftPowerEstimate / ShaftPowerEstimateFromRPM00;
            }
        }

        public double? PropellerTorqueCoefficient {
            get;
            set;
        }

        public double? PropellerTorqueCoefficientEstimate00 {
            get;
            set;
        }

        public double? PropellerTorqueCoefficientEstimate01 {
            get;
            set;
        }

        public double? PropellerTorqueCoefficientDiscrepancy00 {
            get {
                // Estimate minus measured, so a positive result means the estimate is higher:
                // 0.052 - 0.050 = 0.002.
                return PropellerTorqueCoefficientEstimate00 - PropellerTorqueCoefficient;
            }
        }

        public double? PropellerTorqueCoefficientDiscrepancy01 {
            get {
                // Same difference against the second estimate.
                return PropellerTorqueCoefficientEstimate01 - PropellerTorqueCoefficient;
            }
        }

        public double? PropellerThrustEstimate00 {
            get;
            set;
        }
        public double? ThrustRevolutionIndex00 {
            get {
                // Measured shaft thrust over estimated propeller thrust, under the same null and
                // zero rules as the power index.
                return ShaftThrust / PropellerThrustEstimate00;
            }
        }

        public double? PropellerThrustCoefficient {
            get;
            set;
        }

        public double? PropellerThrustCoefficientEstimate00 {
            get;
            set;
        }

        public double? PropellerThrustCoefficientEstimate01 {
            get;
            set;
        }

        public double? PropellerThrustCoefficientDiscrepancy00 {
            get {
                // Thrust coefficient estimate minus the measured coefficient; null when either one
                // is unset.
                return PropellerThrustCoefficientEstimate00 - PropellerThrustCoefficient;
            }
        }

        public double? PropellerThrustCoefficientDiscrepancy01 {
            get {
                // Same difference against the second estimate.
                return PropellerThrustCoefficientEstimate01 - PropellerThrustCoefficient;
            }
        }

        public double? ShaftPowerTheoretical {
            get;
            set;
        }

        public double? ShaftPowerReferenceConditionNormalized {
            get;
            set;
        }

        public double? ShaftPowerEstimateReferenceConditionNormalized {
            get;
            set;
        }

        public double? FuelOilConsumptionReferenceConditionNormalized {
            get;
            set;
        }


        // charter party and loading condition

        public double? ShaftPowerCharterPartyConditionNormalized {
            get;
            set;
        }

        public double? ShaftPowerEstimateCharterPartyConditionNormalized {
            get;
            set;
        }

        public double? TowingResistanceEstimate00 {
            get;
            set;
        }

        public double? TowingResistanceEstimate01 {
            get;
            set;
        }

        public double? TowingResistanceEstimate02 {
            get;
            set;
        }

        public double? CalmwaterResistanceEstimate01 {
            get;
            set;
        }

        public double? ExcessResistanceEstimate00 {
            get;
            set;
        }

        public double? ExcessResistanceEstimate01 {
            get;
            set;
        }

        public int? CharterPartySeaState {
            get;
            set;
        }

        public int? CharterPartyWind {
            get;
            set;
        }

        public double? FuelOilConsumptionCharterPartyConditionNormalized {
            get;
            set;
        }

        //loading condition

        public LoadingReference LoadingReference {
            get;
            set;
        }

        public double? ShaftPowerLoadingConditionNormalized {
            get;
            set;
        }

        public double? ShaftPowerEstimateLoadingConditionNormalized {
            get;
            set;
        }

        public double? FuelOilConsumptionLoadingConditionNormalized {
            get;
            set;
        }

        public double? SpecificFuelOilConsumptionIsoCorrected {
            get {
                // Fuel consumption per unit of shaft power, in whatever units the two stored
                // values use; null if either is unset.
                return FuelOilConsumptionIsoCorrected / ShaftPower;
            }
        }

        public double? SpecificFuelOilConsumptionNormalizedToReferenceMcr {
            get;
            set;
        }

        public double? SpecificFuelOilConsumptionReference {
            get;
            set;
        }

        public double? SpecificFuelOilConsumptionIndex {
            get {
                // Scales the normalized value by 100 before dividing by the reference, so 180
                // against 175 gives about 102.9, and equal values give 100.
                var normalized = SpecificFuelOilConsumptionNormalizedToReferenceMcr * 100;
                var reference = SpecificFuelOilConsumptionReference;
                return normalized / reference;
            }
        }

        public double? CurrentSpeedParallel {
            get;
            set;
        }

        public double? CurrentSpeedPerpendicular {
            get;
            set;
        }

        public double? Iso19030Speedloss {
            get;
            set;
        }

        #endregion Indicators

        #region IComparable
        public int CompareTo(PerformanceIndicatorsBase other) {
            if (other == null) {
                throw new ArgumentNullException("other");
            }
            // Orders by StartDateTime only, so sorting puts records in time order and two with the
            // same start compare as 0 whatever else differs; a null other throws.
            return StartDateTime.CompareTo(other.StartDateTime);
        }
        #endregion IComparable
    }

}
