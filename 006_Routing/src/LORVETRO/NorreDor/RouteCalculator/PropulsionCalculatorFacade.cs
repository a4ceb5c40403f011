/*
 * Computes power, shaft speed, fuel and speed figures for a vessel by wrapping one active
 * PropulsionCalculator, chosen from a dictionary of calculators keyed by propulsion plant ID.
 * Callers set a vessel model and pick a plant, then call ComputePropulsion, SolveSpeedForPower or
 * ComputeRequiredSpeed. Those methods turn a heading in radians, a weather snapshot and debugger
 * switches into arguments for the active calculator, together with fouling and engine coefficients
 * cached at PerformanceModelTime. ComputeSensitivity and ComputeBracketSlope take
 * finite-difference slopes of fuel rate divided by speed against inverse speed. SolveSpeedBoundary
 * and FindOptimalSpeed hand those slopes to a Brent root solver through static fields that hold
 * the current inputs. ComputeVoyageAverages replays logged vessel states to integrate fuel and
 * average wind and wave loads over time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Routing;
using LORVETRO.NorreDor.Data;
using LORVETRO.Propulsion;
using LORVETRO.NorreDor.RootSolver;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// Function Class which calculates power, RPM and fuel figures.
    /// This is the facade class for vessel models
    /// The facade hides the complexity of multiple classes by providing a single interface for
    /// common functionality. For the Route Calculator this class also handles wind and wave calculations.
    /// </summary>
    [Serializable()]
    public class PropulsionCalculatorFacade : ICloneable
    {
        #region Fields

        /// <summary>
        /// Dividing a heading in radians by this gives degrees, and multiplying degrees by it gives
        /// radians; the bearing deltas taken from GeoMath below are handled in degrees.
        /// </summary>
        private const double degTorad = Math.PI / 180.0;

        /// <summary>
        /// Propeller and hull fouling coefficients and the engine coefficient, read from pm by the
        /// PerformanceModelTime setter and zero when pm is null; the first two go into every
        /// operating-point and speed solve, the third only into ComputeFuelRate.
        /// </summary>
        private double dKQFouling;
        private double cFFouling;
        private double _dSFOC;
        /// <summary>
        /// Active calculator that every compute method dereferences, so a plant must be active
        /// before any of them is called; null until SelectPlant, SetVesselModel or CopyFrom sets
        /// it.
        /// </summary>
        private PropulsionCalculator pm;
        private DateTime performanceModelTime;
        /// <summary>
        /// ID of the plant last chosen through SelectPlant; -1 means none, so SelectPlant with any
        /// other ID loads a plant.
        /// </summary>
        private int plantID = -1;

        #endregion

        #region Constructors - initialisers

        /// <summary>
        /// Init with a null model does nothing, so this leaves the dictionary empty, pm null and
        /// all coefficients 0 until SetVesselModel is called.
        /// </summary>
        public PropulsionCalculatorFacade()
        {
            PMCollection = new Dictionary<int, PropulsionCalculator>();
            UsedFromSeaPlanner = false;
            Init(null, UsedFromSeaPlanner);
        }

        /// <summary>
        /// Same as the parameterless constructor, but records the planner flag that later builds
        /// pass on to ShipPerformanceBuilder.
        /// </summary>
        public PropulsionCalculatorFacade(bool usedFromSeaPlanner)
        {
            PMCollection = new Dictionary<int, PropulsionCalculator>();
            UsedFromSeaPlanner = usedFromSeaPlanner;
            Init(null, usedFromSeaPlanner);
        }


        /// <summary>
        /// Builds one calculator per plant through the three-argument Init, which also sets
        /// PerformanceModelTime to now; pm stays null until SelectPlant or SetVesselModel.
        /// vesselModel must not be null, since Init reads its PropulsionPlants.
        /// </summary>
        public PropulsionCalculatorFacade(VesselModel vesselModel, bool useDefaultEnergyEfficiencyFactor, bool usedFromSeaPlanner, bool useWindForce)
        {
            PMCollection = new Dictionary<int, PropulsionCalculator>();
            UsedFromSeaPlanner = usedFromSeaPlanner;
            Init(vesselModel, useDefaultEnergyEfficiencyFactor, useWindForce);
        }

        #endregion

        [System.Diagnostics.DebuggerHidden()]
        public VesselModel VesselModel { get; private set; }
        [System.Diagnostics.DebuggerHidden()]
        internal PropulsionCalculator ActivePerformanceModel
        {
            get { return pm; }
            set { pm = value; }
        }
        [System.Diagnostics.DebuggerHidden()]
        internal Dictionary<int, PropulsionCalculator> PMCollection { get; set; }
        [System.Diagnostics.DebuggerHidden()]
        public double Draught { get; set; }
        [System.Diagnostics.DebuggerHidden()]
        public double Trim { get; set; }
        [System.Diagnostics.DebuggerHidden()]
        public bool UsedFromSeaPlanner { get; set; }

        /// <summary>
        /// Setting this, even to its current value, reloads the three cached coefficients from pm;
        /// the class reassigns it to itself after each change of pm for that reason.
        /// </summary>
        public DateTime PerformanceModelTime
        {
            get
            {
                return performanceModelTime;
            }

            set
            {
                performanceModelTime = value;
                if (pm != null)
                {
                    cFFouling = pm.GetHullCoefficient(performanceModelTime);
                    dKQFouling = pm.GetPropellerCoefficient(performanceModelTime);
                    _dSFOC = pm.GetEngineCoefficient(performanceModelTime);
                }
                else
                {
                    cFFouling = 0;
                    dKQFouling = 0;
                    _dSFOC = 0;
                }
            }
        }

        /// <summary>
        /// Rebuilds the per-plant dictionary, then builds a separate calculator for the vessel's
        /// single plant as the active model. plantID is left as it was. A null model only clears
        /// VesselModel and keeps the old calculators and pm.
        /// </summary>
        public void SetVesselModel(VesselModel vesselModel, bool useWindForce)
        {
            VesselModel = vesselModel;
            if (VesselModel != null)
            {
                Init(VesselModel, useWindForce, false);
                // GetSinglePlant picks the same plant that IsNoonSpeedPropulsionPlant tests for
                // and that ComputeVoyageAverages activates.
                PropulsionPlant propPlant = ShipPerformanceBuilder.GetSinglePlant(VesselModel.PropulsionPlants);
                pm = ShipPerformanceBuilder.Build(VesselModel, propPlant, UsedFromSeaPlanner, useWindForce, false);

                // Init set the time while the previous pm was still active, so this reassignment
                // reloads the coefficients from the newly built pm.
                PerformanceModelTime = performanceModelTime;
            }
        }

        /// <summary>
        /// Same as the other overload, but the active model is built for the plant passed in, which
        /// is used as given and not looked up in PMCollection.
        /// </summary>
        public void SetVesselModel(VesselModel vesselModel, PropulsionPlant planningPropulsionPlant, bool useWindForce)
        {
            VesselModel = vesselModel;
            if (VesselModel != null)
            {
                Init(VesselModel, useWindForce, false);
                pm = ShipPerformanceBuilder.Build(VesselModel, planningPropulsionPlant, UsedFromSeaPlanner, useWindForce, false);

                PerformanceModelTime = performanceModelTime;
            }
        }

        private void Init(VesselModel vesselModel, bool usedFromSeaPlanner)
        {
            if (vesselModel != null)
            {
                pm = ShipPerformanceBuilder.Build(vesselModel, true, usedFromSeaPlanner);
                PerformanceModelTime = performanceModelTime;
                VesselModel = vesselModel;
            }
        }

        /// <summary>
        /// Clears and refills PMCollection with one calculator per plant; when two plants share an
        /// ID, the first one's calculator is kept. The dictionary is cleared before the check
        /// below, so after that exception it is empty.
        /// </summary>
        private void Init(VesselModel vesselModel, bool useWindForce, bool isDeficientData)
        {
            VesselModel = vesselModel;
            PMCollection.Clear();
            int numberOfPowerTrains = 0;
            foreach (var propulsionPlant in VesselModel.PropulsionPlants)
            {
                numberOfPowerTrains++;
                if (!PMCollection.ContainsKey(propulsionPlant.ID))
                {
                    PropulsionCalculator performance = ShipPerformanceBuilder.Build(VesselModel, propulsionPlant, UsedFromSeaPlanner, useWindForce, isDeficientData);
                    PMCollection.Add(propulsionPlant.ID, performance);
                }
            }
            // Only a vessel with no plants at all, combined with wind force, raises this; the
            // counter includes plants skipped as duplicates.
            if (numberOfPowerTrains == 0 && useWindForce)
            {
                throw new PropulsionModuleException("There are no power train based performance models");
            }
            // The reload here reads from whatever pm is at this moment, which may be the previous
            // calculator or null.
            PerformanceModelTime = DateTime.Now;
        }

        /// <summary>
        /// With pm null the setter reset zeroes the three coefficients, and plantID -1 makes the
        /// next SelectPlant reload even the previously active ID; compute methods need a plant
        /// selected again afterwards.
        /// </summary>
        public void ClearActivePlant()
        {
            pm = null;
            PerformanceModelTime = performanceModelTime;
            plantID = -1;
        }

        /// <summary>
        /// Activates the plant defined by the corresponding power train. It returns true if the corresponding plant has been changed.
        /// If the new plant is already activated, it returns false and does nothing.
        /// </summary>
        /// <param name="powerTrain"></param>
        /// <returns></returns>
        public bool SelectPlant(int powerTrain)
        {
            // Reselecting the active ID returns false without touching pm or the cached
            // coefficients.
            if (powerTrain != plantID)
            {
                // TryGetValue writes pm directly, so on a miss pm has been set to null before the
                // exception is thrown, while plantID still holds the previous ID.
                if (!PMCollection.TryGetValue(powerTrain, out pm))
                {
                    throw new KeyNotFoundException("Unknown power train: " + powerTrain.ToString());
                }
                // Reloads the fouling coefficients from the selected plant at the current model
                // time.
                PerformanceModelTime = performanceModelTime;
                plantID = powerTrain;
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for the plant that noon-report speeds are taken with: the single or default plant
        /// of the vessel model.
        /// </summary>
        public bool IsNoonSpeedPropulsionPlant(int powerTrain)
        {
            // Needs VesselModel set; compares against the plant that GetSinglePlant returns for
            // the vessel's plants.
            return ShipPerformanceBuilder.GetSinglePlant(VesselModel.PropulsionPlants).ID == powerTrain;
        }

        /// <summary>
        /// ZeroLimit, UnitFactor, LowestLimit and HighestLimit ignore absolute and return fixed
        /// values: 0, 1 and the two ends of the double range.
        /// </summary>
        public double ZeroLimit(bool absolute)
        {
            return 0.0;
        }

        public double UnitFactor(bool absolute)
        {
            return 1.0;
        }

        /// <summary>
        /// Gets the maximum power limit known by the underlying model.
        /// </summary>
        /// <param name="absolute"> If false, all plants are considered, otherwise only the current performance model is taken into account.</param>
        /// <returns></returns>
        public double MaxPowerLimit(bool absolute)
        {
            // Appending 0 keeps Max from throwing on an empty dictionary and keeps the result
            // non-negative; for plants rated 8000 and 12000 the result is 12000, and with absolute
            // set and no active model it is 0.
            double val = 0.0;
            if (!absolute)
                // take into account all models
                val = PMCollection.Select(a => a.Value.TotalMcr).Concat(new[] { val }).Max();
            else
                // take current model only
                if (pm != null)
                    val = pm.TotalMcr;
            return val;
        }

        /// <summary>
        /// Gets the minimum power limit known by the underlying model.
        /// If there are no plants this returns the maximum double value.
        /// </summary>
        /// <param name="absolute"> If false, all plants are considered, otherwise only the current performance model is taken into account.</param>
        /// <returns></returns>
        public double MinPowerLimit(bool absolute)
        {
            // Across plants this returns the largest TotalMinContinuousRating, floored at 0, for
            // example 2500 for ratings 1500 and 2500, and double.MaxValue only when the dictionary
            // is empty. With absolute set and no active model it returns 0, which
            // ComputeSensitivity and ComputeBracketSlope skip through their minPower > 0 checks.
            double val = 0.0;
            if (!absolute)
                // take into account all models
                val = PMCollection.Count > 0 ? PMCollection.Select(a => a.Value.TotalMinContinuousRating).Concat(new[] { val }).Max() : Double.MaxValue;
            else
                // take current model only
                if (pm != null)
                    val = pm.TotalMinContinuousRating;
            return val;
        }

        /// <summary>
        /// Gets the maximum RPM limit known by the underlying model.
        /// </summary>
        /// <param name="absolute"> If false, all plants are considered, otherwise only the current performance model is taken into account.</param>
        /// <returns></returns>
        public double MaxRpmLimit(bool absolute)
        {
            // Same scheme as MaxPowerLimit, using MaxRpm: 0 for an empty dictionary or no active
            // model.
            double val = 0.0;
            if (!absolute)
                // take into account all models
                val = PMCollection.Select(a => a.Value.MaxRpm).Concat(new[] { val }).Max();
            else
                // take current model only
                if (pm != null)
                    val = pm.MaxRpm;
            return val;
        }

        /// <summary>
        /// Gets the minimum RPM limit known by the underlying model.
        /// If there are no plants this returns the maximum double value.
        /// </summary>
        /// <param name="absolute"> If false, all plants are considered, otherwise only the current performance model is taken into account.</param>
        /// <returns></returns>
        public double MinRpmLimit(bool absolute)
        {
            // Same scheme as MinPowerLimit, using MinRpm: the largest MinRpm across plants floored
            // at 0, or double.MaxValue when there are no plants.
            double val = 0.0;
            if (!absolute)
                // take into account all models
                val = PMCollection.Count > 0 ? PMCollection.Select(a => a.Value.MinRpm).Concat(new[] { val }).Max() : Double.MaxValue;
            else
                // take current model only
                if (pm != null)
                    val = pm.MinRpm;
            return val;
        }

        public double LowestLimit(bool absolute)
        {
            return Double.MinValue;
        }

        public double HighestLimit(bool absolute)
        {
            return Double.MaxValue;
        }

        /// <summary>
        /// Gets the minimum speed floor known by the underlying model.
        /// </summary>
        /// <param name="absolute"> If false, all plants are considered, otherwise only the current performance model is taken into account.</param>
        /// <returns></returns>
        public double MinSpeedFloor(bool absolute)
        {
            // The result is never below 0.1 in either mode.
            double val = 0.1;
            // Across plants the 0.1 seed joins the sequence, so an empty dictionary gives 0.1 and
            // otherwise the largest MinimumSpeed wins if it exceeds 0.1.
            if (!absolute)
                // take into account all models
                val = PMCollection.Select(a => a.Value.MinimumSpeed).Concat(new[] { val }).Max();
            else
                // take current model only
                if (pm != null)
                    val = Math.Max(val, pm.MinimumSpeed);
            return val;
        }

        /// <summary>
        /// Gets the maximum ratio limit known by the underlying model.
        /// </summary>
        /// <param name="absolute"> If false, all plants are considered, otherwise only the current performance model is taken into account.</param>
        /// <returns></returns>
        public double MaxRatioLimit(bool absolute)
        {
            // 5.0 acts as a floor in both modes: plants with McrSpeed 4 and 6 give 6, a single
            // plant at 4 gives 5, and no plants or no active model give 5.
            double limit = 5.0;
            if (!absolute)
                // take into account all models
                limit = PMCollection.Select(a => a.Value.McrSpeed).Concat(new[] { limit }).Max();
            else
            {
                // take current model only
                if (pm != null)
                    limit = Math.Max(limit, pm.McrSpeed);
            }
            return limit;
        }

        /// <summary>
        /// Returns total power, average RPM and fuel flow for a heading in radians and a speed
        /// through water. With a snapshot, the along-track current is added to the speed and wind,
        /// wave and swell are made relative to the heading. Without one, fixed temperatures of 15,
        /// pressure 1 and no waves or swell are used, and the fuel flow returned is 0.
        /// </summary>
        public OperatingPoint ComputePropulsion(double heading, double stw, double waterDepth, WeatherSnapshot weather, DebuggerSettings debuggerSettings)
        {
            // NaN water depth means no depth restriction, so a very large value keeps shallow-water
            // effects out of the model.
            double depth = 10000.0; // Assumes deep water
            if (!Double.IsNaN(waterDepth))
                depth = waterDepth;

            // The shallow-water switch replaces any depth, NaN included, with 999.9.
            if (debuggerSettings != null)
            {
                if (debuggerSettings.IgnoreShallowWaterResistance)
                    depth = 999.9;
            }

            if (weather != null)
            {
                // cdh is the current direction relative to the heading in degrees; converting back
                // to radians for Math.Cos gives the along-track component, so a current speed of 2
                // at a delta of 60° gives cxg = 2 × 0.5 = 1.
                double cdh = GeoMath.NormalizeBearingDelta(heading / degTorad, weather.CurrentData.Direction);
                double cxg = weather.CurrentData.Speed * Math.Cos(cdh * degTorad);

                // Wind is resolved against the speed through water and the heading in degrees;
                // only the resulting MeanSpeed and Direction are used below.
                LORVETRO.NorreDor.Weather.WindData windResults = GeoMath.ResolveWindVector(stw, heading / degTorad, weather.WindData);

                // Relative wave and swell angles are rounded to whole degrees and passed on as
                // int.
                int waveDirectionRel = (int)Math.Round(GeoMath.NormalizeBearingDelta(heading / degTorad, weather.WaveData.Direction));
                int swellDirectionRel = (int)Math.Round(GeoMath.NormalizeBearingDelta(heading / degTorad, weather.SwellData.Direction));

                double windSpeed = windResults.MeanSpeed;
                // Negative wave or swell heights are clamped to 0 before reaching the model.
                double waveHeight = Math.Max(0, weather.WaveData.Height);
                double swellHeight = Math.Max(0, weather.SwellData.Height);

                // Debugger switches zero single effects after they have been derived; zeroing cxg
                // makes the model see the plain stw.
                if (debuggerSettings != null)
                {
                    if (debuggerSettings.IgnoreCurrentResistance)
                        cxg = 0;
                    if (debuggerSettings.IgnoreWindResistance)
                        windSpeed = 0;
                    if (debuggerSettings.IgnoreWaveResistance)
                    {
                        waveHeight = 0;
                        swellHeight = 0;
                    }
                }

                // The model sees stw + cxg as its speed; the returned power, RPM and fuel flow are
                // the totals of the OperatingPointCollection it fills.
                pm.CalculateOperatingPoint(Draught,
                                        Trim,
                                        1,
                                        stw + cxg,
                                        null,
                                        weather.WaterTemperature,
                                        weather.AirTemperature,
                                        weather.BarometricPressure,
                                        waveHeight,
                                        waveDirectionRel,
                                        weather.WaveData.Period,
                                        swellHeight,
                                        swellDirectionRel,
                                        weather.SwellData.Period,
                                        windSpeed,
                                        windResults.Direction,
                                        depth,
                                        dKQFouling,
                                        cFFouling, out double resPower, out double resRPM, out OperatingPointCollection calcPowerDebug);
                return new OperatingPoint(null, calcPowerDebug.TotalPower, calcPowerDebug.AverageRPM, calcPowerDebug.TotalFuelFlow);
            }
            else
            {
                // Without a snapshot, stw is passed as the wind speed unless the debugger ignores
                // wind, in which case 0 is passed, and heading is passed as the wind direction.
                double windSpeedwc = debuggerSettings == null ? stw : debuggerSettings.IgnoreWindResistance ? 0 : stw;
                double direction = heading;
                pm.CalculateOperatingPoint(Draught, Trim, 1, stw, null, 15.0, 15.0, 1, 0, 0, null,
                                        0.0, 0, null, windSpeedwc, direction, depth,
                                        dKQFouling, cFFouling, out double resPower, out double resRPM);
                return new OperatingPoint(null, resPower, resRPM, 0.0);
            }
        }

        /// <summary>
        /// Solves the speed for the given heading, rpm and water depth.
        /// </summary>
        /// <param name="initialGuess"></param>
        /// <param name="heading"></param>
        /// <param name="rpm"></param>
        /// <param name="waterDepth"></param>
        /// <param name="seaEffects"></param>
        /// <param name="debuggerSettings"></param>
        /// <returns></returns>
        public double ComputeRequiredSpeed(double? initialGuess, double heading, double rpm, double waterDepth, WeatherSnapshot seaEffects, DebuggerSettings debuggerSettings)
        {
            // cxg stays 0 when there is no snapshot, so the subtraction after the solve only
            // changes the speed when a current was applied.
            double cxg = 0;
            // NaN water depth is treated as deep water, as in ComputePropulsion.
            double depth = 10000.0;
            if (!Double.IsNaN(waterDepth))
                depth = waterDepth;

            if (debuggerSettings != null)
            {
                if (debuggerSettings.IgnoreShallowWaterResistance)
                    depth = 999.9;
            }

            double speed;
            if (seaEffects != null)
            {
                int waveDirectionRel = (int)Math.Round(GeoMath.NormalizeBearingDelta(heading / degTorad, seaEffects.WaveData.Direction));
                int swellDirectionRel = (int)Math.Round(GeoMath.NormalizeBearingDelta(heading / degTorad, seaEffects.SwellData.Direction));

                double cdh = GeoMath.NormalizeBearingDelta(heading / degTorad, seaEffects.CurrentData.Direction);
                // Along-track current as in ComputePropulsion, except that here it is subtracted
                // from the solved speed instead of being added to the input speed.
                cxg = seaEffects.CurrentData.Speed * Math.Cos(cdh * degTorad);

                if (debuggerSettings != null && debuggerSettings.IgnoreCurrentResistance)
                    cxg = 0;

                // The wind is resolved with -cxg as the speed input, whereas ComputePropulsion
                // passes stw there.
                LORVETRO.NorreDor.Weather.WindData windResults = GeoMath.ResolveWindVector(-cxg, heading / degTorad, seaEffects.WindData);

                double windSpeed = windResults.MeanSpeed;
                double waveHeight = Math.Max(0, seaEffects.WaveData.Height);
                double swellHeight = Math.Max(0, seaEffects.SwellData.Height);

                if (debuggerSettings != null)
                {
                    if (debuggerSettings.IgnoreWindResistance)
                        windSpeed = 0;
                    if (debuggerSettings.IgnoreWaveResistance)
                    {
                        waveHeight = 0;
                        swellHeight = 0;
                    }
                }

                // rpm is passed as the speed input. The current correction is applied after the
                // solve.
                speed = pm.SolveSpeedForRpm(Draught,
                                            Trim,
                                            rpm,
                                            null,
                                            seaEffects.WaterTemperature,
                                            seaEffects.AirTemperature,
                                            seaEffects.BarometricPressure,
                                            waveHeight,
                                            waveDirectionRel,
                                            seaEffects.WaveData.Period,
                                            swellHeight,
                                            swellDirectionRel,
                                            seaEffects.SwellData.Period,
                                            0.0,
                                            0.0,
                                            windSpeed,
                                            windResults.Direction,
                                            depth,
                                            dKQFouling,
                                            cFFouling,
                                            initialGuess);
            }
            else
            {
                // In this branch the literal 999 is passed as the depth value instead of
                // depth, so the water depth argument and the shallow-water switch have no
                // effect.
                speed = pm.SolveSpeedForRpm(Draught,
                                            Trim,
                                            rpm,
                                            null,
                                            15.0,
                                            15.0,
                                            1,
                                            0,
                                            0,
                                            null,
                                            0.0,
                                            0,
                                            null,
                                            0.0,
                                            0.0,
                                            null,
                                            null,
                                            999,
                                            dKQFouling,
                                            cFFouling,
                                            initialGuess);
            }

            // Removing the current and clamping at 0.1: a solved value of 12 with cxg 1.5 returns
            // 10.5, while a value of 1 with cxg 2 returns 0.1.
            speed -= cxg;
            speed = Math.Max(speed, 0.1);

            return speed;
        }

        /// <summary>
        /// Solves the speed for the given power, heading and water depth.
        /// </summary>
        /// <param name="initialGuess"></param>
        /// <param name="heading"></param>
        /// <param name="power"></param>
        /// <param name="waterDepth"></param>
        /// <param name="seaEffects"></param>
        /// <param name="debuggerSettings"></param>
        /// <returns></returns>
        public double SolveSpeedForPower(double? initialGuess, double heading, double power, double waterDepth, WeatherSnapshot seaEffects, DebuggerSettings debuggerSettings)
        {
            // Same flow as ComputeRequiredSpeed, but the active model solves for the speed that
            // takes up the given power, and in the no-snapshot branch the computed depth is passed
            // on.
            double cxg = 0;
            double depth = 10000.0;
            if (!Double.IsNaN(waterDepth))
                depth = waterDepth;

            if (debuggerSettings != null)
            {
                if (debuggerSettings.IgnoreShallowWaterResistance)
                    depth = 999.9;
            }

            double speed;
            if (seaEffects != null)
            {
                int waveDirectionRel = (int)Math.Round(GeoMath.NormalizeBearingDelta(heading / degTorad, seaEffects.WaveData.Direction));
                int swellDirectionRel = (int)Math.Round(GeoMath.NormalizeBearingDelta(heading / degTorad, seaEffects.SwellData.Direction));

                double cdh = GeoMath.NormalizeBearingDelta(heading / degTorad, seaEffects.CurrentData.Direction);
                cxg = seaEffects.CurrentData.Speed * Math.Cos(cdh * degTorad);

                if (debuggerSettings != null && debuggerSettings.IgnoreCurrentResistance)
                    cxg = 0;

                LORVETRO.NorreDor.Weather.WindData windResults = GeoMath.ResolveWindVector(-cxg, heading / degTorad, seaEffects.WindData);

                double windSpeed = windResults.MeanSpeed;
                double waveHeight = Math.Max(0, seaEffects.WaveData.Height);
                double swellHeight = Math.Max(0, seaEffects.SwellData.Height);

                if (debuggerSettings != null)
                {
                    if (debuggerSettings.IgnoreWindResistance)
                        windSpeed = 0;
                    if (debuggerSettings.IgnoreWaveResistance)
                    {
                        waveHeight = 0;
                        swellHeight = 0;
                    }
                }

                // initialGuess, when given, seeds the model's solver; ComputeBracketSlope passes
                // the speed it solved for the lower power to start the upper solve.
                speed = pm.SolveSpeedFromPower(Draught,
                                            Trim,
                                            1,
                                            power,
                                            null,
                                            seaEffects.WaterTemperature,
                                            seaEffects.AirTemperature,
                                            seaEffects.BarometricPressure,
                                            waveHeight,
                                            waveDirectionRel,
                                            seaEffects.WaveData.Period,
                                            swellHeight,
                                            swellDirectionRel,
                                            seaEffects.SwellData.Period,
                                            0.0,
                                            0.0,
                                            windSpeed,
                                            windResults.Direction,
                                            depth,
                                            dKQFouling,
                                            cFFouling,
                                            initialGuess);
            }
            else
            {
                speed = pm.SolveSpeedFromPower(Draught,
                                            Trim,
                                            1,
                                            power,
                                            null,
                                            15.0,
                                            15.0,
                                            1,
                                            0,
                                            0,
                                            null,
                                            0.0,
                                            0,
                                            null,
                                            0.0,
                                            0.0,
                                            null,
                                            null,
                                            depth,
                                            dKQFouling,
                                            cFFouling,
                                            initialGuess);
            }

            // Results are clamped at 0.1 after the current is removed, which keeps the
            // inverse-speed terms in the slope helpers finite for ordinary inputs.
            speed -= cxg;
            speed = Math.Max(speed, 0.1);

            return speed;
        }

        /// <summary>
        ///  Calculates fuel usage.
        /// </summary>
        /// <param name="aSHP"></param>
        /// <returns></returns>
        public double ComputeFuelRate(double aSHP)
        {
            // The negated comparison returns 0 for zero, negative and NaN power, so only positive
            // power reaches CalculateRunHours with the cached engine coefficient.
            if (!(aSHP > 0))
                return 0;

            return pm.CalculateRunHours(aSHP, _dSFOC);
        }
        /// <summary>
        /// Reads the summed fuel flow straight from an operating-point collection, without applying
        /// the engine coefficient.
        /// </summary>
        internal double ComputeFuelRate(OperatingPointCollection rpmModel)
        {
            return rpmModel.TotalFuelFlow;
        }

        /// <summary>
        /// Estimates the slope of fuel rate divided by speed against inverse speed near sog, using
        /// two speeds 0.1 apart. If the power needed at sog lies outside the active model's range,
        /// the pair is moved to the speed at the nearest limit.
        /// </summary>
        public double ComputeSensitivity(double heading, double sog, double waterDepth, WeatherSnapshot seaEffects, DebuggerSettings debuggerSettings)
        {
            // A NaN depth is passed through here; ComputePropulsion and SolveSpeedForPower turn it
            // into deep water.
            double depth = waterDepth;

            // The debugger overrides below are written to the object returned by Clone, not to
            // seaEffects itself.
            WeatherSnapshot seaEffectsClone = seaEffects?.Clone() as WeatherSnapshot;

            if (debuggerSettings != null)
            {
                if (debuggerSettings.IgnoreShallowWaterResistance)
                    depth = 999.9;

                if (seaEffectsClone != null)
                {
                    if (debuggerSettings.IgnoreWaveResistance)
                    {
                        // Only DominantWaveData is zeroed here; ComputePropulsion and
                        // SolveSpeedForPower also zero wave and swell heights, since
                        // debuggerSettings is passed on to them.
                        seaEffectsClone.DominantWaveData.Height = 0;
                    }

                    if (debuggerSettings.IgnoreWindResistance)
                        seaEffectsClone.WindData.MeanSpeed = 0;
                }
            }

            // Power limits of the active model only.
            double maxPower = MaxPowerLimit(true);
            // MinPowerLimit(true) is 0 without an active model, and the minPower > 0 test then
            // skips the below-minimum branch.
            double minPower = MinPowerLimit(true);
            double power = ComputePropulsion(heading, sog, depth, seaEffectsClone, debuggerSettings).Power;

            double speed1, speed2;

            // Below minimum power, the bracket is the speed at minimum
            // power plus 0.1.
            if (minPower > 0 && power < minPower)
            {
                speed1 = SolveSpeedForPower(null, heading, minPower, depth, seaEffectsClone, debuggerSettings);
                speed2 = speed1 + 0.1;
            }
            else if (power > maxPower)
            {
                speed2 = SolveSpeedForPower(null, heading, maxPower, depth, seaEffectsClone, debuggerSettings);
                speed1 = speed2 - 0.1;
            }
            else
            {
                // Inside the limits the pair is centred on sog, so sog 12 gives 11.95 and 12.05.
                speed1 = sog - 0.05;
                speed2 = sog + 0.05;
            }

            double power1, power2, inv1, inv2, f1, f2;

            // A non-positive speed gets inverse and fuel terms of 0: sog 0.03 gives speed1 =
            // -0.02, and in the above-maximum branch speed1 drops to 0 when speed2 sits at the 0.1
            // floor.
            if (speed1 > 0)
            {
                power1 = ComputePropulsion(heading, speed1, depth, seaEffectsClone, debuggerSettings).Power;
                inv1 = 1 / speed1;
                f1 = ComputeFuelRate(power1) * inv1;
            }
            else
            {
                inv1 = 0;
                f1 = 0;
            }

            if (speed2 > 0)
            {
                power2 = ComputePropulsion(heading, speed2, depth, seaEffectsClone, debuggerSettings).Power;
                inv2 = 1 / speed2;
                f2 = ComputeFuelRate(power2) * inv2;
            }
            else
            {
                inv2 = 0;
                f2 = 0;
            }

            // Example: f1 = 5.0 at inverse 0.1 and f2 = 4.95 at inverse 0.099 give df = -0.05, h =
            // -0.001 and a slope of 50. Equal inverses, both 0 included, give h = 0 and a result
            // of 0 instead of a division.
            double df = f2 - f1;
            double h = inv2 - inv1;
            if (Math.Abs(h - 0) > double.Epsilon)
            {
                return df / h;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// One-argument callback for the Brent solver; it reads its other inputs from the static
        /// fields, so SolveSpeedBoundary must fill them before solving.
        /// </summary>
        private double FuncMin(double sog)
        {
            return ComputeSensitivity(_heading, sog, _waterDepth, _seaEffects, _debuggerSettings);
        }

        /// <summary>
        /// Static, so shared by all instances and overwritten by each SolveSpeedBoundary or
        /// FindOptimalSpeed call; FuncMin and FuncMin2 read whatever the last such call stored.
        /// </summary>
        static double _heading;
        static double _waterDepth;
        static WeatherSnapshot _seaEffects;
        static DebuggerSettings _debuggerSettings;

        /// <summary>
        /// Finds the speed at which ComputeSensitivity equals targetSlope, between the speeds at
        /// the active model's maximum and minimum power. The ends are checked first: a target above
        /// the slope just past maximum power returns that speed, and a target below the slope just
        /// under minimum power returns that speed. Otherwise a Brent solver searches between them.
        /// </summary>
        public double SolveSpeedBoundary(double heading, double targetSlope, double waterDepth, WeatherSnapshot seaEffects, double solverAccuracy, DebuggerSettings debuggerSettings)
        {
            _heading = heading;
            _waterDepth = waterDepth;
            _seaEffects = seaEffects?.Clone() as WeatherSnapshot;
            // Debugger overrides, including the depth override, apply only when both settings and
            // a snapshot are given; otherwise _debuggerSettings is null and no switch reaches the
            // inner calls.
            if (debuggerSettings != null && _seaEffects != null)
            {
                _debuggerSettings = debuggerSettings.Clone() as DebuggerSettings;
                if (debuggerSettings.IgnoreShallowWaterResistance)
                    _waterDepth = 999.9;

                if (debuggerSettings.IgnoreWaveResistance)
                {
                    _seaEffects.DominantWaveData.Height = 0;
                }

                if (debuggerSettings.IgnoreWindResistance)
                    _seaEffects.WindData.MeanSpeed = 0;
            }
            else
                _debuggerSettings = null;

            double dur;
            // When the active model's maximum power is 0, the upper-end check is skipped and dur
            // is only set later.
            if (MaxPowerLimit(true) > 0)
            {
                // Sampling just beyond the range, at 1.001 × maximum and 0.999 × minimum power,
                // tests the slope at the two ends before any solve is attempted.
                dur = SolveSpeedForPower(null, heading, 1.001 * MaxPowerLimit(true), _waterDepth, _seaEffects, _debuggerSettings);
                var dur1 = FuncMin(dur);

                if (targetSlope > dur1)
                    return dur;
            }

            var dur2 = SolveSpeedForPower(null, heading, 0.999 * MinPowerLimit(true), _waterDepth, _seaEffects, _debuggerSettings);
            var durmin = FuncMin(dur2);

            if (targetSlope < durmin)
                return dur2;

            // Solver bracket: dur is the speed at maximum power and dur2 the speed at minimum
            // power.
            dur = SolveSpeedForPower(null, heading, MaxPowerLimit(true), _waterDepth, _seaEffects, _debuggerSettings);
            dur2 = SolveSpeedForPower(null, heading, MinPowerLimit(true), _waterDepth, _seaEffects, _debuggerSettings);

            // Example: dur 14 and dur2 8 give a starting guess of 14 + 0.8 × (8 − 14) = 9.2.
            double initialGuess = dur + 0.8 * (dur2 - dur);
            double speed = 0.1;
            double currentAccuracy = solverAccuracy;

            bool success;
            // Attempts run at 1, 2, 4, 8 and 16 times solverAccuracy, at most five, before an
            // Information-level failure is rethrown; with solverAccuracy 0 the value never grows
            // and the first failure is rethrown.
            do
            {
                success = true;
                // The third argument is scaled on retry. It starts at solverAccuracy and is doubled
                // until it reaches 10 times that value.
                BrentSolverWithValues rs = new BrentSolverWithValues(new Transform(FuncMin), 100, currentAccuracy);

                try
                {
                    speed = rs.SolveWithGuessSafely(initialGuess, dur, dur2, targetSlope);
                }
                catch (RootSolverException ex)
                {
                    // Only Information-level solver failures are retried, and only while the scale
                    // stays below 10 × solverAccuracy.
                    if (ex.Type == LogLevel.Information && currentAccuracy < 10 * solverAccuracy)
                    {
                        currentAccuracy *= 2;
                        success = false;
                    }
                    else
                    {
                        // ExtendedExceptionInfo appends the solver inputs; the values printed
                        // after the fixed labels are, in order, solverAccuracy, currentAccuracy,
                        // initialGuess, dur, dur2 and targetSlope.
                        if (debuggerSettings == null || !debuggerSettings.ExtendedExceptionInfo)
                            throw new RouteCalculatorException("Error while calculating unconstrained route draught!" + Environment.NewLine +
                                                           "Root solver exception was caught: " + Environment.NewLine +
                                                           ex.Message);
                        else
                            throw new RouteCalculatorException("Error while calculating unconstrained route draught!" + Environment.NewLine +
                                                           "Root solver exception was caught: " + Environment.NewLine +
                                                           ex.Message + Environment.NewLine +
                                                           Environment.NewLine +
                                                           "The inputs to the unconstrained route draught are: " + Environment.NewLine +
                                                           "\tMax Draught (m):\t" + solverAccuracy.ToString() + Environment.NewLine +
                                                           "\tBase Draught (m):\t" + currentAccuracy.ToString() + Environment.NewLine +
                                                           "\tLast Known Draught:\t" + initialGuess.ToString() + Environment.NewLine +
                                                           "\tDraft at min fuel:\t" + dur.ToString() + Environment.NewLine +
                                                           "\tDraft at max draught:\t" + dur2.ToString() + Environment.NewLine +
                                                           "\tMinimum draught:\t" + targetSlope.ToString());
                    }
                }
            } while (!success);

            // check for extrapolated cases
            speed = Math.Max(speed, 0.1);

            return speed;
        }

        /// <summary>
        /// Computes the fuel slope over a narrow bracket around the given value
        /// </summary>
        /// <param name="heading"></param>
        /// <param name="power"></param>
        /// <param name="waterDepth"></param>
        /// <param name="seaEffects"></param>
        /// <param name="debuggerSettings"></param>
        public double ComputeBracketSlope(double heading, double power, double waterDepth, WeatherSnapshot seaEffects, DebuggerSettings debuggerSettings)
        {
            // Works in power rather than speed: it picks a small power interval, solves the speed
            // at each end and takes the same fuel-over-speed against inverse-speed slope as
            // ComputeSensitivity.
            double minuc = MinPowerLimit(true);
            double mavuc = MaxPowerLimit(true);

            // Interval width is 1 % of the power range, but at least 1 % of power: limits 2000 and
            // 12000 give 100, so power 5000 yields the interval 4950 to 5050.
            double partition = 0.01 * (mavuc - minuc);
            partition = Math.Max(partition, power * 0.01);
            double lower;
            double upper;

            // Below a positive minimum the interval starts at the minimum, above the maximum it
            // ends at the maximum, and near zero it becomes 0 to partition / 2.
            if (minuc > 0 && power < minuc)
            {
                lower = minuc;
                upper = minuc + partition;
            }
            else
            {
                if (power > mavuc)
                {
                    lower = mavuc - partition;
                    upper = mavuc;
                }
                else if ((power - partition / 2) < 0)
                {
                    lower = 0;
                    upper = lower + partition / 2;
                }
                else
                {
                    lower = power - partition / 2;
                    upper = power + partition / 2;
                }
            }

            // A NaN depth is passed through unchanged; SolveSpeedForPower substitutes deep water
            // for it.
            double depth = waterDepth;
            var actSE = seaEffects != null ? (WeatherSnapshot)seaEffects.Clone() : null;
            if (debuggerSettings != null)
            {
                if (debuggerSettings.IgnoreShallowWaterResistance)
                    depth = 999.9;

                if (actSE != null)
                {
                    if (debuggerSettings.IgnoreWaveResistance)
                    {
                        actSE.DominantWaveData.Height = 0;
                    }

                    if (debuggerSettings.IgnoreWindResistance)
                        actSE.WindData.MeanSpeed = 0;
                }
            }

            var lowerSpeed = SolveSpeedForPower(null, heading, lower, depth, actSE, debuggerSettings);
            // The upper solve is seeded with the speed found for the lower power.
            var upperSpeed = SolveSpeedForPower(lowerSpeed, heading, upper, depth, actSE, debuggerSettings);

            double inv1, f1;
            if (lowerSpeed > 0)
            {
                inv1 = 1 / lowerSpeed;
                // Fuel is taken from the interval's end powers directly, not from a recomputed
                // operating point; ComputeFuelRate gives 0 when lower is 0.
                f1 = ComputeFuelRate(lower) * inv1;
            }
            else
            {
                inv1 = 0;
                f1 = 0;
            }

            double inv2, f2;
            if (upperSpeed > 0)
            {
                inv2 = 1 / upperSpeed;
                f2 = ComputeFuelRate(upper) * inv2;
            }
            else
            {
                inv2 = 0;
                f2 = 0;
            }

            double df = f2 - f1;
            double h = inv2 - inv1;
            // Equal inverse speeds, for example both speeds clamped to 0.1, give h = 0 and a slope
            // of 0.
            if (Math.Abs(h) > double.Epsilon)
            {
                return df / h;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Searches for the optimum using the root solver
        /// </summary>
        /// <param name="heading"></param>
        /// <param name="targetSlope"></param>
        /// <param name="waterDepth"></param>
        /// <param name="seaEffects"></param>
        /// <param name="solverAccuracy"></param>
        /// <param name="debuggerSettings"></param>
        /// <returns></returns>
        public double FindOptimalSpeed(double heading, double targetSlope, double waterDepth, WeatherSnapshot seaEffects, double solverAccuracy, DebuggerSettings debuggerSettings)
        {
            // The result is a power, not a speed: the power between smin and smax at which
            // ComputeBracketSlope equals targetSlope.
            _waterDepth = waterDepth;
            _heading = heading;
            _seaEffects = seaEffects?.Clone() as WeatherSnapshot;
            // Here the settings are cloned whenever they are given, even without a snapshot,
            // unlike SolveSpeedBoundary.
            if (debuggerSettings != null)
            {
                _debuggerSettings = debuggerSettings.Clone() as DebuggerSettings;
                if (debuggerSettings.IgnoreShallowWaterResistance)
                    _waterDepth = 999.9;

                if (_seaEffects != null)
                {
                    if (debuggerSettings.IgnoreWaveResistance)
                    {
                        _seaEffects.DominantWaveData.Height = 0;
                    }

                    if (debuggerSettings.IgnoreWindResistance)
                        _seaEffects.WindData.MeanSpeed = 0;
                }
            }
            else
                _debuggerSettings = null;

            double value = 0.1;
            // The lower bound is the larger of the model minimum and the power needed at 0.1 kn.
            double smin = Math.Max(MinPowerLimit(true), ComputePropulsion(heading, value, _waterDepth, _seaEffects, debuggerSettings).Power);
            double smax = MaxPowerLimit(true);

            // The solver starts at the middle of the bracket, so smin 2000 and smax 12000 give
            // 7000.
            var initialpoint = (smin + smax) / 2.0;
            var power = 0.0;
            double currentAccuracy = solverAccuracy;

            bool success;
            do
            {
                success = true;
                // Retries follow the same doubling of currentAccuracy as in SolveSpeedBoundary, at
                // most five attempts for a positive solverAccuracy.
                BrentSolverWithValues rs = new BrentSolverWithValues(new Transform(FuncMin2), 100, currentAccuracy);

                try
                {
                    // Solves for the bracket value at which the slope from FuncMin2 equals
                    // targetSlope, starting from the midpoint.
                    power = rs.SolveWithGuessForTarget(initialpoint, smin, smax, targetSlope, true);
                }
                catch (RootSolverException ex)
                {
                    // Same retry scheme as SolveSpeedBoundary. Every other failure is rethrown.
                    if (ex.Type == LogLevel.Information && currentAccuracy < 10 * solverAccuracy)
                    {
                        currentAccuracy *= 2;
                        success = false;
                    }
                    else
                    {
                        // Any other solver failure, or an Information-level one after the last
                        // retry, is rethrown as a PropulsionModuleException with the solver's
                        // message.
                        throw new PropulsionModuleException("Error while calculating unconstrained route draught: Root solver exception was caught: " + ex.Message);
                    }
                }
            } while (!success);

            // check for extrapolated cases

            power = Math.Max(power, smin);
            // Clamping keeps a solver result that falls outside the bracket on its nearest limit.
            power = Math.Min(power, smax);

            return power;
        }

        /// <summary>
        /// Solver callback for FindOptimalSpeed; maps a trial power to its bracket slope using the
        /// static inputs.
        /// </summary>
        private double FuncMin2(double power)
        {
            return ComputeBracketSlope(_heading, power, _waterDepth, _seaEffects, _debuggerSettings);
        }

        /// <summary>
        /// Bypasses the active model: the plant is looked up by ID, and, unlike SelectPlant, an
        /// unknown ID yields an empty array instead of an exception.
        /// </summary>
        public void GetPlantSegments(double stw, double cog, double draught, double wd, double ws, double twd, double tws, double lcc_power_trial, double lcc_mcr_trial, double lcc_ld_trial, double? lcc_ms_trial, double? lcc_d_trial, int powerTrain, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] result)
        {
            if (PMCollection.ContainsKey(powerTrain))
                PMCollection[powerTrain].ComputeWaveSpectrum(stw, cog, draught, wd, ws, twd, tws, lcc_power_trial, lcc_mcr_trial, lcc_ld_trial, lcc_ms_trial, lcc_d_trial, offsets, out result);
            else
                result = new CumulativeTables.MotionStatistics[0];
        }

        /// <summary>
        /// Same lookup as GetPlantSegments, delegating to SimulateLongRun; an unknown ID also
        /// yields an empty array.
        /// </summary>
        public void GetPlantRatings(double stw, double cog, double draught, double wd, double ws, double twd, double tws, double lcc_power_trial, double lcc_mcr_trial, double lcc_ld_trial, double? lcc_ms_trial, double? lcc_d_trial, int powerTrain, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] result)
        {
            if (PMCollection.ContainsKey(powerTrain))
                PMCollection[powerTrain].SimulateLongRun(stw, cog, draught, wd, ws, twd, tws, lcc_power_trial, lcc_mcr_trial, lcc_ld_trial, lcc_ms_trial, lcc_d_trial, offsets, out result);
            else
                result = new CumulativeTables.MotionStatistics[0];
        }

        /// <summary>
        /// Fills fuel flow, wind resistance and wave resistance into each logged state using the
        /// vessel's single plant, then integrates over log time to get total fuel and time-weighted
        /// means. From those means it derives a wind figure and an estimated wave height. The plant
        /// stays active afterwards, and the states are changed in place.
        /// </summary>
        public void ComputeVoyageAverages(VesselState[] results, out double sumFuel, out double sumStestimated, out double waveEstimated, out double estimatedDraft, out string problemsAdmiraltyRun)
        {
            // Draught is overwritten for each state below, so the caller's value is saved here and
            // restored after the first loop.
            double actualDraft = Draught;
            problemsAdmiraltyRun = string.Empty;
            // always take main plant propulsion
            var propPlant = ShipPerformanceBuilder.GetSinglePlant(VesselModel.PropulsionPlants);
            SelectPlant(propPlant.ID);
            // Calculate all parameters
            foreach (var pwo in results)
            {

                // A NaN draft is replaced in the state itself by the active hull's midship draft;
                // the problem text is the same however many states needed it.
                if (double.IsNaN(pwo.Draft))
                {
                    // use current draught, which has been preloaded
                    pwo.Draft = ActivePerformanceModel.Hull.MidshipDraft;
                    problemsAdmiraltyRun = "Admiralty - use current draught in array";
                }
                Draught = pwo.Draft;

                var operatingPoint = ComputePropulsion(pwo.Speed, pwo.PowerOut, pwo.Rpm, pwo.Weather, null);
                // Fuel flow comes from the operating point's power, converted with the engine
                // coefficient cached for the plant just activated.
                pwo.FuelFlow = ComputeFuelRate(operatingPoint.Power);

                // calculate apparent wind
                LORVETRO.NorreDor.Weather.WindData apparentWind = GeoMath.ResolveWindVector(pwo.PowerOut, pwo.Speed / degTorad, pwo.Weather.WindData);

                double windResistance = ActivePerformanceModel.Wind.ComputeResistance(pwo.Draft, pwo.PowerOut, pwo.Weather.AirTemperature, pwo.Weather.BarometricPressure, apparentWind.MeanSpeed, apparentWind.Direction);
                pwo.WindResistance = windResistance;

                int waveRelativeDirection = (int)Math.Round(GeoMath.NormalizeBearingDelta(pwo.Speed / degTorad, pwo.Weather.WaveData.Direction));
                int swellRelativeDirection = (int)Math.Round(GeoMath.NormalizeBearingDelta(pwo.Speed / degTorad, pwo.Weather.SwellData.Direction));
                // Wave resistance uses the active hull's length, waterline length, beam and block
                // coefficient at the state's draft; wave and swell periods are passed as null.
                double wavesResistance = ActivePerformanceModel.Wave.ComputeAddedResistance(ActivePerformanceModel.Hull.LengthBetweenPerpendiculars, ActivePerformanceModel.Hull.GetWaterlineLength(pwo.Draft), ActivePerformanceModel.Hull.Beam, pwo.Draft, Trim, 1, ActivePerformanceModel.Hull.GetBlockCoefficient(pwo.Draft), pwo.PowerOut, pwo.Weather.WaveData.Height, waveRelativeDirection, null, pwo.Weather.SwellData.Height, swellRelativeDirection, null);
                pwo.WaveResistance = wavesResistance;
            }

            Draught = actualDraft;
            sumFuel = 0;

            double sumTime = 0;
            double SumWr = 0;
            double SumWw = 0;
            double sumML = 0;
            double sumTW = 0;
            double sumAT = 0;
            double sumBP = 0;
            // Trapezoidal integration over consecutive log times: two states 3600 s apart with
            // fuel flows 1.0 and 3.0 add 3600 × (1.0 + 3.0) / 2 = 7200 to sumFuel, which is
            // returned as this integral without dividing by time.
            for (int i = 1; i < results.Length; i++)
            {
                var td = results[i].LogTime - results[i - 1].LogTime;
                double ti = td.TotalSeconds;
                sumTime = sumTime + ti;
                sumFuel = sumFuel + ti * (results[i - 1].FuelFlow + results[i].FuelFlow) / 2;
                SumWr = SumWr + ti * (results[i - 1].WindResistance + results[i].WindResistance) / 2;
                SumWw = SumWw + ti * (results[i - 1].WaveResistance + results[i].WaveResistance) / 2;
                sumML = sumML + ti * (results[i - 1].Draft + results[i].Draft) / 2;
                sumTW = sumTW + ti * (results[i - 1].PowerOut + results[i].PowerOut) / 2;
                sumAT = sumAT + ti * (results[i - 1].Weather.AirTemperature + results[i].Weather.AirTemperature) / 2;
                sumBP = sumBP + ti * (results[i - 1].Weather.BarometricPressure + results[i].Weather.BarometricPressure) / 2;
            }

            // With fewer than two states, or all at one log time, sumTime is 0 and these double
            // divisions give NaN instead of throwing, while sumFuel stays 0.
            var windCoef = SumWr / sumTime; // Wind resistance
            var waveCoef = SumWw / sumTime; // Wave resistance
            estimatedDraft = sumML / sumTime; // mean laden draft
            var sumTWL = sumTW / sumTime; // mean speed through water
            var sumATL = sumAT / sumTime; // mean air temp
            var sumBPL = sumBP / sumTime; // mean barometric pressure

            // The time-averaged wind resistance is passed as the last argument of the wind model's
            // ComputePower, with 0 for wind speed and direction.
            sumStestimated = ActivePerformanceModel.Wind.ComputePower(estimatedDraft, sumTWL, sumATL, sumBPL, 0, 0, windCoef);

            // A near-zero mean wave resistance gives a wave height of 0 without calling
            // SolveWaveHeight.
            if (Math.Abs(waveCoef) < double.Epsilon)
                waveEstimated = 0;
            else
                waveEstimated = ActivePerformanceModel.Wave.SolveWaveHeight(ActivePerformanceModel.Hull.LengthBetweenPerpendiculars, ActivePerformanceModel.Hull.GetWaterlineLength(estimatedDraft), ActivePerformanceModel.Hull.Beam, estimatedDraft, Trim, 1, ActivePerformanceModel.Hull.GetBlockCoefficient(estimatedDraft), sumTWL, waveCoef, 0, null);
        }

        #region Misc

        /// <summary>
        /// Also prints the static solver inputs, which hold the values stored by the last
        /// SolveSpeedBoundary or FindOptimalSpeed call of any instance.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                @"VesselSpeedPowerRelationship = {0}, PerformanceModel = {1}, PlantID = {2}, PMCollection = {3}, Draught = {4}, Trim = {5}, UsedFromSeaPlanner = {6} heading = {7}, staticDraft = {8}, _seaEffects = {9}, _debuggerSettings = {10}",
                new object[] { VesselModel, pm, plantID, PMCollection, Draught, Trim, UsedFromSeaPlanner, _heading, _waterDepth, _seaEffects, _debuggerSettings });
        }

        /// <summary>
        /// Shallow copy: VesselModel, pm and every calculator in the new dictionary are the same
        /// objects as in the source; only the dictionary itself is new, so adding or removing
        /// plants here leaves the source's dictionary alone. The static fields need no copying
        /// because they are shared.
        /// </summary>
        public void CopyFrom(PropulsionCalculatorFacade toBeCopied)
        {
            this.VesselModel = toBeCopied.VesselModel;
            this.pm = toBeCopied.pm;
            // Takes the source's model time, which reloads the fouling coefficients from the
            // copied pm.
            this.PerformanceModelTime = toBeCopied.performanceModelTime;
            this.plantID = toBeCopied.plantID;
            this.PMCollection = toBeCopied.PMCollection.ToDictionary(n => n.Key, n => n.Value);
            this.Draught = toBeCopied.Draught;
            this.Trim = toBeCopied.Trim;
            this.UsedFromSeaPlanner = toBeCopied.UsedFromSeaPlanner;
        }

        public object Clone()
        {
            // The parameterless constructor builds nothing, so all state of the clone comes from
            // CopyFrom.
            var clone = new PropulsionCalculatorFacade();
            clone.CopyFrom(this);
            return clone;
        }

        #endregion
    }
}
