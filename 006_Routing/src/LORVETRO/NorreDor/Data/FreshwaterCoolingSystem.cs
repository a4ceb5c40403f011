/*
 * Holds freshwater cooling readings, namely pump outlet and engine inlet pressures and
 * temperatures plus a low-temperature value, all nullable, together with the reports that refer to
 * this record. The identifier is serialized as Id.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class FreshwaterCoolingSystem
    {
        [XmlElement("Id")]
        public int ID { get; set; }

        public double? PressurePumpOutlet { get; set; }

        public double? PressureEngineInlet { get; set; }

        public double? TemperaturePumpOutlet { get; set; }

        public double? LowTemperatureSystem { get; set; }

        public double? TemperatureEngineInlet { get; set; }
        
        public virtual Collection<EnginePerformanceReport> EnginePerformanceReports { get; set; }
    }
}
