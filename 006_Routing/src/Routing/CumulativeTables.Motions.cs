/*
 * Turns loading inputs (draught, trim, kmt, speed) and one or two wave systems into motion
 * statistics, a single-system drift value, a drift force and a damping value read from tabulated
 * coefficients. The three public Calculate wrappers fix a HeadingCase and call the scalar
 * ComputeMotions, which wraps one offset into the array overload. That overload fetches a
 * VesselLoadCase through GetWaveResponse, gets up to four DriftTerms and builds one
 * MotionStatistics per offset. GetWaveResponse and ComputeDriftForce each build a cache from
 * WaveResponseDataPoints on first use and keep it, in outputOptions and dataDictionaryCache.
 * ComputeDamping keeps its last geometry in five fields and, when that changes, ClearCache refills
 * responseTable by calling ComputeShift at every grid node, so the nested table interpolation runs
 * only on refresh.
 */
#pragma warning disable 1591


namespace Routing
{
    using System;

    using System.Collections.Generic;



    public partial class CumulativeTables : IWaveResponseModel
    {
        /// <summary>
        /// Pairs one of two force models with one of two spreading models and asks a
        /// DriftCalculator for the drift of the given spectrum. The two flags choose independently,
        /// so all four combinations are reachable.
        /// </summary>
        internal static double CalculateWaveLoad(double period, double waveDirection, bool useAlternateForceModel, bool useAlternatePhaseModel, VesselLoadCase spectrum)
        {
            // The guard is a plain greater-than test, so a period that is zero, negative or NaN
            // skips all model construction and returns 0.0.
            if (period > 0.0)
            {
                IForceModel forceModel;
                CumulativeTables.IForceModel selectedForceModel;
                // With the flag false a DeltaSpectrum at the given period is used, and with it
                // true an AlternateForceModel. Either one is held as the IForceModel that the
                // calculator takes.
                if (!useAlternateForceModel)
                {
                    forceModel = new CumulativeTables.DeltaSpectrum(period);
                    selectedForceModel = forceModel;
                }
                else
                {
                    forceModel = new CumulativeTables.AlternateForceModel(period);
                    selectedForceModel = forceModel;
                }

                DirectionalSpreading spreading;
                CumulativeTables.DirectionalSpreading selectedSpreading;
                if (!useAlternatePhaseModel)
                {
                    // The spreading models get 180 minus the wave direction, not the direction
                    // itself. A waveDirection of 30 passes 150, and 200 passes -20, because
                    // nothing here wraps the angle into a range.
                    spreading = new CumulativeTables.SingleDirectionSpreading(180.0 - waveDirection);
                    selectedSpreading = spreading;
                }
                else
                {
                    spreading = new CumulativeTables.AlternatePhaseModel(180.0 - waveDirection);
                    selectedSpreading = spreading;
                }

                DirectionalSpreading spreadingModel = selectedSpreading;
                // The calculator is built per call and not kept, so every call redoes the drift
                // computation for the spectrum.
                CumulativeTables.DriftCalculator calculator = new CumulativeTables.DriftCalculator(selectedForceModel, spreadingModel);
                return calculator.ComputeSeaStateDrift(spectrum);
            }

            return 0.0;
        }

        /// <summary>
        /// Runs ComputeMotions with HeadingCase.Low and adds nothing else. CalculateIntermediate
        /// and CalculateFinal differ from it only in the heading case they pass.
        /// </summary>
        public void CalculateInitial(
            double length, 
            double draught, 
            double trim, 
            double kmt, 
            double speed, 
            double primaryWaveHeight, 
            double primaryWaveDirection, 
            double primaryWavePeriod, 
            double secondaryWaveHeight, 
            double secondaryWaveDirection, 
            double secondaryWavePeriod, 
            double statisticsParameter1, 
            double statisticsParameter2, 
            double offsetX, 
            double offsetY, 
            double offsetZ, 
            out double rmsSurge, 
            out double rmsSway, 
            out double rmsHeave, 
            out double rmsRoll, 
            out double rmsPitch, 
            out double rmsYaw, 
            out double mpmSurge, 
            out double mpmSway, 
            out double mpmHeave, 
            out double mpmRoll, 
            out double mpmPitch, 
            out double mpmYaw, 
            out double mpmqSurge, 
            out double mpmqSway, 
            out double mpmqHeave, 
            out double mpmqRoll, 
            out double mpmqPitch, 
            out double mpmqYaw)
        {
            this.ComputeMotions(length, draught, trim, kmt, speed, primaryWaveHeight, primaryWaveDirection, primaryWavePeriod, secondaryWaveHeight, secondaryWaveDirection, secondaryWavePeriod, statisticsParameter1, statisticsParameter2, offsetX, offsetY, offsetZ, CumulativeTables.HeadingCase.Low, out rmsSurge, out rmsSway, out rmsHeave, out rmsRoll, out rmsPitch, out rmsYaw, out mpmSurge, out mpmSway, out mpmHeave, out mpmRoll, out mpmPitch, out mpmYaw, out mpmqSurge, out mpmqSway, out mpmqHeave, out mpmqRoll, out mpmqPitch, out mpmqYaw);
        }

