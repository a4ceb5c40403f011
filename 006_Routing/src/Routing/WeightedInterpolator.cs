using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Keeps reference samples and their spread in T, Trim and V. It weighs each sample by one over
    /// its squared normalised distance from a queried condition.
    /// </summary>
    internal class WeightedInterpolator
    {
        private double draught; // T
        private double trim; // Trim
        private double velocity; // V
        private double draughtRange; //T Range
        private double trimRange; //Trim Range
        private double velocityRange; //V Range

        /// <summary>
        /// Nothing in this class sets or reads this flag. Callers are the ones who decide its
        /// value.
        /// </summary>
        private bool parametersCalculated = false; // Are .T, .Trim, .V, .TRange, .TrimRange, .VRange parameters calculated?

        //conditions for RSW
        private WeightedInterpolator.CorrectionModel rswCorrection;

        //conditions for WFT
        private WeightedInterpolator.CorrectionModel wftCorrection;

        //this is Fuel Specific Observer
        private System.Collections.Generic.List<WeightedInterpolator.SamplePoint> samples;

        /// <summary>
        /// A factor of 1 means that no correction is applied until a value is set.
        /// </summary>
        private double rswCorr = 1; //Default RSWCorr
        private double wftCorr = 1; // Default WFTCorr

        /// <summary>
        /// Creates the interpolator with default RSW and WFT correction conditions.
        /// </summary>
        public WeightedInterpolator()
        {
            // Both correction models start with a factor of 1 and all reference values at zero, so
            // neither property is null after construction.
            RSWCorrection = new WeightedInterpolator.CorrectionModel();
            WFTCorrection = new WeightedInterpolator.CorrectionModel();
        }

        /// <summary>
        /// T
        /// </summary>
        public double Draught
        {
            get
            {
                return this.draught;
            }
            set
            {
                this.draught = value;
            }
        }

        /// <summary>
        /// Trim
        /// </summary>
        public double Trim
        {
            get
            {
                return this.trim;
            }
            set
            {
                this.trim = value;
            }
        }

        /// <summary>
        /// V
        /// </summary>
        public double Velocity
        {
            get
            {
                return this.velocity;
            }
            set
            {
                this.velocity = value;
            }
        }

        /// <summary>
        /// T Range this is used to compute distances in observer
        /// </summary>
        public double TRange
        {
            get
            {
                return this.draughtRange;
            }
            set
            {
                this.draughtRange = value;
            }
        }

        /// <summary>
        /// Trim Range this is used to compute distance in observer
        /// </summary>
        public double TrimRange
        {
            get
            {
                return this.trimRange;
            }
            set
            {
                this.trimRange = value;
            }
        }

        /// <summary>
        /// V Range this is used to compute distances in observer
        /// </summary>
        public double VRange
        {
            get
            {
                return this.velocityRange;
            }
            set
            {
                this.velocityRange = value;
            }
        }

        /// <summary>
        /// RSW correction value
        /// </summary>
        public double RSWCorr
        {
            get
            {
                return this.rswCorr;
            }
            set
            {
                this.rswCorr = value;
            }
        }

        /// <summary>
        /// WFT correction value
        /// </summary>
        public double WFTCorr
        {
            get
            {
                return this.wftCorr;
            }
            set
            {
                this.wftCorr = value;
            }
        }

        /// <summary>
        /// Indicate weather the T, V, Trim and all Range parameters have been calculated
        /// </summary>
        public bool ParametersCalculated
        {
            get
            {
                return this.parametersCalculated;
            }
            set
            {
                this.parametersCalculated = value;
            }
        }

        /// <summary>
        /// Get or set RSW Correction conditions
        /// </summary>
        public WeightedInterpolator.CorrectionModel RSWCorrection
        {
            get
            {
                return this.rswCorrection;
            }
            set
            {
                this.rswCorrection = value;
            }
        }

        /// <summary>
        /// Get or set WFT conditions
        /// </summary>
        public WeightedInterpolator.CorrectionModel WFTCorrection
        {
            get
            {
                return this.wftCorrection;
            }
            set
            {
                this.wftCorrection = value;
            }
        }

        /// <summary>
        /// Get or set the Fuel Specific Observer
        /// </summary>
        public System.Collections.Generic.List<WeightedInterpolator.SamplePoint> Samples
        {
            get
            {
                return this.samples;
            }
            set
            {
                this.samples = value;
            }
        }

        /// <summary>
        /// Adds a sample to the observer and updates the T, Trim and V ranges.
        /// </summary>
        /// <param name="draught"></param>
        /// <param name="trim"></param>
        /// <param name="velocity"></param>
        /// <param name="pressure"></param>
        /// <param name="tewa"></param>
        /// <param name="nominalValue"></param>
        /// <param name="preDrop"></param>
        public void AddSample(double draught, double trim, double velocity, double pressure, double tewa, System.Nullable<double> nominalValue, System.Nullable<double> preDrop)
        {
            // The list is created lazily. Because of this, Samples stays null on a new instance
            // until the first add, unless a list is assigned directly.
            if (this.Samples == null)
            {
                this.Samples = new System.Collections.Generic.List<WeightedInterpolator.SamplePoint>();
            }
            // Distance and InverseDistanceSquared start at zero and only have meaning after
            // ComputeWeights has been run for a query.
            this.Samples.Add(new WeightedInterpolator.SamplePoint() { Draught = draught, TRIM = trim, Velocity = velocity, Pressure = pressure, TEWA = tewa, NominalValue = nominalValue, PreDrop = preDrop });

            // The list is sorted in place three times, and each range is the difference between
            // the last and first element after that sort. After this method returns, the list is
            // left in velocity order, not in the order the samples were added. Callers must not
            // depend on positions inside Samples.
            this.Samples.Sort(new WeightedInterpolator.ComparerByTemperature());
            // Each range is recalculated over all samples on every add, so the cost of each add
            // grows with n log n. A single sample gives ranges of zero, and ComputeWeights then
            // ignores every axis.
            this.TRange = this.Samples.Last<WeightedInterpolator.SamplePoint>().Draught - this.Samples[0].Draught;

            this.Samples.Sort(new WeightedInterpolator.ComparerByTrim());
            this.TrimRange = this.Samples.Last<WeightedInterpolator.SamplePoint>().TRIM - this.Samples[0].TRIM;

            this.Samples.Sort(new WeightedInterpolator.ComparerByVelocity());
            this.VRange = this.Samples.Last<WeightedInterpolator.SamplePoint>().Velocity - this.Samples[0].Velocity;
        }

        /// <summary>
        /// Computes the squared normalised distance of each sample from the given condition,
        /// adds the offset and stores the inverse of the result.
        /// </summary>
        /// <param name="draught"></param>
        /// <param name="trim"></param>
        /// <param name="velocity"></param>
        /// <param name="offset"></param>
        public void ComputeWeights(double draught, double trim, double velocity, double offset)
        {
            // Samples must have been filled by AddSample or by the setter before this is called.
            // If it is still null, GetEnumerator throws a NullReferenceException. An empty list
            // leaves nothing to update.
            using (System.Collections.Generic.List<WeightedInterpolator.SamplePoint>.Enumerator enumerator = this.Samples.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    WeightedInterpolator.SamplePoint ri = enumerator.Current;
                    // Distance is reset because each call overwrites the results of the previous
                    // query. Later terms are added with +=, and this assignment is what stops them
                    // from piling up across calls.
                    ri.Distance = 0.0;

                    // An axis with zero range is skipped completely. This happens when there is a
                    // single sample or when every sample shares the same value, and skipping it
                    // avoids dividing by zero. In that case the axis has no effect on the weights.
                    if (this.TRange > 0.0)
                    {
                        // Each gap is divided by the spread of the samples on that axis, so T,
                        // Trim and V count equally whatever their units are. For example, a query
                        // at 25 with samples spread from 10 to 30 (range 20) gives (25 - 10) / 20
                        // = 0.75 for the sample at 10, which adds 0.5625.
                        double r = (draught - ri.Draught) / this.TRange;
                        ri.Distance = r * r;
                    }

                    if (this.TrimRange > 0.0)
                    {
                        double r = (trim - ri.TRIM) / this.TrimRange;
                        ri.Distance += r * r;
                    }
                    if (this.VRange > 0.0)
                    {
                        double r = (velocity - ri.Velocity) / this.VRange;
                        ri.Distance += r * r;
                    }

                    // A sample sitting exactly on the queried condition has a distance of zero,
                    // and 1 / 0 would give infinity. Replacing it with 1E-10 keeps its weight
                    // finite but very large, about 1E10, so that sample dominates the others. Only
                    // an exact zero is caught here, because double.Epsilon is the smallest
                    // positive double.
                    if (Math.Abs(ri.Distance) < double.Epsilon)
                    {
                        ri.Distance = 1E-10;
                    }
                    // The offset is added after the zero guard, so a positive offset caps every
                    // weight at 1 / offset and softens how strongly close samples win. With a
                    // negative offset the sum could reach zero or go below it, which would give an
                    // infinite or negative weight.
                    ri.Distance += offset;
                    //now calculate inverse distance
                    ri.InverseDistanceSquared = 1 / (ri.Distance);
                }
            }
        }

        /// <summary>
        /// Used only to find the smallest and largest T when recalculating TRange.
        /// </summary>
        private class ComparerByTemperature : System.Collections.Generic.IComparer<WeightedInterpolator.SamplePoint>
        {
            public int Compare(WeightedInterpolator.SamplePoint x, WeightedInterpolator.SamplePoint y)
            {
                return x.Draught.CompareTo(y.Draught);
            }
        }

        private class ComparerByTrim : System.Collections.Generic.IComparer<WeightedInterpolator.SamplePoint>
        {
            public int Compare(WeightedInterpolator.SamplePoint x, WeightedInterpolator.SamplePoint y)
            {
                return x.TRIM.CompareTo(y.TRIM);
            }
        }

        private class ComparerByVelocity : System.Collections.Generic.IComparer<WeightedInterpolator.SamplePoint>
        {
            public int Compare(WeightedInterpolator.SamplePoint x, WeightedInterpolator.SamplePoint y)
            {
                return x.Velocity.CompareTo(y.Velocity);
            }
        }

        /// <summary>
        /// Correction Conditions, + Reference conditions of the RSW or WFT
        /// </summary>
        public class CorrectionModel
        {
            private double draught;

            private double trim;

            private double velocity;

            /// <summary>
            /// The default of 1 leaves any value it multiplies unchanged.
            /// </summary>
            private double correction = 1;

            /// <summary>
            /// T
            /// </summary>
            public double Draught
            {
                get
                {
                    return this.draught;
                }
                set
                {
                    this.draught = value;
                }
            }

            /// <summary>
            /// Trim
            /// </summary>
            public double TRIM
            {
                get
                {
                    return this.trim;
                }
                set
                {
                    this.trim = value;
                }
            }

            /// <summary>
            /// V
            /// </summary>
            public double Velocity
            {
                get
                {
                    return this.velocity;
                }
                set
                {
                    this.velocity = value;
                }
            }

            /// <summary>
            /// Correction factor
            /// </summary>
            public double Correction
            {
                get
                {
                    return this.correction;
                }
                set
                {
                    this.correction = value;
                }
            }
        }

        private class ComparerByDistance : System.Collections.Generic.IComparer<WeightedInterpolator.SamplePoint>
        {
            public int Compare(WeightedInterpolator.SamplePoint x, WeightedInterpolator.SamplePoint y)
            {
                // Distances are compared only after both entries have been checked for null. A
                // null entry is reported as an ArgumentNullException and is never treated as being
                // ordered first.
                if (x != null && y != null)
                {
                    return x.Distance.CompareTo(y.Distance);
                }
                throw new System.ArgumentNullException(x == null ? ResourceStrings.GetString(102175) : ResourceStrings.GetString(42991));
            }
        }

        /// <summary>
        /// Fuel specific observer
        /// </summary>
        public class SamplePoint
        {
            private double draught; //T
            private double trim; //Trim
            private double velocity; //V
            private double pressure; //PS
            private double tewa; //TEWA
            private System.Nullable<double> nominalValue; //N1
            private System.Nullable<double> preDrop; //PDR

            private double distance; // this is distance
            private double inverseDistanceSquared; // this is inverse eq of Distance

            /// <summary>
            /// Each sample starts with factors of 1 of its own, separate from the interpolator's
            /// factors.
            /// </summary>
            private double rswCorr = 1; //Default RSWCorr
            private double wftCorr = 1; // Default WFTCorr

            /// <summary>
            /// T
            /// </summary>
            public double Draught
            {
                get
                {
                    return this.draught;
                }
                set
                {
                    this.draught = value;
                }
            }

            /// <summary>
            /// Trim
            /// </summary>
            public double TRIM
            {
                get
                {
                    return this.trim;
                }
                set
                {
                    this.trim = value;
                }
            }

            /// <summary>
            /// V
            /// </summary>
            public double Velocity
            {
                get
                {
                    return this.velocity;
                }
                set
                {
                    this.velocity = value;
                }
            }

            /// <summary>
            /// PS
            /// </summary>
            public double Pressure
            {
                get
                {
                    return this.pressure;
                }
                set
                {
                    this.pressure = value;
                }
            }

            /// <summary>
            /// TEWA
            /// </summary>
            public double TEWA
            {
                get
                {
                    return this.tewa;
                }
                set
                {
                    this.tewa = value;
                }
            }

            /// <summary>
            /// N1
            /// </summary>
            public System.Nullable<double> NominalValue
            {
                get
                {
                    return this.nominalValue;
                }
                set
                {
                    this.nominalValue = value;
                }
            }

            /// <summary>
            /// PDR
            /// </summary>
            public System.Nullable<double> PreDrop
            {
                get
                {
                    return this.preDrop;
                }
                set
                {
                    this.preDrop = value;
                }
            }

            /// <summary>
            /// RSW correction value
            /// </summary>
            public double RSWCorr
            {
                get
                {
                    return this.rswCorr;
                }
                set
                {
                    this.rswCorr = value;
                }
            }

            /// <summary>
            /// WFT correction value
            /// </summary>
            public double WFTCorr
            {
                get
                {
                    return this.wftCorr;
                }
                set
                {
                    this.wftCorr = value;
                }
            }

            /// <summary>
            /// Weighted distance of the exam condition with respect to this sample,
            /// calculated from T / T Range, Trim / Trim Range and V / V Range
            /// </summary>
            public double Distance
            {
                get
                {
                    return this.distance;
                }
                set
                {
                    this.distance = value;
                }
            }

            /// <summary>
            /// This is inverse distance eq = 1 / Distance
            /// </summary>
            public double InverseDistanceSquared
            {
                get
                {
                    return this.inverseDistanceSquared;
                }
                set
                {
                    this.inverseDistanceSquared = value;
                }
            }
        }
    }
}
