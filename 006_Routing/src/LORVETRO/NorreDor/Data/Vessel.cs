/*
 * Holds a vessel's data as a persistable object and derives views and links across its voyages,
 * sea reports, charter parties and propulsion events. Read-only properties flatten or order nested
 * data on every access. GetLogicalVoyages groups departure-ordered voyages into runs of equal
 * payload. UpdateCharterParties and UpdateEvents walk voyages, reports, charter parties and events
 * in time order and write RelatedCharterParty and RelatedEvent back onto each voyage or report.
 * FillFrom copies matching public properties from a VesselModel by reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Xml;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.InteropServices;
using Routing;

namespace LORVETRO.NorreDor.Data
{
    [ComVisible(false)]
    [DebuggerDisplay("{Name,nq} ({IMONumber,nq})")]
    public class Vessel
    {
        public const string XmlRootName = "Vessel";
        public const string VoyagesTag = "Voyages";
        public const string VoyageTag = "Voyage";

        public Vessel()
        {
            // Only these six collections start empty; Voyages, CharterParties' siblings such as
            // FuelTypes, Categories and the other collection properties stay null until set, and
            // GetLogicalVoyages, UpdateCharterParties and UpdateEvents read Voyages without a null
            // check.
            this.SignalAlgebras = new Collection<SignalAlgebra>();
            this.WaveModels = new Collection<WaveModel>();
            this.WindModels = new Collection<WindModel>();
            this.CharterParties = new Collection<CharterParty>();
            this.PropulsionEvents = new Collection<PropulsionEvent>();
            this.PropulsionPlants = new Collection<PropulsionPlant>();
        }



        /// <summary>
        /// To align with SF, needs to be public, must be of type <see cref="int"/>, and an attribute must be used with element name = "Id"
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }

        public virtual Collection<SignalAlgebra> SignalAlgebras { get; set; }
        public virtual Collection<WaveModel> WaveModels { get; set; }
        public virtual Collection<WindModel> WindModels { get; set; }

        public string SeaTrendVersion { get; set; }
        public string SeaLoggerVersion { get; set; }
        public string OSVersion { get; set; }

        [XmlIgnore]
        public SubscriptionStatusType? SubscriptionStatus { get; set; }

        public double? EarlyWarningIsoThreshold { get; set; }


        public virtual Collection<CharterParty> CharterParties { get; set; }
        public string Name { get; set; }

        [XmlElement("IMONumber")]
        public int ImoNumber { get; set; }

        /// <summary>
        /// Text view of ImoNumber, kept out of XML so the number is written once under the
        /// IMONumber element; the getter formats with a resource-supplied format string in
        /// invariant culture, and the setter uses Convert.ToInt32, so null becomes 0 and
        /// non-numeric text throws FormatException.
        /// </summary>
        [XmlIgnore]
        public string IMONumber
        {
            get
            {
                return this.ImoNumber.ToString(ResourceStrings.GetString(404125), CultureInfo.InvariantCulture);
            }
            set
            {
                this.ImoNumber = System.Convert.ToInt32(value);
            }
        }
        public virtual VesselType Type { get; set; }
        public virtual ShipOwner ShipOwner { get; set; }
        public virtual Hull Hull { get; set; }

        public double? AnemometerHeight { get; set; }
        public double? SpeedLogRecalibrationFactor { get; set; }
        public double? SpeedLogRecalibrationOffset { get; set; }

        public virtual Collection<PropulsionEvent> PropulsionEvents { get; set; }

        public string Notes { get; set; }
        public bool? LiveSend { get; set; }

        [XmlIgnore]
        public Propeller Propeller { get; set; }

        public virtual ModelTest ModelTest { get; set; }
        [XmlIgnore]
        public PerformanceModel PerformanceModel { get; set; }

        public virtual FullScaleTest FullScaleObservationData { get; set; }

        public virtual Collection<PropulsionPlant> PropulsionPlants { get; set; }

        public DieselEngineModel DieselEngineModel { get; set; }
        public virtual Collection<AuxiliaryEngine> AuxiliaryEngines { get; set; }
        public virtual Collection<FuelConsumer> FuelConsumers { get; set; }
        public virtual Collection<ActivityType> ActivityTypes { get; set; }

        public virtual Collection<FuelType> FuelTypes { get; set; }
        public DateTime? TorsionmeterInstallDate { get; set; }
        public DateTime? ThrustMeterInstallDate { get; set; }
        public bool IncludeInDailyReport { get; set; }
        public virtual VoluntarySpeedLimit VoluntarySpeedLimit { get; set; }
        public virtual Collection<Category> Categories { get; set; }
        public int? Uid { get; set; }
        public string Description { get; set; }
        public PropellerPitchUnit? PropellerPitchUnit { get; set; }
        public PowerUnit? ShaftPowerUnit { get; set; }
        public virtual IsherwoodShipType IsherwoodShipType { get; set; }

        public virtual AnalysisScheme PerformanceAnalysisScheme { get; set; }
        public virtual Collection<WeatherSubscription> WeatherSubscriptions { get; set; }
        public virtual Collection<EnginePerformanceReport> EnginePerformanceReports { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required for EntityFramework in Vessel")]
        public virtual Collection<Voyage> Voyages { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Required for EntityFramework in Vessel")]
        public virtual Collection<SecurityGroup> SecurityGroups { get; set; }

        public virtual Collection<LoggedData> LoggedDataSets { get; set; }

        public virtual Collection<WeatherPosition> WeatherPositions { get; set; }

        public IEnumerable<DieselEngineModel> DieselEngines
        {
            get
            {
                // Deferred query over every train of every plant, re-evaluated on each
                // enumeration; a null PropulsionTrains or DieselEngineModels collection on any
                // plant or train throws when enumerated.
                return PropulsionPlants.SelectMany(p => p.PropulsionTrains.SelectMany(t => t.DieselEngineModels));
            }
        }

        /// <summary>
        /// All sea report objects associated with this vessel (this will include the off hire reports).
        /// </summary>
        /// <remarks>
        /// This property should be treated as read-only.
        /// </remarks>
        public IEnumerable<SeaReport> SeaReports
        {
            get
            {
                // The empty branch is passed through OrderBy so both branches share the
                // IOrderedEnumerable type the conditional needs; reports across all voyages come
                // out by end time, keeping voyage order for ties.
                return this.Voyages == null
                           ? Enumerable.Empty<SeaReport>().OrderBy(_ => 1)
                           : this.Voyages.SelectMany(v => v.SeaReports).OrderBy(report => report.ReportEndUniversalTime);
            }
        }

        [XmlIgnore]
        public PropulsionPlant DefaultPropulsionPlant
        {
            get
            {
                return GetDefaultPropulsionPlant();
            }
        }
        public PropulsionPlant GetDefaultPropulsionPlant()
        {
            // Returns null for a missing or empty list; otherwise the first plant flagged
            // IsDefault, falling back to the first plant.
            if (PropulsionPlants == null || PropulsionPlants.Count <= 0)
            {
                return null;
            }
            return PropulsionPlants.FirstOrDefault(pp => pp.IsDefault) ?? PropulsionPlants[0];
        }


        /// <summary>
        /// A run of consecutive voyages treated as one trip: departure and fuel properties come
        /// from its first voyage, arrival from its last.
        /// </summary>
        public class LogicalVoyage
        {
            public ICollection<Voyage> Voyages { get; set; } = new List<Voyage>();

            public void AppendVoyage(Voyage voyage)
            {
                var voyagePort = voyage.DeparturePort;
                var arrivalPort = voyage.ArrivalPort;
                Voyages.Add(voyage);
            }

            public IEnumerable<SeaReport> SeaReports => Voyages.SelectMany(v => v.SeaReports);

            public Destination Departure => Voyages.FirstOrDefault()?.Departure;
            public Destination Arrival => Voyages.LastOrDefault()?.Arrival;

            public FuelProperties FuelProperties => Voyages.FirstOrDefault()?.FuelProperties;

            /// <summary>
            /// Sums from a fresh FuelConsumption through its + operator, so an empty run yields
            /// whatever a new FuelConsumption holds.
            /// </summary>
            public FuelConsumption ManeuveringFuelConsumptionDeparture => Voyages.Aggregate(new FuelConsumption(), (current, voyage) => current + voyage.ManeuveringFuelConsumptionDeparture);

            public FuelConsumption ManeuveringFuelConsumptionArrival => Voyages.Aggregate(new FuelConsumption(), (current, voyage) => current + voyage.ManeuveringFuelConsumptionArrival);

            /// <summary>
            /// First and Last throw InvalidOperationException on an empty run, though runs from
            /// GetLogicalVoyages always hold at least one voyage.
            /// </summary>
            public bool IsMRV => Voyages.First().DeparturePort.Country.IsMRV || Voyages.Last().ArrivalPort.Country.IsMRV;
        }

        /// <summary>
        /// Lazy iterator: sorting and grouping start on the first MoveNext, and each pass re-sorts
        /// the current Voyages.
        /// </summary>
        public IEnumerable<LogicalVoyage> GetLogicalVoyages()
        {
            var orderedVoyages = this.Voyages.OrderBy(v => v.Departure.Time.UniversalTime).ToList();

            for (int idx = 0; idx < orderedVoyages.Count;)
            {
                LogicalVoyage logicalVoyage = new LogicalVoyage();

                // The group's payload is fixed from its first voyage and not updated, so each
                // following voyage is compared with that first value.
                var lastVoyagePayload = orderedVoyages[idx].Payload;

                logicalVoyage.AppendVoyage(orderedVoyages[idx++]);

                // Null payloads count as 0, and the Double.Epsilon bound makes this an
                // exact-equality test; payloads 10, 10, null, 0, 5 give groups [10, 10], [null, 0]
                // and [5].
                while (idx < orderedVoyages.Count && Math.Abs(orderedVoyages[idx].Payload.GetValueOrDefault() - lastVoyagePayload.GetValueOrDefault()) < Double.Epsilon)
                {
                    logicalVoyage.AppendVoyage(orderedVoyages[idx++]);
                }

                yield return logicalVoyage;
            }
        }

        /// <summary>
        /// Updates the charter parties of all voyages associated with this vessel.
        /// </summary>
        public void UpdateCharterParties()
        {
            // Walk through the vessel's voyages and its charter parties, so we can easily update the charter party of the voyages
            int reportIdx = 0;
            // Walks both lists in stored order, assuming each is ascending in time, and stops when
            // either runs out, leaving later voyages unchanged.
            for (int cpIdx = 0; cpIdx < this.CharterParties.Count && reportIdx < this.Voyages.Count; )
            {
                var voyage = this.Voyages[reportIdx];
                var cp = this.CharterParties[cpIdx];

                // For an arrival/departure to count within a charter party, it's time must be after the start, and before (or equal to) the end.
                if (voyage.Departure.Time.UniversalTime > cp.From)
                {
                    voyage.RelatedCharterParty = cp;
                    if (voyage.Departure.Time.UniversalTime <= cp.To)
                    {
                        reportIdx += 1;
                    }
                    else
                    {
                        // The report falls between this (currently) cp and the next. 
                        // If this is the last cp, just continue and stop all future matching.
                        // If we're not at the last, and the report is earler than the next cp, pick the closest cp.From or cp.To. Otherwise just increment to the next cp.
                        if (cpIdx + 1 >= this.CharterParties.Count) // Last
                        {
                            reportIdx += 1;
                        }
                        else
                        {
                            var nextCp = this.CharterParties[cpIdx + 1];
                            if (voyage.Departure.Time.UniversalTime < nextCp.From)
                            {
                                var reportToPreviousDelta = voyage.Departure.Time.UniversalTime - cp.To;
                                var nextToReportDelta = nextCp.From - voyage.Departure.Time.UniversalTime;
                                // Ties go to the earlier cp; with A ending at 10 and B starting at
                                // 20, a departure at 14 is 4 from A and 6 from B, so it gets A.
                                voyage.RelatedCharterParty = reportToPreviousDelta <= nextToReportDelta ? cp : nextCp;
                                reportIdx += 1;
                                // After the reset the next voyage is matched again from the first
                                // charter party onward.
                                cpIdx = 0; // Start over since reports on the same day could be related to below from above. But this can dig to the very end if no more cpis can be found, so out of order is important.
                                continue;
                            }
                            cpIdx += 1;
                        }
                    }
                }
                else
                {
                    // Covers departures at or before cp.From.
                    voyage.RelatedCharterParty = cp;
                    reportIdx += 1; // Next report, current cp is still active.
                }
            }
        }

        /// <summary>
        /// Updates the propulsion events of all reports associated with this vessel.
        /// </summary>
        public void UpdateEvents()
        {
            // Works on copies so the stored PropulsionEvents order is untouched; the merge below
            // assumes EventCompareByStart yields ascending DateFrom.
            var events = new List<PropulsionEvent>(this.PropulsionEvents);
            events.Sort(new EventCompareByStart());

            var reports = new List<SeaReport>(this.Voyages.SelectMany(v => v.SeaReports).OrderBy(r => r.ReportStartUniversalTime));
            // When there are no reports or no events, existing RelatedEvent values are left as
            // they are.
            if (reports.Count == 0 || events.Count == 0) return;

            var reportsIdx = 0;
            var eventsIdx = 0;

            PropulsionEvent relatedEvent = null;

            // Merge walk: before a report is assigned, every event starting strictly before the
            // report's start is consumed, so each report gets the latest such event, or null if
            // none; events from 1 and 5 with reports at 0, 3 and 7 give null, the first event, and
            // the second.
            while (reportsIdx < reports.Count)
            {
                if (eventsIdx < events.Count)
                {
                    if (reports[reportsIdx].ReportStartUniversalTime > events[eventsIdx].DateFrom)
                    {
                        relatedEvent = events[eventsIdx];
                        eventsIdx++;
                        continue;
                    }
                }
                reports[reportsIdx].RelatedEvent = relatedEvent;
                reportsIdx++;

            }
        }

        /// <summary>
        /// Overwrites every same-named, writable, type-compatible property of this vessel;
        /// properties without a match keep their values.
        /// </summary>
        public void FillFrom(VesselModel from)
        {
            CopyPropertyValues(from, this);
        }

        /// <summary>
        /// Public instance properties are matched by name; a source property is copied into the
        /// first destination property that is writable and whose type accepts it, and reference
        /// values are shared, not cloned. A null source or destination throws on GetType.
        /// </summary>
        public static void CopyPropertyValues(object source, object destination)
        {
            var to = destination.GetType().GetProperties();

            foreach (var fromProp in source.GetType().GetProperties())
            {
                foreach (var toProp in to)
                {
                    if (toProp.Name == fromProp.Name && toProp.CanWrite)
                    {
                        if (toProp.PropertyType.IsAssignableFrom(fromProp.PropertyType))
                        {
                            toProp.SetValue(destination, fromProp.GetValue(source));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Name as is, so a vessel without a name gives null.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
