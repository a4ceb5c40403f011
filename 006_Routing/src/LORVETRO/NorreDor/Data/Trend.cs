/*
 * A named chart series with tooltip text; the constructor creates an empty Points list, so callers
 * can add points without creating one.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class Trend
    {
        public Trend()
        {
            Points = new List<ChartPoint>();
        }

        public string Name { get; set; }

        public string Tooltip { get; set; }

        public System.Collections.Generic.ICollection<ChartPoint> Points { get; set; }
    }
}
