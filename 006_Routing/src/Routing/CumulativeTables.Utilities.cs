/*
 * Finds wave heights and interpolated vessel response records from tabulated data, using piecewise
 * interpolation throughout. GetSeriesValue walks AngleCoefficientTable by height band, then
 * heading angle, then ratio, through InterpolateByAngle and GetCoefficient. SolveWaveHeight copies
 * its inputs into instance fields and hands EvaluateAddedResistance to a root finder, which calls
 * it once per trial height, so two overlapping calls on one instance would overwrite each other's
 * inputs. DataDictionaryBuilder groups VesselLoadCase records into nested sorted dictionaries
 * keyed by draught, trim, Kmt minus Kg and speed. CalculationOptions takes that nested table and
 * blends records from it at any query point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing {
    public partial class CumulativeTables : IWaveResponseModel {

        #region Utilities
        /// <summary>
        /// Picks one of five height bands and interpolates between two blocks of seven table rows,
        /// at offsets 0, 7, 14, 21 and 28, each block first reduced to one value by heading angle;
        /// for example height 1.5 falls in the 1.1 to 2.01 band and uses the blocks at offsets 7
        /// and 14.
        /// </summary>
        private static double GetSeriesValue(double ratio, double height, double angle) {
            // Any height below 0.49, including negative ones, returns the fixed value 1 without
            // reading the table.
            if(height < 0.49)
                return 1;
            if(height < 1.1)
                return Interpolation.Interpolate(0.49, 1.1, height, InterpolateByAngle(ratio, 0, angle), InterpolateByAngle(ratio, 7, angle));
            if(height < 2.01) 
                return Interpolation.Interpolate(1.1, 2.01, height, InterpolateByAngle(ratio, 7, angle), InterpolateByAngle(ratio, 14, angle));
            if(height < 3.23)
                return Interpolation.Interpolate(2.01, 3.23, height, InterpolateByAngle(ratio, 14, angle), InterpolateByAngle(ratio, 21, angle));
            // At 5.06 and above no height interpolation is done, and the last block at offset 28
            // is used on its own.
            if(height < 5.06) 
                return Interpolation.Interpolate(3.23, 5.06, height, InterpolateByAngle(ratio, 21, angle), InterpolateByAngle(ratio, 28, angle));
            else
                return InterpolateByAngle(ratio, 28, angle);
        }
        /// <summary>
        /// Reduces a block of seven consecutive rows, starting at offset, to one value by
        /// interpolating across 30-degree bands from 0 to 180 degrees; for example 75 degrees lies
        /// in the 60 to 90 band and uses rows offset+2 and offset+3.
        /// </summary>
        private static double InterpolateByAngle(double ratio, int offset, double angle) {
            // Taking the absolute value makes a heading of -45 give the same result as 45.
            angle = Math.Abs(angle);
            if(angle < 30)
                return Interpolation.Interpolate(0, 30, angle, GetCoefficient(ratio, offset), GetCoefficient(ratio, offset + 1));
            if(angle < 60)
                return Interpolation.Interpolate(30, 60, angle, GetCoefficient(ratio, offset + 1), GetCoefficient(ratio, offset + 2));
            if(angle < 90)
                return Interpolation.Interpolate(60, 90, angle, GetCoefficient(ratio, offset + 2), GetCoefficient(ratio, offset + 3));
            if(angle < 120) 
                return Interpolation.Interpolate(90, 120, angle, GetCoefficient(ratio, offset + 3), GetCoefficient(ratio, offset + 4));
            if(angle < 150)
                return Interpolation.Interpolate(120, 150, angle, GetCoefficient(ratio, offset + 4), GetCoefficient(ratio, offset + 5));
            // Angles above 180, and NaN, for which every comparison is false, fall through and
            // return 0.
            if(angle <= 180) 
                return Interpolation.Interpolate(150, 180, angle, GetCoefficient(ratio, offset + 5), GetCoefficient(ratio, offset + 6));
            else 
                return 0;
        }
        /// <summary>
        /// Reads only columns 1 and 2 of the row and interpolates between them by ratio, holding
        /// column 1 below 0.55 and column 2 above 0.8. The index has to be a valid row of
        /// AngleCoefficientTable.
        /// </summary>
        private static double GetCoefficient(double ratio, int index) {
            double[] row = AngleCoefficientTable[index];
            if(ratio < 0.55)
                return row[1];
            if(ratio <= 0.8)
                return Interpolation.Interpolate( 0.55, 0.8, ratio, row[1], row[2]);
            else
                return row[2];
        }
        
        #endregion
        /// <summary>
        /// The inputs are stored in fields because the solver's Transform delegate passes only the
        /// trial value. EvaluateAddedResistance reads the fields back on every iteration.
        /// </summary>
        public double SolveWaveHeight(
            double length,
            double waterlineLength,
            double breadth,
            double draught,
            double trim,
            double verticalCentre,
            double coefficient,
            double speed,
            double target,
            double heading,
            double? period
            ) {

            // These fields must be set before the solver is built, because EvaluateAddedResistance
            // reads them on each trial height.
            this.ShipLength = length;
            this.WaterlineLength= waterlineLength;
            this.ShipBreadth= breadth;
            this.ShipDraught= draught;
            this.ShipTrim= trim;
            this.VerticalCentre= verticalCentre;
            this.BlockCoefficient= coefficient;
            this.ShipSpeed= speed;
            this.WaveHeading= heading;
            this.WavePeriod = period;

            BrentDekkerSolver _se = new BrentDekkerSolver(new Transform(EvaluateAddedResistance), 100, 0.01);

            try {
                // Searches heights from 0 to 10 for the one at which EvaluateAddedResistance
                // equals target.
                return _se.SolveForTarget(0, 10, target, true);
            }
            catch(Exception ex) {
                // Any failure is rethrown as a PropulsionModuleException that carries only the
                // original message, so the original exception type and stack trace are lost.
                throw new LORVETRO.Propulsion.PropulsionModuleException("Error from C#: " + ex.Message);
            }
        }

        /// <summary>
        /// Only the wave height varies between solver iterations; every other input comes from the
        /// fields set by SolveWaveHeight, and the three trailing arguments are always 0.
        /// </summary>
        private double EvaluateAddedResistance(double waveHeight) { 
            return ComputeAddedResistance(
                this.ShipLength, 
                this.WaterlineLength, 
                this.ShipBreadth, 
                this.ShipDraught, 
                this.ShipTrim, 
                this.VerticalCentre, 
                this.BlockCoefficient, 
                this.ShipSpeed, 
                waveHeight, 
                this.WaveHeading,
                this.WavePeriod,
                0,
                0,
                0
            );
        }

        /// <summary>
        /// Grows with the cube of the index, so index 4 gives 0.0149 × 64 = 0.9536.
        /// </summary>
        public static double ScaleIndexToPower(int bft) {
            return 0.0149 * Math.Pow(bft, 3);
        }

        /// <summary>
        /// Inverts the cube law and rounds to the nearest index, so 0.9536 gives 64 and then a cube
        /// root of 4. Negative input is raised to 0, but no upper limit is applied.
        /// </summary>
        public static int ScalePowerToIndexClamped(double hswave) {
            //The inverse of eq above
            return hswave < 0 ? 0 : (int)Math.Round(Math.Pow(hswave / 0.0149, 1.0 / 3.0));
        }

        /// <summary>
        /// Fixed lookup for indices 0 to 9. Any other index, negative ones included, returns 0, the
        /// same as index 0.
        /// </summary>
        public static double GetStandardValue(int bft) {
            switch(bft) {
                case 0: return 0;
                case 1: return 0.05;
                case 2: return 0.3;
                case 3: return 0.875;
                case 4: return 1.875;
                case 5: return 3.25;
                case 6: return 5;
                case 7: return 7.5;
                case 8: return 11.5;
                case 9: return 14;
                default: return 0; // unknown
            }
        }

        /// <summary>
        /// Truncates where ScalePowerToIndexClamped rounds: 0.9 / 0.0149 ≈ 60.4, whose cube root is
        /// about 3.92, so this returns 3 while the clamped version returns 4.
        /// </summary>
        public static int ScalePowerToIndex(double hs) {
            return (int)Math.Pow((hs / 0.0149), (1.0 / 3.0));
        }

        /// <summary>
        /// Orders load cases by trim and then by draught, with null entries placed before all
        /// others.
        /// </summary>
        private class DataPointComparer : IComparer<VesselLoadCase> {
            public int Compare(VesselLoadCase x, VesselLoadCase y) {
                if(x == null && y == null)
                    return 0;
                if(x == null)
                    return -1;
                if(y == null)
                    return 1;
                int result = x.Trim.CompareTo(y.Trim);
                if(result != 0)
                    return result;
                return x.Draught.CompareTo(y.Draught);
            }
        }

        /// <summary>
        /// Orders directional responses by Dir, with null entries first.
        /// </summary>
        private class DirComparer : IComparer<DirectionalResponse> {
            public int Compare(DirectionalResponse x, DirectionalResponse y) {
                if(x == null && y == null)
                    return 0;
                if(x == null)
                    return -1;
                if(y == null)
                    return 1;
                return x.Dir.CompareTo(y.Dir);
            }
        }

        /// <summary>
        /// Orders motion responses by Omega alone, with no null handling.
        /// </summary>
        private class OmegaComparer : IComparer<MotionResponse> {
            public int Compare(MotionResponse x, MotionResponse y) {
                return x.Omega.CompareTo(y.Omega);
            }
        }

        /// <summary>
        /// Orders angle groups by Angle, with null entries first.
        /// </summary>
        private class AngleComparer : IComparer<AngleGroup> {
            public int Compare(AngleGroup x, AngleGroup y) {
                if(x == null && y == null)
                    return 0;
                if(x == null)
                    return -1;
                if(y == null)
                    return 1;
                return x.Angle.CompareTo(y.Angle);
            }
        }

        /// <summary>
        /// Orders draught cases by draught, with null entries first.
        /// </summary>
        private class DraughtComparer : IComparer<DraughtCase> {
            public int Compare(DraughtCase x, DraughtCase y) {
                if(x == null && y == null)
                    return 0;
                if(x == null)
                    return -1;
                if(y == null)
                    return 1;
                return x.Draught.CompareTo(y.Draught);
            }
        }

        /// <summary>
        /// Builds the nested lookup table once, in the constructor. Values that lie within a
        /// tolerance of an existing key are merged into that key's bucket instead of creating a new
        /// one.
        /// </summary>
        private class DataDictionaryBuilder {
            /// <summary>
            /// The levels run from the outside in as draught, trim, Kmt minus Kg, and speed, and
            /// each leaf holds one VesselLoadCase.
            /// </summary>
            private SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>>> dataDict;
            private const double SpeedTolerance = 0.1;
            private const double TrimTolerance = 0.1;
            private const double DirTolerance = 0.01;
            private const double DraughtTolerance = 0.1;

            public DataDictionaryBuilder(List<VesselLoadCase> records) {
                Load(records);
            }

            public SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>>> DataDict {
                get { return dataDict; }
                private set { dataDict = value; }
            }

            private void Load(List<VesselLoadCase> records) {
                // A null or empty list is rejected, so every table this class builds has at least
                // one key at each level.
                if(records == null || records.Count == 0)
                    throw new ArgumentException(ResourceStrings.GetString(400878));

                DataDict = new SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>>>();
                VesselLoadCase first = null;
                foreach(VesselLoadCase record in records) {
                    // The first record is the reference, and every later record must match it in
                    // direction count, in each Dir to within 0.01, and in each response length;
                    // the first mismatch throws before that record is added.
                    if(first == null) {
                        first = record;
                    }
                    else {
                        if(first.Direction.Count != record.Direction.Count)
                            throw new ArgumentException(string.Format(ResourceStrings.GetString(469813), first.Direction.Count, record.Direction.Count));

                        for(int k = 0; k < first.Direction.Count; k++) {
                            if(Math.Abs(first.Direction[k].Dir - record.Direction[k].Dir) > DirTolerance)
                                throw new ArgumentException(string.Format(ResourceStrings.GetString(469955), first.Direction[k].Dir, record.Direction[k].Dir));
                            if(first.Direction[k].Response.Length != record.Direction[k].Response.Length)
                                throw new ArgumentException(string.Format(ResourceStrings.GetString(470076), first.Direction[k].Dir, first.Direction[k].Response.Length, record.Direction[k].Response.Length));
                        }
                    }
                    // The first record passes no checks and is added like every other record.
                    AddRecord(record);
                }
            }

            private void AddRecord(VesselLoadCase record) {
                InsertByDraught(record);
            }

            private void InsertByDraught(VesselLoadCase record) {
                SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>> draughtLevel = GetOrCreateDraughtLevel(record);
                InsertByTrim(record, draughtLevel);
            }

            private static void InsertByTrim(VesselLoadCase record, SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>> draughtLevel) {
                SortedDictionary<double, SortedDictionary<double, VesselLoadCase>> trimLevel = GetOrCreateTrimLevel(record, draughtLevel);
                InsertByKmt(record, trimLevel);
            }

            private static void InsertByKmt(VesselLoadCase record, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>> trimLevel) {
                SortedDictionary<double, VesselLoadCase> kmtLevel = GetOrCreateKmtLevel(record, trimLevel);
                AddBySpeed(record, kmtLevel);
            }

            private static void AddBySpeed(VesselLoadCase record, IDictionary<double, VesselLoadCase> kmtLevel) {
                // Speed is matched exactly, with no tolerance; if two records share a speed within
                // one bucket, the first one is kept and the later one is dropped without an error.
                if(!kmtLevel.ContainsKey(record.Speed))
                    kmtLevel.Add(record.Speed, record);
            }

            private static SortedDictionary<double, VesselLoadCase> GetOrCreateKmtLevel(VesselLoadCase record, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>> trimLevel) {
                // Buckets on Kmt minus Kg with a tolerance of 0.1. Keys come out of a
                // SortedDictionary in ascending order, so matches[0] is the smallest matching key.
                List<double> matches = trimLevel.Keys.Where(key => Math.Abs(key - (record.Kmt - record.Kg)) < 0.1).ToList();
                if(matches.Count > 0)
                    return trimLevel[matches[0]];

                SortedDictionary<double, VesselLoadCase> level = new SortedDictionary<double, VesselLoadCase>();
                // A new bucket is keyed by the first value that created it; for example, with a
                // key at 2.00, a record at 2.05 joins it, but a later record at 2.15 starts a new
                // key even though it is within 0.1 of 2.05.
                trimLevel.Add(record.Kmt - record.Kg, level);
                return level;
            }

            private static SortedDictionary<double, SortedDictionary<double, VesselLoadCase>> GetOrCreateTrimLevel(VesselLoadCase record, SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>> draughtLevel) {
                // Trim buckets follow the same rule, with a tolerance of 0.1 applied to the
                // bucket's first trim value.
                List<double> matches = draughtLevel.Keys.Where(key => Math.Abs(key - record.Trim) < TrimTolerance).ToList();
                if(matches.Count > 0)
                    return draughtLevel[matches[0]];

                SortedDictionary<double, SortedDictionary<double, VesselLoadCase>> level = new SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>();
                draughtLevel.Add(record.Trim, level);
                return level;
            }

            private SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>> GetOrCreateDraughtLevel(VesselLoadCase record) {
                // Draught buckets at the outer level use the same first-value rule with a
                // tolerance of 0.1.
                List<double> matches = DataDict.Keys.Where(key => Math.Abs(key - record.Draught) < DraughtTolerance).ToList();
                if(matches.Count > 0)
                    return DataDict[matches[0]];

                SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>> level = new SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>>();
                DataDict.Add(record.Draught, level);
                return level;
            }
        }

        /// <summary>
        /// Holds a reference to the builder's nested table, not a copy, and interpolates one level
        /// at a time. A query that falls strictly inside every level blends up to 2^4 = 16 leaf
        /// records.
        /// </summary>
        private class CalculationOptions {
            private readonly SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>>> table;

            public CalculationOptions(SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>>> table) {
                this.table = table;
            }

            public VesselLoadCase Interpolate3(double draught, double trim, double kmt, double speed) {
                return InterpolateSpeed(draught, trim, kmt, speed);
            }

            /// <summary>
            /// Works on the outer keys, which are draught values. A draught outside the key range
            /// is held at the nearest end bucket rather than extrapolated.
            /// </summary>
            private VesselLoadCase InterpolateSpeed(double draught, double trim, double kmt, double speed) {
                double[] keys = table.Keys.ToArray();
                if(keys.Length == 1 || draught <= keys[0])
                    return InterpolateTrim(trim, kmt, speed, table[keys[0]]);
                double last = keys.Last();
                if(draught >= last)
                    return InterpolateTrim(trim, kmt, speed, table[last]);

                for(int i = 0; i < keys.Length - 1; i++) {
                    if(keys[i] <= draught && keys[i + 1] > draught) {
                        // For example, keys 5 and 7 with draught 5.5 give a fraction of 0.25, so
                        // the result is 0.75 of the lower blend plus 0.25 of the upper blend.
                        double fraction = (draught - keys[i]) / (keys[i + 1] - keys[i]);
                        VesselLoadCase lower = InterpolateTrim(trim, kmt, speed, table[keys[i]]);
                        // A query that sits exactly on a key gives a fraction of 0, and the blend
                        // with the next bucket is skipped.
                        if(fraction > 0)
                            return BlendRecords(fraction, lower, InterpolateTrim(trim, kmt, speed, table[keys[i + 1]]));
                        return lower;
                    }
                }
                // Reached only when no bracket matches, for instance with a NaN input, because
                // every comparison with NaN is false.
                return null;
            }

            /// <summary>
            /// Same bracketing as the outer level, applied to the trim keys and then passed down to
            /// the Kmt minus Kg level.
            /// </summary>
            private static VesselLoadCase InterpolateTrim(double trim, double kmt, double speed, SortedDictionary<double, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>>> level) {
                double[] keys = level.Keys.ToArray();
                if(keys.Length == 1 || trim <= keys[0])
                    return InterpolateDraught(kmt, speed, level[keys[0]]);
                double last = keys.Last();
                if(trim >= last)
                    return InterpolateDraught(kmt, speed, level[last]);

                for(int i = 0; i < keys.Length - 1; i++) {
                    if(keys[i] <= trim && keys[i + 1] > trim) {
                        double fraction = (trim - keys[i]) / (keys[i + 1] - keys[i]);
                        VesselLoadCase lower = InterpolateDraught(kmt, speed, level[keys[i]]);
                        if(fraction > 0)
                            return BlendRecords(fraction, lower, InterpolateDraught(kmt, speed, level[keys[i + 1]]));
                        return lower;
                    }
                }
                return null;
            }

            /// <summary>
            /// The kmt argument is compared against keys that hold Kmt minus Kg values, so a caller
            /// has to pass that difference for the match to work.
            /// </summary>
            private static VesselLoadCase InterpolateDraught(double kmt, double speed, SortedDictionary<double, SortedDictionary<double, VesselLoadCase>> level) {
                double[] keys = level.Keys.ToArray();
                if(keys.Length == 1 || kmt <= keys[0])
                    return InterpolateKmt(speed, level[keys[0]]);
                double last = keys.Last();
                if(kmt >= last)
                    return InterpolateKmt(speed, level[last]);

                for(int i = 0; i < keys.Length - 1; i++) {
                    if(keys[i] <= kmt && keys[i + 1] > kmt) {
                        double fraction = (kmt - keys[i]) / (keys[i + 1] - keys[i]);
                        VesselLoadCase lower = InterpolateKmt(speed, level[keys[i]]);
                        if(fraction > 0)
                            return BlendRecords(fraction, lower, InterpolateKmt(speed, level[keys[i + 1]]));
                        return lower;
                    }
                }
                return null;
            }

            /// <summary>
            /// At the speed level, boundary and exact-key cases return the stored VesselLoadCase
            /// objects themselves, not blended results.
            /// </summary>
            private static VesselLoadCase InterpolateKmt(double speed, SortedDictionary<double, VesselLoadCase> level) {
                double[] keys = level.Keys.ToArray();
                if(keys.Length == 1 || speed <= keys[0])
                    return level[keys[0]];
                double last = keys.Last();
                if(speed >= last)
                    return level[last];

                for(int i = 0; i < keys.Length - 1; i++) {
                    if(keys[i] <= speed && keys[i + 1] > speed) {
                        VesselLoadCase lower = level[keys[i]];
                        double fraction = (speed - keys[i]) / (keys[i + 1] - keys[i]);
                        if(fraction > 0)
                            return BlendRecords(fraction, lower, level[keys[i + 1]]);
                        return lower;
                    }
                }
                return null;
            }

            /// <summary>
            /// Weights lower by 1 − fraction and upper by fraction, so fraction 0.25 gives 0.75 ×
            /// lower + 0.25 × upper, built with VesselLoadCase.Scale and VesselLoadCase.Add.
            /// </summary>
            private static VesselLoadCase BlendRecords(double fraction, VesselLoadCase lower, VesselLoadCase upper) {
                return VesselLoadCase.Add(VesselLoadCase.Scale(1 - fraction, lower), VesselLoadCase.Scale(fraction, upper));
            }
        }
    }
}
