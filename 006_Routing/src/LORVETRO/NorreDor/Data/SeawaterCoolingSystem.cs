/*
 * Holds one set of seawater cooling readings under an integer key that is written to XML as "Id".
 * Each reading is nullable, so a missing measurement stays null.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class SeawaterCoolingSystem
    {
        public SeawaterCoolingSystem()
        {
        }

        [XmlElement("Id")]
        public int ID { get; set; }

        public double? SeawaterTemperature { get; set; }

        public double? PressurePumpOutlet { get; set; }

        public double? TemperatureAfterOilCooler { get; set; }

        public double? TemperatureAfterLowTemperatureCooler { get; set; }

        /// <summary>
        /// Has no default value, so it stays null until assigned.
        /// </summary>
        public virtual Collection<EnginePerformanceReport> EnginePerformanceReports { get; set; }
    }
}
