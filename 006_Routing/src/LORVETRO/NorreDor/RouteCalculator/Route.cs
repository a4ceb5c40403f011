using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORVETRO.NorreDor.RootSolver;
using LORVETRO.NorreDor.Weather;
using Routing;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// A Route is a sequence of geographical points across which a Vessel can travel
    /// </summary>
    [Serializable]
    public class Route : ICloneable
    {
        #region Fields

        /// <summary>
        /// Supplies the solver accuracies, the early and late arrival tolerances, the under-keel
        /// clearance settings and the stretch-to-ETA flag that evaluation reads. The RouteSettings
        /// setter ignores null, so once the constructor has set this field it is never null through
        /// the property.
        /// </summary>
        private RouteSettings routeSettings;
        /// <summary>
        /// Its OptimizationType selects the evaluator in PerformEvaluation and the objective in
        /// GetOptimizationObjective. Its SplitIntoLegsAtControlPoints flag decides whether
        /// GetEvaluationPoints emits one row per leg or one row per control-point segment.
        /// </summary>
        private OptimizerSettings optimizerSettings;
        /// <summary>
        /// Within this class the simulated annealing settings are only stored, replaced through
        /// SaSettings, cloned by CopyFrom and printed by ToString.
        /// </summary>
        private SimulatedAnnealingSettings saSettings;
        /// <summary>
        /// Like the annealing settings, these are only stored, cloned and printed here; no
        /// evaluation step in this class reads them.
        /// </summary>
        private EvaluationSettings evaluationSettings;
        /// <summary>
        /// ExtendedExceptionInfo chooses between detailed and generic exception messages, and it is
        /// passed to the propulsion schedule when events are added.
        /// </summary>
        private DebuggerSettings debuggerSettings;
        // The mode to use to evaluate Legs
        private Level evaluationMode;
        // The time of departure and arrival of the Route
        private DateTime timeDeparture, timeArrival, targetTimeArrival;
        // The target elapsed time in seconds
        private double targetElapsedTime;
        // The obtained average speed (over ground speed) in m/s
        private double? obtainedAverageSpeed;
        // The target average speed (over ground speed) in m/s
        private double? targetAverageSpeed;
        /// <summary>
        /// Each of the four Target fields keeps the value as it was requested, while the matching
        /// Obtained property holds the same value clamped into the calculator's limits. The
        /// constant-target evaluations use the clamped Obtained value, not the requested one.
        /// </summary>
        private double? targetCalmSeaSpeed;
        /// <summary>
        /// For ExtendedConstantPower, ValidateRoute flags Sigma when this is zero or negative; a
        /// null value fails the lifted comparison and is not flagged.
        /// </summary>
        private double? targetConstantPower;
        /// <summary>
        /// For ExtendedConstantLoad, ValidateRoute accepts values in (0, 1] and flags Upsilon
        /// otherwise, so loads are handled as fractions in these checks.
        /// </summary>
        private double? targetConstantLoad;
        /// <summary>
        /// For ExtendedConstantRPM, ValidateRoute flags Tau when this is zero or negative; null is
        /// not flagged.
        /// </summary>
        private double? targetConstantRPM;
        // The actual fuel consumption in MT
        private double fuelConsumption;
        /// <summary>
        /// Total route length, summed by the Evaluate methods from each leg's last evaluation point
        /// Distance and returned by GetRouteLength. Several methods declare a local named length
        /// that shadows this field and leaves it untouched.
        /// </summary>
        private double length;
        // Vessel load conditions
        private double draught, trim;
        // A Vessel performance model and a Weather performance model over the nodes of the Route
        private Facade facade;
        #endregion

        #region Constructors

        /// <summary>
        /// A Route is a sequence of geographical points across which a Vessel can travel
        /// </summary>
        public Route()
        {
            // Every collection and settings object is created here, so the other members can
            // dereference them without null checks; both overloads chain to this constructor.
            Name = string.Empty;
            routeSettings = new RouteSettings();
            Legs = new List<Leg>();
            optimizerSettings = new OptimizerSettings();
            saSettings = new SimulatedAnnealingSettings();
            // Control points are injected by distance, limited to 100000 in whatever units
            // MaxControlPointDistance uses.
            optimizerSettings.InjectionScheme = ControlPointInjectionScheme.InjectByDistance;
            optimizerSettings.MaxControlPointDistance = 100000;
            evaluationSettings = new EvaluationSettings();
            debuggerSettings = new DebuggerSettings();

            // The mode starts Low, ResetEvaluationMode sets it to Medium and EvaluateRoute sets it
            // to High; within this class it is otherwise only copied.
            evaluationMode = Level.Low;
            // Starting as Uncalculated makes the first call to GetRouteLength, GetLegElapsedTime,
            // GetLegFuelConsumption or GetOptimizationObjective run PerformEvaluation.
            EvaluationState = PeriodCode.Uncalculated;
            EvaluationStateMessage = string.Empty;
            
            // Departure and arrival share one DateTime.Now reading, so the target duration below
            // is exactly 0 s until real times are set. ValidateRoute reports that as Theta in
            // fixed-ETA modes.
            timeDeparture = timeArrival = DateTime.Now;
            targetTimeArrival = timeArrival;
            TimeSpan timespan = timeArrival - timeDeparture;
            ObtainedElapsedTime = 0;
            targetElapsedTime = timespan.TotalSeconds;
            // With every target null, the ExtendedConstant evaluation types throw a
            // RouteCalculatorException from PerformEvaluation until the matching Target setter is
            // given a value.
            obtainedAverageSpeed = null;
            targetAverageSpeed = null;
            ObtainedCalmSeaSpeed = null;
            targetCalmSeaSpeed = null;
            ObtainedConstantPower = null;
            targetConstantPower = null;
            ObtainedConstantLoad = null;
            targetConstantLoad = null;
            ObtainedConstantRPM = null;
            targetConstantRPM = null;

            // The default load condition passes ValidateRoute: a draught of 5 lies in (0, 25] and
            // a trim of 0 lies in [-10, 10].
            draught = 5;
            trim = 0;
            fuelConsumption = 0;

            // IsValid starts true before any evaluation, so it reflects an evaluation result only
            // after PerformEvaluation has run.
            IsValid = true;

            // Both objects are created non-null here. EvaluateExtendedFixedETADualPower still
            // checks PropulsionSchedule because the public setter accepts null.
            VoluntarySpeedLimit = new SpeedLimitGrid();
            PropulsionSchedule = new EventSchedule();
        }

        /// <summary>
        /// A Route is a sequence of geographical points across which a Vessel can travel
        /// </summary>
        /// <param name="facade">           The facade for the calculator </param>
        public Route(Facade facade)
            : this()
        {
            // The constructor's default draught and trim are pushed into the calculator so the
            // model and the route start with the same load condition. The facade is dereferenced
            // at once, so passing null throws a NullReferenceException here.
            this.facade = facade;
            this.facade.PropulsionCalculator.Draught = draught;
            this.facade.PropulsionCalculator.Trim = trim;
        }

        /// <summary>
        /// A Route is a sequence of geographical points across which a Vessel can travel
        /// </summary>
        /// <param name="facade">           The facade for the calculator </param>
        /// <param name="timeDeparture">    The time of departure from the origin of the Route </param>
        /// <param name="timeArrival">      The time of arrival to the destination of the Route </param>
        /// <param name="optimizationType"> Type of optimization to use in creating the Route </param>
        public Route(Facade facade, DateTime timeDeparture, DateTime timeArrival, OptimizationTypes optimizationType)
            : this(facade)
        {
            // These values replace the DateTime.Now values from the chained constructors. A
            // departure at 08:00 and an arrival at 20:00 on the same day give a target of 43200 s;
            // an arrival before the departure is stored as a negative target.
            this.timeDeparture = timeDeparture;
            this.timeArrival = timeArrival;
            targetTimeArrival = timeArrival;
            TimeSpan timespan = timeArrival - timeDeparture;
            ObtainedElapsedTime = 0;
            targetElapsedTime = timespan.TotalSeconds;
            // Only the optimization type comes from the arguments; every other optimizer setting
            // keeps the default from the parameterless constructor.
            optimizerSettings.OptimizationType = optimizationType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Settings for Route
        /// </summary>
        public RouteSettings RouteSettings { get { return routeSettings; } set { if (value != null) { routeSettings = value; MarkEvaluationOutdated(); } } }

        /// <summary>
        /// The name of the route
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Settings for the route optimizer
        /// </summary>
        public OptimizerSettings OptimizerSettings { get { return optimizerSettings; } set { if (value != null) { optimizerSettings = value; MarkEvaluationOutdated(); } } }

        /// <summary>
        /// Settings for the route optimizer
        /// </summary>
        public SimulatedAnnealingSettings SaSettings { get { return saSettings; } set { if (value != null) { saSettings = value; MarkEvaluationOutdated(); } } }

        /// <summary>
        /// Settings used in Route evaluation
        /// </summary>
        public EvaluationSettings EvaluationSettings { get { return evaluationSettings; } set { if (value != null) { evaluationSettings = value; MarkEvaluationOutdated(); } } }

        /// <summary>
        /// Settings pertaining to the route calculator's debugger component
        /// </summary>
        public DebuggerSettings DebuggerSettings { get { return debuggerSettings; } set { if (value != null) { debuggerSettings = value; MarkEvaluationOutdated(); } } }

        /// <summary>
        /// The status of the Route
        /// </summary>
        public PeriodCode EvaluationState { get; private set; }

        /// <summary>
        /// An additional information describing the ivnalidation of the route (if any)
        /// </summary>
        public String EvaluationStateMessage { get; private set; }

        /// <summary>
        /// The Legs that make up this route
        /// </summary>
        public List<Leg> Legs { get; private set; }

        /// <summary>
        /// The departure time of the Route at its origin
        /// </summary>
        public DateTime TimeDeparture { get { return timeDeparture; } set { timeDeparture = value;
                // The target duration is measured against timeArrival, the evaluated arrival, not
                // against targetTimeArrival, and a zero or negative result leaves the old target
                // in place. With timeArrival at 12:00, a departure of 10:00 sets 7200 s, while
                // 13:00 gives -3600 and is ignored.
                TimeSpan timespan = timeArrival - timeDeparture;
                var elapsedTime = timespan.TotalSeconds;
                if (elapsedTime > 0)
                    targetElapsedTime = elapsedTime;

                // The first leg's start waypoint follows the new departure, so the legs and
                // timeDeparture agree before the next evaluation; with no legs only the field
                // changes.
                if (Legs.Count > 0)
                    Legs[0].Waypoint1.Time = timeDeparture;
                
                MarkEvaluationOutdated(); } }
        /// <summary>
        /// The remote desired arrival time of the Route at its destination
        /// </summary>
        public DateTime TargetTimeArrival
        {
            get { return targetTimeArrival; }
            set
            {
                // Unlike TimeArrival, this setter stores the target duration even when it is zero
                // or negative. The fixed-ETA evaluators recompute the duration from
                // targetTimeArrival in any case.
                targetTimeArrival = value;
                TimeSpan timespan = targetTimeArrival - timeDeparture;
                var elapsedTime = timespan.TotalSeconds;
                targetElapsedTime = elapsedTime;
                // The last leg's end waypoint takes the target arrival; StretchTimestampsToEta
                // later rewrites it from the stretched times.
                if (Legs.Count > 0)
                    Legs.Last().Waypoint2.Time = targetTimeArrival;
                
                MarkEvaluationOutdated();
            }
        }
        /// <summary>
        /// The time of arrival of the Route at its destination
        /// </summary>
        public DateTime TimeArrival
        {
            // The getter returns the obtained arrival, which the Evaluate methods and
            // StretchTimestampsToEta write; the setter changes only the target arrival and its
            // duration.
            get { return timeArrival; }
            set
            {
                // A zero or negative span is not stored as the target duration, but
                // targetTimeArrival is replaced in either case.
                targetTimeArrival = value;
                TimeSpan timespan = targetTimeArrival - timeDeparture;
                var elapsedTime = timespan.TotalSeconds;
                if (elapsedTime > 0)
                    targetElapsedTime = elapsedTime;

                if (Legs.Count > 0)
                    Legs.Last().Waypoint2.Time = targetTimeArrival;
                
                MarkEvaluationOutdated();
            }
        }
        /// <summary>
        /// The total obtained duration of the Route in seconds
        /// </summary>
        public double ObtainedElapsedTime { get; private set; }

        /// <summary>
        /// The target total duration of the Route in seconds
        /// </summary>
        public double TargetElapsedTime { get { return targetElapsedTime; } set { if (value > 0) { targetElapsedTime = value; targetTimeArrival = timeDeparture.AddSeconds(targetElapsedTime); MarkEvaluationOutdated(); } } }
        /// <summary>
        /// The actual at overground speed over this route (m/s)
        /// </summary>
        public double? ObtainedAverageSpeed
        {
            get
            {
                // The value is recomputed from the evaluation table on every read. This local
                // shadows the obtainedAverageSpeed field that the Evaluate methods fill, so the
                // getter never returns that stored value.
                double? obtainedAverageSpeed = null;
                // Passing false reads the legs' current points without rebuilding them. With no
                // legs, GetEvaluationPoints calls Legs.Last() and throws
                // InvalidOperationException.
                var powerTable = GetEvaluationPoints(false);
                if (powerTable != null)
                {
                    var legtime = 0.0;
                    var legspeedx = 0.0;
                    // Row i's speed is weighted by the time until row i+1, so the final row only
                    // closes the last interval. Rows from Level6, Level7 and Level8 legs add
                    // neither time nor speed. Rows of 3600 s at 5 m/s and 1800 s at 8 m/s give
                    // (18000 + 14400) / 5400 = 6 m/s.
                    for (var i = 0; i < powerTable.Count - 1; i++)
                    {
                        if (powerTable[i].LegType != AccessLevel.Level6 && powerTable[i].LegType != AccessLevel.Level7 && powerTable[i].LegType != AccessLevel.Level8)
                        {
                            var timespan = powerTable[i + 1].Time - powerTable[i].Time;
                            var delta = timespan.TotalSeconds;
                            legtime += delta;
                            legspeedx += delta * powerTable[i].AverageSpeed;
                        }
                    }

                    // When every interval is excluded or has zero length there is no weighting
                    // time, so null is returned instead of dividing by zero.
                    if (legtime > 0)
                        obtainedAverageSpeed = legspeedx / legtime;
                }
                return obtainedAverageSpeed;
            }
        }

        /// <summary>
        /// The remote desired average over ground speed over this route (m/s)
        /// </summary>
        public double? TargetAverageSpeed
        {
            get { return targetAverageSpeed; }
            set
            {
                // Only a positive value is stored and marks the evaluation outdated. Null, zero or
                // a negative value clears the target without touching EvaluationState.
                if (value.HasValue && value > 0)
                {
                    targetAverageSpeed = value;
                    MarkEvaluationOutdated();
                }
                else
                {
                    targetAverageSpeed = null;
                }
            }
        }

        /// <summary>
        /// The actual average speed over ground if the vessel stood still in the water over this route (m/s)
        /// </summary>
        public double? ObtainedCalmSeaSpeed { get; private set; }

        /// <summary>
        /// The remote desired average speed over ground if the vessel stood still in the water over this route (m/s)
        /// </summary>
        public double? TargetCalmSeaSpeed
        {
            get { return targetCalmSeaSpeed; }
            set
            {
                if (value.HasValue)
                {
                    // The target field keeps the request as given, while the obtained value is
                    // clamped. Without a facade the limits fall back to 0.1 and 50, so a request
                    // of 60 keeps a target of 60 and gives an obtained 50, and a request of 0.05
                    // gives 0.1.
                    targetCalmSeaSpeed = ObtainedCalmSeaSpeed = value;
                    // The lower limit is applied first and the upper limit last, so if the
                    // calculator reported a minimum above its maximum, the maximum would win.
                    ObtainedCalmSeaSpeed = Math.Max(ObtainedCalmSeaSpeed.Value, MinimumCalmSeaSpeed(false));
                    ObtainedCalmSeaSpeed = Math.Min(ObtainedCalmSeaSpeed.Value, MaximumCalmSeaSpeed(false));
                    MarkEvaluationOutdated();
                }
                else
                {
                    // Clearing both values does not mark the evaluation outdated. An
                    // ExtendedConstantCalmSeaSpeed evaluation then throws because the obtained
                    // value is null.
                    targetCalmSeaSpeed = ObtainedCalmSeaSpeed = null;
                }
            }
        }

        /// <summary>
        /// The obtained average power over this route during simulation (kW)
        /// </summary>
        public double? ObtainedAveragePower
        {
            get
            {
                // Uses the same time weighting and leg-type exclusions as ObtainedAverageSpeed,
                // applied to each row's Power.
                double? obtainedAveragePower = null;
                var powerTable = GetEvaluationPoints(false);
                if (powerTable != null)
                {
                    var legtime = 0.0;
                    var legpower = 0.0;
                    for (var i = 0; i < powerTable.Count - 1; i++)
                    {
                        if (powerTable[i].LegType != AccessLevel.Level6 &&
                            powerTable[i].LegType != AccessLevel.Level7 &&
                            powerTable[i].LegType != AccessLevel.Level8)
                        {
                            var timespan = powerTable[i + 1].Time - powerTable[i].Time;
                            var delta = timespan.TotalSeconds;
                            legtime += delta;
                            legpower += delta * powerTable[i].Power;
                        }
                    }

                    // Dividing the power-time integral by the weighted time gives the mean power;
                    // e.g. 2000 s at 4000 and 1000 s at 7000 give 15000000 / 3000 = 5000.
                    if (legtime > 0)
                        obtainedAveragePower = legpower / legtime;
                }
                return obtainedAveragePower;
            }
        }

        /// <summary>
        /// The actual(set) constant power to be used over this route (kW)
        /// </summary>
        public double? ObtainedConstantPower { get; private set; }
        /// <summary>
        /// The remote desired constant power to be used over this route (kW)
        /// </summary>
        public double? TargetConstantPower
        {
            get { return targetConstantPower; }
            set
            {
                if (value.HasValue)
                {
                    // Clamped in the same way as the calm sea speed. Without a facade the range is
                    // 0.1 to 1E+9, so in practice only the lower bound applies.
                    targetConstantPower = ObtainedConstantPower = value;
                    ObtainedConstantPower = Math.Max(ObtainedConstantPower.Value, MinimumConstantPower(false));
                    ObtainedConstantPower = Math.Min(ObtainedConstantPower.Value, MaximumConstantPower(false));
                    MarkEvaluationOutdated();
                }
                else
                {
                    // After clearing, an ExtendedConstantPower evaluation throws until a new value
                    // is set.
                    targetConstantPower = ObtainedConstantPower = null;
                }
            }
        }

        /// <summary>
        /// The actual average load over this route during simulation (%)
        /// </summary>
        public double? ObtainedAverageLoad
        {
            get
            {
                // Time-weighted mean of each row's Load over the intervals of legs other than
                // Level6, Level7 and Level8; the result is null when no interval contributes.
                double? obtainedAverageLoad = null;
                var powerTable = GetEvaluationPoints(false);
                if (powerTable != null)
                {
                    var legtime = 0.0;
                    var leglL = 0.0;
                    for (var i = 0; i < powerTable.Count - 1; i++)
                    {
                        if (powerTable[i].LegType != AccessLevel.Level6 &&
                            powerTable[i].LegType != AccessLevel.Level7 &&
                            powerTable[i].LegType != AccessLevel.Level8)
                        {
                            var timespan = powerTable[i + 1].Time - powerTable[i].Time;
                            var delta = timespan.TotalSeconds;
                            legtime += delta;
                            leglL += delta * powerTable[i].Load;
                        }
                    }

                    if (legtime > 0)
                        obtainedAverageLoad = leglL / legtime;
                }
                return obtainedAverageLoad;
            }
        }
        /// <summary>
        /// The actual(set) constant load to be used over this route (%)
        /// </summary>
        public double? ObtainedConstantLoad { get; private set; }
        /// <summary>
        /// The remote desired constant load to be used over this route (%)
        /// </summary>
        public double? TargetConstantLoad
        {
            get { return targetConstantLoad; }
            set
            {
                if (value.HasValue)
                {
                    // Clamped like the other constant targets. Without a facade the range is 0.1
                    // to 1.0, so a request of 0.85 is kept and 1.2 becomes 1.0.
                    targetConstantLoad = ObtainedConstantLoad = value;
                    ObtainedConstantLoad = Math.Max(ObtainedConstantLoad.Value, MinimumConstantLoad(false));
                    ObtainedConstantLoad = Math.Min(ObtainedConstantLoad.Value, MaximumConstantLoad(false));
                    MarkEvaluationOutdated();
                }
                else
                {
                    targetConstantLoad = ObtainedConstantLoad = null;
                }
            }
        }

        /// <summary>
        /// The actual average RPM over this route during simulation (RPM)
        /// </summary>
        public double? ObtainedAverageRPM
        {
            get
            {
                // RPM is averaged with the same time weighting; 1200 s at 90 and 600 s at 120 give
                // (108000 + 72000) / 1800 = 100.
                double? obtainedAverageRPM = null;
                var powerTable = GetEvaluationPoints(false);
                if (powerTable != null)
                {
                    var legtime = 0.0;
                    var legrpm = 0.0;
                    for (var i = 0; i < powerTable.Count - 1; i++)
                    {
                        if (powerTable[i].LegType != AccessLevel.Level6 &&
                            powerTable[i].LegType != AccessLevel.Level7 &&
                            powerTable[i].LegType != AccessLevel.Level8)
                        {
                            var timespan = powerTable[i + 1].Time - powerTable[i].Time;
                            var delta = timespan.TotalSeconds;
                            legtime += delta;
                            legrpm += delta * powerTable[i].RPM;
                        }
                    }

                    if (legtime > 0)
                        obtainedAverageRPM = legrpm / legtime;
                }
                return obtainedAverageRPM;
            }
        }

        /// <summary>
        /// The actual average fuel consumption derivative over this route during simulation (mt/Wh)
        /// (fuel consumption derivative in a point is the derivative of Brake specific fuel consumption
        /// with respect to power (at the current power) multiplied by the power)
        /// </summary>
        public double? ObtainedAverageFCD
        {
            get
            {
                // Time-weighted mean of FuelConsumptionDerivative, using the same interval rule as
                // the other averages; the result is null when no weighted time remains.
                double? obtainedAverageDFCdx = null;
                var powerTable = GetEvaluationPoints(false);
                if (powerTable != null)
                {
                    var legtime = 0.0;
                    var legdfcdx = 0.0;
                    for (var i = 0; i < powerTable.Count - 1; i++)
                    {
                        if (powerTable[i].LegType != AccessLevel.Level6 &&
                            powerTable[i].LegType != AccessLevel.Level7 &&
                            powerTable[i].LegType != AccessLevel.Level8)
                        {
                            var timespan = powerTable[i + 1].Time - powerTable[i].Time;
                            var delta = timespan.TotalSeconds;
                            legtime += delta;
                            legdfcdx += delta * powerTable[i].FuelConsumptionDerivative;
                        }
                    }
                    if (legtime > 0)
                        obtainedAverageDFCdx = legdfcdx / legtime;
                }
                return obtainedAverageDFCdx;
            }
        }

        /// <summary>
        /// The actual(set) constant RPM to be used over this route (RPM)
        /// </summary>
        public double? ObtainedConstantRPM { get; private set; }
        /// <summary>
        /// The remote desired constant RPM to be used over this route (RPM)
        /// </summary>
        public double? TargetConstantRPM
        {
            get { return targetConstantRPM; }
            set
            {
                if (value.HasValue)
                {
                    // Without a facade the RPM range falls back to 0.1 to 999.9, so a request of
                    // 1200 is stored as a target of 1200 and an obtained 999.9.
                    targetConstantRPM = ObtainedConstantRPM = value;
                    ObtainedConstantRPM = Math.Max(ObtainedConstantRPM.Value, MinimumConstantRPM(false));
                    ObtainedConstantRPM = Math.Min(ObtainedConstantRPM.Value, MaximumConstantRPM(false));
                    MarkEvaluationOutdated();
                }
                else
                {
                    targetConstantRPM = ObtainedConstantRPM = null;
                }
            }
        }

        /// <summary>
        /// The Draught of the vessel for the route (m)
        /// </summary>
        public double Draught { get { return draught; } set { draught = value; facade.PropulsionCalculator.Draught = draught; MarkEvaluationOutdated(); } }
        /// <summary>
        /// The trim of the vessel for the route (m)
        /// </summary>
        public double Trim { get { return trim; } set { trim = value; facade.PropulsionCalculator.Trim = trim; MarkEvaluationOutdated(); } }
        /// <summary>
        /// The Preformancefacade of the vessel for this route
        /// </summary>
        public Facade Facade { get { return facade; } set { if (value != null) facade = value; } }

        /// <summary>
        /// Is this Route any good?
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// The Voluntary speed limit of a Route
        /// </summary>
        public SpeedLimitGrid VoluntarySpeedLimit { get; set; }
        /// <summary>
        /// The propulsion schedule of a Route (basically settings for ECO equipment in ships)
        /// </summary>
        public EventSchedule PropulsionSchedule { get; set; }


        /// <summary>
        /// The last iteration fuel consumption derivative
        /// </summary>
        public double IterationFCD { get; private set; }
        /// <summary>
        /// The last iteration power
        /// </summary>
        public double IterationPower { get; private set; }
        /// <summary>
        /// The last iteration load
        /// </summary>
        public double IterationLoad { get; private set; }
        /// <summary>
        /// The last iteration RPM
        /// </summary>
        public double IterationRPM { get; private set; }
        /// <summary>
        /// The last iteration speed
        /// </summary>
        public double IterationSpeed { get; private set; }
        #endregion

        #region Methods

        #region Performance Model Accessor Methods (Constant)

        /// <summary>
        /// The min calm sea speed of the vessel
        /// </summary>
        /// <param name="evaluatedLoadConditionsImmediately">   Is the load condition of the model not allowed to be changed in the calculator? </param>
        internal double MinimumCalmSeaSpeed(bool evaluatedLoadConditionsImmediately)
        {
            // The flag is passed to the calculator unchanged. If the facade or its
            // PropulsionCalculator is null, the null-conditional chain yields the fallback 0.1.
            // These limits bound the clamped Obtained targets and the ranges the root solvers
            // search.
            return facade?.PropulsionCalculator?.MinSpeedFloor(evaluatedLoadConditionsImmediately) ?? 0.1;
        }

        /// <summary>
        /// The max calm sea speed of the vessel 
        /// </summary>
        /// <param name="evaluatedLoadConditionsImmediately">   Is the load condition of the model not allowed to be changed in the calculator? </param>
        internal double MaximumCalmSeaSpeed(bool evaluatedLoadConditionsImmediately)
        {
            // The upper calm sea speed, used for clamping and for the constant-speed search, comes
            // from MaxRatioLimit; without a calculator it is 50.
            return facade?.PropulsionCalculator?.MaxRatioLimit(evaluatedLoadConditionsImmediately) ?? 50;
        }

        /// <summary>
        /// The min power of the vessel 
        /// </summary>
        /// <param name="evaluatedLoadConditionsImmediately">   Is the load condition of the model not allowed to be changed in the calculator? </param>
        internal double MinimumConstantPower(bool evaluatedLoadConditionsImmediately)
        {
            // The lower power bound for clamping and for every power-based search and boundary
            // test; without a calculator it is 0.1.
            return facade?.PropulsionCalculator?.MinPowerLimit(evaluatedLoadConditionsImmediately) ?? 0.1;
        }

        /// <summary>
        /// The max power of the vessel 
        /// </summary>
        /// <param name="evaluatedLoadConditionsImmediately">   Is the load condition of the model not allowed to be changed in the calculator? </param>
        internal double MaximumConstantPower(bool evaluatedLoadConditionsImmediately)
        {
            // The upper power bound. The 1E+9 fallback leaves power effectively unbounded above
            // when no calculator is attached.
            return facade?.PropulsionCalculator?.MaxPowerLimit(evaluatedLoadConditionsImmediately) ?? 1E+9;
        }

        /// <summary>
        /// The min load of the vessel 
        /// </summary>
        /// <param name="evaluatedLoadConditionsImmediately">   Is the load condition of the model not allowed to be changed in the calculator? </param>
        internal double MinimumConstantLoad(bool evaluatedLoadConditionsImmediately)
        {
            // The lower load bound comes from ZeroLimit; without a calculator it is 0.1.
            return facade?.PropulsionCalculator?.ZeroLimit(evaluatedLoadConditionsImmediately) ?? 0.1;
        }

        /// <summary>
        /// The max load of the vessel 
        /// </summary>
        /// <param name="evaluatedLoadConditionsImmediately">   Is the load condition of the model not allowed to be changed in the calculator? </param>
        internal double MaximumConstantLoad(bool evaluatedLoadConditionsImmediately)
        {
            // The upper load bound comes from UnitFactor. The 1.0 fallback matches the (0, 1]
            // range that ValidateRoute accepts for a constant load.
            return facade?.PropulsionCalculator?.UnitFactor(evaluatedLoadConditionsImmediately) ?? 1.0;
        }

        /// <summary>
        /// The min rpm of the vessel 
        /// </summary>
        /// <param name="evaluatedLoadConditionsImmediately">   Is the load condition of the model not allowed to be changed in the calculator? </param>
        internal double MinimumConstantRPM(bool evaluatedLoadConditionsImmediately)
        {
            // The lower RPM bound for clamping and for the constant-RPM search; without a
            // calculator it is 0.1.
            return facade?.PropulsionCalculator?.MinRpmLimit(evaluatedLoadConditionsImmediately) ?? 0.1;
        }

        /// <summary>
        /// The max rpm of the vessel 
        /// </summary>
        /// <param name="evaluatedLoadConditionsImmediately">   Is the load condition of the model not allowed to be changed in the calculator? </param>
        internal double MaximumConstantRPM(bool evaluatedLoadConditionsImmediately)
        {
            // The upper RPM bound. With the 999.9 fallback and the 0.1 minimum, the constant-RPM
            // search starts at 500.0.
            return facade?.PropulsionCalculator?.MaxRpmLimit(evaluatedLoadConditionsImmediately) ?? 999.9;
        }

        #endregion

        /// <summary>
        /// Set the evaluation mode to medium
        /// </summary>
        public void ResetEvaluationMode()
        {
            // The mode is set without evaluating anything; no member of this class apart from
            // CopyFrom reads evaluationMode.
            evaluationMode = Level.Medium;
        }

        /// <summary>
        /// Set the evaluation mode to high and evaluate the route
        /// </summary>
        public void EvaluateRoute()
        {
            // Exceptions from PerformEvaluation, such as an unset constant target or an
            // unimplemented optimization type, propagate out of this method.
            evaluationMode = Level.High;
            // The state is set to Valid only when the evaluation succeeds.
            var result = PerformEvaluation();
            // On a false result, the state and message left by the evaluator, or WaterDepthTooLow
            // from the depth check, remain as they are.
            if (result.IsValid)
                EvaluationState = PeriodCode.Valid;
        }

        /// <summary>
        /// Check the route to see if its ready for evaluation - and report errors if not ready 
        /// </summary>
        /// <returns>           A route validation state </returns>
        public Features ValidateRoute()
        {
            // The checks are independent and their flags are OR-ed together, so one call reports
            // every problem, and None means nothing failed. Nothing is evaluated here; only the
            // leg methods CalculateTime and CalculateFuelRate are called.
            var state = Features.None;
            // The draught must lie in (0, 25]. A draught of 0 sets Beta and 25.5 sets Gamma; the
            // else branch means both are never set together.
            if (draught <= 0)
            {
                state |= Features.Beta;
            }
            else if (draught > 25)
            {
                state |= Features.Gamma;
            }
            // A trim outside the closed range [-10, 10] sets Delta; exactly ±10 passes.
            if (trim < -10 || trim > 10)
            {
                state |= Features.Delta;
            }
            // Only a negative clearance is flagged. Zero is allowed, and GetRequiredDepth then
            // equals the draught.
            if (routeSettings.MinimumUnderKeelClearance < 0)
            {
                state |= Features.Epsilon;
            }
            if (Legs.Count == 0)
            {
                state |= Features.Zeta;
            }
            // A leg whose two waypoints differ by less than double.Epsilon in both latitude and
            // longitude has identical coordinates, so it has zero length and sets Eta.
            if (Legs.Any(l => Math.Abs(l.Waypoint1.Position.Latitude - l.Waypoint2.Position.Latitude) < double.Epsilon &&
                              Math.Abs(l.Waypoint1.Position.Longitude - l.Waypoint2.Position.Longitude) < double.Epsilon))
            {
                state |= Features.Eta;
            }
            // Fixed-ETA types need a positive target duration, and the constructor's default of 0
            // s fails this check.
            if (IsFixedEtaMode() && targetElapsedTime <= 0)
            {
                state |= Features.Theta;
            }
            // Level6, Level7 and Level8 legs carry their own duration from CalculateTime, and that
            // duration must be positive.
            if (Legs.Any(l => (l.LegType == AccessLevel.Level6 || l.LegType == AccessLevel.Level7 || l.LegType == AccessLevel.Level8) && l.CalculateTime() <= 0))
            {
                state |= Features.Iota;
            }
            // Only Level7 and Level8 legs are asked for a fuel rate; a negative rate sets Xi,
            // while zero is accepted.
            if (Legs.Any(l => (l.LegType == AccessLevel.Level7 || l.LegType == AccessLevel.Level8) && l.CalculateFuelRate() < 0))
            {
                state |= Features.Xi;
            }

            // Kappa applies only in fixed-ETA modes, when some but not all legs are Level6, Level7
            // or Level8 and their fixed durations alone exceed the target. For a target of 36000 s
            // and such legs of 20000, 10000 and 8000 s, the sum of 38000 sets Kappa.
            if (targetElapsedTime > 0 && HasOptimizedLegs())
            {
                if (IsFixedEtaMode() && targetElapsedTime > 0 && !AllLegsOptimized())
                {
                    var totalNavigationTime = Legs.Where(l => l.LegType == AccessLevel.Level6 || l.LegType == AccessLevel.Level7 || l.LegType == AccessLevel.Level8).Sum(l => l.CalculateTime());
                    if (totalNavigationTime > targetElapsedTime)
                    {
                        state |= Features.Kappa;
                    }
                }
            }

            // With a null target the lifted comparison is false, so an unset average speed is not
            // flagged; only a stored zero or negative value is.
            if (optimizerSettings.OptimizationType == OptimizationTypes.ExtendedFixedAverageSpeedConstPower ||
                optimizerSettings.OptimizationType == OptimizationTypes.ExtendedFixedAverageSpeedOptimalSpeed)
            {
                if (targetAverageSpeed <= 0)
                    state |= Features.Lambda;
            }
            // The same rule holds for calm sea speed: null passes, while zero or a negative value
            // sets Rho.
            if (optimizerSettings.OptimizationType == OptimizationTypes.ExtendedConstantCalmSeaSpeed)
            {
                if (targetCalmSeaSpeed <= 0)
                    state |= Features.Rho;
            }
            if (optimizerSettings.OptimizationType == OptimizationTypes.ExtendedConstantPower)
            {
                if (targetConstantPower <= 0)
                    state |= Features.Sigma;
            }
            if (optimizerSettings.OptimizationType == OptimizationTypes.ExtendedConstantRPM)
            {
                if (targetConstantRPM <= 0)
                    state |= Features.Tau;
            }
            // A load outside (0, 1] sets Upsilon: 1.05 and 0 are flagged, while 0.75 and null
            // pass.
            if (optimizerSettings.OptimizationType == OptimizationTypes.ExtendedConstantLoad)
            {
                if (targetConstantLoad <= 0 || targetConstantLoad > 1)
                    state |= Features.Upsilon;
            }
            return state;
        }

        #region Evaluation

        /// <summary>
        /// Append a leg of a specific type to the route 
        /// </summary>
        /// <param name="wp1">          Start waypoint of Leg </param>
        /// <param name="wp2">          Destination waypoint of Leg </param>
        /// <param name="legType">      Type of leg to add </param>
        /// <param name="additional">   Additional data related to the leg such as time to navigate and average power </param>
        public void AddLeg(Waypoint wp1, Waypoint wp2, AccessLevel legType, params double[] additional)
        {
            // Each AccessLevel maps to one leg class, and Level0 and Level2 both give a
            // great-circle leg. A level not listed adds nothing but still marks the evaluation
            // outdated. Every new leg receives this route and the current facade.
            switch (legType)
            {
                case AccessLevel.Level0:
                    {
                        Legs.Add(new LegGreatCircle(this, facade, wp1, wp2));
                    }
                    break;
                case AccessLevel.Level1:
                    {
                        Legs.Add(new LegRhumbline(this, facade, wp1, wp2));
                    }
                    break;
                case AccessLevel.Level2:
                    {
                        Legs.Add(new LegGreatCircle(this, facade, wp1, wp2));
                    }
                    break;
                case AccessLevel.Level4:
                    {
                        Legs.Add(new LegOptimizedRL(this, facade, wp1, wp2));
                    }
                    break;
                case AccessLevel.Level3:
                    {
                        Legs.Add(new LegOptimizedGC(this, facade, wp1, wp2));
                    }
                    break;
                case AccessLevel.Level6:
                    {
                        // The extra value is passed on only when exactly one is supplied; any
                        // other count gives 0. AddLeg(a, b, AccessLevel.Level6, 1800) passes 1800,
                        // while AddLeg(a, b, AccessLevel.Level6) passes 0.
                        Legs.Add(additional.Length == 1 ? new LegNavigation(this, facade, wp1, wp2, additional[0]) : new LegNavigation(this, facade, wp1, wp2, 0));
                    }
                    break;
                case AccessLevel.Level7:
                    {
                        // Level7 legs need exactly two extra values; with any other count, both
                        // are replaced by 0.
                        Legs.Add(additional.Length == 2
                            ? (Leg)new LegFixedNavigation(this, facade, wp1, wp2, additional[0], additional[1])
                            : new LegFixedNavigation(this, facade, wp1, wp2, 0, 0));
                    }
                    break;
                case AccessLevel.Level8:
                    {
                        // Level8 legs need exactly three extra values; otherwise all three are 0.
                        Legs.Add(additional.Length == 3
                            ? (Leg)new LegFixedNavigationX(this, facade, wp1, wp2, additional[0], additional[1], additional[2])
                            : new LegFixedNavigationX(this, facade, wp1, wp2, 0, 0, 0));
                    }
                    break;
            }
            // The evaluation is marked outdated whatever the leg type, including levels that added
            // no leg.
            MarkEvaluationOutdated();
        }

        /// <summary>
        /// Append a propulsion event to the schedule for a propulsion plant 
        /// </summary>
        /// <param name="propulsionPlantId">        Id of the propulsion engine to set the state for </param>
        /// <param name="timeIntervalInSeconds">    The time interval to set the state for </param>
        /// <param name="speedSetting">             Setting to apply </param>
        public void AddPropulsionEvent(int propulsionPlantId, double timeIntervalInSeconds, double speedSetting)
        {
            // The plant list is read through the Facade property, so a route built without a
            // facade throws a NullReferenceException here. The schedule receives the plants and
            // the ExtendedExceptionInfo flag along with the event values.
            var propulsionPlants = Facade.PropulsionCalculator.VesselModel.PropulsionPlants;
            PropulsionSchedule.ScheduleOperation(propulsionPlantId, timeIntervalInSeconds, speedSetting,
                propulsionPlants, debuggerSettings.ExtendedExceptionInfo);
            MarkEvaluationOutdated();
        }

        /// <summary>
        /// Get the number of legs in this route 
        /// </summary>
        public int GetLegCount()
        {
            return Legs.Count;
        }

        /// <summary>
        /// Reset the propulsion schedule and re-evaluate the points of all Legs
        /// </summary>
        private void SyncWithRoot()
        {
            // Resets the propulsion schedule through ResetProcessed and then rebuilds every leg's
            // points. Each elapsed-time and average-speed function calls this first, so every
            // solver probe begins with a reset schedule and freshly rebuilt points.
            PropulsionSchedule.ResetProcessed();
            BuildLinks();
        }

        /// <summary>
        /// Make sure the propulsion schedule has an event at the Route start (using the main propulsion plant)
        /// </summary>
        private void EnsurePropulsionScheduleExistsAtStart()
        {
            // The search starts at timeDeparture, and a default event is inserted only when none
            // is found, so an existing schedule is left unchanged.
            var firstEvent = PropulsionSchedule.FindEventAfter(timeDeparture);

            if (firstEvent == null)
            {
                // The plant is chosen by ShipPerformanceBuilder.GetSinglePlant from the vessel
                // model, which needs a facade with a propulsion calculator.
                var specialEngineID = ShipPerformanceBuilder.GetSinglePlant(facade.PropulsionCalculator.VesselModel.PropulsionPlants).ID;
                // The default step uses SeaSeverity.Option1, the plant ID found above, a
                // description looked up from the resource strings, and zero for both numeric
                // arguments.
                firstEvent = new ProcessStep(SeaSeverity.Option1, specialEngineID, ResourceStrings.GetString(415152), 0, 0);
                // No event found at the Route start - inject one
                PropulsionSchedule.Events.Insert(0, firstEvent);
                // After the insertion, every leg's Parent is given this same schedule object.
                foreach (var leg in Legs)
                {
                    leg.Parent.PropulsionSchedule = PropulsionSchedule;
                }
            }
        }

        /// <summary>
        /// Evaluate this route using the settings defined in the optimizer settings object 
        /// </summary>
        /// <returns>           The result of the route evaluation (validation result) </returns>
        public ValidationResult2 PerformEvaluation()
        {

            // The returned object carries only the depth flag and the overall result; the detailed
            // outcome is left in EvaluationState and EvaluationStateMessage.
            var validationResult = new ValidationResult2();
            // The default propulsion event has to exist before the legs' points are rebuilt, so
            // this call comes before BuildLinks.
            EnsurePropulsionScheduleExistsAtStart();
            // Any message from an earlier evaluation is cleared; the chosen evaluator may set a
            // new one.
            EvaluationStateMessage = string.Empty;
            // Every leg's points are rebuilt before the depth check and before the evaluator runs.
            BuildLinks();

            // The depth check runs before any evaluator. When it fails, no evaluator runs, the
            // result is invalid and the state becomes WaterDepthTooLow.
            validationResult.HasSufficientWaterDepth = IsDepthSufficiantForRoute();
            if (validationResult.HasSufficientWaterDepth)
            {
                // Each case stores the evaluator's result both in the returned object and in
                // IsValid. The evaluators for StandardMinEnrouteTime, StandardMaxEnrouteTime,
                // StandardFixedETA and StandardFixedSpeed throw NotImplementedException, which
                // propagates to the caller.
                switch (optimizerSettings.OptimizationType)
                {
                    case OptimizationTypes.StandardMinEnrouteTime:
                        validationResult.IsValid = IsValid = EvaluateStandardMinEnrouteTime();
                        break;
                    case OptimizationTypes.StandardMaxEnrouteTime:
                        validationResult.IsValid = IsValid = EvaluateStandardMaxEnrouteTime();
                        break;
                    case OptimizationTypes.ExtendedMinEnrouteTime:
                        validationResult.IsValid = IsValid = EvaluateExtendedMinEnrouteTime();
                        break;
                    case OptimizationTypes.ExtendedMaxEnrouteTime:
                        validationResult.IsValid = IsValid = EvaluateExtendedMaxEnrouteTime();
                        break;
                    case OptimizationTypes.StandardFixedETA:
                        validationResult.IsValid = IsValid = EvaluateStandardFixedETA();
                        break;
                    case OptimizationTypes.ExtendedFixedETA:
                        validationResult.IsValid = IsValid = EvaluateExtendedFixedETA();
                        break;
                    case OptimizationTypes.ExtendedFixedETADualPower:
                        validationResult.IsValid = IsValid = EvaluateExtendedFixedETADualPower();
                        break;
                    case OptimizationTypes.ExtendedFixedETAConstLoad:
                        validationResult.IsValid = IsValid = EvaluateExtendedFixedETAConstLoad();
                        break;
                    case OptimizationTypes.StandardFixedSpeed:
                        validationResult.IsValid = IsValid = EvaluateStandardFixedSpeed();
                        break;
                    case OptimizationTypes.ExtendedFixedETAOptimalSpeed:
                        validationResult.IsValid = IsValid = EvaluateExtendedFixedETAOptimalSpeed();
                        break;
                    case OptimizationTypes.ExtendedFixedETAConstRPM:
                        validationResult.IsValid = IsValid = EvaluateExtendedFixedETAConstRPM();
                        break;
                    case OptimizationTypes.ExtendedFixedAverageSpeedConstPower:
                        validationResult.IsValid = IsValid = EvaluateExtendedFixedAverageSpeedConstPower();
                        break;
                    case OptimizationTypes.ExtendedFixedAverageSpeedOptimalSpeed:
                        validationResult.IsValid = IsValid = EvaluateExtendedFixedAverageSpeedOptimalSpeed();
                        break;
                    case OptimizationTypes.ExtendedFixedETAConstSpeed:
                        validationResult.IsValid = IsValid = EvaluateExtendedFixedETAConstSpeed();
                        break;
                    case OptimizationTypes.ExtendedConstantCalmSeaSpeed:
                        // The constant-target types pass the clamped Obtained value, not the
                        // requested Target, to EvaluateConstantTarget. If that value is null, the
                        // route is marked invalid and a RouteCalculatorException is thrown, so the
                        // caller gets no result object.
                        if (ObtainedCalmSeaSpeed != null)
                        {
                            // Calm sea speed is evaluated in Detailed mode; the cases below use
                            // Grouped for load, Ordered for power and Filtered for RPM.
                            validationResult.IsValid = IsValid = EvaluateConstantTarget(ViewMode.Detailed, ObtainedCalmSeaSpeed.Value);
                        }
                        else
                        {
                            validationResult.IsValid = IsValid = false;
                            throw new RouteCalculatorException("TargetCalmSeaSpeed is not set.");
                        }
                        break;
                    case OptimizationTypes.ExtendedConstantLoad:
                        if (ObtainedConstantLoad != null)
                        {
                            validationResult.IsValid = IsValid = EvaluateConstantTarget(ViewMode.Grouped, ObtainedConstantLoad.Value);
                        }
                        else
                        {
                            validationResult.IsValid = IsValid = false;
                            throw new RouteCalculatorException("TargetConstantLoad is not set.");
                        }
                        break;
                    case OptimizationTypes.ExtendedConstantPower:
                        if (ObtainedConstantPower != null)
                        {
                            validationResult.IsValid = IsValid = EvaluateConstantTarget(ViewMode.Ordered, ObtainedConstantPower.Value);
                        }
                        else
                        {
                            validationResult.IsValid = IsValid = false;
                            throw new RouteCalculatorException("TargetConstantPower is not set.");
                        }
                        break;
                    case OptimizationTypes.ExtendedConstantRPM:
                        if (ObtainedConstantRPM != null)
                        {
                            validationResult.IsValid = IsValid = EvaluateConstantTarget(ViewMode.Filtered, ObtainedConstantRPM.Value);
                        }
                        else
                        {
                            validationResult.IsValid = IsValid = false;
                            throw new RouteCalculatorException("TargetConstantRPM is not set.");
                        }
                        break;
                    // An unlisted type marks the route invalid and throws; ExtendedExceptionInfo
                    // decides whether the message names the type.
                    default:
                        validationResult.IsValid = IsValid = false;
                        if (debuggerSettings.ExtendedExceptionInfo)
                            throw new RouteCalculatorException($"Dispatch type '{optimizerSettings.OptimizationType}' is not implemented");
                        else
                            throw new RouteCalculatorException("RouteCalculator.Evaluate() - Cannot trace any dispatch type evaluation to " + "Match given Optimization Option");
                }
            }
            else
            {
                // Only the returned object is marked invalid here; the IsValid property keeps the
                // value it had before this call.
                validationResult.IsValid = false;
                EvaluationState = PeriodCode.WaterDepthTooLow;
            }
            return validationResult;
        }

        /// <summary>
        /// Find route that minimizes arrival time 
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateStandardMinEnrouteTime()
        {
            // The state is set to Evaluating before the exception, so after the throw it stays
            // Evaluating and IsValid is false.
            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;
            IsValid = false;
            throw new NotImplementedException("Function not implemented");
        }

        /// <summary>
        /// Find route that maxismizes arrival time 
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateStandardMaxEnrouteTime()
        {
            // Behaves like the minimum-time standard type: the state stays Evaluating, IsValid
            // becomes false and NotImplementedException propagates through PerformEvaluation.
            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;
            IsValid = false;
            throw new NotImplementedException("Function not implemented");
        }

        /// <summary>
        /// Find route that minimizes arrival time 
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateExtendedMinEnrouteTime()
        {
            // A single walk over the legs with no search; the only target is the value handed to
            // every leg.
            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            try
            {
                // Each leg starts at the previous leg's arrival and receives the seconds elapsed
                // so far. The value 1 is passed in Grouped mode, the mode that ElapsedTimeForLoad
                // uses for a constant load.
                var time = timeDeparture;
                var evaluationTime = time;
                // The three result fields are reset because the loop accumulates into them.
                length = fuelConsumption = ObtainedElapsedTime = 0;
                foreach (var leg in Legs)
                {
                    evaluationTime = leg.ComputeArrivalTime(time, ObtainedElapsedTime, 1, ViewMode.Grouped);
                    time = evaluationTime;
                    // A leg's last evaluation point holds that leg's totals, so its Distance and
                    // AccumulatedFuelConsumption are added once per leg.
                    var numberOfPoints = leg.EvaluationPoints.Count - 1;
                    length += leg.EvaluationPoints[numberOfPoints].Distance;
                    fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
                    // After each leg, ObtainedElapsedTime is overwritten with the total time since
                    // departure and passed to the next leg's evaluation.
                    var timespan = evaluationTime - timeDeparture;
                    ObtainedElapsedTime = timespan.TotalSeconds;
                }

                // With no legs, both length and time are 0, and the double division yields NaN
                // instead of throwing.
                obtainedAverageSpeed = length / ObtainedElapsedTime;
                timeArrival = evaluationTime;

                EvaluationState = PeriodCode.Valid;
                return true;
            }
            catch (Exception exception)
            {
                // Any exception from a leg ends the evaluation as InvalidOverloadedExceptionCaught
                // with the exception's message, and false is returned instead of rethrowing.
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Find route that maximizes arrival time 
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateExtendedMaxEnrouteTime()
        {
            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            try
            {
                var time = timeDeparture;
                var evaluationTime = time;
                length = fuelConsumption = ObtainedElapsedTime = 0;
                foreach (var leg in Legs)
                {
                    // Same walk as the minimum-time evaluation, except that the value 0 is passed
                    // in Grouped mode.
                    evaluationTime = leg.ComputeArrivalTime(time, ObtainedElapsedTime, 0, ViewMode.Grouped);
                    time = evaluationTime;
                    var numberOfPoints = leg.EvaluationPoints.Count - 1;
                    length += leg.EvaluationPoints[numberOfPoints].Distance;
                    fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
                    var timespan = evaluationTime - timeDeparture;
                    ObtainedElapsedTime = timespan.TotalSeconds;
                }
                obtainedAverageSpeed = length / ObtainedElapsedTime;
                timeArrival = evaluationTime;

                EvaluationState = PeriodCode.Valid;
                return true;
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Find route that match a fixed arrival time 
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateStandardFixedETA()
        {
            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;
            // The state is left at Evaluating and IsValid at false before the throw, and
            // PerformEvaluation does not catch the exception.
            IsValid = false;
            throw new NotImplementedException("Function not implemented");
        }

        /// <summary>
        /// Matches a fixed arrival time by a root search on a constant load, terminating the search when the arrival time matches
        /// the target arrival time.
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateExtendedFixedETAConstLoad()
        {
            // Compute the target arrival time in seconds from the beginning of the voyage
            var targetTimeSpan = targetTimeArrival - timeDeparture;
            // The target duration is recomputed here from targetTimeArrival, so it follows the
            // last target arrival set through any of the time setters.
            targetElapsedTime = targetTimeSpan.TotalSeconds;

            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            double minLoad, maxLoad;
            try
            {
                // Both bounds come from the calculator, or are 0.1 and 1.0 without one; an
                // exception while reading them is caught by the handler below.
                minLoad = MinimumConstantLoad(false);
                maxLoad = MaximumConstantLoad(false);

                // Evaluate the boundaries
                if (AllLegsOptimized())
                {
                    // When every leg is Level6, Level7 or Level8, there is nothing to search, and
                    // a single walk with value 0 must land within ±1 s of the target.
                    // Enumerable.All is true for an empty sequence, so a route with no legs also
                    // takes this branch.
                    var time = timeDeparture;
                    foreach (var leg in Legs)
                    {
                        time = leg.ComputeArrivalTime(time, ObtainedElapsedTime, 0.0, ViewMode.Grouped);
                        var numberOfPoints = leg.EvaluationPoints.Count - 1;
                        length += leg.EvaluationPoints[numberOfPoints].Distance;
                        fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
                        var timespan = time - timeDeparture;
                        ObtainedElapsedTime = timespan.TotalSeconds;
                    }

                    // For a target of 86400 s, any obtained time from 86399 to 86401 s is
                    // accepted, while 86403 s becomes TargetNotReachable.
                    if ((ObtainedElapsedTime - targetElapsedTime <= 1.0) && (ObtainedElapsedTime - targetElapsedTime >= -1.0))
                    {
                        EvaluationState = PeriodCode.Valid;
                        return true;
                    }

                    // The arrival shown in the message is rebuilt as departure plus the obtained
                    // duration.
                    time = timeDeparture;
                    time = time.AddSeconds(ObtainedElapsedTime);

                    // The fixed legs alone decide the arrival here, so a mismatch cannot be
                    // corrected by any setting.
                    EvaluationState = PeriodCode.TargetNotReachable;
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }

                // The route is first walked at maximum load. If even that arrives more than 1 s
                // after the target, e.g. 36500 s against 36000 s, the target is too early and no
                // search runs.
                var evaluationCurrentMaxLoad = ElapsedTimeForLoad(maxLoad);
                if ((evaluationCurrentMaxLoad - targetElapsedTime) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooEarly;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationCurrentMaxLoad);
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                // A maximum-load time within ±1 s of the target is accepted at once, leaving the
                // legs evaluated at maximum load.
                if ((evaluationCurrentMaxLoad - targetElapsedTime <= 1.0) && (evaluationCurrentMaxLoad - targetElapsedTime >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }

                // The minimum-load walk is the other end of the bracket: a target more than 1 s
                // beyond it, e.g. 52000 s against 50000 s, is too late.
                var evaluationCurrentMinLoad = ElapsedTimeForLoad(minLoad);
                if ((targetElapsedTime - evaluationCurrentMinLoad) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooLate;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationCurrentMinLoad);
                    EvaluationStateMessage = string.Format("Target arrival time: {0} postpones the arrival time with the maximum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                // A minimum-load time within ±1 s of the target is accepted, and the legs keep the
                // minimum-load results.
                if ((targetElapsedTime - evaluationCurrentMinLoad <= 1.0) && (targetElapsedTime - evaluationCurrentMinLoad >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }
            }
            catch (Exception exception)
            {
                // Covers the bounds and both boundary walks; any exception there ends the
                // evaluation as InvalidOverloadedExceptionCaught.
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when calculating boundaries: " + exception.Message;
                return false;
            }

            // Time to ask the root solver to solve...
            var searchString = routeSettings.TimeSolverAccuracy * targetElapsedTime;
            // The tolerance passed to the solver is in seconds: TimeSolverAccuracy times the
            // target, e.g. 0.001 × 86400 = 86.4 s.
            bool exceptionThrown;
            SolverBase rootSolver;
            // The loop repeats only after a search that did not converge: exceptionThrown is set
            // to false and continue jumps to the condition, while a successful solve leaves it
            // true and ends the loop. The tolerance doubles while it is below ten times the base
            // value, so attempts run at 1, 2, 4, 8 and 16 times the base before the method gives
            // up.
            do
            {
                exceptionThrown = true;
                // A new solver is built for each attempt so that it uses the current tolerance.
                // ElapsedTimeForLoad is the function being solved, so every probe walks the whole
                // route.
                rootSolver = new BrentSolverWithValues(new Transform(ElapsedTimeForLoad), 100, searchString);
                try
                {
                    // The search starts at a load of 0.5, bracketed by the load limits, and looks
                    // for the load whose elapsed time equals the target.
                    IterationLoad = rootSolver.SolveWithGuessForTarget(0.5, minLoad, maxLoad, targetElapsedTime, true);
                }
                catch (RootSolverException rootSolverException)
                {
                    // Only RootSolverExceptions of type Information are retried, and other types
                    // fail at once. Exceptions of other classes from the route walk are not caught
                    // by this handler and propagate to the caller.
                    if (rootSolverException.Type == LogLevel.Information)
                    {
                        // The search has not converged - relax the accuracy
                        if (searchString < 10.0 * routeSettings.TimeSolverAccuracy * targetElapsedTime)
                        {
                            searchString *= 2.0;
                            exceptionThrown = false;
                            continue;
                        }
                    }
                    EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                    EvaluationStateMessage = "Exception thrown when asking root solver: " + rootSolverException.Message;
                    return false;
                }
            } while (!exceptionThrown);

            // Keep the obtained load setting within the valid range
            if (IterationLoad > maxLoad)
            {
                // The solver's value is clamped into the load limits before it is applied.
                IterationLoad = maxLoad;
            }
            else if (IterationLoad < minLoad)
            {
                IterationLoad = minLoad;
            }
            try
            {
                // The route is walked once more at the chosen load, so the legs' points hold the
                // results for that load rather than for the solver's last probe.
                ElapsedTimeForLoad(IterationLoad);
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when evaluating solution: " + exception.Message;
                return false;
            }

            // Reset length and consumed fuel to enable the evaluator to re-accumulate
            fuelConsumption = length = 0;
            // Length and fuel are summed from each leg's last point after the final walk.
            foreach (var leg in Legs)
            {
                var numberOfPoints = leg.EvaluationPoints.Count - 1;
                length += leg.EvaluationPoints[numberOfPoints].Distance;
                fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
            }

            // The arrival is read from the last leg's end waypoint. Because an empty route returns
            // in the all-fixed-legs branch, execution reaches this point only when at least one
            // leg exists.
            var timing = Legs.Last().Waypoint2.Time;

            var timespanTotal = timing - timeDeparture;
            ObtainedElapsedTime = timespanTotal.TotalSeconds;
            obtainedAverageSpeed = length / ObtainedElapsedTime;
            timeArrival = timing;

            // The tolerances are fractions of the target. With TimeTooEarlyTolerance 0.01 and a
            // target of 86400 s, up to 864 s early is accepted, so an obtained 85000 s (1400 s
            // early) is TimeTooEarly.
            if (targetElapsedTime - ObtainedElapsedTime > routeSettings.TimeTooEarlyTolerance * targetElapsedTime)
            {
                EvaluationState = PeriodCode.TimeTooEarly;
                EvaluationStateMessage = string.Format("Target arrival time {0} is too early compared to estimated arrival time: {1} allowed tolerance: {2} ",
                    targetTimeArrival, timeArrival, (routeSettings.TimeTooEarlyTolerance * targetElapsedTime).ToString(CultureInfo.InvariantCulture));

                return false;
            }

            // The late check works the same way with TimeTooLateTolerance; a value of 0.02 and a
            // target of 86400 s allow up to 1728 s late.
            if (ObtainedElapsedTime - targetElapsedTime > routeSettings.TimeTooLateTolerance * targetElapsedTime)
            {
                EvaluationState = PeriodCode.TimeTooLate;
                EvaluationStateMessage = string.Format("Target arrival time {0} is too late compared to estimated arrival time: {1} allowed tolerance: {2} ",
                    targetTimeArrival, timeArrival, (routeSettings.TimeTooLateTolerance * targetElapsedTime).ToString(CultureInfo.InvariantCulture));
                return false;
            }

            EvaluationState = PeriodCode.Valid;
            return true;
        }

        /// <summary>
        /// Matches a fixed arrival time by a root search on a constant power, terminating the search when the arrival time matches
        /// the target arrival time.
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateExtendedFixedETA()
        {
            // Compute the target arrival time in seconds from the beginning of the voyage
            var targetTimeSpan = targetTimeArrival - timeDeparture;
            // The target duration is recomputed from the target arrival. The bound tests, search
            // and tolerance checks then follow the constant-load evaluator, with power in Ordered
            // mode in place of load.
            targetElapsedTime = targetTimeSpan.TotalSeconds;

            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            // evaluationCurrentMaxPower is declared outside the try because the start-power
            // estimate after it needs the time at maximum power.
            double minPower, maxPower, evaluationCurrentMaxPower;
            try
            {
                minPower = MinimumConstantPower(false);
                maxPower = MaximumConstantPower(false);

                // Evaluate the boundaries
                if (AllLegsOptimized())
                {
                    var time = timeDeparture;
                    foreach (var leg in Legs)
                    {
                        // With only Level6, Level7 and Level8 legs there is no power to search, so
                        // the single walk passes a power of 0.
                        time = leg.ComputeArrivalTime(time, ObtainedElapsedTime, 0.0, ViewMode.Ordered);
                        var numberOfPoints = leg.EvaluationPoints.Count - 1;
                        length += leg.EvaluationPoints[numberOfPoints].Distance;
                        fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;

                        var timespan = time - timeDeparture;
                        ObtainedElapsedTime = timespan.TotalSeconds;
                    }

                    if ((ObtainedElapsedTime - targetElapsedTime <= 1.0) && (ObtainedElapsedTime - targetElapsedTime >= -1.0))
                    {
                        EvaluationState = PeriodCode.Valid;
                        return true;
                    }

                    time = timeDeparture;
                    time = time.AddSeconds(ObtainedElapsedTime);

                    EvaluationState = PeriodCode.TargetNotReachable;
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }

                // If the route still arrives more than 1 s late at maximum power, no power setting
                // can meet the target.
                evaluationCurrentMaxPower = ElapsedTimeForPower(maxPower);
                if ((evaluationCurrentMaxPower - targetElapsedTime) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooEarly;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationCurrentMaxPower);
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                if ((evaluationCurrentMaxPower - targetElapsedTime <= 1.0) && (evaluationCurrentMaxPower - targetElapsedTime >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }

                // If the target lies more than 1 s beyond the minimum-power arrival, even the
                // lowest setting arrives too early.
                var evaluationCurrentMinPower = ElapsedTimeForPower(minPower);
                if ((targetElapsedTime - evaluationCurrentMinPower) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooLate;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationCurrentMinPower);
                    EvaluationStateMessage = string.Format("Target arrival time: {0} postpones the arrival time with the maximum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                if ((targetElapsedTime - evaluationCurrentMinPower <= 1.0) && (targetElapsedTime - evaluationCurrentMinPower >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when calculating boundaries: " + exception.Message;
                return false;
            }

            // Estimate the start power from the ratio of the time at maximum power to the target time
            var startPower = maxPower * Powers.Cube(evaluationCurrentMaxPower / targetElapsedTime);
            // Whatever the estimate, the start value is clamped into [minPower, maxPower]; an
            // estimate of 0.05 with a minimum of 0.1 starts the search at 0.1.
            if (startPower < minPower)
            {
                startPower = minPower;
            }
            else if (startPower > maxPower)
            {
                startPower = maxPower;
            }

            // Time to ask the root solver to solve...
            var searchString = routeSettings.TimeSolverAccuracy * targetElapsedTime;
            bool exceptionThrown;
            SolverBase rootSolver;
            do
            {
                exceptionThrown = true;
                // Uses the same tolerance-doubling retries as the constant-load search.
                // ElapsedTimeForPower is probed, starting from the estimated power.
                rootSolver = new BrentSolverWithValues(new Transform(ElapsedTimeForPower), 100, searchString);
                try
                {
                    IterationPower = rootSolver.SolveWithGuessForTarget(startPower, minPower, maxPower, targetElapsedTime, true);
                }
                catch (RootSolverException rootSolverException)
                {
                    if (rootSolverException.Type == LogLevel.Information)
                    {
                        // The search has not converged - relax the accuracy
                        if (searchString < 10.0 * routeSettings.TimeSolverAccuracy * targetElapsedTime)
                        {
                            searchString *= 2.0;
                            exceptionThrown = false;
                            continue;
                        }
                    }
                    EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                    EvaluationStateMessage = "Exception thrown when asking root solver: " + rootSolverException.Message;
                    return false;
                }
            } while (!exceptionThrown);

            // Keep the obtained power setting within the valid range
            if (IterationPower > maxPower)
            {
                IterationPower = maxPower;
            }
            else if (IterationPower < minPower)
            {
                IterationPower = minPower;
            }
            try
            {
                // The route is walked again at the clamped power, so the legs' points and the last
                // waypoint time reflect the chosen setting.
                ElapsedTimeForPower(IterationPower);
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when evaluating solution: " + exception.Message;
                return false;
            }

            // Reset length and consumed fuel to enable the evaluator to re-accumulate
            length = fuelConsumption = 0;
            foreach (var leg in Legs)
            {
                var numberOfPoints = leg.EvaluationPoints.Count - 1;
                length += leg.EvaluationPoints[numberOfPoints].Distance;
                fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
            }

            var timing = Legs.Last().Waypoint2.Time;

            var timespanTotal = timing - timeDeparture;
            ObtainedElapsedTime = timespanTotal.TotalSeconds;
            obtainedAverageSpeed = length / ObtainedElapsedTime;
            timeArrival = timing;


            // The relative tolerances are the same as in the constant-load evaluator, but here the
            // tolerance in the message is formatted with the current culture instead of the
            // invariant one.
            if (targetElapsedTime - ObtainedElapsedTime > routeSettings.TimeTooEarlyTolerance * targetElapsedTime)
            {
                EvaluationState = PeriodCode.TimeTooEarly;
                EvaluationStateMessage = string.Format("Target arrival time {0} is too early compared to estimated arrival time: {1} allowed tolerance: {2} ",
                    targetTimeArrival, timeArrival, routeSettings.TimeTooEarlyTolerance * targetElapsedTime);

                return false;
            }

            if (ObtainedElapsedTime - targetElapsedTime > routeSettings.TimeTooLateTolerance * targetElapsedTime)
            {
                EvaluationState = PeriodCode.TimeTooLate;
                EvaluationStateMessage = string.Format("Target arrival time {0} is too late compared to estimated arrival time: {1} allowed tolerance: {2} ",
                    targetTimeArrival, timeArrival, routeSettings.TimeTooLateTolerance * targetElapsedTime);
                return false;
            }

            EvaluationState = PeriodCode.Valid;
            return true;
        }

        /// <summary>
        /// Matches a fixed arrival time by a root search on a constant RPM, terminating the search when the arrival time matches
        /// the target arrival time.
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateExtendedFixedETAConstRPM()
        {
            // Compute the target arrival time in seconds from the beginning of the voyage
            var targetTimeSpan = targetTimeArrival - timeDeparture;
            // Feasibility is tested with power, not RPM: the maximum- and minimum-power walks
            // decide whether the target can be met, and only then is RPM searched.
            targetElapsedTime = targetTimeSpan.TotalSeconds;

            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            try
            {
                var minPower = MinimumConstantPower(false);
                var maxPower = MaximumConstantPower(false);

                // Evaluate the boundaries
                if (AllLegsOptimized())
                {
                    var time = timeDeparture;
                    foreach (var leg in Legs)
                    {
                        // In the all-fixed-legs branch, the single walk uses Filtered mode with
                        // value 0.
                        time = leg.ComputeArrivalTime(time, ObtainedElapsedTime, 0.0, ViewMode.Filtered);
                        var numberOfPoints = leg.EvaluationPoints.Count - 1;
                        length += leg.EvaluationPoints[numberOfPoints].Distance;
                        fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;

                        var timespan = time - timeDeparture;
                        ObtainedElapsedTime = timespan.TotalSeconds;
                    }

                    if ((ObtainedElapsedTime - targetElapsedTime <= 1.0) && (ObtainedElapsedTime - targetElapsedTime >= -1.0))
                    {
                        EvaluationState = PeriodCode.Valid;
                        return true;
                    }

                    time = timeDeparture;
                    time = time.AddSeconds(ObtainedElapsedTime);

                    EvaluationState = PeriodCode.TargetNotReachable;
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }

                // Same maximum-power feasibility test as in the constant-power evaluator, even
                // though the search below runs over RPM.
                var evaluationCurrentMaxPower = ElapsedTimeForPower(maxPower);
                if ((evaluationCurrentMaxPower - targetElapsedTime) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooEarly;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationCurrentMaxPower);
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                if ((evaluationCurrentMaxPower - targetElapsedTime <= 1.0) && (evaluationCurrentMaxPower - targetElapsedTime >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }

                var evaluationCurrentMinPower = ElapsedTimeForPower(minPower);
                if ((targetElapsedTime - evaluationCurrentMinPower) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooLate;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationCurrentMinPower);
                    EvaluationStateMessage = string.Format("Target arrival time: {0} postpones the arrival time with the maximum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                if ((targetElapsedTime - evaluationCurrentMinPower <= 1.0) && (targetElapsedTime - evaluationCurrentMinPower >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when calculating boundaries: " + exception.Message;
                return false;
            }

            // The RPM bounds are read only after the power walks have bracketed the target. The
            // search starts at their midpoint, e.g. 500.0 for the fallbacks 0.1 and 999.9.
            double minRpm, maxRpm;
            try
            {
                minRpm = MinimumConstantRPM(false);
                maxRpm = MaximumConstantRPM(false);
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                // The message prefix comes from the resource strings and is followed by the
                // exception text.
                EvaluationStateMessage = ResourceStrings.GetString(418450) + exception.Message;
                return false;
            }

            // Search starts in the middle of the RPM range
            var startRpm = (minRpm + maxRpm) / 2.0;

            // Time to ask the root solver to solve...
            var searchString = routeSettings.TimeSolverAccuracy * targetElapsedTime;
            bool exceptionThrown;
            SolverBase rootSolver;
            do
            {
                exceptionThrown = true;
                // Each attempt probes ElapsedTimeForRPM, which walks the route in Filtered mode.
                rootSolver = new BrentSolverWithValues(new Transform(ElapsedTimeForRPM), 100, searchString);
                try
                {
                    IterationRPM = rootSolver.SolveWithGuessForTarget(startRpm, minRpm, maxRpm, targetElapsedTime, true);
                }
                catch (RootSolverException rootSolverException)
                {
                    if (rootSolverException.Type == LogLevel.Information)
                    {
                        // The search has not converged - relax the accuracy
                        if (searchString < 10.0 * routeSettings.TimeSolverAccuracy * targetElapsedTime)
                        {
                            searchString *= 2.0;
                            exceptionThrown = false;
                            continue;
                        }
                    }
                    EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                    EvaluationStateMessage = "Exception thrown when asking root solver: " + rootSolverException.Message;
                    return false;
                }
            } while (!exceptionThrown);

            // Keep the obtained RPM setting within the valid range
            if (IterationRPM > maxRpm)
            {
                IterationRPM = maxRpm;
            }
            else if (IterationRPM < minRpm)
            {
                IterationRPM = minRpm;
            }
            try
            {
                // The final walk runs at the clamped RPM, so the stored points belong to the
                // chosen setting.
                ElapsedTimeForRPM(IterationRPM);
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when evaluating solution: " + exception.Message;
                return false;
            }

            // Reset length and consumed fuel to enable the evaluator to re-accumulate
            length = fuelConsumption = 0;
            foreach (var leg in Legs)
            {
                var numberOfPoints = leg.EvaluationPoints.Count - 1;
                length += leg.EvaluationPoints[numberOfPoints].Distance;
                fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
            }

            var timing = Legs.Last().Waypoint2.Time;

            var timespanTotal = timing - timeDeparture;
            ObtainedElapsedTime = timespanTotal.TotalSeconds;
            obtainedAverageSpeed = length / ObtainedElapsedTime;
            timeArrival = timing;


            if (targetElapsedTime - ObtainedElapsedTime > routeSettings.TimeTooEarlyTolerance * targetElapsedTime)
            {
                EvaluationState = PeriodCode.TimeTooEarly;
                EvaluationStateMessage = string.Format("Target arrival time {0} is too early compared to estimated arrival time: {1} allowed tolerance: {2} ",
                    targetTimeArrival, timeArrival, routeSettings.TimeTooEarlyTolerance * targetElapsedTime);

                return false;
            }

            if (ObtainedElapsedTime - targetElapsedTime > routeSettings.TimeTooLateTolerance * targetElapsedTime)
            {
                EvaluationState = PeriodCode.TimeTooLate;
                EvaluationStateMessage = string.Format("Target arrival time {0} is too late compared to estimated arrival time: {1} allowed tolerance: {2} ",
                    targetTimeArrival, timeArrival, routeSettings.TimeTooLateTolerance * targetElapsedTime);
                return false;
            }

            EvaluationState = PeriodCode.Valid;
            return true;
        }

        /// <summary>
        /// Matches a fixed arrival time by a root search on a constant calm sea speed, terminating the search when the arrival time matches
        /// the target arrival time.
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateExtendedFixedETAConstSpeed()
        {
            // Compute the target arrival time in seconds from the beginning of the voyage
            var targetTimeSpan = targetTimeArrival - timeDeparture;
            // Feasibility is tested with power; the search then runs over calm sea speed in Simple
            // mode.
            targetElapsedTime = targetTimeSpan.TotalSeconds;

            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            double minSpeed, maxSpeed;
            try
            {
                var minPower = MinimumConstantPower(false);
                var maxPower = MaximumConstantPower(false);

                // Evaluate the boundaries
                if (AllLegsOptimized())
                {
                    var time = timeDeparture;
                    foreach (var leg in Legs)
                    {
                        // In the all-fixed-legs branch, the single walk uses Simple mode with
                        // value 0.
                        time = leg.ComputeArrivalTime(time, ObtainedElapsedTime, 0.0, ViewMode.Simple);
                        var numberOfPoints = leg.EvaluationPoints.Count - 1;
                        length += leg.EvaluationPoints[numberOfPoints].Distance;
                        fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;

                        var timespan = time - timeDeparture;
                        ObtainedElapsedTime = timespan.TotalSeconds;
                    }

                    if ((ObtainedElapsedTime - targetElapsedTime) <= 1.0 && (ObtainedElapsedTime - targetElapsedTime) >= -1.0)
                    {
                        EvaluationState = PeriodCode.Valid;
                        return true;
                    }

                    time = timeDeparture;
                    time = time.AddSeconds(ObtainedElapsedTime);

                    EvaluationState = PeriodCode.TargetNotReachable;
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }

                var evaluationCurrentMaxPower = ElapsedTimeForPower(maxPower);
                if ((evaluationCurrentMaxPower - targetElapsedTime) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooEarly;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationCurrentMaxPower);
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                if ((evaluationCurrentMaxPower - targetElapsedTime <= 1.0) && (evaluationCurrentMaxPower - targetElapsedTime >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }

                var evaluationCurrentMinPower = ElapsedTimeForPower(minPower);
                if ((targetElapsedTime - evaluationCurrentMinPower) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooLate;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationCurrentMinPower);
                    EvaluationStateMessage = string.Format("Target arrival time: {0} postpones the arrival time with the maximum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                if ((targetElapsedTime - evaluationCurrentMinPower <= 1.0) && (targetElapsedTime - evaluationCurrentMinPower >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }

                // The speed bounds are read inside the same try, after both power boundaries have
                // passed, so an exception while reading them is reported as a boundary failure.
                minSpeed = MinimumCalmSeaSpeed(false);
                maxSpeed = MaximumCalmSeaSpeed(false);
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when calculating boundaries: " + exception.Message;
                return false;
            }

            // Search starts at 80% of the speed range
            var startSpeed = minSpeed + 0.8 * (maxSpeed - minSpeed);

            // Time to ask the root solver to solve...
            var searchString = routeSettings.TimeSolverAccuracy * targetElapsedTime;
            bool exceptionThrown;
            SolverBase rootSolver;
            do
            {
                exceptionThrown = true;
                // Each probe walks the route at a constant calm sea speed through
                // ElapsedTimeForSpeed. The search starts at the 80% point, e.g. 0.1 + 0.8 × 49.9 =
                // 40.02 for the fallback limits.
                rootSolver = new BrentSolverWithValues(new Transform(ElapsedTimeForSpeed), 100, searchString);
                try
                {
                    IterationSpeed = rootSolver.SolveWithGuessForTarget(startSpeed, minSpeed, maxSpeed, targetElapsedTime, true);
                }
                catch (RootSolverException rootSolverException)
                {
                    // Here the retry depends on the exception message being exactly
                    // MaximumNumberOfStepsReached, whereas the other fixed-ETA searches test the
                    // exception's Type.
                    if (rootSolverException.Message == "MaximumNumberOfStepsReached")
                    {
                        // The search has not converged - relax the accuracy
                        if (searchString < 10.0 * routeSettings.TimeSolverAccuracy * targetElapsedTime)
                        {
                            searchString *= 2.0;
                            exceptionThrown = false;
                            continue;
                        }
                    }
                    EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                    EvaluationStateMessage = "Exception thrown when asking root solver: " + rootSolverException.Message;
                    return false;
                }
            } while (!exceptionThrown);
            try
            {
                // The solver's speed is used as returned for the final walk, without being clamped
                // into the speed limits.
                ElapsedTimeForSpeed(IterationSpeed);
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when evaluating solution: " + exception.Message;
                return false;
            }

            // Reset length and consumed fuel to enable the evaluator to re-accumulate
            length = fuelConsumption = 0;
            foreach (var leg in Legs)
            {
                var numberOfPoints = leg.EvaluationPoints.Count - 1;
                length += leg.EvaluationPoints[numberOfPoints].Distance;
                fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
            }

            var timing = Legs.Last().Waypoint2.Time;

            var timespanTotal = timing - timeDeparture;
            ObtainedElapsedTime = timespanTotal.TotalSeconds;
            obtainedAverageSpeed = length / ObtainedElapsedTime;
            timeArrival = timing;


            if (targetElapsedTime - ObtainedElapsedTime > routeSettings.TimeTooEarlyTolerance * targetElapsedTime)
            {
                EvaluationState = PeriodCode.TimeTooEarly;
                EvaluationStateMessage = string.Format("Target arrival time {0} is too early compared to estimated arrival time: {1} allowed tolerance: {2} ",
                    targetTimeArrival, timeArrival, routeSettings.TimeTooEarlyTolerance * targetElapsedTime);

                return false;
            }

            if (ObtainedElapsedTime - targetElapsedTime > routeSettings.TimeTooLateTolerance * targetElapsedTime)
            {
                EvaluationState = PeriodCode.TimeTooLate;
                EvaluationStateMessage = string.Format("Target arrival time {0} is too late compared to estimated arrival time: {1} allowed tolerance: {2} ",
                    targetTimeArrival, timeArrival, routeSettings.TimeTooLateTolerance * targetElapsedTime);
                return false;
            }

            EvaluationState = PeriodCode.Valid;
            return true;
        }

        /// <summary>
        /// Find route at a fixed speed
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateStandardFixedSpeed()
        {
            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;
            IsValid = false;
            throw new NotImplementedException("Function not implemented");
        }

        /// <summary>
        /// Matches a fixed arrival time by a root search on the fuel consumption derivative, terminating the search when the arrival time matches
        /// the target arrival time.
        /// </summary>
        /// <returns>           True if route is evaluated successfully, false otherwise </returns>
        public bool EvaluateExtendedFixedETAOptimalSpeed()
        {
            // Compute the target arrival time in seconds from the beginning of the voyage
            var targetTimeSpan = targetTimeArrival - timeDeparture;
            // Feasibility is tested with power; the search then runs over the fuel consumption
            // derivative in Cached mode.
            targetElapsedTime = targetTimeSpan.TotalSeconds;

            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            double minPower, maxPower, evaluationCurrentMaxPower;
            try
            {
                minPower = MinimumConstantPower(false);
                maxPower = MaximumConstantPower(false);

                // Evaluate the boundaries
                if (AllLegsOptimized())
                {
                    var time = timeDeparture;
                    foreach (var leg in Legs)
                    {
                        time = leg.ComputeArrivalTime(time, ObtainedElapsedTime, 0.0, ViewMode.Cached);
                        var numberOfPoints = leg.EvaluationPoints.Count - 1;
                        length += leg.EvaluationPoints[numberOfPoints].Distance;
                        fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;

                        var timespan = time - timeDeparture;
                        ObtainedElapsedTime = timespan.TotalSeconds;
                    }

                    if ((ObtainedElapsedTime - targetElapsedTime <= 1.0) && (ObtainedElapsedTime - targetElapsedTime >= -1.0))
                    {
                        EvaluationState = PeriodCode.Valid;
                        return true;
                    }

                    time = timeDeparture;
                    time = time.AddSeconds(ObtainedElapsedTime);

                    EvaluationState = PeriodCode.TargetNotReachable;
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }

                evaluationCurrentMaxPower = ElapsedTimeForPower(maxPower);
                if ((evaluationCurrentMaxPower - targetElapsedTime) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooEarly;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationCurrentMaxPower);
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                if ((evaluationCurrentMaxPower - targetElapsedTime <= 1.0) && (evaluationCurrentMaxPower - targetElapsedTime >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }

                var evaluationCurrentMinPower = ElapsedTimeForPower(minPower);
                if ((targetElapsedTime - evaluationCurrentMinPower) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooLate;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationCurrentMinPower);
                    EvaluationStateMessage = string.Format("Target arrival time: {0} postpones the arrival time with the maximum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                if ((targetElapsedTime - evaluationCurrentMinPower <= 1.0) && (targetElapsedTime - evaluationCurrentMinPower >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when calculating boundaries: " + exception.Message;
                return false;
            }

            // Find the fuel consumption derivative levels at the power boundaries
            var calmMinSpeedLevel = facade.PropulsionCalculator.ComputeBracketSlope(0, minPower, 999.9, null, null);
            var calmMaxSpeedLevel = facade.PropulsionCalculator.ComputeBracketSlope(0, maxPower, 999.9, null, null);

            // Estimate the start power from the ratio of the time at maximum power to the target time
            var aprioriPower = maxPower * Powers.Cube(evaluationCurrentMaxPower / targetElapsedTime);
            // The estimate is raised to at least 10% into the power range before clamping; limits
            // of 100 and 10100 give a floor of 1100. The solver receives the level at that power
            // as its guess, not the power itself.
            aprioriPower = Math.Max(aprioriPower, minPower + 0.1 * (maxPower - minPower));
            if (aprioriPower < minPower)
            {
                aprioriPower = minPower;
            }
            else if (aprioriPower > maxPower)
            {
                aprioriPower = maxPower;
            }
            var aprioriLevel = facade.PropulsionCalculator.ComputeBracketSlope(0, aprioriPower, 999.9, null, null);

            // Time to ask the root solver to solve...
            var searchString = routeSettings.TimeSolverAccuracy * targetElapsedTime;
            bool exceptionThrown;
            SolverBase rootSolver;
            do
            {
                exceptionThrown = true;
                // ElapsedTimeForFcd is probed with the same tolerance-doubling retries as the
                // other fixed-ETA searches.
                rootSolver = new BrentSolverWithValues(new Transform(ElapsedTimeForFcd), 100, searchString);
                try
                {
                    IterationFCD = rootSolver.SolveWithGuessForTarget(aprioriLevel, Math.Min(calmMinSpeedLevel, calmMaxSpeedLevel), Math.Max(calmMinSpeedLevel, calmMaxSpeedLevel), targetElapsedTime, true);
                }
                catch (RootSolverException rootSolverException)
                {
                    if (rootSolverException.Type == LogLevel.Information)
                    {
                        // The search has not converged - relax the accuracy
                        if (searchString < 10.0 * routeSettings.TimeSolverAccuracy * targetElapsedTime)
                        {
                            searchString *= 2.0;
                            exceptionThrown = false;
                            continue;
                        }
                    }
                    EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                    EvaluationStateMessage = "Exception thrown when asking root solver: " + rootSolverException.Message;
                    return false;
                }
            } while (!exceptionThrown);
            try
            {
                // The final walk runs at the solver's level, used without clamping, so the points
                // match that level.
                ElapsedTimeForFcd(IterationFCD);
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when evaluating solution: " + exception.Message;
                return false;
            }

            // Reset length and consumed fuel to enable the evaluator to re-accumulate
            length = fuelConsumption = 0;
            foreach (var leg in Legs)
            {
                var numberOfPoints = leg.EvaluationPoints.Count - 1;
                length += leg.EvaluationPoints[numberOfPoints].Distance;
                fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
            }

            var timing = Legs.Last().Waypoint2.Time;

            var timespanTotal = timing - timeDeparture;
            ObtainedElapsedTime = timespanTotal.TotalSeconds;
            obtainedAverageSpeed = length / ObtainedElapsedTime;
            timeArrival = timing;


            if (targetElapsedTime - ObtainedElapsedTime > routeSettings.TimeTooEarlyTolerance * targetElapsedTime)
            {
                // Unlike the other fixed-ETA evaluators, this one also sets IsValid;
                // PerformEvaluation assigns IsValid from the return value in any case.
                IsValid = false;
                EvaluationState = PeriodCode.TimeTooEarly;
                EvaluationStateMessage = string.Format("Target arrival time {0} is too early compared to estimated arrival time: {1} allowed tolerance: {2} ",
                    targetTimeArrival, timeArrival, routeSettings.TimeTooEarlyTolerance * targetElapsedTime);

                return false;
            }

            if (ObtainedElapsedTime - targetElapsedTime > routeSettings.TimeTooLateTolerance * targetElapsedTime)
            {
                IsValid = false;
                EvaluationState = PeriodCode.TimeTooLate;
                EvaluationStateMessage = string.Format("Target arrival time {0} is too late compared to estimated arrival time: {1} allowed tolerance: {2} ",
                    targetTimeArrival, timeArrival, routeSettings.TimeTooLateTolerance * targetElapsedTime);
                return false;
            }

            IsValid = true;
            EvaluationState = PeriodCode.Valid;
            return true;
        }

        /// <summary>
        /// Calculate the route at a fixed average speed and constant power throughout the route 
        /// </summary>
        /// <returns>                       if solution was found, false otherwise </returns>
        public bool EvaluateExtendedFixedAverageSpeedConstPower()
        {
            // The target here is targetAverageSpeed; targetElapsedTime is not used.
            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            double minPower, maxPower;
            double evaluatedSpeed;
            try
            {
                minPower = MinimumConstantPower(false);
                maxPower = MaximumConstantPower(false);
                // With only Level6, Level7 and Level8 legs, a single walk at power 0 must come
                // within ±0.1 of the target speed. Zero elapsed time gives double.MaxValue as the
                // speed, and a null target makes the difference null, whose comparisons are false;
                // both cases lead to TargetNotReachable.
                if (AllLegsOptimized())
                {
                    var time = timeDeparture;
                    foreach (var leg in Legs)
                    {
                        time = leg.ComputeArrivalTime(time, ObtainedElapsedTime, 0.0, ViewMode.Ordered);
                        length += leg.EvaluationPoints.Last().Distance;
                        fuelConsumption += leg.EvaluationPoints.Last().AccumulatedFuelConsumption;

                        var timespan = time - timeDeparture;
                        ObtainedElapsedTime = timespan.TotalSeconds;
                    }

                    var speedDiscrepancy = ((ObtainedElapsedTime > 0) ? (length / ObtainedElapsedTime) : double.MaxValue) - targetAverageSpeed;
                    if ((speedDiscrepancy <= 0.1) && (speedDiscrepancy >= -0.1))
                    {
                        EvaluationState = PeriodCode.Valid;
                        return true;
                    }
                    EvaluationState = PeriodCode.TargetNotReachable;
                    EvaluationStateMessage = string.Format("Target average speed {0} not reachable with any power setting. Obtained average speed with maximum power: {1}.",
                        targetAverageSpeed, (ObtainedElapsedTime > 0) ? (length / ObtainedElapsedTime) : double.MaxValue);

                    return false;
                }

                // Evaluate the model at the power boundaries to determine the feasibility of the target speed
                evaluatedSpeed = AverageSpeedForPower(maxPower);
                if ((targetAverageSpeed - evaluatedSpeed) > 0.1)
                {
                    EvaluationState = PeriodCode.InvalidPerformanceModelDataCannotBeInterpolated;
                    EvaluationStateMessage = string.Format("Target average speed {0} not reachable with any power setting. Obtained average speed: {1} with minimum power.",
                        targetAverageSpeed, evaluatedSpeed);
                    return false;
                }
                // A minimum-power speed more than 0.1 above the target means that even the lowest
                // setting is too fast.
                evaluatedSpeed = AverageSpeedForPower(minPower);
                if ((evaluatedSpeed - targetAverageSpeed) > 0.1)
                {
                    EvaluationState = PeriodCode.InvalidPerformanceModelDataCannotBeInterpolated;
                    EvaluationStateMessage = string.Format("Target average speed {0} not reachable with any power setting. Obtained average speed: {1} with maximum power.",
                        targetAverageSpeed, evaluatedSpeed);
                    return false;
                }
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                // The message prefix comes from the resource strings and is followed by the
                // exception text.
                EvaluationStateMessage = ResourceStrings.GetString(421222) + exception.Message;
                return false;
            }

            // Now search for the power level that makes the vessel reach the target speed
            if (targetAverageSpeed == null)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Target Average Speed value not set";
                return false;
            }

            // The tolerance is in speed units: SpeedSolverAccuracy times the target, e.g. 0.01 × 6
            // = 0.06. This search runs only once, with no relaxing retries.
            var searchString = routeSettings.SpeedSolverAccuracy * targetAverageSpeed.Value;
            var rootSolver = new BrentSolverWithValues(new Transform(AverageSpeedForPower), 100, searchString);
            try
            {
                // Search starts at the average between min and max power settings
                var startPower = (minPower + maxPower) / 2;
                // The search starts at the midpoint of the power range and probes
                // AverageSpeedForPower, which walks the whole route for each guess.
                IterationPower = rootSolver.SolveWithGuessForTarget(startPower, minPower, maxPower, targetAverageSpeed.Value, true);

                // Keep the obtained power setting within the valid range
                if (IterationPower > maxPower)
                {
                    // When the power is clamped, the route is walked again at that power so the
                    // legs' points match it.
                    IterationPower = maxPower;
                    evaluatedSpeed = AverageSpeedForPower(IterationPower);
                }
                else if (IterationPower < minPower)
                {
                    IterationPower = minPower;
                    evaluatedSpeed = AverageSpeedForPower(IterationPower);
                } else
                    evaluatedSpeed = targetAverageSpeed.Value;
            }
            catch (Exception exception)
            {
                // Any exception, including a solver failure, ends the evaluation, and the message
                // here also carries the stack trace.
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when evaluating solution: " + exception.Message + "\nStack Trace: " + exception.StackTrace;
                return false;
            }

            // Reset length and consumed fuel to enable the evaluator to re-accumulate
            fuelConsumption = length = 0;
            foreach (var leg in Legs)
            {
                var numberOfPoints = leg.EvaluationPoints.Count - 1;
                length += leg.EvaluationPoints[numberOfPoints].Distance;
                fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
            }

            var timing = Legs.Last().Waypoint2.Time;

            var difference = timing - timeDeparture;
            ObtainedElapsedTime = difference.TotalSeconds;
            obtainedAverageSpeed = length / ObtainedElapsedTime;
            timeArrival = timing;

            // Check whether the speed accuracy criterion holds true - otherwise route is invalid
            double speedDelta = Math.Abs(targetAverageSpeed.Value - obtainedAverageSpeed.Value);
            // The obtained average speed must be within the relative accuracy of the target: with
            // a target of 6 and an accuracy of 0.01, 5.95 passes and 5.9 fails.
            if (speedDelta > routeSettings.SpeedSolverAccuracy * targetAverageSpeed)
            {
                EvaluationState = PeriodCode.InvalidPerformanceModelDataCannotBeInterpolated;
                EvaluationStateMessage = $"Target average speed {targetAverageSpeed} not reachable with any power setting. Obtained average speed: {obtainedAverageSpeed}, but expected: {routeSettings.SpeedSolverAccuracy * targetAverageSpeed}";
                return false;
            }
            EvaluationState = PeriodCode.Valid;
            return true;
        }

        /// <summary>
        /// Calculate the route for a fixed average speed and optimal speed throughout the route 
        /// </summary>
        /// <returns>                       if solution was found, false otherwise </returns>
        public bool EvaluateExtendedFixedAverageSpeedOptimalSpeed()
        {
            // The power range is checked for feasibility as in the constant-power variant; the
            // search then looks for the fuel consumption derivative that yields the target average
            // speed.
            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            double minPower, maxPower;
            try
            {
                minPower = MinimumConstantPower(false);
                maxPower = MaximumConstantPower(false);
                if (AllLegsOptimized())
                {
                    var time = timeDeparture;
                    foreach (var leg in Legs)
                    {
                        // In the all-fixed-legs branch, the single walk uses Cached mode with
                        // value 0.
                        time = leg.ComputeArrivalTime(time, ObtainedElapsedTime, 0.0, ViewMode.Cached);
                        length += leg.EvaluationPoints.Last().Distance;
                        fuelConsumption += leg.EvaluationPoints.Last().AccumulatedFuelConsumption;

                        var timespan = time - timeDeparture;
                        ObtainedElapsedTime = timespan.TotalSeconds;
                    }

                    var speedDiscrepancy = ((ObtainedElapsedTime > 0) ? (length / ObtainedElapsedTime) : double.MaxValue) - targetAverageSpeed;
                    if ((speedDiscrepancy <= 0.1) && (speedDiscrepancy >= -0.1))
                    {
                        EvaluationState = PeriodCode.Valid;
                        return true;
                    }
                    EvaluationState = PeriodCode.TargetNotReachable;
                    EvaluationStateMessage = string.Format("Target average speed {0} not reachable with any power setting. Obtained average speed with maximum power: {1}.",
                        targetAverageSpeed, (ObtainedElapsedTime > 0) ? (length / ObtainedElapsedTime) : double.MaxValue);

                    return false;
                }

                var evaluatedSpeed = AverageSpeedForPower(maxPower);
                if ((targetAverageSpeed - evaluatedSpeed) > 0.1)
                {
                    EvaluationState = PeriodCode.InvalidPerformanceModelDataCannotBeInterpolated;
                    EvaluationStateMessage = string.Format("Target average speed {0} not reachable with any power setting. Obtained average speed: {1} with minimum power.",
                        targetAverageSpeed, evaluatedSpeed, routeSettings.SpeedSolverAccuracy * targetAverageSpeed);
                    return false;
                }
                evaluatedSpeed = AverageSpeedForPower(minPower);
                if ((evaluatedSpeed - targetAverageSpeed) > 0.1)
                {
                    EvaluationState = PeriodCode.InvalidPerformanceModelDataCannotBeInterpolated;
                    EvaluationStateMessage = string.Format("Target average speed {0} not reachable with any power setting. Obtained average speed: {1} with maximum power.",
                        targetAverageSpeed, evaluatedSpeed, routeSettings.SpeedSolverAccuracy * targetAverageSpeed);
                    return false;
                }
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                // The exception message is stored without any prefix.
                EvaluationStateMessage = exception.Message;
                return false;
            }

            if (targetAverageSpeed == null)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Target Average Speed value not set";
                return false;
            }

            // Find the fuel consumption derivative levels at the power boundaries
            var minLevel = facade.PropulsionCalculator.ComputeBracketSlope(0, minPower, 999.9, null, null);
            var maxLevel = facade.PropulsionCalculator.ComputeBracketSlope(0, maxPower, 999.9, null, null);

            var searchString = routeSettings.SpeedSolverAccuracy * targetAverageSpeed.Value;
            var rootSolver = new BrentSolverWithValues(new Transform(AverageSpeedForFcd), 100, searchString);
            try
            {
                // The bracket is widened by 1 on each side and the search starts at -1; levels of
                // 0.2 and 0.5 give a bracket of [-0.8, 1.5]. Only RootSolverExceptions are caught,
                // and there is no retry.
                IterationFCD = rootSolver.SolveWithGuessForTarget(-1, Math.Min(minLevel, maxLevel) - 1.0,
                    Math.Max(minLevel, maxLevel) + 1.0, targetAverageSpeed.Value, true);
            }
            catch (RootSolverException rootSolverException)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when asking root solver: " + rootSolverException.Message;
                return false;
            }

            // Reset length and consumed fuel to enable the evaluator to re-accumulate
            fuelConsumption = length = 0;
            foreach (var leg in Legs)
            {
                var numberOfPoints = leg.EvaluationPoints.Count - 1;
                length += leg.EvaluationPoints[numberOfPoints].Distance;
                fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
            }

            var timing = Legs.Last().Waypoint2.Time;

            var timespanTotal = timing - timeDeparture;
            ObtainedElapsedTime = timespanTotal.TotalSeconds;
            obtainedAverageSpeed = length / ObtainedElapsedTime;
            timeArrival = timing;

            // Check whether the speed accuracy criterion holds true - otherwise route is invalid
            double speedDelta = Math.Abs(targetAverageSpeed.Value - obtainedAverageSpeed.Value);
            // Same relative speed check as in the constant-power variant, with the obtained value,
            // the target and the allowed deviation in the message.
            if (speedDelta > routeSettings.SpeedSolverAccuracy * targetAverageSpeed)
            {
                EvaluationState = PeriodCode.InvalidPerformanceModelDataCannotBeInterpolated;
                EvaluationStateMessage = string.Format("Obtained average speed {1} not within target range of {0} expected: {2}",
                    targetAverageSpeed, obtainedAverageSpeed, routeSettings.SpeedSolverAccuracy * targetAverageSpeed);
                return false;
            }

            EvaluationState = PeriodCode.Valid;
            return true;
        }

        /// <summary>
        /// Match a target arrival time by using the power schedule 
        /// </summary>
        /// <returns>                       if the target time can be achieved or not </returns>
        /// <exception cref="Exception">    Missing propulsion schedule or if the schedule is too small </exception>
        public bool EvaluateExtendedFixedETADualPower()
        {
            // A missing schedule, or one with fewer than two events, throws a plain Exception
            // before EvaluationState is touched.
            if (PropulsionSchedule == null)
            {
                throw new Exception("Propulsion schedule to evaluate is not set or too small.");
            }

            if (PropulsionSchedule.Events.Count < 2)
            {
                throw new Exception("Propulsion schedule to evaluate is not set or too small.");
            }

            var dictionary = new Dictionary<ProcessStep, double>();

            // The sentinels make the first event both the lowest and the highest. Later events
            // replace them only with strictly larger or smaller values, so ties keep the earlier
            // event.
            double minPower = Double.MaxValue;
            double maxPower = Double.MinValue;
            ProcessStep lowestPowerSetting = null;
            ProcessStep highestPowerSetting = null;
            foreach (var psEvent in PropulsionSchedule.Events)
            {
                var isMainPropulsion = this.Facade.PropulsionCalculator.SelectPlant(psEvent.ID);

                // Each event's absolute power is MinPowerLimit(true) times its PowerSetting; with
                // a limit of 5000, settings of 0.4 and 0.9 give 2000 and 4500.
                var absolutePowerValue = this.Facade.PropulsionCalculator.MinPowerLimit(true) * psEvent.PowerSetting;

                if (absolutePowerValue > maxPower)
                {
                    maxPower = absolutePowerValue;
                    highestPowerSetting = psEvent;
                }

                if (absolutePowerValue < minPower)
                {
                    minPower = absolutePowerValue;
                    lowestPowerSetting = psEvent;
                }

                dictionary.Add(psEvent, absolutePowerValue);
            }

            // We have here the lowest and highest power values
            // Now compute times...
            var targetTimeSpan = targetTimeArrival - timeDeparture;
            targetElapsedTime = targetTimeSpan.TotalSeconds;

            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            // Register the current propulsion schedule to restore it after the boundary evaluations
            var propulsionScheduleBackUp = PropulsionSchedule;
            // evaluationAtLowestPower is kept outside the try because the search below falls back
            // to it as the end of the interval for an open-ended event.
            double evaluationAtLowestPower;
            try
            {
                if (AllLegsOptimized())
                {
                    // In the all-fixed-legs branch, the single walk uses Ordered mode with value
                    // 0.
                    var time = timeDeparture;
                    foreach (var leg in Legs)
                    {
                        time = leg.ComputeArrivalTime(time, ObtainedElapsedTime, 0.0, ViewMode.Ordered);
                        var numberOfPoints = leg.EvaluationPoints.Count - 1;
                        length += leg.EvaluationPoints[numberOfPoints].Distance;
                        fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;

                        var timespan = time - timeDeparture;
                        ObtainedElapsedTime = timespan.TotalSeconds;
                    }

                    if ((ObtainedElapsedTime - targetElapsedTime <= 1.0) && (ObtainedElapsedTime - targetElapsedTime >= -1.0))
                    {
                        EvaluationState = PeriodCode.Valid;
                        return true;
                    }

                    time = timeDeparture;
                    time = time.AddSeconds(ObtainedElapsedTime);

                    EvaluationState = PeriodCode.TargetNotReachable;
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }

                // Evaluate with only the highest power setting in place
                PropulsionSchedule = new EventSchedule();
                // A one-event schedule starting at 0 runs the whole route at the highest setting,
                // and ComputeElapsedTime in Custom mode with value 0 evaluates under that
                // schedule.
                PropulsionSchedule.Events.Add(new ProcessStep(highestPowerSetting.State, highestPowerSetting.ID,
                    highestPowerSetting.Description, 0, highestPowerSetting.PowerSetting));
                var evaluationAtHighestPower = ComputeElapsedTime(ViewMode.Custom, 0);
                // If the route still arrives more than 1 s after the target at the highest
                // setting, the original schedule is restored and the target is too early.
                if ((evaluationAtHighestPower - targetElapsedTime) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooEarly;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationAtHighestPower);
                    PropulsionSchedule = propulsionScheduleBackUp;
                    EvaluationStateMessage = string.Format("Target arrival time: {0} precedes the arrival time with the minimum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                if ((evaluationAtHighestPower - targetElapsedTime <= 1.0) && (evaluationAtHighestPower - targetElapsedTime >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }

                // Evaluate with only the lowest power setting in place
                PropulsionSchedule = new EventSchedule();
                // The same test is repeated with a one-event schedule at the lowest setting, which
                // gives the latest arrival.
                PropulsionSchedule.Events.Add(new ProcessStep(lowestPowerSetting.State, lowestPowerSetting.ID,
                    lowestPowerSetting.Description, 0, lowestPowerSetting.PowerSetting));
                evaluationAtLowestPower = ComputeElapsedTime(ViewMode.Custom, 0);
                // A target more than 1 s beyond the lowest-setting arrival is too late; the
                // original schedule is restored before returning.
                if ((targetElapsedTime - evaluationAtLowestPower) > 1.0)
                {
                    EvaluationState = PeriodCode.TargetArrivalTimeTooLate;
                    var time = timeDeparture;
                    time = time.AddSeconds(evaluationAtLowestPower);
                    PropulsionSchedule = propulsionScheduleBackUp;
                    EvaluationStateMessage = string.Format("Target arrival time: {0} postpones the arrival time with the maximum power setting {1}.",
                        targetTimeArrival, time);
                    return false;
                }
                if ((targetElapsedTime - evaluationAtLowestPower <= 1.0) && (targetElapsedTime - evaluationAtLowestPower >= -1.0))
                {
                    EvaluationState = PeriodCode.Valid;
                    return true;
                }

                // Restore the propulsion schedule
                PropulsionSchedule = propulsionScheduleBackUp;
            }
            catch (Exception exception)
            {
                // Any exception during the boundary walks restores the original schedule before
                // returning.
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Exception thrown when calculating boundaries: " + exception.Message;
                PropulsionSchedule = propulsionScheduleBackUp;
                return false;
            }

            // Search the switch time between every pair of consecutive events
            EventSchedule successFullEvaluationPropulsionSchedule = null;
            // PropulsionSchedule has been restored, so the pair count comes from the original
            // events. Each pair is tried on a fresh clone of the original, so the adjustments
            // never reach the backup.
            for (var index = 0; index < PropulsionSchedule.Events.Count - 1; index++)
            {
                var scheduleCopy = propulsionScheduleBackUp.Clone() as EventSchedule;
                PropulsionSchedule = scheduleCopy;
                var pss = scheduleCopy.Events[index];
                var pse = scheduleCopy.Events[index + 1];

                // The switch from the first event to the second is searched between the first
                // event's start and the end of the second event. An infinite end is replaced by
                // the elapsed time at the lowest setting.
                var beginningTime = pss.Start;
                var endingTime = beginningTime + pss.Duration;
                var endTime = endingTime + pse.Duration;
                if (double.IsInfinity(endTime))
                {
                    endTime = evaluationAtLowestPower;
                }

                // The elapsed time at the current switch time, taken before anything is moved,
                // becomes the middle point of the interpolation.
                var result = ComputeElapsedTime(ViewMode.Custom, 0);
                // The switch is moved to 1 s after the first event starts and then to 1 s before
                // the end. If both resulting times fall on the same side of the target, no switch
                // time in this pair can meet it, and the pair is skipped.
                PropulsionScheduleStartingIterativeSearch(beginningTime + 1, endTime, pss, pse);
                var startElapsedTime = ComputeElapsedTime(ViewMode.Custom, 0);
                PropulsionScheduleStartingIterativeSearch(endTime - 1, endTime, pss, pse);
                var endElapsedTime = ComputeElapsedTime(ViewMode.Custom, 0);
                if (endElapsedTime < targetElapsedTime && startElapsedTime < targetElapsedTime)
                {
                    continue;
                }
                if (endElapsedTime > targetElapsedTime && startElapsedTime > targetElapsedTime)
                {
                    continue;
                }

                // The loop repeatedly interpolates between the ends of the bracket until the
                // elapsed time is within 1 s of the target or 100 steps have run.
                var i = 0;
                var lower = new Tuple<double, double>(beginningTime + 1, startElapsedTime);
                var current = new Tuple<double, double>(endingTime, result);
                var upper = new Tuple<double, double>(endTime - 1, endElapsedTime);
                var min = LowestRange(lower, current);
                var max = HighestRange(upper, current);
                while (i < 100 && Math.Abs(targetElapsedTime - result) > 1.0)
                {
                    i++;
                    // The interpolated switch time is applied to the clone, the route is walked
                    // again, and the new point replaces whichever end of the bracket lies on its
                    // side of the target.
                    var position = CurrentPosition(min, max);
                    PropulsionScheduleStartingIterativeSearch(position, endTime, pss, pse);
                    result = ComputeElapsedTime(ViewMode.Custom, 0);
                    current = new Tuple<double, double>(position, result);
                    min = LowestRange(min, current);
                    max = HighestRange(max, current);
                }

                // The clone is recorded when the loop ends, whether it met the 1 s tolerance or
                // reached 100 steps, and a later bracketing pair replaces an earlier one.
                successFullEvaluationPropulsionSchedule = scheduleCopy;
            }

            if (successFullEvaluationPropulsionSchedule == null)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = "Could not find any power setting that matches the search criteria";
                return false;
            }
            // The recorded clone becomes the route's schedule.
            PropulsionSchedule = successFullEvaluationPropulsionSchedule;
            EvaluationState = PeriodCode.Valid;
            return true;
        }

        /// <summary>
        /// Linear interpolation of the switch time at which the elapsed time would equal the
        /// target, between two (switch time, elapsed time) pairs. For min (1000, 40000), max (5000,
        /// 30000) and a target of 36000 s: (36000 − 40000) / (30000 − 40000) × 4000 + 1000 = 2600.
        /// Equal elapsed times at both ends divide by zero and give an infinite or NaN position.
        /// </summary>
        private double CurrentPosition(Tuple<double, double> min, Tuple<double, double> max)
        {
            return (targetElapsedTime - min.Item2) / (max.Item2 - min.Item2) * (max.Item1 - min.Item1) + min.Item1;
        }

        /// <summary>
        /// Keeps the bracket valid: when both points lie on the same side of the target, b replaces
        /// a; otherwise a, which lies on the opposite side, is kept. A point exactly at the target
        /// counts as neither side, so a is returned.
        /// </summary>
        private Tuple<double, double> HighestRange(Tuple<double, double> a, Tuple<double, double> b)
        {
            if (a.Item2 < targetElapsedTime && b.Item2 < targetElapsedTime)
                return b;
            if (a.Item2 > targetElapsedTime && b.Item2 > targetElapsedTime)
                return b;
            return a;
        }

        /// <summary>
        /// Same rule as HighestRange, applied to the other end of the bracket.
        /// </summary>
        private Tuple<double, double> LowestRange(Tuple<double, double> a, Tuple<double, double> b)
        {
            if (a.Item2 < targetElapsedTime && b.Item2 < targetElapsedTime)
                return b;
            if (a.Item2 > targetElapsedTime && b.Item2 > targetElapsedTime)
                return b;
            return a;
        }

        /// <summary>
        /// Moves the switch between two consecutive events to beginningTime: the first event ends
        /// there, and the second runs from there to endTime. With pss.Start 0, a switch at 3600 and
        /// an endTime of 10000, pss.Duration becomes 3600, pse.Start 3600 and pse.Duration 6400.
        /// </summary>
        private static void PropulsionScheduleStartingIterativeSearch(double beginningTime, double endTime,
            ProcessStep pss, ProcessStep pse)
        {
            pss.Duration = beginningTime - pss.Start;
            pse.Start = beginningTime;
            pse.Duration = endTime - beginningTime;
        }

        /// <summary>
        /// Evaluate the route with a constant target value of the given kind 
        /// </summary>
        /// <param name="optimization">     Kind of the target value </param>
        /// <param name="targetArrival">    Target value </param>
        /// <returns>                       true if the evaluation is a success, false otherwise </returns>
        public bool EvaluateConstantTarget(ViewMode optimization, double targetArrival)
        {
            EvaluationState = PeriodCode.Evaluating;
            EvaluationStateMessage = string.Empty;

            try
            {
                // A single walk with the fixed value in the given mode, without SyncWithRoot, so
                // it uses the points that PerformEvaluation rebuilt just before.
                var time = timeDeparture;
                length = fuelConsumption = ObtainedElapsedTime = 0;
                foreach (var leg in Legs)
                {
                    time = leg.ComputeArrivalTime(time, ObtainedElapsedTime, targetArrival, optimization);
                    var numberOfPoints = leg.EvaluationPoints.Count - 1;
                    length += leg.EvaluationPoints[numberOfPoints].Distance;
                    fuelConsumption += leg.EvaluationPoints[numberOfPoints].AccumulatedFuelConsumption;
                    var span = time - timeDeparture;
                    ObtainedElapsedTime = span.TotalSeconds;
                }
                // A zero total time, as with no legs, makes this 0/0, which gives NaN.
                obtainedAverageSpeed = length / ObtainedElapsedTime;
                timeArrival = time;

                EvaluationState = PeriodCode.Valid;
                return true;
            }
            catch (Exception exception)
            {
                EvaluationState = PeriodCode.InvalidOverloadedExceptionCaught;
                EvaluationStateMessage = exception.Message;
                return false;
            }
        }

        #region Accessors

        /// <summary>
        /// Evaluate the total time over the route for a setting of the given kind 
        /// </summary>
        /// <param name="mode">     Kind of the setting </param>
        /// <param name="value">    Setting to use </param>
        /// <returns>               The total time (in seconds) over the route </returns>
        public double ComputeElapsedTime(ViewMode mode, double value)
        {
            // The schedule is reset and all points are rebuilt before walking, so repeated calls
            // from a solver do not depend on the previous probe.
            SyncWithRoot();
            var time = timeDeparture;
            var totalTime = 0.0;
            foreach (var leg in Legs)
            {
                // Every leg is pointed back at this route before it is evaluated; CopyFrom does
                // not re-parent the legs it clones.
                leg.Parent = this;
                time = leg.ComputeArrivalTime(time, totalTime, value, mode);
                // The result is the number of seconds from departure to the last leg's arrival;
                // with no legs it is 0.
                totalTime = (time - timeDeparture).TotalSeconds;
            }
            return totalTime;
        }

        /// <summary>
        /// Evaluate the total time over the route for a constant load 
        /// </summary>
        public double ElapsedTimeForLoad(double load)
        {
            // Grouped mode carries a constant load through the walk.
            return ComputeElapsedTime(ViewMode.Grouped, load);
        }

        /// <summary>
        /// Evaluate the total time over the route for a constant power 
        /// </summary>
        public double ElapsedTimeForPower(double power)
        {
            // Ordered mode carries a constant power through the walk.
            return ComputeElapsedTime(ViewMode.Ordered, power);
        }

        /// <summary>
        /// Evaluate the total time over the route for a constant RPM 
        /// </summary>
        public double ElapsedTimeForRPM(double rpm)
        {
            // Filtered mode carries a constant RPM through the walk.
            return ComputeElapsedTime(ViewMode.Filtered, rpm);
        }

        /// <summary>
        /// Evaluate the total time over the route for a constant speed 
        /// </summary>
        public double ElapsedTimeForSpeed(double speed)
        {
            // Simple mode carries a constant calm sea speed through the walk.
            return ComputeElapsedTime(ViewMode.Simple, speed);
        }

        #endregion

        /// <summary>
        /// Post process the route to include timestamps that span the allotted time if the option 
        /// was selected in the route settings 
        /// </summary>
        public void StretchTimestampsToEta()
        {
            // Runs only when the route settings allow it, the type is fixed-ETA, and an evaluation
            // has produced a positive duration.
            if (routeSettings.AllowStretchTimestampsToFitETA)
            {
                if (IsFixedEtaMode() && ObtainedElapsedTime > 0)
                {
                    // Level6, Level7 and Level8 legs keep their own durations; only the remaining
                    // time is stretched.
                    var turningAndWaitingTime = Legs.Where(l => l.LegType == AccessLevel.Level6 || l.LegType == AccessLevel.Level7 || l.LegType == AccessLevel.Level8).Sum(l => l.CalculateTime());
                    // When all of the obtained time belongs to those legs, the factor would divide
                    // by zero, so nothing is changed.
                    if (Math.Abs(ObtainedElapsedTime - turningAndWaitingTime) > double.Epsilon)
                    {
                        // The factor is the ratio of the sailing time the target allows to the
                        // sailing time actually taken. With a target of 90000 s, 80000 s obtained
                        // and 10000 s of fixed legs, the factor is 80000 / 70000 ≈ 1.1429.
                        var stretchFactor = (targetElapsedTime - turningAndWaitingTime) / (ObtainedElapsedTime - turningAndWaitingTime);
                        // A target no longer than the fixed legs' time leaves no sailing time to
                        // scale, so the route is left unchanged.
                        if (targetElapsedTime - turningAndWaitingTime > 0)
                        {
                            var totalTime = 0.0;
                            var time = timeDeparture;
                            foreach (var leg in Legs)
                            {
                                if ((leg.LegType == AccessLevel.Level6) || (leg.LegType == AccessLevel.Level7) || (leg.LegType == AccessLevel.Level8))
                                {
                                    // Fixed legs are laid out from the running clock with their
                                    // CalculateTime duration, and only their first two evaluation
                                    // points are rewritten.
                                    leg.Waypoint1.Time = time;
                                    leg.EvaluationPoints[0].Time = time;
                                    leg.EvaluationPoints[0].TimeElapsed = totalTime;

                                    var densepoints = leg.CalculateTime();
                                    time = time.AddSeconds(densepoints);
                                    leg.Waypoint2.Time = time;
                                    leg.EvaluationPoints[1].Time = time;
                                    totalTime += densepoints;
                                    leg.EvaluationPoints[1].TimeElapsed = totalTime;
                                }
                                else
                                {
                                    // The first pass stores each point's scaled offset from the
                                    // leg start before any time is rewritten. The second pass
                                    // overwrites point 0's time, which the first pass reads, so
                                    // the two passes cannot be merged or reordered.
                                    for (var i = 1; i < leg.EvaluationPoints.Count; i++)
                                    {
                                        var delta = leg.EvaluationPoints[i].Time - leg.EvaluationPoints[0].Time;
                                        leg.EvaluationPoints[i].LocalTimeElapsed = stretchFactor * delta.TotalSeconds;
                                    }
                                    leg.Waypoint1.Time = time;
                                    leg.EvaluationPoints[0].Time = time;
                                    leg.EvaluationPoints[0].TimeElapsed = totalTime;
                                    // Consecutive scaled offsets advance the running clock and the
                                    // route total; offsets of 0, 1142.9 and 2285.7 s advance the
                                    // clock by 1142.9 s twice.
                                    for (var i = 1; i < leg.EvaluationPoints.Count; i++)
                                    {
                                        var delta = leg.EvaluationPoints[i].LocalTimeElapsed - leg.EvaluationPoints[i - 1].LocalTimeElapsed;
                                        time = time.AddSeconds(delta);
                                        leg.EvaluationPoints[i].Time = time;
                                        totalTime += delta;
                                        leg.EvaluationPoints[i].TimeElapsed = totalTime;
                                    }
                                    leg.Waypoint2.Time = time;
                                }
                            }

                            // Correct rounding errors
                            if (Math.Abs(targetElapsedTime - totalTime) < 1)
                            {
                                // A total within 1 s of the target is snapped to the exact target
                                // arrival, both on the route and on the final point; otherwise the
                                // stretched total and clock are kept.
                                ObtainedElapsedTime = targetElapsedTime;
                                timeArrival = targetTimeArrival;
                                Legs.Last().Waypoint2.Time = targetTimeArrival;
                                Legs.Last().EvaluationPoints.Last().Time = targetTimeArrival;
                                Legs.Last().EvaluationPoints.Last().TimeElapsed = targetElapsedTime;
                            }
                            else
                            {
                                ObtainedElapsedTime = totalTime;
                                timeArrival = time;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Evaluate the average over ground speed given a certain power setting 
        /// </summary>
        /// <param name="power">    Power setting to use </param>
        /// <returns>               Average over ground speed </returns>
        public double AverageSpeedForPower(double power)
        {
            // Serves as the solver function for the constant-power average-speed search. The local
            // length and totalTime leave the route's fields untouched. With no legs or zero time,
            // the division yields NaN or infinity instead of throwing.
            SyncWithRoot();
            var time = timeDeparture;
            var length = 0.0;
            var totalTime = 0.0;
            foreach (var leg in Legs)
            {
                time = leg.ComputeArrivalTime(time, totalTime, power, ViewMode.Ordered);
                var delta = time - timeDeparture;
                totalTime = delta.TotalSeconds;
                var numberOfPoints = leg.EvaluationPoints.Count - 1;
                length += leg.EvaluationPoints[numberOfPoints].Distance;
            }
            return length / totalTime;
        }

        /// <summary>
        /// Evaluate the total time over the route given a fuel consumption derivative 
        /// </summary>
        /// <param name="fcd">      Fuel consumption derivative to use </param>
        /// <returns>               The total time (in seconds) over the route </returns>
        public double ElapsedTimeForFcd(double fcd)
        {
            // The fixed-ETA optimal-speed search probes this function, and Cached mode carries the
            // derivative level to each leg.
            SyncWithRoot();
            var time = timeDeparture;
            var totalTime = 0.0;
            foreach (var leg in Legs)
            {
                time = leg.ComputeArrivalTime(time, totalTime, fcd, ViewMode.Cached);
                totalTime = (time - timeDeparture).TotalSeconds;
            }
            return totalTime;
        }

        /// <summary>
        /// Evaluate the average over ground speed given a fuel consumption derivative 
        /// </summary>
        /// <param name="fcd">      Fuel consumption derivative to use </param>
        /// <returns>               Average over ground speed </returns>
        public double AverageSpeedForFcd(double fcd)
        {
            // Same walk as ElapsedTimeForFcd, but returns distance over time; the average-speed
            // optimal-speed search uses it.
            SyncWithRoot();
            var time = timeDeparture;
            var totalTime = 0.0;
            var length = 0.0;
            foreach (var leg in Legs)
            {
                time = leg.ComputeArrivalTime(time, totalTime, fcd, ViewMode.Cached);
                totalTime = (time - timeDeparture).TotalSeconds;
                var numberOfPoints = leg.EvaluationPoints.Count - 1;
                length += leg.EvaluationPoints[numberOfPoints].Distance;
            }
            return length / totalTime;
        }

        /// <summary>
        /// Get the route length, evaluating the route first if needed 
        /// </summary>
        /// <returns>           The route length (in meters) </returns>
        public double GetRouteLength()
        {
            // The route is evaluated again when the state is anything but Valid. After a failed
            // evaluation the field holds whatever that attempt accumulated, and exceptions from
            // PerformEvaluation propagate.
            if (EvaluationState != PeriodCode.Valid)
                PerformEvaluation();
            return length;
        }

        /// <summary>
        /// Re-evaluate the points of all the Legs 
        /// </summary>
        private void BuildLinks()
        {
            // Each leg rebuilds its own evaluation points through EvaluatePoints, in list order.
            Legs.ForEach(leg => leg.EvaluatePoints());
        }

        /// <summary>
        /// Safety margin on top of the draught to do route evaluations
        /// </summary>
        public double GetRequiredDepth()
        {

            // The required depth is the draught plus the under-keel clearance, e.g. 5 + 1.5 = 6.5
            // with the default draught.
            return draught + routeSettings.MinimumUnderKeelClearance;
        }

        /// <summary>
        /// Depth check for legs
        /// </summary>
        /// <param name="leg">Leg</param>
        /// <returns>Is water depth sufficient on given leg</returns>
        private bool DepthLegCheck(Leg leg)
        {
            // The leg itself decides, through IsDepthAboveMinimum, whether it meets the required
            // depth.
            return leg.IsDepthAboveMinimum(GetRequiredDepth());
        }

        /// <summary>
        /// Check if water is sufficient on whole route
        /// </summary>
        /// <returns>True if water depth is sufficient on all checked legs</returns>
        private bool IsDepthSufficiantForRoute()
        {
            // When checking is switched off, every route passes. Level6, Level7 and Level8 legs
            // are never checked, and a route with no other legs passes because All is true for an
            // empty sequence.
            if (routeSettings.CheckUnderKeelClearance)
            {
                return Legs.Where(leg => leg.LegType != AccessLevel.Level6 && leg.LegType != AccessLevel.Level7 && leg.LegType != AccessLevel.Level8).All(DepthLegCheck);
            }
            return true;
        }

        /// <summary>
        /// Determine actual elapsed time over this route in seconds 
        /// </summary>
        /// <returns>           Actual time on this route (s) </returns>
        public double GetLegElapsedTime()
        {
            // Same lazy rule as GetRouteLength, returning the obtained duration in seconds.
            if (EvaluationState != PeriodCode.Valid)
                PerformEvaluation();
            return ObtainedElapsedTime;
        }

        /// <summary>
        /// Get the actual fuel consumption of the Route in MT 
        /// </summary>
        public double GetLegFuelConsumption()
        {
            // Same lazy rule, returning the fuel summed by the last evaluation.
            if (EvaluationState != PeriodCode.Valid)
                PerformEvaluation();
            return fuelConsumption;
        }

        /// <summary>
        /// Get the actual value on the goal functional of the Route in MT or seconds 
        /// </summary>
        /// <exception cref="RouteCalculatorException"> Unknown optimization option </exception>
        public double GetOptimizationObjective()
        {
            // Positive infinity marks an invalid route, so it compares worse than any finite
            // objective. The time-based types return seconds and all the others return fuel.
            var result = double.PositiveInfinity;
            if (EvaluationState != PeriodCode.Valid)
                PerformEvaluation();

            // An invalid route skips the switch and returns the infinity set above, even for an
            // unknown optimization type.
            if (IsValid)
            {
                switch (optimizerSettings.OptimizationType)
                {
                    case OptimizationTypes.StandardMinEnrouteTime:
                    case OptimizationTypes.ExtendedMinEnrouteTime:
                    case OptimizationTypes.StandardMaxEnrouteTime:
                    case OptimizationTypes.ExtendedMaxEnrouteTime:
                        result = ObtainedElapsedTime;
                        break;
                    case OptimizationTypes.StandardFixedETA:
                    case OptimizationTypes.StandardFixedSpeed:
                    case OptimizationTypes.ExtendedFixedETA:
                    case OptimizationTypes.ExtendedFixedETAOptimalSpeed:
                    case OptimizationTypes.ExtendedFixedAverageSpeedConstPower:
                    case OptimizationTypes.ExtendedFixedAverageSpeedOptimalSpeed:
                    case OptimizationTypes.ExtendedFixedETAConstRPM:
                    case OptimizationTypes.ExtendedFixedETAConstSpeed:
                    case OptimizationTypes.ExtendedFixedETAConstLoad:
                    case OptimizationTypes.ExtendedConstantCalmSeaSpeed:
                    case OptimizationTypes.ExtendedConstantRPM:
                    case OptimizationTypes.ExtendedConstantPower:
                    case OptimizationTypes.ExtendedConstantLoad:
                    case OptimizationTypes.ExtendedFixedETADualPower:
                        result = fuelConsumption;
                        break;
                    default:
                        if (debuggerSettings.ExtendedExceptionInfo)
                            throw new
                                RouteCalculatorException($"Optimization Option is Invalid!{Environment.NewLine}" +
                                                         $"{Environment.NewLine}" +
                                                         $"{Environment.NewLine}" +
                                                         $"{optimizerSettings.OptimizationType}");
                        else
                            throw new RouteCalculatorException("RouteCalculator.Evaluate() - Cannot trace any dispatch type evaluation to " + "Match given Optimization Option");
                }
            }
            return result;
        }

        /// <summary>
        /// Get a table of evaluation points with one entry per leg (or per control point segment) and a final entry 
        /// </summary>
        /// <param name="doReset">  Should the Legs be re-evaluated first </param>
        public List<EvaluationPoint> GetEvaluationPoints(bool doReset)
        {
            // At least one leg is required: the final row comes from Legs.Last(), which throws
            // InvalidOperationException on an empty list. Rows follow leg order and end with an
            // end-of-route row.
            if (doReset)
                BuildLinks();

            double consumedFuel = 0.0;
            var retVal = new List<EvaluationPoint>();
            // GetTotalDistance(false) supplies the denominator for each row's RelativeDistance.
            var totalDistance = GetTotalDistance(false);

            if (optimizerSettings.SplitIntoLegsAtControlPoints)
            {
                foreach (var leg in Legs)
                {
                    // Level3 and Level4 legs with control points contribute one row per
                    // control-point segment, ControlPoints.Count + 1 rows because the loop bound
                    // is inclusive; every other leg contributes a single aggregated row.
                    if ((leg.LegType == AccessLevel.Level3 || leg.LegType == AccessLevel.Level4) && leg.ControlPoints.Count > 0)
                    {
                        for (int i = 0; i <= leg.ControlPoints.Count; ++i)
                        {
                            retVal.Add(CreateControlPointSegment(leg, i, totalDistance, ref consumedFuel));
                        }
                        continue;
                    }
                    retVal.Add(CreateLegBoundaryPoint(leg, 0, totalDistance, ref consumedFuel));
                }
                retVal.Add(CreateLegBoundaryPoint(Legs.Last(), 1, totalDistance, ref consumedFuel));
            }
            else
            {
                // AddRange enumerates the Select, so the rows are built in leg order and
                // consumedFuel accumulates through the ref argument.
                retVal.AddRange(Legs.Select(leg => CreateLegBoundaryPoint(leg, 0, totalDistance, ref consumedFuel)));
                retVal.Add(CreateLegBoundaryPoint(Legs.Last(), 1, totalDistance, ref consumedFuel));
            }
            // Accumulated fuel is rebuilt from each row's SegmentFuelConsumption: segments of 2.0
            // and 3.5 give 0, 2.0 and 5.5. The final row's NaN segment value is never read, and
            // its accumulated value becomes the route total.
            retVal[0].AccumulatedFuelConsumption = 0;
            for (int i = 0; i < retVal.Count - 1; i++)
            {
                retVal[i + 1].AccumulatedFuelConsumption = retVal[i].AccumulatedFuelConsumption + retVal[i].SegmentFuelConsumption;
            }
            return retVal;
        }

        /// <summary>
        /// Get a table of evaluation points with one aggregated entry per leg and a final entry 
        /// </summary>
        /// <param name="doReset">  Should the Legs be re-evaluated first </param>
        public List<EvaluationPoint> GetEvaluationPointsByLeg(bool doReset)
        {
            // Unlike GetEvaluationPoints, a leg without points makes this return an empty table
            // instead of an error.
            if (doReset)
                BuildLinks();

            double length = 0;
            // Start by calculating the total length of all legs
            foreach (var leg in Legs)
            {
                if (leg.EvaluationPoints.Count == 0)
                    return new List<EvaluationPoint>();

                // The sum of the leg lengths serves as the denominator for RelativeDistance.
                length += leg.EvaluationPoints.Last().Distance;
            }
            var pTable = new List<EvaluationPoint>();

            var consumed = 0.0;

            foreach (var leg in Legs)
            {
                var numberOfPointsInLeg = leg.EvaluationPoints.Count;
                // Each row starts as a copy of the leg's first point and is then overwritten with
                // leg-level totals and averages.
                var xpoint0 = leg.EvaluationPoints[0].CreateCopy();
                xpoint0.LegType = leg.LegType;
                // The leg's last accumulated fuel is that leg's own consumption; e.g. 3.2 added to
                // the 10.0 consumed so far gives an accumulated 13.2.
                xpoint0.SegmentFuelConsumption = leg.EvaluationPoints[numberOfPointsInLeg - 1].AccumulatedFuelConsumption;
                consumed += xpoint0.SegmentFuelConsumption;
                xpoint0.AccumulatedFuelConsumption = consumed;
                xpoint0.Distance = leg.EvaluationPoints[numberOfPointsInLeg - 1].Distance;
                xpoint0.RelativeDistance = xpoint0.Distance / length;
                xpoint0.RelativeSegmentDistance = 1;
                var timeOfLeg = 0.0;
                var speedOfLeg = 0.0;
                var powerOfLeg = 0.0;
                var loadOfLeg = 0.0;
                var rpmOfLeg = 0.0;
                var fuelConsumptionOfLeg = 0.0;
                var fuelConsumptionDerivativeOfLeg = 0.0;

                // Accumulate integrals of leg time properties
                for (var i = 0; i < numberOfPointsInLeg - 1; i++)
                {
                    // These are trapezoidal time integrals over the intervals whose starting
                    // point's PropulsionState is Option1; other intervals are left out of both the
                    // sums and the time. For example, 600 s between powers of 4000 and 5000 adds
                    // 2700000 to the power integral, and that leg averages 4500.
                    if (leg.EvaluationPoints[i].PropulsionState == SeaSeverity.Option1)
                    {
                        var deltaTime = leg.EvaluationPoints[i + 1].TimeElapsed - leg.EvaluationPoints[i].TimeElapsed;
                        timeOfLeg += deltaTime;
                        speedOfLeg += deltaTime * (leg.EvaluationPoints[i].AverageSpeed + leg.EvaluationPoints[i + 1].AverageSpeed) / 2.0;
                        powerOfLeg += deltaTime * (leg.EvaluationPoints[i].Power + leg.EvaluationPoints[i + 1].Power) / 2.0;
                        loadOfLeg += deltaTime * (leg.EvaluationPoints[i].Load + leg.EvaluationPoints[i + 1].Load) / 2.0;
                        rpmOfLeg += deltaTime * (leg.EvaluationPoints[i].RPM + leg.EvaluationPoints[i + 1].RPM) / 2.0;
                        fuelConsumptionOfLeg += deltaTime * (leg.EvaluationPoints[i].FuelConsumptionPerSecond + leg.EvaluationPoints[i + 1].FuelConsumptionPerSecond) / 2.0;
                        fuelConsumptionDerivativeOfLeg += deltaTime * (leg.EvaluationPoints[i].FuelConsumptionDerivative + leg.EvaluationPoints[i + 1].FuelConsumptionDerivative) / 2.0;
                    }
                }

                // A leg counts as truncated if any of its points except the last was truncated.
                xpoint0.IsMaxPowerTruncated = false;
                xpoint0.IsVoluntarySpeedTruncated = false;
                for (var i = 0; i < numberOfPointsInLeg - 1; i++)
                {
                    if (leg.EvaluationPoints[i].IsMaxPowerTruncated)
                    {
                        xpoint0.IsMaxPowerTruncated = true;
                    }
                    if (leg.EvaluationPoints[i].IsVoluntarySpeedTruncated)
                    {
                        xpoint0.IsVoluntarySpeedTruncated = true;
                    }
                }


                // NaN depths are skipped; the leg keeps the smallest known depth, or NaN when no
                // depth is known.
                var minDepth = double.NaN;
                // Each weather component is tracked separately, so the result may combine wind
                // from one point with waves from another. A component is replaced only by a
                // strictly larger value, through that component's Clone.
                var maxWeather = new WeatherSnapshot();
                for (var i = 0; i < numberOfPointsInLeg; i++)
                {
                    var localWaterDepth = leg.EvaluationPoints[i].WaterDepth;
                    if (!double.IsNaN(localWaterDepth))
                    {
                        if (double.IsNaN(minDepth) || localWaterDepth < minDepth)
                        {
                            minDepth = localWaterDepth;
                        }
                    }

                    if (leg.EvaluationPoints[i].WeatherData != null)
                    {
                        var data = leg.EvaluationPoints[i].WeatherData;
                        if (data.WindData.MeanSpeed > maxWeather.WindData.MeanSpeed)
                        {
                            maxWeather.WindData = data.WindData.Clone() as WindData;
                        }

                        if (data.WaveData.Height > maxWeather.WaveData.Height)
                        {
                            maxWeather.WaveData = data.WaveData.Clone() as WaveParameters;
                        }

                        if (data.SwellData.Height > maxWeather.SwellData.Height)
                        {
                            maxWeather.SwellData = data.SwellData.Clone() as WaveParameters;
                        }

                        if (data.DominantWaveData.Height > maxWeather.DominantWaveData.Height)
                        {
                            maxWeather.DominantWaveData = data.DominantWaveData.Clone() as WaveParameters;
                        }

                        if (data.CurrentData.Speed > maxWeather.CurrentData.Speed)
                        {
                            maxWeather.CurrentData = data.CurrentData.Clone() as CurrentData;
                        }
                    }
                }

                // Here TimeElapsed holds the leg's propelled time, not the time since departure.
                xpoint0.TimeElapsed = timeOfLeg;
                // With zero propelled time this is 0/0, which yields NaN.
                xpoint0.AverageSpeed = speedOfLeg / timeOfLeg;

                // Navigation leg types are included with speed, but they do not have any power, load or RPM attached with them

                if ((timeOfLeg <= 0) || (leg.LegType == AccessLevel.Level6 || leg.LegType == AccessLevel.Level7 || leg.LegType == AccessLevel.Level8))
                {
                    // In this branch FuelConsumptionPerSecond keeps the value copied from the
                    // leg's first point.
                    xpoint0.Position.Heading = double.NaN;
                    xpoint0.Power = double.NaN;
                    xpoint0.Load = double.NaN;
                    xpoint0.RPM = double.NaN;
                    xpoint0.FuelConsumptionDerivative = double.NaN;
                }
                else
                {
                    xpoint0.Power = powerOfLeg / timeOfLeg;
                    xpoint0.Load = loadOfLeg / timeOfLeg;
                    xpoint0.RPM = rpmOfLeg / timeOfLeg;
                    xpoint0.FuelConsumptionPerSecond = fuelConsumptionOfLeg / timeOfLeg;
                    xpoint0.FuelConsumptionDerivative = fuelConsumptionDerivativeOfLeg / timeOfLeg;
                }
                xpoint0.WeatherData = maxWeather;
                xpoint0.WaterDepth = minDepth; // take minimum depth for leg
                pTable.Add(xpoint0);
            }
            // Now create the last entry in one fell swoop
            var lastLeg = Legs.Last();
            // The closing row copies the last point of the last leg, with every rate and fuel
            // field set to NaN and RelativeDistance fixed at 1.
            var numberOfPoints = lastLeg.EvaluationPoints.Count;
            var xPoint1 = lastLeg.EvaluationPoints[numberOfPoints - 1].CreateCopy();
            xPoint1.LegType = lastLeg.LegType;
            xPoint1.Distance = lastLeg.EvaluationPoints[numberOfPoints - 1].Distance;
            xPoint1.RelativeDistance = 1.0;
            xPoint1.RelativeSegmentDistance = 1.0;
            xPoint1.Position.Heading = double.NaN;
            xPoint1.InstantaneousSpeed = double.NaN;
            xPoint1.AverageSpeed = double.NaN;
            xPoint1.Power = double.NaN;
            xPoint1.Load = double.NaN;
            xPoint1.RPM = double.NaN;
            xPoint1.SegmentFuelConsumption = double.NaN;
            xPoint1.AccumulatedFuelConsumption = double.NaN;
            xPoint1.FuelConsumptionPerSecond = double.NaN;
            xPoint1.FuelConsumptionDerivative = double.NaN;
            xPoint1.WeatherData = null;
            xPoint1.WaterDepth = double.NaN;

            pTable.Add(xPoint1);
            // Accumulated fuel is rebuilt from the per-leg segment values, as in
            // GetEvaluationPoints.
            pTable[0].AccumulatedFuelConsumption = 0;
            for (var i = 0; i < pTable.Count - 1; i++)
            {
                pTable[i + 1].AccumulatedFuelConsumption = pTable[i].AccumulatedFuelConsumption + pTable[i].SegmentFuelConsumption;
            }

            return pTable;
        }

        /// <summary>
        /// Get a table of all evaluation points of all legs with times relative to the leg and the route start 
        /// </summary>
        /// <param name="doReset">  Should the Legs be re-evaluated first </param>
        public List<EvaluationPoint> GetEvaluationPointsByTime(bool doReset)
        {
            // Produces one row per interval between consecutive points of each leg, plus a closing
            // row; a leg without points again yields an empty table.
            if (doReset)
                BuildLinks();

            double length = 0;
            // Start by calculating the total length of all legs
            foreach (var leg in Legs)
            {
                if (leg.EvaluationPoints.Count == 0)
                    return new List<EvaluationPoint>();

                length += leg.EvaluationPoints.Last().Distance;
            }
            var pTable = new List<EvaluationPoint>();
            double startDistance = 0;
            double consumed = 0.0;
            foreach (var leg in Legs)
            {
                var numberOfPointsInLeg = leg.EvaluationPoints.Count;

                // Local times are measured from the time of the leg's first point.
                var timeStart = leg.EvaluationPoints[0].Time;
                for (var i = 0; i < numberOfPointsInLeg - 1; i++)
                {
                    // Each row copies the interval's start point but takes its times and distances
                    // from the interval's end point.
                    var xpEnd = leg.EvaluationPoints[i].CreateCopy();
                    xpEnd.LegType = leg.LegType;

                    // Navigation leg types do not have any power, load or RPM attached with them
                    if (leg.LegType == AccessLevel.Level6 || leg.LegType == AccessLevel.Level7 || leg.LegType == AccessLevel.Level8)
                    {
                        xpEnd.Position.Heading = double.NaN;
                        xpEnd.Power = double.NaN;
                        xpEnd.Load = double.NaN;
                        xpEnd.RPM = double.NaN;
                        xpEnd.FuelConsumptionDerivative = double.NaN;
                    }
                    // LocalTimeElapsed counts from the leg start and TimeElapsed from departure;
                    // both refer to the end of the interval.
                    xpEnd.LocalTimeElapsed = leg.EvaluationPoints[i + 1].Time.Subtract(timeStart).TotalSeconds;
                    xpEnd.TimeElapsed = leg.EvaluationPoints[i + 1].Time.Subtract(timeDeparture).TotalSeconds;
                    xpEnd.SegmentDistance = leg.EvaluationPoints[i + 1].Distance - leg.EvaluationPoints[i].Distance;
                    // startDistance turns leg-relative distances into route distances: in a second
                    // leg starting at 40000, a point at 1500 becomes 41500.
                    xpEnd.Distance = startDistance + leg.EvaluationPoints[i + 1].Distance;
                    xpEnd.RelativeDistance = xpEnd.Distance / length;
                    xpEnd.RelativeSegmentDistance = xpEnd.SegmentDistance / length;
                    pTable.Add(xpEnd);
                    // After a leg's last interval, its length is added to the offset used for the
                    // next leg.
                    if (i == numberOfPointsInLeg - 2)
                    {
                        startDistance += leg.EvaluationPoints[i + 1].Distance;
                        consumed += leg.EvaluationPoints[i + 1].AccumulatedFuelConsumption;
                    }
                }
            }
            // Now create the last entry in one fell swoop
            var lastLeg = Legs.Last();
            // The closing row keeps position and times but sets every distance, rate and fuel
            // field to NaN.
            var lastEvaluationPoint = lastLeg.EvaluationPoints.Last().CreateCopy();
            lastEvaluationPoint.LegType = lastLeg.LegType;
            lastEvaluationPoint.LocalTimeElapsed = double.NaN;
            lastEvaluationPoint.TimeElapsed = double.NaN;
            lastEvaluationPoint.Position.Heading = double.NaN;
            lastEvaluationPoint.SegmentDistance = double.NaN;
            lastEvaluationPoint.Distance = double.NaN;
            lastEvaluationPoint.RelativeDistance = double.NaN;
            lastEvaluationPoint.RelativeSegmentDistance = double.NaN;
            lastEvaluationPoint.InstantaneousSpeed = double.NaN;
            lastEvaluationPoint.AverageSpeed = double.NaN;
            lastEvaluationPoint.Power = double.NaN;
            lastEvaluationPoint.Load = double.NaN;
            lastEvaluationPoint.RPM = double.NaN;
            lastEvaluationPoint.SegmentFuelConsumption = double.NaN;
            lastEvaluationPoint.AccumulatedFuelConsumption = double.NaN;
            lastEvaluationPoint.FuelConsumptionPerSecond = double.NaN;
            lastEvaluationPoint.FuelConsumptionDerivative = double.NaN;

            pTable.Add(lastEvaluationPoint);
            // Accumulated fuel is rebuilt from the SegmentFuelConsumption values copied from the
            // points.
            pTable[0].AccumulatedFuelConsumption = 0;
            for (var i = 0; i < pTable.Count - 1; i++)
            {
                pTable[i + 1].AccumulatedFuelConsumption = pTable[i].AccumulatedFuelConsumption + pTable[i].SegmentFuelConsumption;
            }

            return pTable;
        }

        /// <summary>
        /// Construct a data point from the start (0) or the end (1) of a Leg 
        /// </summary>
        /// <param name="leg">                      Leg </param>
        /// <param name="nth">                      0 for the start of the Leg, 1 for its end </param>
        /// <param name="totalDistance">            Total distance of the route </param>
        /// <param name="accumulatedFuelOnMajorLeg">Fuel accumulated so far </param>
        public static EvaluationPoint CreateLegBoundaryPoint(Leg leg, int nth, double totalDistance, ref double accumulatedFuelOnMajorLeg)
        {
            // Returns null when the leg has no points or nth is neither 0 nor 1. An nth of 0 gives
            // the leg's aggregated row and adds its fuel to the running total passed by reference;
            // an nth of 1 gives the leg's end point with NaN rates and leaves the running total
            // untouched.
            EvaluationPoint evalp;
            if ((leg.EvaluationPoints.Count > 0) && ((nth == 0) || (nth == 1)))
            {
                if (nth == 0)
                {
                    var numberOfEvaluationPoints = leg.EvaluationPoints.Count;
                    evalp = leg.EvaluationPoints[0].CreateCopy();
                    evalp.LegType = leg.LegType;
                    // The leg's fuel is the accumulated value at its last point, and it is added
                    // to the caller's running total.
                    evalp.SegmentFuelConsumption = leg.EvaluationPoints[numberOfEvaluationPoints - 1].AccumulatedFuelConsumption;
                    accumulatedFuelOnMajorLeg = accumulatedFuelOnMajorLeg + evalp.SegmentFuelConsumption;
                    evalp.AccumulatedFuelConsumption = accumulatedFuelOnMajorLeg;
                    evalp.Distance = leg.EvaluationPoints[numberOfEvaluationPoints - 1].Distance;
                    // The relative distance is the leg length over the route total; e.g. 12000 /
                    // 20000 = 0.6. A total of 0 gives NaN or infinity.
                    evalp.RelativeDistance = evalp.Distance / totalDistance;
                    evalp.RelativeSegmentDistance = 1;
                    double timeOfLeg = 0.0;
                    double speedOfLeg = 0.0;
                    double powerOfLeg = 0.0;
                    double loadOfLeg = 0.0;
                    double rpmOfLeg = 0.0;
                    double fuelConsumptionOfLeg = 0.0;
                    double fuelConsumptionDerivativeOfLeg = 0.0;

                    //Accumulate integrals of leg time properties
                    for (var i = 0; i < numberOfEvaluationPoints - 1; i++)
                    {
                        if (leg.EvaluationPoints[i].PropulsionState == SeaSeverity.Option1)
                        {
                            // The same trapezoidal integration as GetEvaluationPointsByLeg,
                            // restricted to intervals that start in the Option1 propulsion state.
                            var delta = leg.EvaluationPoints[i + 1].TimeElapsed - leg.EvaluationPoints[i].TimeElapsed;
                            timeOfLeg += delta;
                            speedOfLeg += delta * (leg.EvaluationPoints[i].AverageSpeed + leg.EvaluationPoints[i + 1].AverageSpeed) / 2.0;
                            powerOfLeg += delta * (leg.EvaluationPoints[i].Power + leg.EvaluationPoints[i + 1].Power) / 2.0;
                            loadOfLeg += delta * (leg.EvaluationPoints[i].Load + leg.EvaluationPoints[i + 1].Load) / 2.0;
                            rpmOfLeg += delta * (leg.EvaluationPoints[i].RPM + leg.EvaluationPoints[i + 1].RPM) / 2.0;
                            fuelConsumptionOfLeg += delta * (leg.EvaluationPoints[i].FuelConsumptionPerSecond + leg.EvaluationPoints[i + 1].FuelConsumptionPerSecond) / 2.0;
                            fuelConsumptionDerivativeOfLeg += delta * (leg.EvaluationPoints[i].FuelConsumptionDerivative + leg.EvaluationPoints[i + 1].FuelConsumptionDerivative) / 2.0;
                        }
                    }
                    evalp.IsMaxPowerTruncated = false;
                    evalp.IsVoluntarySpeedTruncated = false;
                    for (var i = 0; i < numberOfEvaluationPoints - 1; i++)
                    {
                        if (leg.EvaluationPoints[i].IsMaxPowerTruncated)
                        {
                            evalp.IsMaxPowerTruncated = true;
                        }
                        if (leg.EvaluationPoints[i].IsVoluntarySpeedTruncated)
                        {
                            evalp.IsVoluntarySpeedTruncated = true;
                        }
                    }
                    var minDepth = double.NaN;
                    var maxWeather = new WeatherSnapshot();
                    for (var i = 0; i < numberOfEvaluationPoints; i++)
                    {
                        var localWaterDepth = leg.EvaluationPoints[i].WaterDepth;
                        if (!double.IsNaN(localWaterDepth))
                        {
                            if (double.IsNaN(minDepth))
                            {
                                minDepth = localWaterDepth;
                            }
                            else if (localWaterDepth < minDepth)
                            {
                                minDepth = localWaterDepth;
                            }
                        }

                        if (leg.EvaluationPoints[i].WeatherData != null)
                        {
                            var data = leg.EvaluationPoints[i].WeatherData;
                            // The null-conditional makes this comparison false when the snapshot's
                            // wind is null, so wind is then never copied; the other components are
                            // dereferenced directly.
                            if (data.WindData.MeanSpeed > maxWeather.WindData?.MeanSpeed)
                            {
                                maxWeather.WindData = data.WindData.Clone() as WindData;
                            }

                            if (data.WaveData.Height > maxWeather.WaveData.Height)
                            {
                                maxWeather.WaveData = data.WaveData.Clone() as WaveParameters;
                            }

                            if (data.SwellData.Height > maxWeather.SwellData.Height)
                            {
                                maxWeather.SwellData = data.SwellData.Clone() as WaveParameters;
                            }

                            if (data.DominantWaveData.Height > maxWeather.DominantWaveData.Height)
                            {
                                maxWeather.DominantWaveData = data.DominantWaveData.Clone() as WaveParameters;
                            }

                            if (data.CurrentData.Speed > maxWeather.CurrentData.Speed)
                            {
                                maxWeather.CurrentData = data.CurrentData.Clone() as CurrentData;
                            }
                        }
                    }
                    // As in the by-leg table, TimeElapsed holds the propelled time, and the
                    // average speed is NaN when that time is zero.
                    evalp.TimeElapsed = timeOfLeg;
                    evalp.AverageSpeed = speedOfLeg / timeOfLeg;
                    //Navigation leg types are included with speed, but they do not have any power, load or RPM attached with them

                    if ((timeOfLeg <= 0) || (leg.LegType == AccessLevel.Level6 || leg.LegType == AccessLevel.Level7 || leg.LegType == AccessLevel.Level8))
                    {
                        evalp.Position.Heading = double.NaN;
                        evalp.Power = double.NaN;
                        evalp.Load = double.NaN;
                        evalp.RPM = double.NaN;
                        evalp.FuelConsumptionDerivative = double.NaN;
                    }
                    else
                    {
                        evalp.Power = powerOfLeg / timeOfLeg;
                        evalp.Load = loadOfLeg / timeOfLeg;
                        evalp.RPM = rpmOfLeg / timeOfLeg;
                        evalp.FuelConsumptionPerSecond = fuelConsumptionOfLeg / timeOfLeg;
                        evalp.FuelConsumptionDerivative = fuelConsumptionDerivativeOfLeg / timeOfLeg;
                    }

                    evalp.WeatherData = maxWeather;
                    evalp.WaterDepth = minDepth; //take minimum depth for leg
                }
                else
                {
                    var numberOfEvaluationPoints = leg.EvaluationPoints.Count;
                    // The end-of-leg row copies the last point and clears every rate, fuel,
                    // weather and depth field.
                    evalp = leg.EvaluationPoints[numberOfEvaluationPoints - 1].CreateCopy();
                    evalp.LegType = leg.LegType;
                    evalp.Distance = leg.EvaluationPoints[numberOfEvaluationPoints - 1].Distance;
                    evalp.RelativeDistance = 1.0;
                    evalp.RelativeSegmentDistance = 1.0;
                    evalp.Position.Heading = double.NaN;
                    evalp.InstantaneousSpeed = double.NaN;
                    evalp.AverageSpeed = double.NaN;
                    evalp.Power = double.NaN;
                    evalp.Load = double.NaN;
                    evalp.RPM = double.NaN;
                    evalp.SegmentFuelConsumption = double.NaN;
                    evalp.AccumulatedFuelConsumption = double.NaN;
                    evalp.FuelConsumptionPerSecond = double.NaN;
                    evalp.FuelConsumptionDerivative = double.NaN;
                    evalp.WeatherData = null;
                    evalp.WaterDepth = double.NaN;
                }
            }
            else
            {
                evalp = null;
            }
            return evalp;
        }

        /// <summary>
        /// Construct a data point for the nth control point segment of an optimized Leg 
        /// </summary>
        /// <param name="leg">                      Leg </param>
        /// <param name="nth">                      Index of the control point segment </param>
        /// <param name="totalDistance">            Total distance of the route </param>
        /// <param name="accumulatedFuelOnMajorLeg">Fuel accumulated so far </param>
        public static EvaluationPoint CreateControlPointSegment(Leg leg, int nth, double totalDistance, ref double accumulatedFuelOnMajorLeg)
        {
            // For a Level3 or Level4 leg with an out-of-range nth, this blank point is returned;
            // other leg types return null.
            var evalp = new EvaluationPoint();
            if (leg.LegType == AccessLevel.Level3 || leg.LegType == AccessLevel.Level4)
            {
                // Segment boundaries are index 0 plus every point whose Type is
                // PackageState.Downloaded. For 11 points with marks at 4 and 7, the list is [0, 4,
                // 7], giving segments 0–4, 4–7 and 7–10.
                var controlPointIndices = new List<int> { 0 };
                int j = 0;
                while (j < leg.EvaluationPoints.Count)
                {
                    if (leg.EvaluationPoints[j].Type == PackageState.Downloaded)
                    {
                        controlPointIndices.Add(j);
                    }
                    j++;
                }

                if (controlPointIndices.Count > 0 && (nth >= 0) && (nth < controlPointIndices.Count))
                {
                    int startIndex;
                    int endIndex;
                    // The last segment runs to the leg's final point instead of to another marked
                    // point.
                    if (nth == controlPointIndices.Count - 1)
                    {
                        startIndex = controlPointIndices[nth];
                        endIndex = leg.EvaluationPoints.Count - 1;
                    }
                    else
                    {
                        startIndex = controlPointIndices[nth];
                        endIndex = controlPointIndices[nth + 1];
                    }

                    evalp = leg.EvaluationPoints[startIndex].CreateCopy();
                    evalp.LegType = leg.LegType;
                    // The first segment's fuel is the accumulated value at its end; later segments
                    // subtract the value at their start, e.g. 2.0 − 1.2 = 0.8.
                    evalp.SegmentFuelConsumption = (nth == 0)
                        ? leg.EvaluationPoints[endIndex].AccumulatedFuelConsumption
                        : leg.EvaluationPoints[endIndex].AccumulatedFuelConsumption -
                          leg.EvaluationPoints[startIndex].AccumulatedFuelConsumption;
                    accumulatedFuelOnMajorLeg = accumulatedFuelOnMajorLeg + evalp.SegmentFuelConsumption;
                    evalp.AccumulatedFuelConsumption = accumulatedFuelOnMajorLeg;
                    // Distance is the leg-relative distance at the end of the segment, and
                    // RelativeDistance divides it by the route total.
                    evalp.Distance = leg.EvaluationPoints[endIndex].Distance;
                    evalp.RelativeDistance = evalp.Distance / totalDistance;
                    evalp.RelativeSegmentDistance = 1;
                    double timeOfLeg = 0.0;
                    double speedOfLeg = 0.0;
                    double powerOfLeg = 0.0;
                    double loadOfLeg = 0.0;
                    double rpmOfLeg = 0.0;
                    double fuelConsumptionOfLeg = 0.0;
                    double fuelConsumptionDerivativeOfLeg = 0.0;
                    int i;

                    //Accumulate integrals of leg time properties
                    for (i = startIndex; i < endIndex; i++)
                    {
                        // Only the intervals between the segment's start and end indices
                        // contribute, and each counts only if it starts in the Option1 propulsion
                        // state.
                        if (leg.EvaluationPoints[i].PropulsionState == SeaSeverity.Option1)
                        {
                            var delta = leg.EvaluationPoints[i + 1].TimeElapsed - leg.EvaluationPoints[i].TimeElapsed;
                            timeOfLeg += delta;
                            speedOfLeg += delta * (leg.EvaluationPoints[i].AverageSpeed + leg.EvaluationPoints[i + 1].AverageSpeed) / 2.0;
                            powerOfLeg += delta * (leg.EvaluationPoints[i].Power + leg.EvaluationPoints[i + 1].Power) / 2.0;
                            loadOfLeg += delta * (leg.EvaluationPoints[i].Load + leg.EvaluationPoints[i + 1].Load) / 2.0;
                            rpmOfLeg += delta * (leg.EvaluationPoints[i].RPM + leg.EvaluationPoints[i + 1].RPM) / 2.0;
                            fuelConsumptionOfLeg += delta * (leg.EvaluationPoints[i].FuelConsumptionPerSecond + leg.EvaluationPoints[i + 1].FuelConsumptionPerSecond) / 2.0;
                            fuelConsumptionDerivativeOfLeg += delta * (leg.EvaluationPoints[i].FuelConsumptionDerivative + leg.EvaluationPoints[i + 1].FuelConsumptionDerivative) / 2.0;
                        }
                    }

                    evalp.IsMaxPowerTruncated = false;
                    evalp.IsVoluntarySpeedTruncated = false;
                    for (i = startIndex; i < endIndex; i++)
                    {
                        if (leg.EvaluationPoints[i].IsMaxPowerTruncated)
                        {
                            evalp.IsMaxPowerTruncated = true;
                        }

                        if (leg.EvaluationPoints[i].IsVoluntarySpeedTruncated)
                        {
                            evalp.IsVoluntarySpeedTruncated = true;
                        }
                    }

                    var minDepth = double.NaN;
                    var maxWeather = new WeatherSnapshot();
                    // Depth and weather include the segment's end point, while the integrals and
                    // truncation flags stop before it.
                    for (i = startIndex; i <= endIndex; i++)
                    {
                        var localWaterDepth = leg.EvaluationPoints[i].WaterDepth;
                        if (!double.IsNaN(localWaterDepth))
                        {
                            if (double.IsNaN(minDepth))
                            {
                                minDepth = localWaterDepth;
                            }
                            else if (localWaterDepth < minDepth)
                            {
                                minDepth = localWaterDepth;
                            }
                        }

                        if (leg.EvaluationPoints[i].WeatherData != null)
                        {
                            var data = leg.EvaluationPoints[i].WeatherData;
                            if (data.WindData.MeanSpeed > maxWeather.WindData.MeanSpeed)
                            {
                                maxWeather.WindData = data.WindData.Clone() as WindData;
                            }

                            if (data.WaveData.Height > maxWeather.WaveData.Height)
                            {
                                maxWeather.WaveData = data.WaveData.Clone() as WaveParameters;
                            }

                            if (data.SwellData.Height > maxWeather.SwellData.Height)
                            {
                                maxWeather.SwellData = data.SwellData.Clone() as WaveParameters;
                            }

                            if (data.DominantWaveData.Height > maxWeather.DominantWaveData.Height)
                            {
                                maxWeather.DominantWaveData = data.DominantWaveData.Clone() as WaveParameters;
                            }

                            if (data.CurrentData.Speed > maxWeather.CurrentData.Speed)
                            {
                                maxWeather.CurrentData = data.CurrentData.Clone() as CurrentData;
                            }
                        }
                    }

                    evalp.TimeElapsed = timeOfLeg;
                    evalp.AverageSpeed = speedOfLeg / timeOfLeg;
                    //Navigation leg types are included with speed, but they do not have any power, load or RPM attached with them
                    if ((timeOfLeg <= 0) || (leg.LegType == AccessLevel.Level6 || leg.LegType == AccessLevel.Level7 || leg.LegType == AccessLevel.Level8))
                    {
                        evalp.Position.Heading = double.NaN;
                        evalp.Power = double.NaN;
                        evalp.Load = double.NaN;
                        evalp.RPM = double.NaN;
                        evalp.FuelConsumptionDerivative = double.NaN;
                    }
                    else
                    {
                        evalp.Power = powerOfLeg / timeOfLeg;
                        evalp.Load = loadOfLeg / timeOfLeg;
                        evalp.RPM = rpmOfLeg / timeOfLeg;
                        evalp.FuelConsumptionPerSecond = fuelConsumptionOfLeg / timeOfLeg;
                        evalp.FuelConsumptionDerivative = fuelConsumptionDerivativeOfLeg / timeOfLeg;
                    }

                    evalp.WeatherData = maxWeather;
                    evalp.WaterDepth = minDepth; //take minimum depth for leg
                }
            }
            else
            {
                evalp = null;
            }
            return evalp;
        }

        /// <summary>
        /// Clear the routes legs 
        /// </summary>
        public void ClearLegs()
        {
            Legs.Clear();
        }

        /// <summary>
        /// True when at least one leg is Level6, Level7 or Level8; false for a route with no legs.
        /// </summary>
        public bool HasOptimizedLegs()
        {
            return Legs.Any(l => l.LegType == AccessLevel.Level6 || l.LegType == AccessLevel.Level7 || l.LegType == AccessLevel.Level8);
        }

        /// <summary>
        /// True when every leg is one of those types, and also for a route with no legs, because
        /// All is true for an empty sequence.
        /// </summary>
        public bool AllLegsOptimized()
        {
            return Legs.All(l => l.LegType == AccessLevel.Level6 || l.LegType == AccessLevel.Level7 || l.LegType == AccessLevel.Level8);
        }

        /// <summary>
        /// Is this Route using a fixed ETA optimization method? 
        /// </summary>
        /// <returns>           True if the Route uses a fixed ETA optimization (standard fixed ETA or an extended ETA), false otherwise </returns>
        public bool IsFixedEtaMode()
        {
            // ExtendedFixedETADualPower is not in this list, so ValidateRoute's fixed-ETA checks
            // and StretchTimestampsToEta do not treat it as a fixed-ETA mode.
            return (optimizerSettings.OptimizationType == OptimizationTypes.StandardFixedETA ||
                    optimizerSettings.OptimizationType == OptimizationTypes.ExtendedFixedETA ||
                    optimizerSettings.OptimizationType == OptimizationTypes.ExtendedFixedETAConstLoad ||
                    optimizerSettings.OptimizationType == OptimizationTypes.ExtendedFixedETAOptimalSpeed ||
                    optimizerSettings.OptimizationType == OptimizationTypes.ExtendedFixedETAConstRPM ||
                    optimizerSettings.OptimizationType == OptimizationTypes.ExtendedFixedETAConstSpeed);
        }

        /// <summary>
        /// Mark the evaluation of the route as outdated
        /// </summary>
        public void MarkEvaluationOutdated()
        {
            // Only the state changes; the results of the last evaluation stay in their fields
            // until the next evaluation overwrites them.
            EvaluationState = PeriodCode.Uncalculated;
        }

        /// <summary>
        /// Dump entire object as a string 
        /// </summary>
        /// <returns>A dump of the entire route</returns>
        public override string ToString()
        {
            // The name, times, draught, trim and first labels are joined with no separator; only
            // some of the later labels start with a line break.
            var result = Name;
            result += string.Format("Departure: {0}", timeDeparture);
            result += string.Format("Arrival: {0}", timeArrival);
            result += "Draught: " + draught.ToString(CultureInfo.InvariantCulture);
            result += "Trim: " + trim.ToString(CultureInfo.InvariantCulture);
            result += "Settings and modes: ";
            result += optimizerSettings.ToString();
            result += "\nSA settings: ";
            result += saSettings.ToString();
            result += "\nEvaluation settings: ";
            result += evaluationSettings.ToString();
            result += debuggerSettings.ToString();
            result += string.Format("EvaluationSate: {0}", EvaluationState);

            if (Legs.Count > 0)
            {
                result += "\nLEGS======================:\n";
                // Each leg's ToString output is appended in list order after the header.
                result = Legs.Aggregate(result, (current, l) => string.Format("{0}{1}", current, l));
            }
            return result;
        }

        /// <summary>
        /// Copy the contents of another route into this one 
        /// </summary>
        /// <param name="big">  Route object to copy </param>
        public void CopyFrom(Route big)
        {
            // The settings objects, legs, speed limit grid and propulsion schedule are copied
            // through their Clone methods. The facade is shared by reference, so both routes drive
            // the same propulsion calculator.
            Name = big.Name;
            routeSettings = big.routeSettings.Clone() as RouteSettings;
            optimizerSettings = big.optimizerSettings.Clone() as OptimizerSettings;
            saSettings = big.saSettings.Clone() as SimulatedAnnealingSettings;
            evaluationSettings = big.evaluationSettings.Clone() as EvaluationSettings;
            debuggerSettings = big.debuggerSettings.Clone() as DebuggerSettings;
            evaluationMode = big.evaluationMode;
            EvaluationState = big.EvaluationState;
            EvaluationStateMessage = big.EvaluationStateMessage;
            Legs = new List<Leg>();
            foreach (var leg in big.Legs)
            {
                // The cloned legs are not re-parented here; ComputeElapsedTime assigns leg.Parent
                // before each walk.
                Legs.Add(leg.Clone() as Leg);
            }
            timeDeparture = big.timeDeparture;
            timeArrival = big.timeArrival;
            targetTimeArrival = big.targetTimeArrival;
            ObtainedElapsedTime = big.ObtainedElapsedTime;
            targetElapsedTime = big.targetElapsedTime;
            obtainedAverageSpeed = big.obtainedAverageSpeed;
            targetAverageSpeed = big.targetAverageSpeed;
            ObtainedCalmSeaSpeed = big.ObtainedCalmSeaSpeed;
            targetCalmSeaSpeed = big.targetCalmSeaSpeed;
            ObtainedConstantPower = big.ObtainedConstantPower;
            targetConstantPower = big.targetConstantPower;
            ObtainedConstantLoad = big.ObtainedConstantLoad;
            targetConstantLoad = big.targetConstantLoad;
            ObtainedConstantRPM = big.ObtainedConstantRPM;
            targetConstantRPM = big.targetConstantRPM;
            fuelConsumption = big.fuelConsumption;
            length = big.length;
            facade = big.facade;
            IsValid = big.IsValid;
            // The source's VoluntarySpeedLimit and PropulsionSchedule are dereferenced, so a null
            // in either throws a NullReferenceException.
            VoluntarySpeedLimit = big.VoluntarySpeedLimit.Clone() as SpeedLimitGrid;
            PropulsionSchedule = big.PropulsionSchedule.Clone() as EventSchedule;
            draught = big.draught;
            trim = big.trim;
            IterationFCD = big.IterationFCD;
            IterationLoad = big.IterationLoad;
            IterationPower = big.IterationPower;
            IterationRPM = big.IterationRPM;
            IterationSpeed = big.IterationSpeed;
        }

        /// <summary>
        /// Clone a route 
        /// </summary>
        /// <returns>           A clone of the object </returns>
        public object Clone()
        {
            // The parameterless constructor is used, so the draught and trim are not pushed to the
            // facade again, and the copy takes over the source's facade as it stands.
            var retval = new Route();
            retval.CopyFrom(this);
            return retval;
        }

        /// <summary>
        /// Throws NotImplementedException on every call.
        /// </summary>
        public bool LoadFromString(string filename)
        {
            throw new NotImplementedException("RouteCalculator.Route.WriteToFile should be overridden in a derived class");
        }

        /// <summary>
        /// Throws NotImplementedException on every call.
        /// </summary>
        public bool IsStructurallyValid()
        {
            throw new NotImplementedException("RouteCalculator.Route.ReadFromFile should be overridden in a derived class");
        }

        /// <summary>
        /// Get the sum of the length of all legs that have evaluation points 
        /// </summary>
        /// <param name="doReset">  Should the Legs be re-evaluated first </param>
        /// <returns>               Sum of the length of the legs in a Route </returns>
        public double GetTotalDistance(bool doReset)
        {
            // Legs without points are skipped, and each remaining leg adds its last point's
            // Distance; e.g. 12000 + 8000 = 20000.
            if (doReset)
                BuildLinks();

            return Legs.Where(l => l.EvaluationPoints.Count > 0).Sum(l => l.EvaluationPoints.Last().Distance);
        }

        #endregion

        #endregion
    }

}
