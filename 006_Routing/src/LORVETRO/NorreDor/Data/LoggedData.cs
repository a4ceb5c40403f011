using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Information about statistics, calculated by the logger.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LoggedData : IComparable<LoggedData>
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public LoggedData()
        {
            // Each new instance gets its own Guid and the name of the local machine. Objects
            // rebuilt from XML replace these with the stored values.
            Guid = System.Guid.NewGuid();
            PCNameOfLogger = Environment.MachineName;
            InterfaceNameOfLogger = "0";
            this.Mmsi = "0";
            Quality = LoggedQualityState.OK;
            QualityNote = String.Empty;
        }

        #region Properties

        /// <summary>
        /// Get or set ID.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Id")]
        public int ID { get; set; }
        /// <summary>
        /// Get or set unique object ID.
        /// </summary>
        public Guid Guid { get; set; }
        /// <summary>
        /// Get or set MMSI of the vessel that produced data.
        /// </summary>
        public string Mmsi { get; set; }
        /// <summary>
        /// Get or set PC name, where data was logged.
        /// </summary>
        public string PCNameOfLogger { get; set; }
        /// <summary>
        /// Get or set network interface name that was used by logger.
        /// </summary>
        public string InterfaceNameOfLogger { get; set; }
        /// <summary>
        /// Contains a collection of Distance objects that represent the total relative
        /// distance, that was calculated by the logger.
        ///
        /// This distance is calculated according to Haversine distance calculation
        /// algorithm.  Distance calculation can work in wrong way, if GPS signal is
        /// flickering.
        /// </summary>
        public virtual Collection<LoggedDistance> Distances { get; set; }
        /// <summary>
        /// Contains a collection of Total objects that represent incremental values,
        /// such as mass (or fuel consumption) or energy (or propulsive power), that
        /// the logger has recevied from a specific measurement, calibration and
        /// logging interface.
        ///
        /// On start each interface makes one sample.
        /// </summary>
        public virtual Collection<LoggedTotal> Totals { get; set; }
        /// <summary>
        /// Contains a collection of LinearStatistics objects that represent linear
        /// statistics that the logger has received from a specific measurement,
        /// calibration and logging interface.
        /// </summary>
        public virtual Collection<LoggedLinearStatistics> LinearStatistics { get; set; }
        /// <summary>
        /// Contains a collection of DirectionalStatistics objects that represent
        /// directional statistics that the logger has received from a specific
        /// measurement, calibration and logging interface.
        /// </summary>
        public virtual Collection<LoggedDirectionalStatistics> DirectionalStatistics { get; set; }
        /// <summary>
        /// Earliest start time of included statistics.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Get or set start time of trusted data.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return startTime;
            }

            set
            {
                // The kind is only relabelled as UTC, not converted: a local time keeps its clock
                // value and is then read as UTC.
                startTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
        /// <summary>
        /// Last end time of included statistics.
        /// </summary>
        private DateTime endTime;
        /// <summary>
        /// Get or set end time of trusted data.
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return endTime;
            }

            set
            {
                endTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            }
        }
        /// <summary>
        /// Get or set vessel info.
        /// </summary>
        public Vessel Vessel { get; set; }
        /// <summary>
        /// Minimal time allowed by SQL server. SQL server can not store DateTimes early
        /// than 1753 year.
        /// </summary>
        readonly DateTime minSqlDateTime = new DateTime(1753, 01, 01);

        #region Non-serializable fields

        /// <summary>
        /// Get or set performance indicators, that depends on logged data properties.
        /// </summary>
        [XmlIgnore]
        public PerformanceIndicatorsLoggedData PerformanceIndicators { get; set; }
        /// <summary>
        /// Get or set logged data quality state.
        /// </summary>
        [XmlIgnore]
        public LoggedQualityState Quality { get; set; }
        /// <summary>
        /// Get or set quality note.
        /// </summary>
        [XmlIgnore]
        public string QualityNote { get; set; }
        #endregion

        #region Weather data collection

        /// <summary>
        /// Get or set meteorological statistics.
        /// </summary>
        public virtual AuxiliaryWeather AuxiliaryWeather { get; set; }
        #endregion

        #endregion

        /// <summary>
        /// Comparison by start time.
        /// </summary>
        /// <param name="other">Other logged data.</param>
        /// <returns>Comarison result: CompareTo function result of start times.</returns>
        public int CompareTo(LoggedData other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            return this.StartTime.CompareTo(other.StartTime);
        }

        /// <summary>
        /// Get the latest end time, calculated from raw statistics.
        /// </summary>
        /// <returns>End time.</returns>
        public DateTime GetComputedEndTime()
        {
            // Recalculates and overwrites both StartTime and EndTime each call, not only the end.
            CalculateStartAndEndTime();

            return this.EndTime;
        }

        /// <summary>
        /// Get the earliest start time, calculated from raw statistics.
        /// </summary>
        /// <returns>Start time.</returns>
        public DateTime GetComputedStartTime()
        {
            CalculateStartAndEndTime();

            return this.StartTime;
        }

        /// <summary>
        /// Calculate start and end time from the included statistics.
        /// If no values can be computed, the minimal SQL server time is used.
        /// </summary>
        public void CalculateStartAndEndTime()
        {
            var startTimes = new List<DateTime>();
            var endTimes = new List<DateTime>();

            // Totals do not take part in the time range; only distances, linear and directional
            // statistics do.
            if (Distances?.Count > 0)
            {
                startTimes.Add(Distances.Min(d => d.TimeOfFirstSample_UTC));
                endTimes.Add(Distances.Max(d => d.TimeOfLastSample_UTC));
            }

            if (LinearStatistics?.Count > 0)
            {
                startTimes.Add(LinearStatistics.Min(l => l.TimeOfFirstSample_UTC));
                endTimes.Add(LinearStatistics.Max(l => l.TimeOfLastSample_UTC));
            }

            if (DirectionalStatistics?.Count > 0)
            {
                startTimes.Add(DirectionalStatistics.Min(d => d.TimeOfFirstSample_UTC));
                endTimes.Add(DirectionalStatistics.Max(d => d.TimeOfLastSample_UTC));
            }

            // The minimum is kept with an unspecified kind and gets relabelled as UTC by the
            // setter anyway.
            StartTime = startTimes.Count > 0 ? DateTime.SpecifyKind(startTimes.Min(d => d), DateTimeKind.Utc) : minSqlDateTime;
            EndTime = endTimes.Count > 0 ? DateTime.SpecifyKind(endTimes.Max(d => d), DateTimeKind.Utc) : minSqlDateTime;
        }
    }
}
