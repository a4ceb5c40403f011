/*
 * Builds a read-only summary of a route from a mixed list of row view models. It counts the ETA
 * rows as waypoints, adds up the leg distances, takes speed and great-circle mode from the first
 * leg, and records the dates of the first and last day-change rows. All of this is computed once
 * in the constructor. Afterwards only the selected distance and speed units change, and each
 * change raises PropertyChanged so that text formatted with them can be refreshed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;

namespace Routing
{
    class RouteSummary : IWriterOptions, INotifyPropertyChanged
    {
        public RouteSummary(List<IWriterOptions> items, Length2.LengthUnit distanceUnits, Angle3.AngleUnit speedUnits)
        {
            // Rows are picked out by runtime type with OfType, so items of any other type are
            // ignored. Each of these lazy sequences walks items again every time it is used below.
            var etaRows = items.OfType<EtaRowViewModel>();
            var legs = items.OfType<LegViewModel>();
            var newDayRows = items.OfType<FirstLegRow>();
            SelectedDistanceUnits = distanceUnits;
            SelectedSpeedUnits = speedUnits;            
            NumberOfWaypoints = etaRows.Count();
            // Speed and GreatCircle come from the first leg only. The items list must hold at
            // least one LegViewModel, or these two lines throw.
            Speed = legs.FirstOrDefault().Speed;
            GreatCircle = legs.First().GreatCircle;
            // The total is folded leg by leg through Length2.Add, starting from Length2.Zero, in
            // list order.
            TotalDistance = Length2.Zero;
            foreach(var leg in legs)
            {
                TotalDistance = Length2.Add(TotalDistance, leg.Distance);
            }
            // Without day-change rows, HasNewDayTransition stays false and both dates stay null,
            // so EtaString returns an empty string. With such rows, each date is the Eta of the
            // first or last row in list order with the time of day removed, or null when that row
            // has no Eta.
            if (newDayRows.Any())
            {
                HasNewDayTransition = true;
                FirstDate = newDayRows.First().Eta == null ? (DateTime?)null : ((DateTime)newDayRows.First().Eta).Date;
                LastDate = newDayRows.Last().Eta == null ? (DateTime?)null : ((DateTime)newDayRows.Last().Eta).Date;
            }

        }
        public event PropertyChangedEventHandler PropertyChanged;
        private int numberOfWaypoints;
        public int NumberOfWaypoints
        {
            get => this.numberOfWaypoints;
            private set => this.numberOfWaypoints = value;
        }

        /// <summary>
        /// The second format argument is a plural suffix: empty for exactly one waypoint, and the
        /// resource text for 0, 2 or more.
        /// </summary>
        public string NumberOfWaypointsString => string.Format(ResourceStrings.GetString(33476), NumberOfWaypoints, NumberOfWaypoints == 1 ? string.Empty : ResourceStrings.GetString(33521));

        Length2 totalDistance;
        public Length2 TotalDistance
        {
            get => this.totalDistance;
            private set => this.totalDistance = value;
        }

        /// <summary>
        /// An invalid total gives an empty string instead of being passed to Format.
        /// </summary>
        public string DistanceWithUnitsAsString => TotalDistance.IsValid? TotalDistance.Format(SelectedDistanceUnits, ResourceStrings.GetString(7625)): string.Empty;

        Length2.LengthUnit selectedDistanceUnits;
        public Length2.LengthUnit SelectedDistanceUnits
        {
            get => selectedDistanceUnits;
            // Notifies only on an actual change, so assigning the unit already selected raises
            // nothing.
            set
            {
                if (selectedDistanceUnits != value)
                {
                    selectedDistanceUnits = value;
                    OnPropertyChanged(ResourceStrings.GetString(33524));
                }

            }
        }

        Angle3.AngleUnit selectedSpeedUnits;
        public Angle3.AngleUnit SelectedSpeedUnits
        {
            get => selectedSpeedUnits;
            set
            {
                if (selectedSpeedUnits != value)
                {
                    selectedSpeedUnits = value;
                    OnPropertyChanged(ResourceStrings.GetString(33575));
                }

            }
        }

        /// <summary>
        /// Raises the event only when a handler is attached. Only the two unit setters call it, so
        /// the other properties never notify.
        /// </summary>
        void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private DateTime? firstDate = null;
        public DateTime? FirstDate
        {
            get => this.firstDate;
            set => this.firstDate = value;
        }

        private DateTime? lastDate = null;
        public DateTime? LastDate
        {
            get => this.lastDate;
            set => this.lastDate = value;
        }

        private bool hasNewDayTransition = false;
        public bool HasNewDayTransition
        {
            get => this.hasNewDayTransition;
            set => this.hasNewDayTransition = value;
        }

        bool greatCircle;
        public bool GreatCircle
        {
            get => this.greatCircle;
            private set => this.greatCircle = value;
        }

        Angle3 speed;
        public Angle3 Speed
        {
            get => this.speed;
            private set => this.speed = value;
        }

        public DateTime? Eta { get; set; }

        public bool EtaFixed { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public bool IsIndented { get; set; }

        public bool SpeedValid => this.Speed.IsValid;

        public string SpeedWithUnitsAsString => !this.SpeedValid? string.Empty: this.Speed.Format(this.SelectedSpeedUnits, ResourceStrings.GetString(7625));

        /// <summary>
        /// Summaries that cross a day change are drawn in DimGray and all others in Gray.
        /// </summary>
        public Brush FontBrush => this.HasNewDayTransition == true ? Brushes.DimGray : Brushes.Gray;

        public string EtaString
        {
            get
            {
                if (!this.HasNewDayTransition)
                {
                    return "";
                }
                if (this.FirstDate == null &&
                    this.LastDate == null)
                {
                    return "";
                }
                // A date range is shown only when the last date is later than the first, for
                // example a first ETA on the 3rd and a last on the 5th. Otherwise a single date is
                // formatted: the first date when known, else the last date.
                if (this.LastDate != null && this.FirstDate != null &&
                    this.LastDate.Value.Date > this.FirstDate.Value.Date)
                {
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, ResourceStrings.GetString(33620), this.FirstDate.Value, this.LastDate.Value);
                }
                // The .Value here cannot fail, because the case where both dates are null has
                // already returned.
                return (this.FirstDate ?? this.LastDate).Value.ToString(ResourceStrings.GetString(28834), System.Globalization.CultureInfo.CurrentCulture);
            }
        }
    }
}