        /// <summary>
        /// Same as CalculateInitial, but with HeadingCase.Medium.
        /// </summary>
        public void CalculateIntermediate(
            double length, 
            double draught, 
            double trim, 
            double kmt, 
            double speed, 
            double primaryWaveHeight, 
            double primaryWaveDirection, 
            double primaryWavePeriod, 
            double secondaryWaveHeight, 
            double secondaryWaveDirection, 
            double secondaryWavePeriod, 
            double statisticsParameter1, 
            double statisticsParameter2, 
            double offsetX, 
            double offsetY, 
            double offsetZ, 
            out double rmsSurge, 
            out double rmsSway, 
            out double rmsHeave, 
            out double rmsRoll, 
            out double rmsPitch, 
            out double rmsYaw, 
            out double mpmSurge, 
            out double mpmSway, 
            out double mpmHeave, 
            out double mpmRoll, 
            out double mpmPitch, 
            out double mpmYaw, 
            out double mpmqSurge, 
            out double mpmqSway, 
            out double mpmqHeave, 
            out double mpmqRoll, 
            out double mpmqPitch, 
            out double mpmqYaw)
        {
            this.ComputeMotions(length, draught, trim, kmt, speed, primaryWaveHeight, primaryWaveDirection, primaryWavePeriod, secondaryWaveHeight, secondaryWaveDirection, secondaryWavePeriod, statisticsParameter1, statisticsParameter2, offsetX, offsetY, offsetZ, CumulativeTables.HeadingCase.Medium, out rmsSurge, out rmsSway, out rmsHeave, out rmsRoll, out rmsPitch, out rmsYaw, out mpmSurge, out mpmSway, out mpmHeave, out mpmRoll, out mpmPitch, out mpmYaw, out mpmqSurge, out mpmqSway, out mpmqHeave, out mpmqRoll, out mpmqPitch, out mpmqYaw);
        }

        /// <summary>
        /// Same as CalculateInitial, but with HeadingCase.High.
        /// </summary>
        public void CalculateFinal(
            double length, 
            double draught, 
            double trim, 
            double kmt, 
            double speed, 
            double primaryWaveHeight, 
            double primaryWaveDirection, 
            double primaryWavePeriod, 
            double secondaryWaveHeight, 
            double secondaryWaveDirection, 
            double secondaryWavePeriod, 
            double statisticsParameter1, 
            double statisticsParameter2, 
            double offsetX, 
            double offsetY, 
            double offsetZ, 
            out double rmsSurge, 
            out double rmsSway, 
            out double rmsHeave, 
            out double rmsRoll, 
            out double rmsPitch, 
            out double rmsYaw, 
            out double mpmSurge, 
            out double mpmSway, 
            out double mpmHeave, 
            out double mpmRoll, 
            out double mpmPitch, 
            out double mpmYaw, 
            out double mpmqSurge, 
            out double mpmqSway, 
            out double mpmqHeave, 
            out double mpmqRoll, 
            out double mpmqPitch, 
            out double mpmqYaw)
        {
            this.ComputeMotions(length, draught, trim, kmt, speed, primaryWaveHeight, primaryWaveDirection, primaryWavePeriod, secondaryWaveHeight, secondaryWaveDirection, secondaryWavePeriod, statisticsParameter1, statisticsParameter2, offsetX, offsetY, offsetZ, CumulativeTables.HeadingCase.High, out rmsSurge, out rmsSway, out rmsHeave, out rmsRoll, out rmsPitch, out rmsYaw, out mpmSurge, out mpmSway, out mpmHeave, out mpmRoll, out mpmPitch, out mpmYaw, out mpmqSurge, out mpmqSway, out mpmqHeave, out mpmqRoll, out mpmqPitch, out mpmqYaw);
        }

