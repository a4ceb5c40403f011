/*
 * Solves the ship speed that gives a requested propeller rpm, and lazily works out engine and rpm
 * totals that serve as limits. SolveSpeedForRpm copies its conditions into the shared Solver
 * fields and runs a Brent root search. The search's callback, EvaluateResidual, reads those fields
 * and returns the rpm for each trial speed, and the fields are restored on every exit. The totals
 * are nullable cached fields that UpdateTotals fills together on the first read of any total
 * property. It sums engine ratings, solves the speed at the summed MCR, then takes the rpm range
 * and minimum speed from either the propeller model or the combinator curves. Because the search
 * tolerance reads MaxRpm, the first speed solve can start that whole chain.
 */
using System;
using System.Linq;
using LORVETRO.NorreDor.RootSolver;

namespace Routing
{
    internal partial class PropulsionCalculator : IVesselModel
    {
        /// <summary>
        /// Finds the speed at which the propeller turns at targetRpm under the given conditions.
        /// The conditions go into the Solver fields because the root solver's callback takes only a
        /// speed. SolverMetacentricHeight is neither set nor saved here, so the callback uses
        /// whatever value it already holds.
        /// </summary>
        public double SolveSpeedForRpm(double draught, double trim, double targetRpm, double? pitchPercent, double waterTemperature,
            double airTemperature, double airPressure, double waveHeight, int waveDirection, double? wavePeriod, double swellHeight,
            int swellDirection, double? swellPeriod, double relativeWindSpeed, double relativeWindDirection, double? trueWindSpeed, double? trueWindDirection,
            double waterDepth, double propellerFouling, double hullFouling, double? initialSpeed)
        {
            // A zero targetRpm returns 0 before any field is touched, so no state needs restoring on
            // this path.
            if (Math.Abs(targetRpm) < double.Epsilon)
                return 0d;

            // Each field this method overwrites is saved first. During the solve, EvaluateResidual
            // also overwrites the two relative wind fields whenever both true wind values are
            // given.
            double savedDraught = SolverDraught;
            double savedTrim = SolverTrim;
            double? savedPitchPercent = SolverPitchPercent;
            double savedWaterTemperature = SolverWaterTemperature;
            double savedAirTemperature = SolverAirTemperature;
            double savedAirPressure = SolverAirPressure;
            double savedWaveHeight = SolverWaveHeight;
            int savedWaveDirection = SolverWaveDirection;
            double? savedWavePeriod = SolverWavePeriod;
            double savedSwellHeight = SolverSwellHeight;
            int savedSwellDirection = SolverSwellDirection;
            double? savedSwellPeriod = SolverSwellPeriod;
            double savedRelativeWindSpeed = SolverRelativeWindSpeed;
            double savedRelativeWindDirection = SolverRelativeWindDirection;
            double? savedTrueWindSpeed = SolverTrueWindSpeed;
            double? savedTrueWindDirection = SolverTrueWindDirection;
            double savedWaterDepth = SolverWaterDepth;
            double savedPropellerFouling = SolverPropellerFouling;
            double savedHullFouling = SolverHullFouling;

            SolverDraught = draught;
            SolverTrim = trim;
            SolverPitchPercent = pitchPercent;
            SolverWaterTemperature = waterTemperature;
            SolverAirTemperature = airTemperature;
            SolverAirPressure = airPressure;
            SolverWaveHeight = waveHeight;
            SolverWaveDirection = waveDirection;
            SolverWavePeriod = wavePeriod;
            SolverSwellHeight = swellHeight;
            SolverSwellDirection = swellDirection;
            SolverSwellPeriod = swellPeriod;
            SolverRelativeWindSpeed = relativeWindSpeed;
            SolverRelativeWindDirection = relativeWindDirection;
            SolverTrueWindSpeed = trueWindSpeed;
            SolverTrueWindDirection = trueWindDirection;
            SolverWaterDepth = waterDepth;
            SolverPropellerFouling = propellerFouling;
            SolverHullFouling = hullFouling;

            // The saved values are written back on every exit, so a failed solve or totals update
            // does not leave this call's values in the fields.
            try
            {
                // Without a caller guess, the previous root result is reused. LastRootResult is
                // seeded only while it is NaN, from 0.05 × sqrt(Gravity × waterline length at this
                // draught). If Gravity is 9.81 and the waterline length is 100, the seed is 0.05 ×
                // sqrt(981) ≈ 1.57.
                if (!initialSpeed.HasValue)
                {
                    if (double.IsNaN(LastRootResult))
                        LastRootResult = 0.05 * Math.Sqrt(Gravity * Hull.GetWaterlineLength(draught));
                    initialSpeed = LastRootResult;
                }

                // The bracket reaches 0.25 above the guess and at most 0.25 below it, but never
                // more than half the guess below, so a positive guess keeps a positive lower
                // bound. A guess of 10 gives [9.75, 10.25]; a guess of 0.2 gives [0.1, 0.45].
                double lowerBound = initialSpeed.Value - Math.Min(0.25, initialSpeed.Value * 0.5);
                double upperBound = initialSpeed.Value + 0.25;

                // The tolerance scales with MaxRpm, so reading it here can run UpdateTotals
                // first. A load of 8000 gives a tolerance of 8.
                SolverBase solver = new BrentSolverWithValues(new Transform(EvaluateResidual), 500, MaxRpm * 0.001);

                double speed;
                try
                {
                    // The solver seeks the speed at which EvaluateResidual equals the targetRpm argument,
                    // searching outward from the guess inside the bracket below.
                    speed = solver.SolveWithGuessForTarget(initialSpeed.Value, lowerBound, upperBound, targetRpm, true);
                }
                catch (RootSolverException ex)
                {
                    // Solver failures get one message prefix. Any other exception, including one
                    // raised inside EvaluateResidual, gets another and is wrapped with its own
                    // message appended. The specific RootSolverException catch has to come before
                    // the general one.
                    throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(392692) + ex.Message);
                }
                catch (Exception ex)
                {
                    throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(392832) + ex.Message);
                }

