/*
 * Small bitwise helpers over ChartFlags: one intersects two flag sets, and the other tests one of
 * three flags chosen by a 1-based number.
 */
using System;

namespace Routing {
    internal static class FlagExtensions {
        public static ChartFlags And(this ChartFlags a, ChartFlags b) {
            return a & b;
        }

        public static bool HasFlag(this ChartFlags flags, int flagNumber) {
            switch (flagNumber) {
                // The test uses a nonzero mask, so it is true if any bit of the selected flag is
                // present in flags.
                case 1: return (flags & ChartFlags.ShowGrid) != 0;
                case 2: return (flags & ChartFlags.ShowLabels) != 0;
                case 3: return (flags & ChartFlags.ShowLegend) != 0;
                default: throw new Exception(String.Format(ResourceStrings.GetString(147946), flagNumber));
            }
        }
    }
}
