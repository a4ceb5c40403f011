/*
 * Holds cylinder lubrication oil readings for engine performance reports: a type and brand text,
 * nullable factor, base number, density and consumption values, and the collection of reports that
 * refer to this record.
 */
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class CylinderLubricationOilSystem
    {
        /// <summary>
        /// Serialized under the element name Id rather than the property name ID.
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        public string Type { get; set; }

        public double? AlphaMhiFactor { get; set; }

        public double? AlphaAccFactor { get; set; }

        public string CylinderOilBrand { get; set; }

        public double? TotalBaseNumber { get; set; }

        public double? Density { get; set; }

        public double? Consumption { get; set; }
        
        public virtual Collection<EnginePerformanceReport> EnginePerformanceReports { get; set; }
    }
}
