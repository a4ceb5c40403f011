/*
 * Sorts values into equal-width bins and computes their mean, population standard deviation,
 * median and modal bin. The constructor fills the bins at once; unless BinSize was set, a width is
 * first chosen from the spread of the finite values and rounded to 1, 2 or 5 times a power of ten.
 * Setting BinSize rebuilds the bins from the same values. MaxCount is derived lazily from the bins
 * and cached until the next rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVETRO.Calculations
{
    public class Histogram
    {
        /// <summary>
        /// Smallest and largest finite value, found by CalculateBinSize; Populate reads them for
        /// the bin range.
        /// </summary>
        private double minValue;
        private double maxValue;
        private bool binSizeSet;
        private double binSize;
        /// <summary>
        /// -1 means not yet computed; see MaxCount.
        /// </summary>
        private int maxCount = -1;
        
        public Histogram()
        {
            Bins = new Bin[0];
        }

        public Histogram(double[] values) :this()
        {
            Values = values;
            Populate();
        }

        protected void Populate()
        {
            maxCount = -1;
            // With no values the bins stay empty and the statistics keep their defaults.
            if(Values.Length==0)
                return;
            
            if (!binSizeSet)
                CalculateBinSize();
            
            // The range widens outward to whole multiples of the bin size; e.g. values 0 to 37
            // with size 2 give 0 to 38 and 19 bins.
            var startValue = Math.Floor(minValue / BinSize) * BinSize;
            var endValue = Math.Ceiling(maxValue / BinSize) * BinSize;
            var count = (int)Math.Ceiling((endValue - startValue) / BinSize);
            // Start and end coincide, e.g. when every value is 0; one bin of width BinSize is then
            // centred there, here [-0.05, 0.05], and holds every value.
            if (count == 0)
            {
                endValue = startValue + 0.5 * BinSize;
                startValue -= 0.5 * BinSize;
                Bins = new Bin[1];
                Bins[0] = new Bin(startValue, endValue){Count = Values.Length};
                Mean = Bins[0].MiddleValue;
                StandardDeviation = 0;
                Median = Bins[0].MiddleValue;
                Mode = Bins[0];
                Mode.IsMode = true;
                return;
            }
            var bins = new Bin[count];
            for (var i = 0; i < count; i++)
                bins[i] = new Bin(i * BinSize + startValue, (i + 1) * binSize + startValue);

            var sumX = 0.0;
            var sumX2 = 0.0;
            foreach (var value in Values)
            {
                // Values on or past the upper edge fall in the last bin; in the example above 37
                // gives bin 18, the last. Values just below the start go to bin 0.
                var binNumber = (int)Math.Floor((value - startValue) / BinSize);
                if (binNumber < 0)
                    binNumber = 0;
                if (binNumber > count - 1)
                    binNumber = count - 1;
                bins[binNumber].Count ++;
                sumX += value;
                sumX2 += value * value;
            }

            Mean = sumX / Values.Length;
            // Population form: mean of the squares minus the square of the mean.
            StandardDeviation = Math.Sqrt(sumX2 / Values.Length - Mean * Mean);
            var medianLst = new List<double>(Values);
            medianLst.Sort();

            // Even counts average the two middle values, e.g. 1, 2, 3, 4 gives 2.5; odd counts
            // take the middle one.
            var k = medianLst.Count / 2;
            Median = (medianLst.Count % 2 == 0 && k > 0)
                ? (medianLst[k - 1] + medianLst[k]) / 2.0
                : medianLst[k];

            //Select mode. 
            Mode = null;
            // A bin becomes Mode only once a strictly higher or lower count is seen, so ties keep
            // the earliest maximum and Mode stays null when every bin holds the same count; e.g.
            // counts 5, 5, 2 pick the first bin.
            var maxBin = bins[0];
            foreach (var bin in bins)
            {
                if(bin.Count > maxBin.Count)
                {
                    Mode = bin;
                    maxBin = bin;
                }
                if(maxBin.Count>bin.Count)
                    Mode = maxBin;
            }
            if (Mode != null)
                Mode.IsMode = true;

            Bins = bins;
        }

        /// <summary>
        /// Only finite values set the range, but the bin count uses every value: round(√Length),
        /// e.g. 100 values give 10 bins.
        /// </summary>
        private void CalculateBinSize()
        {
            minValue = double.MaxValue;
            maxValue = double.MinValue;
            var hasValidValue = false;
            foreach (var histvalue in Values.Where(histvalue => !Double.IsInfinity(histvalue) &&
                                                                !Double.IsNaN(histvalue) &&
                                                                !Double.IsNegativeInfinity(histvalue) &&
                                                                !Double.IsPositiveInfinity(histvalue)))
            {
                if (histvalue > maxValue)
                    maxValue = histvalue;
                if (histvalue < minValue)
                    minValue = histvalue;
                hasValidValue = true;
            }
            
            if(!hasValidValue)
                throw new ArgumentException("Histogram: Array of values for histogram did not contain any valid values");
            
            var binCount = Math.Round(Math.Sqrt(Values.Length));
            var rawBinSize = (maxValue - minValue) / binCount;
            var power = Math.Floor(Math.Log10(rawBinSize));
            // Identical finite values give a zero range, whose log10 is negative infinity; the
            // width then falls back to 0.1.
            if (Math.Abs(maxValue - minValue) < Double.Epsilon || double.IsInfinity(power) || double.IsNaN(power))
            {
                binSize = 0.1;
                return;
            }

            var magnitude = Math.Pow(10, power);
            var normalized = rawBinSize / magnitude;
            
            // normalized lies in [1, 10); e.g. a raw width of 3.7 becomes 2, 7.3 becomes 5 and
            // 0.012 becomes 0.01.
            if (normalized < 2)
            {
                binSize = magnitude;
                return;
            }
            if (normalized < 5)
            {
                binSize = 2 * magnitude;
                return;
            }
            binSize = 5 * magnitude;
        }

        public double BinSize
        {
            get
            {
                return binSize;
            }
            // Setting a size reruns Populate on the same values; the cached MaxCount is reset.
            set
            {
                binSize = value;
                binSizeSet = true;
                Populate();
            }
        }

        public string Title { get; set; }

        public double Mean { get; private set; }

        public double StandardDeviation { get; private set; }

        public double Median { get; private set; }

        public double[] Values { get; }

        public Bin Mode { get; private set; }
        
        public Bin[] Bins { get; private set; }

        public int MaxCount
        {
            get
            {
                if (Bins == null || Bins.Length == 0)
                    return -1;

                // Computed on first use and cached until the bins are populated again.
                if (maxCount < 0)
                {
                    foreach (var bin in Bins)
                        if (maxCount < bin.Count)
                            maxCount = bin.Count;
                }

                return maxCount;
            }
        }

        /// <summary>
        /// Upper edge of the last bin, which can lie beyond the largest value; 0 when there are no
        /// bins.
        /// </summary>
        public double MaxValue
        {
            get
            {
                if (Bins.Length == 0)
                    return 0.0;

                return Bins[Bins.Length-1].UpperValue;
            }
        }

        /// <summary>
        /// Lower edge of the first bin, which can lie below the smallest value; 0 when there are no
        /// bins.
        /// </summary>
        public double MinValue
        {
            get
            {
                if (Bins.Length == 0)
                    return 0.0;

                return Bins[0].LowerValue;
            }
        }

        /// <summary>
        /// One interval of the histogram; Populate sets its Count and IsMode.
        /// </summary>
        public class Bin
        {
            public Bin(double lowerValue, double upperValue)
            {
                LowerValue = lowerValue;
                UpperValue = upperValue;
                Clear();
            }
            
            public void Clear()
            {
                Count = 0;
            }

            public double LowerValue { get; }

            public double UpperValue { get; }

            public double MiddleValue => (LowerValue + UpperValue) / 2.0;

            public int Count { get; internal set; }

            public bool IsMode { get; internal set; }
        }
    }
}
