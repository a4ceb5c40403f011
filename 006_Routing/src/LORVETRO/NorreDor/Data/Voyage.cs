/*
 * Describes one vessel voyage between two ports and derives totals and indicators from the sea
 * reports attached to it. Distance, fuel use, time at sea or in port and the EEOI indicator are
 * computed on each read from `SeaReports`, `FuelDetails` and the three phase fuel consumptions. An
 * explicit value, when one is set, takes precedence over the report-based fallback.
 * `TotalFuelConsumption` is filled lazily by `CalcTotalFuelConsumption`, which EEOI also calls
 * again before using it. `Assign` copies another voyage into this one and moves fuel and bunkering
 * details onto this instance, and `Clone` builds on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// A voyage is between two ports
    /// A vessel can have multiple voyages
    /// All date times inside a voyage do not have an offset
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name,nq}")]
    [ComVisible(false)]
    public class Voyage : IComparable
    {
        public Voyage()
        {
            // Nested objects are created up front so that setters such as `DeparturePort` and the
            // fuel calculation find non-null parts on a freshly built voyage.
            Departure = new Destination();
            Arrival = new Destination();
            StartOfSeaPassage = new Time();
            EndOfSeaPassage = new Time();
            DraughtDeparture = new Draught();
            DraughtArrival = new Draught();
            FuelProperties = new FuelProperties();
            PayloadUnit = PayloadUnitType.Ton;
        }

        /// <summary>
        /// Runs the parameterless constructor first, then stores the vessel in the field that is
        /// kept out of serialization.
        /// </summary>
        public Voyage(Vessel vessel) : this()
        {
            this.vessel = vessel;
        }

        [XmlElement("Id")]
        public int ID { get; set; }

        [XmlIgnore]
        public string Name => DeparturePort != null && ArrivalPort != null ? $"{Number} {Departure}-{Arrival} " : Number;

        public int? Uid { get; set; }
        public Guid? Guid { get; set; }
        public string Number { get; set; }

        public Destination Departure { get; set; }

        public Destination Arrival { get; set; }

        [XmlIgnore]
        public virtual Port DeparturePort
        {
            get { return Departure?.Port; }
            set
            {
                // Writes through to `Departure`, so the port is stored inside the destination
                // object rather than on the voyage itself.
                Departure.Port = value;
            }
        }

        [XmlIgnore]
        public virtual Port ArrivalPort
        {
            get
            {
                return Arrival?.Port;
            }
            set
            {
                Arrival.Port = value;
            }
        }

        /// <summary>Start of SeaPassage</summary>
        public Time StartOfSeaPassage { get; set; }

        /// <summary>End of SeaPassage</summary>
        public Time EndOfSeaPassage { get; set; }

        /// <summary>Distance of maneuvering close to departing port</summary>
        public double? DepartureManeuveringDistance { get; set; }

        private double? seaPassageDistance;
        public double? SeaPassageDistance
        {
            // An explicitly stored distance wins; otherwise the logged distances of the reports
            // are summed, and the result is null only when `SeaReports` itself is null.
            get { return seaPassageDistance ?? SeaReports?.Sum(report => report.DistanceLogged); }
            set { seaPassageDistance = value; }
        }

        /// <summary>Distance of maneuvering close to arriving port</summary>
        public double? ArrivalManeuveringDistance { get; set; }

        /// <summary>Payload: Deadweight / Container</summary>
        public double? Payload { get; set; }

        /// <summary>Payload unit</summary>
        public PayloadUnitType PayloadUnit { get; set; }

        /// <summary>recommended speed</summary>
        public double? RecommendedSpeed { get; set; }

        public Draught DraughtDeparture { get; set; }

        public Draught DraughtArrival { get; set; }

        [XmlIgnore]
        public CharterParty RelatedCharterParty { get; set; }

        public enum PayloadUnitType
        {
            Ton,
            TEU,
            M3,
            LaneMeters,
            PAX
        }

        [XmlIgnore]
        public Dictionary<PayloadUnitType, string> PayloadUnitValues { get; } =
            new Dictionary<PayloadUnitType, string>
            {
                {PayloadUnitType.Ton, "Ton"},
                {PayloadUnitType.TEU, "TEU"},
                {PayloadUnitType.M3, "M3"},
                {PayloadUnitType.LaneMeters, "Lane Meters"},
                {PayloadUnitType.PAX, "PAX"},
            };

        public virtual Collection<SeaReport> SeaReports { get; set; }

        public virtual Collection<FuelDetail> FuelDetails { get; set; }

        public virtual ObservableCollection<BunkeringDetail> BunkeringDetails { get; set; }

        /// <summary>
        /// The vessel is excluded from binary serialization here and from XML through the property
        /// attribute, so a deserialized voyage has no vessel until one is set.
        /// </summary>
        [NonSerialized]
        private Vessel vessel;
        [XmlIgnore]
        public virtual Vessel Vessel
        {
            get
            {
                return vessel;
            }
            set
            {
                vessel = value;
            }
        }

        public FuelProperties FuelProperties { get; set; }

        public virtual FuelConsumption ManeuveringFuelConsumptionDeparture { get; set; }

        public virtual FuelConsumption SeaPassageFuelConsumption { get; set; }

        public virtual FuelConsumption ManeuveringFuelConsumptionArrival { get; set; }

        public bool? IsCompleted { get; set; }

        public bool? IsClosed { get; set; }

        private FuelConsumption totalFuelConsumption;
        [XmlIgnore]
        public FuelConsumption TotalFuelConsumption
        {
            get
            {
                // Computed on first read only; later changes to reports or phase consumptions are
                // not seen until `CalcTotalFuelConsumption` is called again or the value is reset
                // to null.
                if (totalFuelConsumption == null)
                {
                    CalcTotalFuelConsumption();
                }
                return totalFuelConsumption;
            }
            set { totalFuelConsumption = value; }
        }

        public void CalcTotalFuelConsumption()
        {
            // The per-phase figures are used only when all three exist; if any one is missing, the
            // total is rebuilt from the sea reports instead.
            if (this.ManeuveringFuelConsumptionDeparture != null && this.ManeuveringFuelConsumptionArrival != null &&
                this.SeaPassageFuelConsumption != null)
            {
                TotalFuelConsumption =
                    this.ManeuveringFuelConsumptionDeparture + this.SeaPassageFuelConsumption + this.ManeuveringFuelConsumptionArrival;
            }
            else
            {
                // Starts from an empty `FuelConsumption` and adds each report's consumption with
                // the type's `+` operator; with no reports the empty seed becomes the total.
                TotalFuelConsumption = (this.SeaReports ?? Enumerable.Empty<SeaReport>()).Aggregate(new FuelConsumption(),
                    (consumption, report) => consumption + report.FuelConsumption);
            }
            // Derived values are then calculated from the sulphur contents in `FuelProperties`,
            // with any missing content passed as 0.
            TotalFuelConsumption?.Calculate(FuelProperties.SulphurContentHFO.GetValueOrDefault(),
                FuelProperties.SulphurContentLsHFO.GetValueOrDefault(),
                FuelProperties.SulphurContentMDO.GetValueOrDefault(),
                FuelProperties.SulphurContentLsMDO.GetValueOrDefault(),
                FuelProperties.SulphurContentMGO.GetValueOrDefault(),
                FuelProperties.SulphurContentBio.GetValueOrDefault());
        }

        /// <summary>
        /// Iterator: nothing runs until the result is enumerated, and one summary is produced per
        /// entry in `FuelDetails`.
        /// </summary>
        public IEnumerable<FuelSummary> FuelSummaries()
        {


            foreach (var fuelDetail in FuelDetails)
            {
                var fuelSummary = new FuelSummary()
                {
                    FuelDetail = fuelDetail,
                    MainEngineConsumption = 0,
                    AuxEngineConsumption = 0
                };

                // For each fuel detail, every report's main and auxiliary engine entries that
                // refer to that detail are added up; a fuel used in three reports gets all three
                // amounts.
                foreach (var report in SeaReports)
                {
                    foreach (
                        var consumption in
                            report.MainEngineConsumptions.Where(c => Equals(c.FuelDetail, fuelDetail)))
                        fuelSummary.MainEngineConsumption += consumption.Amount;
                    foreach (
                        var consumption in
                            report.AuxiliaryEngineConsumptions.Where(c => Equals(c.FuelDetail, fuelDetail)))
                        fuelSummary.AuxEngineConsumption += consumption.Amount;
                }

                // CO2 is main-engine consumption times the fuel quality's conversion factor, and
                // becomes 0 when the detail has no fuel quality.
                fuelSummary.CO2 = (fuelSummary.MainEngineConsumption * FuelDetails.First(t => Equals(t, fuelDetail)).FuelQuality?.ConversionFactorToCO2) ?? 0;
                // SOx and NOx are fixed multiples of main-engine consumption only.
                fuelSummary.SOx = fuelSummary.MainEngineConsumption * 0.02;
                fuelSummary.NOx = fuelSummary.MainEngineConsumption * 0.085;
                yield return fuelSummary;
            }

        }

        [XmlIgnore]
        public double? EEOI
        {
            get
            {
                // The distance for the indicator is the logged report distance plus both
                // maneuvering distances, each missing part counting as 0.
                double distance = (SeaReports.Sum(report => report.DistanceLogged) ?? 0) +
                    (DepartureManeuveringDistance ?? 0) + (ArrivalManeuveringDistance ?? 0);
                double? CO2 = null;
                var fuelSummaries = FuelSummaries().ToList();
                // A non-empty summary list means fuel details exist, so per-fuel CO2 is used;
                // otherwise the total consumption is recalculated and its per-fuel-family CO2
                // values are added.
                if (fuelSummaries.Count > 0)
                {
                    CO2 = fuelSummaries.Sum(s => s.CO2);
                }
                else //no fueldetails so using totalfuelconsumption; less accurate
                {
                    CalcTotalFuelConsumption();
                    if (this.TotalFuelConsumption != null)
                    {
                        var HFO = this.TotalFuelConsumption.CO2HFO;
                        var LSHFO = this.TotalFuelConsumption.CO2HFOLs;
                        var HFOTypes = HFO + LSHFO;
                        var MDO = this.TotalFuelConsumption.CO2MDO;
                        var LSMDO = this.TotalFuelConsumption.CO2MDOLs;
                        var MDOTypes = MDO + LSMDO;
                        var MGO = this.TotalFuelConsumption.CO2MGO;
                        var BIO = this.TotalFuelConsumption.CO2Bio;

                        CO2 = HFOTypes + MDOTypes + MGO + BIO;
                    }
                }

                // Example: 300 CO2, 1000 payload and 1500 distance give 300 / 1,500,000 = 0.0002.
                // With no CO2, or with payload or distance at 0, the result is null rather than a
                // division by zero.
                double doe = Payload.GetValueOrDefault() * distance;
                return CO2 == null || doe == 0 ? (double?)null : CO2.Value / doe;
            }
        }

        [XmlIgnore]
        public bool IsMRV => (ArrivalPort?.Country?.IsMRV ?? false) || (DeparturePort?.Country?.IsMRV ?? false);

        [XmlIgnore]
        public double HoursAtSea => SeaReports.Where(r => r.DistanceObserved > 0 && r.ReportType == ReportType.SeaReport).Sum(report => report.Period);

        [XmlIgnore]
        public double HoursInPort => SeaReports.Where(r => Math.Abs(r.DistanceObserved ?? 0) < double.Epsilon || r.ReportType == ReportType.PortReport).Sum(report => report.Period);

        [XmlIgnore]
        public double ReportsDuration
        {
            get
            {
                // Reports are sorted by start time, then the span runs from the earliest start to
                // the end of the report that starts last. Example: starts at 00:00 and 12:00,
                // where the later report ends at 18:00, give 18 hours. With no reports the value
                // is 0.
                List<SeaReport> seaReports = SeaReports.OrderBy(r => r.ReportStartUniversalTime).ToList();
                DateTime? end = seaReports.LastOrDefault()?.ReportEndUniversalTime;
                DateTime? start = seaReports.FirstOrDefault()?.ReportStartUniversalTime;
                return (end - start)?.TotalHours ?? 0.0;
            }
        }

        [XmlIgnore]
        public double DistanceObserved => SeaReports.Sum(report => report.DistanceObserved ?? 0);

        #region Implementation of IComparable

        /// <summary>
        /// Orders voyages by departure universal time: earlier departure sorts first, and equal
        /// times compare as 0. The cast throws for a non-voyage argument.
        /// </summary>
        public int CompareTo(object obj)
        {
            Voyage other = (Voyage)obj;

            if (other.Departure.Time.UniversalTime == Departure.Time.UniversalTime)
            {
                return 0;
            }
            if (other.Departure.Time.UniversalTime > Departure.Time.UniversalTime)
            {
                return -1;
            }

            return 1;
        }

        #endregion

        /// <summary>
        /// Checks if a voyage has valid properties.
        /// </summary>
        public bool Valid
        {
            get
            {
                try
                {
                    // A valid voyage needs a non-blank number, both ports with non-zero IDs, and
                    // both times present with arrival strictly after departure. Any exception
                    // raised while checking, for example from a null destination, yields false.
                    return Number != null && Number.Trim().Length > 0 && ArrivalPort != null &&
                           ArrivalPort.ID != 0 && DeparturePort != null && DeparturePort.ID != 0 &&
                           Arrival.Time != null && Departure.Time != null &&
                           Arrival.Time.UniversalTime != null && Departure.Time.UniversalTime != null &&
                           (Arrival.Time.UniversalTime > Departure.Time.UniversalTime);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public Voyage Clone()
        {
            // The new voyage is built with this voyage's vessel, then every field is copied in
            // through `Assign`, including the sea reports.
            Voyage retVal = new Voyage(this.Vessel).Assign(this, true);

            return retVal;
        }

        public Voyage Assign(Voyage voyage, bool assignSeaReports = true)
        {
            ID = voyage.ID;
            Uid = voyage.Uid;
            Guid = voyage.Guid;
            Number = voyage.Number;
            // The incoming vessel is taken when present, else the current one is kept. It is set
            // before the fuel and bunkering details, which copy it onto their fuel types.
            Vessel = voyage.Vessel ?? Vessel;
            // Both destinations are cloned rather than shared, so the source must have non-null
            // `Arrival` and `Departure`.
            Arrival = voyage.Arrival.Clone();
            Departure = voyage.Departure.Clone();
            RelatedCharterParty = voyage.RelatedCharterParty;
            // The collection is reused and refilled with the same report instances, not copies;
            // passing false leaves the current reports untouched.
            if (assignSeaReports)
            {
                if (SeaReports == null)
                {
                    SeaReports = new Collection<SeaReport>();
                }
                else
                {
                    SeaReports.Clear();
                }
                foreach (var report in voyage.SeaReports ?? Enumerable.Empty<SeaReport>())
                {
                    SeaReports.Add(report);
                }
            }
            StartOfSeaPassage = voyage.StartOfSeaPassage?.Clone();
            EndOfSeaPassage = voyage.EndOfSeaPassage?.Clone();
            DraughtDeparture = voyage.DraughtDeparture?.Clone();
            DraughtArrival = voyage.DraughtArrival?.Clone();
            Payload = voyage.Payload;
            PayloadUnit = voyage.PayloadUnit;
            DepartureManeuveringDistance = voyage.DepartureManeuveringDistance;
            // Reading the source's getter means a distance it derived from its reports is stored
            // here as a fixed value.
            SeaPassageDistance = voyage.SeaPassageDistance;
            ArrivalManeuveringDistance = voyage.ArrivalManeuveringDistance;
            FuelProperties = voyage.FuelProperties;
            FuelDetails = new Collection<FuelDetail>();
            if (voyage.FuelDetails != null)
            {
                // Fuel detail objects are shared, not copied, and each one's `Voyage`
                // back-reference is moved to this instance.
                foreach (var fuelDetail in voyage.FuelDetails)
                {
                    fuelDetail.Voyage = this;
                    fuelDetail.FuelType.Vessel = Vessel;
                    FuelDetails.Add(fuelDetail);
                }
            }
            BunkeringDetails = new ObservableCollection<BunkeringDetail>(voyage.BunkeringDetails ?? Enumerable.Empty<BunkeringDetail>());
            foreach (var detail in BunkeringDetails)
            {
                detail.Voyage = this;
                if (detail.FuelType != null)
                {
                    detail.FuelType.Vessel = Vessel;
                }
            }

            // An existing consumption object is updated in place, keeping its identity for anyone
            // holding it, and a missing source value resets it to an empty consumption. With
            // nothing here yet, the source value is cloned, or left null.
            if (ManeuveringFuelConsumptionDeparture != null)
            {
                ManeuveringFuelConsumptionDeparture.Assign(voyage.ManeuveringFuelConsumptionDeparture ?? new FuelConsumption());
            }
            else
            {
                ManeuveringFuelConsumptionDeparture = voyage.ManeuveringFuelConsumptionDeparture?.Clone();
            }

            if (ManeuveringFuelConsumptionArrival != null)
            {
                ManeuveringFuelConsumptionArrival.Assign(voyage.ManeuveringFuelConsumptionArrival ?? new FuelConsumption());
            }
            else
            {
                ManeuveringFuelConsumptionArrival = voyage.ManeuveringFuelConsumptionArrival?.Clone();
            }

            if (SeaPassageFuelConsumption != null)
            {
                SeaPassageFuelConsumption.Assign(voyage.SeaPassageFuelConsumption ?? new FuelConsumption());
            }
            else
            {
                SeaPassageFuelConsumption = voyage.SeaPassageFuelConsumption?.Clone();
            }

            // Reading the source's total may first trigger its own lazy calculation; a new object
            // is built from it so the two voyages do not share it.
            TotalFuelConsumption = new FuelConsumption(voyage.TotalFuelConsumption);

            RecommendedSpeed = voyage.RecommendedSpeed;
            IsClosed = voyage.IsClosed;
            IsCompleted = voyage.IsCompleted;
            return this;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