        /// <summary>
        /// Single-offset form for callers that want plain out values. The offset becomes a
        /// one-element array for the array overload. Element 0 of the result is then unpacked into
        /// eighteen outputs: six motions (surge, sway, heave, roll, pitch, yaw) for each of RMS,
        /// MPM and MPMq.
        /// </summary>
        public void ComputeMotions(
            double length, 
            double draught, 
            double trim, 
            double kmt, 
            double speed, 
            double primaryWaveHeight, 
            double primaryWaveDirection, 
            double primaryWavePeriod, 
            double secondaryWaveHeight, 
            double secondaryWaveDirection, 
            double secondaryWavePeriod, 
            double statisticsParameter1, 
            double statisticsParameter2, 
            double offsetX, 
            double offsetY, 
            double offsetZ, 
            CumulativeTables.HeadingCase headingCase, 
            out double rmsSurge, 
            out double rmsSway, 
            out double rmsHeave, 
            out double rmsRoll, 
            out double rmsPitch, 
            out double rmsYaw, 
            out double mpmSurge, 
            out double mpmSway, 
            out double mpmHeave, 
            out double mpmRoll, 
            out double mpmPitch, 
            out double mpmYaw, 
            out double mpmqSurge, 
            out double mpmqSway, 
            out double mpmqHeave, 
            out double mpmqRoll, 
            out double mpmqPitch, 
            out double mpmqYaw)
        {
            CumulativeTables.MotionOffset offset = new CumulativeTables.MotionOffset() { X = offsetX, Y = offsetY, Z = offsetZ };
            {
                // When neither wave height is positive, the array overload fills its result with
                // default(MotionStatistics), so the outputs here come from that default value.
                CumulativeTables.MotionStatistics statistics = this.ComputeMotions(length, draught, trim, kmt, speed, primaryWaveHeight, primaryWaveDirection, primaryWavePeriod, secondaryWaveHeight, secondaryWaveDirection, secondaryWavePeriod, statisticsParameter1, statisticsParameter2, new CumulativeTables.MotionOffset[] { offset }, headingCase)[0];
                rmsSurge = statistics.RMS.Surge;
                rmsSway = statistics.RMS.Sway;
                rmsHeave = statistics.RMS.Heave;
                rmsRoll = statistics.RMS.Roll;
                rmsPitch = statistics.RMS.Pitch;
                rmsYaw = statistics.RMS.Yaw;
                mpmSurge = statistics.MPM.Surge;
                mpmSway = statistics.MPM.Sway;
                mpmHeave = statistics.MPM.Heave;
                mpmRoll = statistics.MPM.Roll;
                mpmPitch = statistics.MPM.Pitch;
                mpmYaw = statistics.MPM.Yaw;
                mpmqSurge = statistics.MPMq.Surge;
                mpmqSway = statistics.MPMq.Sway;
                mpmqHeave = statistics.MPMq.Heave;
                mpmqRoll = statistics.MPMq.Roll;
                mpmqPitch = statistics.MPMq.Pitch;
                mpmqYaw = statistics.MPMq.Yaw;
            }
        }

        /// <summary>
        /// Computes the wave response and all four drift terms once and shares them across offsets.
        /// Only the final MotionStatistics is built per offset, so extra offsets cost little beyond
        /// one constructor call each. offsets must not be null, because its Length is read first.
        /// </summary>
        public CumulativeTables.MotionStatistics[] ComputeMotions(
            double length, 
            double draught, 
            double trim, 
            double kmt, 
            double speed, 
            double primaryWaveHeight, 
            double primaryWaveDirection, 
            double primaryWavePeriod, 
            double secondaryWaveHeight, 
            double secondaryWaveDirection, 
            double secondaryWavePeriod, 
            double statisticsParameter1, 
            double statisticsParameter2, 
            CumulativeTables.MotionOffset[] offsets, 
            CumulativeTables.HeadingCase headingCase)
        {
            CumulativeTables.MotionStatistics[] results = new CumulativeTables.MotionStatistics[offsets.Length];
            int index;
            // Exits early when neither height is greater than zero; zero, negative and NaN all
            // count. Every slot then gets default statistics and GetWaveResponse is never reached,
            // so missing response data raises no exception in this case.
            if (!(primaryWaveHeight > 0.0))
            {
                if (!(secondaryWaveHeight > 0.0))
                {
                    for (index = 0; index < offsets.Length; index++)
                    {
                        results[index] = default(CumulativeTables.MotionStatistics);
                    }

                    return results;
                }
            }

            // Throws ArgumentException when there are no response data points. On success, the
            // same spectrum feeds all four drift terms.
            VesselLoadCase spectrum = this.GetWaveResponse(draught, trim, kmt, speed);
            // Unlike CalculateWaveLoad, this path always uses the alternate force and phase
            // models. The direction becomes 180 minus the direction, as it does there.
            CumulativeTables.AlternateForceModel primaryForceModel = new CumulativeTables.AlternateForceModel(primaryWavePeriod);
            CumulativeTables.AlternatePhaseModel primarySpreading = new CumulativeTables.AlternatePhaseModel(180.0 - primaryWaveDirection);
            CumulativeTables.DriftCalculator primaryCalculator = new CumulativeTables.DriftCalculator(primaryForceModel, primarySpreading);
            CumulativeTables.DriftTerm emptyTerm, primaryFirstResult;
            // A system with no positive height gets default drift terms without calling
            // ComputeDriftTerm, so one calm system does not stop the other from being computed.
            // Its calculator is still built but not called.
            if (!(primaryWaveHeight > 0.0))
            {
                emptyTerm = default(CumulativeTables.DriftTerm);
                primaryFirstResult = emptyTerm;
            }
            else
            {
                // The primary system reads its terms at index headingCase × 2 and (headingCase +
                // 2) × 2, and the secondary at headingCase and headingCase + 2. If headingCase
                // converts to 1, the primary reads 2 and 6 and the secondary reads 1 and 3.
                primaryFirstResult = primaryCalculator.ComputeDriftTerm(spectrum, (ushort)((ushort)headingCase * 2));
            }

            CumulativeTables.DriftTerm primaryFirstTerm = primaryFirstResult;
            CumulativeTables.DriftTerm primarySecondResult;
            if (!(primaryWaveHeight > 0.0))
            {
                emptyTerm = default(CumulativeTables.DriftTerm);
                primarySecondResult = emptyTerm;
            }
            else
            {
                primarySecondResult = primaryCalculator.ComputeDriftTerm(spectrum, (ushort)(((ushort)headingCase + 2) * 2));
            }

            CumulativeTables.DriftTerm primarySecondTerm = primarySecondResult;
            CumulativeTables.AlternateForceModel secondaryForceModel = new CumulativeTables.AlternateForceModel(secondaryWavePeriod);
            CumulativeTables.AlternatePhaseModel secondarySpreading = new CumulativeTables.AlternatePhaseModel(180.0 - secondaryWaveDirection);
            CumulativeTables.DriftCalculator secondaryCalculator = new CumulativeTables.DriftCalculator(secondaryForceModel, secondarySpreading);
            CumulativeTables.DriftTerm secondaryFirstResult;
            if (!(secondaryWaveHeight > 0.0))
            {
                emptyTerm = default(CumulativeTables.DriftTerm);
                secondaryFirstResult = emptyTerm;
            }
            else
            {
                // The secondary indices are the unscaled ones. Changing either index formula
                // changes which stored terms the two systems read.
                secondaryFirstResult = secondaryCalculator.ComputeDriftTerm(spectrum, (ushort)headingCase);
            }

            CumulativeTables.DriftTerm secondaryFirstTerm = secondaryFirstResult;
            CumulativeTables.DriftTerm secondarySecondResult;
            if (!(secondaryWaveHeight > 0.0))
            {
                emptyTerm = default(CumulativeTables.DriftTerm);
                secondarySecondResult = emptyTerm;
            }
            else
            {
                secondarySecondResult = secondaryCalculator.ComputeDriftTerm(spectrum, (ushort)((ushort)headingCase + 2));
            }

            CumulativeTables.DriftTerm secondarySecondTerm = secondarySecondResult;
            // Each offset gets its own MotionStatistics from the same four terms, both heights and
            // both statistics parameters. An empty offsets array with a positive height still pays
            // for the response lookup and the drift terms, then returns an empty array.
            for (int offsetIndex = 0; offsetIndex < offsets.Length; offsetIndex++)
            {
                results[offsetIndex] = new CumulativeTables.MotionStatistics(primaryFirstTerm, primarySecondTerm, secondaryFirstTerm, secondarySecondTerm, offsets[offsetIndex], primaryWaveHeight, secondaryWaveHeight, statisticsParameter1, statisticsParameter2);
            }

            return results;
        }

