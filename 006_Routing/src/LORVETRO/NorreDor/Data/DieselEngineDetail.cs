/*
 * Holds one measured operating point of a diesel engine model: a required power value and nullable
 * readings such as SFOC, pressures, temperatures and speeds. Several properties use other XML
 * element names, and the link to the owning model is kept out of XML.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class DieselEngineDetail
    {
        [XmlElement("Id")]
        public int ID { get; set; }

        public double Power { get; set; }

        public double? SFOC { get; set; }

        public double? TCRPM { get; set; }

        /// <summary>
        /// Written to and read from XML as PumpIndex.
        /// </summary>
        [XmlElement("PumpIndex")]
        public double? FuelPumpIndex { get; set; }

        public double? MaxPressure { get; set; }

        /// <summary>
        /// Written to and read from XML as CompressorPressure.
        /// </summary>
        [XmlElement("CompressorPressure")]
        public double? CompressionPressure { get; set; }

        public double? ScavengerPressure { get; set; }

        public double? TurbineInletTemperature { get; set; }

        public double? ExhGasTemperatureAfterTurbocharger { get; set; }

        [XmlIgnore]
        public virtual DieselEngineModel DieselEngineModel { get; set; }

        public double? FuelIndex { get; set; }

        public double? ECU { get; set; }

        public double? MechanicalEfficiency { get; set; }

        public double? EngineRPM { get; set; }
    }
}