                // A negative root is clamped to 0 before it is returned, and the finally block
                // still runs afterwards.
                if (speed < 0d)
                    speed = 0d;

                return speed;
            }
            finally
            {
                // Restoring here also undoes the relative wind values that EvaluateResidual wrote
                // for the last trial speed.
                SolverDraught = savedDraught;
                SolverTrim = savedTrim;
                SolverPitchPercent = savedPitchPercent;
                SolverWaterTemperature = savedWaterTemperature;
                SolverAirTemperature = savedAirTemperature;
                SolverAirPressure = savedAirPressure;
                SolverWaveHeight = savedWaveHeight;
                SolverWaveDirection = savedWaveDirection;
                SolverWavePeriod = savedWavePeriod;
                SolverSwellHeight = savedSwellHeight;
                SolverSwellDirection = savedSwellDirection;
                SolverSwellPeriod = savedSwellPeriod;
                SolverRelativeWindSpeed = savedRelativeWindSpeed;
                SolverRelativeWindDirection = savedRelativeWindDirection;
                SolverTrueWindSpeed = savedTrueWindSpeed;
                SolverTrueWindDirection = savedTrueWindDirection;
                SolverWaterDepth = savedWaterDepth;
                SolverPropellerFouling = savedPropellerFouling;
                SolverHullFouling = savedHullFouling;
            }
        }

        /// <summary>
        /// Writes seven solver fields straight from its arguments: the same fields SaveState
        /// captures, not the nineteen that SolveSpeedForRpm saves.
        /// </summary>
        private void RestoreState(double draught, double trim, double metacentricHeight, double speed, double waterTemperature, double hullFouling, double propellerFouling)
        {
            SolverDraught = draught;
            SolverTrim = trim;
            SolverMetacentricHeight = metacentricHeight;
            SolverSpeed = speed;
            SolverWaterTemperature = waterTemperature;
            SolverHullFouling = hullFouling;
            SolverPropellerFouling = propellerFouling;
        }

        /// <summary>
        /// Writes back a snapshot taken by SaveState, with each CalculationState member returning
        /// to the field it was read from, for example TEWA to SolverWaterTemperature.
        /// </summary>
        private void RestoreState(CalculationState state)
        {
            SolverDraught = state.Draught;
            SolverTrim = state.TRIM;
            SolverMetacentricHeight = state.GM;
            SolverSpeed = state.Velocity;
            SolverWaterTemperature = state.TEWA;
            SolverHullFouling = state.CF_Fouling;
            SolverPropellerFouling = state.DKqFouling;
        }

        /// <summary>
        /// Captures the seven fields that RestoreState writes into a new CalculationState, so a
        /// caller can take a snapshot before changing them and put it back later.
        /// </summary>
        private CalculationState SaveState()
        {
            return new CalculationState
            {
                Draught = SolverDraught,
                TRIM = SolverTrim,
                GM = SolverMetacentricHeight,
                Velocity = SolverSpeed,
                TEWA = SolverWaterTemperature,
                CF_Fouling = SolverHullFouling,
                DKqFouling = SolverPropellerFouling
            };
        }

        /// <summary>
        /// Each total is computed lazily. A null backing field triggers UpdateTotals, which fills
        /// all the cached totals in one pass, and the getter falls back to NaN if its field is
        /// still null afterwards. Exceptions from UpdateTotals reach the reader.
        /// </summary>
        public double TotalMinContinuousRating
        {
            get
            {
                if (!minContinuousRatingSum.HasValue)
                    UpdateTotals();
                return minContinuousRatingSum ?? double.NaN;
            }
        }
        public double TotalMcr
        {
            get
            {
                if (!mcrSum.HasValue)
                    UpdateTotals();
                return mcrSum ?? double.NaN;
            }
        }
        public double MinimumSpeed
        {
            get
            {
                if (!minimumSpeed.HasValue)
                    UpdateTotals();
                return minimumSpeed ?? double.NaN;
            }
        }
        public double McrSpeed
        {
            get
            {
                if (!mcrSpeed.HasValue)
                    UpdateTotals();
                return mcrSpeed ?? double.NaN;
            }
        }
        public double MinRpm
        {
            get
            {
                if (!minRpm.HasValue)
                    UpdateTotals();
                return minRpm ?? double.NaN;
            }
        }
        public double MaxRpm
        {
            get
            {
                if (!maxRpm.HasValue)
                    UpdateTotals();
                return maxRpm ?? double.NaN;
            }
        }

        /// <summary>
        /// In this file only UpdateTotals fills fuelRateSum, adding one term per engine at the
        /// rating chosen for that engine.
        /// </summary>
        public double TotalFuelRate
        {
            get
            {
                if (!fuelRateSum.HasValue)
                    UpdateTotals();
                return fuelRateSum ?? double.NaN;
            }
        }

        /// <summary>
        /// The steps run in order: engine sums, then the speed at the summed rating, then either
        /// the solved branch or the combinator branch. Each later step reads results the earlier
        /// ones stored.
        /// </summary>
        private void UpdateTotals()
        {
            double minContinuousRating = 0d, mcr = 0d, fuelRate = 0d;

            // The flag is captured on entry and written back in the finally block. Whatever the
            // nested solver calls set it to, callers see the entry value again, even after an
            // exception.
            bool suspended = cachingSuspended;

            try
            {
                try
                {
                    // Engines from every propulsion train are read as one sequence. Each adds its
                    // minimum continuous rating. Its MCR is used when positive, otherwise its CSR,
                    // and an engine with neither aborts the whole update.
                    foreach (EngineModel engine in PP.PropulsionTrains.SelectMany(train => train.DieselEngine))
                    {
                        minContinuousRating += engine.DieselEngineMinContinousRating;
                        if (engine.DieselEngineMCR > 0)
                        {
                            mcr += engine.DieselEngineMCR;
                            // The fuel rate term is the interpolated SFOC at the chosen rating
                            // times that rating, divided by 3600. For example, 180 × 10000 / 3600
                            // = 500.
                            fuelRate += (engine.InterpolateSfoc(engine.DieselEngineMCR) * engine.DieselEngineMCR) / 3600.0;
                        }
                        else if (engine.DieselEngineCSR > 0)
                        {
                            mcr += engine.DieselEngineCSR;
                            fuelRate += (engine.InterpolateSfoc(engine.DieselEngineCSR) * engine.DieselEngineCSR) / 3600.0;
                        }
                        else
                        {
                            throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(392949));
                        }
                    }

                    // The sums are stored only after every engine has been read, so a failure
                    // partway leaves the earlier cached sums in place.
                    minContinuousRatingSum = minContinuousRating;
                    mcrSum = mcr;
                    fuelRateSum = fuelRate;
                }
                catch (LORVETRO.Propulsion.PropulsionModuleException)
                {
                    // Exceptions already of the module's own type pass through unchanged, so their
                    // message is not wrapped twice. Any other exception is wrapped with its
                    // message appended.
                    throw;
                }
                catch (Exception ex)
                {
                    throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(393163) + ex.Message);
                }

                var weather = new DesignWeather();

                #region Get all values for propeller revolution

                try
                {
                    // The speed is solved at the summed MCR under design weather, and every later
                    // step depends on it.
                    double speed = SolveSpeedFromPower(
                        Hull.BulbDraft, 0.0, 1.0, mcrSum.Value, null,
                        weather.TEWA, weather.TEAI, weather.PRAI, weather.H13, weather.WD, null, 0.0, 0,
                        null, 0.0, 0.0, weather.VWABS, weather.BETWT, 9999.0, 0.0, 0.0, null);

                    mcrSpeed = speed;
                }
                catch (Exception ex)
                {
                    throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(393301) + ex.Message);
                }
                #endregion

                // Only the first train's curve decides the branch. With no curve, the rpm limits
                // come from the propeller model; with a curve, they come from the combinator
                // curves of all trains.
                if (PP.PropulsionTrains[0].CombinatorCurve == null)
                {
                    #region Get all values for propeller thrust reduction

                    double firstResult, secondResult;
                    try
                    {
                        // Evaluated at mcrSpeed under design weather, with the relative wind taken
                        // as the design wind speed minus the ship speed. The second output is the
                        // rpm, as CalculateRpmAtSpeed also reads it, and becomes maxRpm; the first
                        // is not used here.
                        CalculateOperatingPoint(
                            Hull.BulbDraft, 0.0, 1.0, mcrSpeed.Value, null,
                            weather.TEWA, weather.TEAI, weather.PRAI, weather.H13, weather.WD, null, 0.0, 0.0,
                            null, weather.VWABS - mcrSpeed.Value, weather.BETWT, 9999.0, 0.0, 0.0,
                            out firstResult, out secondResult);

                        maxRpm = secondResult;
                    }
                    catch (Exception ex)
                    {
                        throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(393374) + ex.Message);
                    }

                    // The minimum rpm is 20% of the maximum rpm just stored. For example, 100 gives 20.
                    minRpm = maxRpm * 0.2;
                    // The rpm at a near-zero speed must already lie below the minimum rpm, or no
                    // crossing exists in [0, mcrSpeed] and the value falls back to 0.
                    if (CalculateRpmAtSpeed(0.001) < minRpm)
                    {
                        try
                        {
                            // A Brent search over [0, mcrSpeed] for the speed whose rpm equals
                            // minRpm, with up to 5000 iterations and a tolerance of 0.001.
                            SolverBase solver =
                                new BrentSolverWithValues(new Transform(CalculateRpmAtSpeed),
                                    5000, 0.001);

                            minimumSpeed = solver.SolveForTarget(
                                0.0,
                                mcrSpeed.Value,
                                minRpm.Value, true);
                        }
                        catch (Exception ex)
                        {
                            throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(393491) + ex.Message);
                        }
                    }
                    else
                    {
                        // With no crossing, the next step evaluates the operating point at speed
                        // 0, with the full design wind speed as relative wind.
                        minimumSpeed = 0.0d;
                    }
                    #endregion

                    try
                    {
                        double reducedRating;
                        // The first output at the minimum speed can only raise the minimum
                        // continuous rating. With an engine sum of 2000 and a result of 2500 the
                        // total becomes 2500; a smaller result leaves it unchanged.
                        CalculateOperatingPoint(
                            Hull.BulbDraft, 0.0, 1.0, minimumSpeed.Value, null,
                            weather.TEWA, weather.TEAI, weather.PRAI, weather.H13, weather.WD, null, 0.0, 0.0,
                            null, weather.VWABS - minimumSpeed.Value, weather.BETWT, 9999.0, 0.0, 0.0,
                            out reducedRating, out firstResult);
                        if (reducedRating > minContinuousRatingSum)
                            minContinuousRatingSum = reducedRating;
                    }
                    catch (Exception ex)
                    {
                        throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(393612) + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        // setting is passed by ref and not reset between trains, so the value one
                        // train's GetRpmRange leaves becomes the input for the next. Both outputs
                        // are averaged over the trains: results (30, 100) and (40, 120) give
                        // minRpm 35 and maxRpm 110. This branch keeps the engine sum as the
                        // minimum continuous rating.
                        double setting = 0;
                        double thresholdSum = 0;
                        double loadSum = 0;
                        double count = 0;
                        foreach (PropulsionTrain2 train in PP.PropulsionTrains)
                        {
                            double load;
                            train.CombinatorCurve.GetRpmRange(ref setting, out load);
                            thresholdSum += setting;
                            loadSum += load;
                            count++;
                        }
                        minRpm = thresholdSum / count;
                        maxRpm = loadSum / count;
                        minimumSpeed = 0.0d;
                    }
                    catch (Exception ex)
                    {
                        throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(393735) + ex.Message);
                    }
                }
            }
            finally
            {
                cachingSuspended = suspended;
            }
        }

        /// <summary>
        /// Returns the rpm at the given speed under service weather, with no wind.
        /// </summary>
        internal double CalculateRpmAtSpeed(double speed)
        {
            // Wind speed and angle stay 0, so the result depends only on the speed and the service
            // weather values. UpdateTotals uses this as the Brent function for the minimum speed
            // and as the check at 0.001 before that search.
            double rpm = 0d, windSpeed = 0, windAngle = 0;
            var weather = new ServiceWeather();

            // Speeds of zero or below return zero rpm without calling the propeller model.
            if (speed > 0d)
            {
                double power;
                // Only the second output, the rpm, is returned; the power output is discarded.
                CalculateOperatingPoint(Hull.BulbDraft, 0.0, 1.0, speed, null,
                    weather.TEWA, weather.TEAI, weather.PRAI, weather.H13, weather.WD, null, 0.0, 0.0,
                    null, windSpeed, windAngle, 9999.0, 0.0, 0.0,
                    out power, out rpm);
            }

            return rpm;
        }

        /// <summary>
        /// The function that SolveSpeedForRpm hands to the Brent solver. It returns the rpm at a
        /// trial speed using the Solver fields, and the solver compares that rpm with the target.
        /// Speeds of zero or below give 0 without calling the model.
        /// </summary>
        private double EvaluateResidual(double speed)
        {
            double result = 0.0;

            // The relative wind speed and direction are recomputed from the speed only when both
            // true wind values are set. Otherwise the values the caller stored are used as they are.
            if (SolverTrueWindSpeed.HasValue)
            {
                if (SolverTrueWindDirection.HasValue)
                {
                    // The resultant is written straight into the Solver relative wind fields, so
                    // each trial speed overwrites the values left by the one before.
                    WindModel2.ComputeResultantVector(speed, 0d,
                        SolverTrueWindSpeed.Value, SolverTrueWindDirection.Value,
                        out SolverRelativeWindSpeed, out SolverRelativeWindDirection);
                }
            }

            if (speed > 0.0)
            {
                double thrust;
                CalculateOperatingPoint(SolverDraught, SolverTrim, SolverMetacentricHeight, speed, SolverPitchPercent,
                    SolverWaterTemperature, SolverAirTemperature, SolverAirPressure, SolverWaveHeight, SolverWaveDirection,
                    SolverWavePeriod, SolverSwellHeight, SolverSwellDirection, SolverSwellPeriod,
                    SolverRelativeWindSpeed, SolverRelativeWindDirection, SolverWaterDepth,
                    SolverPropellerFouling, SolverHullFouling,
                    out thrust, out result);
            }

            return result;
        }

        /// <summary>
        /// ValidateInputs runs before any argument is converted. Each nullable input then passes
        /// through its own helper on the way to SolvePropulsion. The wind speed and direction are
        /// combined by ResolvePower with two zeros, powerLevel goes through IntValueOrZero and then
        /// GetWaveHeightFromBeaufort, and fouling is passed on as it is. Both outputs come straight
        /// from SolvePropulsion.
        /// </summary>
        public void Evaluate(double? draught, double? trim, double? scale, double? speed, double? windSpeed, double? windDirection, double? power, double? fouling,
            double? seaTemperature, double? airTemperature, double? factor, int? powerLevel, int? mode, double? offset, double? margin, double? depth, out double primaryResult, out double secondaryResult)
        {
            ValidateInputs();

            SolvePropulsion(RequireNonZero(draught), ValueOrZero(trim),
                ValueOrOne(scale), RequireFiniteNonZero(speed), ResolvePower(windSpeed, windDirection, 0d, 0d), RequireNonZeroChecked(power),
                fouling, ValueOrFifteen(seaTemperature), ValueOrFifteenFallback(airTemperature),
                ValueOrOneIfZero(factor), GetWaveHeightFromBeaufort(IntValueOrZero(powerLevel)), IntValueOrZeroAlt(mode),
                ValueOrGivenFallback(offset, 0d), ValueOrZeroDouble(margin), ValueOrThousand(depth),
                out primaryResult, out secondaryResult);
        }
    }
}