        /// <summary>
        /// Looks up the response for a loading condition and speed, throwing ArgumentException with
        /// a resource text when WaveResponseDataPoints is null or empty. The CalculationOptions
        /// built from the points is stored in outputOptions and reused. It therefore reflects the
        /// points as they were on the first call that got past the check.
        /// </summary>
        private VesselLoadCase GetWaveResponse(double draught, double trim, double kmt, double speed)
        {
            if (this.WaveResponseDataPoints == null || this.WaveResponseDataPoints.Count == 0)
            {
                throw new System.ArgumentException(ResourceStrings.GetString(400878));
            }

            if (this.outputOptions == null)
            {
                CumulativeTables.DataDictionaryBuilder builder = new CumulativeTables.DataDictionaryBuilder(this.WaveResponseDataPoints);
                this.outputOptions = new CumulativeTables.CalculationOptions(builder.DataDict);
            }

            // Interpolate3 receives draught, trim, kmt and speed in that order. Swapping any two
            // would sample the wrong axis without an error.
            return this.outputOptions.Interpolate3(draught, trim, kmt, speed);
        }

        /// <summary>
        /// Returns 0.27 × value² / Gravity and reads no table or cache. For value 10 and a Gravity
        /// of 9.81, that gives 27 / 9.81 ≈ 2.75.
        /// </summary>
        public double Interpolate2(double value)
        {
            return 0.27 * value * value / Gravity;
        }

        /// <summary>
        /// Sums a sampled field for each wave system, weighted by that system's height squared,
        /// then scales by −Density × Gravity × length, so the sign is opposite to the
        /// coefficient's. Heights 2 and 1 give 4 × field(primary) + 1 × field(secondary). A zero
        /// height drops its term, but that field is still sampled.
        /// </summary>
        private double ComputeDriftForce(
            double length, 
            double draught, 
            double trim, 
            double kmt, 
            double speed, 
            double primaryWaveHeight, 
            double primaryWaveDirection, 
            double primaryWavePeriod, 
            double secondaryWaveHeight, 
            double secondaryWaveDirection, 
            double secondaryWavePeriod)
        {
            CumulativeTables.DataDictionaryBuilder builder;
            // Built on the first call and kept. It is separate from the outputOptions cache that
            // GetWaveResponse builds from the same points.
            if (this.dataDictionaryCache == null)
            {
                builder = new CumulativeTables.DataDictionaryBuilder(this.WaveResponseDataPoints);
                this.dataDictionaryCache = new CumulativeTables.DataDictionaryCache(builder.DataDict);
            }

            // Each SampleField call takes the loading condition plus one system's direction and
            // period. The two calls differ only in which wave system supplies those two values.
            double driftCoefficient = PowerFunctions.Square(primaryWaveHeight) * this.dataDictionaryCache.SampleField(draught, trim, kmt, speed, primaryWaveDirection, primaryWavePeriod) + PowerFunctions.Square(secondaryWaveHeight) * this.dataDictionaryCache.SampleField(draught, trim, kmt, speed, secondaryWaveDirection, secondaryWavePeriod);
            return -this.Density * this.Gravity * length * driftCoefficient;
        }

