/*
 * Extends the base report with produced energy, power, load, voltage and current readings.
 */
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class FourStrokeGeneratorEnginePerformanceReport : EnginePerformanceReport
    {
        public double? ProducedEnergy { get; set; }

        public double? Power { get; set; }

        public double? EngineLoad { get; set; }

        public double? Volt { get; set; }

        public double? Ampere { get; set; }

        public override string ToString()
        {
            // Shows the report number and the date, and either one prints as empty text when null,
            // giving "Report No: 12, Date: " for a report with no date.
            return string.Format("Report No: {0}, Date: {1}",
                ReportNumber,
                Date);
        }
    }
}
