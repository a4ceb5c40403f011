/*
 * Holds one turbocharger's readings within an engine performance report; each measurement is a
 * nullable double, so a reading that was not taken stays null rather than zero.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class Turbocharger
    {
        public Turbocharger()
        {
        }

        /// <summary>
        /// XML serialization reads and writes this property under the element name "Id" rather than
        /// "ID".
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        public string Label { get; set; }
        public double? Revolutions { get; set; }
        public double? BlowerInletTemperature { get; set; }
        public double? TurbineInletTemperature { get; set; }
        public double? AirCoolerCoolingWaterInletTemperature { get; set; }
        public double? AirCoolerCoolingWaterOutletTemperature { get; set; }
        public double? ExhGasTemperatureAfterTurbocharger { get; set; }
        public double? ExhGasPressureBeforeTurbine { get; set; }
        public double? ExhGasPressureAfterTurbine { get; set; }
        public double? AirTemperatureAfterCompressor { get; set; }
        public double? AirTemperatureAfterCooler { get; set; }
        public double? PressureDropAirFilter { get; set; }
        public double? PressureDropAirCooler { get; set; }
        public double? CoolingWaterPressureDrop { get; set; }

        /// <summary>
        /// Points back to the report these readings belong to.
        /// </summary>
        public virtual EnginePerformanceReport EnginePerformanceReport { get; set; }
    }
}
