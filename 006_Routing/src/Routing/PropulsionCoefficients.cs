/*
 * Stores per-point propulsion values for a vessel and models a straight-line drift in hull,
 * propeller and engine performance over time. PropulsionCoefficients is a mutable record of
 * draught, trim, speed, measured and calculated coefficients, correction values and a distance
 * pair, and it does no arithmetic of its own. VesselDegradation copies three epoch, offset and
 * trend triples from a performance model into PerformanceTrend objects when it is built. Each
 * Get*Factor call then evaluates one of those lines at the given time.
 */
using System;

namespace Routing
{
    internal class PropulsionCoefficients
    {
        private double draught, trim, speed, rsw;
        /// <summary>
        /// Unlike draught, trim, speed and rsw, these can be left unset as null, and nothing in
        /// this class fills them in or checks them before they are read.
        /// </summary>
        private double? wft, thdf, etar, rswCalc, wftCalc, thdfCalc, etarCalc;
        private double distance, inverseDistanceSquared;
        /// <summary>
        /// Each correction starts at 1 instead of the numeric default of 0, so an object whose
        /// corrections are never assigned reports 1 for all four.
        /// </summary>
        private double rswCorr = 1;
        private double wftCorr = 1;
        private double thdfCorr = 1;
        private double etarCorr = 1;

        public double T
        {
            get
            {
                return draught;
            }

            set
            {
                draught = value;
            }
        }

        public double TRIM
        {
            get
            {
                return trim;
            }

            set
            {
                trim = value;
            }
        }

        public double V
        {
            get
            {
                return speed;
            }

            set
            {
                speed = value;
            }
        }

        public double RSW
        {
            get
            {
                return rsw;
            }

            set
            {
                rsw = value;
            }
        }

        public double? WFT
        {
            get
            {
                return wft;
            }

            set
            {
                wft = value;
            }
        }

        public double? THDF
        {
            get
            {
                return thdf;
            }

            set
            {
                thdf = value;
            }
        }

        public double? ETAR
        {
            get
            {
                return etar;
            }

            set
            {
                etar = value;
            }
        }

        public double? RSWCalc
        {
            get
            {
                return rswCalc;
            }

            set
            {
                rswCalc = value;
            }
        }

        public double? WFTCalc
        {
            get
            {
                return wftCalc;
            }

            set
            {
                wftCalc = value;
            }
        }

        public double? THDFCalc
        {
            get
            {
                return thdfCalc;
            }

            set
            {
                thdfCalc = value;
            }
        }

        public double? ETARCalc
        {
            get
            {
                return etarCalc;
            }

            set
            {
                etarCalc = value;
            }
        }

        public double RSWCorr
        {
            get
            {
                return rswCorr;
            }

            set
            {
                rswCorr = value;
            }
        }

        public double WFTCorr
        {
            get
            {
                return wftCorr;
            }

            set
            {
                wftCorr = value;
            }
        }

        public double THDFCorr
        {
            get
            {
                return thdfCorr;
            }

            set
            {
                thdfCorr = value;
            }
        }

        public double ETARCorr
        {
            get
            {
                return etarCorr;
            }

            set
            {
                etarCorr = value;
            }
        }

        public double Distance
        {
            get
            {
                return distance;
            }

            set
            {
                distance = value;
            }
        }

        /// <summary>
        /// Held apart from Distance, so setting one never updates the other and the caller must
        /// keep the pair consistent.
        /// </summary>
        public double InverseDistanceSquared
        {
            get
            {
                return inverseDistanceSquared;
            }

            set
            {
                inverseDistanceSquared = value;
            }
        }
    }

    internal class VesselDegradation
    {
        private PerformanceTrend hullModel, propellerModel, engineModel;

        /// <summary>
        /// All nine epoch, offset and trend values are read once here, and PerformanceTrend keeps
        /// its own value copies, so later changes to the passed model are not seen.
        /// </summary>
        internal VesselDegradation(LORVETRO.NorreDor.Data.PerformanceModel PerformanceModel)
        {
            HullModel = new PerformanceTrend(PerformanceModel.HullPerformanceEpoch, PerformanceModel.HullPerformanceOffset, PerformanceModel.HullPerformanceTrend);
            PropellerModel = new PerformanceTrend(PerformanceModel.PropellerPerformanceEpoch, PerformanceModel.PropellerPerformanceOffset, PerformanceModel.PropellerPerformanceTrend);
            EngineModel = new PerformanceTrend(PerformanceModel.EnginePerformanceEpoch, PerformanceModel.EnginePerformanceOffset, PerformanceModel.EnginePerformanceTrend);
        }

        /// <summary>
        /// This reads HullModel at call time, so a replacement assigned through the setter takes
        /// effect at once. If the property was set to null, the call throws NullReferenceException.
        /// The propeller and engine getters below behave the same way.
        /// </summary>
        internal double GetHullFactor(DateTime time)
        {
            return HullModel.GetFactorAt(time);
        }

        internal double GetPropellerFactor(DateTime time)
        {
            return PropellerModel.GetFactorAt(time);
        }

        internal double GetEngineFactor(DateTime time)
        {
            return EngineModel.GetFactorAt(time);
        }

        internal PerformanceTrend HullModel
        {
            get
            {
                return hullModel;
            }

            set
            {
                hullModel = value;
            }
        }

        internal PerformanceTrend PropellerModel
        {
            get
            {
                return propellerModel;
            }

            set
            {
                propellerModel = value;
            }
        }

        internal PerformanceTrend EngineModel
        {
            get
            {
                return engineModel;
            }

            set
            {
                engineModel = value;
            }
        }

        internal class PerformanceTrend
        {
            /// <summary>
            /// These fields are readonly, so a trend cannot change after it is built. To alter a
            /// curve, assign a new PerformanceTrend through the owning property.
            /// </summary>
            private readonly DateTime epoch;
            private readonly double offset, trend;

            internal PerformanceTrend(DateTime Epoch, double Offset, double Trend)
            {
                epoch = Epoch;
                offset = Offset;
                trend = Trend;
            }

            internal double GetFactorAt(DateTime time)
            {
                // TotalDays keeps fractions of a day, and times before the epoch give a negative
                // span that extrapolates backward. For example, with offset 1.0 and trend 0.0005,
                // a time 200 days after the epoch gives 1.0 + 200 × 0.0005 = 1.1. DateTime
                // subtraction compares ticks and ignores Kind, so mixing UTC and local times
                // shifts the result by the zone offset.
                return offset + (time - epoch).TotalDays * trend;
            }
        }
    }
}
