/*
 * Turns a stored vessel model into a configured PropulsionCalculator by copying data into the
 * calculator's sub-objects: hull dimensions and hydrostatics, wind and wave responses, propulsion
 * trains, resistance data, full-scale observations, reference filters and degradation settings.
 * The short Build overload first reduces the vessel's plants to one via GetSinglePlant, then
 * delegates to the full overload without an irregular wave table. Hull setup runs before the
 * resistance section because the hull object is handed to the grid interpolator and to the model
 * test index. Records with aft and fore draughts are reduced throughout to a mean draught of (aft
 * + fore) / 2 and a trim of aft − fore.
 */
using System.Collections.Generic;
using System.Linq;
using LORVETRO.NorreDor.Data;

namespace Routing
{
    internal static class ShipPerformanceBuilder
    {
        /// <summary>
        /// Throws PropulsionModuleException through GetSinglePlant when the plants cannot be
        /// reduced to exactly one.
        /// </summary>
        public static PropulsionCalculator Build(VesselModel vesselModel, bool rescalePropellerData, bool convertWavedriftToStrips)
        {
            var propulsionPlant = GetSinglePlant(vesselModel.PropulsionPlants);
            return Build(vesselModel, propulsionPlant, rescalePropellerData, convertWavedriftToStrips, false);
        }

