using System;
using System.Globalization;

namespace Routing
{
    /// <summary>
    /// Use this class as a container for week and year.
    /// </summary>
    internal class YearWeek
    {
        /// <summary>
        /// Create a weekyear instance from the given parameters.
        /// </summary>
        /// <param name="weekValue">The week number of the year.</param>
        /// <param name="yearValue">The year number.</param>
        public YearWeek(int weekValue, int yearValue)
        {
            Week = weekValue;
            Year = yearValue;
        }
        /// <summary>
        /// Create a <see cref="YearWeek"/> from the given date.
        /// </summary>
        /// <param name="value">A <see cref="DateTime"/> instance to parse.</param>
        public YearWeek(DateTime value)
        {
            // This counts weeks starting on Monday, with week 1 holding January 1, then adds 1.
            // For example, Monday 2018-01-01 gives week 2, not 1.
            Week = DateTimeFormatInfo.InvariantInfo.Calendar.GetWeekOfYear(value, CalendarWeekRule.FirstDay, DayOfWeek.Monday) + 1;
            Year = value.Year;
        }
        private int _week;
        /// <summary>
        /// Return week of this instance
        /// </summary>
        public int Week
        {
            get => _week;
            private set => _week = value;
        }

        private int _year;
        /// <summary>
        /// Return year of this instance
        /// </summary>
        public int Year
        {
            get => _year;
            private set => _year = value;
        }

        /// <summary>
        /// Create a YearWeek instance from the VersionString of the given package.
        /// </summary>
        /// <remarks>
        /// Either pass a PackageName like "WK18_24" or an expiry string like "24/18".
        /// </remarks>
        /// <param name="valueString">
        ///     Must be one of the following forms:
        ///         "WK10_23" 
        ///         "23/10"
        /// </param>
        /// <returns>
        ///     Returns a <see cref="YearWeek"/> or throws an exception.
        /// </returns>
        /// <exception cref="Exception">Thrown if the String is not a valid package name.
        /// </exception>
        /// 
        public static YearWeek Parse(string valueString)
        {
            if (valueString.StartsWith("WK", true, CultureInfo.InvariantCulture))
            {
                // WK10_23
                var splits = valueString.Split('_', '-');
                // "WK10_23" splits into "WK10" and "23"; the two characters after the prefix are
                // dropped, leaving 10. A hyphen also works as the separator.
                int value = int.Parse(splits[0].Substring(2), CultureInfo.InvariantCulture);
                int year = int.Parse(splits[1], CultureInfo.InvariantCulture);
                // Two-digit years map to 2000–2099, so 23 becomes 2023.
                if (year < 100)
                    year += 2000;
                return new YearWeek(value, year);
            }
            // Any string not starting with "WK" is read as "year/week". A missing '/' throws
            // IndexOutOfRangeException.
            var pieces = valueString.Split('/');
            // Version string is inverted that weeks 10 of  2023 looks like "23/10"
            int week = int.Parse(pieces[0], CultureInfo.InvariantCulture);
            int yearValue = int.Parse(pieces[1], CultureInfo.InvariantCulture);
            // Here the variable named week holds the year part, so 23 becomes 2023. The arguments
            // below are passed in the order week, year.
            if (week < 100)
                week += 2000;

            return new YearWeek(yearValue, week);
        }
        /// <summary>
        /// Returns true if this week in year is older than the week in other
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsBefore(YearWeek other)
        {
            // Years compare first and weeks only within the same year.
            if (Year < other.Year)
                return true;
            if (Year != other.Year)
                return false;
            return Week < other.Week;
        }

        /// <summary>
        /// Attempts to extract the <see cref="YearWeek"/> from the string value. 
        /// </summary>
        /// <remarks>
        /// The value will be set to a valid instance if the function returns true.
        /// </remarks>
        /// <param name="from">A string representation of the <see cref="YearWeek"/> tuple.</param>
        /// <param name="value">[out] The <see cref="YearWeek"/> instance. Undefined if the function returns false.</param>
        /// <returns></returns>
        public static bool TryParse(string from, out YearWeek value)
        {
            try
            {
                // Any exception, including null input and bad formats, is turned into a false
                // return.
                value = Parse(from);
                return true;
            }
            catch (Exception) { }
            value = null;
            return false;
        }

        /// <summary>
        /// Return a textual representation of the <see cref="YearWeek"/> instance formatted as "Year/Week"
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The week is padded to two digits, so week 1 of 2018 gives "2018/01".
            return string.Format("{0}/{1:00}", Year, Week);
        }
        /// <summary>
        /// Return a textual representation of the <see cref="YearWeek"/> instance formatted as "Year[separator]Week"
        /// </summary>
        /// <param name="separator"></param>
        /// <returns></returns>
        public string ToStringWithSeparator(char separator)
        {
            return string.Format("{0}{1}{2:00}", Year, separator, Week);
        }
        /// <summary>
        /// Returns a 4-CHARACTER LONG string representing the weekyear for use 
        /// in the serial number string.
        /// </summary>
        /// <example>
        /// Week 1 of 2018 is returned as the string "0118"
        /// </example>
        /// <returns></returns>
        public string ToShortString()
        {
            // Week comes before a two-digit year, for example week 10 of 2023 gives "1023". This
            // stays four characters only while the week is below 100.
            return string.Format(CultureInfo.InvariantCulture, "{0:00}{1:00}", Week, Year % 100);
        }
    }
}
