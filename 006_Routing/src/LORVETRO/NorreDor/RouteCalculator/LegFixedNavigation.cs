/*
 * Defines the kinds of leg a route is built from; each one passes a rhumb-line or great-circle
 * calculator to its base class and tags itself with its own AccessLevel value as LegType. The
 * fixed-navigation legs replace computed timing with a stored elapsed time in seconds and stored
 * fuel, and each evaluates into exactly two points. EvaluatePoints first builds the start and end
 * points with water depth, and ComputeArrivalTime then fills in time, distance, speed, fuel and
 * weather and stamps both waypoint times. Setters of the stored values tell the parent route its
 * evaluation is outdated. Every Clone creates an empty instance through the parameterless
 * constructor and then calls CopyFrom.
 */
namespace LORVETRO.NorreDor.RouteCalculator {
using System;
using System.Diagnostics;
using Routing;
    /// <summary>
    /// Rhumb-line leg whose duration and fuel are entered values rather than results of a
    /// propulsion model; only the distance still comes from the waypoint positions, through the
    /// base CalculateDistance, which this class does not override.
    /// </summary>
    [Serializable]
    internal class LegFixedNavigation : Leg {
        /// <summary>
        /// Leg duration in seconds, since ComputeArrivalTime adds it with DateTime.AddSeconds; it
        /// also divides distance and fuel to give per-second values.
        /// </summary>
        private double fixedElapsedTime;

        /// <summary>
        /// Total fuel for the whole leg, not a rate: it is written unchanged as the segment fuel of
        /// both points and as the accumulated fuel of the end point.
        /// </summary>
        private double fixedFuelConsumption;

        /// <summary>
        /// Parameterless form used by Clone, which fills in the rest through CopyFrom; LegType is
        /// set after the base constructor has run, so this value is the one that stays.
        /// </summary>
        public LegFixedNavigation() : 
                base(new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level7;
        }

        /// <summary>
        /// Both stored values stay 0 with this overload, which makes ComputeArrivalTime return the
        /// start time unchanged and leaves speed at 0.
        /// </summary>
        public LegFixedNavigation(Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2) : 
                base(parent, facade, waypoint1, waypoint2, new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level7;
        }

        /// <summary>
        /// Writes the fields directly, so building the leg does not call MarkEvaluationOutdated on
        /// the parent as the property setters do.
        /// </summary>
        public LegFixedNavigation(
                Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2, double fixedElapsedTime, double fixedFuelConsumption) : 
                base(parent, facade, waypoint1, waypoint2, new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level7;
            this.fixedElapsedTime = fixedElapsedTime;
            this.fixedFuelConsumption = fixedFuelConsumption;
        }

        public double FixedElapsedTime {
            get {
                return this.fixedElapsedTime;
            }
            // Changing the duration moves the arrival time of this leg and the start of later
            // ones, so the parent route is told its evaluation is stale; the setter needs Parent
            // to be set.
            set {
                this.fixedElapsedTime = value;
                Parent.MarkEvaluationOutdated();
            }
        }

        public double FixedFuelConsumption {
            get {
                return this.fixedFuelConsumption;
            }
            // Fuel changes alter the route totals, so the parent is marked outdated as with the
            // duration.
            set {
                this.fixedFuelConsumption = value;
                Parent.MarkEvaluationOutdated();
            }
        }

        /// <summary>
        /// Returns the entered duration with no calculation, so the geometry of the leg has no
        /// effect on its time.
        /// </summary>
        public override double CalculateTime() {
            return this.fixedElapsedTime;
        }

        /// <summary>
        /// Returns the stored leg total, the same figure ComputeArrivalTime writes as segment fuel,
        /// not a per-second value.
        /// </summary>
        public override double CalculateFuelRate() {
            return this.fixedFuelConsumption;
        }

