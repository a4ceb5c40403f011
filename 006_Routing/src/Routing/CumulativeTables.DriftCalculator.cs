using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{

    /// <summary>
    /// Represents the coefficients file, which contains coefficients for force calculations.
    /// Extends <see cref="IWaveResponseModel"/>.
    /// </summary>
    public partial class CumulativeTables : IWaveResponseModel
    {
        public partial class DataDictionaryCache
        {
            /// <summary>
            /// Interpolates the values in the 3D cache to obtain 1 array of coefficients for the sought
            /// Sea State, Heading/Direction, and Draught condition.
            /// </summary>
            /// <param name="timePeriod">The sought sea state. If the cache does not contain this time period then 
            /// the coefficnts will be interpolted see <see cref="gridCache"/></param>
            /// <param name="headingInRadians">The sought heading. If the cache does not contain this heading then 
            /// the coefficnts will be interpolted see <see cref="gridCache"/></param>
            /// <param name="draught">The sought draught. If the cache does not contain this draught then 
            /// the coefficnts will be interpolted see <see cref="gridCache"/></param>
            /// <returns>A 3D array after interpolating <see cref="gridCache"/>.</returns>
            private double[,,] InterpolateGrid(double timePeriod, double headingInRadians,
                double draught)
            {
                // Keys of a SortedDictionary come out ascending, so index 0 is the smallest period
                // and Last() the largest; the bracketing search below relies on that order.
                double[] timePeriodValueArr = gridCache.Keys.ToArray();
                // Values outside the table are clamped to the nearest end entry rather than
                // extrapolated; a single entry is always returned whatever the input.
                if (timePeriodValueArr.Length == 1 ||
                    timePeriod <= timePeriodValueArr[0])
                    return InterpolateSlice(headingInRadians, draught,
                        gridCache[timePeriodValueArr[0]]);
                if (timePeriod >= timePeriodValueArr.Last())
                    return InterpolateSlice(headingInRadians, draught,
                        gridCache[timePeriodValueArr.Last()]);

                for (int i = 0; i < timePeriodValueArr.Length - 1; i++)
                    if (timePeriodValueArr[i] <= timePeriod && timePeriodValueArr[i + 1] > timePeriod)
                    {
                        // Fraction of the way from the lower to the upper key; with keys 6 and 8
                        // and a period of 7, lerp = (7 - 6) / (8 - 6) = 0.5.
                        double timePeriodLerp = (timePeriod - timePeriodValueArr[i]) /
                                                (timePeriodValueArr[i + 1] - timePeriodValueArr[i]);
                        double[,,] timePeriodBeforeLerpCoefficients =
                            InterpolateSlice(headingInRadians, draught,
                                gridCache[timePeriodValueArr[i]]);
                        // A lerp of exactly 0 means the period equals the lower key, so the second
                        // slice is neither built nor blended.
                        if (timePeriodLerp > 0)
                        {
                            double[,,] timePeriodAfterLerpCoefficients =
                                InterpolateSlice(headingInRadians, draught,
                                    gridCache[timePeriodValueArr[i + 1]]);
                            return Blend(timePeriodLerp, timePeriodBeforeLerpCoefficients,
                                timePeriodAfterLerpCoefficients);
                        }

                        return timePeriodBeforeLerpCoefficients;
                    }

                // Reached only when no bracket is found, for example with a NaN input, since every
                // comparison with NaN is false.
                return new double[0, 0, 0];
            }

            /// <summary>
            /// Interpolates the values in a 2D SortedDictionary with doubles as keys.
            /// </summary>
            /// <returns>A 3D array after interpolating <see cref="gridCache"/>.</returns>
            private static double[,,] InterpolateSlice(double headingInRadians, double draught,
                SortedDictionary<double, SortedDictionary<double, double[,,]>> headingDraughtDictionary)
            {
                // Same clamp-then-bracket scheme as InterpolateGrid, one level down, over
                // ascending heading keys.
                double[] headingValueArr = headingDraughtDictionary.Keys.ToArray();
                // Headings beyond either end take the end entry; no wrap-around across 0/360 is
                // done at this level.
                if (headingValueArr.Length == 1 ||
                    headingInRadians <= headingValueArr[0])
                    return InterpolateLeaf(draught, headingDraughtDictionary[headingValueArr[0]]);
                if (headingInRadians >= headingValueArr.Last())
                    return InterpolateLeaf(draught, headingDraughtDictionary[headingValueArr.Last()]);

                for (int i = 0; i < headingValueArr.Length - 1; i++)
                    if (headingValueArr[i] <= headingInRadians && headingValueArr[i + 1] > headingInRadians)
                    {
                        double headingLerp = (headingInRadians - headingValueArr[i]) /
                                             (headingValueArr[i + 1] - headingValueArr[i]);
                        double[,,] headingBeforeLerpCoefficients =
                            InterpolateLeaf(draught, headingDraughtDictionary[headingValueArr[i]]);

                        if (headingLerp > 0)
                        {
                            double[,,] headingAfterLerpCoefficients =
                                InterpolateLeaf(draught, headingDraughtDictionary[headingValueArr[i + 1]]);
                            return Blend(headingLerp, headingBeforeLerpCoefficients,
                                headingAfterLerpCoefficients);
                        }

                        return headingBeforeLerpCoefficients;
                    }

                return new double[0, 0, 0];
            }

            /// <summary>
            /// Interpolates the values in a 1D SortedDictionary with doubles as keys.
            /// </summary>
            /// <returns>A 3D array after interpolating <see cref="gridCache"/>.</returns>
            private static double[,,] InterpolateLeaf(double draught,
                SortedDictionary<double, double[,,]> draughtDictionary)
            {
                // Innermost level: bracket the draught and blend the two stored arrays directly.
                double[] draughtValueArr = draughtDictionary.Keys.ToArray();
                if (draughtValueArr.Length == 1 ||
                    draught <= draughtValueArr[0])
                    return draughtDictionary[draughtValueArr[0]];
                if (draught >= draughtValueArr.Last())
                    return draughtDictionary[draughtValueArr.Last()];

                for (int i = 0; i < draughtValueArr.Length - 1; i++)
                    if (draughtValueArr[i] <= draught && draughtValueArr[i + 1] > draught)
                    {
                        double draughtLerp = (draught - draughtValueArr[i]) /
                                             (draughtValueArr[i + 1] - draughtValueArr[i]);
                        double[,,] draughtBeforeLerpCoefficients = draughtDictionary[draughtValueArr[i]];
                        if (draughtLerp > 0)
                        {
                            double[,,] draughtAfterLerpCoefficients = draughtDictionary[draughtValueArr[i + 1]];
                            return Blend(draughtLerp, draughtBeforeLerpCoefficients,
                                draughtAfterLerpCoefficients);
                        }

                        return draughtBeforeLerpCoefficients;
                    }

                return new double[0, 0, 0];
            }

            private void UpdateWeights(double timePeriod, double headingInRadians, double draught)
            {
                // Period index and weight come from the draught argument and omega from
                // timePeriod; the arguments are used as given, so callers must pass values in the
                // order this method reads them.
                periodLowIndex = IndexOfPeriod(draught);
                periodHighIndex = periodLowIndex + 1;
                //if we go too small
                if (periodLowIndex < 0)
                {
                    periodLowIndex = 0;
                    periodHighIndex = periodLowIndex;
                    periodLowWeight = 0d;
                    periodHighWeight = 1d;
                }
                //if we go too big
                else if (periodLowIndex >= 29)
                {
                    periodLowIndex = 29;
                    periodHighIndex = periodLowIndex;
                    periodLowWeight = 1d;
                    periodHighWeight = 0d;
                }
                // caclculate the lerp value running semi realtime in a lookup
                else
                {
                    // The divisor 1 matches the fixed unit spacing in PeriodFromIndex and
                    // IndexOfPeriod; change all three together.
                    periodHighWeight = (draught - PeriodFromIndex(periodLowIndex)) / 1d;
                    periodLowWeight = 1d - periodHighWeight;
                }

                directionLowIndex = DirectionIndex(headingInRadians);
                // Modulo wraps the upper neighbour of the last direction back to index 0, so
                // headings between the last grid heading and 360 blend with the first one.
                directionHighIndex = (directionLowIndex + 1) % directionCount;
                //if we go too small
                if (directionLowIndex < 0)
                {
                    directionLowIndex = 0;
                    directionHighIndex = directionLowIndex;
                    directionLowWeight = 0d;
                    directionHighWeight = 1d;
                }
                //if we go too big
                else if (directionLowIndex > directionCount - 1)
                {
                    directionLowIndex = directionCount - 1;
                    directionHighIndex = directionLowIndex;
                    directionLowWeight = 1d;
                    directionHighWeight = 0d;
                }
                // calculate the lerp value running semi realtime in a lookup
                else
                {
                    // The % 360 applies only to DirectionFromIndex, not to the difference. Weight
                    // is the fraction of one directionStep past the lower grid heading; with start
                    // 0, step 30 and heading 45, index 1 gives weight (45 - 30) / 30 = 0.5.
                    directionHighWeight = (headingInRadians - DirectionFromIndex(directionLowIndex) % 360d) / directionStep;
                    directionLowWeight = 1d - directionHighWeight;
                }

                omegaLowIndex = OmegaIndex(timePeriod);
                omegaHighIndex = omegaLowIndex + 1;
                //if we go too small
                if (omegaLowIndex < 0)
                {
                    omegaLowIndex = 0;
                    omegaHighIndex = omegaLowIndex;
                    omegaLowWeight = 0d;
                    omegaHighWeight = 1d;
                    return;
                }

                //if we go too big
                if (omegaLowIndex >= frequencyCount - 1)
                {
                    omegaLowIndex = frequencyCount - 1;
                    omegaHighIndex = omegaLowIndex;
                    omegaLowWeight = 1d;
                    omegaHighWeight = 0d;
                    return;
                }

                // caclulate the lerp value running semi realtime in a lookup
                omegaHighWeight =
                    (timePeriod - OmegaFromIndex(omegaLowIndex)) / frequencyStep;
                omegaLowWeight = 1d - omegaHighWeight;
            }

            /// <summary>
            /// Period grid runs 1, 2, 3, ... with unit spacing; index 0 is period 1.
            /// </summary>
            private static double PeriodFromIndex(int index)
            {
                return 1 + index * 1.0;
            }

            /// <summary>
            /// Inverse of PeriodFromIndex, floored so a period between two grid points maps to the
            /// lower one; values below 1 give a negative index.
            /// </summary>
            private static int IndexOfPeriod(double timePeriod)
            {
                return (int)Math.Floor((timePeriod - 1) / 1.0);
            }

            /// <seealso cref="directionStart"/>
            /// <seealso cref="directionStep"/>
            private double DirectionFromIndex(int index)
            {
                return directionStart + index * directionStep;
            }

            /// <seealso cref="directionStart"/>
            /// <seealso cref="directionStep"/>
            private int DirectionIndex(double heading)
            {
                return (int)Math.Floor(((heading - directionStart) % (360)) / directionStep);
            }

            /// <seealso cref="omegaStart"/>
            /// <seealso cref="frequencyStep"/>
            private double OmegaFromIndex(int index)
            {
                return omegaStart + index * frequencyStep;
            }

            /// <summary>
            /// Floors to the lower frequency slot; values below omegaStart give a negative index,
            /// which callers clamp.
            /// </summary>
            private int OmegaIndex(double draught)
            {
                return (int)Math.Floor((draught - omegaStart) / frequencyStep);
            }

            /// <summary>
            /// Fills one frequency column of the grid: builds the load case for that slot, then
            /// evaluates every period and direction against it.
            /// </summary>
            private sealed class CellWorker
            {
                public KeyValuePair<double, SortedDictionary<double, VesselLoadCase>> periodEntry;

                public double[] omegaKeys;

                public double[,,] gridOut;

                public DataDictionaryCache interpolator;

                internal void FillOmegaIndex(int omegaIndex)
                {
                    double draught = interpolator.OmegaFromIndex(omegaIndex);
                    SortedDictionary<double, VesselLoadCase> value = periodEntry.Value;
                    // Default for slots at or below the first key is the first entry, clamping low
                    // values.
                    VesselLoadCase headingSpeedDictionary = value[omegaKeys[0]];
                    if (draught >= Enumerable.Last<double>(omegaKeys))
                    {
                        headingSpeedDictionary = periodEntry.Value[Enumerable.Last<double>(omegaKeys)];
                    }
                    else if (draught > omegaKeys[0])
                    {
                        for (int i = 0; i < omegaKeys.Length - 1; i++)
                        {
                            if (omegaKeys[i] <= draught && omegaKeys[i + 1] > draught)
                            {
                                headingSpeedDictionary = value[omegaKeys[i]];
                                // Blend fraction between the two bracketing keys; a fraction of 0
                                // keeps the lower load case without scaling.
                                double harmonicDraught = (draught - omegaKeys[i]) / (omegaKeys[i + 1] - omegaKeys[i]);
                                if (harmonicDraught > 0.0)
                                {
                                    VesselLoadCase headingSpeedDictionary2 = value[omegaKeys[i + 1]];
                                    headingSpeedDictionary = VesselLoadCase.Add(VesselLoadCase.Scale(1.0 - harmonicDraught, headingSpeedDictionary), VesselLoadCase.Scale(harmonicDraught, headingSpeedDictionary2));
                                }
                            }
                        }
                    }
                    // Writes only column omegaIndex, so workers for different columns touch
                    // disjoint cells of gridOut.
                    for (int j = 0; j < GridDepth; j++)
                    {
                        double time = PeriodFromIndex(j);
                        for (int k = 0; k < interpolator.directionCount; k++)
                        {
                            double headingInRadians = interpolator.DirectionFromIndex(k);
                            gridOut[j, k, omegaIndex] = CalculateWaveLoad(time, headingInRadians, true, true, headingSpeedDictionary);
                        }
                    }
                }
            }

            /// <summary>
            /// Holds Func fields for selecting nested dictionary values and speeds; the instance
            /// methods below are the matching implementations.
            /// </summary>
            [Serializable]
            internal sealed class DelegateCache
            {
                public static Func<SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>>, IEnumerable<SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>>> OuterValuesSelector;

                public static Func<SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>, IEnumerable<SortedDictionary<double, VesselLoadCase>>> MiddleValuesSelector;

                public static Func<SortedDictionary<double, VesselLoadCase>, IEnumerable<VesselLoadCase>> InnerValuesSelector;

                public static Func<VesselLoadCase, double> FirstSpeedSelector;

                public static Func<VesselLoadCase, double> SecondSpeedSelector;

                /// <summary>
                /// One shared instance, created once when the type is initialised.
                /// </summary>
                public static readonly DataDictionaryCache.DelegateCache Instance = new DataDictionaryCache.DelegateCache();

                internal IEnumerable<SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>> OuterValues(SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>> source)
                {
                    return source.Values;
                }

                internal IEnumerable<SortedDictionary<double, VesselLoadCase>> MiddleValues(SortedDictionary<double, SortedDictionary<double, VesselLoadCase>> source)
                {
                    return source.Values;
                }

                internal IEnumerable<VesselLoadCase> InnerValues(SortedDictionary<double, VesselLoadCase> source)
                {
                    return source.Values;
                }

                internal double ReadSpeed(VesselLoadCase loadCase)
                {
                    return loadCase.Speed;
                }

                internal double ReadSpeedValue(VesselLoadCase loadCase)
                {
                    return loadCase.Speed;
                }
            }
        }

        public class DriftCalculator
        {
            private const double OmegaBucketSize = 0.01;

            readonly Dictionary<int, double> spectrumCache;
            readonly Dictionary<DirectionalResponse, double> spreadingCache;
            readonly Dictionary<DirectionalResponse, double> driftIntegralCache;

            readonly Dictionary<DirectionalResponse, Dictionary<ushort, DriftTerm>> driftTermCache;

            readonly IForceModel spectrum;
            readonly DirectionalSpreading spreading;

            public DriftCalculator(IForceModel forceModel, DirectionalSpreading spreadingModel)
            {
                spectrumCache = new Dictionary<int, double>();
                spreadingCache = new Dictionary<DirectionalResponse, double>();
                driftIntegralCache = new Dictionary<DirectionalResponse, double>();
                driftTermCache = new Dictionary<DirectionalResponse, Dictionary<ushort, DriftTerm>>();

                spectrum = forceModel;
                spreading = spreadingModel;
            }

            public double ComputeSeaStateDrift(VesselLoadCase headingSpeedPair)
            {
                double result = 0;

                // Integrates over direction with the trapezoid rule, pairing each direction with
                // the next and wrapping the last back to the first.
                for (int count = headingSpeedPair.Direction.Count, i = 0; i < count; i++)
                {
                    DirectionalResponse principal = headingSpeedPair.Direction[i];
                    DirectionalResponse secondary = headingSpeedPair.Direction[(i + 1) % count];

                    double principalGamma = SpreadingWeight(principal);
                    double secondaryGamma = SpreadingWeight(secondary);

                    // Directions with zero or negative spreading weight add nothing, so the
                    // response integral is skipped for them.
                    double principalDiameter = principalGamma > 0 ? ResponseIntegral(principal) : 0;
                    double secondaryDiameter = secondaryGamma > 0 ? ResponseIntegral(secondary) : 0;

                    double deltaDirection = secondary.Dir - principal.Dir;
                    // Brings the step into [0, 360) so the wrap from the last direction to the
                    // first counts as a positive interval; from 350 to 10, -340 becomes 20.
                    if (deltaDirection < 0) deltaDirection += 360;
                    if (deltaDirection >= 360) deltaDirection -= 360;
                    // With one direction the pair is that direction with itself, giving a step of
                    // 0; 1.0 makes the sum equal the single value.
                    if (count == 1)
                        deltaDirection = 1.0;

                    result += 0.5 * deltaDirection * (principalGamma * principalDiameter + secondaryGamma * secondaryDiameter);
                }

                return result;
            }

            public DriftTerm ComputeDriftTerm(VesselLoadCase headingSpeedPair, ushort headingIdx)
            {
                DriftTerm result = new DriftTerm();
                DriftTerm tempData = new DriftTerm();
                for (int totalDirections = headingSpeedPair.Direction.Count, i = 0; i < totalDirections; i++)
                {
                    DirectionalResponse principal = headingSpeedPair.Direction[i];
                    DirectionalResponse secondary = headingSpeedPair.Direction[(i + 1) % totalDirections];

                    double principalGamma = SpreadingWeight(principal);
                    double secondaryGamma = SpreadingWeight(secondary);

                    // Zero-weight directions use an empty term instead of computing one; its value
                    // is multiplied by zero anyway.
                    DriftTerm principalSurge = principalGamma > 0 ? DriftTermFor(principal, headingIdx) : tempData;
                    DriftTerm secondarySurge = secondaryGamma > 0 ? DriftTermFor(secondary, headingIdx) : tempData;
                    double deltaDirection = secondary.Dir - principal.Dir;
                    if (deltaDirection < 0) deltaDirection += 360;
                    if (deltaDirection >= 360) deltaDirection -= 360;
                    if (totalDirections == 1)
                        deltaDirection = 1.0;

                    // Same trapezoid over direction as ComputeSeaStateDrift, applied to DriftTerm
                    // values.
                    result = DriftTerm.Add2(result, DriftTerm.Scale(0.5 * deltaDirection, DriftTerm.Add2(DriftTerm.Scale(principalGamma, principalSurge), DriftTerm.Scale(secondaryGamma, secondarySurge))));
                }
                return result;
            }

            private double SpreadingWeight(DirectionalResponse dir1)
            {
                if (spreadingCache.ContainsKey(dir1))
                    return spreadingCache[dir1];

                double gamma = spreading.Evaluate(dir1.Dir);
                spreadingCache.Add(dir1, gamma);

                return gamma;
            }

            /// <summary>
            /// Trapezoid integral over omega of surge drift RAO times spectrum, cached per
            /// direction.
            /// </summary>
            private double ResponseIntegral(DirectionalResponse dir1)
            {
                MotionResponse[] responses = dir1.Response;
                if (driftIntegralCache.ContainsKey(dir1))
                    return driftIntegralCache[dir1];

                double result = 0;
                for (int count = responses.Length, i = 0; i < count; i++)
                {
                    double d_omega;
                    double data;
                    if (i == 0)
                    {
                        // First interval runs from omega 0 to the first sample, averaging the
                        // sample value with 0 at the origin.
                        d_omega=responses[i].Omega ;
                        data = 0.5 * responses[i].SurgeWaveDriftRAO * CachedSpectrum(responses[i].Omega);
                    }
                    else
                    {
                        d_omega = responses[i].Omega - responses[i - 1].Omega;
                        data = 0.5 * (responses[i].SurgeWaveDriftRAO * CachedSpectrum(responses[i].Omega) +
                                    responses[i-1].SurgeWaveDriftRAO * CachedSpectrum(responses[i - 1].Omega));
                    }

                    result += d_omega * data;

                }
                driftIntegralCache.Add(dir1, result);

                return result;
            }

            private DriftTerm DriftTermFor(DirectionalResponse dir1, ushort headingIndex)
            {
                MotionResponse[] responses = dir1.Response;
                
                // Cached per direction and per exponent, since Power makes the result depend on
                // headingIndex.
                if (driftTermCache.ContainsKey(dir1))
                    if (driftTermCache[dir1].ContainsKey(headingIndex))
                        return driftTermCache[dir1][headingIndex];

                if (!driftTermCache.ContainsKey(dir1))
                    driftTermCache.Add(dir1, new Dictionary<ushort, DriftTerm>());
                
                DriftTerm result = new DriftTerm();
                for (int count = responses.Length, i = 0; i < count; i++)
                {
                    DriftTerm nat_per_idx;

                    double CAOmegai = CachedSpectrum(responses[i].Omega);
                    double d_omega;
                    if (i == 0)
                    {
                       d_omega = responses[i].Omega;
                       // Each sample is weighted by spectrum times omega raised to headingIndex,
                       // then the trapezoid rule is applied as in ResponseIntegral.
                       nat_per_idx = DriftTerm.Scale(0.5, DriftTerm.Scale(DriftTerm.Scale(new DriftTerm(responses[i]), CAOmegai), Power(responses[i].Omega, headingIndex)));
                    }
                    else
                    {
                        d_omega = responses[i].Omega - responses[i - 1].Omega;

                       nat_per_idx = DriftTerm.Scale(0.5, DriftTerm.Add2(DriftTerm.Scale(DriftTerm.Scale(new DriftTerm(responses[i]), CAOmegai), Power(responses[i].Omega, headingIndex)),
                                DriftTerm.Scale(DriftTerm.Scale(new DriftTerm(responses[i - 1]), CachedSpectrum(responses[i - 1].Omega)), Power(responses[i - 1].Omega, headingIndex))));

                    }

                    result = DriftTerm.Add2(result, DriftTerm.Scale(d_omega, nat_per_idx));
                }
                driftTermCache[dir1].Add(headingIndex, result);

                return result;
            }

            /// <summary>
            /// Integer power by repeated multiplication; exponent 0 gives 1 and exponent 3 gives
            /// value * value * value.
            /// </summary>
            private static double Power(double value, ushort exponent)
            {
                if (exponent == 0)
                    return 1;
                double res = value;
                for (ushort i = 1; i < exponent; i++)
                    res *= value;
                return res;
            }

            private double CachedSpectrum(double periodIndex)
            {
                // Frequencies sharing a 0.01 bucket share one cached value: 0.503 and 0.509 both
                // map to key 50. The cast truncates toward zero.
                int periodLookupKey = (int)(periodIndex / OmegaBucketSize);
                if (spectrumCache.ContainsKey(periodLookupKey))
                    return spectrumCache[periodLookupKey];
                double result = spectrum.Evaluate(periodIndex);
                spectrumCache.Add(periodLookupKey, result);
                return result;
            }
        }

        /// <summary>
        /// Represents a single wave direction in degrees.
        /// </summary>
        public class SingleDirectionSpreading : DirectionalSpreading
        {
            readonly double waveDirection;

            public SingleDirectionSpreading(double direction) => waveDirection = direction;

            /// <summary>
            /// Gets the wave direction.
            /// </summary>
            public double WaveDirection => waveDirection;

            /// <summary>
            /// Returns 1 if provided a value that is within 0.1 degrees of the this.WaveDirection. Returns 0 otherwise.
            /// </summary>
            /// <param name="headingInDeg"></param>
            /// <returns>a 1 or a 0</returns>
            public double Evaluate(double headingInDeg)
            {
                // Reduces the absolute difference modulo 360, so a difference of exactly 360 gives
                // 0 and matches. A difference of 359.95 stays 359.95 and does not match.
                var x = Math.Abs(headingInDeg - WaveDirection) % 360;
                return x < 0.1 ? 1 : 0;
            }
        }

        public partial class AlternatePhaseModel : DirectionalSpreading
        {
            const double CosineLimit = 90;
            readonly double meanDirection;
        }
    }
}
