/*
 * Models a diesel engine as three sets of measured points keyed by brake power (SFOC, shaft speed
 * and an index) and turns each into values by interpolation. Each Add method appends a point and
 * re-sorts its list by brake power, so lookups can scan in order. SFOC points also go to a cubic
 * interpolator, which gives two SFOC lookups: a cubic one used by InterpolateSfoc and
 * FindLoadForPower, and a linear one in GetSfocByPower. Empty curves fall back to a fixed SFOC or
 * to zero power.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVETRO.Calculations;
using LORVETRO.Propulsion;

namespace Routing
{
    /// <summary>
    /// Diesel engine definition
    /// The Diesel engine is provided with mandatory
    /// information :
    ///      DieselEngineMCR : the maximum power engine can provide
    ///      DieselEngineCSR : the constant speed engine
    /// When engine is working, engine power can be found
    /// giving the engine RPM
    /// </summary>
    internal class EngineModel
    {
        /// <summary>
        /// Used as the SFOC when no curve points exist, and as the starting guess for load in
        /// FindLoadForPower.
        /// </summary>
        public const double FallbackValue = 0.0002; // MT/kW.H => 200 g/kW
        /// <summary>
        /// Fed only by AddSfocPoint, so it holds the same points as sfocPoints; InterpolateSfoc
        /// reads it.
        /// </summary>
        private readonly CubicInterpolator sfocInterpolator = new CubicInterpolator();
        private double mcr; // kw
        private double csr; // kw
        private double minContinuousRating;
        /// <summary>
        /// These lists stay null until their first point is added; every lookup treats null like an
        /// empty list.
        /// </summary>
        private List<SfocPoint> sfocPoints;
        private List<PowerRpmPoint> powerRpmPoints;
        private List<IndexPoint> indexPoints;

        /// <summary>
        /// Gets the diesel engine mcr.
        /// </summary>
        public double DieselEngineMCR
        {
            get { return mcr; }
            set { mcr = value; }
        }

        /// <summary>
        /// Gets the diesel engine csr.
        /// </summary>
        public double DieselEngineCSR
        {
            get { return csr; }
            set { csr = value; }
        }

        /// <summary>
        /// Gets the diesel engine min continous rating.
        /// </summary>
        public double DieselEngineMinContinousRating
        {
            get { return minContinuousRating; }
            set { minContinuousRating = value; }
        }

        /// <summary>
        /// Sets the diesel engine MCR.
        /// </summary>
        public void SetMcr(double rating)
        {
            DieselEngineMCR = rating;
        }

        /// <summary>
        /// Sets the diesel engine CSR.
        /// </summary>
        public void SetCsr(double rating)
        {
            DieselEngineCSR = rating;
        }

        /// <summary>
        /// Sets the diesel engine min continous rating.
        /// </summary>
        public void SetMinContinuousRating(double rating)
        {
            DieselEngineMinContinousRating = rating;
        }

        /// <summary>
        /// Brake power arrives as an int and is stored as a double. Sorting after every add keeps
        /// the list ascending by brake power whatever the insertion order; equal brake powers get
        /// no defined order, since List.Sort is not stable.
        /// </summary>
        public void AddSfocPoint(int brakePower, double sfoc)
        {
            if (sfocPoints == null)
                sfocPoints = new List<SfocPoint>();
            sfocPoints.Add(new SfocPoint { BrakePower = brakePower, SFOC = sfoc });
            sfocPoints.Sort(new SfocPointComparer());
            sfocInterpolator.AddOffset(new Point(brakePower, sfoc));
        }

        public void AddPowerRpmPoint(int brakePower, double rpm)
        {
            if (powerRpmPoints == null)
                powerRpmPoints = new List<PowerRpmPoint>();
            powerRpmPoints.Add(new PowerRpmPoint { BrakePower = brakePower, Rpm = rpm });
            // Sorted by brake power, yet GetPowerByRpm scans by rpm, so it expects rpm to rise
            // along with brake power.
            powerRpmPoints.Sort(new PowerRpmPointComparer());
        }

        public void AddIndexPoint(int brakePower, double index)
        {
            if (indexPoints == null)
                indexPoints = new List<IndexPoint>();
            indexPoints.Add(new IndexPoint { BrakePower = brakePower, INDX = index });
            indexPoints.Sort(new IndexPointComparer());
        }

        /// <summary>
        /// Gets an SFOC corresponding to an engine load
        /// </summary>
        public double InterpolateSfoc(double load)
        {
            // Checks the interpolator's own points, not sfocPoints; with none, every load gets the
            // fallback SFOC.
            if (sfocInterpolator.Offsets.Count == 0)
            {
                return FallbackValue;
            }
            return sfocInterpolator.Interpolate(load);
        }

        /// <summary>
        /// Find SFOC
        /// </summary>
        public double GetSfocByPower(double power)
        {
            double result;
            if (sfocPoints == null || sfocPoints.Count.Equals(0))
            {
                result = FallbackValue;
            }
            else if (sfocPoints.Count.Equals(1))
            {
                result = sfocPoints[0].SFOC;
            }
            else
            {
                int i;
                // Stops at the first point above the requested power but never past the last
                // index, so i ends between 1 and Count-1 and out-of-range powers are extrapolated
                // along the end segment. With points (100, 0.0002), (200, 0.00018), (300,
                // 0.00019): power 150 stops at i=1 and gives 0.00019; power 350 stops at i=2 and
                // gives 0.000195.
                for (i = 1; (sfocPoints[i].BrakePower <= power && i < sfocPoints.Count - 1); i++)
                {
                }
                result = LinearInterpolate(sfocPoints[i - 1].BrakePower, sfocPoints[i].BrakePower, power, sfocPoints[i - 1].SFOC, sfocPoints[i].SFOC);
            }
            return result;
        }

        /// <summary>
        /// Gets the engine load for a given fuel consumption.
        /// </summary>
        public double FindLoadForPower(double consumption)
        {
            int i = 0;
            double load = consumption / FallbackValue;
            // Fixed-point iteration: load = consumption / SFOC(load) is repeated until SFOC(load)
            // × load is within 0.1 % of the target. With zero consumption and a finite SFOC, the
            // relative error is NaN, the test is false, and load 0 is returned at once.
            while (Math.Abs((InterpolateSfoc(load) * load - consumption) / consumption) > 0.001)
            {
                load = consumption / InterpolateSfoc(load);
                // The counter is tested before it increments, so the exception comes on the 1002nd
                // pass if the iteration has not settled.
                if (i++ > 1000)
                    throw new PropulsionModuleException(ResourceStrings.GetString(386163));
            }
            return load;
        }

        public double GetPowerByRpm(double rpm)
        {
            double result;
            if (powerRpmPoints == null || powerRpmPoints.Count.Equals(0))
            {
                result = 0d;
            }
            else if (powerRpmPoints.Count.Equals(1))
            {
                result = powerRpmPoints[0].BrakePower;
            }
            else if (rpm < powerRpmPoints[0].Rpm)
            {
                result = powerRpmPoints[0].BrakePower;
            }
            else if (rpm >= powerRpmPoints.Last().Rpm)
            {
                result = powerRpmPoints.Last().BrakePower;
            }
            else
            {
                int i;
                // Finds the first point whose rpm exceeds the request; the clamps above keep i at
                // least 1 and stop the scan before the end. Example: (1000 kW, 60 rpm) and (2000
                // kW, 80 rpm) with rpm 70 give i=1 and 1500 kW.
                for (i = 0; powerRpmPoints[i].Rpm <= rpm; i++)
                {
                }
                result = LinearInterpolate(powerRpmPoints[i - 1].Rpm, powerRpmPoints[i].Rpm, rpm, powerRpmPoints[i - 1].BrakePower, powerRpmPoints[i].BrakePower);
            }
            return result;
        }

        /// <summary>
        /// Uses the same clamp-and-scan scheme as GetPowerByRpm on the index points; with no
        /// argument it looks up index 0.
        /// </summary>
        public double GetPowerByIndex(double index = 0d)
        {
            double result;
            if (indexPoints == null || indexPoints.Count.Equals(0))
            {
                result = 0d;
            }
            else if (indexPoints.Count.Equals(1))
            {
                result = indexPoints[0].BrakePower;
            }
            else if (index < indexPoints[0].INDX)
            {
                result = indexPoints[0].BrakePower;
            }
            else if (index >= indexPoints.Last().INDX)
            {
                result = indexPoints.Last().BrakePower;
            }
            else
            {
                int i;
                for (i = 0; indexPoints[i].INDX <= index; i++)
                {
                }
                result = LinearInterpolate(indexPoints[i - 1].INDX, indexPoints[i].INDX, index, indexPoints[i - 1].BrakePower, indexPoints[i].BrakePower);
            }
            return result;
        }

        /// <summary>
        /// Gives the point at x on the line through (x0, y0) and (x1, y1), beyond the segment too.
        /// double.Epsilon is the smallest positive double, so only equal x values take the else
        /// branch and return the mean of y0 and y1. For example, duplicate brake powers with SFOC
        /// 0.00018 and 0.0002 give 0.00019.
        /// </summary>
        private static double LinearInterpolate(double x0, double x1, double x, double y0, double y1)
        {
            double result;
            if (!(Math.Abs(x1 - x0) < double.Epsilon))
            {
                result = y0 + (x - x0) / (x1 - x0) * (y1 - y0);
            }
            else
            {
                result = (y0 + y1) / 2d;
            }
            return result;
        }

        internal enum CurveKind
        {
            Default,
            Alternate
        }

        internal class SfocPoint
        {
            public SfocPoint()
            {
            }

            public double BrakePower
            {
                get; set;
            }

            public double SFOC
            {
                get; set;
            }
        }

        internal class PowerRpmPoint
        {
            public PowerRpmPoint()
            {
            }

            public double BrakePower
            {
                get; set;
            }

            public double Rpm
            {
                get; set;
            }
        }

        internal class IndexPoint
        {
            public IndexPoint()
            {
            }

            public double BrakePower
            {
                get; set;
            }

            public double INDX
            {
                get; set;
            }
        }

        private class SfocPointComparer : IComparer<SfocPoint>
        {
            public SfocPointComparer()
            {
            }

            /// <summary>
            /// Orders by brake power ascending; a null on either side compares as equal.
            /// </summary>
            public int Compare(SfocPoint x, SfocPoint y)
            {
                int result;
                if (y == null)
                    result = 0;
                else if (x == null)
                    result = 0;
                else
                    result = x.BrakePower.CompareTo(y.BrakePower);
                return result;
            }
        }

        private class PowerRpmPointComparer : IComparer<PowerRpmPoint>
        {
            public PowerRpmPointComparer()
            {
            }

            public int Compare(PowerRpmPoint x, PowerRpmPoint y)
            {
                int result;
                if (y == null)
                    result = 0;
                else if (x == null)
                    result = 0;
                else
                {
                    double a = x.BrakePower;
                    result = a.CompareTo(y.BrakePower);
                }
                return result;
            }
        }

        private class IndexPointComparer : IComparer<IndexPoint>
        {
            public IndexPointComparer()
            {
            }

            public int Compare(IndexPoint x, IndexPoint y)
            {
                int result;
                if (y == null)
                    result = 0;
                else if (x == null)
                    result = 0;
                else
                {
                    double a = x.BrakePower;
                    result = a.CompareTo(y.BrakePower);
                }
                return result;
            }
        }
    }
}
