/*
 * Computes ship propulsion figures: the lever setting that reaches a thrust target, with the
 * engine operating points it implies; the thrust a given power can deliver; and the speed at which
 * a given target power is met. CalculatePropulsion loads its inputs into the Solver* fields and
 * root-solves the lever over the first train's combinator range, using
 * ComputeTotalThrustAtTrainRpm, which reads those fields. SolveSpeedFromPower also loads its
 * arguments into the Solver* fields. It then root-solves speed through ComputeThrustResidual and
 * restores every field afterwards. On any exception it falls back to SolveDesignSpeed, an
 * iterative thrust-against-resistance balance built on CalculatePropellerOutput.
 * CalculateSubsystemResult fills in missing inputs and enters through SolveSpeedFromPower.
 */
namespace Routing {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	internal partial class PropulsionCalculator : IVesselModel {
		/// <summary>
		/// Returns total power and mean rpm for the lever whose summed net thrust reaches target,
		/// and appends one operating point per diesel engine. The Solver* fields must be set before
		/// the solver runs, because ComputeTotalThrustAtTrainRpm reads them instead of taking
		/// arguments.
		/// </summary>
		private void CalculatePropulsion(double draught, double trim, double metacentricHeight, double speed, double waterTemperature, double propellerFouling, double hullFouling, out double totalPower, double target, out double rpm, OperatingPointCollection operatingPoints) {
			// The current state is captured so that every exit path can put it back; RestoreState
			// with explicit values then applies this call's inputs.
			PropulsionCalculator.CalculationState savedState = this.SaveState();
			this.RestoreState(draught, trim, metacentricHeight, speed, waterTemperature, hullFouling, propellerFouling);
			this.SolverDraught = draught;
			this.SolverTrim = trim;
			this.SolverMetacentricHeight = metacentricHeight;
			this.SolverSpeed = speed;
			this.SolverWaterTemperature = waterTemperature;
			this.SolverHullFouling = hullFouling;
			this.SolverPropellerFouling = propellerFouling;
			// The searchable lever range comes from the first and last entries of the first
			// train's combinator curve only.
			double firstLever = this.PP.PropulsionTrains[0].CombinatorCurve.Entries[0].LeverControl;
			double lastLever = this.PP.PropulsionTrains[0].CombinatorCurve.Entries.Last<PropulsionTable.Entry>().LeverControl;
			double lever;
			// When even the lowest lever already gives enough thrust, the solver is skipped and
			// that lever is used.
			if (this.ComputeTotalThrustAtTrainRpm(firstLever) >= target) {
				lever = firstLever;
			}
			else {
				// The third argument scales with the top lever, so for lastLever 100 it is 0.01.
				SolverBase solver = new BrentSolverWithValues(new Transform(this.ComputeTotalThrustAtTrainRpm), 5000, lastLever * 0.0001);
				try {
					// The initial guess is the midpoint of the curve and the bracket reaches ten
					// times the top lever; with firstLever 0 and lastLever 100 the guess is 50 and
					// the bracket is 0..1000.
					lever = solver.SolveWithGuessForTarget((firstLever + lastLever) / 2.0, firstLever, lastLever * 10.0, target, true);
				}
				catch (LORVETRO.NorreDor.RootSolver.RootSolverException) {
					// The state is put back before the solver failure is rethrown as a module
					// exception, so callers never see this call's inputs left in the fields.
					this.RestoreState(savedState);
					throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(391819));
				}
			}
			// The state is also restored on success; the power loop below uses the method
			// arguments directly, not the Solver* fields.
			this.RestoreState(savedState);
			totalPower = 0.0;
			double rpmSum = 0.0;
			double power = 0.0;
			// Comparisons against NaN are always false, so for the first propeller the recompute
			// test rests only on CompareSettings against null.
			double previousRpm = double.NaN;
			double previousPitch = double.NaN;
			PropellerModel previousPropeller = null;
			foreach (PropulsionTrain2 train in this.PP.PropulsionTrains) {
				double pitch;
				// The rpm out parameter holds each train's curve rpm during the loop and is
				// replaced by the mean afterwards.
				train.CombinatorCurve.GetByLever(lever, out rpm, out pitch);
				double trainPower = 0.0;
				foreach (PropellerModel propeller in train.Propeller) {
					// When a propeller compares equal to the previous one and rpm and pitch match
					// (double.Epsilon makes this exact equality), the previous propeller's power
					// is added again without recomputation.
					if (propeller.CompareSettings(previousPropeller) != 0 || (Math.Abs(rpm - previousRpm) > double.Epsilon || Math.Abs(pitch - previousPitch) > double.Epsilon)) {
						double wake = ComputeWakeFraction(draught, trim, speed, waterTemperature, propeller.Diameter, hullFouling, true, true, true);
						// Advance ratio J = Va / (n·D) with n in rev/s; for speed 6, wake 0.25,
						// 120 rpm and D 5 this gives 4.5·60/600 = 0.45.
						double advanceRatio = speed * (1.0 - wake) * 60.0 / (rpm * propeller.Diameter);
						double thrustCoefficient = propeller.GetThrustCoefficient(pitch, advanceRatio, propellerFouling);
						double thrustDeduction = ApplyMarginCorrection(draught, speed, propeller.Diameter, true);
						// Thrust = KT·ρ·n²·D⁴ with n² = rpm²/3600, reduced by the thrust deduction
						// factor.
						double thrust = thrustCoefficient * SeawaterDensity * rpm * rpm * propeller.Diameter * propeller.Diameter * propeller.Diameter * propeller.Diameter / 3600.0 * (1.0 - thrustDeduction);
						// Hull efficiency (1 − t)/(1 − w); for t 0.2 and w 0.25 it is 0.8/0.75 ≈
						// 1.067.
						double hullEfficiency = (1.0 - thrustDeduction) / (1.0 - wake);
						double relativeEfficiency = ComputeEfficiency(draught, trim, speed, pitch, propeller.ExpandedBladeAreaRatio, true);
						double openWaterEfficiency = propeller.ComputeEfficiency(pitch, advanceRatio, 0.0, thrustCoefficient, propellerFouling);
						double propulsiveEfficiency = hullEfficiency * relativeEfficiency * openWaterEfficiency * this.ShaftingEfficiency;
						// Delivered power is thrust times speed over the product of hull, relative
						// rotative, open-water and shafting efficiencies; negative results are
						// clamped to zero.
						power = thrust * speed / propulsiveEfficiency;
						if (power < 0.0) {
							power = 0.0;
						}
					}
					trainPower += power;
					previousPropeller = propeller;
				}
				previousRpm = rpm;
				previousPitch = pitch;
				rpmSum += rpm;
				totalPower += trainPower;
				// Propeller power plus the train's average generator load is shared equally among
				// its engines, and each engine is recorded at the train's rpm.
				double engineLoad = (trainPower + train.AverageGeneratorLoad) / (double)train.DieselEngine.Count;
				foreach (EngineModel engine in train.DieselEngine) {
					operatingPoints.Add(new OperatingPoint(engine, engineLoad, rpm));
				}
			}
			// The reported rpm is the plain mean over trains, so trains at 110 and 120 rpm give
			// 115.
			rpm = rpmSum / (double)this.PP.PropulsionTrains.Count;
		}