        /// <summary>
        /// Non-override overload that does the work; the four-argument override forwards here. The
        /// two evaluation points are filled only if EvaluatePoints has already built them, but the
        /// arrival time and waypoint times are always produced. elapsedTimeOffset is the time
        /// already used by earlier legs and only shifts the TimeElapsed values.
        /// </summary>
        public DateTime ComputeArrivalTime(DateTime startTime, double elapsedTimeOffset) {
            DateTime arrivalTime = startTime;
            // Example: a start of 12:00 with fixedElapsedTime 5400 gives an arrival of 13:30.
            arrivalTime = arrivalTime.AddSeconds(this.fixedElapsedTime);
            double distance = this.CalculateDistance();
            // Exactly two points is the shape EvaluatePoints builds; with any other count the
            // point data is left as it is and only the waypoint times and truncation flags below
            // change.
            if (this.EvaluationPoints.Count == 2) {
                double speed = 0;
                // Division is skipped only when the duration is zero or of subnormal-minimum
                // magnitude, leaving speed at 0; otherwise 36000 distance units over 3600 s gives
                // a speed of 10 units per second.
                if (Math.Abs(this.fixedElapsedTime - 0)
                            > Double.Epsilon) {
                    speed = (distance / this.fixedElapsedTime);
                }
                // Weather is looked up at the start waypoint for the start time and, next, at the
                // end waypoint for the arrival time, so each point carries conditions for when the
                // vessel is there.
                WeatherSnapshot startWeather =
                        base.Facade.WeatherData.GetWeatherData(
                                startTime,
                                new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                        Waypoint1.Position.Latitude,
                                        Waypoint1.Position.Longitude
                                )
                        );
                WeatherSnapshot endWeather =
                        base.Facade.WeatherData.GetWeatherData(
                                arrivalTime,
                                new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                        Waypoint2.Position.Latitude,
                                        Waypoint2.Position.Longitude
                                )
                        );
                // Copies the route draught onto the propulsion calculator shared through the
                // facade, so whatever uses that calculator next sees this route's draught.
                base.Facade.PropulsionCalculator.Draught = this.Parent.Draught;
                base.EvaluationPoints[0].Name = Waypoint1.Name;
                base.EvaluationPoints[0].Time = startTime;
                // LocalTimeElapsed counts from the start of this leg, while TimeElapsed carries
                // the route-level offset passed in.
                base.EvaluationPoints[0].LocalTimeElapsed = 0d;
                base.EvaluationPoints[0].TimeElapsed = elapsedTimeOffset;

                // All four distance measures start at zero on the first point; the end point gets
                // the full leg distance and a relative value of 1.0.
                base.EvaluationPoints[0].Distance = 0.0;
                base.EvaluationPoints[0].SegmentDistance = 0.0;
                base.EvaluationPoints[0].RelativeDistance = 0.0;
                base.EvaluationPoints[0].RelativeSegmentDistance = 0.0;

                // With only two points there is one constant speed, so both the instantaneous and
                // the average value on each point are the leg average.
                base.EvaluationPoints[0].InstantaneousSpeed = speed;
                base.EvaluationPoints[0].AverageSpeed = speed;

                // No propulsion result is computed on this leg, so power, load, RPM and the fuel
                // derivative are NaN rather than zero.
                base.EvaluationPoints[0].Power = Double.NaN;
                base.EvaluationPoints[0].Load = Double.NaN;
                // The points record the leg's truncation flags as they are on entry; both flags
                // are cleared only after both points are written.
                base.EvaluationPoints[0].IsMinPowerTruncated =
                        IsMinPowerTruncated;
                base.EvaluationPoints[0].IsMaxPowerTruncated =
                        IsMaxPowerTruncated;
                base.EvaluationPoints[0].RPM = Double.NaN;

                // Example: 900 fuel units over 3600 s gives 0.25 per second, the same value on
                // both points.
                base.EvaluationPoints[0].FuelConsumptionPerSecond =
                        this.fixedFuelConsumption / this.FixedElapsedTime;
                // The start point also carries the whole leg fuel as its segment value while its
                // accumulated value stays 0.
                base.EvaluationPoints[0].SegmentFuelConsumption =
                        fixedFuelConsumption;
                base.EvaluationPoints[0].AccumulatedFuelConsumption = 0.0;
                base.EvaluationPoints[0].FuelConsumptionDerivative =
                        Double.NaN;

                // The as cast leaves null if Clone returns something that is not a
                // WeatherSnapshot.
                base.EvaluationPoints[0].WeatherData =
                        startWeather.Clone() as WeatherSnapshot;
                // Fixed legs write the same propulsion state and plant id on every point they
                // fill.
                base.EvaluationPoints[0].PropulsionState = SeaSeverity.Option0;
                base.EvaluationPoints[0].PropulsionPlantID = -1;
                base.EvaluationPoints[0].LegType =
                        AccessLevel.Level7;

                // End point: named after the second waypoint and stamped with the computed arrival
                // time.
                base.EvaluationPoints[1].Name = Waypoint2.Name;
                base.EvaluationPoints[1].Time = arrivalTime;
                base.EvaluationPoints[1].LocalTimeElapsed = this.fixedElapsedTime;
                // Example: with 7200 s from earlier legs and a 5400 s leg, the end point shows
                // 12600 s route time and 5400 s leg time.
                base.EvaluationPoints[1].TimeElapsed =
                        elapsedTimeOffset + this.fixedElapsedTime;

                base.EvaluationPoints[1].Distance = distance;
                base.EvaluationPoints[1].SegmentDistance = distance;
                base.EvaluationPoints[1].RelativeDistance = 1.0;
                base.EvaluationPoints[1].RelativeSegmentDistance = 1.0;

                base.EvaluationPoints[1].InstantaneousSpeed = speed;
                base.EvaluationPoints[1].AverageSpeed = speed;