        /// <summary>
        /// Integrates a tabulated response curve against a period-dependent spectrum with the
        /// trapezoid rule. It covers 21 segments between 22 tabulated values and returns the total
        /// through damping. It is static and reads no instance state.
        /// </summary>
        public static void ComputeShallowWaterDamping(double length, double beam, double tableSelector, double period, out double damping)
        {
            double[,] highTable = new double[,] { { 2.0, 5.0, 6.0, 7.5, 9.08, 9.86, 10.8, 12.08, 12.9, 13.4, 13.95, 14.55, 15.3, 15.7, 16.1, 16.6, 17.1, 18.2, 19.7, 21.5, 23.0, 25.0 }, { 2.486831956, 2.486831956, 2.486831956, 2.486831956, 2.48501428, 2.471350368, 2.599026461, 2.847609371, 2.98757045, 3.327225213, 4.162228119, 5.653224151, 6.969159148, 7.104983446, 7.091507569, 6.61264387, 6.004098365, 4.952541259, 3.858488134, 2.866099527, 2.514598529, 2.106561529 } };
            double[,] lowTable = new double[,] { { 2.0, 5.0, 6.0, 7.5, 9.08, 9.86, 10.8, 12.08, 12.9, 13.4, 13.95, 14.55, 15.3, 15.7, 16.1, 16.6, 17.1, 18.2, 19.7, 21.5, 23.0, 25.0 }, { 2.447407183, 2.447407183, 2.447407183, 2.447407183, 2.447407183, 2.4450254, 2.684958678, 3.093998534, 3.63046377, 4.381414815, 5.429524604, 6.565133571, 6.978435565, 6.879779614, 6.652977481, 6.244219678, 5.798951652, 4.855326914, 3.913394495, 3.068049637, 2.678377436, 2.394130462 } };
            // Below 10.0 the low table is used. A value of 10.0 or more takes the high table, and
            // so does NaN, because the comparison is then false.
            double[,] table = (tableSelector < 10.0) ? lowTable : highTable;
            // spectrumFactor falls with the square of period, so a longer period weakens the
            // exponential cut-off in both spectrum values below. A zero period makes the factor
            // infinite, every exponential 0, and the result 0.
            double spectrumFactor = 3.11804964 / (1558.5454565440386 * period * period);
            double total = 0.0;
            // index runs from 0 to 20 and also reads index + 1, so this bound is tied to both rows
            // holding exactly 22 entries.
            for (int index = 0; index <= 20; index++)
            {
                // Tabulated values are turned into frequencies by 1/x, and the rows rise, so
                // frequency1 exceeds frequency2 and every segment width is positive. The first
                // pair, 2.0 and 5.0, gives 0.5 − 0.2 = 0.3.
                double frequency1 = 1.0 / table[0, index];
                double frequency2 = 1.0 / table[0, index + 1];
                // Each table value is scaled by fixed constants and by beam² / length. Doubling
                // beam therefore quadruples the total, and doubling length halves it.
                double response1 = table[1, index] * 1025.0 * 9.81 * beam * beam / length;
                double response2 = table[1, index + 1] * 1025.0 * 9.81 * beam * beam / length;
                double frequency1Pow4 = frequency1 * frequency1 * frequency1 * frequency1;
                // Both ends of a segment use the same form: constant / f⁵ × exp(−spectrumFactor /
                // f⁴), evaluated at that end's frequency.
                double spectrum1 = 0.0005001537855228888 / (frequency1Pow4 * frequency1) * Math.Exp(-spectrumFactor / frequency1Pow4);
                double frequency2Pow4 = frequency2 * frequency2 * frequency2 * frequency2;
                double spectrum2 = 0.0005001537855228888 / (frequency2Pow4 * frequency2) * Math.Exp(-spectrumFactor / frequency2Pow4);
                double segment = (frequency1 - frequency2) * (response1 * spectrum1 + response2 * spectrum2) / 2.0;
                // Each trapezoid area is doubled before it is added, so the total is twice the
                // plain trapezoid integral.
                total += 2.0 * segment;
            }

            damping = total;
        }

