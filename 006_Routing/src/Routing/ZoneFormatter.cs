using System;
using System.Globalization;

namespace Routing
{
    /// <summary>
    /// Text for a distance covered and the time spent on it, as zone rows and the route totals
    /// show them after a name: the distance in the chosen unit, then the time as days, hours and
    /// minutes when there is any.
    /// </summary>
    internal static class ZoneFormatter
    {
        public static string DescribeCrossing(Length2 distance, TimeSpan time, Length2.LengthUnit unit)
        {
            string text = " " + distance.Format(unit, "F1", CultureInfo.CurrentCulture);
            if (time > TimeSpan.Zero)
            {
                text += time.Days > 0
                    ? string.Format(CultureInfo.CurrentCulture, ", {0}d {1:00}:{2:00}", time.Days, time.Hours, time.Minutes)
                    : string.Format(CultureInfo.CurrentCulture, ", {0:00}:{1:00}", time.Hours, time.Minutes);
            }
            return text;
        }
    }
}
