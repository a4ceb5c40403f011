/*
 * Performs vessel performance calculations over the engines in PP.PropulsionTrains, the Hull, MT
 * and performanceReference: wave-motion runs, thrust-deduction correction, engine-summed run
 * hours, fuel, power and speed, and an analysis against reference conditions. CalculateAnalysis
 * and CalculateAnalysisWithCount call ValidateInputs, default their nullable inputs and hand them
 * by position to CalculateCoreValues. That method gets torque and resistance corrections from
 * SolvePropulsion at the present inputs, then swaps in reference conditions from
 * CalculateReferenceValues. It then runs three passes of SolveSpeedFromPower and
 * CalculateOperatingPoint, turning run hours into speed and fuel percentages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Routing {
    internal partial class PropulsionCalculator : IVesselModel {
        /// <summary>
        /// Short-run motion statistics: a null duration becomes 1, a null level 0.5, and the Medium
        /// heading case is used. The other inputs go to Wave.ComputeMotions unchanged, after the
        /// hull's length between perpendiculars.
        /// </summary>
        public void SimulateShortRun(double draught, double trim, double metacentricHeight, double speed, 
                                                  double waveHeight, double waveDirection, double wavePeriod, double swellHeight, 
                                                  double swellDirection, double swellPeriod, double? duration, 
                                                  double? level, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] statistics) { 
            statistics = Wave.ComputeMotions(Hull.LengthBetweenPerpendiculars                                           ,draught,trim,metacentricHeight,speed
                                                     ,waveHeight,waveDirection,wavePeriod,swellHeight,swellDirection,swellPeriod,duration ?? 1,level ?? 0.5,offsets
                                                     ,CumulativeTables.HeadingCase.Medium);
        } 
        /// <summary>
        /// Long-run variant of SimulateShortRun: a null duration becomes 3600, a null level becomes
        /// DefaultSummerDraughtFactor, and the High heading case is used.
        /// </summary>
        public void SimulateLongRun(double draught, double trim, double metacentricHeight, double speed, 
                                                      double waveHeight, double waveDirection, double wavePeriod, double swellHeight, 
                                                      double swellDirection, double swellPeriod, double? duration, 
                                                      double? level, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] statistics) { 
                statistics = Wave.ComputeMotions(Hull.LengthBetweenPerpendiculars,draught,trim,metacentricHeight,speed
                                                         ,waveHeight,waveDirection,wavePeriod,swellHeight,swellDirection,swellPeriod,duration ?? 3600,level ?? DefaultSummerDraughtFactor,offsets
                                                         ,CumulativeTables.HeadingCase.High);
        }
        public double ApplyMarginCorrection(double draught, double speed, double propellerDiameter, bool applyCorrection) {
            // The hull value is computed first because, when the correction runs, it becomes the
            // default inside the interpolated field.
            var thrustDeduction = Hull.GetThrustDeduction(draught, propellerDiameter);
            // The correction is applied only when requested and MT has points. Otherwise the hull
            // thrust deduction is returned unchanged.
            if (applyCorrection && MT.Points != null) {
                var correction = new ReferenceCorrection();
                // The uncorrected thrust deduction becomes the default for the correction before it
                // is interpolated at this draught and speed.
                correction.ThdfDefault = thrustDeduction;
                // correction.GetThdf is passed as a method group, so MT evaluates it on this
                // correction instance, which already holds the default.
                thrustDeduction = MT.InterpolateField(correction.GetThdf, draught, 0, speed);
            }
            return thrustDeduction;
        }
        /// <summary>
        /// Power is split evenly across every diesel engine in every train, and each engine's term
        /// is summed and then divided by 3600. Example: power 24000 with 3 engines gives each
        /// engine 8000. With no engines the sum is empty and the result is 0.
        /// </summary>
        public double CalculateRunHours(double power) { 
            var calculation = new SquaredSpeedCalculation();
            // Counts engines across all trains, not trains, so two trains with two engines each
            // give 4.
            var engineCount = PP.PropulsionTrains.SelectMany(train=>train.DieselEngine).Count();
            calculation.Speed = power / engineCount;
            return PP.PropulsionTrains.SelectMany(train=>train.DieselEngine).Sum(engine=>calculation.ComputeSpeedSquaredTerm(engine)) / 3600;
        }
        /// <summary>
        /// Uses the same even split as CalculateRunHours, but the per-engine sum is returned
        /// without the 3600 division.
        /// </summary>
        public double CalculateFuelConsumption(double power) { 
            var calculation = new FuelBucket();
            var engineCount = PP.PropulsionTrains.SelectMany(train=>train.DieselEngine).Count();
            calculation.Speed = power / engineCount;
            return PP.PropulsionTrains.SelectMany(train=>train.DieselEngine).Sum(engine=>calculation.ComputeSpeedFunction(engine));
        }
        public double CalculateRunHours(double power, double additionalRate) {
            // Adds a term linear in power. Example: power 7200 and additionalRate 0.5 add 1 to the
            // base run hours.
            return CalculateRunHours(power) + additionalRate*power / 3600;
        }
        /// <summary>
        /// Fixed-point search for the speed whose engine-summed hourly energy matches target within
        /// 0.1%. Each pass splits the current speed evenly over the engines, sums their hourly
        /// energy and rescales the speed by target over that sum.
        /// </summary>
        public double SolveSpeedForPower(double target) {  
            var iterations = 0;
            int engineCount = PP.PropulsionTrains.SelectMany(train=>train.DieselEngine).Count();
            // Only the starting guess. The loop rescales it, so this value sets where the
            // iteration starts.
            double speed = target / 5.555555555555556e-8; 
            var result = 0.0;
            // result starts at 0, so a positive target always runs at least one pass. A zero
            // target gives NaN here, which fails the comparison, so the loop is skipped and 0 is
            // returned. A negative target also skips the loop.
            while (Math.Abs(result-target)/target > 0.001) { 
                var calculation = new HourlyEnergyCalculation();
                calculation.Speed = speed / engineCount;
                result = PP.PropulsionTrains.SelectMany(train=>train.DieselEngine).Sum(engine=>calculation.ComputeHourlyEnergy(engine));
                // Proportional update. Example: target 100 and result 80 multiply speed by 1.25.
                // If energy were exactly proportional to speed, one pass would converge.
                speed = speed*target / result;
                // iterations is compared before it is incremented, so the exception comes on the
                // 1002nd pass without convergence.
                if (iterations++>1000) throw new LORVETRO.Propulsion.PropulsionModuleException("Propulsion Module: can’t find speed, n propeller not converging");
            }
            return speed;
        }
        public double CalculateDieselPower(double load) {
            // Unlike CalculateRunHours, the load is not divided by the engine count. Every engine
            // receives the full load, and the results are summed.
            var bucket = new PowerBucket();
            bucket.Input = load;
            return PP.PropulsionTrains.SelectMany(train=>train.DieselEngine).Sum(engine=>bucket.ComputeScaledValue(engine));
        }
        public double CalculateFuelRate(double load) {
            // Same pattern as CalculateDieselPower: each engine gets the whole load as Input, and
            // the evaluated values are summed.
            var bucket = new ProfileBucket();
            bucket.Input = load;
            return PP.PropulsionTrains.SelectMany(train=>train.DieselEngine).Sum(engine=>bucket.ComputeEvaluatedValue(engine));
        }
        /// <summary>
        /// Weighted sum of the two fuel amounts. Example: 10 and 5 give 31.144 + 16.03 = 47.174.
        /// </summary>
        public static double CalculateCarbonEmission(double heavyFuelOil, double marineDieselOil) => 3.1144 * heavyFuelOil + 3.206 * marineDieselOil;
        /// <summary>
        /// Arguments reach CalculateCoreValues by position. densityRatio fills metacentricHeight,
        /// power fills speed and ResolvePower's result fills power. heading fills rpm,
        /// airTemperature and seaTemperature fill the water and air temperatures, and foulingFactor
        /// fills airPressure. mode fills waveDirection, and waveHeight fills windDirection.
        /// </summary>
        public void CalculateAnalysis(double? draught,double? trim,double? densityRatio,double? power
                                                     ,double? speed,double? groundSpeed, double? heading,double? propellerSetting
                                                     ,double? airTemperature,double? seaTemperature,double? foulingFactor,int? powerLevel,int? mode
                                                     ,double? windSpeed,double? waveHeight , double? waterDepth , 
                                                     out double? speedPercent,out double? speedPercentFirstCorrection,out double? speedPercentBothCorrections
                                                     ,out double? fuelPercent,out double? fuelPercentFirstCorrection,out double? fuelPercentBothCorrections) { 
            // ValidateInputs is a separate statement, so it runs before any argument conversion
            // below is evaluated.
            ValidateInputs();
            // In this overload the integer power level is mapped through GetWaveHeightFromBeaufort. Every
            // other input goes through the same defaulting as the overload below.
            CalculateCoreValues(RequireNonZero(draught),ValueOrZero(trim),ValueOrOne(densityRatio),RequireFiniteNonZero(power) 
                                             ,ResolvePower(speed,groundSpeed,0,0),RequireNonZeroChecked(heading),propellerSetting,ValueOrFifteen(airTemperature),ValueOrFifteenFallback(seaTemperature) 
                                             ,ValueOrOneIfZero(foulingFactor),GetWaveHeightFromBeaufort(IntValueOrZero(powerLevel)),IntValueOrZeroAlt(mode),ValueOrGivenFallback(windSpeed,0) 
                                             ,ValueOrZeroDouble(waveHeight),ValueOrThousand(waterDepth),out speedPercent,out speedPercentFirstCorrection,out speedPercentBothCorrections,out fuelPercent,out fuelPercentFirstCorrection,out fuelPercentBothCorrections);
        } 
        /// <summary>
        /// Differs from CalculateAnalysis only in the wave-height slot, which takes powerFactor
        /// directly with null as 0, and in mode, which arrives as a double and is rounded.
        /// </summary>
        public void CalculateAnalysisWithCount(double? draught,double? trim, double? densityRatio,double? power
                                                     ,double? speed,double? groundSpeed, double? heading,double? propellerSetting 
                                                     ,double? airTemperature,double? seaTemperature , double? foulingFactor,double? powerFactor 
                                                     ,double? mode,double? windSpeed,double? waveHeight,double? waterDepth, 
                                                     out double? speedPercent,out double? speedPercentFirstCorrection,out double? speedPercentBothCorrections
                                                     ,out double? fuelPercent,out double? fuelPercentFirstCorrection,out double? fuelPercentBothCorrections) { 
            ValidateInputs();
            // Math.Round uses round-half-to-even by default, so a mode of 2.5 becomes 2 and 3.5
            // becomes 4. A null mode becomes 0.
            CalculateCoreValues(RequireNonZero(draught)
                                             ,ValueOrZero(trim),ValueOrOne(densityRatio),RequireFiniteNonZero(power) 
                                             ,ResolvePower(speed,groundSpeed,0,0),RequireNonZeroChecked(heading),propellerSetting,ValueOrFifteen(airTemperature),ValueOrFifteenFallback(seaTemperature) 
                                             ,ValueOrOneIfZero(foulingFactor),powerFactor??0,(int)Math.Round(mode??0),ValueOrGivenFallback(windSpeed,0) 
                                             ,ValueOrZeroDouble(waveHeight),ValueOrThousand(waterDepth),out speedPercent,out speedPercentFirstCorrection,out speedPercentBothCorrections,out fuelPercent,out fuelPercentFirstCorrection,out fuelPercentBothCorrections);
        }
        /// <summary>
        /// Yields six percentages against reference conditions: speed and fuel with resistance
        /// correction only, with torque correction only, and with both. The outputs are null when
        /// the propeller check below fails. A failed operating-point calculation nulls only the
        /// fuel output of its own pass.
        /// </summary>
        public void CalculateCoreValues(double draught,double trim,double metacentricHeight,double speed,
                                                      double power, double rpm, double? pitchPercent,double waterTemperature, double airTemperature,double airPressure,double waveHeight ,int waveDirection ,double windSpeed, 
                                                      double windDirection,  double waterDepth, out double? speedPercent,
                                                      out double? speedPercentFirstCorrection, out double? speedPercentBothCorrections, out double? fuelPercent,out double? fuelPercentFirstCorrection,out double? fuelPercentBothCorrections
                                                  ) { 
            double totalMcr=0;
            var propellerFlag=false;
            foreach (var train in PP.PropulsionTrains ) { 
                // The flag is seeded with its previous value, so PassesPropellerTypeFilter folds
                // over every propeller of every train into a single result.
                propellerFlag = train.Propeller.Aggregate(propellerFlag,DelegateCache.Instance.PassesPropellerTypeFilter);
                foreach (var engine in train.DieselEngine) {
                    // Any engine with a zero (or subnormal) MCR aborts the whole analysis before
                    // any solver runs.
                    if (Math.Abs(engine.DieselEngineMCR) < double.Epsilon) throw new LORVETRO.Propulsion.PropulsionModuleException("Propulsion Module: MCR preset for diesel engines");
                    totalMcr+=engine.DieselEngineMCR;
                }
            }
            // Equivalent to !propellerFlag || pitchPercent != null. A set flag therefore needs a
            // pitch value for the analysis to run.
            if (!propellerFlag || (propellerFlag && pitchPercent!=null)) {  
                double torqueCorrection, resistanceCorrection;
                // Must run before CalculateReferenceValues, because that call overwrites most of
                // these same locals with reference values.
                SolvePropulsion(draught, trim, metacentricHeight, speed, power, rpm, pitchPercent, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, windSpeed, windDirection, waterDepth, out torqueCorrection, out resistanceCorrection);
                double referenceSpeed, referenceDraught,  referencePower, referenceTrueWindSpeed, referenceTrueWindDirection;
                // This overwrites trim, metacentricHeight, temperatures, air pressure, waveHeight,
                // waveDirection and waterDepth with reference values. Every call below therefore uses
                // reference conditions. windSpeed and windDirection still carry the present inputs.
                CalculateReferenceValues(out referenceSpeed, out referenceDraught, out trim, out metacentricHeight, out referencePower, out waterTemperature, out airTemperature, out airPressure, out waveHeight, out waveDirection, out referenceTrueWindSpeed, out referenceTrueWindDirection, out waterDepth);
                // Run hours at reference power serve as the common baseline for the fuel ratios of
                // the second and third passes.
                var referenceRunHours = CalculateRunHours(referencePower);
                // First pass. Only the resistance correction is applied, together with the reference
                // true wind.
                var estimatedSpeed = SolveSpeedFromPower(referenceDraught, trim, metacentricHeight, referencePower, null, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, null, 0, 0, null, windSpeed, windDirection, referenceTrueWindSpeed, referenceTrueWindDirection, waterDepth, 0, resistanceCorrection, null);
                // Example: estimated 14 against reference 15 gives 93.33.
                speedPercent = estimatedSpeed / referenceSpeed * 100;
                // Caught exceptions are gathered here rather than rethrown, so later passes still
                // run. SolveSpeedFromPower is outside every try, so its exceptions still
                // propagate.
                var errors = new List<System.Exception>();
                double operatingPower, operatingLoad;
                // When the corrected speed falls short, the operating point is taken at that
                // slower speed with both corrections zero. The fuel ratio then puts reference run
                // hours over operating run hours.
                if (estimatedSpeed < referenceSpeed) {
                    try { 
                        CalculateOperatingPoint(referenceDraught, trim, metacentricHeight, estimatedSpeed, null, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, null, 0, 0, null, windSpeed, windDirection, waterDepth, 0, 0,out operatingPower,out operatingLoad);
                        // Example: reference run hours 2 and operating run hours 2.5 give 80.
                        fuelPercent = CalculateRunHours(referencePower) / CalculateRunHours(operatingPower) * 100;
                    } catch (System.Exception exception) { 
                        errors.Add(exception);
                        fuelPercent = null; 
                    }
                } else {
                    try { 
                        // At or above reference speed, the operating point is evaluated at
                        // reference speed with this pass's resistance correction. The ratio is
                        // inverted to operating over reference, so 2.2 against 2 gives 110.
                        CalculateOperatingPoint(referenceDraught, trim, metacentricHeight, referenceSpeed, null, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, null, 0, 0, null, windSpeed, windDirection, waterDepth, 0, resistanceCorrection,out operatingPower,out operatingLoad);
                        fuelPercent = CalculateRunHours(operatingPower) / referenceRunHours * 100;
                    } catch (System.Exception exception) { 
                        errors.Add(exception);
                        fuelPercent = null; 
                    }
                }
                // Second pass. Only the torque correction is applied, and the true wind is passed as
                // null.
                estimatedSpeed = SolveSpeedFromPower(referenceDraught, trim, metacentricHeight, referencePower, null, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, null, 0, 0, null, windSpeed, windDirection, null, null, waterDepth, torqueCorrection, 0, null);
                // Same scaling as speedPercent, now for the torque-only estimate.
                speedPercentFirstCorrection = estimatedSpeed / referenceSpeed * 100;
                // Same branch rule as the first pass. Only the correction fed to the
                // reference-speed case changes.
                if (estimatedSpeed < referenceSpeed) {
                    try {
                        CalculateOperatingPoint(referenceDraught, trim, metacentricHeight, estimatedSpeed, null, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, null, 0, 0, null, windSpeed, windDirection, waterDepth, 0, 0, out operatingPower, out operatingLoad);
                        fuelPercentFirstCorrection = referenceRunHours / CalculateRunHours(operatingPower) * 100;
                    } catch (System.Exception exception) { 
                        errors.Add(exception);
                        fuelPercentFirstCorrection = null; 
                    }
                } else {
                    try {
                        // Here the torque correction sits in the first correction slot after
                        // waterDepth and the resistance slot is 0, mirroring the first pass.
                        CalculateOperatingPoint(referenceDraught, trim, metacentricHeight, referenceSpeed, null, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, null, 0, 0, null, windSpeed, windDirection, waterDepth, torqueCorrection, 0, out operatingPower, out operatingLoad);
                        fuelPercentFirstCorrection = CalculateRunHours(operatingPower) / referenceRunHours * 100;
                    } catch (System.Exception exception) { 
                        errors.Add(exception);
                        fuelPercentFirstCorrection = null; 
                    }
                }
                // Third pass: both corrections are applied, and the true wind is null as in the
                // second pass.
                estimatedSpeed = SolveSpeedFromPower(referenceDraught, trim, metacentricHeight, referencePower, null, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, null, 0, 0, null, windSpeed, windDirection, null, null, waterDepth, torqueCorrection, resistanceCorrection, null);
                speedPercentBothCorrections = estimatedSpeed / referenceSpeed * 100;
                if (estimatedSpeed < referenceSpeed) {
                    try {
                        CalculateOperatingPoint(referenceDraught, trim, metacentricHeight, estimatedSpeed, null, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, null, 0, 0, null, windSpeed, windDirection, waterDepth, 0, 0, out operatingPower, out operatingLoad);
                        fuelPercentBothCorrections = referenceRunHours / CalculateRunHours(operatingPower) * 100;
                    } catch (System.Exception exception) { 
                        errors.Add(exception);
                        fuelPercentBothCorrections = null; 
                    }
                } else {
                    try {
                        // Both corrections go to the reference-speed operating point, matching the
                        // solver call of this pass.
                        CalculateOperatingPoint(referenceDraught, trim, metacentricHeight, referenceSpeed, null, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, null, 0, 0, null, windSpeed, windDirection, waterDepth, torqueCorrection, resistanceCorrection, out operatingPower, out operatingLoad);
                        fuelPercentBothCorrections = CalculateRunHours(operatingPower) / referenceRunHours * 100;
                    } catch (System.Exception exception) { 
                        errors.Add(exception);
                        fuelPercentBothCorrections = null; 
                    }
                }
            } else { 
                // Reached only when the propeller flag is set and pitchPercent is null. No solver
                // is called and all six outputs are null.
                speedPercent = null;  
                speedPercentFirstCorrection = null;
                speedPercentBothCorrections = null;
                fuelPercent = null;
                fuelPercentFirstCorrection = null;
                fuelPercentBothCorrections = null;
            }
        }
        /// <summary>
        /// Fills a fixed set of reference conditions. Only power and draught depend on the engines
        /// and performanceReference. The reference speed is then solved from these values.
        /// </summary>
        public void CalculateReferenceValues(out double referenceSpeed, out double draught, out double trim, out double metacentricHeight, 
                                                      out double power, out double waterTemperature,out double airTemperature, out double airPressure, 
                                                      out double waveHeight, out int waveDirection, out double trueWindSpeed, 
                                                      out double trueWindDirection, out double waterDepth) { 
            double totalMcr=0; 
                foreach (var train in PP.PropulsionTrains ) { 
                    foreach (var engine in train.DieselEngine) {
                        // Same zero-MCR check as CalculateCoreValues, so reference values cannot
                        // be built from an engine set that has a zero rating.
                        if (Math.Abs(engine.DieselEngineMCR) < double.Epsilon) throw new LORVETRO.Propulsion.PropulsionModuleException("Propulsion Module: MCR preset for diesel engines");
                        totalMcr+=engine.DieselEngineMCR;
                    }
                }
                // Example: two engines of 8000 at 75% give 12000.
                power = totalMcr*performanceReference.PerformanceReferenceConditionMCRPercent/100;
                // Example: 90% of a midship draft of 10 gives 9.
                draught = performanceReference.PerformanceReferenceConditionSummerDraughtPercent*Hull.MidshipDraft/100;
                // Every out parameter must be assigned before the solver call below can read it.
                // That is why all the fixed values are set first.
                trim = 0;
                metacentricHeight = 1;
                waterTemperature = 15;
                airTemperature = 15;
                airPressure = 1;
                waveHeight = 0;
                waveDirection = 0;
                trueWindSpeed = 0;
                trueWindDirection = 0;
                waterDepth = 9999;
                // The reference speed comes from the same solver, with no wind and no waves.
                referenceSpeed = SolveSpeedFromPower(draught, trim, metacentricHeight, power, null, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, null, 0, 0, null, 0.0, 0.0, trueWindSpeed, trueWindDirection, waterDepth, 0.0, 0, null);
        }
    }
}