        /// <summary>
        /// Returns a bilinear interpolation in responseTable over Froude number and amplitude
        /// ratio. The cache fields hold: surgeDamping = scaleLength, swayDamping = length,
        /// heaveDamping = beam, rollDamping = draught, pitchDamping = blockCoefficient. Speed and
        /// amplitude are not cached; they only choose the point within the grid.
        /// </summary>
        public double ComputeDamping(double scaleLength, double length, double beam, double draught, double blockCoefficient, double speed, double amplitude)
        {
            // If any of the five inputs differs from its stored value by more than the tolerance,
            // all five are replaced and the grid is rebuilt. ClearCache must run after the
            // assignments, because it reads these fields. Unchanged inputs reuse the grid. A NaN
            // input compares false and does not trigger a rebuild.
            if (System.Math.Abs(this.surgeDamping - scaleLength) > 0.001 || (System.Math.Abs(this.swayDamping - length) > 0.001 || (System.Math.Abs(this.heaveDamping - beam) > 0.001 || (System.Math.Abs(this.rollDamping - draught) > 0.001 || System.Math.Abs(this.pitchDamping - blockCoefficient) > minimumTolerance))))
            {
                this.surgeDamping = scaleLength;
                this.swayDamping = length;
                this.heaveDamping = beam;
                this.rollDamping = draught;
                this.pitchDamping = blockCoefficient;
                this.ClearCache();
            }

            // Uses the cached length in swayDamping, which matches how ClearCache placed the grid
            // nodes.
            double froudeNumber = speed / System.Math.Sqrt(this.Gravity * this.swayDamping);
            int froudeIndex = 1;
            // Advances froudeIndex from 1 while the node is below froudeNumber, stopping at the
            // last index, so the bracket [froudeIndex − 1, froudeIndex] always lies inside
            // ScaleFactors. A value beyond either end uses the first or last bracket, and its
            // fraction below falls outside 0..1.
            for (; ScaleFactors[froudeIndex] < froudeNumber && froudeIndex < ScaleFactors.Length - 1; froudeIndex++)
            {
            }

            // The amplitude is taken relative to the cached scaleLength and bracketed in RateSteps
            // with the same stopping rule.
            double amplitudeRatio = amplitude / this.surgeDamping;
            int ratioIndex = 1;
            for (; RateSteps[ratioIndex] < amplitudeRatio && ratioIndex < RateSteps.Length - 1; ratioIndex++)
            {
            }

            double lowerLower = this.responseTable[froudeIndex - 1, ratioIndex - 1];
            double lowerUpper = this.responseTable[froudeIndex - 1, ratioIndex];
            double upperLower = this.responseTable[froudeIndex, ratioIndex - 1];
            double upperUpper = this.responseTable[froudeIndex, ratioIndex];
            double baseValue = lowerLower;
            double froudeTerm = upperLower - lowerLower;
            double ratioTerm = lowerUpper - lowerLower;
            // These four terms form the bilinear formula. With both fractions at 0 the result is
            // lowerLower. With both at 0.5 it is the mean of the four corners, since each corner
            // then gets weight 0.25.
            double crossTerm = lowerLower - upperLower - lowerUpper + upperUpper;
            // Adjacent nodes in ScaleFactors and in RateSteps must differ, or a fraction divides
            // by zero.
            double froudeFraction = (froudeNumber - ScaleFactors[froudeIndex - 1]) / (ScaleFactors[froudeIndex] - ScaleFactors[froudeIndex - 1]);
            double ratioFraction = (amplitudeRatio - RateSteps[ratioIndex - 1]) / (RateSteps[ratioIndex] - RateSteps[ratioIndex - 1]);
            return baseValue + froudeTerm * froudeFraction + ratioTerm * ratioFraction + crossTerm * froudeFraction * ratioFraction;
        }

        /// <summary>
        /// Refills responseTable at every ScaleFactors × RateSteps node from the cached geometry.
        /// Speed and amplitude are built so that ComputeShift recovers the node values exactly:
        /// speed / sqrt(Gravity × swayDamping) gives ScaleFactors[i], and amplitude / surgeDamping
        /// gives RateSteps[j]. responseTable must therefore be at least ScaleFactors.Length by
        /// RateSteps.Length.
        /// </summary>
        public void ClearCache()
        {
            for (int froudeIndex = 0; froudeIndex < ScaleFactors.Length; froudeIndex++)
            {
                for (int ratioIndex = 0; ratioIndex < RateSteps.Length; ratioIndex++)
                {
                    double speed = ScaleFactors[froudeIndex] * System.Math.Sqrt(this.Gravity * this.swayDamping);
                    double amplitude = RateSteps[ratioIndex] * this.surgeDamping;
                    double value = this.ComputeShift(this.surgeDamping, this.swayDamping, this.heaveDamping, this.rollDamping, this.pitchDamping, speed, amplitude);
                    this.responseTable[froudeIndex, ratioIndex] = value;
                }
            }
        }

