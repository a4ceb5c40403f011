/*
 * Adds an engine load reading to the base report; ToString shows the report number and date, and
 * null values print as empty text.
 */
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class FourStrokePropulsionEnginePerformanceReport : EnginePerformanceReport
    {
        public double? EngineLoad { get; set; }

        public override string ToString()
        {
            return $"Report No: {ReportNumber}, Date: {Date}";
        }
    }
}
