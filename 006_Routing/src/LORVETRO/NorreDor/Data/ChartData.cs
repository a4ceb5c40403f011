/*
 * ChartPoint pairs a time with a value for plotting. ChartSeries gathers points and trends under a
 * name, along with the span of dates it covers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class ChartPoint
    {
        public ChartPoint(DateTime date, double value)
        {
            Date = date;
            Value = value;
        }

        public DateTime Date { get; set; }

        /// <summary>
        /// Invariant, zero-padded and 24-hour, so the text sorts in time order.
        /// </summary>
        public string DateString => Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        
        public double Value { get; set; }
    }

    [ComVisible(false)]
    public class ChartSeries
    {
        public ChartSeries()
        {
            Trends = new Collection<Trend>();
            Points = new Collection<ChartPoint>();
            Name = string.Empty;
            PreviousEventName = string.Empty;
            // These are sentinels: with FirstDate at MaxValue and LastDate at MinValue, the first
            // date passed to UpdateFirstLastDates becomes both. Until then FirstDate is later than
            // LastDate.
            FirstDate = DateTime.MaxValue;
            LastDate = DateTime.MinValue;
        }

        public void UpdateFirstLastDates(DateTime dateTime)
        {
            if (dateTime < FirstDate)
            {
                FirstDate = dateTime;
            }
            if (dateTime > LastDate)
            {
                LastDate = dateTime;
            }
        }

        public DateTime FirstDate { get; private set; }

        public DateTime LastDate { get; private set; }

        /// <summary>
        /// Adding a point does not touch FirstDate or LastDate. The caller must pass each date to
        /// UpdateFirstLastDates.
        /// </summary>
        public ICollection<ChartPoint> Points { get; set; }

        public ICollection<Trend> Trends { get; set; }
        
        public string Name { get; set; }

        // Reference to the previous service/maintenance name
        public string PreviousEventName { get; set; }

        // Reference to the previous service/maintenance date
        public DateTime PreviousEventDate { get; set; }
    }
}
