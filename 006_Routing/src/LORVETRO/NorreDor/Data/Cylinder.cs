using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class Cylinder
    {
        public Cylinder()
        {
        }

        /// <summary>
        /// Id - Alias until Code First works, should then be ID
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }

        /// <summary>
        /// One cylinder's readings in an engine performance report; each measurement is nullable,
        /// so a missing value stays null instead of 0.
        /// </summary>
        public string Label { get; set; }
        public double? MeanIndicatedPressure { get; set; }
        public double? CompressionPressure { get; set; }
        public double? MaximumPressure { get; set; }
        public double? ExhaustGasTemperature { get; set; }
        public double? FuelPumpIndex { get; set; }
        public double? FuelPumpVitIndex { get; set; }
        public double? CoolingWaterOutlet { get; set; }
        public double? PistonCoolingOutlet { get; set; }

        /// <summary>
        ///  Each cylinder must belong to one enginePerformanceReport
        /// </summary>
        public virtual EnginePerformanceReport EnginePerformanceReport { get; set; }
    }
}
