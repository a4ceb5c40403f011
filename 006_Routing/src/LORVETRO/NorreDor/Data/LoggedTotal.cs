namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Total statistics logged data.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LoggedTotal : LoggedBase
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public LoggedTotal()
        {
        }

        #region Properties

        /// <summary>
        /// Get or set total.
        /// </summary>
        public double Total { get; set; }
        /// <summary>
        /// Get or set start total.
        /// </summary>
        public double StartTotal { get; set; }
        /// <summary>
        /// Get or set end total.
        /// </summary>
        public double EndTotal { get; set; }
        #endregion
    }
}