		/// <summary>
		/// One train always gives Standard. With two trains, Standard is returned when the
		/// mechanism is null or 0, or when either curve is missing; mechanism 1 gives Alternative,
		/// 2 gives Extended, and any other value throws. A null train list, and any other train
		/// count, also throws.
		/// </summary>
		private PropulsionCalculator.OperatingMode ResolveControlMode() {
			if (this.PP.PropulsionTrains == null) {
				throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(392431));
			}
			switch (this.PP.PropulsionTrains.Count) {
			case 1:
				return PropulsionCalculator.OperatingMode.Standard;
			case 2:
				if (this.PP.TrainsControlMechanism != null && this.PP.TrainsControlMechanism != 0 && this.PP.PropulsionTrains[0].CombinatorCurve != null && this.PP.PropulsionTrains[1].CombinatorCurve != null) {
					int? trainsControlMechanism = this.PP.TrainsControlMechanism;
					if (trainsControlMechanism == 1) {
						return PropulsionCalculator.OperatingMode.Alternative;
					}
					if (trainsControlMechanism == 2) {
						return PropulsionCalculator.OperatingMode.Extended;
					}
					throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(392101));
				}
				return PropulsionCalculator.OperatingMode.Standard;
			}
			throw new LORVETRO.Propulsion.PropulsionModuleException(ResourceStrings.GetString(392293));
		}

		/// <summary>
		/// Every train is driven at the rpm of the first train's curve for this lever, and pitch is
		/// looked up by rpm on each train. Unlike ComputeTotalThrustAtTrainRpm, the rpm of the first train is
		/// used for every propeller.
		/// </summary>
		private double ComputeTotalThrust(double lever) {
			double total = 0.0;
			double thrust = 0.0;
			double previousPitch = double.NaN;
			PropellerModel previousPropeller = null;
			double rpm;
			double pitch;
			this.PP.PropulsionTrains[0].CombinatorCurve.GetByLever(lever, out rpm, out pitch);
			foreach (PropulsionTrain2 train in this.PP.PropulsionTrains) {
				double trainRpm;
				train.CombinatorCurve.GetByRpm(rpm, out trainRpm, out pitch);
				foreach (PropellerModel propeller in train.Propeller) {
					// Rpm is absent from this test because every train runs at the rpm taken from
					// the first train's curve.
					if (propeller.CompareSettings(previousPropeller) != 0 || Math.Abs(pitch - previousPitch) > double.Epsilon) {
						double wake = ComputeWakeFraction(this.SolverDraught, this.SolverTrim, this.SolverSpeed, this.SolverWaterTemperature, propeller.Diameter, this.SolverHullFouling, true, true, true);
						double advanceRatio = this.SolverSpeed * (1.0 - wake) * 60.0 / (rpm * propeller.Diameter);
						double grossThrust = propeller.GetThrustCoefficient(pitch, advanceRatio, this.SolverPropellerFouling) * SeawaterDensity * rpm * rpm * propeller.Diameter * propeller.Diameter * propeller.Diameter * propeller.Diameter / 3600.0;
						double thrustDeduction = ApplyMarginCorrection(this.SolverDraught, this.SolverSpeed, propeller.Diameter, true);
						thrust = grossThrust * (1.0 - thrustDeduction);
					}
					total += thrust;
					previousPropeller = propeller;
				}
				previousPitch = pitch;
			}
			return total;
		}

		/// <summary>
		/// The objective for the lever solve in CalculatePropulsion: each train is looked up at the
		/// lever on its own curve and the net thrusts are summed. Conditions come from the Solver*
		/// fields.
		/// </summary>
		private double ComputeTotalThrustAtTrainRpm(double lever) {
			double total = 0.0;
			double thrust = 0.0;
			double previousRpm = double.NaN;
			double previousPitch = double.NaN;
			PropellerModel previousPropeller = null;
			foreach (PropulsionTrain2 train in this.PP.PropulsionTrains) {
				double rpm;
				double pitch;
				train.CombinatorCurve.GetByLever(lever, out rpm, out pitch);
				foreach (PropellerModel propeller in train.Propeller) {
					// As in the power loop, an identical propeller at unchanged rpm and pitch
					// reuses the previous net thrust.
					if (propeller.CompareSettings(previousPropeller) != 0 || Math.Abs(rpm - previousRpm) > double.Epsilon || Math.Abs(pitch - previousPitch) > double.Epsilon) {
						double wake = ComputeWakeFraction(this.SolverDraught, this.SolverTrim, this.SolverSpeed, this.SolverWaterTemperature, propeller.Diameter, this.SolverHullFouling, true, true, true);
						double advanceRatio = this.SolverSpeed * (1.0 - wake) * 60.0 / (rpm * propeller.Diameter);
						double grossThrust = propeller.GetThrustCoefficient(pitch, advanceRatio, this.SolverPropellerFouling) * SeawaterDensity * rpm * rpm * propeller.Diameter * propeller.Diameter * propeller.Diameter * propeller.Diameter / 3600.0;
						double thrustDeduction = ApplyMarginCorrection(this.SolverDraught, this.SolverSpeed, propeller.Diameter, true);
						thrust = grossThrust * (1.0 - thrustDeduction);
					}
					total += thrust;
					previousPropeller = propeller;
				}
				previousRpm = rpm;
				previousPitch = pitch;
			}
			return total;
		}

		/// <summary>
		/// After validation, every nullable input passes through its helper. Wave height is derived
		/// from the Beaufort number, and wind speed is passed as the relative wind. Pitch percent,
		/// wave and swell periods, true wind and the initial speed are null, and swell height and
		/// direction are zero, so relative wind is not recomputed per trial speed.
		/// </summary>
		public double CalculateSubsystemResult(double? draught, double? trim, double? metacentricHeight, double? targetValue, double? alternativeTargetValue, double? waterTemperature, double? airTemperature, double? airPressure, int? beaufortNumber, int? waveDirection, double? windSpeed, double? windDirection, double? waterDepth, double? propellerFouling, double? hullFouling) {
			ValidateInputs();
			return this.SolveSpeedFromPower(RequireNonZero(draught), ValueOrZero(trim), ValueOrOne(metacentricHeight), ResolvePower(targetValue, alternativeTargetValue, new double?(0.0), new double?(0.0)), default(double?), ValueOrFifteen(waterTemperature), ValueOrFifteenFallback(airTemperature), ValueOrOneIfZero(airPressure), GetWaveHeightFromBeaufort(IntValueOrZero(beaufortNumber)), IntValueOrZeroAlt(waveDirection), default(double?), 0.0, 0, default(double?), ValueOrGivenFallback(windSpeed, 0.0), ValueOrZeroDouble(windDirection), default(double?), default(double?), ValueOrThousand(waterDepth), ValueOrZeroPlain(propellerFouling), ValueOrZeroSimple(hullFouling), default(double?));
		}

		/// <summary>
		/// The function whose value SolveSpeedFromPower drives to the target power. For speeds of
		/// zero or below it returns 0 without calling CalculateOperatingPoint.
		/// </summary>
		private double ComputeThrustResidual(double speed) {
			double result = 0.0;
			// When both true wind values are set, the relative wind speed and direction are
			// recomputed for this speed and written back to the fields.
			if (this.SolverTrueWindSpeed.HasValue && this.SolverTrueWindDirection.HasValue) {
				WindModel2.ComputeResultantVector(speed, 0.0, this.SolverTrueWindSpeed.Value, this.SolverTrueWindDirection.Value, out this.SolverRelativeWindSpeed, out this.SolverRelativeWindDirection);
			}
			if (speed > 0.0) {
				double secondaryResult;
				CalculateOperatingPoint(this.SolverDraught, this.SolverTrim, this.SolverMetacentricHeight, speed, this.SolverPitchPercent, this.SolverWaterTemperature, this.SolverAirTemperature, this.SolverAirPressure, this.SolverWaveHeight, (double)this.SolverWaveDirection, this.SolverWavePeriod, this.SolverSwellHeight, (double)this.SolverSwellDirection, this.SolverSwellPeriod, this.SolverRelativeWindSpeed, this.SolverRelativeWindDirection, this.SolverWaterDepth, this.SolverPropellerFouling, this.SolverHullFouling, out result, out secondaryResult);
			}
			return result;
		}

		/// <summary>
		/// A fallback solver that moves speed in proportion to the thrust surplus and returns that
		/// speed. A targetPower of zero or below returns 0 at once.
		/// </summary>
		public double SolveDesignSpeed(double draught, double trim, double metacentricHeight, double targetPower, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, int waveDirection, double? wavePeriod, double swellHeight, int swellDirection, double? swellPeriod, double relativeWindSpeed, double relativeWindDirection, double? trueWindSpeed, double? trueWindDirection, double waterDepth, double propellerFouling, double hullFouling, double? initialSpeed) {
			// Mass is displacement volume times seawater density; it damps each speed step.
			double mass = this.Hull.GetDisplacementVolume(draught) * SeawaterDensity;
			double speed = initialSpeed ?? 1.0;
			double currentRelativeWindSpeed = relativeWindSpeed;
			double currentRelativeWindDirection = relativeWindDirection;
			if (targetPower <= 0.0) {
				return 0.0;
			}
			double? previousBalance = default(double?);
			double resistance = 0.0;
			double thrust = 0.0;
			int iterations = 0;
			double stepFactor = 60.0;
			double step = 0.0;
			// Iteration continues on the first pass and while resistance is negative. Otherwise it
			// continues only while the imbalance exceeds 0.0001 of |resistance| + |thrust| and the
			// last step exceeds 0.0001. In every case it stops after 1000 iterations.
			while ((!previousBalance.HasValue || resistance < 0.0 || (Math.Abs(previousBalance.Value) > 0.0001 * (Math.Abs(resistance) + Math.Abs(thrust)) && Math.Abs(step) > 0.0001)) && iterations < 1000) {
				iterations++;
				if (trueWindSpeed.HasValue && trueWindDirection.HasValue) {
					WindModel2.ComputeResultantVector(speed, 0.0, trueWindSpeed.Value, trueWindDirection.Value, out currentRelativeWindSpeed, out currentRelativeWindDirection);
				}
				resistance = CalculateTotalResistance(draught, trim, metacentricHeight, speed, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, wavePeriod, swellHeight, swellDirection, swellPeriod, currentRelativeWindSpeed, currentRelativeWindDirection, waterDepth, hullFouling);
				double rpm;
				this.CalculatePropellerOutput(draught, trim, metacentricHeight, speed, targetPower, pitchPercent, waterTemperature, propellerFouling, hullFouling, out thrust, out rpm);
				double balance = thrust - resistance;
				// A sign change in the balance means the speed overshot, so the step factor
				// shrinks by 1.6: 60, then 37.5, then 23.4375.
				if (previousBalance.HasValue && previousBalance.Value * balance < 0.0) {
					stepFactor /= 1.6;
				}
				// A surplus of 5000 with stepFactor 60 and mass 1e7 moves speed by 0.03.
				step = balance * stepFactor / mass;
				speed += step;
				previousBalance = new double?(balance);
			}
			return speed;
		}

		/// <summary>
		/// Splits power equally over all propellers. For each propeller it picks the rpm that
		/// maximises open-water times relative rotative efficiency and adds η·P/V as thrust. Only
		/// Standard mode is supported, and rpm ends as the best rpm of the last propeller.
		/// </summary>
		public void CalculatePropellerOutput(double draught, double trim, double metacentricHeight, double speed, double power, double? pitchPercent, double waterTemperature, double propellerFouling, double hullFouling, out double thrust, out double rpm) {
			int propellerCount = this.CountPropellers();
			// Pitch percent becomes a factor, so 80 gives 0.8; null leaves the nominal pitch
			// unscaled.
			double? pitchScale = pitchPercent / 100.0;
			double pitchFactor = pitchScale.HasValue ? pitchScale.GetValueOrDefault() : 1.0;
			PropulsionCalculator.OperatingMode mode = this.ResolveControlMode();
			rpm = 0.0;
			if (mode != PropulsionCalculator.OperatingMode.Standard) {
				throw new NotSupportedException();
			}
			thrust = 0.0;
			double powerPerPropeller = power / (double)propellerCount;
			foreach (PropulsionTrain2 train in this.PP.PropulsionTrains) {
				foreach (PropellerModel propeller in train.Propeller) {
					double thrustDeduction = ApplyMarginCorrection(draught, speed, propeller.Diameter, true);
					double wake = ComputeWakeFraction(draught, trim, speed, waterTemperature, propeller.Diameter, hullFouling, true, true, true);
					double hullEfficiency = (1.0 - thrustDeduction) / (1.0 - wake);
					double advanceSpeed = speed * (1.0 - wake);
					double bestEfficiency = 0.0;
					if (train.CombinatorCurve == null) {
						// With no combinator curve, rpm is swept in steps of 1 from minRpm up
						// to maxRpm.
						double candidateRpm = this.minRpm.GetValueOrDefault();
						// The sweep starts at minRpm, or 0 when it is null, and includes maxRpm.
						while (candidateRpm <= this.maxRpm) {
							double advanceRatio = advanceSpeed / (candidateRpm / 60.0 * propeller.Diameter);
							double openWaterEfficiency = propeller.ComputeEfficiency(propeller.Pitch * pitchFactor / propeller.Diameter, advanceRatio, propellerFouling);
							double relativeEfficiency = ComputeEfficiency(draught, trim, speed, propeller.Pitch * pitchFactor / propeller.Diameter, propeller.ExpandedBladeAreaRatio, true);
							if (openWaterEfficiency * relativeEfficiency > bestEfficiency) {
								bestEfficiency = openWaterEfficiency * relativeEfficiency;
								rpm = candidateRpm;
							}
							candidateRpm += 1.0;
						}
					}
					else {
						foreach (PropulsionTable.Entry entry in train.CombinatorCurve.Entries) {
							double advanceRatio = advanceSpeed / (entry.RPM / 60.0 * propeller.Diameter);
							// Curve entries whose advance ratio exceeds 1 are left out of the
							// search.
							if (!(advanceRatio > 1.0)) {
								double openWaterEfficiency = propeller.ComputeEfficiency(entry.PDR * pitchFactor, advanceRatio, propellerFouling);
								double relativeEfficiency = ComputeEfficiency(draught, trim, speed, entry.PDR * pitchFactor, propeller.ExpandedBladeAreaRatio, true);
								if (openWaterEfficiency * relativeEfficiency > bestEfficiency) {
									bestEfficiency = openWaterEfficiency * relativeEfficiency;
									rpm = entry.RPM;
								}
							}
						}
					}
					// The combined efficiency is capped at 1 before shafting and hull efficiency
					// are applied.
					if (bestEfficiency > 1.0) {
						bestEfficiency = 1.0;
					}
					double propulsiveEfficiency = bestEfficiency * this.ShaftingEfficiency * hullEfficiency;
					// Thrust is delivered power over speed; for η 0.6, 5,000,000 per propeller and
					// speed 6 this adds 500,000.
					thrust += propulsiveEfficiency * powerPerPropeller / speed;
				}
			}
		}

		private int CountPropellers() {
			List<PropulsionTrain2> propulsionTrains = this.PP.PropulsionTrains;
			if (propulsionTrains == null) {
				return 0;
			}
			// Counts the items the cached selector yields across all trains; the delegate is
			// created once and stored for later calls.
			return Enumerable.Count<PropellerModel>(Enumerable.SelectMany<PropulsionTrain2, PropellerModel>(propulsionTrains, PropulsionCalculator.DelegateCache.TorquePropellers ?? (PropulsionCalculator.DelegateCache.TorquePropellers = new Func<PropulsionTrain2, IEnumerable<PropellerModel>>(PropulsionCalculator.DelegateCache.Instance.SelectPropellersForWake))));
		}

		/// <summary>
		/// Root-solves the speed at which ComputeThrustResidual reaches targetPower. A near-zero
		/// targetPower returns 0 without touching state, and any exception switches to
		/// SolveDesignSpeed with the same arguments.
		/// </summary>
		public double SolveSpeedFromPower(double draught, double trim, double metacentricHeight, double targetPower, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, int waveDirection, double? wavePeriod, double swellHeight, int swellDirection, double? swellPeriod, double relativeWindSpeed, double relativeWindDirection, double? trueWindSpeed, double? trueWindDirection, double waterDepth, double propellerFouling, double hullFouling, double? initialSpeed) {
			double result;
			try {
				double speed = 0.0;
				if (Math.Abs(targetPower) < double.Epsilon) {
					result = speed;
				}
				else {
					// Every Solver* field is snapshotted because ComputeThrustResidual reads them
					// all and overwrites the relative wind fields.
					double savedDraught = this.SolverDraught;
					double savedTrim = this.SolverTrim;
					double savedMetacentricHeight = this.SolverMetacentricHeight;
					double? savedPitchPercent = this.SolverPitchPercent;
					double savedWaterTemperature = this.SolverWaterTemperature;
					double savedAirTemperature = this.SolverAirTemperature;
					double savedAirPressure = this.SolverAirPressure;
					double savedWaveHeight = this.SolverWaveHeight;
					int savedWaveDirection = this.SolverWaveDirection;
					double? savedWavePeriod = this.SolverWavePeriod;
					double savedSwellHeight = this.SolverSwellHeight;
					int savedSwellDirection = this.SolverSwellDirection;
					double? savedSwellPeriod = this.SolverSwellPeriod;
					double savedRelativeWindSpeed = this.SolverRelativeWindSpeed;
					double savedRelativeWindDirection = this.SolverRelativeWindDirection;
					double? savedTrueWindSpeed = this.SolverTrueWindSpeed;
					double? savedTrueWindDirection = this.SolverTrueWindDirection;
					double savedWaterDepth = this.SolverWaterDepth;
					double savedPropellerFouling = this.SolverPropellerFouling;
					double savedHullFouling = this.SolverHullFouling;
					this.SolverDraught = draught;
					this.SolverTrim = trim;
					this.SolverMetacentricHeight = metacentricHeight;
					this.SolverPitchPercent = pitchPercent;
					this.SolverWaterTemperature = waterTemperature;
					this.SolverAirTemperature = airTemperature;
					this.SolverAirPressure = airPressure;
					this.SolverWaveHeight = waveHeight;
					this.SolverWaveDirection = waveDirection;
					this.SolverWavePeriod = wavePeriod;
					this.SolverSwellHeight = swellHeight;
					this.SolverSwellDirection = swellDirection;
					this.SolverSwellPeriod = swellPeriod;
					this.SolverRelativeWindSpeed = relativeWindSpeed;
					this.SolverRelativeWindDirection = relativeWindDirection;
					this.SolverTrueWindSpeed = trueWindSpeed;
					this.SolverTrueWindDirection = trueWindDirection;
					this.SolverWaterDepth = waterDepth;
					this.SolverPropellerFouling = propellerFouling;
					this.SolverHullFouling = hullFouling;
					try {
						// With no earlier result, the start guess is 0.05·√(g·Lwl); a waterline
						// length of 100 with g 9.81 gives about 1.57.
						if (double.IsNaN(this.LastRootResult)) {
							this.LastRootResult = 0.05 * Math.Sqrt(Gravity * this.Hull.GetWaterlineLength(draught));
						}
						if (double.IsNaN(this.MinimumRootEstimate)) {
							this.MinimumRootEstimate = 0.05 * Math.Sqrt(Gravity * this.Hull.GetWaterlineLength(draught));
						}
						// Without an explicit initial speed, the last solved speed is used, but
						// never below the minimum estimate.
						if (!initialSpeed.HasValue) {
							initialSpeed = new double?(this.LastRootResult);
							if (initialSpeed.Value < this.MinimumRootEstimate) {
								initialSpeed = new double?(this.MinimumRootEstimate);
							}
						}
						// The bracket extends 0.25 above the guess and at most 0.25 below it,
						// never more than half the guess: 1.57 gives 1.32..1.82, and 0.3 gives
						// 0.15..0.55.
						double lowerBound = initialSpeed.Value - Math.Min(0.25, initialSpeed.Value * 0.5);
						double upperBound = initialSpeed.Value + 0.25;
						// With a positive ConvergenceTolerance, an Information-level solver
						// failure doubles the tolerance and retries. The attempts run at 0.001 to
						// 0.256 times ConvergenceTolerance, nine in all, before any failure is
						// rethrown.
						double tolerance = ConvergenceTolerance * 0.001;
						bool solved;
						do {
							solved = true;
							SolverBase solver = new BrentSolverWithValues(new Transform(this.ComputeThrustResidual), 500, tolerance);
							try {
								speed = solver.SolveWithGuessForTarget(initialSpeed.Value, lowerBound, upperBound, targetPower, true);
							}
							catch (LORVETRO.NorreDor.RootSolver.RootSolverException ex) {
								if (ex.Type == LogLevel.Information && tolerance < 0.25 * ConvergenceTolerance) {
									tolerance *= 2.0;
									solved = false;
								}
								else {
									throw new LORVETRO.Propulsion.PropulsionModuleException(string.Concat(ResourceStrings.GetString(392567), ex.Message));
								}
							}
						} while (!solved);
						// The raw solution is kept as the next start guess before negative speeds
						// are clamped to zero.
						this.LastRootResult = speed;
						if (speed < 0.0) {
							speed = 0.0;
						}
						result = speed;
					}
					finally {
						// The instance fields are restored on every exit, also when the solver throws and
						// SolveDesignSpeed, which takes its inputs as arguments, runs instead.
						this.SolverDraught = savedDraught;
						this.SolverTrim = savedTrim;
						this.SolverMetacentricHeight = savedMetacentricHeight;
						this.SolverPitchPercent = savedPitchPercent;
						this.SolverWaterTemperature = savedWaterTemperature;
						this.SolverAirTemperature = savedAirTemperature;
						this.SolverAirPressure = savedAirPressure;
						this.SolverWaveHeight = savedWaveHeight;
						this.SolverWaveDirection = savedWaveDirection;
						this.SolverWavePeriod = savedWavePeriod;
						this.SolverSwellHeight = savedSwellHeight;
						this.SolverSwellDirection = savedSwellDirection;
						this.SolverSwellPeriod = savedSwellPeriod;
						this.SolverRelativeWindSpeed = savedRelativeWindSpeed;
						this.SolverRelativeWindDirection = savedRelativeWindDirection;
						this.SolverTrueWindSpeed = savedTrueWindSpeed;
						this.SolverTrueWindDirection = savedTrueWindDirection;
						this.SolverWaterDepth = savedWaterDepth;
						this.SolverPropellerFouling = savedPropellerFouling;
						this.SolverHullFouling = savedHullFouling;
					}
				}
			}
			catch (Exception)
			{
				// The fallback receives the original arguments; anything it throws, such as
				// NotSupportedException for non-Standard modes, propagates to the caller.
				result = this.SolveDesignSpeed(draught, trim, metacentricHeight, targetPower, pitchPercent, waterTemperature, airTemperature, airPressure, waveHeight, waveDirection, wavePeriod, swellHeight, swellDirection, swellPeriod, relativeWindSpeed, relativeWindDirection, trueWindSpeed, trueWindDirection, waterDepth, propellerFouling, hullFouling, initialSpeed);
			}
			return result;
		}
	}
}
