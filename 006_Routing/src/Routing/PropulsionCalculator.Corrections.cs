/*
 * Derives the resistance and wake corrections for the propulsion model from stored sample points,
 * and weights them for the requested conditions. It also checks inputs, resolves nullable
 * defaults, smooths data with a median filter and fits lines by least squares. UpdateCorrections
 * first makes one pass over FS.Samples. For each sample and each propeller in every train, it
 * finds the delivered thrust from power alone or from power plus a given shaft speed. It then
 * stores RSWCorr (effective thrust over resistance) and WFTCorr (measured over predicted wake) on
 * the sample. Later calls only reweight the samples for the requested draft, trim and speed, and
 * store the weighted means on FS.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORVETRO.Propulsion;
using LORVETRO.Propulsion.DotNetMatrix;

namespace Routing
{
    internal partial class PropulsionCalculator : IVesselModel
    {
        /// <summary>
        /// Updates the wake and thrust corrections for the given conditions
        /// </summary>
        /// <param name="draft">Draft</param>
        /// <param name="trim">Trim</param>
        /// <param name="speed">Speed</param>
        private void UpdateCorrections(double draft, double trim, double speed)
        {
            // With no samples, FS.RSWCorr and FS.WFTCorr keep whatever values they already hold.
            if (FS.Samples == null)
            {
                return;
            } // demand based prediction

            // These tests pass only on exact equality, because double.Epsilon is the smallest
            // positive double. A call that repeats the previous draft, trim and speed keeps the
            // stored corrections and skips the reweighting.
            if (Math.Abs(FS.Draught - draft) < double.Epsilon && Math.Abs(FS.Trim - trim) < double.Epsilon && Math.Abs(FS.Velocity - speed) < double.Epsilon)
            {
                return;
            } // same result

            // The last conditions are stored in the FS fields before anything else. Draft is kept
            // in FS.Draught.
            FS.Draught = draft;
            FS.Trim = trim;
            FS.Velocity = speed;

            // Each sample's corrections depend only on that sample's own conditions, not on the
            // requested ones. They are therefore computed once and flagged, and later calls go
            // straight to the weighting step.
            if (!FS.ParametersCalculated)
            {
                // Counts propellers across all trains, and each propeller takes an equal share of
                // the sample power. For example, two trains with one propeller each give 2, so
                // each propeller gets half the power.
                var perShaftFactor = PP.PropulsionTrains.SelectMany(train => train.Propeller).Count();

                foreach (WeightedInterpolator.SamplePoint polar in FS.Samples)
                {
                    double totalRSWCorr = 0.0;
                    double totalWFTCorr = 0.0;

                    foreach (PropellerModel propeller in PP.PropulsionTrains.SelectMany(train => train.Propeller))
                    {
                        // A PreDrop value on the sample overrides the propeller's own pitch over
                        // diameter. For example, pitch 4.2 on diameter 6 gives 0.7.
                        double pdr = (polar.PreDrop != null) ? (double)polar.PreDrop : (propeller.Pitch / propeller.Diameter);

                        double wt = ComputeWakeFraction(polar.Draught, polar.TRIM, polar.Velocity, polar.TEWA, propeller.Diameter, 0.0, true, false, true);
                        double etaR = ComputeEfficiency(polar.Draught, polar.TRIM, polar.Velocity, pdr, propeller.ExpandedBladeAreaRatio, true);

                        double thrust;
                        // Without a shaft speed, thrust follows from power and the advance speed
                        // implied by the predicted wake. In this branch the propeller adds nothing
                        // to the wake ratio sum.
                        if (polar.NominalValue == null)
                        {
                            double va = polar.Velocity * (1.0 - wt);
                            // Gives the power per propeller after shaft losses and relative
                            // rotative efficiency. For example, Pressure 10000 over 2 propellers,
                            // with ShaftingEfficiency 0.98 and etaR 1.0, gives 4900.
                            double pt = polar.Pressure / perShaftFactor * ShaftingEfficiency * etaR;

                            thrust = propeller.ComputeThrustAtPower(va, pt, pdr, SeawaterDensity, 0.0);
                        }
                        else
                        {
                            // user has given prediction (typically sea trail) at n

                            double pt = polar.Pressure / perShaftFactor * ShaftingEfficiency * etaR; // shaft power * shaft eff * behind condition
                            // NominalValue is taken as revolutions per minute and converted to
                            // revolutions per second, so 120 becomes 2.
                            double rps = (double)polar.NominalValue / 60.0;

                            // Torque comes from P = 2πnQ, so 4900 at 2 revolutions per second
                            // gives about 390.
                            double torque = pt / (2.0 * Math.PI * rps);
                            // KQ = Q/(ρ n² D⁵) is the dimensionless torque that SolveAdvanceRatio
                            // turns into the advance ratio J for this pitch ratio.
                            double kq = torque / (SeawaterDensity * PowerFunctions.Square(rps) * PowerFunctions.Fifth(propeller.Diameter));

                            double j = propeller.SolveAdvanceRatio(pdr, kq, 0.0, 0.0, 0.0);

                            // Thrust is read from the thrust coefficient at that J, using T = KT ρ
                            // n² D⁴.
                            thrust = propeller.GetThrustCoefficient(pdr, j, 0.0) * SeawaterDensity * PowerFunctions.Square(rps) * PowerFunctions.Fourth(propeller.Diameter);

                            // The measured wake compares the advance speed J·D·n with the ship
                            // speed, w = 1 − J D n / V. For example, J 0.5, D 6, 120 rpm and V 8
                            // give 1 − 6/8 = 0.25. Against a predicted wt of 0.2, the ratio added
                            // is 1.25.
                            double wake = 1.0 - j * propeller.Diameter * (double)polar.NominalValue / (60.0 * polar.Velocity);
                            totalWFTCorr += wake / wt;
                        }

                        // Thrust deduction turns thrust into effective thrust T(1 − t). The sum
                        // over all propellers is what RSWCorr compares with the total resistance.
                        double thrustDeduction = ApplyMarginCorrection(polar.Draught, polar.Velocity, propeller.Diameter, true);
                        totalRSWCorr += thrust * (1.0 - thrustDeduction);
                    }

                    // Averages the wake ratios over all propellers. For samples without a shaft
                    // speed the sum stays zero, so WFTCorr is 0; those samples are left out of the
                    // wake weighting below.
                    polar.WFTCorr = totalWFTCorr / perShaftFactor;

                    var resistance = ComputeResistance(polar.Draught, polar.TRIM, polar.Velocity, polar.TEWA, 0.0, true, false);
                    // A value above 1 means the sample's propulsion yields more effective thrust
                    // than the modelled resistance at the sample's own conditions.
                    polar.RSWCorr = (totalRSWCorr / resistance);
                }

                FS.ParametersCalculated = true;
            }

            // Gives every sample a weight for the requested conditions using distanceExponent; the
            // loops below read that weight as InverseDistanceSquared.
            FS.ComputeWeights(draft, trim, speed, distanceExponent);

            int count = 0;
            double total;
            double temp;

            var corrections = FS.Samples;

            total = 0.0;
            temp = 0.0;
            // Takes a weighted mean over every sample. For example, RSWCorr 1.1 at weight 3 and
            // 0.9 at weight 1 give (3.3 + 0.9) / 4 = 1.05.
            foreach (WeightedInterpolator.SamplePoint i in corrections)
            {
                total += i.RSWCorr * i.InverseDistanceSquared;
                temp += i.InverseDistanceSquared;
                count++;
            }

            // The neutral value 1.0 is used whenever the weighted sum is not positive.
            FS.RSWCorr = total > 0.0 ? (total / temp) : 1.0;

            count = 0;
            total = 0.0;
            temp = 0.0;
            // Only samples with a shaft speed carry a wake ratio, so only they enter this mean. If
            // there are none, WFTCorr falls back to 1.0.
            foreach (WeightedInterpolator.SamplePoint i in FS.Samples.Where(i => i.NominalValue != null))
            {
                total += i.WFTCorr * i.InverseDistanceSquared;
                temp += i.InverseDistanceSquared;
                count++;
            }

            FS.WFTCorr = total > 0.0 ? (total / temp) : 1.0;
        }

        /// <summary>
        /// Median smoothing over a moving window
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="window"></param>
        public static void MedianSmooth(double[] x, double[] y, int window)
        {
            // The buffer is sized from the requested window before an even window is reduced, so
            // it always holds the odd window used below.
            double[] buffer = new double[window];
            // An even window drops by one so the median is a single middle element; for example, 4
            // becomes 3.
            if (window % 2 == 0)
            {
                window--;
            }

            // This is the half-width on each side of the centre, so window 3 gives 1.
            int half = (window - 1) / 2;
            // y is written at every index of x, so y must be at least as long as x.
            for (int i = 0; i < x.Length; i++)
            {
                // Windows that end up below 3 (from a request of 1, 2 or 0) copy x to y unchanged.
                if (window >= 3)
                {
                    for (int j = 0; j < window; j++)
                    {
                        // Indices past either end are clamped, so the edges repeat the end values.
                        // For x = [1, 9, 2, 3] and window 3, y[0] is the median of [1, 1, 9],
                        // which is 1, and y[1] is the median of [1, 9, 2], which is 2.
                        int index = j + i - half;
                        index = Math.Max(index, 0);
                        index = Math.Min(index, x.Length - 1);
                        buffer[j] = x[index];
                    }

                    Array.Sort(buffer, 0, window);
                    y[i] = buffer[half];
                }
                else
                {
                    y[i] = x[i];
                }
            }
        }

        /// <summary>
        /// Linear curve fitting using minimum least squares method
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public static void ApplyLinearFit(double[] x, double[] y, double[] z)
        {
            double a, b;

            // FitLinear returns the slope first and the intercept second, so a is the slope and b
            // the intercept. Arrays of different lengths give NaN for both, and z is then filled
            // with NaN.
            FitLinear(x, y, out a, out b);

            // z must be at least as long as x, since every index of x is written.
            for (int i = 0; i < x.Length; i++)
                z[i] = a * x[i] + b;
        }

        // Linear least square fitting
        // A[m][2] * X[2] = B[m]
        public static void FitLinear(double[] x, double[] y, out double k, out double l)
        {
            // When the lengths differ, both outputs are NaN and no fit is attempted.
            if (x.Length != y.Length)
            {
                l = Double.NaN;
                k = Double.NaN;
                return;
            }

            double s0 = 0.0, s1 = 0.0, s2 = 0.0, s3 = 0.0, s4 = 0.0;
            int i;
            // Builds the sums for the normal equations: s4 = Σy, s3 = Σxy, s2 = Σx and s1 = Σx².
            for (i = 0; i < x.Length; i++)
            {
                s4 += y[i];
                s3 += x[i] * y[i];
                s2 += x[i];
                s1 += x[i] * x[i];
            }
            double n = x.Length;
            double s21 = s2;

            // Sets up the normal equations [[n, Σx], [Σx, Σx²]] · [intercept, slope] = [Σy, Σxy].
            // For x = [0, 1, 2] and y = [1, 3, 5], 3l + 3k = 9 and 3l + 5k = 13 give slope 2 and
            // intercept 1. If all x are equal, the rows are proportional and no unique line
            // exists.
            GeneralMatrix A = new GeneralMatrix(
                new double[][]{
                            new double[] {n, s2 },
                            new double[] {s21, s1 }
                        }
            );

            using (GeneralMatrix B = new GeneralMatrix(
                new double[][]{
                            new double[] {s4 },
                            new double[] {s3 }
                        }
            ))
            {
                using (GeneralMatrix X = A.Solve(B))
                {
                    // The first row of the solution is the intercept and the second row is the
                    // slope.
                    l = X.Array[0][0];
                    k = X.Array[1][0];
                }
            }
        }

        /// <summary>
        /// Runs its checks in a fixed order and throws PropulsionModuleException at the first
        /// failure. The hull and propeller dimension messages include the values that were read.
        /// </summary>
        internal void ValidateInputs()
        {
            // basic inputs from hull module
            if (Hull.LengthBetweenPerpendiculars <= 0.0 || Hull.Beam <= 0.0 || Hull.MidshipDraft <= 0.0 || Hull.DISPVOLS <= 0.0 || Hull.BulbDraft <= 0.0)
            {
                throw new PropulsionModuleException("The basic hull dimensions are out of bounds. LPP = " + Hull.LengthBetweenPerpendiculars +
                    "; B = " + Hull.Beam + "; TMS = " + Hull.MidshipDraft + "; DISPVOLS = " + Hull.DISPVOLS + "; TMB = " + Hull.BulbDraft);
            }

            // propeller
            string pt = null;
            // This is tri-state: null until the first train is seen, then whether that train had a
            // combinator curve. Every later train must match it.
            bool? foundCombinatorCurve = null;
            if (PP.PropulsionTrains == null || PP.PropulsionTrains.Count == 0)
            {
                throw new PropulsionModuleException("At least one propulsion train must be specified.");
            }

            foreach (PropulsionTrain2 train in PP.PropulsionTrains)
            {
                if (train.DieselEngine == null)
                {
                    throw new PropulsionModuleException("Diesel engine must be specified for each propulsion train.");
                }

                if (foundCombinatorCurve == null)
                {
                    foundCombinatorCurve = train.CombinatorCurve != null;
                }

                if ((train.CombinatorCurve == null && foundCombinatorCurve == true) || (train.CombinatorCurve != null && foundCombinatorCurve == false))
                {
                    throw new PropulsionModuleException("Combinator curve must be specified for all propulsion trains or none.");
                }

                if (train.Propeller == null)
                {
                    throw new PropulsionModuleException("Propeller must be specified for each propulsion train.");
                }

                foreach (PropellerModel prop in train.Propeller)
                {
                    if (prop.NumberOfBlades <= 0 || prop.ExpandedBladeAreaRatio <= 0 || prop.Pitch <= 0 || prop.Diameter <= 0)
                    {
                        throw new PropulsionModuleException("The basic propeller dimensions are out of bounds. NumberOfBlades = " + prop.NumberOfBlades +
                            "; ExpandedBladeAreaRatio = " + prop.ExpandedBladeAreaRatio + "; Pitch = " + prop.Pitch + "; Diameter = " + prop.Diameter);
                    }

                    // The type of the first propeller across all trains becomes the reference, and
                    // any propeller of another type in any train is rejected.
                    if (pt == null)
                    {
                        pt = prop.PropellerType;
                    }

                    if (pt != prop.PropellerType)
                    {
                        throw new PropulsionModuleException("Mixed propeller types are not supported.");
                    }
                    
                    // A propeller of the default type may not be in a train that has a combinator
                    // curve.
                    if (prop.PropellerType == PropellerModel.DefaultPropellerType && train.CombinatorCurve != null)
                    {
                        throw new PropulsionModuleException("Combinator curve not supported for fixed pitch propeller.");
                    }
                }
            }

            // wind resistance
            if (Wind.WindCoeff == null)
            {
                throw new PropulsionModuleException("Wind coefficient must be specified.");
            }
        }

        /// <summary>
        /// get parameter that cannot be zero 
        /// </summary>
        internal static double RequireNonZero(double? fcMult)
        {
            // |v| < double.Epsilon holds only for +0 and −0, so null and exact zero are rejected
            // while any nonzero value passes.
            if (!fcMult.HasValue || Math.Abs(fcMult.Value) < double.Epsilon)
            {
                throw new PropulsionModuleException("Parameters cannot be zero.");
            }
            return fcMult.Value;
        }

        /// <summary>
        /// Null becomes 0.
        /// </summary>
        internal double ValueOrZero(double? fcMult)
        {
            return fcMult.GetValueOrDefault();
        }

        internal double ValueOrOne(double? fcMult)
        {
            // Null becomes 1.0, and an explicit zero is kept.
            return fcMult ?? 1.0;
        }

        /// <summary>
        /// Zero is tested before infinity, so null or zero gets the zero message and either
        /// infinity gets the second message.
        /// </summary>
        internal double RequireFiniteNonZero(double? fcMult)
        {
            if (!fcMult.HasValue || Math.Abs(fcMult.Value) < double.Epsilon)
            {
                throw new PropulsionModuleException("Parameters cannot be zero.");
            }

            if (double.IsInfinity(fcMult.Value))
            {
                throw new PropulsionModuleException("Parameters cannot be infinite.");
            }

            return fcMult.Value;
        }
        
        /// <summary>
        /// The first positive argument wins, in the order power, fuel consumption, rpm, index.
        /// Null, zero and negative values count as absent, and if none is positive the method
        /// throws.
        /// </summary>
        internal double ResolvePower(double? power, double? fuelConsumption, double? rpm, double? index)
        {
            if (power != null && power > 0.0)
            {
                return power.Value;
            }

            if (fuelConsumption != null && fuelConsumption > 0.0)
            {
                // fuelConsumption is divided by 3600 before it is passed on, a per-hour to per-second
                // conversion.
                return SolveSpeedForPower(fuelConsumption.Value / 3600.0);
            }

            if (rpm != null && rpm > 0.0)
            {
                return CalculateDieselPower(rpm.Value);
            }

            if (index != null && index > 0.0)
            {
                return CalculateFuelRate(index.Value);
            }

            throw new PropulsionModuleException("Fuel Consumption must be specified.");
        }

        /// <summary>
        /// Applies the same test as RequireNonZero but with a message about coefficients.
        /// </summary>
        internal double RequireNonZeroChecked(double? fcMult)
        {
            if (!fcMult.HasValue || Math.Abs(fcMult.Value) < double.Epsilon)
            {
                throw new PropulsionModuleException("Coefficients cannot be zero.");
            }
            return fcMult.Value;
        }

        internal double ValueOrHundred(double? fcMult)
        {
            return fcMult ?? 100.0;
        }

        internal double ValueOrFifteen(double? fcMult)
        {
            return fcMult ?? 15.0;
        }

        internal double ValueOrFifteenFallback(double? fcMult)
        {
            return fcMult ?? 15.0;
        }

        /// <summary>
        /// Unlike ValueOrOne, an explicit zero is also replaced: 0 gives 1.0, and 2.5 stays 2.5.
        /// </summary>
        internal double ValueOrOneIfZero(double? fcMult)
        {
            if (!fcMult.HasValue || Math.Abs(fcMult.Value) < double.Epsilon)
            {
                return 1.0;
            }

            return fcMult.Value;
        }

        /// <summary>
        /// The caller supplies the value returned for null.
        /// </summary>
        internal double ValueOrGiven(double? fcMult, double defRho)
        {
            return fcMult ?? defRho;
        }

        internal int IntValueOrZero(int? nSpeeds)
        {
            return nSpeeds ?? 0;
        }

        internal int IntValueOrZeroAlt(int? nSpeeds)
        {
            return nSpeeds ?? 0;
        }

        internal double ValueOrGivenFallback(double? fcMult, double defValue)
        {
            return fcMult ?? defValue;
        }

        internal double ValueOrZeroDouble(double? fcMult)
        {
            return fcMult.GetValueOrDefault();
        }

        internal double ValueOrThousand(double? fcMult)
        {
            return fcMult ?? 1000.0;
        }

        internal double ValueOrZeroPlain(double? fcMult)
        {
            return fcMult.GetValueOrDefault();
        }

        internal double ValueOrZeroSimple(double? fcMult)
        {
            return fcMult.GetValueOrDefault();
        }

        /// <summary>
        /// Holds conditions and wake data as settable properties. RswArraySize defaults to 1000,
        /// but the class never allocates RelativeSpeedWake, so the array's length is not tied to
        /// that size.
        /// </summary>
        internal class CoefficientSet
        {
            private double draught;
            private double trim;
            private double waterTemperature;
            private double frictionFouling;
            private bool mtCorrection;
            private bool flowStateCorrection;
            private double speedStep;
            private double[] relativeSpeedWake;
            private int relativeSpeedWakeSize = 1000;

            public double Draught { get { return draught; } set { draught = value; } }
            public double TRIM { get { return trim; } set { trim = value; } }
            public double TEWA { get { return waterTemperature; } set { waterTemperature = value; } }
            public double CF_Fouling { get { return frictionFouling; } set { frictionFouling = value; } }
            public bool MTCorr { get { return mtCorrection; } set { mtCorrection = value; } }
            public bool FSCorr { get { return flowStateCorrection; } set { flowStateCorrection = value; } }
            public double SpeedStep { get { return speedStep; } set { speedStep = value; } }
            public double[] RelativeSpeedWake { get { return relativeSpeedWake; } set { relativeSpeedWake = value; } }
            public int RswArraySize { get { return relativeSpeedWakeSize; } set { relativeSpeedWakeSize = value; } }
        }

        /// <summary>
        /// NSpeeds defaults to 1000 and PdrCount to 100. The class neither allocates ETAR nor
        /// checks its dimensions against those counts.
        /// </summary>
        internal class CachedResult
        {
            private double draught;
            private double trim;
            private double advanceCoefficient;
            private bool mtCorrection;
            private double speedStep;
            private double pdrStep;
            private double minPdr;
            private double[,] relativeRotativeEfficiency;
            private int speedCount = 1000;
            private int pdrCount = 100;

            public double Draught { get { return draught; } set { draught = value; } }
            public double Trim { get { return trim; } set { trim = value; } }
            public double AdvanceCoefficient { get { return advanceCoefficient; } set { advanceCoefficient = value; } }
            public bool MTCorr { get { return mtCorrection; } set { mtCorrection = value; } }
            public double SpeedStep { get { return speedStep; } set { speedStep = value; } }
            public int NSpeeds { get { return speedCount; } set { speedCount = value; } }
            public double PdrStep { get { return pdrStep; } set { pdrStep = value; } }
            public double MinPdr { get { return minPdr; } set { minPdr = value; } }
            public int PdrCount { get { return pdrCount; } set { pdrCount = value; } }
            public double[,] ETAR { get { return relativeRotativeEfficiency; } set { relativeRotativeEfficiency = value; } }
        }

        internal partial class CorrectionInput
        {
            private double draught;
            private double trim;
            private double tewaValue;
            private double dpValue;
            private double cfFoulingValue;
            private bool mtCorrValue;
            private bool flowStateCorrection;
            private double speedStep;
            private double[] relativeSpeedWake;
            /// <summary>
            /// The size defaults to 1000, as in CoefficientSet, and is independent of any array
            /// stored in relativeSpeedWake.
            /// </summary>
            private int relativeSpeedWakeSize = 1000;

            public double Draught { get { return draught; } set { draught = value; } }
            public double TRIM { get { return trim; } set { trim = value; } }
        }
    }
}
