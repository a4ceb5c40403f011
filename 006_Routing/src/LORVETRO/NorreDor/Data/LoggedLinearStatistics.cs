using System;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Linear statistics logged data.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LoggedLinearStatistics : LoggedBase
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public LoggedLinearStatistics()
        {
        }

        #region Properties

        /// <summary>
        /// Get or set min time lapse.
        /// </summary>
        public Int64 MinTimeLapse_ms { get; set; }
        /// <summary>
        /// Get or set max time lapse.
        /// </summary>
        public Int64 MaxTimeLapse_ms { get; set; }
        /// <summary>
        /// Get or set value of first sample.
        /// </summary>
        public double ValueOfFirstSample { get; set; }
        /// <summary>
        /// Get or set value of last sample.
        /// </summary>
        public double ValueOfLastSample { get; set; }
        /// <summary>
        /// Get or set min norm value.
        /// </summary>
        public double MinNormValue { get; set; }
        /// <summary>
        /// Get or set max norm value.
        /// </summary>
        public double MaxNormValue { get; set; }
        /// <summary>
        /// Get or set simple mean value.
        /// </summary>
        public double SimpleMeanValue { get; set; }
        /// <summary>
        /// Get or set simple mean time lapse.
        /// </summary>
        public Int64 SimpleMeanOfTimeLapse_ms { get; set; }
        /// <summary>
        /// Get or set simple norm mean value.
        /// </summary>
        public double SimpleNormMeanValue { get; set; }
        /// <summary>
        /// Get or set second moment of norm value.
        /// </summary>
        public double SecondMomentOfNormValue { get; set; }
        /// <summary>
        /// Get or set second moment of norm time.
        /// </summary>
        public double SecondMomentOfNormTime { get; set; }
        /// <summary>
        /// Get or set simple norm mean time.
        /// </summary>
        public double SimpleNormMeanTime_ms { get; set; }
        /// <summary>
        /// Get or set second moment of time lapse.
        /// </summary>
        public Int64 SecondMomentOfTimeLapse { get; set; }
        /// <summary>
        /// Get or set cross product of norm value and time.
        /// </summary>
        public double CrossProductOfNormValueAndNormTime { get; set; }
        /// <summary>
        /// Get or set simple standard deviation of time lapse.
        /// </summary>
        public Int64 SimpleStandardDeviationOfTimeLapse_ms { get; set; }
        /// <summary>
        /// Get or set simple standard deviation for value.
        /// </summary>
        public double SimpleStandardDeviationForValue { get; set; }
        /// <summary>
        /// Get or set linear norm least squares slope.
        /// </summary>
        public double LinearNormLeastSquaresSlope { get; set; }
        /// <summary>
        /// Get or set linear least squares norm offset.
        /// </summary>
        public double LinearLeastSquaresNormOffset { get; set; }
        /// <summary>
        /// Get or set linear norm correlation coefficient.
        /// </summary>
        public double LinearNormCorrelationCoefficient { get; set; }
        /// <summary>
        /// Get or set linear least squares norm mean.
        /// </summary>
        public double LinearLeastSquaresNormMean { get; set; }
        /// <summary>
        /// Get or set linear least squares norm stand. dev.
        /// </summary>
        public double LinearLeastSquaresNormStandardDeviation { get; set; }
        /// <summary>
        /// Get or set linearized mean of values.
        /// </summary>
        public double LinearizedMeanOfValues { get; set; }
        /// <summary>
        /// Get or set linearized stand. dev. of norm values.
        /// </summary>
        public double LinearizedStandardDeviationOfNormValues { get; set; }
        /// <summary>
        /// Get or set average time derivative.
        /// </summary>
        public double AverageTimeDerivative { get; set; }
        /// <summary>
        /// Get or set second moment of time derivative.
        /// </summary>
        public double SecondMomentOfTimeDerivative { get; set; }
        /// <summary>
        /// Get or set std. dev. of time derivative.
        /// </summary>
        public double StandardDeviationOfTimeDerivative { get; set; }
        /// <summary>
        /// Get or set average second order time derivative.
        /// </summary>
        public double AverageSecondOrderTimeDerivative { get; set; }
        /// <summary>
        /// Get or set second moment of second order time derivative.
        /// </summary>
        public double SecondMomentOfSecondOrderTimeDerivative { get; set; }
        /// <summary>
        /// Get or set std. dev. of second order time derivative.
        /// </summary>
        public double StandardDeviationOfSecondOrderTimeDerivative { get; set; }
        #endregion
    }
}
