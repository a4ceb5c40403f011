/*
 * Holds one ship report covering a period: start and end times, arrival, position, weather and sea
 * readings, engine figures and fuel data, plus XML serialization hooks for them. The lower
 * calorific values are not stored on the report; they are read from and written to the attached
 * Voyage's FuelProperties. The per-fuel consumption and remaining figures pass through to a
 * FuelConsumption object. The ShouldSerialize methods returning false keep these pass-through
 * values out of XML that XmlSerializer writes, so they travel only with the voyage and with the
 * FuelConsumption element. Assign copies another report into this one and Clone builds on it;
 * CompareTo tests field-by-field equality; GetPreviousReport searches the voyage's own reports.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    public class SeaReport
    {
        /// <summary>
        /// Backing field for Voyage. The constructors write it directly and then call
        /// SetFuelProperties, which matches what the Voyage setter does.
        /// </summary>
        private Voyage voyage;

        /// <summary>
        /// Chains to the parameterless constructor first, so the nested objects exist before the
        /// voyage is attached and SetFuelProperties runs.
        /// </summary>
        public SeaReport(Voyage voyage, int id)
            : this()
        {
            this.ID = id;
            this.voyage = voyage;
            this.SetFuelProperties();
        }

        public SeaReport(Voyage voyage)
            : this()
        {
            this.voyage = voyage;
            this.SetFuelProperties();
        }

        public SeaReport()
        {
            // Creates the nested objects that Assign and CompareTo dereference without null checks
            // (MainEnginePower, Position, Heading, SwellDirection). ReportStartTime,
            // ReportEndTime, Arrival, FuelConsumption and the collections stay null, so the
            // members that use them without a null check need them set first.
            this.MainEnginePower = new Power();
            this.Position = new Position();
            this.Heading = new Direction();
            this.Comments = String.Empty;
            this.WeatherData = new WeatherData();
            this.SwellDirection = new Direction();
            // A new report starts with Quality set to OK and an empty QualityNote.
            this.Quality = SeaReportQualityState.OK;
            this.QualityNote = String.Empty;
        }

        /// <summary>
        /// Serialized under the element name "Id" rather than the property name.
        /// </summary>
        [XmlElement("Id")]
        public Int32 ID { get; set; }

        public Int32? Uid { get; set; }

        public Guid? Guid { get; set; }

        public Time ReportStartTime { get; set; }

        public Time ReportEndTime { get; set; }

        public Destination Arrival { get; set; }

        public Double? RemainingDistance { get; set; }

        /// <summary>
        /// Whole hours from the end of this report to the arrival time, both in universal time. The
        /// int cast truncates toward zero: arrival at 18:30 and report end at 06:00 gives 12.5
        /// hours, so 12; an arrival 2.5 hours before the end gives -2. Returns 0 when either time
        /// is missing, but Arrival and Arrival.Time must not be null.
        /// </summary>
        public Int32 RemainingHours
        {
            get
            {
                if (this.Arrival.Time.UniversalTime.HasValue && this.ReportEndUniversalTime.HasValue)
                {
                    TimeSpan remaining = this.Arrival.Time.UniversalTime.Value - this.ReportEndUniversalTime.Value;
                    return (int)remaining.TotalHours;
                }

                return 0;
            }
        }

        public Direction Heading { get; set; }

        public Position Position { get; set; }

        public Double? DraughtAft { get; set; }

        public Double? DraughtFore { get; set; }

        public Double? DistanceLogged { get; set; }

        public Double? DistanceObserved { get; set; }

        public Double? WindSpeed { get; set; }

        public virtual Direction WindDirection { get; set; }

        public Double? AirTemperature { get; set; }

        public Double? BarometricPressure { get; set; }

        public Int16? WavesState { get; set; }

        public virtual Direction WavesDirection { get; set; }

        public Double? SwellHeight { get; set; }

        public virtual Direction SwellDirection { get; set; }

        public Double? SwellPeriod { get; set; }

        public Double? MinimumWaterDepth { get; set; }

        public Double? WaterTemperature { get; set; }

        public Double? SeaWaterSalinity { get; set; }

        public Power MainEnginePower { get; set; }

        /// <summary>
        /// Kept out of XML directly; RunningHoursString carries the value instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan? RunningHours { get; set; }

        /// <summary>
        /// Writes RunningHours as an xsd:duration text through XmlConvert, so 36 hours 30 minutes
        /// becomes "P1DT12H30M". The getter returns null when there is no value, so the element is
        /// left out. The setter turns a null or empty text into TimeSpan.Zero, not null, so an
        /// empty element reads back as zero.
        /// </summary>
        [XmlElement("RunningHours", DataType="duration")]
        [Browsable(false)]
        public String RunningHoursString
        {
            get
            {
                if (!this.RunningHours.HasValue)
                {
                    return null;
                }

                return XmlConvert.ToString((TimeSpan)this.RunningHours);
            }
            set
            {
                this.RunningHours = String.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
            }
        }

        public Double? MainEngineTurboChargerRPM { get; set; }

        public Double? PropellerRPM { get; set; }

        public String Comments { get; set; }

        public Double? PumpIndex { get; set; }

        public String CargoTemperature { get; set; }

        /// <summary>
        /// Specific Gravity together with Tank Temperature is needed when loading or unloading a cargo.
        /// </summary>
        public Double? SGProduction { get; set; }

        /// <summary>
        /// This value, together with CPPropellerPitchUnit property, describes propeller
        /// pitch of a controllable pitch propeller (CPP).
        /// </summary>
        public Double? CPPropellerPitch { get; set; }

        /// <summary>
        /// The unit associated with CPP value: degree or percent.
        /// </summary>
        public PropellerPitchUnit CPPropellerPitchUnit { get; set; }

        public Double? ShaftThrust { get; set; }

        /// <summary>
        /// Same value as LowerCalorificValueForHFO. Both getter and setter need Voyage and its
        /// FuelProperties to be non-null.
        /// </summary>
        [XmlIgnore]
        public Double? LowerCalorificValue
        {
            get
            {
                return this.Voyage.FuelProperties.LowerCalorificValueForHFO;
            }
            set
            {
                this.Voyage.FuelProperties.LowerCalorificValueForHFO = value;
            }
        }

        [XmlIgnore]
        public Double? LowerCalorificValueForHFO
        {
            get
            {
                return this.Voyage.FuelProperties.LowerCalorificValueForHFO;
            }
            set
            {
                this.Voyage.FuelProperties.LowerCalorificValueForHFO = value;
            }
        }

        /// <summary>
        /// Unlike the HFO and MDO setters, this setter creates a Voyage with empty FuelProperties,
        /// or just the FuelProperties, when they are missing. Setting a new Voyage here goes
        /// through the Voyage setter and so runs SetFuelProperties. The getter makes no such check
        /// and needs both to exist.
        /// </summary>
        public Double? LowerCalorificValueForHFOLS
        {
            get
            {
                return this.Voyage.FuelProperties.LowerCalorificValueForLsHFO;
            }
            set
            {
                if (this.Voyage == null)
                {
                    this.Voyage = new Voyage { FuelProperties = new FuelProperties() };
                }

                if (this.Voyage.FuelProperties == null)
                {
                    this.Voyage.FuelProperties = new FuelProperties();
                }

                this.Voyage.FuelProperties.LowerCalorificValueForLsHFO = value;
            }
        }

        public Double? LowerCalorificValueForMDO
        {
            get
            {
                return this.Voyage.FuelProperties.LowerCalorificValueForMDO;
            }
            set
            {
                this.Voyage.FuelProperties.LowerCalorificValueForMDO = value;
            }
        }

        /// <summary>
        /// XmlSerializer skips a property on write when its ShouldSerialize method returns false.
        /// These values belong to the voyage and are left out of the report's XML. The HFOLS and
        /// MDO properties are not XmlIgnore, so an element present in the XML is still passed to
        /// their setters on read.
        /// </summary>
        public Boolean ShouldSerializeLowerCalorificValueForHFO()
        {
            return false;
        }

        public Boolean ShouldSerializeLowerCalorificValueForHFOLS()
        {
            return false;
        }

        public Boolean ShouldSerializeLowerCalorificValueForMDO()
        {
            return false;
        }

        /// <summary>
        /// Not serialized with the report. Every assignment, including the one in Assign, reruns
        /// SetFuelProperties on the new voyage.
        /// </summary>
        [XmlIgnore]
        public virtual Voyage Voyage
        {
            get
            {
                return this.voyage;
            }
            set
            {
                this.voyage = value;
                this.SetFuelProperties();
            }
        }

        /// <summary>
        /// Does nothing unless a voyage with non-null FuelProperties is attached; the
        /// null-conditional check lets a null voyage or null FuelProperties through without error.
        /// Only calorific values the voyage still lacks are touched, so values already set on the
        /// voyage are kept.
        /// </summary>
        private void SetFuelProperties()
        {
            if (this.voyage?.FuelProperties != null)
            {
                if (!this.voyage.FuelProperties.LowerCalorificValueForHFO.HasValue)
                {
                    this.voyage.FuelProperties.LowerCalorificValueForHFO = this.LowerCalorificValueForHFO;
                }

                if (!this.voyage.FuelProperties.LowerCalorificValueForLsHFO.HasValue)
                {
                    this.voyage.FuelProperties.LowerCalorificValueForLsHFO = this.LowerCalorificValueForHFOLS;
                }

                if (!this.voyage.FuelProperties.LowerCalorificValueForMDO.HasValue)
                {
                    this.voyage.FuelProperties.LowerCalorificValueForMDO = this.LowerCalorificValueForMDO;
                }
            }
        }

        public virtual ObservableCollection<Activity> Activities { get; set; }

        public virtual ObservableCollection<MainEngineConsumption> MainEngineConsumptions { get; set; }

        public virtual ObservableCollection<AuxiliaryEngineConsumption> AuxiliaryEngineConsumptions { get; set; }

        public virtual Collection<RemainingOnBoard> RemainingOnBoards { get; set; }

        /// <summary>
        /// The getter returns 0.0 instead of null when no FuelConsumption exists. This is the only
        /// fuel figure whose setter creates the FuelConsumption; the other eight setters below need
        /// it to be set first.
        /// </summary>
        public Double? MainEngineHFOConsumption
        {
            get
            {
                if (this.FuelConsumption == null)
                {
                    return 0.0;
                }

                return this.FuelConsumption.MainEngineHFOConsumption;
            }
            set
            {
                if (this.FuelConsumption == null)
                {
                    this.FuelConsumption = new FuelConsumption();
                }

                this.FuelConsumption.MainEngineHFOConsumption = value;
            }
        }

        public Double? MainEngineHFOLsConsumption
        {
            get
            {
                if (this.FuelConsumption == null)
                {
                    return 0.0;
                }

                return this.FuelConsumption.MainEngineHFOLsConsumption;
            }
            set
            {
                this.FuelConsumption.MainEngineHFOLsConsumption = value;
            }
        }

        public Double? MainEngineMDOConsumption
        {
            get
            {
                if (this.FuelConsumption == null)
                {
                    return 0.0;
                }

                return this.FuelConsumption.MainEngineMDOConsumption;
            }
            set
            {
                this.FuelConsumption.MainEngineMDOConsumption = value;
            }
        }

        public Double? TotalHFOConsumption
        {
            get
            {
                if (this.FuelConsumption == null)
                {
                    return 0.0;
                }

                return this.FuelConsumption.TotalHFOConsumption;
            }
            set { this.FuelConsumption.TotalHFOConsumption = value; }
        }

        public Double? TotalHFOLsConsumption
        {
            get
            {
                if (this.FuelConsumption == null)
                {
                    return 0.0;
                }

                return this.FuelConsumption.TotalHFOLsConsumption;
            }
            set { this.FuelConsumption.TotalHFOLsConsumption = value; }
        }

        public Double? TotalMDOConsumption
        {
            get
            {
                if (this.FuelConsumption == null)
                {
                    return 0.0;
                }

                return this.FuelConsumption.TotalMDOConsumption;
            }
            set { this.FuelConsumption.TotalMDOConsumption = value; }
        }

        public Double? RemainingHFO
        {
            get
            {
                if (this.FuelConsumption == null)
                {
                    return 0.0;
                }

                return this.FuelConsumption.RemainingHFO;
            }
            set { this.FuelConsumption.RemainingHFO = value; }
        }

        public Double? RemainingHFOLs
        {
            get
            {
                if (this.FuelConsumption == null)
                {
                    return 0.0;
                }

                return this.FuelConsumption.RemainingHFOLs;
            }
            set { this.FuelConsumption.RemainingHFOLs = value; }
        }

        public Double? RemainingMDO
        {
            get
            {
                if (this.FuelConsumption == null)
                {
                    return 0.0;
                }

                return this.FuelConsumption.RemainingMDO;
            }
            set { this.FuelConsumption.RemainingMDO = value; }
        }

        /// <summary>
        /// All nine pass-through fuel figures are kept out of XML on write; their values are
        /// serialized once, inside the FuelConsumption element.
        /// </summary>
        public Boolean ShouldSerializeMainEngineHFOConsumption()
        {
            return false;
        }

        public Boolean ShouldSerializeMainEngineHFOLsConsumption()
        {
            return false;
        }

        public Boolean ShouldSerializeMainEngineMDOConsumption()
        {
            return false;
        }

        public Boolean ShouldSerializeTotalHFOConsumption()
        {
            return false;
        }

        public Boolean ShouldSerializeTotalHFOLsConsumption()
        {
            return false;
        }

        public Boolean ShouldSerializeTotalMDOConsumption()
        {
            return false;
        }

        public Boolean ShouldSerializeRemainingHFO()
        {
            return false;
        }

        public Boolean ShouldSerializeRemainingHFOLs()
        {
            return false;
        }

        public Boolean ShouldSerializeRemainingMDO()
        {
            return false;
        }

        public virtual FuelConsumption FuelConsumption { get; set; }

        public DateTime ModifyDate { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime? DispatchDate { get; set; }

        public Boolean IsDispatched { get; set; }

        /// <summary>
        /// Not serialized, and neither copied by Assign nor compared by CompareTo.
        /// </summary>
        [XmlIgnore]
        public PropulsionEvent RelatedEvent { get; set; }

        #region Time Properties

        /// <summary>
        /// The getter returns null when Arrival is null; the setter needs Arrival to exist.
        /// </summary>
        [XmlIgnore]
        public virtual Port ArrivalPort
        {
            get
            {
                return this.Arrival?.Port;
            }
            set
            {
                this.Arrival.Port = value;
            }
        }

        [XmlIgnore]
        public DateTime? ReportStartLocalTime
        {
            get
            {
                return this.ReportStartTime?.LocalTime;
            }
        }

        [XmlIgnore]
        public DateTime? ReportStartUniversalTime
        {
            get
            {
                return this.ReportStartTime?.UniversalTime;
            }
        }

        /// <summary>
        /// ReportStartTimeZone and ReportStartTimeZoneInformation read and write the same
        /// ReportStartTime.TimeZoneInformation. Setting either one needs ReportStartTime to be
        /// non-null.
        /// </summary>
        [XmlIgnore]
        public TimeZoneInformation ReportStartTimeZone
        {
            get
            {
                return this.ReportStartTime?.TimeZoneInformation;
            }
            set
            {
                this.ReportStartTime.TimeZoneInformation = value;
            }
        }

        [XmlIgnore]
        public TimeZoneInformation ReportStartTimeZoneInformation
        {
            get
            {
                return this.ReportStartTime?.TimeZoneInformation;
            }
            set
            {
                this.ReportStartTime.TimeZoneInformation = value;
            }
        }

        [XmlIgnore]
        public DateTime? ReportEndLocalTime
        {
            get
            {
                return this.ReportEndTime?.LocalTime;
            }
        }

        [XmlIgnore]
        public DateTime? ReportEndUniversalTime
        {
            get
            {
                return this.ReportEndTime?.UniversalTime;
            }
        }

        /// <summary>
        /// Midpoint of the report period in UTC. Start 00:00 and end 12:00 give 06:00. The tick
        /// difference is halved by integer division, so an odd tick count drops one tick.
        /// SpecifyKind marks the result as Utc whatever Kind the stored start time carries. Returns
        /// null when either end is missing.
        /// </summary>
        [XmlIgnore]
        public DateTime? ReportMeanUniversalTime
        {
            get
            {
                if (!this.ReportStartUniversalTime.HasValue
                    || !this.ReportEndUniversalTime.HasValue)
                {
                    return null;
                }

                else
                {
                    return DateTime.SpecifyKind(
                        this.ReportStartUniversalTime.Value.AddTicks(
                            (this.ReportEndUniversalTime.Value - this.ReportStartUniversalTime.Value).Ticks / 2),
                            DateTimeKind.Utc);
                }
            }
        }

        /// <summary>
        /// Like the start-time pair above, ReportEndTimeZone and ReportEndTimeZoneInformation are
        /// two names for ReportEndTime.TimeZoneInformation.
        /// </summary>
        [XmlIgnore]
        public TimeZoneInformation ReportEndTimeZone
        {
            get
            {
                return this.ReportEndTime?.TimeZoneInformation;
            }
            set
            {
                this.ReportEndTime.TimeZoneInformation = value;
            }
        }

        [XmlIgnore]
        public TimeZoneInformation ReportEndTimeZoneInformation
        {
            get
            {
                return this.ReportEndTime?.TimeZoneInformation;
            }
            set
            {
                this.ReportEndTime.TimeZoneInformation = value;
            }
        }

        /// <summary>
        /// Needs Arrival and Arrival.Time to be non-null; only the universal time itself may be
        /// missing.
        /// </summary>
        [XmlIgnore]
        public DateTime? ArrivalUniversalTime
        {
            get
            {
                return this.Arrival.Time.UniversalTime;
            }
        }

        /// <summary>
        /// The getter returns false when Arrival or its Time is null, or when the flag is not true.
        /// The setter needs both objects to exist.
        /// </summary>
        [XmlIgnore]
        public Boolean IsDaylightTime
        {
            get
            {
                return this.Arrival?.Time?.IsDaylightTime == true;
            }
            set
            {
                this.Arrival.Time.IsDaylightTime = value;
            }
        }

        /// <summary>
        /// Length of the report in hours, fractions included: a period of 1 hour 30 minutes gives
        /// 1.5, and 06:00 to 18:00 on the next day gives 36. Returns 0.0 when either universal time
        /// is missing. ReportStartTime and ReportEndTime must not be null.
        /// </summary>
        [XmlIgnore]
        public Double Period
        {
            get
            {
                if (this.ReportEndTime.UniversalTime == null || this.ReportStartTime.UniversalTime == null)
                {
                    return 0.0;
                }

                return (this.ReportEndTime.UniversalTime - this.ReportStartTime.UniversalTime).Value.TotalHours;
            }
        }
        #endregion

        /// <summary>
        /// WeatherDataSeaState and WeatherDataCurrent are not serialized, copied by Assign or
        /// compared by CompareTo.
        /// </summary>
        [XmlIgnore]
        public Double? WeatherDataSeaState { get; set; }

        [XmlIgnore]
        public Double? WeatherDataCurrent { get; set; }

        [XmlIgnore]
        public SeaReportQualityState Quality { get; set; }

        [XmlIgnore]
        public String QualityNote { get; set; }

        /// <summary>
        /// Copies every field from report into this report and returns this, so calls can be
        /// chained. Voyage goes through its setter, so SetFuelProperties runs. Arrival is taken as
        /// the same object, and the four collections are the same collection instances, so changes
        /// made through one report show in the other. The times are cloned. Heading,
        /// MainEnginePower and Position are copied into this report's existing objects.
        /// WeatherData, WeatherDataSeaState, WeatherDataCurrent, RelatedEvent and
        /// PerformanceIndicators are not copied.
        /// </summary>
        public SeaReport Assign(SeaReport report)
        {
            this.ID = report.ID;
            this.Uid = report.Uid;
            this.Guid = report.Guid;
            this.Voyage = report.Voyage;
            this.Arrival = report.Arrival;
            // After the line above, this.Arrival is report.Arrival, so this sets the port on that
            // shared object. It needs report.Arrival to be non-null.
            this.ArrivalPort = report.ArrivalPort;
            this.Comments = report.Comments;
            this.CreateDate = report.CreateDate;
            this.DispatchDate = report.DispatchDate;
            this.DistanceLogged = report.DistanceLogged;
            this.DistanceObserved = report.DistanceObserved;
            this.DraughtAft = report.DraughtAft;
            this.DraughtFore = report.DraughtFore;
            this.Heading.Assign(report.Heading);
            this.IsDispatched = report.IsDispatched;
            // An existing FuelConsumption is updated in place. When the source has none, an empty
            // FuelConsumption is passed instead. When this report has none, it takes a clone of
            // the source's, or stays null.
            if (this.FuelConsumption != null)
            {
                this.FuelConsumption.Assign(report.FuelConsumption ?? new FuelConsumption());
            }
            else
            {
                this.FuelConsumption = report.FuelConsumption?.Clone();
            }

            this.MainEnginePower.Assign(report.MainEnginePower);
            this.MainEngineTurboChargerRPM = report.MainEngineTurboChargerRPM;
            this.MinimumWaterDepth = report.MinimumWaterDepth;
            this.ModifyDate = report.ModifyDate;
            this.Position.Assign(report.Position);
            this.PropellerRPM = report.PropellerRPM;
            this.RemainingDistance = report.RemainingDistance;
            this.ReportStartTime = report.ReportStartTime?.Clone();
            this.ReportEndTime = report.ReportEndTime?.Clone();
            this.CargoTemperature = report.CargoTemperature;
            this.WaterTemperature = report.WaterTemperature;
            this.AirTemperature = report.AirTemperature;
            this.BarometricPressure = report.BarometricPressure;
            this.SeaWaterSalinity = report.SeaWaterSalinity;
            this.WavesState = report.WavesState;
            // The wind, waves and swell directions are rebuilt from the source's radians and are
            // never shared objects. A null source direction passes null radians.
            this.WindDirection = new Direction(report.WindDirection?.Radians);
            this.WavesDirection = new Direction(report.WavesDirection?.Radians);
            this.SwellHeight = report.SwellHeight;
            this.SwellDirection = new Direction(report.SwellDirection?.Radians);
            this.SwellPeriod = report.SwellPeriod;
            this.WindSpeed = report.WindSpeed;
            this.PumpIndex = report.PumpIndex;
            this.MainEngineConsumptions = report.MainEngineConsumptions;
            this.AuxiliaryEngineConsumptions = report.AuxiliaryEngineConsumptions;
            this.RemainingOnBoards = report.RemainingOnBoards;
            this.Activities = report.Activities;
            this.SGProduction = report.SGProduction;
            this.RunningHours = report.RunningHours;
            this.CPPropellerPitch = report.CPPropellerPitch;
            this.CPPropellerPitchUnit = report.CPPropellerPitchUnit;
            this.ShaftThrust = report.ShaftThrust;
            this.ReportType = report.ReportType;
            this.Quality = report.Quality;
            this.QualityNote = report.QualityNote;
            return this;
        }

        /// <summary>
        /// The constructor attaches the voyage and ID and creates fresh nested objects; Assign then
        /// fills in everything else. The clone still shares Voyage, Arrival and the collections
        /// with this report.
        /// </summary>
        public SeaReport Clone()
        {
            return new SeaReport(this.Voyage, this.ID).Assign(this);
        }

        /// <summary>
        /// An equality test, not an ordering: it returns 0 when every listed field matches and 1
        /// otherwise, never a negative value. Nullable values are equal when both are null, and
        /// doubles must match exactly. The arrival port is compared by name only. Uid, Guid,
        /// Voyage, BarometricPressure, SeaWaterSalinity, Quality, QualityNote, the weather extras
        /// and all collections are not compared. Arrival, its Time and TimeZoneInformation, both
        /// report times and their TimeZone objects must be non-null on both reports.
        /// </summary>
        public Int32 CompareTo(SeaReport report)
        {
            if (this.Arrival.Port?.Name == report.Arrival.Port?.Name
                && this.Arrival.Time.UniversalTime == report.Arrival.Time.UniversalTime
                && this.Arrival.Time.TimeZoneInformation.UtcOffset == report.Arrival.Time.TimeZoneInformation.UtcOffset
                && this.Arrival.Time.IsDaylightTime == report.Arrival.Time.IsDaylightTime
                && this.AirTemperature == report.AirTemperature
                && this.CreateDate == report.CreateDate
                && this.DispatchDate == report.DispatchDate
                && this.DistanceLogged == report.DistanceLogged
                && this.DistanceObserved == report.DistanceObserved
                && this.DraughtAft == report.DraughtAft
                && this.DraughtFore == report.DraughtFore
                && this.Heading.Radians == report.Heading.Radians
                && this.ID == report.ID
                && this.IsDispatched == report.IsDispatched
                && ((this.FuelConsumption == null && report.FuelConsumption == null) || this.FuelConsumption?.CompareTo(report.FuelConsumption) == 0)
                && this.MainEnginePower.Value == report.MainEnginePower.Value
                && this.MainEnginePower.Unit == report.MainEnginePower.Unit
                && this.MainEngineTurboChargerRPM == report.MainEngineTurboChargerRPM
                && this.MinimumWaterDepth == report.MinimumWaterDepth
                && this.ModifyDate == report.ModifyDate
                && this.Position.Lat.Radians == report.Position.Lat.Radians
                && this.Position.Lon.Radians == report.Position.Lon.Radians
                && this.PropellerRPM == report.PropellerRPM
                && this.RemainingDistance == report.RemainingDistance
                && this.RemainingHours == report.RemainingHours
                && this.ReportEndTime.UniversalTime == report.ReportEndTime.UniversalTime
                && this.ReportEndTime.IsDaylightTime == report.ReportEndTime.IsDaylightTime
                && this.ReportEndTime.TimeZone.TimeZoneInformation.UtcOffset == report.ReportEndTime.TimeZone.TimeZoneInformation.UtcOffset
                && this.ReportStartTime.UniversalTime == report.ReportStartTime.UniversalTime
                && this.ReportStartTime.IsDaylightTime == report.ReportStartTime.IsDaylightTime
                && this.ReportStartTime.TimeZone.TimeZoneInformation.UtcOffset == report.ReportStartTime.TimeZone.TimeZoneInformation.UtcOffset
                && this.ReportType == report.ReportType
                && this.SwellHeight == report.SwellHeight
                && this.SwellDirection.Radians == report.SwellDirection.Radians
                && this.SwellPeriod == report.SwellPeriod
                && this.WaterTemperature == report.WaterTemperature
                && this.WavesDirection.Radians == report.WavesDirection.Radians
                && (Int32?)this.WavesState == (Int32?)report.WavesState
                && this.WindDirection.Radians == report.WindDirection.Radians
                && this.PumpIndex == report.PumpIndex
                && this.WindSpeed == report.WindSpeed
                && this.SGProduction == report.SGProduction
                && this.RunningHours == report.RunningHours
                && this.CPPropellerPitch == report.CPPropellerPitch
                && this.CPPropellerPitchUnit == report.CPPropellerPitchUnit
                && this.ShaftThrust == report.ShaftThrust
                && this.Comments == report.Comments
                && this.CargoTemperature == report.CargoTemperature)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Returns the voyage report with the latest start time among those, other than this one,
        /// that start before this report. Null when the voyage holds no such report. Reports
        /// whose start time is null are never picked over a report that has one, because a
        /// comparison with null is false.
        /// </summary>
        public SeaReport GetPreviousReport()
        {
            SeaReport previousReport = null;
            // This report is excluded by reference. A lifted comparison with a null start time is
            // false, so nothing qualifies when this report has no start time. Voyage, its
            // SeaReports and every report's ReportStartTime must be non-null. Example: this report
            // starts at 12:00 and others start at 00:00, 06:00 and 18:00; the filter keeps 00:00
            // and 06:00, and 06:00 is returned.
            foreach (SeaReport seaReport in this.Voyage.SeaReports.Where(r => r != this && r.ReportStartTime.UniversalTime < this.ReportStartUniversalTime))
            {
                // The first candidate seeds the search. Because the next test uses strict
                // greater-than, the first report met wins among reports with equal start times.
                if (previousReport == null)
                {
                    previousReport = seaReport;
                }

                if (seaReport.ReportStartTime.UniversalTime > previousReport.ReportStartTime.UniversalTime)
                {
                    previousReport = seaReport;
                }
            }
            return previousReport;
        }

        /// <summary>
        /// Not serialized or copied by Assign; a clone keeps the empty WeatherData made by its
        /// constructor.
        /// </summary>
        [XmlIgnore]
        public WeatherData WeatherData { get; set; }

        [XmlIgnore]
        public virtual System.Collections.Generic.ICollection<PerformanceIndicatorsBase> PerformanceIndicators { get; set; }

        /// <summary>
        /// The first entry of the collection that is a PerformanceIndicators. Null when the
        /// collection is null or holds no such entry.
        /// </summary>
        [XmlIgnore]
        public virtual PerformanceIndicators NoonReportPerformanceIndicators
        {
            get
            {
                return this.PerformanceIndicators?.FirstOrDefault(p => p is PerformanceIndicators) as PerformanceIndicators;
            }
        }

        /// <summary>
        /// Serialized with the report, copied by Assign and compared by CompareTo.
        /// </summary>
        public ReportType ReportType { get; set; }
    }
}
