namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Directional statistics logged data
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LoggedDirectionalStatistics : LoggedBase
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public LoggedDirectionalStatistics()
        {
        }

        #region Properties

        /// <summary>
        /// Get or set min time lapse.
        /// </summary>
        public long MinTimeLapse_ms { get; set; }
        /// <summary>
        /// Get or set  max time lapse.
        /// </summary>
        public long MaxTimeLapse_ms { get; set; }
        /// <summary>
        /// Get or set value of first sample.
        /// </summary>
        public double ValueOfFirstSample { get; set; }
        /// <summary>
        /// Get or set value of last sample.
        /// </summary>
        public double ValueOfLastSample { get; set; }
        /// <summary>
        /// Get or set min value.
        /// </summary>
        public double MinValue { get; set; }
        /// <summary>
        /// Get or set max value.
        /// </summary>
        public double MaxValue { get; set; }
        /// <summary>
        /// Get or set mean time lapse value.
        /// </summary>
        public long SimpleMeanOfTimeLapse_ms { get; set; }
        /// <summary>
        /// Get or set mean COS value.
        /// </summary>
        public double MeanCosValue { get; set; }
        /// <summary>
        /// Get or set mean SIN value.
        /// </summary>
        public double MeanSinValue { get; set; }
        /// <summary>
        /// Get or set simple mean value.
        /// </summary>
        public double SimpleMeanValue { get; set; }
        /// <summary>
        /// Get or set simple mean resultant value.
        /// </summary>
        public double SimpleMeanResultant { get; set; }
        /// <summary>
        /// Get or set Simple norm mean value.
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
        /// Get or set simple norm mean time value.
        /// </summary>
        public double SimpleNormMeanTime_ms { get; set; }
        /// <summary>
        /// Get or set second moment of time lapse.
        /// </summary>
        public long SecondMomentOfTimeLapse { get; set; }
        /// <summary>
        /// Get or set cross product of norm value and norm.
        /// </summary>
        public double CrossProductOfNormValueAndNormTime { get; set; }
        /// <summary>
        /// Get or set simple standard deviation of time lapse.
        /// </summary>
        public long SimpleStandardDeviationOfTimeLapse_ms { get; set; }
        /// <summary>
        /// Get or set simple standard deviation for norm value.
        /// </summary>
        public double SimpleStandardDeviationForNormValue { get; set; }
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
        /// Get or set linear least squares norm standard deviation.
        /// </summary>
        public double LinearLeastSquaresNormStandardDeviation { get; set; }
        /// <summary>
        /// Get or set average time derivative.
        /// </summary>
        public double AverageTimeDerivative { get; set; }
        /// <summary>
        /// Get or set second moment of time derivative.
        /// </summary>
        public double SecondMomentOfTimeDerivative { get; set; }
        /// <summary>
        /// Get or set stand. dev. of time derivative.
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
        /// Get or set stand. dev. of second order time derivative.
        /// </summary>
        public double StandardDeviationOfSecondOrderTimeDerivative { get; set; }
        /// <summary>
        /// Get or set linearized mean of COSes.
        /// </summary>
        public double LinearizedMeanOfCosines { get; set; }
        /// <summary>
        /// Get or set linearized mean of sines.
        /// </summary>
        public double LinearizedMeanOfSines { get; set; }
        /// <summary>
        /// Get or set linearized mean angle.
        /// </summary>
        public double LinearizedMeanOfAngle { get; set; }
        /// <summary>
        /// Get or set linearized mean resultant.
        /// </summary>
        public double LinearizedMeanResultant { get; set; }
        /// <summary>
        /// Get or set winding sum.
        /// </summary>
        public double WindingNumber { get; set; }
        #endregion
    }
}
