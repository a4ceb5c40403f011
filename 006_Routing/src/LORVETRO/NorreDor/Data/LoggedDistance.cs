namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Distance, measured as "current" position - "previous" position.
    ///
    /// Information about statistics, calculated by the logger.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LoggedDistance : LoggedBase
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public LoggedDistance()
        {
        }

        #region Properties

        /// <summary>
        /// Get or set distance.
        /// </summary>
        public double Distance_nm { get; set; }
        #endregion
    }
}
