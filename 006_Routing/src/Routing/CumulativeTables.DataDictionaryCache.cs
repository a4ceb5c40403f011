/*
 * Second-order drift coefficients are combined and moved to an offset point by DriftTerm, while
 * DataDictionaryCache turns a four-level sorted tree of VesselLoadCase entries into
 * three-dimensional grids and samples them. The constructor does all the setup at once: it sizes
 * the direction and frequency bins from the tree's contents, copies the tree's first three levels
 * into gridCache, and fills one grid per third-level entry in parallel, one frequency index at a
 * time. SampleField keeps one position-dependent grid and rebuilds it only when x, y or z moves
 * more than 0.05 from the cached position. It then blends eight grid corners using indices and
 * weights that UpdateWeights sets for the requested period, direction and omega.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Routing
{
    public partial class CumulativeTables : IWaveResponseModel
    {
        public partial struct DriftTerm
        {
            public double Surge2 { get { return surge2; } private set { surge2 = value; } }
            public double Sway2 { get { return sway2; } private set { sway2 = value; } }
            public double Heave2 { get { return heave2; } private set { heave2 = value; } }
            public double Roll2 { get { return roll2; } private set { roll2 = value; } }
            public double Pitch2 { get { return pitch2; } private set { pitch2 = value; } }
            public double Yaw2 { get { return yaw2; } private set { yaw2 = value; } }
            public double SurgePitch { get { return surgePitch; } private set { surgePitch = value; } }
            public double SurgeYaw { get { return surgeYaw; } private set { surgeYaw = value; } }
            public double PitchYaw { get { return pitchYaw; } private set { pitchYaw = value; } }
            public double SwayRoll { get { return swayRoll; } private set { swayRoll = value; } }
            public double SwayYaw { get { return swayYaw; } private set { swayYaw = value; } }
            public double RollYaw { get { return rollYaw; } private set { rollYaw = value; } }
            public double HeaveRoll { get { return heaveRoll; } private set { heaveRoll = value; } }
            public double HeavePitch { get { return heavePitch; } private set { heavePitch = value; } }
            public double RollPitch { get { return rollPitch; } private set { rollPitch = value; } }

            /// <summary>
            /// Adds all fifteen coefficients component by component. Combined with Scale this gives
            /// linear blends, for example Add2(Scale(0.25, a), Scale(0.75, b)) for a
            /// quarter-to-three-quarter mix of a and b.
            /// </summary>
            public static DriftTerm Add2(DriftTerm left, DriftTerm right)
            {
                return new DriftTerm
                {
                    Surge2 = left.Surge2 + right.Surge2,
                    Sway2 = left.Sway2 + right.Sway2,
                    Heave2 = left.Heave2 + right.Heave2,
                    Roll2 = left.Roll2 + right.Roll2,
                    Pitch2 = left.Pitch2 + right.Pitch2,
                    Yaw2 = left.Yaw2 + right.Yaw2,

                    SurgePitch = left.SurgePitch + right.SurgePitch,
                    SurgeYaw = left.SurgeYaw + right.SurgeYaw,
                    PitchYaw = left.PitchYaw + right.PitchYaw,
                    SwayRoll = left.SwayRoll + right.SwayRoll,
                    SwayYaw = left.SwayYaw + right.SwayYaw,
                    RollYaw = left.RollYaw + right.RollYaw,
                    HeaveRoll = left.HeaveRoll + right.HeaveRoll,
                    HeavePitch = left.HeavePitch + right.HeavePitch,
                    RollPitch = left.RollPitch + right.RollPitch
                };
            }

            /// <summary>
            /// Multiplies every coefficient by factor. A factor of 0 gives an all-zero term, and a
            /// negative factor flips every sign.
            /// </summary>
            public static DriftTerm Scale(double factor, DriftTerm term)
            {
                return new DriftTerm
                {
                    Surge2 = factor * term.Surge2,
                    Sway2 = factor * term.Sway2,
                    Heave2 = factor * term.Heave2,
                    Roll2 = factor * term.Roll2,
                    Pitch2 = factor * term.Pitch2,
                    Yaw2 = factor * term.Yaw2,

                    SurgePitch = factor * term.SurgePitch,
                    SurgeYaw = factor * term.SurgeYaw,
                    PitchYaw = factor * term.PitchYaw,
                    SwayRoll = factor * term.SwayRoll,
                    SwayYaw = factor * term.SwayYaw,
                    RollYaw = factor * term.RollYaw,
                    HeaveRoll = factor * term.HeaveRoll,
                    HeavePitch = factor * term.HeavePitch,
                    RollPitch = factor * term.RollPitch
                };
            }


            /// <summary>
            /// Argument-order overload that forwards to the other Scale, so both orders give
            /// identical results.
            /// </summary>
            public static DriftTerm Scale(DriftTerm term, double factor)
            {
                return Scale(factor, term);
            }

            private static double Square(double value)
            {
                return value * value;
            }

            /// <summary>
            /// Multiplies the two amplitudes by the cosine of their phase difference. Amplitudes 2
            /// and 3 give 6 when the phases match and about 0 when they differ by π/2.
            /// </summary>
            private static double CosineTerm(double amplitudeA, double phaseA, double amplitudeB, double phaseB)
            {
                return amplitudeA * amplitudeB * Math.Cos(phaseA - phaseB);
            }

            /// <summary>
            /// Moves the translational drift terms to a point offset from the reference by (x, y,
            /// z), using the squared and cross rotational coefficients. With offset (0, 0, 2),
            /// Surge2 = 3, Pitch2 = 1 and SurgePitch = 0.5 (all others zero), Surge = 3 + 4·1 +
            /// 2·2·0.5 = 9. Roll, Pitch and Yaw are copied unchanged because the offset does not
            /// enter them.
            /// </summary>
            internal MotionVector ToMotionVector(MotionOffset offset)
            {
                var x = offset.X;
                var y = offset.Y;
                var z = offset.Z;

                // Squares and pairwise products are computed once here because each appears in
                // more than one of the three translational sums below.
                var XX = x * x;
                var YY = y * y;
                var ZZ = z * z;

                var XY = x * y;
                var XZ = x * z;
                var YZ = y * z;

                return new MotionVector
                {
                    Surge = Surge2 + ZZ * Pitch2 + YY * Yaw2 + 2 * z * SurgePitch -
                                2 * y * SurgeYaw - 2 * (YZ) * PitchYaw,
                    Sway = Sway2 + XX * Yaw2 + ZZ * Roll2 + 2 * x * SwayYaw -
                                2 * z * SwayRoll - 2 * XZ * RollYaw,
                    Heave = Heave2 + YY * Roll2 + XX * Pitch2 + 2 * y * HeaveRoll -
                                2 * x * HeavePitch - 2 * XY * RollPitch,
                    Roll = Roll2,
                    Pitch = Pitch2,
                    Yaw = Yaw2
                };
            }


        }

        public partial class DataDictionaryCache
        {
            /// <summary>
            /// Four nested levels keyed by double, with VesselLoadCase at the leaves. Sorted keys
            /// make traversal ordered, so gridCache is built in the same key order.
            /// </summary>
            private readonly System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, VesselLoadCase>>>> spectrumTree;

            private double directionStep = 1.0;
            private double frequencyStep = 1.0;

            /// <summary>
            /// Mirrors the first three key levels of spectrumTree and holds one precomputed grid
            /// for each third-level key.
            /// </summary>
            private System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, double[,,]>>> gridCache;

            private const double DefaultScale = 1.0;
            private const double DefaultWeight = 1.0;
            private const int GridDepth = 30;

            /// <summary>
            /// Set in InitializeGrid and used as the second and third dimensions of every grid.
            /// </summary>
            private int directionCount;
            private readonly double directionStart;  
            private int frequencyCount;
            private double omegaStart;

            /// <summary>
            /// Single-entry cache: grid is valid for (cachedX, cachedY, cachedZ) once gridReady is
            /// true. Until then the cached coordinates are meaningless.
            /// </summary>
            private bool gridReady;
            private double cachedX;
            private double cachedY;
            private double cachedZ;
            private double[,,] grid;

            /// <summary>
            /// Written by UpdateWeights on every SampleField call and read straight after it. As
            /// instance fields, each call overwrites the previous call's values.
            /// </summary>
            private int periodLowIndex;
            private int periodHighIndex;
            private double periodLowWeight;
            private double periodHighWeight;
            private int directionLowIndex;
            private int directionHighIndex;
            private double directionLowWeight;
            private double directionHighWeight;
            private int omegaLowIndex;
            private int omegaHighIndex;
            private double omegaLowWeight;
            private double omegaHighWeight;

            /// <summary>
            /// Maximum drift per axis before SampleField discards the cached grid and builds a new
            /// one.
            /// </summary>
            private readonly double xTolerance = 0.05;
            private readonly double yTolerance = 0.05;
            private readonly double zTolerance = 0.05;


            /// <summary>
            /// All grid precomputation runs here, so constructing the cache can take time in
            /// proportion to the number of tree entries.
            /// </summary>
            public DataDictionaryCache(
                System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, VesselLoadCase>>>> tree)
            {

                spectrumTree = tree;

                InitializeGrid();
            }

            private void InitializeGrid()
            {
                // Enumerable.First throws on an empty sequence, so every level along the first
                // path of the tree needs at least one entry.
                var outerEntry = spectrumTree.First();
                var middleEntry = outerEntry.Value.First();
                var innerEntry = middleEntry.Value.First();
                var firstCase = innerEntry.Value.First().Value;
                // The direction count of the first load case sets the base count for all grids.
                int baseCount = firstCase.Direction.Count;
                directionCount = baseCount;
                int multiplier = 1;
                // Raises the bin count to at least 24 by trying even multiples of the base count.
                // For a base count of 5 this gives 10, then 20, then 30, and stops at 30. A base
                // count of 24 or more is used as is.
                while (directionCount < 24)
                {
                    directionCount = baseCount * multiplier * 2;
                    multiplier++;
                }
                directionStep = 360.0 / (1.0 * directionCount);
                frequencyStep = 0.1;

                // Flattens all four levels into one list, so the speed range below spans every
                // load case in the tree.
                System.Collections.Generic.List<VesselLoadCase> loadCases = spectrumTree.Values
                    .SelectMany(DelegateCache.Instance.OuterValues)
                    .SelectMany(DelegateCache.Instance.MiddleValues)
                    .SelectMany(DelegateCache.Instance.InnerValues)
                    .ToList();
                // The maximum and the minimum are read through two different delegates, ReadSpeed
                // and ReadSpeedValue.
                double maxValue = loadCases.Max(new Func<VesselLoadCase, double>(DelegateCache.Instance.ReadSpeed));
                double minValue = loadCases.Min(new Func<VesselLoadCase, double>(DelegateCache.Instance.ReadSpeedValue));
                // Snaps the lowest speed value down to the 0.1 step so that bin 0 falls on a step
                // boundary. A minimum of 0.34 and a maximum of 1.87 give omegaStart 0.3 and
                // frequencyCount floor(15.7) + 2 = 17.
                omegaStart = Math.Floor(minValue / frequencyStep) * frequencyStep;
                frequencyCount = (int)Math.Floor((maxValue - omegaStart) / frequencyStep) + 2;

                gridCache = ((
                    new System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double,
                        System.Collections.Generic.SortedDictionary<double, double[,,]>>>()));

                foreach (System.Collections.Generic.KeyValuePair<double, System.Collections.Generic.SortedDictionary<double,
                    System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, VesselLoadCase>>>> outerPair
                    in spectrumTree)
                {
                    System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, double[,,]>> middleGrids = new
                        System.Collections.Generic.SortedDictionary<double, System.Collections.Generic.SortedDictionary<double, double[,,]>>();
                    // The grid dictionaries are created level by level alongside the source tree,
                    // so gridCache has exactly the same outer and middle keys.
                    gridCache.Add(outerPair.Key, middleGrids);

                    foreach (System.Collections.Generic.KeyValuePair<double, System.Collections.Generic.SortedDictionary<double,
                        System.Collections.Generic.SortedDictionary<double, VesselLoadCase>>> middlePair in outerPair.Value)
                    {
                        System.Collections.Generic.SortedDictionary<double, double[,,]> innerGrids = new
                            System.Collections.Generic.SortedDictionary<double, double[,,]>();
                        middleGrids.Add(middlePair.Key, innerGrids);
                        foreach (System.Collections.Generic.KeyValuePair<double,
                            System.Collections.Generic.SortedDictionary<double, VesselLoadCase>> innerPair in middlePair.Value)
                        {
                            // The first dimension has GridDepth = 30 slots. The other two follow
                            // the direction and frequency bin counts computed above.
                            double[,,] cellGrid = new double[GridDepth, directionCount, frequencyCount];
                            CellWorker worker = new CellWorker()
                            {
                                interpolator = this,
                                periodEntry = innerPair,
                                gridOut = cellGrid
                            };

                            // The grid is stored before it is filled. Parallel.For returns only
                            // after every iteration finishes, so it is complete before the loop
                            // moves to the next entry.
                            innerGrids.Add(worker.periodEntry.Key, worker.gridOut);
                            worker.omegaKeys = worker.periodEntry.Value.Keys.ToArray();
                            // Each parallel iteration receives one frequency index from 0 to
                            // frequencyCount − 1. All iterations share the worker and its
                            // omegaKeys array.
                            Parallel.For(0, frequencyCount, worker.FillOmegaIndex);
                        }
                    }
                }
            }

            public double SampleField(double x, double y,
                double z, double period, double direction, double omega)
            {
                // Rebuilds the grid on the first call, or when any coordinate has moved more than
                // its 0.05 tolerance. Smaller moves reuse the grid built for the earlier position.
                if (!gridReady ||
                    Math.Abs(x - cachedX) > xTolerance ||
                    Math.Abs(y - cachedY) > yTolerance ||
                    Math.Abs(z - cachedZ) > zTolerance)
                {
                    grid = BuildGrid(x, y, z);
                    cachedX = x;
                    cachedY = y;
                    cachedZ = z;
                    gridReady = true;
                }

                // Must run after the grid check so that the indices it sets address the current
                // grid.
                UpdateWeights(period, direction, omega);

                // Trilinear interpolation. Within each omega slice the two periods are blended,
                // then the two directions, and finally the two omega slices are combined. With
                // periodLowWeight 0.25, periodHighWeight 0.75 and corner values 2 and 6, the
                // period step gives 0.5 + 4.5 = 5.
                return ((periodLowWeight * grid[periodLowIndex, directionLowIndex, omegaLowIndex] +
                         periodHighWeight * grid[periodHighIndex, directionLowIndex, omegaLowIndex]) *
                        directionLowWeight +
                        (periodLowWeight * grid[periodLowIndex, directionHighIndex, omegaLowIndex] +
                         periodHighWeight * grid[periodHighIndex, directionHighIndex, omegaLowIndex]) * directionHighWeight) *
                       omegaLowWeight +
                       ((periodLowWeight * grid[periodLowIndex, directionLowIndex, omegaHighIndex] +
                         periodHighWeight * grid[periodHighIndex, directionLowIndex, omegaHighIndex]) *
                        directionLowWeight +
                        (periodLowWeight * grid[periodLowIndex, directionHighIndex, omegaHighIndex] +
                         periodHighWeight * grid[periodHighIndex, directionHighIndex, omegaHighIndex]) * directionHighWeight) * omegaHighWeight;
            }

            /// <summary>
            /// Passes SampleField's x, y and z straight to InterpolateGrid. The parameters named
            /// beta and rpm receive y and z.
            /// </summary>
            private double[,,] BuildGrid(double x,
                double beta,
                double rpm)
            {
                return InterpolateGrid(x, beta, rpm);
            }

            /// <summary>
            /// Mixes two grids element by element using (1 − fraction)·first + fraction·second.
            /// Fraction 0 copies first and 1 copies second, and 0.25 applied to values 4 and 8
            /// gives 5. Sizes come from first, so second must be at least as large in every
            /// dimension. A fraction outside 0 to 1 extrapolates beyond the two grids.
            /// </summary>
            private static double[,,] Blend(double fraction, double[,,] first, double[,,] second)
            {
                int length0 = first.GetLength(0);
                int length1 = first.GetLength(1);
                int length2 = first.GetLength(2);

                double[,,] r1 = new double[length0, length1,
                    length2];

                for (int i = 0; i < length0; i++)
                for (int j = 0; j < length1; j++)
                for (int k = 0; k < length2; k++)
                {
                    r1[i, j, k] =
                        (1.0 - fraction) * first[i, j, k] +
                        fraction * second[i, j, k];
                }
                return r1;
            }

        }
    }
}
