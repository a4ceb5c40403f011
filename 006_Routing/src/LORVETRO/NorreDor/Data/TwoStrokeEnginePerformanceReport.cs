/*
 * Two-stroke engine performance report whose ToString gives the report number, a colon, then the
 * date as day/month/year.
 */
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class TwoStrokeEnginePerformanceReport: EnginePerformanceReport
    {
        public TwoStrokeEnginePerformanceReport()
        {
        }
        public override string ToString()
        {
            return string.Format("{0}:{1:dd/MM/yyyy}", ReportNumber, Date);
        }
    }
}