                base.EvaluationPoints[1].Power = Double.NaN;
                base.EvaluationPoints[1].Load = Double.NaN;
                base.EvaluationPoints[1].IsMinPowerTruncated =
                        IsMinPowerTruncated;
                base.EvaluationPoints[1].IsMaxPowerTruncated =
                        IsMaxPowerTruncated;
                base.EvaluationPoints[1].RPM = Double.NaN;
                base.EvaluationPoints[1].FuelConsumptionPerSecond =
                        this.fixedFuelConsumption / this.FixedElapsedTime;
                base.EvaluationPoints[1].SegmentFuelConsumption =
                        this.fixedFuelConsumption;
                // Accumulated fuel goes from 0 at the start point to the full leg fuel at the end
                // point, since the whole amount is spent between them.
                base.EvaluationPoints[1].AccumulatedFuelConsumption =
                        this.fixedFuelConsumption;
                base.EvaluationPoints[1].FuelConsumptionDerivative =
                        Double.NaN;
                base.EvaluationPoints[1].WeatherData =
                        endWeather.Clone() as WeatherSnapshot;
                base.EvaluationPoints[1].PropulsionState = SeaSeverity.Option0;
                base.EvaluationPoints[1].PropulsionPlantID = -1;
                base.EvaluationPoints[1].LegType =
                        AccessLevel.Level7;
            }
            // Cleared after they have been copied into the points, so the next evaluation starts
            // untruncated.
            this.IsMinPowerTruncated = false;
            this.IsMaxPowerTruncated = false;
            // Waypoint times are set whether or not the points were filled, so a caller chaining
            // legs can read the end waypoint time in either case.
            Waypoint1.Time = startTime;
            Waypoint2.Time = arrivalTime;

