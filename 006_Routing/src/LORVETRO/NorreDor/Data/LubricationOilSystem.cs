using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    ///  Info about engine lubrication oil system properties.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LubricationOilSystem
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public LubricationOilSystem()
        {
        }

        #region Properties

        /// <summary>
        /// Get or set ID.
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        /// <summary>
        /// Get or set pressure before filter in Nm2.
        /// </summary>
        public double? PressureBeforeFilter { get; set; }
        /// <summary>
        /// Get or set pressure after filter in Nm2.
        /// </summary>
        public double? PressureAfterFilter { get; set; }
        /// <summary>
        /// Get or set pressure inlet engine in Nm2.
        /// </summary>
        public double? PressureInletEngine { get; set; }
        /// <summary>
        /// Get or set temperature before cooler in C.
        /// </summary>
        public double? TemperatureBeforeCooler { get; set; }
        /// <summary>
        /// Get or set temperature inlet engine in C.
        /// </summary>
        public double? TemperatureInletEngine { get; set; }
        /// <summary>
        /// Get or set associated engine performance reports.
        /// </summary>
        public virtual Collection<EnginePerformanceReport> EnginePerformanceReports { get; set; }
        #endregion
    }
}
