/*
 * Computes hull resistance, wake fraction, relative rotative efficiency and averaged propeller
 * coefficients, and keeps the first three in speed tables. The cachingSuspended flag chooses the
 * route. When it is true, ComputeResistance, ComputeWakeFraction and ComputeEfficiency answer from
 * InterpolateResistance, InterpolateWake and InterpolateEfficiency, which rebuild their table when
 * the stored conditions differ. Each Initialize method sets the flag false while it fills its
 * table, so the Compute calls inside evaluate the model directly, and then restores the old value.
 * Tables run from zero to twice the speed SolveSpeedFromPower returns for TotalMcr.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal partial class PropulsionCalculator : IVesselModel
    {
        /// <summary>
        /// Returns the average advance ratio of all propellers and sums up the thrust they produce.
        /// </summary>
        public double CalculateAverageAdvanceRatio(double T, double Trim, double U, double R, double? pitchPercent, double TEWA, double thrustParameter, double CF_Fouling, bool MTCorr, bool FSCorr, out double totalThrust)
        {
            totalThrust = 0;
            // A null pitchPercent means 100, so the pitch ratio stays propeller.Pitch /
            // propeller.Diameter unscaled.
            double pitchFactor = pitchPercent ?? 100;
            double sum = 0;
            int n = 0;
            foreach (var propeller in PP.PropulsionTrains.SelectMany(DelegateCache.Instance.SelectPropellersForSpeed))
            {
                // The propeller's own diameter is passed as DP, so each propeller gets its own
                // wake value.
                double wake = ComputeWakeFraction(T, Trim, U, TEWA, propeller.Diameter, CF_Fouling, MTCorr, FSCorr, true);
                double advance = propeller.ComputeRpmFromSpeed(U, R, wake);
                double pitch = propeller.Pitch / propeller.Diameter * pitchFactor / 100;
                // Thrust follows KT·ρ·n²·D⁴ with n = R / 60. For example, KT 0.2, ρ 1025, R 120 (n
                // = 2) and D 5 give 0.2·1025·4·625 = 512500.
                double thrust = propeller.GetThrustCoefficient(pitch, advance, thrustParameter) * SeawaterDensity * PowerFunctions.Square(R / 60) * PowerFunctions.Fourth(propeller.Diameter);
                totalThrust += thrust;
                sum += advance;
                n++;
            }
            // With no selected propellers n stays 0 and the double division yields NaN. Otherwise
            // the values are averaged plainly, so advance values 0.6 and 0.7 give 0.65.
            return sum / n;
        }

        /// <summary>
        /// Returns the average torque coefficient of all propellers at the given advance ratio.
        /// </summary>
        public double GetAverageTorqueCoefficient(double advanceRatio)
        {
            // One context carries the advance ratio into every per-propeller torque evaluation in
            // the pipeline below.
            var context = new ResistanceContext { AdvanceRatio = advanceRatio };
            double sum = 0;
            int n = 0;
            foreach (var value in PP.PropulsionTrains
                .SelectMany(DelegateCache.Instance.SelectPropellersForRevs)
                .Select(DelegateCache.Instance.PairWithPitchRatio)
                .Select(context.ComputeTorqueCoefficient))
            {
                sum += value;
                n++;
            }
            // An empty propeller selection gives 0/0, which is NaN.
            return sum / n;
        }

        /// <summary>
        /// Returns the average thrust coefficient of all propellers at the given advance ratio.
        /// </summary>
        public double GetAverageThrustCoefficient(double advanceRatio)
        {
            // One context carries the advance ratio into every per-propeller thrust evaluation in
            // the pipeline below.
            var context = new EfficiencyContext { AdvanceRatio = advanceRatio };
            double sum = 0;
            int n = 0;
            foreach (var value in PP.PropulsionTrains
                .SelectMany(DelegateCache.Instance.SelectPropellersForDiameter)
                .Select(DelegateCache.Instance.PairWithPitchRatioForThrust)
                .Select(context.ComputeThrustCoefficient))
            {
                sum += value;
                n++;
            }
            // An empty propeller selection gives 0/0, which is NaN.
            return sum / n;
        }

        /// <summary>
        /// Refills coefficientSet with resistance at evenly spaced speeds. The conditions are
        /// stored first so that InterpolateResistance can compare them on its next call.
        /// </summary>
        private void InitializeCacheResistance(double T, double Trim, double TEWA, double CF_Fouling, bool MTCorr, bool FSCorr)
        {
            var oldActive = cachingSuspended;
            // With the flag false, the ComputeResistance calls below evaluate the model instead of
            // reading the table that is being built.
            cachingSuspended = false;
            var cache = coefficientSet;
            cache.Draught = T;
            cache.TRIM = Trim;
            cache.TEWA = TEWA;
            cache.CF_Fouling = CF_Fouling;
            cache.MTCorr = MTCorr;
            cache.FSCorr = FSCorr;

            double maxSpeed = SolveSpeedFromPower(T, Trim, 1, TotalMcr, null, TEWA, 15, 1, 0, 0, null, 0, 0, null, 0, 0, null, null, 10000, 0, 0, null);
            // If the solved speed is 15 and RswArraySize is 101, doubling gives 30 and the step is
            // 30/100 = 0.3.
            maxSpeed *= 2;
            cache.SpeedStep = maxSpeed / (cache.RswArraySize - 1);

            cache.RelativeSpeedWake = new double[cache.RswArraySize];
            for (int i = 0; i < cache.RelativeSpeedWake.Length; i++)
            {
                double Rsw = ComputeResistance(T, Trim, cache.SpeedStep * i, TEWA, CF_Fouling, MTCorr, FSCorr);
                cache.RelativeSpeedWake[i] = Rsw;
            }

            // Restoring the saved flag leaves the caller's routing as it was.
            cachingSuspended = oldActive;
        }

        /// <summary>
        /// Returns the resistance interpolated from the cache, rebuilding the cache when the conditions change.
        /// </summary>
        public double InterpolateResistance(double T, double Trim, double U, double TEWA, double CF_Fouling, bool MTCorr, bool FSCorr)
        {
            var cache = coefficientSet;
            // Draught and trim within 0.001 of the stored values reuse the table, so T 10.0004
            // against a stored 10.0 causes no rebuild. TEWA and fouling use SmallTolerance and
            // FoulingTolerance, and any change in either flag forces a rebuild.
            if (Math.Abs(cache.Draught - T) > 0.001
                || Math.Abs(cache.TRIM - Trim) > 0.001
                || Math.Abs(cache.TEWA - TEWA) > SmallTolerance
                || Math.Abs(cache.CF_Fouling - CF_Fouling) > FoulingTolerance
                || cache.MTCorr != MTCorr
                || cache.FSCorr != FSCorr)
            {
                InitializeCacheResistance(T, Trim, TEWA, CF_Fouling, MTCorr, FSCorr);
            }

            // Clamping lower to the range 0 to RswArraySize − 2 keeps upper inside the array.
            // Negative speeds use the first segment, and speeds beyond the table use the last two
            // points. With SpeedStep 0.3 and U 1.0, lower is 3 and the lookup runs between speeds
            // 0.9 and 1.2.
            int lower = (int)Math.Floor(U / cache.SpeedStep);
            if (lower < 0) lower = 0;
            if (lower > cache.RswArraySize - 2) lower = cache.RswArraySize - 2;
            int upper = lower + 1;
            return Interpolation.Interpolate(cache.SpeedStep * lower, cache.SpeedStep * upper, U, cache.RelativeSpeedWake[lower], cache.RelativeSpeedWake[upper]);
        }

        /// <summary>
        /// Calculates the resistance of the ship including the friction part.
        /// </summary>
        public double ComputeResistance(double T, double Trim, double U, double TEWA, double CF_Fouling, bool MTCorr, bool FSCorr)
        {
            // When cachingSuspended is true the value comes from the speed table rather than the
            // hull model.
            if (cachingSuspended)
                return InterpolateResistance(T, Trim, U, TEWA, CF_Fouling, MTCorr, FSCorr);

            // Model-test data replaces the hull estimate only when MTCorr is set and MT.Points is
            // present.
            double resistance = MT.Points == null || !MTCorr
                ? Hull.GetTotalResistance(T, Trim, U, TEWA, SeawaterDensity, MT.Pressure)
                : MT.Interpolate(T, Trim, U, TEWA, SeawaterDensity);

            if (FSCorr && FS.Samples != null)
            {
                // UpdateCorrections is given this draught, trim and speed before FS.RSWCorr is
                // read.
                UpdateCorrections(T, Trim, U);
                resistance *= FS.RSWCorr;
            }

            // The added term scales with U², the wetted surface and the sum of roughness allowance
            // and CF_Fouling. It is added after the FS factor, so that factor multiplies only the
            // base resistance.
            return resistance + 512.94 * U * U * Hull.GetWettedSurface(T) * (Hull.GetRoughnessAllowance(T) + CF_Fouling);
        }

        /// <summary>
        /// Returns the added resistance in shallow water.
        /// </summary>
        public double ComputeSquatEffect(double T, double Trim, double unused, double U, double TEWA, double Depth)
        {
            double T0 = 0.0;
            double T1 = U;
            double Err = T1 - T0;
            double err = double.MaxValue;

            // The ratio T·Beam·midship coefficient / Depth² must exceed 0.05, and the draught must
            // be below the depth. Otherwise no added resistance is returned.
            if (T * Hull.Beam * Hull.GetMidshipCoefficient(T) / (Depth * Depth) <= 0.05 || T >= Depth)
                return 0;

            // Fixed-point iteration for an effective speed T1 = U + deltaSpeed(T0), starting from
            // T0 = 0 and T1 = U. It stops once the step T1 − T0 is 0.01 or less, becomes negative,
            // or fails to shrink against the previous step.
            while (Err > 0.01 && Err < err)
            {
                T0 = T1;
                double deltaSpeed = T0 * (0.1242 * (T * Hull.Beam * Hull.GetMidshipCoefficient(T) / (Depth * Depth) - 0.05) + 1 - Math.Sqrt(Math.Tanh(Gravity * Depth / (T0 * T0))));
                T1 = U + deltaSpeed;
                err = Err;
                Err = T1 - T0;
            }

            // Both resistances use zero fouling and request both corrections, so the difference
            // comes only from the change in speed.
            double RSW = ComputeResistance(T, Trim, T1, TEWA, 0, true, true);
            double RSW_OG = ComputeResistance(T, Trim, U, TEWA, 0, true, true);

            double res = RSW - RSW_OG;
            // A NaN difference is reported as no added resistance.
            if (double.IsNaN(res))
                res = 0;
            return res;
        }

        /// <summary>
        /// Returns (1 − correction) / (1 − w), where w is the ComputeWakeFraction result with both
        /// corrections forced on and DP as the diameter. MTCorr reaches only ApplyMarginCorrection.
        /// For example, correction 0.2 and w 0.3 give 0.8/0.7 ≈ 1.143.
        /// </summary>
        public double ComputeEfficiencyRatio(double T, double Trim, double U, double TEWA, double DP, double CF_Fouling, bool MTCorr)
        {
            double wake = ComputeWakeFraction(T, Trim, U, TEWA, DP, CF_Fouling, true, true, true);
            double correction = ApplyMarginCorrection(T, U, DP, MTCorr);
            return (1 - correction) / (1 - wake);
        }

        /// <summary>
        /// Returns the relative rotative efficiency.
        /// </summary>
        public double ComputeEfficiency(double T, double Trim, double U, double pdr, double bladeAreaRatio, bool MTCorr)
        {
            if (cachingSuspended)
                return InterpolateEfficiency(T, Trim, U, pdr, bladeAreaRatio, MTCorr);

            double etar = Hull.GetRelativeRotativeEfficiency(T, pdr, bladeAreaRatio);
            if (MTCorr && MT.Points != null)
            {
                // The hull estimate travels in the closure as the default that MT.InterpolateField
                // works with.
                var closure = new EtarOrDefault { EtarDefault = etar };
                etar = MT.InterpolateField(closure.GetEtar, T, Trim, U);
            }
            return etar;
        }

        /// <summary>
        /// Bilinear lookup in the table for this blade-area ratio. It first interpolates across
        /// pitch ratio on the two bracketing speed rows, then across speed.
        /// </summary>
        private double InterpolateEfficiency(double T, double Trim, double U, double pdr, double bladeAreaRatio, bool MTCorr)
        {
            // One table is kept per blade-area ratio and rebuilt when draught, trim or MTCorr
            // change.
            if (!bladeAreaRatioCache.ContainsKey(bladeAreaRatio)
                || Math.Abs(T - bladeAreaRatioCache[bladeAreaRatio].Draught) > 0.001
                || Math.Abs(Trim - bladeAreaRatioCache[bladeAreaRatio].Trim) > 0.001
                || MTCorr != bladeAreaRatioCache[bladeAreaRatio].MTCorr)
            {
                InitializeCacheConsumptionRatio(T, Trim, bladeAreaRatio, MTCorr);
            }

            var cache = bladeAreaRatioCache[bladeAreaRatio];
            // The speed index is clamped like the resistance lookup, so out-of-range speeds use an
            // end segment.
            int s0 = (int)Math.Floor(U / cache.SpeedStep);
            if (s0 < 0) s0 = 0;
            if (s0 > cache.NSpeeds - 2) s0 = cache.NSpeeds - 2;
            int s1 = s0 + 1;

            double low = cache.ETAR[s0, 0];
            double high = cache.ETAR[s1, 0];
            // With a single pitch-ratio column, pdr is ignored and only column 0 is used.
            if (cache.PdrCount > 1)
            {
                // With MinPdr 0.8, PdrStep 0.1 and pdr 1.03, p0 is 2 and the interpolation runs
                // between pitch ratios 1.0 and 1.1.
                int p0 = (int)Math.Floor((pdr - cache.MinPdr) / cache.PdrStep);
                if (p0 < 0) p0 = 0;
                if (p0 > cache.PdrCount - 2) p0 = cache.PdrCount - 2;
                int p1 = p0 + 1;
                double pdr0 = p0 * cache.PdrStep + cache.MinPdr;
                double pdr1 = p1 * cache.PdrStep + cache.MinPdr;
                low = Interpolation.Interpolate(pdr0, pdr1, pdr, cache.ETAR[s0, p0], cache.ETAR[s0, p1]);
                high = Interpolation.Interpolate(pdr0, pdr1, pdr, cache.ETAR[s1, p0], cache.ETAR[s1, p1]);
            }
            return Interpolation.Interpolate(cache.SpeedStep * s0, cache.SpeedStep * s1, U, low, high);
        }

        /// <summary>
        /// Builds the speed × pitch-ratio table of relative rotative efficiency for one blade-area
        /// ratio, adding the dictionary entry on first use.
        /// </summary>
        private void InitializeCacheConsumptionRatio(double T, double Trim, double bladeAreaRatio, bool MTCorr)
        {
            var builder = new EfficiencyBuilder();
            if (!bladeAreaRatioCache.ContainsKey(bladeAreaRatio))
            {
                bladeAreaRatioCache.Add(bladeAreaRatio, new CachedResult());
            }

            bool oldActive = cachingSuspended;
            // With the flag false, the ComputeEfficiency calls that fill the grid evaluate the
            // model directly instead of reading this table.
            cachingSuspended = false;

            var cache = bladeAreaRatioCache[bladeAreaRatio];
            cache.Draught = T;
            cache.Trim = Trim;
            cache.MTCorr = MTCorr;

            // The speed range follows the same doubling rule as the other tables.
            double maxSpeed = SolveSpeedFromPower(T, Trim, 10, TotalMcr, null, 25, 15, 1, 0, 0, null, 0, 0, null, 0, 0, null, null, 10000, 0, 0, null);
            maxSpeed *= 2;
            cache.SpeedStep = maxSpeed / (cache.NSpeeds - 1);

            var minPdr = double.MaxValue;
            var maxPdr = double.MinValue;
            var count = 0;

            // Pitch ratios are recorded in ExcludedValues as they pass the IsNotExcluded filter.
            // Because Where runs lazily, each check happens after the earlier values have been
            // added.
            builder.ExcludedValues = new List<double>();
            foreach (var prop in PP.PropulsionTrains)
            {
                foreach (var eta in prop.Propeller.Select(DelegateCache.Instance.ComputePitchRatio).Where(builder.IsNotExcluded))
                {
                    if (eta < minPdr) minPdr = eta;
                    if (eta > maxPdr) maxPdr = eta;
                    builder.ExcludedValues.Add(eta);
                }

                // Combinator curve entries widen the pitch-ratio range and are counted for the
                // column decision below.
                if (prop.CombinatorCurve != null)
                    foreach (var c in prop.CombinatorCurve.Entries)
                    {
                        ++count;
                        if (c.PDR < minPdr) minPdr = c.PDR;
                        if (c.PDR > maxPdr) maxPdr = c.PDR;
                    }
            }

            // One column is used only when there is at most one combinator entry and exactly one
            // pitch ratio was recorded. Otherwise DefaultPercent columns span minPdr to maxPdr, so
            // 0.8 to 1.2 over 5 columns gives a step of 0.1.
            if (count <= 1 && builder.ExcludedValues.Count == 1)
            {
                cache.PdrCount = 1;
                cache.PdrStep = 0.0;
            }
            else
            {
                cache.PdrCount = DefaultPercent;
                cache.PdrStep = (maxPdr - minPdr) / (cache.PdrCount - 1);
            }
            cache.MinPdr = minPdr;

            cache.ETAR = new double[cache.NSpeeds, cache.PdrCount];

            for (int s = 0; s < cache.NSpeeds; s++)
            {
                for (var p = 0; p < cache.PdrCount; p++)
                {
                    var val = ComputeEfficiency(T, Trim, cache.SpeedStep * s, cache.PdrStep * p + cache.MinPdr, bladeAreaRatio, MTCorr);
                    cache.ETAR[s, p] = val;
                }
            }

            cachingSuspended = oldActive;
        }

        /// <summary>
        /// Fills wakeCache with ComputeWakeFraction results over the speed range, with the
        /// exception check on. The conditions InterpolateWake compares are stored first.
        /// </summary>
        private void InitializeCacheWakeFraction(double T, double Trim, double TEWA, double DP, double CF_Fouling, bool MTCorr, bool FSCorr)
        {
            var oldActive = cachingSuspended;
            // With the flag false, ComputeWakeFraction evaluates the model directly instead of
            // reading the table being filled.
            cachingSuspended = false;
            var cache = wakeCache;
            cache.Draught = T;
            cache.TRIM = Trim;
            cache.TEWA = TEWA;
            cache.DP = DP;
            cache.CF_Fouling = CF_Fouling;
            cache.MTCorr = MTCorr;
            cache.FSCorr = FSCorr;

            double maxSpeed = SolveSpeedFromPower(T, Trim, 1, TotalMcr, null, TEWA, 15, 1, 0, 0, null, 0, 0, null, 0, 0, null, null, 10000, 0, 0, null);
            maxSpeed *= 2;
            cache.SpeedStep = maxSpeed / (cache.WFTArraySize - 1);

            cache.WFT = new double[cache.WFTArraySize];
            for (int i = 0; i < cache.WFT.Length; i++)
            {
                cache.WFT[i] = ComputeWakeFraction(T, Trim, cache.SpeedStep * i, TEWA, DP, CF_Fouling, MTCorr, FSCorr, true);
            }

            cachingSuspended = oldActive;
        }

        /// <summary>
        /// Returns the wake fraction interpolated from the cache, rebuilding the cache when the conditions change.
        /// </summary>
        public double InterpolateWake(double T, double Trim, double U, double TEWA, double DP, double CF_Fouling, bool MTCorr, bool FSCorr)
        {
            var cache = wakeCache;
            // Comparing against double.Epsilon means any difference in a stored value rebuilds the
            // table, unlike the 0.001 tolerance in the resistance cache.
            if (Math.Abs(cache.Draught - T) > double.Epsilon
                || Math.Abs(cache.TRIM - Trim) > double.Epsilon
                || Math.Abs(cache.TEWA - TEWA) > double.Epsilon
                || Math.Abs(cache.DP - DP) > double.Epsilon
                || Math.Abs(cache.CF_Fouling - CF_Fouling) > double.Epsilon
                || cache.MTCorr != MTCorr
                || cache.FSCorr != FSCorr)
            {
                InitializeCacheWakeFraction(T, Trim, TEWA, DP, CF_Fouling, MTCorr, FSCorr);
            }

            // The index is clamped so that upper stays inside WFT, and speeds outside the table
            // use an end segment.
            int lower = (int)Math.Floor(U / cache.SpeedStep);
            if (lower < 0) lower = 0;
            if (lower > cache.WFTArraySize - 2) lower = cache.WFTArraySize - 2;
            int upper = lower + 1;
            return Interpolation.Interpolate(cache.SpeedStep * lower, cache.SpeedStep * upper, U, cache.WFT[lower], cache.WFT[upper]);
        }

        /// <summary>
        /// Calculates the wake fraction of the ship.
        /// </summary>
        public double ComputeWakeFraction(double T, double Trim, double U, double TEWA, double DP, double CF_Fouling, bool MTCorr, bool FSCorr, bool throwExceptionIfAnswerIsOver1 = true)
        {
            if (cachingSuspended)
                return InterpolateWake(T, Trim, U, TEWA, DP, CF_Fouling, MTCorr, FSCorr);

            double wake;
            double thrust;
            // The hull model yields a wake part and a thrust part. Only the wake part receives the
            // model-test and FS corrections before the two are summed.
            Hull.ComputeWakeAndThrust(T, Trim, U, DP, TEWA, MT.Pressure, CF_Fouling, out wake, out thrust);

            if (MTCorr && MT.Points != null)
            {
                var closure = new WakeClosure { WftDefault = wake };
                wake = MT.InterpolateField(closure.GetWft, T, Trim, U);
            }

            if (FSCorr && FS.Samples != null)
            {
                UpdateCorrections(T, Trim, U);
                wake *= FS.WFTCorr;
            }

            double total = wake + thrust;
            // A sum of 1 or more throws only when the caller asks for it, but a NaN sum always
            // throws.
            if (total >= 1 && throwExceptionIfAnswerIsOver1)
                throw new LORVETRO.Propulsion.PropulsionModuleException(string.Format(ResourceStrings.GetString(396233), total, wake, thrust));
            if (double.IsNaN(total))
                throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(396457));
            return total;
        }

        /// <summary>
        /// Passes the hull's length between perpendiculars to Wave.ComputeMotions. A null duration
        /// becomes 3600 and a null timeStep becomes SmallTolerance.
        /// </summary>
        public void ComputeWaveSpectrum(double draught, double trim, double metacentricHeight, double speed, double waveHeight, double waveDirection, double wavePeriod, double swellHeight, double swellDirection, double swellPeriod, double? duration, double? timeStep, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] statistics)
        {
            statistics = Wave.ComputeMotions(Hull.LengthBetweenPerpendiculars, draught, trim, metacentricHeight, speed, waveHeight, waveDirection, wavePeriod, swellHeight, swellDirection, swellPeriod,
                duration ?? 3600, timeStep ?? SmallTolerance, offsets, default(CumulativeTables.HeadingCase));
        }
    }
}