            return arrivalTime;
        }

        /// <summary>
        /// The power setting and RPM scheme have no effect on a leg with entered timing, so they
        /// are dropped and the two-argument overload does the work.
        /// </summary>
        public override DateTime ComputeArrivalTime(DateTime startTime,
                double elapsedTimeOffset,
                double setting,
                ViewMode rpmSettingScheme) {
            return ComputeArrivalTime(startTime, elapsedTimeOffset);
        }

        /// <summary>
        /// Rebuilds the point list from nothing, so any values set by an earlier ComputeArrivalTime
        /// are discarded; it must run before ComputeArrivalTime for the points to be filled.
        /// </summary>
        public override void EvaluatePoints() {
            this.EvaluationPoints.Clear();
            // The coordinate is given a third value of 0, and the numeric arguments for the start
            // point are all zero.
            this.EvaluationPoints.Add(new EvaluationPoint(
                    Waypoint1.Name,
                    PackageState.Installing,
                    new LORVETRO.NorreDor.Bathymetry.CoordinateExt(
                            Waypoint1.Position.Latitude,
                            Waypoint1.Position.Longitude,
                            0
                    ), 0, 0, 0));
            double distance = this.CalculateDistance();
            // The end point gets the leg distance, 1 and the leg distance again, against the zeros
            // of the start point.
            this.EvaluationPoints.Add(new EvaluationPoint(
                    Waypoint2.Name,
                    PackageState.Installing,
                    new LORVETRO.NorreDor.Bathymetry.CoordinateExt(
                            Waypoint2.Position.Latitude,
                            Waypoint2.Position.Longitude,
                            0
                    ), distance, 1, distance));

            // Depth is looked up only at the two waypoints; nothing between them is sampled.
            this.EvaluationPoints[0].WaterDepth =
                    base.Facade.BathymetryData.GetDepth(
                            new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                    this.Waypoint1.Position.Latitude,
                                    this.Waypoint1.Position.Longitude)

                    );
            this.EvaluationPoints[1].WaterDepth =
                    base.Facade.BathymetryData.GetDepth(
                            new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                    this.Waypoint2.Position.Latitude,
                                    this.Waypoint2.Position.Longitude)

                    );

            // Both points are tagged with this leg's type after construction, as
            // ComputeArrivalTime does again when it fills them.
            this.EvaluationPoints[0].LegType =
                    AccessLevel.Level7;
            this.EvaluationPoints[1].LegType =
                    AccessLevel.Level7;
        }

        /// <summary>
        /// The base copy runs first, then the stored values; the fields are assigned directly, so
        /// copying does not mark any route outdated.
        /// </summary>
        public void CopyFrom(LegFixedNavigation from) {
            base.CopyFrom(from);
            this.fixedElapsedTime = from.fixedElapsedTime;
            this.fixedFuelConsumption = from.fixedFuelConsumption;
        }

        /// <summary>
        /// Because copy is typed LegFixedNavigation, copy.CopyFrom(this) binds to the overload
        /// above and the stored values come along with the base state.
        /// </summary>
        public override Object Clone() {
            LegFixedNavigation copy = new LegFixedNavigation();
            copy.CopyFrom(this);
            return copy;
        }
    }
    /// <summary>
    /// Variant that also takes the distance as an entered value, so neither the waypoint positions
    /// nor the calculator affect its distance, time or fuel.
    /// </summary>
    [Serializable]
    [Obsolete("This leg type is obsolete, use LegFixedNavigation instead")]
    internal class LegFixedNavigationX : Leg {
        private double fixedElapsedTime;

        /// <summary>
        /// Leg distance as entered; it feeds speed, the end-point distances and every call to
        /// CalculateDistance.
        /// </summary>
        private double fixedDistance;

        private double fixedFuelConsumption;

        public LegFixedNavigationX() : 
                base(new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level8;
        }

        public LegFixedNavigationX(Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2) : 
                base(parent, facade, waypoint1, waypoint2, new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level8;
        }

        /// <summary>
        /// The parameter order is time, distance, fuel; all three go straight to the fields without
        /// notifying the parent.
        /// </summary>
        public LegFixedNavigationX(
                Route parent,
                Facade facade,
                Waypoint waypoint1,
                Waypoint waypoint2,
                double fixedElapsedTime,
                double fixedDistance,
                double fixedFuelConsumption) : 
                base(parent, facade, waypoint1, waypoint2, new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level8;
            this.fixedElapsedTime = fixedElapsedTime;
            this.fixedDistance = fixedDistance;
            this.fixedFuelConsumption = fixedFuelConsumption;
        }

        public double FixedElapsedTime {
            get {
                return this.fixedElapsedTime;
            }
            set {
                this.fixedElapsedTime = value;
                Parent.MarkEvaluationOutdated();
            }
        }

        /// <summary>
        /// A new distance changes the speed and distances that evaluation writes, so the parent is
        /// marked outdated.
        /// </summary>
        public double FixedDistance {
            get {
                return this.fixedDistance;
            }
            set {
                this.fixedDistance = value;
                Parent.MarkEvaluationOutdated();
            }
        }

        public double FixedFuelConsumption {
            get {
                return this.fixedFuelConsumption;
            }
            set {
                this.fixedFuelConsumption = value;
                Parent.MarkEvaluationOutdated();
            }
        }

        /// <summary>
        /// Overriding this routes every distance lookup on this leg, including base-class callers,
        /// to the entered value.
        /// </summary>
        public override double CalculateDistance() {
            return this.fixedDistance;
        }

        public override double CalculateTime() {
            return this.fixedElapsedTime;
        }

        public override double CalculateFuelRate() {
            return this.fixedFuelConsumption;
        }

        /// <summary>
        /// Same steps as the LegFixedNavigation version, but speed and the end-point distances come
        /// from fixedDistance rather than a computed distance.
        /// </summary>
        public DateTime ComputeArrivalTime(DateTime startTime, double elapsedTimeOffset) {
            DateTime arrivalTime = startTime;
            arrivalTime = arrivalTime.AddSeconds(this.fixedElapsedTime);
            if (this.EvaluationPoints.Count == 2) {
                double speed = 0;
                if (Math.Abs(this.fixedElapsedTime - 0)
                            > Double.Epsilon) {
                    // Example: 18000 entered distance over a 3600 s duration gives a speed of 5
                    // per second on both points.
                    speed = (this.fixedDistance / this.fixedElapsedTime);
                }
                WeatherSnapshot startWeather =
                        base.Facade.WeatherData.GetWeatherData(
                                startTime,
                                new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                        Waypoint1.Position.Latitude,
                                        Waypoint1.Position.Longitude
                                )

                        );
                WeatherSnapshot endWeather =
                        base.Facade.WeatherData.GetWeatherData(
                                arrivalTime, new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                        Waypoint2.Position.Latitude,
                                        Waypoint2.Position.Longitude
                                )

                        );
                base.Facade.PropulsionCalculator.Draught = this.Parent.Draught;
                base.EvaluationPoints[0].Name = Waypoint1.Name;
                base.EvaluationPoints[0].Time = startTime;
                base.EvaluationPoints[0].LocalTimeElapsed = 0d;
                base.EvaluationPoints[0].TimeElapsed = elapsedTimeOffset;

                base.EvaluationPoints[0].Distance = 0.0;
                base.EvaluationPoints[0].SegmentDistance = 0.0;
                base.EvaluationPoints[0].RelativeDistance = 0.0;
                base.EvaluationPoints[0].RelativeSegmentDistance = 0.0;

                base.EvaluationPoints[0].InstantaneousSpeed =
                        speed;
                base.EvaluationPoints[0].AverageSpeed = speed;

                base.EvaluationPoints[0].Power = Double.NaN;
                base.EvaluationPoints[0].Load = Double.NaN;
                base.EvaluationPoints[0].IsMinPowerTruncated =
                        IsMinPowerTruncated;
                base.EvaluationPoints[0].IsMaxPowerTruncated =
                        IsMaxPowerTruncated;
                base.EvaluationPoints[0].RPM = Double.NaN;
                // Reads the field directly where the other class reads the property; both give the
                // same value.
                base.EvaluationPoints[0].FuelConsumptionPerSecond =
                        this.fixedFuelConsumption / this.fixedElapsedTime;
                base.EvaluationPoints[0].SegmentFuelConsumption =
                        fixedFuelConsumption;
                base.EvaluationPoints[0].AccumulatedFuelConsumption = 0.0;
                base.EvaluationPoints[0].FuelConsumptionDerivative =
                        Double.NaN;
                base.EvaluationPoints[0].WeatherData =
                        startWeather.Clone() as WeatherSnapshot;
                base.EvaluationPoints[0].PropulsionState = SeaSeverity.Option0;
                base.EvaluationPoints[0].PropulsionPlantID = -1;
                base.EvaluationPoints[0].LegType =
                        AccessLevel.Level8;

                base.EvaluationPoints[1].Name = Waypoint2.Name;
                base.EvaluationPoints[1].Time = arrivalTime;
                base.EvaluationPoints[1].LocalTimeElapsed = this.fixedElapsedTime;
                base.EvaluationPoints[1].TimeElapsed =
                        elapsedTimeOffset + this.fixedElapsedTime;

                // The end point reports the entered distance even if the waypoints are farther
                // apart or closer.
                base.EvaluationPoints[1].Distance = this.fixedDistance;
                base.EvaluationPoints[1].SegmentDistance = this.fixedDistance;
                base.EvaluationPoints[1].RelativeDistance = 1.0;
                base.EvaluationPoints[1].RelativeSegmentDistance = 1.0;

                base.EvaluationPoints[1].InstantaneousSpeed =
                        speed;
                base.EvaluationPoints[1].AverageSpeed = speed;

                base.EvaluationPoints[1].Power = Double.NaN;
                base.EvaluationPoints[1].Load = Double.NaN;
                base.EvaluationPoints[1].IsMinPowerTruncated =
                        IsMinPowerTruncated;
                base.EvaluationPoints[1].IsMaxPowerTruncated =
                        IsMaxPowerTruncated;
                base.EvaluationPoints[1].RPM = Double.NaN;
                base.EvaluationPoints[1].FuelConsumptionPerSecond =
                        this.fixedFuelConsumption / this.fixedElapsedTime;
                base.EvaluationPoints[1].SegmentFuelConsumption =
                        this.fixedFuelConsumption;
                base.EvaluationPoints[1].AccumulatedFuelConsumption =
                        this.fixedFuelConsumption;
                base.EvaluationPoints[1].FuelConsumptionDerivative =
                        Double.NaN;
                base.EvaluationPoints[1].WeatherData =
                        endWeather.Clone() as WeatherSnapshot;
                base.EvaluationPoints[1].PropulsionState = SeaSeverity.Option0;
                base.EvaluationPoints[1].PropulsionPlantID = -1;
                base.EvaluationPoints[1].LegType =
                        AccessLevel.Level8;
            }
            // As in the other fixed leg, the flags are cleared only after the points have recorded
            // them.
            this.IsMinPowerTruncated = false;
            this.IsMaxPowerTruncated = false;
            Waypoint1.Time = startTime;
            Waypoint2.Time = arrivalTime;

            return arrivalTime;
        }

        public override DateTime ComputeArrivalTime(DateTime startTime,
                double elapsedTimeOffset,
                double setting,
                ViewMode rpmSettingScheme) {
            return ComputeArrivalTime(startTime, elapsedTimeOffset);
        }

        public override void EvaluatePoints() {
            this.EvaluationPoints.Clear();
            this.EvaluationPoints.Add(new EvaluationPoint(
                    Waypoint1.Name,
                    PackageState.Installing,
                    new LORVETRO.NorreDor.Bathymetry.CoordinateExt(
                            Waypoint1.Position.Latitude,
                            Waypoint1.Position.Longitude,
                            0
                    ), 0, 0, 0));
            // The end point uses the stored distance directly, which equals CalculateDistance here
            // since that override returns the same field.
            this.EvaluationPoints.Add(new EvaluationPoint(
                    Waypoint2.Name,
                    PackageState.Installing,
                    new LORVETRO.NorreDor.Bathymetry.CoordinateExt(
                            Waypoint2.Position.Latitude,
                            Waypoint2.Position.Longitude,
                            0),
                    this.fixedDistance, 1, this.fixedDistance));

            this.EvaluationPoints[0].WaterDepth =
                    base.Facade.BathymetryData.GetDepth(
                            new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                    this.Waypoint1.Position.Latitude,
                                    this.Waypoint1.Position.Longitude)

                    );
            this.EvaluationPoints[1].WaterDepth =
                    base.Facade.BathymetryData.GetDepth(
                            new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                    this.Waypoint2.Position.Latitude,
                                    this.Waypoint2.Position.Longitude)

                    );
            this.EvaluationPoints[0].LegType =
                    AccessLevel.Level8;
            this.EvaluationPoints[1].LegType =
                    AccessLevel.Level8;
        }

        /// <summary>
        /// Copies all three entered values after the base state, again without parent notification.
        /// </summary>
        public void CopyFrom
                    (LegFixedNavigationX from) {
            base.CopyFrom(from);
            this.fixedElapsedTime = from.fixedElapsedTime;
            this.fixedDistance = from.fixedDistance;
            this.fixedFuelConsumption = from.fixedFuelConsumption;
        }

        /// <summary>
        /// The copy is typed LegFixedNavigationX, so the three-field CopyFrom overload above is
        /// chosen.
        /// </summary>
        public override Object Clone() {
            LegFixedNavigationX copy = new LegFixedNavigationX();
            copy.CopyFrom(this);
            return copy;
        }
    }
    /// <summary>
    /// Great-circle leg with no own state or evaluation logic; distance, time and fuel all come
    /// from the base Leg using the great-circle calculator.
    /// </summary>
    [Serializable]
    internal class LegGreatCircle : Leg {
        public LegGreatCircle() : 
                base(new GeolibWrapper.GreatCirleCalculator()) {
            this.LegType = AccessLevel.Level2;
        }

        public LegGreatCircle(Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2) : 
                base(parent, facade, waypoint1, waypoint2, new GeolibWrapper.GreatCirleCalculator()) {
            this.LegType = AccessLevel.Level2;
        }

        /// <summary>
        /// With no CopyFrom of its own, the base class CopyFrom is the one that runs.
        /// </summary>
        public override Object Clone() {
            LegGreatCircle copy = new LegGreatCircle();
            copy.CopyFrom(this);
            return copy;
        }
    }
    /// <summary>
    /// Rhumb-line leg with an entered duration but fuel taken from the propulsion calculator rather
    /// than stored on the leg.
    /// </summary>
    [Serializable]
    [Obsolete("This leg type is obsolete, use LegFixedNavigationX instead")]
    internal class LegNavigation : Leg {
        /// <summary>
        /// Duration in seconds, used both for the arrival time and as the multiplier for fuel.
        /// </summary>
        private double fixedElapsedTime;

        public LegNavigation() : 
                base(new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level6;
        }

        public LegNavigation(Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2) : 
                base(parent, facade, waypoint1, waypoint2, new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level6;
        }

        public LegNavigation(Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2, double fixedElapsedTime) 
                : base(parent, facade, waypoint1, waypoint2, new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level6;
            this.fixedElapsedTime = fixedElapsedTime;
        }

        public double FixedElapsedTime {
            get {
                return this.fixedElapsedTime;
            }
            set {
                this.fixedElapsedTime = value;
                Parent.MarkEvaluationOutdated();
            }
        }

        public override double CalculateTime() {
            return this.fixedElapsedTime;
        }

        /// <summary>
        /// Reads the accumulated fuel of the end point, so it needs EvaluatePoints to have built at
        /// least two points, and it reflects the last ComputeArrivalTime.
        /// </summary>
        public override double CalculateFuelRate() {
            return this.EvaluationPoints[1].AccumulatedFuelConsumption;
        }

        /// <summary>
        /// Same flow as the fixed legs, except that segment fuel is derived from the propulsion
        /// calculator times the duration and no per-second fuel is written.
        /// </summary>
        public DateTime ComputeArrivalTime(DateTime startTime, double elapsedTimeOffset) {
            DateTime arrivalTime = startTime;
            arrivalTime = arrivalTime.AddSeconds(this.fixedElapsedTime);
            double distance = this.CalculateDistance();
            if (this.EvaluationPoints.Count == 2) {
                double speed = 0;
                if (Math.Abs(this.fixedElapsedTime - 0)
                            > Double.Epsilon) {
                    speed = (distance / this.fixedElapsedTime);
                }
                WeatherSnapshot startWeather =
                        base.Facade.WeatherData.GetWeatherData(
                                startTime,
                                new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                        Waypoint1.Position.Latitude,
                                        Waypoint1.Position.Longitude
                                )
                        );
                WeatherSnapshot endWeather =
                        base.Facade.WeatherData.GetWeatherData(
                                arrivalTime,
                                new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                        Waypoint2.Position.Latitude,
                                        Waypoint2.Position.Longitude
                                )
                        );
                // Here the order matters: the route draught is set on the shared calculator before
                // ComputeFuelRate is called below.
                base.Facade.PropulsionCalculator.Draught = this.Parent.Draught;
                // Shaft power is not derived on this leg; this NaN is what is passed to
                // ComputeFuelRate for both points.
                double shaftPower = Double.NaN;
                base.EvaluationPoints[0].Name = Waypoint1.Name;
                base.EvaluationPoints[0].Time = startTime;
                base.EvaluationPoints[0].LocalTimeElapsed = 0d;
                base.EvaluationPoints[0].TimeElapsed = elapsedTimeOffset;

                base.EvaluationPoints[0].Distance = 0.0;
                base.EvaluationPoints[0].SegmentDistance = 0.0;
                base.EvaluationPoints[0].RelativeDistance = 0.0;
                base.EvaluationPoints[0].RelativeSegmentDistance = 0.0;

                base.EvaluationPoints[0].InstantaneousSpeed = speed;
                base.EvaluationPoints[0].AverageSpeed = speed;

                base.EvaluationPoints[0].Power = Double.NaN;
                base.EvaluationPoints[0].Load = Double.NaN;
                base.EvaluationPoints[0].IsMinPowerTruncated =
                        IsMinPowerTruncated;
                base.EvaluationPoints[0].IsMaxPowerTruncated =
                        IsMaxPowerTruncated;
                base.EvaluationPoints[0].RPM = Double.NaN;
#pragma warning disable CS0618 // Type or member is obsolete
                base.EvaluationPoints[0].SegmentFuelConsumption =
                        base.Facade.PropulsionCalculator.ComputeFuelRate(shaftPower) *
                        this.fixedElapsedTime;
#pragma warning restore CS0618 // Type or member is obsolete
                base.EvaluationPoints[0].AccumulatedFuelConsumption = 0.0;
                // The unary plus leaves the value NaN, the same as the end point.
                base.EvaluationPoints[0].FuelConsumptionDerivative =
                        +Double.NaN;

                base.EvaluationPoints[0].WeatherData =
                        startWeather.Clone() as WeatherSnapshot;

                base.EvaluationPoints[0].PropulsionState = SeaSeverity.Option0;
                base.EvaluationPoints[0].PropulsionPlantID = -1;
                base.EvaluationPoints[0].LegType =
                        AccessLevel.Level6;

                base.EvaluationPoints[1].Name = Waypoint2.Name;
                base.EvaluationPoints[1].Time = arrivalTime;
                base.EvaluationPoints[1].LocalTimeElapsed = this.fixedElapsedTime;
                base.EvaluationPoints[1].TimeElapsed =
                        elapsedTimeOffset + this.fixedElapsedTime;

                base.EvaluationPoints[1].Distance = distance;
                base.EvaluationPoints[1].SegmentDistance = distance;
                base.EvaluationPoints[1].RelativeDistance = 1.0;
                base.EvaluationPoints[1].RelativeSegmentDistance = 1.0;

                base.EvaluationPoints[1].InstantaneousSpeed = speed;
                base.EvaluationPoints[1].AverageSpeed = speed;

                base.EvaluationPoints[1].Power = Double.NaN;
                base.EvaluationPoints[1].Load = Double.NaN;
                base.EvaluationPoints[1].IsMinPowerTruncated =
                        IsMinPowerTruncated;
                base.EvaluationPoints[1].IsMaxPowerTruncated =
                        IsMaxPowerTruncated;
                base.EvaluationPoints[1].RPM = Double.NaN;
#pragma warning disable CS0618 // Type or member is obsolete
                // The same call and multiplication are repeated for the end point, so both points
                // carry the same segment fuel.
                base.EvaluationPoints[1].SegmentFuelConsumption =
                        base.Facade.PropulsionCalculator.ComputeFuelRate(shaftPower) *
                        this.fixedElapsedTime;
#pragma warning restore CS0618 // Type or member is obsolete
                // The end point's accumulated fuel is its own segment fuel, which
                // CalculateFuelRate then returns.
                base.EvaluationPoints[1].AccumulatedFuelConsumption =
                        base.EvaluationPoints[1].SegmentFuelConsumption;
                base.EvaluationPoints[1].FuelConsumptionDerivative =
                        Double.NaN;
                base.EvaluationPoints[1].WeatherData =
                        endWeather.Clone() as WeatherSnapshot;
                base.EvaluationPoints[1].PropulsionState = SeaSeverity.Option0;
                base.EvaluationPoints[1].PropulsionPlantID = -1;
                base.EvaluationPoints[1].LegType =
                        AccessLevel.Level6;
            }
            // Flags are cleared only after both points have recorded them, as in the other fixed
            // legs.
            this.IsMinPowerTruncated = false;
            this.IsMaxPowerTruncated = false;
            Waypoint1.Time = startTime;
            Waypoint2.Time = arrivalTime;

            return arrivalTime;
        }

        public override DateTime ComputeArrivalTime (
                DateTime startTime,
                double elapsedTimeOffset,
                double setting,
                ViewMode rpmSettingScheme
        ) {
            return ComputeArrivalTime(startTime, elapsedTimeOffset);
        }

        /// <summary>
        /// Same construction as the other fixed legs, with the distance computed from the waypoints
        /// through the rhumb-line calculator.
        /// </summary>
        public override void EvaluatePoints() {
            this.EvaluationPoints.Clear();
            this.EvaluationPoints.Add(new EvaluationPoint(
                    Waypoint1.Name,
                    PackageState.Installing,
                    new LORVETRO.NorreDor.Bathymetry.CoordinateExt(
                            Waypoint1.Position.Latitude,
                            Waypoint1.Position.Longitude,
                            0.0
                    ), 0, 0, 0));
            double distance = this.CalculateDistance();
            this.EvaluationPoints.Add(new EvaluationPoint(
                    Waypoint2.Name,
                    PackageState.Installing,
                    new LORVETRO.NorreDor.Bathymetry.CoordinateExt(
                            Waypoint2.Position.Latitude,
                            Waypoint2.Position.Longitude,
                            0.0
                    ), distance, 1.0, distance));

            this.EvaluationPoints[0].WaterDepth =
                    base.Facade.BathymetryData.GetDepth(
                            new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                    this.Waypoint1.Position.Latitude,
                                    this.Waypoint1.Position.Longitude)

                    );
            this.EvaluationPoints[1].WaterDepth =
                    base.Facade.BathymetryData.GetDepth(
                            new LORVETRO.NorreDor.Bathymetry.Coordinate(
                                    this.Waypoint2.Position.Latitude,
                                    this.Waypoint2.Position.Longitude)

                    );
            this.EvaluationPoints[0].LegType =
                    AccessLevel.Level6;
            this.EvaluationPoints[1].LegType =
                    AccessLevel.Level6;
        }

        /// <summary>
        /// Copies the duration after the base state; no fuel value is stored, since fuel is
        /// recomputed on each evaluation.
        /// </summary>
        public void CopyFrom(LegNavigation from) {
            base.CopyFrom(from);
            this.fixedElapsedTime = from.fixedElapsedTime;
        }

        public override Object Clone() {
            LegNavigation copy = new LegNavigation();
            copy.CopyFrom(this);
            return copy;
        }
    }
    /// <summary>
    /// Great-circle form of OptimizedLeg; all optimization behaviour is inherited, and this class
    /// only picks the calculator and LegType.
    /// </summary>
    [Serializable]
    internal class LegOptimizedGC : OptimizedLeg {
        public LegOptimizedGC() : 
                base(new GeolibWrapper.GreatCirleCalculator()) {
            this.LegType = AccessLevel.Level3;
        }

        public LegOptimizedGC(Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2) : 
                base(parent, facade, waypoint1, waypoint2, new GeolibWrapper.GreatCirleCalculator()) {
            this.LegType = AccessLevel.Level3;
        }

        /// <summary>
        /// Relies on the inherited CopyFrom to carry the optimized state into the copy.
        /// </summary>
        public override Object Clone() {
            LegOptimizedGC copy = new LegOptimizedGC();
            copy.CopyFrom(this);
            return copy;
        }
    }
    /// <summary>
    /// Rhumb-line form of OptimizedLeg; the DebuggerDisplay attribute shows both waypoints in the
    /// debugger.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Opt RL = {Waypoint1} - {Waypoint2}")]
    internal class LegOptimizedRL : OptimizedLeg {
        public LegOptimizedRL() : base(new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level4;
        }

        public LegOptimizedRL(Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2) : 
                base(parent, facade, waypoint1, waypoint2, new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level4;
        }

        public override Object Clone() {
            LegOptimizedRL copy = new LegOptimizedRL();
            copy.CopyFrom(this);
            return copy;
        }
    }
    /// <summary>
    /// Plain rhumb-line leg that, like LegGreatCircle, takes all evaluation from the base Leg and
    /// differs only in calculator and LegType.
    /// </summary>
    [Serializable]
    internal class LegRhumbline : Leg {
        public LegRhumbline() : 
                base(new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level1;
        }

        public LegRhumbline(Route parent, Facade facade, Waypoint waypoint1, Waypoint waypoint2) : 
                base(parent, facade, waypoint1, waypoint2, new GeolibWrapper.RhumbLineCalculator()) {
            this.LegType = AccessLevel.Level1;
        }

        /// <summary>
        /// The base CopyFrom runs, as no overload is declared on this class.
        /// </summary>
        public override Object Clone() {
            LegRhumbline copy = new LegRhumbline();
            copy.CopyFrom(this);
            return copy;
        }
    }
}
