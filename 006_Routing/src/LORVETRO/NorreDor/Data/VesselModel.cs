/*
 * Holds a self-contained, XML-serializable description of a vessel: its identity, hull, model
 * test, wind and wave models, propulsion plants with engines and propellers, analysis scheme and
 * fuel data. The parameterless constructor builds an empty model with ready-to-fill collections,
 * as XmlSerializer requires. The other constructor copies a Vessel field by field into newly built
 * nested objects, so the model does not share those objects with the source. XML attributes rename
 * or skip some members, GetDefaultPropulsionPlant chooses the plant callers should use, and
 * ToStringX renders a short text summary.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Routing;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Sealed, and hidden from COM clients even if the assembly itself is exposed to COM.
    /// </summary>
    [ComVisible(false)]
    public sealed class VesselModel
    {
        /// <summary>
        /// Used by XmlSerializer and by callers building a model from scratch. FuelTypes,
        /// ModelTest, IsherwoodShipType, PerformanceModel, FullScaleObservationData,
        /// VoluntarySpeedLimit, DieselEngineModel and ResistanceGrid are not set here and stay
        /// null.
        /// </summary>
        public VesselModel()
        {
            PerformanceAnalysisScheme = new AnalysisScheme();
            WindModels = new Collection<WindModel>();
            WaveModels = new Collection<WaveModel>();
            AuxiliaryEngines = new Collection<AuxiliaryEngine>();
            Propeller = new Propeller();
            Hull = new Hull();
            Type = new VesselType();
            PropulsionPlants = new Collection<PropulsionPlant>();
            ActivityTypes = new Collection<ActivityType>();
            FuelConsumers = new Collection<FuelConsumer>();
            FuelQualities = new Collection<FuelQuality>();
            SignalAlgebras = new Collection<SignalAlgebra>();
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so members it never assigns keep their
        /// defaults. Propeller, FuelQualities, DieselEngineModel, ResistanceGrid, TrimDataFile and
        /// VesselDrawing stay null, and the four Enabled flags stay false. selectedVessel and every
        /// member it dereferences without a null check must be non-null, or construction throws.
        /// </summary>
        public VesselModel(Vessel selectedVessel)
        {
            ID = selectedVessel.ID;
            Name = selectedVessel.Name;
            IMONumber = selectedVessel.IMONumber;
            PropellerPitchUnit = selectedVessel.PropellerPitchUnit;
            ShaftPowerUnit = selectedVessel.ShaftPowerUnit;

            AnemometerHeight = selectedVessel.AnemometerHeight;

            // Always creates a new VesselType, so selectedVessel.Type must be non-null.
            Type = new VesselType
            {
                ID = selectedVessel.Type.ID,
                Name = selectedVessel.Type.Name,
            };

            // selectedVessel.Hull, its HullType and its HydroData must be non-null. A missing
            // SternShape does not yield a null one: a SternShape is always created, with ID 0 and
            // a null Name and Coefficient, so code reading Hull.SternShape never sees null after
            // this copy.
            Hull = new Hull
            {
                ID = selectedVessel.Hull.ID,
                Name = selectedVessel.Hull.Name,
                LengthBetweenPerpendiculars = selectedVessel.Hull.LengthBetweenPerpendiculars,
                Breadth = selectedVessel.Hull.Breadth,
                SummerDraught = selectedVessel.Hull.SummerDraught,
                DisplacementVolumeAtSummerDraught = selectedVessel.Hull.DisplacementVolumeAtSummerDraught,
                NormalBallastDraught = selectedVessel.Hull.NormalBallastDraught,
                BulbAreaPercentOfMidshipSectionArea = selectedVessel.Hull.BulbAreaPercentOfMidshipSectionArea,
                SternShape = new SternShape
                {
                    ID = selectedVessel.Hull.SternShape == null ? 0 : selectedVessel.Hull.SternShape.ID,
                    Name = selectedVessel.Hull.SternShape?.Name,
                    Coefficient = selectedVessel.Hull.SternShape?.Coefficient,
                },
                HullType = new HullType
                {
                    ID = selectedVessel.Hull.HullType.ID,
                    Name = selectedVessel.Hull.HullType.Name,
                },
                HydroData = new Collection<HydroData>(
                    selectedVessel.Hull.HydroData.Select(wm => new HydroData
                    {
                        ID = wm.ID,
                        AreaSubmergedTransom = wm.AreaSubmergedTransom,
                        DisplacementVolume = wm.DisplacementVolume,
                        Draught = wm.Draught,
                        LongitudinalCenterBuoyancy = wm.LongitudinalCenterBuoyancy,
                        MidshipSectionCoefficient = wm.MidshipSectionCoefficient,
                        WaterLineLength = wm.WaterLineLength,
                        WaterplaneAreaCoefficient = wm.WaterplaneAreaCoefficient,
                        WettedSurface = wm.WettedSurface
                    }).ToArray()),
            };

            // Optional parts such as this one map a null source to null instead of an empty
            // object, so readers must null-check them.
            IsherwoodShipType = selectedVessel.IsherwoodShipType == null
                ? null
                : new IsherwoodShipType
                {
                    ID = selectedVessel.IsherwoodShipType.ID,
                    Name = selectedVessel.IsherwoodShipType.Name
                };

            // When a model test exists, its Observations collection must be non-null, because
            // Select is called on it directly. Each observation row is rebuilt as a new
            // ModelTestObservation.
            ModelTest = selectedVessel.ModelTest == null
                ? null
                : new ModelTest
                {
                    ID = selectedVessel.ModelTest.ID,
                    Name = selectedVessel.ModelTest.Name,
                    Description = selectedVessel.ModelTest.Description,
                    WaterTemperature = selectedVessel.ModelTest.WaterTemperature,
                    FormFactor = selectedVessel.ModelTest.FormFactor,
                    Observations = new Collection<ModelTestObservation>(
                        selectedVessel.ModelTest.Observations.Select(wm => new ModelTestObservation
                        {
                            ID = wm.ID,
                            AllowanceCoefficient = wm.AllowanceCoefficient,
                            DraughtAft = wm.DraughtAft,
                            DraughtFore = wm.DraughtFore,
                            FroudeNumber = wm.FroudeNumber,
                            OnePlusFormfactor = wm.OnePlusFormfactor,
                            PropellerPower = wm.PropellerPower,
                            RelativeRotativeEfficiency = wm.RelativeRotativeEfficiency,
                            ResiduaryCoefficient = wm.ResiduaryCoefficient,
                            Speed = wm.Speed,
                            ThrustDeduction = wm.ThrustDeduction,
                            TotalResistance = wm.TotalResistance,
                            Wake = wm.Wake,
                        }).ToArray()),
                };

            // Only the Name is carried over, so any other state of the source PerformanceModel is
            // not copied.
            PerformanceModel = selectedVessel.PerformanceModel == null
                ? null
                : new PerformanceModel
                {
                    Name = selectedVessel.PerformanceModel.Name,
                };

            // Only ID and Name are copied into the new FullScaleTest.
            FullScaleObservationData = selectedVessel.FullScaleObservationData == null
                ? null
                : new FullScaleTest
                {
                    ID = selectedVessel.FullScaleObservationData.ID,
                    Name = selectedVessel.FullScaleObservationData.Name,
                };

            // WindModels and each model's Coefficients must be non-null. Every collection built in
            // this constructor wraps a fixed-size array from ToArray. Add, Insert or Remove on
            // such a collection throws NotSupportedException, while replacing an element by index
            // works. To change the membership, assign a new collection.
            WindModels = new Collection<WindModel>(
                selectedVessel.WindModels.Select(wm =>
                {
                    WindModel ret = new WindModel
                    {
                        ID = wm.ID,
                        Name = wm.Name,
                        Coefficients = new Collection<WindModelCoefficient>(
                            wm.Coefficients.Select(c => new WindModelCoefficient
                            {
                                ID = c.ID,
                                Cx = c.Cx,
                                Direction = c.Direction,
                            }).ToArray()),
                        Description = wm.Description,
                        DraughtAft = wm.DraughtAft,
                        DraughtFore = wm.DraughtFore,
                        ProjectedFrontArea = wm.ProjectedFrontArea,
                    };

                    return ret;
                }).ToArray());

            // WaveModels must be non-null. Each entry is a flat copy of draughts, speed and the
            // K-prefixed values, with nothing nested below it.
            WaveModels = new Collection<WaveModel>(
                selectedVessel.WaveModels.Select(wm => new WaveModel
                {
                    ID = wm.ID,
                    DraughtAft = wm.DraughtAft,
                    DraughtFore = wm.DraughtFore,
                    Kg = wm.Kg,
                    Kml = wm.Kml,
                    Kmt = wm.Kmt,
                    Kxx = wm.Kxx,
                    Kyy = wm.Kyy,
                    Kzz = wm.Kzz,
                    Speed = wm.Speed,
                }).ToArray());

            // Copies three levels deep: plant, then trains, then each train's engines and
            // propellers. PropulsionPlants and every PropulsionTrains, DieselEngineModels and
            // Propellers collection on the path must be non-null. IsDefault is carried over so
            // GetDefaultPropulsionPlant picks the same plant on the copy.
            PropulsionPlants = new Collection<PropulsionPlant>(
                selectedVessel.PropulsionPlants.Select(wm =>
                {
                    PropulsionPlant ret = new PropulsionPlant
                    {
                        ID = wm.ID,
                        Name = wm.Name,
                        IsDefault = wm.IsDefault,
                        TrainsControlMechanism = wm.TrainsControlMechanism,
                        PropulsionTrains = new Collection<PropulsionTrain>(
                            wm.PropulsionTrains.Select(t =>
                            {
                                // A null CombinatorCurve stays null. A present curve must have
                                // non-null Details.
                                PropulsionTrain ret1 = new PropulsionTrain
                                {
                                    ID = t.ID,
                                    Name = t.Name,
                                    AverageShaftGeneratorLoad = t.AverageShaftGeneratorLoad,
                                    CombinatorCurve = t.CombinatorCurve == null
                                        ? null
                                        : new CombinatorCurve
                                        {
                                            ID = t.CombinatorCurve.ID,
                                            Name = t.CombinatorCurve.Name,
                                            Details = new Collection<CombinatorCurveDetails>(
                                                t.CombinatorCurve.Details.Select(d =>
                                                    new CombinatorCurveDetails
                                                    {
                                                        ID = d.ID,
                                                        LevelControl = d.LevelControl,
                                                        PitchDiameterRatio = d.PitchDiameterRatio,
                                                        RevolutionsPerMinute = d.RevolutionsPerMinute
                                                    }).ToArray()),
                                        },
                                    GearRatio = t.GearRatio,
                                    DieselEngineModels = new Collection<DieselEngineModel>(
                                        t.DieselEngineModels.Select(d =>
                                        {
                                            // Unlike most nested collections here, a null Details
                                            // list becomes an empty collection rather than null or
                                            // an exception. Engines on the copy therefore always
                                            // have a Details collection that can be enumerated.
                                            DieselEngineModel ret2 = new DieselEngineModel
                                            {
                                                ID = d.ID,
                                                Name = d.Name,
                                                CSR = d.CSR,
                                                CylinderConstant = d.CylinderConstant,
                                                Description = d.Description,
                                                MCR = d.MCR,
                                                MinContinuousRaiting = d.MinContinuousRaiting,
                                                NumberOfCylinders = d.NumberOfCylinders,
                                                NumberOfTurbochargers = d.NumberOfTurbochargers,
                                                Stroke = d.Stroke,
                                                Transmission = d.Transmission,
                                                TurbochargerDiameter = d.TurbochargerDiameter,
                                                TurbochargerMaker = d.TurbochargerMaker,
                                                TurbochargerSlip = d.TurbochargerSlip,
                                                TurbochargerType = d.TurbochargerType,
                                                Details = d.Details == null
                                                    ? new Collection<DieselEngineDetail>()
                                                    : new Collection<DieselEngineDetail>(
                                                        d.Details.Select(dd =>
                                                        new DieselEngineDetail
                                                        {
                                                            ID = dd.ID,
                                                            CompressionPressure = dd.CompressionPressure,
                                                            ECU = dd.ECU,
                                                            EngineRPM = dd.EngineRPM,
                                                            ExhGasTemperatureAfterTurbocharger =
                                                                dd.ExhGasTemperatureAfterTurbocharger,
                                                            FuelIndex = dd.FuelIndex,
                                                            FuelPumpIndex = dd.FuelPumpIndex,
                                                            MaxPressure = dd.MaxPressure,
                                                            MechanicalEfficiency = dd.MechanicalEfficiency,
                                                            Power = dd.Power,
                                                            SFOC = dd.SFOC,
                                                            ScavengerPressure = dd.ScavengerPressure,
                                                            TCRPM = dd.TCRPM,
                                                            TurbineInletTemperature = dd.TurbineInletTemperature
                                                        }).ToArray())
                                            };
                                            return ret2;
                                        }).ToArray()),
                                    Propellers = new Collection<Propeller>(
                                        t.Propellers.Select(d =>
                                        {
                                            // Each propeller needs non-null PropellerData and a
                                            // non-null Type, because both are dereferenced without
                                            // a check.
                                            Propeller ret3 = new Propeller
                                            {
                                                ID = d.ID,
                                                Name = d.Name,
                                                BladeThickness075R1 = d.BladeThickness075R1,
                                                Description = d.Description,
                                                ChordLength075R1 = d.ChordLength075R1,
                                                Diameter = d.Diameter,
                                                ExpandedBladeAreaRatio = d.ExpandedBladeAreaRatio,
                                                NumberOfBlades = d.NumberOfBlades,
                                                Pitch = d.Pitch,
                                                ReynoldsNumber075R = d.ReynoldsNumber075R,
                                                PropellerData = new Collection<PropellerOpenwaterData>(
                                                    d.PropellerData.Select(p => new PropellerOpenwaterData
                                                    {
                                                        ID = p.ID,
                                                        AdvanceRatio = p.AdvanceRatio,
                                                        PitchDiameterRatio = p.PitchDiameterRatio,
                                                        ThrustCoefficient = p.ThrustCoefficient,
                                                        TorqueCoefficient = p.TorqueCoefficient,
                                                    }).ToArray()),
                                                Type = new PropellerType
                                                {
                                                    ID = d.Type.ID,
                                                    Name = d.Type.Name
                                                },
                                            };
                                            return ret3;
                                        }
                                        ).ToArray())
                                };
                                return ret1;
                            }
                            ).ToArray()),
                    };
                    return ret;
                }).ToArray());

            // Auxiliary engines are copied through their own Clone rather than rebuilt field by
            // field, so how deep that copy goes depends on Clone. AuxiliaryEngines must be
            // non-null.
            AuxiliaryEngines = new Collection<AuxiliaryEngine>(
                selectedVessel.AuxiliaryEngines.Select(wm => wm.Clone()).ToArray());

            // A null analysis scheme stays null here, although the parameterless constructor
            // always creates one. Code must handle both cases.
            PerformanceAnalysisScheme = selectedVessel.PerformanceAnalysisScheme == null
                ? null
                : new AnalysisScheme
                {
                    ID = selectedVessel.PerformanceAnalysisScheme.ID,
                    Name = selectedVessel.PerformanceAnalysisScheme.Name,
                    Description = selectedVessel.PerformanceAnalysisScheme.Description,
                    FilterMaxSeaState = selectedVessel.PerformanceAnalysisScheme.FilterMaxSeaState,
                    FilterMedianWindow = selectedVessel.PerformanceAnalysisScheme.FilterMedianWindow,
                    FilterMinWaterDepth = selectedVessel.PerformanceAnalysisScheme.FilterMinWaterDepth,
                    MCRPercent = selectedVessel.PerformanceAnalysisScheme.MCRPercent,
                    SeaMarginFactor = selectedVessel.PerformanceAnalysisScheme.SeaMarginFactor,
                    SummerDraughtPercent = selectedVessel.PerformanceAnalysisScheme.SummerDraughtPercent,
                    BallastReferenceDraught =
                        selectedVessel.PerformanceAnalysisScheme.BallastReferenceDraught,
                    BallastReferenceTrim = selectedVessel.PerformanceAnalysisScheme.BallastReferenceTrim,
                    LadenBallastSeparatingDraught =
                        selectedVessel.PerformanceAnalysisScheme.LadenBallastSeparatingDraught,
                    LadenReferenceDraught = selectedVessel.PerformanceAnalysisScheme.LadenReferenceDraught,
                    LadenReferenceTrim = selectedVessel.PerformanceAnalysisScheme.LadenReferenceTrim,
                };

            // The install dates are nullable values and are copied as they are.
            TorsionmeterInstallDate = selectedVessel.TorsionmeterInstallDate;
            ThrustMeterInstallDate = selectedVessel.ThrustMeterInstallDate;

            // Null when either the limit or its Details is null. A limit with no Details is
            // therefore dropped entirely instead of being copied with an empty table.
            VoluntarySpeedLimit = selectedVessel.VoluntarySpeedLimit?.Details == null
                ? null
                : new VoluntarySpeedLimit
                {
                    ID = selectedVessel.VoluntarySpeedLimit.ID,
                    Name = selectedVessel.VoluntarySpeedLimit.Name,
                    Description = selectedVessel.VoluntarySpeedLimit.Description,
                    Details = new Collection<VoluntarySpeedLimitDetails>(
                        selectedVessel.VoluntarySpeedLimit.Details.Select(d => new VoluntarySpeedLimitDetails
                        {
                            ID = d.ID,
                            BeamSeas = d.BeamSeas,
                            BowQuartering = d.BowQuartering,
                            FollowingSeas = d.FollowingSeas,
                            HeadSeas = d.HeadSeas,
                            SignificantWaveHeight = d.SignificantWaveHeight,
                            SternQuartering = d.SternQuartering,
                        }).ToArray()),
                };

            // From here on, a null source collection gives a null property rather than an empty
            // one.
            ActivityTypes = selectedVessel.ActivityTypes == null ? null :
                new Collection<ActivityType>(
                selectedVessel.ActivityTypes.Select(at => new ActivityType
                {
                    ID = at.ID,
                    Name = at.Name,
                    Description = at.Description,
                    Formula = at.Formula
                }).ToArray());

            // Only ID and Name of each fuel type are kept.
            FuelTypes = selectedVessel.FuelTypes == null ? null :
                new Collection<FuelType>(
                selectedVessel.FuelTypes.Select(ft => new FuelType
                {
                    ID = ft.ID,
                    Name = ft.Name
                }).ToArray());

            // Fuel consumers and signal algebras are copied through their own Clone, like the
            // auxiliary engines.
            FuelConsumers = selectedVessel.FuelConsumers == null ? null :
                new Collection<FuelConsumer>(selectedVessel
                    .FuelConsumers.Select(fc => fc.Clone()).ToArray());

            SignalAlgebras = selectedVessel.SignalAlgebras == null ? null :
                new Collection<SignalAlgebra>(selectedVessel
                    .SignalAlgebras.Select(sa => sa.Clone()).ToArray());

        }

        /// <summary>
        /// XmlSerializer writes and reads this property as the element "Id" rather than "ID".
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Public constant, so the element name can also be used by code that reads the XML
        /// directly, and it cannot drift from the attribute below.
        /// </summary>
        public const string ImoNumberTag = "IMONumber";

        [XmlElement(ImoNumberTag)]
        public string IMONumber { get; set; }

        public string TrimDataFile { get; set; }

        /// <summary>
        /// Excluded from XML, so it is lost on a serialize and deserialize round trip. The copy
        /// constructor does not set it either.
        /// </summary>
        [XmlIgnore]
        public ResistanceGrid ResistanceGrid { get; set; }

        public string VesselDrawing { get; set; }

        public VesselType Type { get; set; }

        public Hull Hull { get; set; }

        public double? AnemometerHeight { get; set; }

        public IsherwoodShipType IsherwoodShipType { get; set; }

        /// <summary>
        /// Excluded from XML and not set by the copy constructor. Per-train propellers live under
        /// PropulsionPlants.
        /// </summary>
        [XmlIgnore]
        public Propeller Propeller { get; set; }

        public ModelTest ModelTest { get; set; }

        public PerformanceModel PerformanceModel { get; set; }

        public FullScaleTest FullScaleObservationData { get; set; }

        /// <summary>
        /// Not serialized, and not filled by either constructor. Per-train engines are held in
        /// PropulsionPlants.
        /// </summary>
        [XmlIgnore]
        public DieselEngineModel DieselEngineModel { get; set; }

        public Collection<SignalAlgebra> SignalAlgebras { get; set; }

        public Collection<WindModel> WindModels { get; set; }

        public Collection<WaveModel> WaveModels { get; set; }

        public Collection<PropulsionPlant> PropulsionPlants { get; set; }

        public Collection<AuxiliaryEngine> AuxiliaryEngines { get; set; }

        public Collection<FuelQuality> FuelQualities { get; set; }

        public Collection<ActivityType> ActivityTypes { get; set; }

        public Collection<FuelConsumer> FuelConsumers { get; set; }

        public Collection<FuelType> FuelTypes { get; set; }

        public AnalysisScheme PerformanceAnalysisScheme { get; set; }

        public DateTime? TorsionmeterInstallDate { get; set; }

        public DateTime? ThrustMeterInstallDate { get; set; }

        /// <summary>
        /// Excluded from XML even though the copy constructor fills it, so the speed-limit table
        /// exists only on in-memory models.
        /// </summary>
        [XmlIgnore]
        public VoluntarySpeedLimit VoluntarySpeedLimit { get; set; }

        /// <summary>
        /// These four flags are serialized but never set from a Vessel, so a copied model starts
        /// with all of them false.
        /// </summary>
        public bool ShaftPowerEnabled { get; set; }

        public bool ShaftThrustEnabled { get; set; }

        public bool CPPropellerPitchEnabled { get; set; }

        public bool ShaftGeneratorProductionEnabled { get; set; }

        /// <summary>
        /// Nullable, so a vessel with no unit chosen serializes without a value rather than falling
        /// back to a default unit.
        /// </summary>
        public PropellerPitchUnit? PropellerPitchUnit { get; set; }

        public PowerUnit? ShaftPowerUnit { get; set; }

        /// <summary>
        /// Excluded from XML and recomputed on every read, so it always reflects the current
        /// PropulsionPlants and IsDefault flags.
        /// </summary>
        [XmlIgnore]
        public PropulsionPlant DefaultPropulsionPlant => GetDefaultPropulsionPlant();

        /// <summary>
        /// Returns the first plant marked IsDefault. If none is marked, it returns the first plant,
        /// and it returns null for a null or empty collection. Example: plants [A(false), B(true),
        /// C(true)] give B; plants [A(false), B(false)] give A.
        /// </summary>
        public PropulsionPlant GetDefaultPropulsionPlant()
        {
            // Comparing to true turns a null collection, where the result is null, and an empty
            // one, where it is false, into the same null return.
            if (PropulsionPlants?.Any() == true)
            {
                // Indexing at 0 is safe here because the check above guarantees at least one
                // element.
                PropulsionPlant defaultPropulsionPlant =
                    PropulsionPlants.FirstOrDefault(
                        p => p.IsDefault) ?? PropulsionPlants[0];
                return defaultPropulsionPlant;
            }

            return null;
        }

        /// <summary>
        /// Builds a multi-line text summary. Each part after the header begins with
        /// Environment.NewLine, so the result does not end with a newline.
        /// </summary>
        public string ToStringX()
        {
            var result = $"[Data.VesselModel]";

            // The second line is a localized text looked up by numeric resource key.
            result += Environment.NewLine + ResourceStrings.GetString(404153);
            // Uses the invariant culture so the ID is formatted the same whatever the current
            // culture.
            result += Environment.NewLine + "ID: " + ID.ToString(CultureInfo.InvariantCulture);
            // Interpolation uses VesselType's own ToString, and a null Type gives an empty value
            // after the label.
            result += $"{Environment.NewLine}Type: {Type}";
            result += $"{Environment.NewLine}IMONumber: {IMONumber}";
            result += $"{Environment.NewLine}Name: {Name}";

            // The hull text is appended directly after Name without a newline separator, and it is
            // skipped entirely when Hull is null.
            if (Hull != null)
            {
                result += Hull.ToString();
            }

            return result;
        }
    }

}
