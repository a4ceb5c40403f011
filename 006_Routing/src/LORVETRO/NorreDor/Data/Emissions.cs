/*
 * Carries a single nullable CO2 emission figure, where null means no value was set.
 */
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class Emissions
    {
        public double? CO2Emission { get; set; }
    }
}
