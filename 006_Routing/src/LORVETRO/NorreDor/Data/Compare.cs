/*
 * Comparers that sort sea reports, propulsion events, charter parties, weather data, dates and
 * vessels, for use with List.Sort or sorted collections. They differ on null input: two throw,
 * SeaReportCompareByStart orders nulls first, and the others that take reference types return -1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    #region SeaReportCompareByStart

    [ComVisible(false)]
    public class SeaReportCompareByStartGeneric : IComparer<SeaReport>
    {
        public int Compare(SeaReport x, SeaReport y)
        {
            if (x == null)
            {
                throw new ArgumentNullException(nameof(x));
            }

            if (y == null)
            {
                throw new ArgumentNullException(nameof(y));
            }

            // A report without a start time counts as DateTime.MinValue, so it sorts with the
            // earliest reports.
            return x.ReportStartLocalTime.GetValueOrDefault().CompareTo(y.ReportStartLocalTime.GetValueOrDefault());
        }
    }

    #endregion

    #region SeaReportCompareByStart

    [ComVisible(false)]
    public class SeaReportCompareByStart : IComparer<SeaReport>
    {
        public int Compare(SeaReport x, SeaReport y)
        {
            // Null reports sort first, then reports with no start time, then by start time.
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            return Nullable.Compare(x.ReportStartLocalTime, y.ReportStartLocalTime);
        }
    }
	#endregion

	#region EventCompareByStart

    [ComVisible(false)]
    public class EventCompareByStart : IComparer<PropulsionEvent>
    {
        #region IComparer Members

        public int Compare(PropulsionEvent x, PropulsionEvent y)
        {
            if (x == null || y == null)
            {
                // Returns -1 when either argument is null, including when both are.
                return -1;
            }

            return x.DateFrom.CompareTo(y.DateFrom);
        }
        #endregion
    }
    #endregion

    #region CharterPartyCompareByStart

    [ComVisible(false)]
    public class CharterPartyCompareByStart : IComparer<CharterParty>
    {
        #region IComparer Members

        public int Compare(CharterParty x, CharterParty y)
        {
            if (x == null || y == null)
            {
                return -1;
            }

            // Orders charter parties by the start of their period, earliest first.
            return x.From.CompareTo(y.From);
        }
        #endregion
    }
    #endregion

    #region WeatherDataComparer

    [ComVisible(false)]
    public class WeatherDataComparer : IComparer<WeatherDataShort>
    {
        #region IComparer Members

        public int Compare(WeatherDataShort x, WeatherDataShort y)
        {
            if (x == null)
            {
                throw new ArgumentNullException(nameof(x));
            }

            if (y == null)
            {
                throw new ArgumentNullException(nameof(y));
            }

            // Keys are compared in order: date, then latitude, then longitude. A coordinate
            // decides only when both values are present; if either is null, that key is skipped.
            // Example: same date, latitudes 10 and null, longitudes 5 and 6, so latitude is
            // skipped and longitude gives -1.
            if (x.Date.CompareTo(y.Date) != 0)
            {
                return x.Date.CompareTo(y.Date);
            }

            if (x.Latitude.GetValueOrDefault() < y.Latitude.GetValueOrDefault() && x.Latitude.HasValue && y.Latitude.HasValue)
            {
                return -1;
            }

            if (x.Latitude.GetValueOrDefault() > y.Latitude.GetValueOrDefault() && x.Latitude.HasValue && y.Latitude.HasValue)
            {
                return 1;
            }

            if (x.Longitude.GetValueOrDefault() < y.Longitude.GetValueOrDefault() && x.Longitude.HasValue && y.Longitude.HasValue)
            {
                return -1;
            }

            if (x.Longitude.GetValueOrDefault() > y.Longitude.GetValueOrDefault() && x.Longitude.HasValue && y.Longitude.HasValue)
            {
                return 1;
            }

            // Same date and no deciding coordinate, so the two count as equal.
            return 0;
        }
        #endregion
    }
    #endregion

    #region DateTimeCompareInDescendingOrder

    [ComVisible(false)]
    public class DateTimeCompareInDescendingOrder : IComparer<DateTime>
    {
        #region IComparer Members

        public int Compare(DateTime x, DateTime y)
        {
            // Swapping the arguments gives descending order, latest date first.
            return y.CompareTo(x);
        }
        #endregion
    }
    #endregion

    #region SeaReportCompareByArrival

    [ComVisible(false)]
    public class SeaReportCompareByArrival : IComparer<SeaReport>
    {
        public int Compare(SeaReport x, SeaReport y)
        {
            if (x == null || y == null)
            {
                return -1;
            }

            // Ordinal comparison goes by character code, so it is case-sensitive and 'Z' sorts
            // before 'a'. Each report needs a non-null Arrival and Port.
            return string.CompareOrdinal(x.Arrival.Port.Name, y.Arrival.Port.Name);
        }
    }
    #endregion

    #region VesselCompareByName

    [ComVisible(false)]
    public class VesselCompareByName : IComparer<Vessel>
    {
        public int Compare(Vessel x, Vessel y)
        {
            if (x == null || y == null)
            {
                return -1;
            }

            // Vessel names follow the same ordinal rule, and a null Name sorts before any other
            // string.
            return string.CompareOrdinal(x.Name, y.Name);
        }
    }
    #endregion
}
