/*
 * Date helpers that drop sub-second ticks or move a date to the month's last day.
 */
using System;

namespace Routing
{
    internal static class DateTimeExtensions
    {
        public static DateTime TruncateToSecond(this DateTime date)
        {
            // Subtracting the leftover ticks turns 10:15:30.750 into 10:15:30.
            return date.AddTicks(-(date.Ticks%TimeSpan.TicksPerSecond));
        }

        public static DateTime EndOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
        }
    }
}
