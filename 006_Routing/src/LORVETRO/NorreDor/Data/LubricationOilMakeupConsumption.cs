using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Lubrication oil makeup consumption.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LubricationOilMakeupConsumption
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public LubricationOilMakeupConsumption()
        {
        }

        #region Properties

        /// <summary>
        /// Get or set ID.
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        /// <summary>
        /// Get or set total base number in mg/g.
        /// </summary>
        public double? TotalBaseNumber { get; set; }
        /// <summary>
        /// Get or set density in g/cm3.
        /// </summary>
        public double? Density { get; set; }
        /// <summary>
        /// Get or set consumption in l/day.
        /// </summary>
        public double? Consumption { get; set; }
        /// <summary>
        /// Get or set associated engine performance reports.
        /// </summary>
        public virtual Collection<EnginePerformanceReport> EnginePerformanceReports { get; set; }
        #endregion
    }
}