        /// <summary>
        /// Turns the geometry into L/B, B/T, amplitude ratio and Froude number, then interpolates a
        /// coefficient through nested brackets. These are: block coefficient in steps of 0.05, L/B
        /// across 5.5, 7.0 and 8.5, B/T across 2, 3 and 4, a cubic curve over Froude number, and
        /// amplitude ratio within each row.
        /// </summary>
        public double ComputeShift(double scaleLength, double length, double beam, double draught, double blockCoefficient, double speed, double amplitude)
        {
            double lengthBeamRatio = length / beam;
            double beamDraughtRatio = beam / draught;
            double amplitudeRatio = amplitude / scaleLength;
            double froudeNumber = speed / System.Math.Sqrt(this.Gravity * length);
            double coefficient;
            // Tables come in threes per block value, 01–03 for 0.55 up to 22–24 for 0.9, one per
            // L/B value. Each band uses its lower block's tables and the next block's, and shifts
            // both pairs up by one when L/B is 7.0 or more. For example, 0.62 with L/B 7.5 uses
            // 05/06 and 08/09. Values below 0.55 still use the 0.55–0.6 band, and 0.85 or more
            // uses 0.85–0.9.
            if (blockCoefficient < 0.6)
            {
                coefficient = lengthBeamRatio < 7.0 ? Interpolation.Interpolate(0.55, 0.6, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable01, CumulativeTable02, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable04, CumulativeTable05, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio)) : Interpolation.Interpolate(0.55, 0.6, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable02, CumulativeTable03, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable05, CumulativeTable06, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio));
            }
            else if (blockCoefficient < 0.65)
            {
                coefficient = lengthBeamRatio < 7.0 ? Interpolation.Interpolate(0.6, 0.65, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable04, CumulativeTable05, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable07, CumulativeTable08, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio)) : Interpolation.Interpolate(0.6, 0.65, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable05, CumulativeTable06, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable08, CumulativeTable09, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio));
            }
            else if (blockCoefficient < 0.7)
            {
                coefficient = lengthBeamRatio < 7.0 ? Interpolation.Interpolate(0.65, 0.7, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable07, CumulativeTable08, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable10, CumulativeTable11, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio)) : Interpolation.Interpolate(0.65, 0.7, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable08, CumulativeTable09, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable11, CumulativeTable12, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio));
            }
            else if (blockCoefficient < 0.75)
            {
                coefficient = lengthBeamRatio < 7.0 ? Interpolation.Interpolate(0.7, 0.75, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable10, CumulativeTable11, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable13, CumulativeTable14, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio)) : Interpolation.Interpolate(0.7, 0.75, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable11, CumulativeTable12, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable14, CumulativeTable15, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio));
            }
            else if (blockCoefficient < 0.8)
            {
                coefficient = lengthBeamRatio < 7.0 ? Interpolation.Interpolate(0.75, 0.8, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable13, CumulativeTable14, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable16, CumulativeTable17, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio)) : Interpolation.Interpolate(0.75, 0.8, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable14, CumulativeTable15, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable17, CumulativeTable18, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio));
            }
            else if (blockCoefficient < 0.85)
            {
                coefficient = lengthBeamRatio < 7.0 ? Interpolation.Interpolate(0.8, 0.85, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable16, CumulativeTable17, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable19, CumulativeTable20, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio)) : Interpolation.Interpolate(0.8, 0.85, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable17, CumulativeTable18, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable20, CumulativeTable21, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio));
            }
            else
            {
                coefficient = lengthBeamRatio < 7.0 ? Interpolation.Interpolate(0.85, 0.9, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable19, CumulativeTable20, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable22, CumulativeTable23, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio)) : Interpolation.Interpolate(0.85, 0.9, blockCoefficient, InterpolateRangeCoefficient(CumulativeTable20, CumulativeTable21, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateRangeCoefficient(CumulativeTable23, CumulativeTable24, lengthBeamRatio, beamDraughtRatio, froudeNumber, amplitudeRatio));
            }

            // The result grows with the cube of scaleLength, so doubling it multiplies the value
            // by 8.
            return coefficient * this.Density * this.Gravity * scaleLength * scaleLength * scaleLength * 1.0E-7;
        }

        /// <summary>
        /// Chooses the L/B bracket: below 7.0 it blends 5.5 and 7.0, otherwise 7.0 and 8.5. The
        /// caller must pass the table pair that matches that bracket, which ComputeShift does with
        /// the same 7.0 test.
        /// </summary>
        private static double InterpolateRangeCoefficient(
            System.Collections.Generic.IList<int[]> lowerTable, 
            System.Collections.Generic.IList<int[]> upperTable, 
            double lengthBeamRatio, 
            double beamDraughtRatio, 
            double froudeNumber, 
            double amplitudeRatio)
        {
            if (!(lengthBeamRatio < 7.0))
            {
                return Interpolation.Interpolate(7.0, 8.5, lengthBeamRatio, InterpolateMidRange(lowerTable, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateMidRange(upperTable, beamDraughtRatio, froudeNumber, amplitudeRatio));
            }

            return Interpolation.Interpolate(5.5, 7.0, lengthBeamRatio, InterpolateMidRange(lowerTable, beamDraughtRatio, froudeNumber, amplitudeRatio), InterpolateMidRange(upperTable, beamDraughtRatio, froudeNumber, amplitudeRatio));
        }

        /// <summary>
        /// B/T below 3.0 uses the row groups at offsets 0 and 6, standing for 2.0 and 3.0. A B/T of
        /// 3.0 or more uses offsets 6 and 12, for 3.0 and 4.0, so every table needs at least 18
        /// rows.
        /// </summary>
        private static double InterpolateMidRange(
            System.Collections.Generic.IList<int[]> table, 
            double beamDraughtRatio, 
            double froudeNumber, 
            double amplitudeRatio)
        {
            if (!(beamDraughtRatio < 3.0))
            {
                return Interpolation.Interpolate(3.0, 4.0, beamDraughtRatio, InterpolateCubicCurve(table, 6, froudeNumber, amplitudeRatio), InterpolateCubicCurve(table, 12, froudeNumber, amplitudeRatio));
            }

            return Interpolation.Interpolate(2.0, 3.0, beamDraughtRatio, InterpolateCubicCurve(table, 0, froudeNumber, amplitudeRatio), InterpolateCubicCurve(table, 6, froudeNumber, amplitudeRatio));
        }

        /// <summary>
        /// Builds a curve over Froude number from rows rowOffset + 1 to rowOffset + 5, placed at
        /// 0.1, 0.15, 0.2, 0.25 and 0.3. A point at 0 is added with one tenth of the 0.1 value; row
        /// rowOffset itself is not read here. A 0.1 value of 50 gives the point (0, 5), and the
        /// cubic interpolator is then evaluated at froudeNumber.
        /// </summary>
        private static double InterpolateCubicCurve(
            System.Collections.Generic.IList<int[]> table, 
            int rowOffset, 
            double froudeNumber, 
            double amplitudeRatio)
        {
            System.Collections.Generic.List<LORVETRO.Calculations.Point> points = new System.Collections.Generic.List<LORVETRO.Calculations.Point>();
            // firstValue repeats the lookup used for the 0.1 point, because both come from the
            // same row.
            double firstValue = InterpolateByFrequencyBand(amplitudeRatio, table[1 + rowOffset]);
            points.Add(new LORVETRO.Calculations.Point(0.0, 0.1 * firstValue));
            points.Add(new LORVETRO.Calculations.Point(0.1, InterpolateByFrequencyBand(amplitudeRatio, table[1 + rowOffset])));
            points.Add(new LORVETRO.Calculations.Point(0.15, InterpolateByFrequencyBand(amplitudeRatio, table[2 + rowOffset])));
            points.Add(new LORVETRO.Calculations.Point(0.2, InterpolateByFrequencyBand(amplitudeRatio, table[3 + rowOffset])));
            points.Add(new LORVETRO.Calculations.Point(0.25, InterpolateByFrequencyBand(amplitudeRatio, table[4 + rowOffset])));
            points.Add(new LORVETRO.Calculations.Point(0.3, InterpolateByFrequencyBand(amplitudeRatio, table[5 + rowOffset])));
            LORVETRO.Calculations.CubicInterpolator interpolator = new LORVETRO.Calculations.CubicInterpolator(points);
            return interpolator.Interpolate(froudeNumber);
        }

        /// <summary>
        /// Blends a nine-entry row across amplitude-ratio breakpoints 0, 0.015, 0.02, 0.025, 0.03,
        /// 0.04, 0.05, 0.075 and 0.1. A ratio of 0.035 falls in 0.03–0.04 and is blended between
        /// row[4] and row[5]. Negative ratios use the first segment. Anything from 0.075 up,
        /// including values above 0.1 and NaN, falls through to the last segment.
        /// </summary>
        private static double InterpolateByFrequencyBand(double amplitudeRatio, System.Collections.Generic.IList<int> row)
        {
            if (amplitudeRatio < 0.015)
            {
                return Interpolation.Interpolate(0.0, 0.015, amplitudeRatio, row[0], row[1]);
            }

            if (amplitudeRatio < 0.02)
            {
                return Interpolation.Interpolate(0.015, 0.02, amplitudeRatio, row[1], row[2]);
            }

            if (amplitudeRatio < 0.025)
            {
                return Interpolation.Interpolate(0.02, 0.025, amplitudeRatio, row[2], row[3]);
            }

            if (amplitudeRatio < 0.03)
            {
                return Interpolation.Interpolate(0.025, 0.03, amplitudeRatio, row[3], row[4]);
            }

            if (amplitudeRatio < 0.04)
            {
                return Interpolation.Interpolate(0.03, 0.04, amplitudeRatio, row[4], row[5]);
            }

            if (amplitudeRatio < 0.05)
            {
                return Interpolation.Interpolate(0.04, 0.05, amplitudeRatio, row[5], row[6]);
            }

            if (amplitudeRatio < 0.075)
            {
                return Interpolation.Interpolate(0.05, 0.075, amplitudeRatio, row[6], row[7]);
            }

            return Interpolation.Interpolate(0.075, 0.1, amplitudeRatio, row[7], row[8]);
        }
    }
}