        public static PropulsionCalculator Build(VesselModel vesselModel, PropulsionPlant propulsionPlant, bool rescalePropellerData, bool convertWavedriftToStrips, bool getIrregularWaveTable)
        {
            var rootObject = new PropulsionCalculator(rescalePropellerData);

            if (getIrregularWaveTable)
            {
                // This flag is set right after construction, before any wave points are added
                // below.
                rootObject.Wave.UseResponseTable = true;
            }

            #region Model
            // Without a hull, the main dimensions, stern, bulb and hydrostatic stations stay
            // unset. The anemometer height is also skipped, even though it is read from the vessel
            // model rather than the hull.
            if (vesselModel.Hull != null)
            {
                rootObject.Hull.SetMainDimensions(vesselModel.Hull.LengthBetweenPerpendiculars,
                    vesselModel.Hull.Breadth, vesselModel.Hull.SummerDraught, vesselModel.Hull.DisplacementVolumeAtSummerDraught,
                    vesselModel.Hull.NormalBallastDraught);
                if (vesselModel.Hull.SternShape != null)
                {
                    rootObject.Hull.SetSternType(vesselModel.Hull.SternShape.Coefficient.GetValueOrDefault());
                }
                if (vesselModel.Hull.BulbAreaPercentOfMidshipSectionArea.HasValue)
                {
                    rootObject.Hull.SetBulbAreaPercent(vesselModel.Hull.BulbAreaPercentOfMidshipSectionArea.GetValueOrDefault());
                }
                if (vesselModel.AnemometerHeight.HasValue)
                {
                    rootObject.Hull.SetAnemometerHeight(vesselModel.AnemometerHeight.GetValueOrDefault());
                }
                rootObject.Hull.HullType = vesselModel.Hull.HullType.Name;
                foreach (var data in vesselModel.Hull.HydroData)
                {
                    rootObject.Hull.AddHydrostaticStation(data.Draught, data.WaterLineLength, data.WettedSurface,
                        data.DisplacementVolume, data.MidshipSectionCoefficient, data.WaterplaneAreaCoefficient,
                        data.LongitudinalCenterBuoyancy, data.AreaSubmergedTransom);
                }
            }
            if (vesselModel.IsherwoodShipType != null)
            {
                rootObject.Wind.SetShipType(vesselModel.IsherwoodShipType.ID);
            }

            foreach (var data in vesselModel.WindModels)
            {
                // Each wind sample is keyed by mean draught. A missing direction becomes 0
                // degrees, and the int cast truncates fractional degrees, so 45.9 becomes 45.
                rootObject.Wind.LoadSamples((data.DraughtAft + data.DraughtFore) / 2, data.ProjectedFrontArea, data.Coefficients.Select(d => new WindCoefficientModel() { Cx = d.Cx, Dir = (int)(d.Direction.Degrees ?? 0) }).ToList());
            }
            #endregion


            foreach (WaveModel data in vesselModel.WaveModels)
            {
                // Read per wave model, so only a model with wave models but without a hull fails
                // here with a null reference.
                var LBP = vesselModel.Hull.LengthBetweenPerpendiculars;
                // Aft 10.4 and fore 9.6 give a mean draught of 10.0 and a trim of 0.8. The
                // rotational RAOs are divided by LBP, so a roll RAO of 20 with LBP 200 is stored
                // as 0.1.
                rootObject.Wave.AddWavePoints((0.5 * (data.DraughtFore + data.DraughtAft)), data.DraughtAft - data.DraughtFore, data.Kg, data.Kmt, data.Kmt, data.Kxx, data.Kyy, data.Kzz, data.Speed, data.WaveModelDirections.Select(r => new DirectionalResponse
                {
                    Dir = r.Direction,
                    Response = r.WaveModelResponses.Select(w => new MotionResponse
                    {
                        Omega = w.Omega,
                        SurgeRAO = w.SurgeRao,
                        SurgePhase = w.SurgePhase,
                        SurgeWaveDriftRAO = w.SurgeWaveDriftRao,
                        SwayRAO = w.SwayRao,
                        SwayPhase = w.SwayPhase,
                        SwayWaveDriftRAO = w.SwayWaveDriftRao,
                        HeaveRAO = w.HeaveRao,
                        HeavePhase = w.HeavePhase,
                        HeaveWaveDriftRAO = w.HeaveWaveDriftRao,
                        RollRAO = w.RollRao / LBP,
                        RollPhase = w.RollPhase,
                        RollWaveDriftRAO = w.RollWaveDriftRao,
                        PitchRAO = w.PitchRao / LBP,
                        PitchPhase = w.PitchPhase,
                        PitchWaveDriftRAO = w.PitchWaveDriftRao,
                        YawRAO = w.YawRao / LBP,
                        YawPhase = w.YawPhase,
                        YawWaveDriftRAO = w.YawWaveDriftRao
                    }).ToArray()
                }).ToList());
            }

            #region Propulsion train
            // Having no plant, or a plant with no trains, leaves PP untouched, including its
            // control mechanism.
            if (propulsionPlant?.PropulsionTrains != null)
            {
                rootObject.PP.TrainsControlMechanism = propulsionPlant.TrainsControlMechanism;

                foreach (var train in propulsionPlant.PropulsionTrains)
                {
                    // Lists are created lazily, so PropulsionTrains, Propeller, DieselEngine and
                    // CombinatorCurve stay null rather than empty when there is nothing to add.
                    if (rootObject.PP.PropulsionTrains == null)
                        rootObject.PP.PropulsionTrains = new List<PropulsionTrain2>();
                    rootObject.PP.PropulsionTrains.Add(new PropulsionTrain2());

                    // Last returns the train just appended, which is then filled in place.
                    var propulsorTrain = rootObject.PP.PropulsionTrains.Last<PropulsionTrain2>();
                    propulsorTrain.AverageGeneratorLoad = train.AverageShaftGeneratorLoad;

                    // Null propeller entries are skipped. Each remaining propeller gets a new
                    // PropellerModel that uses the same rescale flag as the calculator.
                    foreach (var propeller in train.Propellers.Where(p => p != null))
                    {
                        if (propulsorTrain.Propeller == null)
                            propulsorTrain.Propeller = new List<PropellerModel>();
                        propulsorTrain.Propeller.Add(new PropellerModel(rescalePropellerData));

                        var prop = propulsorTrain.Propeller.Last<PropellerModel>();
                        prop.PropellerType = propeller.Type.Name;
                        prop.Configure(propeller.NumberOfBlades, propeller.ExpandedBladeAreaRatio, propeller.Pitch, propeller.Diameter);
                        // The optional 0.75R Reynolds number, chord length and blade thickness are
                        // passed on only when present; otherwise no setter is called.
                        if (propeller.ReynoldsNumber075R.HasValue)
                            prop.SetRnco(propeller.ReynoldsNumber075R.GetValueOrDefault());
                        if (propeller.ChordLength075R1.HasValue)
                            prop.SetLch(propeller.ChordLength075R1.GetValueOrDefault());
                        if (propeller.BladeThickness075R1.HasValue)
                            prop.SetTm(propeller.BladeThickness075R1.GetValueOrDefault());
                        prop.PropellerType = propeller.Type.Name;
                        foreach (var data in propeller.PropellerData)
                        {
                            prop.AddCurvePoint(data.PitchDiameterRatio, data.AdvanceRatio, data.ThrustCoefficient, data.TorqueCoefficient);
                        }
                    }
                    foreach (var data in train.DieselEngineModels.Where(m => m != null))
                    {
                        if (propulsorTrain.DieselEngine == null)
                            propulsorTrain.DieselEngine = new List<EngineModel>();
                        propulsorTrain.DieselEngine.Add(new EngineModel());
                        var diesel = propulsorTrain.DieselEngine.Last<EngineModel>();
                        diesel.SetMcr(data.MCR);
                        // Unlike MCR, a missing CSR or minimum continuous rating is not skipped
                        // but passed as 0 through GetValueOrDefault.
                        diesel.SetCsr(data.CSR.GetValueOrDefault());
                        diesel.SetMinContinuousRating(data.MinContinuousRaiting.GetValueOrDefault());
                        if (data.Details != null)
                        {
                            foreach (var details in data.Details)
                            {
                                if (details.SFOC.HasValue)
                                {
                                    // Power is truncated to int for every curve point, so 1250.7
                                    // is keyed as 1250. Each of the three curves receives only the
                                    // points whose value is present.
                                    diesel.AddSfocPoint((int)details.Power, details.SFOC.GetValueOrDefault());
                                }
                                if (details.TCRPM.HasValue)
                                {
                                    diesel.AddPowerRpmPoint((int)details.Power, details.TCRPM.GetValueOrDefault());
                                }
                                if (details.FuelPumpIndex.HasValue)
                                {
                                    diesel.AddIndexPoint((int)details.Power, details.FuelPumpIndex.GetValueOrDefault());
                                }
                            }
                        }
                    }
                    if (train.CombinatorCurve != null)
                    {
                        foreach (var curveValue in train.CombinatorCurve.Details)
                        {
                            // The table is created only once a detail row exists, so a combinator
                            // curve with no details leaves it null.
                            if (propulsorTrain.CombinatorCurve == null)
                                propulsorTrain.CombinatorCurve = new PropulsionTable();

                            propulsorTrain.CombinatorCurve.AddEntry(curveValue.LevelControl, curveValue.RevolutionsPerMinute,
                                                                   curveValue.PitchDiameterRatio);
                        }
                    }
                }
            }
            #endregion

            #region Model Test Data
            // A resistance grid takes precedence: model test observations are ignored whenever a
            // grid is present.
            if (vesselModel.ResistanceGrid != null)
            {
                // The hull configured above is passed as the resistance model, which is why the
                // hull section must run first.
                rootObject.MT.ResistanceGridInterpolator = new ResistanceGridInterpolator(vesselModel.ResistanceGrid, rootObject.Hull, ZoomLevel.Near);
            }
            else if (vesselModel.ModelTest != null)
            {
                rootObject.MT.SetAmbient(vesselModel.ModelTest.WaterTemperature, vesselModel.ModelTest.FormFactor);

                foreach (var data in vesselModel.ModelTest.Observations)
                {
                    rootObject.MT.AddPoint((data.DraughtAft + data.DraughtFore) / 2,
                        data.DraughtAft - data.DraughtFore, data.Speed, data.TotalResistance,
                        data.Wake, data.ThrustDeduction, data.RelativeRotativeEfficiency);
                }
                // The index is built after every observation has been added and uses the hull
                // already configured.
                rootObject.MT.BuildIndex(rootObject.Hull);
            }

            #endregion

            #region Full Scale Test Data
            // The null-conditional check covers both a missing observation set and a set whose
            // observation list is null.
            if (vesselModel.FullScaleObservationData?.Observations != null)
            {
                foreach (var data in vesselModel.FullScaleObservationData.Observations)
                {
                    rootObject.FS.AddSample((data.DraughtAft + data.DraughtFore) / 2.0,
                        data.DraughtAft - data.DraughtFore, data.Speed, data.Power,
                        data.WaterTemperature, data.PropellerRevolution,
                        data.PropellerPitchDiameterRatio);
                }
            }
            #endregion

            #region Filters 

            if (vesselModel.PerformanceAnalysisScheme != null)
            {
                rootObject.SetReferenceCondition(vesselModel.PerformanceAnalysisScheme.MCRPercent,
                    vesselModel.PerformanceAnalysisScheme.SummerDraughtPercent,
                    vesselModel.PerformanceAnalysisScheme.FilterMaxSeaState,
                    vesselModel.PerformanceAnalysisScheme.FilterMinWaterDepth);
            }

            #endregion

            if (vesselModel.PerformanceModel != null)
            {
                rootObject.Performance = new VesselDegradation(vesselModel.PerformanceModel);
            }

            // Validation runs only when this flag is set; otherwise the calculator is returned
            // without calling ValidateInputs.
            if (convertWavedriftToStrips)
            {
                rootObject.ValidateInputs();
            }

            return rootObject;
        }

        public static PropulsionPlant GetSinglePlant(ICollection<PropulsionPlant> propulsionPlants)
        {
            // A single plant is returned whether or not it is marked default.
            if (propulsionPlants.Count == 1)
                return propulsionPlants.First();

            // With zero or several plants, exactly one must be marked default. An empty collection
            // therefore throws the no-default error, and a null collection fails on Count.
            int count = propulsionPlants.Count(p => p.IsDefault);
            if (count == 0)
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException("No Propulsion Plant is marked as the default setting. Please contact Contoso Support.");
            }
            if (count > 1)
            {
                throw new LORVETRO.Propulsion.PropulsionModuleException("More than one Propulsion Plant is marked as the default setting. Please contact Contoso Support.");
            }
            return propulsionPlants.First(p => p.IsDefault);
        }
    }
}
