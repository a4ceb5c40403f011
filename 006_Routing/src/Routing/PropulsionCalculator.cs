/*
 * Works out the shaft power and propeller speed a vessel needs to hold a speed, and the reverse,
 * the power or thrust that a given rpm produces. CalculateOperatingPoint is the main path. It
 * returns zero for a non-positive speed or resistance. Otherwise it sums the total resistance and
 * dispatches on the control mode to a solver, which fills an OperatingPointCollection with a load
 * entry for each diesel engine. The fixed-speed solver turns resistance into thrust, rpm and power
 * one propeller at a time, while the variable-speed solver uses a Brent root search to find one
 * lever position whose total thrust matches the resistance. The component models are held in
 * settable properties that the constructors fill with defaults.
 */
namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LORVETRO.Propulsion;
    using LORVETRO.NorreDor.RootSolver;

    internal partial class PropulsionCalculator : IVesselModel
    {
        private const double Gravity = 9.81;

        /// <summary>
        /// Used as the water density in every thrust and thrust-loading formula here, in the form
        /// thrust = density × n² × D⁴ × KT with n in revolutions per second.
        /// </summary>
        public const double SeawaterDensity = 1025.88;

        private bool cachingSuspended;

        private ResistanceModel hull;

        private PropulsionPlant2 propulsionPlant;

        private ResistanceCorrectionModel machinery;

        private WeightedInterpolator fuelSystem;

        private ReferenceSettings performanceReference;

        private IWaveResponseModel wave;

        private IWindResistanceModel wind;

        private VesselDegradation performance;

        private double SolverDraught;

        private double SolverMetacentricHeight;

        private double SolverTrim;

        private double SolverSpeed;

        private double SolverWaterTemperature;

        private double SolverAirTemperature;

        private double SolverAirPressure;

        private double SolverWaveHeight;

        private double SolverSwellHeight;

        private double SolverRelativeWindSpeed;

        private double SolverRelativeWindDirection;

        private double SolverWaterDepth;

        private double SolverPropellerFouling;

        private double SolverHullFouling;

        private double? SolverPitchPercent;

        private double? SolverWavePeriod;

        private double? SolverSwellPeriod;

        private double? SolverTrueWindSpeed;

        private double? SolverTrueWindDirection;

        private int SolverWaveDirection;

        private int SolverSwellDirection;

        private double? minContinuousRatingSum;

        private double? mcrSum;

        private double? minRpm;

        private double? maxRpm;

        private double? minimumSpeed;

        private double? mcrSpeed;

        private double? fuelRateSum;

        private int identifier;

        private const double GoldenRatioConjugate = 0.6180339887498949;

        private const double UnitValue = 1d;

        private const int DefaultPercent = 100;

        private const double SmallTolerance = 1d / 1000d;

        private const double ConvergenceTolerance = 1d / 1000d;

        private const double DefaultSummerDraughtFactor = 1d / 10d;

        private const double FoulingTolerance = 1d / 100000d;

        /// <summary>
        /// Starts at FoulingTolerance (0.00001), and the advanced-functions constructor raises it
        /// to 0.0001. Because it is readonly, it cannot change after construction.
        /// </summary>
        private readonly double distanceExponent = PropulsionCalculator.FoulingTolerance;

        private readonly CoefficientSet coefficientSet = new PropulsionCalculator.CoefficientSet();

        private readonly Dictionary<double, CachedResult> bladeAreaRatioCache = new Dictionary<double, PropulsionCalculator.CachedResult>();

        private readonly CorrectionInput wakeCache = new PropulsionCalculator.CorrectionInput();

        private double LastRootResult = double.NaN;

        private double MinimumRootEstimate = double.NaN;

        /// <summary>
        /// Multiplied into the propulsive efficiency by both solvers, so delivered power carries a
        /// one percent loss: 1 / 0.99 ≈ 1.0101 times the power before shafting.
        /// </summary>
        private readonly double shaftingEfficiency = 0.99;

        public PropulsionCalculator() 
        {
            // Performance is not set here, so it stays null until a caller assigns it.
            this.Identifier = -1;

            this.Hull = new ResistanceModel();
            this.MT = new ResistanceCorrectionModel();
            this.FS = new WeightedInterpolator();
            this.Wave = new CumulativeTables();
            // Wind is created after Hull because it takes the hull model as its argument.
            // Assigning a new Hull later does not pass it to this wind model.
            this.Wind = new WindModel2(this.Hull);
            this.PP = new PropulsionPlant2();
        }

        /// <summary>
        /// Chains to the default constructor so all the models exist first, then replaces the
        /// default Wave model with one built from the flag.
        /// </summary>
        public PropulsionCalculator(bool performAdvancedFunctions) : this()
        {
            this.cachingSuspended = performAdvancedFunctions;

            this.Wave = new CumulativeTables(performAdvancedFunctions);

            if (performAdvancedFunctions)
            {
                this.distanceExponent = 0.0001;
            }
        }

        public ResistanceModel Hull
        {
            get
            {
                return hull;
            }
            set
            {
                hull = value;
            }
        }

        public PropulsionPlant2 PP
        {
            get
            {
                return propulsionPlant;
            }
            set
            {
                propulsionPlant = value;
            }
        }

        public ResistanceCorrectionModel MT
        {
            get
            {
                return machinery;
            }
            set
            {
                machinery = value;
            }
        }

        public WeightedInterpolator FS
        {
            get
            {
                return fuelSystem;
            }
            set
            {
                fuelSystem = value;
            }
        }

        public IWaveResponseModel Wave
        {
            get
            {
                return wave;
            }
            set
            {
                wave = value;
            }
        }

        public IWindResistanceModel Wind
        {
            get
            {
                return wind;
            }
            set
            {
                wind = value;
            }
        }

        public VesselDegradation Performance
        {
            get
            {
                return performance;
            }
            set
            {
                performance = value;
            }
        }

        public int Identifier
        {
            get
            {
                return identifier;
            }
            set
            {
                identifier = value;
            }
        }

        public double ShaftingEfficiency
        {
            get
            {
                return shaftingEfficiency;
            }
        }

        /// <summary>
        /// Creates the reference settings on the first call only. Later calls overwrite all four
        /// values on the same object.
        /// </summary>
        public void SetReferenceCondition(double mcrPercent, double summerDraughtPercent, double maxSeaState, double minWaterDepth)
        {
            if (performanceReference == null)
            {
                performanceReference = new ReferenceSettings();
            }

            performanceReference.PerformanceReferenceConditionMCRPercent = mcrPercent;
            performanceReference.PerformanceReferenceConditionSummerDraughtPercent = summerDraughtPercent;
            performanceReference.FilterMaxSeaState = maxSeaState;
            performanceReference.FilterMinWaterDepth = minWaterDepth;
        }

        /// <summary>
        /// Goes from a known rpm to shaft power, summing over every propeller of every train and
        /// averaging the advance ratio. With no propellers, power is 0 and the average is 0 / 0,
        /// which gives NaN in double arithmetic.
        /// </summary>
        public void CalculatePropellerPerformance(double speed, double draught, double trim, double rpm, double? pitchPercent, double waterTemperature, double hullFouling, double propellerFouling, out double power, out double averageAdvanceRatio)
        {
            // Converts to revolutions per second, for example 90 rpm → 1.5.
            double rps = rpm / 60d;
            double pitchSetting = pitchPercent ?? 100d;
            double sumOfPower = 0d;
            double sumOfAdvanceRatio = 0d;
            int numberOfPropellers = 0;
            foreach (PropellerModel propeller in PP.PropulsionTrains.SelectMany(train => train.Propeller))
            {
                // Computed per propeller because the wake fraction depends on that propeller's
                // diameter.
                double wakeFraction = ComputeWakeFraction(draught, trim, speed, waterTemperature, propeller.Diameter, hullFouling, true, true, true);
                // The result of this call is used as the advance ratio, despite the method's name.
                double advanceRatio = propeller.ComputeRpmFromSpeed(speed, rpm, wakeFraction);
                // Scales the geometric pitch ratio by the pitch setting, for example pitch 4.5 /
                // diameter 6 = 0.75, at 80 percent → 0.6. A null pitch setting counts as 100
                // percent.
                double pitchRatio = propeller.Pitch / propeller.Diameter * pitchSetting / 100d;
                double torqueCoefficient = propeller.GetTorqueCoefficient(pitchRatio, advanceRatio, propellerFouling);
                double efficiency = ComputeEfficiency(draught, trim, speed, pitchRatio, propeller.ExpandedBladeAreaRatio, true);
                // Power grows with the cube of rps and the fifth power of diameter, and dividing
                // by the efficiency raises it when that efficiency is below 1.
                double shaftPower = 6445.794142929394 * PowerFunctions.Cube(rps) * PowerFunctions.Fifth(propeller.Diameter) * torqueCoefficient / efficiency;
                sumOfAdvanceRatio += advanceRatio;
                sumOfPower += shaftPower;
                numberOfPropellers += 1;
            }
            power = sumOfPower;
            averageAdvanceRatio = sumOfAdvanceRatio / numberOfPropellers;
        }

        /// <summary>
        /// Same loop as CalculatePropellerPerformance, but it returns total thrust and applies no
        /// efficiency, so the result is the propellers' gross thrust before any thrust deduction.
        /// </summary>
        public void CalculatePropellerPerformanceSimple(double speed, double draught, double trim, double rpm, double? pitchPercent, double waterTemperature, double hullFouling, double propellerFouling, out double thrust, out double averageAdvanceRatio)
        {
            double rps = rpm / 60d;
            double pitchSetting = pitchPercent ?? 100d;
            double sumOfThrust = 0d;
            double sumOfAdvanceRatio = 0d;
            int numberOfPropellers = 0;
            foreach (PropellerModel propeller in PP.PropulsionTrains.SelectMany(train => train.Propeller))
            {
                double wakeFraction = ComputeWakeFraction(draught, trim, speed, waterTemperature, propeller.Diameter, hullFouling, true, true, true);
                double advanceRatio = propeller.ComputeRpmFromSpeed(speed, rpm, wakeFraction);
                double pitchRatio = propeller.Pitch / propeller.Diameter * pitchSetting / 100d;
                double thrustCoefficient = propeller.GetThrustCoefficient(pitchRatio, advanceRatio, propellerFouling);
                // For example, 1.5 rps and a 6 m diameter give 1025.88 × 2.25 × 1296 ≈ 2.99e6, so
                // KT = 0.2 yields about 598,000 per propeller.
                double propellerThrust = SeawaterDensity * PowerFunctions.Square(rps) * PowerFunctions.Fourth(propeller.Diameter) * thrustCoefficient;
                sumOfAdvanceRatio += advanceRatio;
                sumOfThrust += propellerThrust;
                numberOfPropellers += 1;
            }
            thrust = sumOfThrust;
            averageAdvanceRatio = sumOfAdvanceRatio / numberOfPropellers;
        }

        /// <summary>
        /// Returns the power needed at the caller's draught, trim and speed, with the other
        /// conditions taken from the reference values.
        /// </summary>
        public double CalculatePowerAtSpeed(double draught, double trim, double speed)
        {
            // Only an exactly zero (or subnormal) speed returns here. A negative speed goes on and
            // is returned as zero by CalculateOperatingPoint.
            if (Math.Abs(speed) < double.Epsilon)
            {
                return 0;
            }

            double referenceSpeed;
            double referenceDraught;
            double referenceTrim;
            double referenceMetacentricHeight;
            double referencePower;
            double referenceWaterTemperature;
            double referenceAirTemperature;
            double referenceAirPressure;
            double referenceWaveHeight;
            int referenceWaveDirection;
            double referenceTrueWindSpeed;
            double rpm;
            double referenceWaterDepth;

            // The reference speed, draught, trim, power and true wind speed are fetched but not
            // passed on. The rpm output is overwritten by the call below.
            this.CalculateReferenceValues(
                out referenceSpeed, out referenceDraught, out referenceTrim, out referenceMetacentricHeight,
                out referencePower, out referenceWaterTemperature, out referenceAirTemperature,
                out referenceAirPressure, out referenceWaveHeight, out referenceWaveDirection, out referenceTrueWindSpeed,
                out rpm, out referenceWaterDepth);

            double power;

            // Only the reference temperatures, air pressure, waves and water depth are applied.
            // Swell and both fouling terms are passed as absent or zero, the relative wind speed is
            // the ship's own speed, and pitch is fixed at 100 percent.
            this.CalculateOperatingPoint(
                    draught,
                    trim,
                    ValueOrOne(referenceMetacentricHeight),
                    speed,
                    ValueOrHundred(100d),
                    referenceWaterTemperature,
                    referenceAirTemperature,
                    referenceAirPressure,
                    referenceWaveHeight,
                    referenceWaveDirection,
                    null,
                    0d,
                    0d,
                    null,
                    speed,
                    0d,
                    referenceWaterDepth,
                    0d,
                    0d,
                    out power,
                    out rpm);
            // This method returns the power computed at the given speed.
            return power;
        }

        /// <summary>
        /// Convenience overload that discards the per-engine operating points.
        /// </summary>
        public void CalculateOperatingPoint(double draught, double trim, double metacentricHeight, double speed, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, double waveDirection, double? wavePeriod, double swellHeight, double swellDirection, double? swellPeriod, double windSpeed, double windDirection, double waterDepth, double propellerFouling, double hullFouling, out double power, out double rpm) 
        {
            OperatingPointCollection operatingPoints;
            CalculateOperatingPoint(draught, trim, metacentricHeight, speed, pitchPercent, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, wavePeriod, swellHeight, swellDirection, swellPeriod, windSpeed, windDirection, waterDepth, propellerFouling, hullFouling, out power, out rpm, out operatingPoints);
        }

        public void CalculateOperatingPoint(double draught, double trim, double metacentricHeight, double speed, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, double waveDirection, double? wavePeriod, double swellHeight, double swellDirection, double? swellPeriod, double windSpeed, double windDirection, double waterDepth, double propellerFouling, double hullFouling, out double power, out double rpm, out OperatingPointCollection operatingPoints)
        {
            // Created before the early returns, so callers get an empty collection rather than
            // null when power is zero.
            operatingPoints = new OperatingPointCollection();
            if (speed <= 0)
            {
                power = 0;

                rpm = 0;
                return;
            }

            // Every environmental input goes into one scalar resistance, and both solvers split
            // that resistance across the propellers.
            double totalResistance = CalculateTotalResistance(draught, trim, metacentricHeight, speed, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, wavePeriod, swellHeight, swellDirection, swellPeriod, windSpeed, windDirection, waterDepth, hullFouling);

            // Only the fixed-speed solver uses this count, to split resistance evenly and to
            // average rpm.
            int numberOfPropellers = CountPropellers();

            // A zero or negative total resistance means no thrust is needed, so the method reports
            // zero power and rpm without running a solver.
            if (totalResistance <= 0)
            {
                power = 0;

                rpm = 0;
                return;
            }

            switch (ResolveControlMode())
            {
                case OperatingMode.Standard:
                    SolveFixedSpeedTrains(draught, trim, speed, pitchPercent, waterTemperature, propellerFouling, hullFouling, out power, totalResistance, numberOfPropellers, out rpm, operatingPoints);
                    return;
                case OperatingMode.Alternative:
                    SolveVariableSpeedTrains(draught, trim, metacentricHeight, speed, waterTemperature, propellerFouling, hullFouling, out power, totalResistance, out rpm, operatingPoints);
                    return;
                case OperatingMode.Extended:
                    CalculatePropulsion(draught, trim, metacentricHeight, speed, waterTemperature, propellerFouling, hullFouling, out power, totalResistance, out rpm, operatingPoints);
                    return;
                default:
                    // Any control mode other than the three handled cases is rejected with an
                    // exception.
                    throw new PropulsionModuleException(ResourceStrings.GetString(391505));
            }
        }

        /// <summary>
        /// Splits the resistance evenly over all propellers and solves each one for the rpm that
        /// delivers its share of thrust. It then converts that thrust into power through hull,
        /// relative, open-water and shafting efficiencies. Consecutive identical propellers on
        /// trains with an identical combinator curve reuse the previous rpm and power instead of
        /// being solved again.
        /// </summary>
        private void SolveFixedSpeedTrains(double draught, double trim, double speed, double? pitchPercent, double waterTemperature, double propellerFouling, double hullFouling, out double power, double totalResistance, int numberOfPropellers, out double rpm, OperatingPointCollection operatingPoints) 
        {
            // For example, a resistance of 800 on two propellers gives 400 each.
            double resistancePerPropeller = totalResistance / numberOfPropellers;
            power = 0;
            rpm = 0;
            double sumOfRpm = 0;
            double propellerPower = 0;
            PropellerModel previousPropeller = null;
            PropulsionTable previousCurve = null;

            // add up power to satisfy total resistance
            foreach (PropulsionTrain2 train in PP.PropulsionTrains)
            {
                // A null curve matches only a null previous curve. A non-null curve matches when
                // CompareEntries returns 0.
                bool curveTheSame = false;

                if (train.CombinatorCurve == null)
                {
                    if (previousCurve == null)
                        curveTheSame = true;
                }
                else if (train.CombinatorCurve.CompareEntries(previousCurve) == 0)
                    curveTheSame = true;

                double trainPower = 0;
                double trainRpm = 0;
                foreach (PropellerModel p in train.Propeller)
                {
                    // A propeller is solved again when its settings differ from the previous
                    // propeller or its train's curve differs from the previous train's. Otherwise
                    // rpm and propellerPower still hold the last solved values and are added again
                    // below.
                    if (p.CompareSettings(previousPropeller) != 0 ||
                        curveTheSame == false)
                    {
                        double thrustDeduction = ApplyMarginCorrection(
                            draught, speed, p.Diameter, true);
                        // Raises the thrust to cover the thrust deduction, for example 400 / (1 −
                        // 0.2) = 500.
                        double requiredThrust = resistancePerPropeller / (1 - thrustDeduction);
                        double wakeFraction = ComputeWakeFraction(
                            draught, trim, speed, waterTemperature, p.Diameter, hullFouling, true, true, true);
                        // For example, speed 7 with a wake fraction of 0.3 gives an advance speed
                        // of 4.9.
                        double advanceSpeed = speed * (1 - wakeFraction);
                        double advanceRatio, pitchRatio;
                        p.SolveOperatingPoint(
                            requiredThrust,
                            advanceSpeed,
                            SeawaterDensity,
                            pitchPercent,
                            propellerFouling,
                            train.CombinatorCurve,
                            out advanceRatio,
                            out rpm,
                            out pitchRatio);

                        // Dividing rpm² by 3600 converts it to rps², so this is thrust / (density
                        // × n² × D⁴). For example, 90 rpm gives 8100 / 3600 = 2.25.
                        double thrustLoadingCoefficient =
                            requiredThrust / (SeawaterDensity * rpm * rpm /
                                              3600 *
                                              p.Diameter * p.Diameter * p.Diameter * p.Diameter);
                        double efficiency = p.ComputeEfficiency(
                            pitchRatio,
                            advanceRatio,
                            0,
                            thrustLoadingCoefficient,
                            propellerFouling);
                        // For example, (1 − 0.2) / (1 − 0.3) ≈ 1.143.
                        double hullEfficiency = (1 - thrustDeduction) / (1 - wakeFraction);
                        double relativeEfficiency = ComputeEfficiency(
                            draught, trim, speed, pitchRatio, p.ExpandedBladeAreaRatio, true);
                        double propulsiveEfficiency = hullEfficiency * relativeEfficiency * efficiency *
                                                      ShaftingEfficiency;
                        // Effective power divided by propulsive efficiency, for example 400 × 7 /
                        // 0.7 = 4000. Negative results are clamped to zero.
                        propellerPower = resistancePerPropeller * speed / propulsiveEfficiency;
                        if (propellerPower < 0)
                            propellerPower = 0;
                    }
                    // Sums each propeller's rpm, whether it was solved or reused, so the train and
                    // overall averages count every propeller.
                    trainRpm += rpm;
                    trainPower += propellerPower;
                    previousPropeller = p;
                }
                // Updated only after the whole train, so the curve comparison is always against
                // the train before this one.
                previousCurve = train.CombinatorCurve;
                {
                    // The train's propeller power plus its average generator load is shared
                    // equally by its engines, for example (4000 + 200) / 2 = 2100 each. Each
                    // engine gets the train's mean propeller rpm.
                    double loadPerEngine = (trainPower + train.AverageGeneratorLoad) /
                                           train.DieselEngine.Count;
                    foreach (EngineModel de in train.DieselEngine)
                    {
                        operatingPoints.Add(new OperatingPoint(de,
                            loadPerEngine, trainRpm / train.Propeller.Count));
                    }
                    sumOfRpm += trainRpm;
                    power = power + trainPower;
                }
            }
            // The reported rpm is the mean over all propellers in all trains.
            rpm = sumOfRpm / numberOfPropellers;
            // Only power is checked. A NaN or infinite power, for example from a zero propulsive
            // efficiency, is turned into a module exception.
            if (double.IsNaN(power) || double.IsInfinity(power))
            {
                throw new PropulsionModuleException(ResourceStrings.GetString(391659));
            }
        }

        /// <summary>
        /// Searches the first train's combinator curve for the lever position whose total thrust
        /// equals the resistance. It then reads the rpm at that lever and runs every train at that
        /// same rpm with the pitch ratio from its own curve, summing power per propeller. Solver
        /// state is saved, replaced by the current conditions for the thrust function, and restored
        /// on both the success and the failure path.
        /// </summary>
        private void SolveVariableSpeedTrains(double draught, double trim, double metacentricHeight, double speed, double waterTemperature, double propellerFouling, double hullFouling, out double power, double totalResistance, out double rpm, OperatingPointCollection operatingPoints)
        {
            CalculationState savedState = SaveState();

            // The thrust function below is evaluated against these conditions, so they must be set
            // before the solver runs.
            RestoreState(draught, trim, metacentricHeight, speed, waterTemperature, hullFouling, propellerFouling);

            // The first and last entries of the first train's curve serve as the lever range.
            double lowerLever = PP.PropulsionTrains[0].CombinatorCurve.Entries[0].LeverControl;
            double upperLever = PP.PropulsionTrains[0].CombinatorCurve.Entries.Last().LeverControl;
            double lever;
            // If the lowest lever already gives enough thrust, that lever is used and no root
            // search is run.
            if (ComputeTotalThrust(lowerLever) >= totalResistance)
            {
                lever = lowerLever;
            }
            else
            {
                // The third argument scales with the upper lever, for example an upper lever of
                // 100 gives 0.01.
                SolverBase solver = new BrentSolverWithValues(new Transform(ComputeTotalThrust), 5000, upperLever * 0.0001);
                try
                {
                    // Starts from the middle of the curve's range with an upper bound ten times
                    // the last lever, for example a range of 0 to 100 searches from 50 up to 1000.
                    lever = solver.SolveWithGuessForTarget((lowerLever + upperLever) / 2, lowerLever, upperLever * 10, totalResistance, true);
                }
                catch (RootSolverException)
                {
                    // Restores the saved state before throwing, so a failed search leaves the
                    // calculator as it was.
                    RestoreState(savedState);
                    throw new PropulsionModuleException(ResourceStrings.GetString(391819));
                }
            }
            RestoreState(savedState);

            double pitchRatio;
            // Turns the solved lever into the common rpm, which is also the rpm this method
            // reports.
            PP.PropulsionTrains[0].CombinatorCurve.GetByLever(lever, out rpm, out pitchRatio);

            power = 0;
            double propellerPower = 0;
            double previousPitchRatio = double.NaN;
            PropellerModel previousPropeller = null;
            foreach (PropulsionTrain2 train in PP.PropulsionTrains)
            {
                // Each train maps the shared rpm back to its own lever and pitch ratio, so trains
                // with different curves can run different pitches at the same rpm.
                train.CombinatorCurve.GetByRpm(rpm, out lever, out pitchRatio);
                double trainPower = 0d;
                foreach (PropellerModel prop in train.Propeller)
                {
                    // A propeller is recalculated when its settings differ from the previous one
                    // or the pitch ratio changed. Otherwise the previous propellerPower is reused.
                    if (prop.CompareSettings(previousPropeller) != 0 || Math.Abs(pitchRatio - previousPitchRatio) > double.Epsilon)
                    {
                        double wakeFraction = ComputeWakeFraction(draught, trim, speed, waterTemperature, prop.Diameter, hullFouling, true, true, true);
                        // J = advance speed × 60 / (rpm × D), for example 4.9 × 60 / (90 × 6) ≈
                        // 0.544.
                        double advanceRatio = speed * (1 - wakeFraction) * 60 / (rpm * prop.Diameter);
                        double thrustCoefficient = prop.GetThrustCoefficient(pitchRatio, advanceRatio, propellerFouling);
                        double thrustDeduction = ApplyMarginCorrection(draught, speed, prop.Diameter, true);
                        // Gross thrust from KT, reduced by the thrust deduction, so power below is
                        // based on the net thrust these propellers produce at the solved rpm.
                        double effectiveThrust = thrustCoefficient * SeawaterDensity * rpm * rpm * prop.Diameter * prop.Diameter * prop.Diameter * prop.Diameter / 3600 * (1 - thrustDeduction);
                        double hullEfficiency = (1 - thrustDeduction) / (1 - wakeFraction);
                        double relativeEfficiency = ComputeEfficiency(draught, trim, speed, pitchRatio, prop.ExpandedBladeAreaRatio, true);
                        // Here the thrust coefficient itself is passed where the fixed-speed
                        // solver passes its thrust loading coefficient.
                        double efficiency = prop.ComputeEfficiency(pitchRatio, advanceRatio, 0, thrustCoefficient, propellerFouling);
                        double propulsiveEfficiency = hullEfficiency * relativeEfficiency * efficiency * ShaftingEfficiency;
                        // Negative results are clamped to zero, as in the fixed-speed solver.
                        propellerPower = effectiveThrust * speed / propulsiveEfficiency;
                        if (propellerPower < 0)
                            propellerPower = 0;
                    }
                    trainPower += propellerPower;
                    previousPropeller = prop;
                }
                // Remembered per train, so the first propeller of the next train is compared
                // against this train's pitch ratio.
                previousPitchRatio = pitchRatio;
                power = power + trainPower;
                {
                    double loadPerEngine = (trainPower + train.AverageGeneratorLoad) / train.DieselEngine.Count;
                    foreach (EngineModel de in train.DieselEngine)
                    {
                        // Unlike the fixed-speed solver, every engine gets the same shared rpm
                        // rather than a train average.
                        operatingPoints.Add(new OperatingPoint(de, loadPerEngine, rpm));
                    }
                }
            }
        }
    }
}
