/*
 * Licence periods whose numeric values equal their month counts, each with display text.
 */
using System.ComponentModel;

namespace OBBEBEX.Model
{
    public enum LicencePeriodOption
    {
        [Description("3 Months")] ThreeMonths = 3,
        [Description("6 Months")] SixMonths = 6,
        [Description("9 Months")] NineMonths = 9,
        [Description("12 Months")] TwelveMonths = 12
    }
}
