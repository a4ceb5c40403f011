/*
 * Holds chart attribute codes as named string constants, so other code in the assembly can refer
 * to an attribute by a readable name instead of repeating the raw code. Every value is a
 * six-character code. The class has no state and no behaviour beyond these constants. The entries
 * fall into four runs: upper-case codes, codes starting with a dollar sign, lower-case codes, and
 * one upper-case code at the very end. Within the first three runs the entries are sorted by the
 * code string, not by the constant name.
 */
namespace Routing
{
    /// <summary>
    /// The class is static, so it cannot be instantiated and only exposes its constants. Being
    /// internal, it is visible only inside its own assembly, and to any assembly that assembly
    /// grants access to. Each member is a const, so the compiler copies the literal into every
    /// place that uses it. Changing a value therefore only takes effect in code that is rebuilt
    /// afterwards.
    /// </summary>
    internal static class ChartAttributeCodes
    {
         /// <summary>
         /// Every literal here is verbatim, but none contains a backslash or a quote, so the @
         /// prefix does not change any value. Code strings are case sensitive under ordinal
         /// comparison, so a code read in a different case will not equal the constant unless the
         /// comparison ignores case.
         /// </summary>
         public const string ResponsibleAgency = @"AGENCY";
         public const string BeaconShape = @"BCNSHP";
         public const string BuoyShape = @"BOYSHP";
         public const string BuildingShape = @"BUISHP";
         public const string BurialDepth = @"BURDEP";
         public const string CallSign = @"CALSGN";
         public const string AnchorageCategory = @"CATACH";
         public const string AirportCategory = @"CATAIR";
         public const string BridgeCategory = @"CATBRG";
         public const string BuiltUpAreaCategory = @"CATBUA";
         public const string CameraCategory = @"CATCAM";
         public const string CanalCategory = @"CATCAN";
         public const string CableCategory = @"CATCBL";
         public const string CheckpointCategory = @"CATCHP";
         public const string CoastlineCategory = @"CATCOA";
         public const string ConveyorCategory = @"CATCON";
         public const string CoverageCategory = @"CATCOV";
         public const string CraneCategory = @"CATCRN";
         public const string ContourCategory = @"CATCTR";
         public const string DamCategory = @"CATDAM";
         public const string DistanceMarkCategory = @"CATDIS";
         public const string DockCategory = @"CATDOC";
         public const string DumpingGroundCategory = @"CATDPG";
         public const string FishingFacilityCategory = @"CATFIF";
         public const string FenceCategory = @"CATFNC";
         public const string FogSignalCategory = @"CATFOG";
         public const string ForeshoreCategory = @"CATFOR";
         public const string FerryCategory = @"CATFRY";
         public const string GateCategory = @"CATGAT";
         public const string HarbourFacilityCategory = @"CATHAF";
         public const string HulkCategory = @"CATHLK";
         public const string IceFeatureCategory = @"CATICE";
         public const string InBoundaryCategory = @"CATINB";
         public const string LampCategory = @"CATLAM";
         public const string LightCategory = @"CATLIT";
         public const string LandmarkCategory = @"CATLMK";
         public const string LandRegionCategory = @"CATLND";
         public const string MarineFarmCategory = @"CATMFA";
         public const string MooringCategory = @"CATMOR";
         public const string MarineProtectedAreaCategory = @"CATMPA";
         public const string NavigationCategory = @"CATNAV";
         public const string ObstructionCategory = @"CATOBS";
         public const string OffshorePlatformCategory = @"CATOFP";
         public const string OilBarrierCategory = @"CATOLB";
         public const string PilotBoardingCategory = @"CATPIL";
         public const string PipelineCategory = @"CATPIP";
         public const string PileCategory = @"CATPLE";
         public const string PrecautionaryAreaCategory = @"CATPRA";
         public const string PylonCategory = @"CATPYL";
         public const string QuarantinedAreaCategory = @"CATQUA";
         public const string RadarCategory = @"CATRAS";
         public const string RestrictedAreaCategory = @"CATREA";
         public const string RoadCategory = @"CATROD";
         public const string RoseCategory = @"CATROS";
         public const string RescueCategory = @"CATRSC";
         public const string RoutingBoundaryCategory = @"CATRTB";
         public const string RunwayCategory = @"CATRUN";
         public const string ShorelineFeatureCategory = @"CATSCF";
         public const string SeaAreaCategory = @"CATSEA";
         public const string SiloCategory = @"CATSIL";
         public const string SiteCategory = @"CATSIT";
         public const string WaterwayMarkCategory = @"CATSIW";
         public const string CliffSlopeCategory = @"CATSLC";
         public const string SlopeOfLandCategory = @"CATSLO";
         public const string SpecialPurposeMarkCategory = @"CATSPM";
         public const string TrackCategory = @"CATTRK";
         public const string TrafficSeparationCategory = @"CATTSS";
         public const string VegetationCategory = @"CATVEG";
         public const string WaterRegionCategory = @"CATWAT";
         public const string WeirCategory = @"CATWED";
         public const string WreckCategory = @"CATWRK";
         public const string ZoneOfConfidenceCategory = @"CATZOC";
         /// <summary>
         /// The underscore is part of the six-character code, although the constant name drops it.
         /// Under ordinal ordering '_' sorts after every upper-case letter, which is why this code
         /// follows the CATZOC entry.
         /// </summary>
         public const string TidalStreamCategory = @"CAT_TS";
         public const string ClassDefinition = @"CLSDEF";
         public const string ClassName = @"CLSNAM";
         public const string Colour = @"COLOUR";
         public const string ColourPattern = @"COLPAT";
         public const string CommunicationChannel = @"COMCHA";
         public const string Condition = @"CONDTN";
         public const string RadarConspicuity = @"CONRAD";
         public const string VisibilityOfConspicuity = @"CONVIS";
         public const string CompilationDate = @"CPDATE";
         public const string CompilationScale = @"CSCALE";
         public const string CurrentVelocity = @"CURVEL";
         /// <summary>
         /// The end code comes before the start code only because the run is sorted by code string.
         /// "DATEND" sorts before "DATSTA", so nothing should be inferred from the order of the
         /// pair.
         /// </summary>
         public const string DateEnd = @"DATEND";
         public const string DateStart = @"DATSTA";
         /// <summary>
         /// The two codes differ only in their final digit and are separate keys. Looking up one
         /// never returns the value stored under the other, so code that needs both must read each
         /// one.
         /// </summary>
         public const string DepthRangeValue1 = @"DRVAL1";
         public const string DepthRangeValue2 = @"DRVAL2";
         public const string DepthUnits = @"DUNITS";
         public const string Elevation = @"ELEVAT";
         public const string EstimatedRange = @"ESTRNG";
         public const string ExhibitionOfLight = @"EXCLIT";
         public const string ExposureOfSounding = @"EXPSOU";
         public const string Function = @"FUNCTN";
         public const string Height = @"HEIGHT";
         public const string HorizontalAccuracy = @"HORACC";
         public const string HorizontalClearance = @"HORCLR";
         public const string HorizontalDatum = @"HORDAT";
         public const string HorizontalLength = @"HORLEN";
         public const string HorizontalWidth = @"HORWID";
         public const string HeightUnits = @"HUNITS";
         public const string IceFactor = @"ICEFAC";
         public const string Information = @"INFORM";
         public const string Jurisdiction = @"JRSDTN";
         public const string LifeCapacity = @"LIFCAP";
         public const string LightCharacteristic = @"LITCHR";
         public const string LightVisibility = @"LITVIS";
         public const string MarkSystem = @"MARSYS";
         public const string MultiplicityOfLights = @"MLTYLT";
         public const string NatureOfConstruction = @"NATCON";
         public const string Nationality = @"NATION";
         public const string NatureOfQuality = @"NATQUA";
         public const string NatureOfSurface = @"NATSUR";
         public const string NationalInformation = @"NINFOM";
         public const string NoticeDate = @"NMDATE";
         public const string NationalObjectName = @"NOBJNM";
         public const string NonPlacedDistance = @"NPLDST";
         public const string NationalTextDescription = @"NTXTDS";
         public const string ObjectName = @"OBJNAM";
         public const string Orientation = @"ORIENT";
         /// <summary>
         /// The same ordering by code places the PEREND entry before the PERSTA entry. The names
         /// and the order of this pair should not be read as a rule about which value comes first
         /// in data.
         /// </summary>
         public const string PeriodEnd = @"PEREND";
         public const string PeriodStart = @"PERSTA";
         public const string PictorialRepresentation = @"PICREP";
         public const string PilotDistance = @"PILDST";
         public const string PositionalAccuracy = @"POSACC";
         public const string PrimaryCountry = @"PRCTRY";
         public const string Product = @"PRODCT";
         public const string PublicationReference = @"PUBREF";
         public const string PressureUnits = @"PUNITS";
         public const string QualityOfPosition = @"QUAPOS";
         public const string QualityOfSounding = @"QUASOU";
         public const string Radius = @"RADIUS";
         public const string RadarWaveLength = @"RADWAL";
         public const string RecordDate = @"RECDAT";
         public const string RecordIndicator = @"RECIND";
         public const string Restriction = @"RESTRN";
         public const string MagneticVariationReferenceYear = @"RYRMGV";
         /// <summary>
         /// The ordering by code puts SCAMAX ahead of SCAMIN, because 'A' sorts before 'I' in the
         /// fifth position.
         /// </summary>
         public const string ScaleMaximum = @"SCAMAX";
         public const string ScaleMinimum = @"SCAMIN";
         /// <summary>
         /// This is another numbered pair that differs only in its last digit. Each member of the
         /// pair is its own key.
         /// </summary>
         public const string SafetyContourValue1 = @"SCVAL1";
         public const string SafetyContourValue2 = @"SCVAL2";
         /// <summary>
         /// These two codes share their first four characters and differ in the last two. A
         /// one-letter slip when typing a raw code would silently turn one into the other, and that
         /// is a reason to use the constants rather than literals.
         /// </summary>
         public const string SoundingDistanceMinimum = @"SDISMN";
         public const string SoundingDistanceMaximum = @"SDISMX";
         /// <summary>
         /// This is a numbered pair like the depth and contour pairs above. Both codes are needed
         /// wherever both limits matter.
         /// </summary>
         public const string SectorLimit1 = @"SECTR1";
         public const string SectorLimit2 = @"SECTR2";
         public const string ShipAmount = @"SHIPAM";
         public const string SignalFrequency = @"SIGFRQ";
         public const string SignalGeneration = @"SIGGEN";
         public const string SignalGroup = @"SIGGRP";
         public const string SignalPeriod = @"SIGPER";
         public const string SignalSequence = @"SIGSEQ";
         public const string SourceDate = @"SORDAT";
         public const string SourceIndicator = @"SORIND";
         public const string SoundingAccuracy = @"SOUACC";
         public const string Status = @"STATUS";
         public const string SurveyAuthority = @"SURATH";
         public const string SurveyEnd = @"SUREND";
         public const string SurveyStart = @"SURSTA";
         public const string SurveyType = @"SURTYP";
         public const string SymbolInstruction = @"SYMINS";
         public const string TechniqueOfSounding = @"TECSOU";
         /// <summary>
         /// End precedes start here for the same reason as the date and period pairs: ordinal
         /// sorting on the code string.
         /// </summary>
         public const string TimeEnd = @"TIMEND";
         public const string TimeStart = @"TIMSTA";
         public const string TopmarkShape = @"TOPSHP";
         public const string TrafficFlow = @"TRAFIC";
         /// <summary>
         /// This code starts with "TS_" rather than letters only. Under ordinal order the
         /// underscore in the third position makes it sort after "TRAFIC" and before "TXTDSC".
         /// </summary>
         public const string TidalStreamPeriod = @"TS_TSP";
         public const string TidalStreamVelocity = @"TS_TSV";
         public const string TextDescription = @"TXTDSC";
         /// <summary>
         /// The codes starting with "T_" come after "TXTDSC" because '_' sorts after 'X'. They
         /// precede the "VAL" codes because 'T' sorts before 'V'.
         /// </summary>
         public const string TidalAverageWaterLevel = @"T_ACWL";
         public const string HighLowWaterTiming = @"T_HWLW";
         public const string TidalMethodOfDetermination = @"T_MTOD";
         public const string TidalHeightDifference = @"T_THDF";
         public const string TidalInterval = @"T_TINT";
         public const string TidalStreamValue = @"T_TSVL";
         public const string TidalVerticalAccuracy = @"T_VAHC";
         public const string AcousticValue = @"VALACM";
         public const string ValueOfDepthContour = @"VALDCO";
         public const string ValueOfLocalMagneticAnomaly = @"VALLMA";
         public const string ValueOfMagneticVariation = @"VALMAG";
         public const string ValueOfMaximumRange = @"VALMXR";
         public const string ValueOfNominalRange = @"VALNMR";
         public const string ValueOfSounding = @"VALSOU";
         public const string VerticalAccuracy = @"VERACC";
         public const string VerticalClearanceCorrection = @"VERCCL";
         public const string VerticalClearance = @"VERCLR";
         public const string VerticalCoordinateOrigin = @"VERCOP";
         public const string VerticalCoordinateSource = @"VERCSA";
         public const string VerticalDatum = @"VERDAT";
         public const string VerticalLength = @"VERLEN";
         public const string WaterLevel = @"WATLEV";
         /// <summary>
         /// The dollar sign is an ordinary character inside the quotes. String interpolation would
         /// need the $ before the opening quote, so these values keep the literal '$'. Ordinally
         /// '$' sorts before every letter, so this run is not in order relative to the upper-case
         /// run above. It is sorted only within itself.
         /// </summary>
         public const string TextCharacters = @"$CHARS";
         public const string CharacterSize = @"$CSIZE";
         public const string HorizontalJustification = @"$JUSTH";
         public const string VerticalJustification = @"$JUSTV";
         public const string NationalTextStyle = @"$NTXST";
         public const string TextScale = @"$SCALE";
         public const string SpacingCode = @"$SCODE";
         public const string CharacterSpacing = @"$SPACE";
         public const string TintSetting = @"$TINTS";
         public const string TextString = @"$TXSTR";
         /// <summary>
         /// Every code in this run is lower case, and the run is sorted by code string. Two
         /// constants here can point at codes that differ in only one letter, so a new entry should
         /// be checked against its neighbours before it is inserted in order.
         /// </summary>
         public const string AccuracyOfResolution = @"accres";
         public const string ActualPeriod = @"actper";
         public const string Approach = @"apprch";
         public const string AreaCategory = @"arecat";
         public const string AttitudeUtility = @"attutn";
         public const string AuthorityType = @"authty";
         public const string Bearing = @"bearng";
         public const string BlindZone = @"blndzn";
         public const string BreakType = @"brktyp";
         public const string BreakMechanism = @"brmchm";
         public const string BreakPercentage = @"brpctg";
         public const string BreakPeriod = @"brperd";
         public const string BreakProbability = @"brprob";
         public const string BulkDensity = @"bulkdn";
         public const string BuoyVersion = @"bverss";
         /// <summary>
         /// The constant name and the code string do not match letter for letter in several
         /// entries. Callers should rely on the string value, not on the name, when comparing
         /// against data.
         /// </summary>
         public const string AirCode = @"caircd";
         public const string AdministrativeCategory = @"catadm";
         public const string AirSearchRescueCategory = @"catasr";
         public const string BeachCategory = @"catbch";
         public const string BottomCategory = @"catbot";
         public const string CasingCategory = @"catcas";
         public const string CargoCategory = @"catcgs";
         public const string ConfinedCategory = @"catcnf";
         public const string FishingCategory = @"catfsh";
         public const string ImageCategory = @"catimg";
         public const string MeasurementCategory = @"catmea";
         public const string MarineMammalCategory = @"catmma";
         public const string MissileCategory = @"catmsi";
         public const string PatrolCategory = @"catpat";
         public const string ReportCategory = @"catrep";
         public const string StabilityCategory = @"catsbl";
         public const string TrafficCategory = @"cattrf";
         public const string CompoundIndex = @"ccmidx";
         public const string ClearPercentage = @"clperc";
         public const string ClearanceProbability = @"clprob";
         public const string CommunicationsType = @"commns";
         public const string CommunicationSystem = @"comsys";
         public const string ConditionDetail = @"condet";
         public const string ConservationLevel = @"conlev";
         public const string ConstructionShape = @"conshp";
         public const string Contributor = @"contrn";
         public const string Copyright = @"cpyrit";
         public const string CrossSectionProbability = @"csprob";
         public const string CrossSectionWidth = @"cswidt";
         public const string DatabaseName = @"databa";
         public const string DateFirst = @"datfir";
         public const string DateLast = @"datlst";
         public const string DataRenewal = @"datren";
         public const string DataResolution = @"datres";
         public const string DataSink = @"datsnk";
         public const string DataSpeed = @"datspd";
         public const string DataSuspension = @"datsus";
         public const string DebrisField = @"debfld";
         public const string DepthActivity = @"depact";
         public const string DeployerLayer = @"deplyr";
         public const string DepthResolution = @"depres";
         public const string DepthWater = @"depwat";
         public const string DiagramLifetime = @"dgmrlf";
         public const string DiagramHeight = @"dgrhgt";
         public const string Discontinuity = @"discon";
         public const string DivisionActivity = @"divact";
         public const string DangerBearing = @"dnbear";
         public const string DepthSpreadProbability = @"dsprob";
         public const string DepthTrendProbability = @"dtprob";
         public const string TidalDepthDatum = @"dttdep";
         public const string TidalDatumNumber = @"dttnum";
         public const string ElevationAccuracy = @"elvacc";
         public const string ErrorEllipse = @"errell";
         public const string ExitStatus = @"exitus";
         public const string ExtensionDescription = @"extdes";
         public const string ExclusionZoneResolution = @"exzres";
         public const string FieldName = @"fldnam";
         public const string FollowIndex = @"folinx";
         public const string GasConcentration = @"gascon";
         public const string GeneralDepth = @"gendep";
         public const string Gradient = @"gradnt";
         public const string GrainSize = @"grnsiz";
         /// <summary>
         /// This code and the one in the LeftFairwayBoundary entry differ only in their first
         /// character. Either can be mistaken for the other when codes are written out by hand.
         /// </summary>
         public const string FairwayBoundaryLimit = @"hfbmls";
         public const string HydrographicCategory = @"hypcat";
         public const string IcaoCode = @"icaocd";
         public const string IceActivity = @"iceact";
         public const string IceAdvisory = @"iceadc";
         public const string IceBorder = @"icebdr";
         public const string IceBeaconNumber = @"icebnm";
         public const string IceBeaconShape = @"icebsh";
         public const string IceBeaconSpread = @"icebsp";
         public const string IceBeaconSize = @"icebsz";
         public const string IceConversion = @"icecvt";
         public const string IceLineCategory = @"icelnc";
         public const string IceLand = @"icelnd";
         public const string IceLastSighting = @"icelst";
         public const string IceLayerType = @"icelty";
         public const string IceMaximum = @"icemax";
         public const string IceMinimum = @"icemin";
         public const string IcePosition = @"icepst";
         public const string IcePatchType = @"icepty";
         public const string IceRadarValue = @"icerdv";
         public const string IceSoundingDepth = @"icesod";
         public const string Identity = @"identy";
         public const string Inclination = @"incltn";
         public const string IndustryType = @"indtry";
         public const string LayerNumber = @"laynum";
         public const string LayerPointMeasure = @"layptm";
         public const string LayerReference = @"layrfn";
         public const string LayerTime = @"laytim";
         public const string LegalStatus = @"legsta";
         public const string LeftFairwayBoundary = @"lfbmls";
         public const string LeftWidth = @"lftwid";
         public const string LimitAnchorage = @"limanc";
         public const string LineChange = @"linech";
         public const string LandConnection = @"lndcon";
         public const string LogicalCodes = @"logtcs";
         public const string LightSectorActivation = @"lsract";
         public const string MagneticAnomalySignal = @"madsig";
         public const string MagneticAnomaly = @"magany";
         public const string MagneticIntensity = @"magint";
         public const string ManoeuvringRegion = @"manvrg";
         public const string MaximumAltitude = @"maxalt";
         public const string MaximumFlightLevel = @"maxftl";
         public const string MagnetometerType = @"mgstyp";
         public const string MarineHabitatClass = @"mhclas";
         public const string MigrationDirection = @"migdir";
         public const string MigrationSpeed = @"migspd";
         public const string MilitaryActivity = @"milact";
         public const string MilitaryDensity = @"milden";
         public const string MinimumAltitude = @"minalt";
         public const string MinimumDepth = @"mindep";
         public const string MineralNature = @"minern";
         public const string MinimumFlightLevel = @"minftl";
         public const string MiscellaneousClass = @"miscls";
         public const string MiscellaneousComment = @"miscom";
         public const string MiscellaneousDate = @"misdat";
         public const string MiscellaneousName = @"misnme";
         public const string MultipleLayerClass = @"mlclas";
         public const string MinehuntingSystem = @"mnhsys";
         public const string MinimumInclination = @"mnimnc";
         public const string MinimumInterval = @"mnimnt";
         public const string MinesweepingSystem = @"mnssys";
         public const string MineDensity = @"mntden";
         public const string MassStorage = @"msstrg";
         public const string MultipleConnection = @"mulcon";
         public const string MeanWindDirection = @"mwdcrn";
         public const string NatureOfSeabed = @"natsed";
         public const string NavigationDescription = @"navdes";
         public const string NavigationDifficulty = @"navdif";
         public const string NavigationSystem = @"navsys";
         public const string NameProbability = @"nmprob";
         public const string NominalDensity = @"nomden";
         /// <summary>
         /// This holds an ordinary six-character code of the same form as its neighbours. Nothing
         /// in this class gives it a special meaning beyond being one more attribute code.
         /// </summary>
         public const string NotFound = @"notfnd";
         public const string NumberRemaining = @"numrmn";
         public const string ObjectShape = @"objshp";
         public const string ObjectTransit = @"objtrn";
         public const string OnsetRange = @"onsonr";
         public const string Operator = @"oprtor";
         public const string OrbitalObstruction = @"orbobn";
         public const string OrganizationCard = @"orcard";
         public const string OrganizationDate = @"orgdat";
         public const string OrganizationType = @"orgntr";
         public const string PierDensity = @"pierdn";
         public const string PierOffset = @"pierod";
         public const string Population = @"popltn";
         public const string PortSystem = @"porsty";
         public const string ProbabilityRemainder = @"prbrmn";
         public const string PressureDensity = @"prsden";
         public const string QualityBeach = @"quabch";
         public const string QuarantineArea = @"quarad";
         public const string ReferenceClass = @"rclass";
         public const string ReflectionCoefficient = @"reflco";
         public const string RevisionEbb = @"revebn";
         public const string RevisionFrequency = @"revfqy";
         public const string RevisionGain = @"revgan";
         public const string RightWidth = @"rgtwid";
         public const string ReferenceScale = @"ricsca";
         public const string RemnantLimit = @"rmnlmn";
         public const string RunwayLength = @"rwylen";
         public const string SampleRetrieval = @"samret";
         public const string SeabedCover = @"sbdcov";
         public const string ScreenDimension = @"scrdim";
         public const string SeaDirection = @"seadir";
         public const string SectionConversion = @"seccvt";
         public const string SectorIdentity = @"secido";
         public const string SectionOwner = @"secown";
         public const string SectionPassMark = @"secpmk";
         public const string SensorCoverage = @"sencov";
         public const string SensorFirst = @"senfir";
         public const string SensorLast = @"senlst";
         public const string SurfacePatchName = @"sfptna";
         public const string SurfacePatchState = @"sfptns";
         public const string ShipSpeed = @"shpspd";
         public const string SignificantThreshold = @"sminth";
         public const string SoundVelocity = @"sndvel";
         public const string SensorFlowCoefficient = @"snrflc";
         public const string SensorFrequency = @"snrfrq";
         public const string SensorRescale = @"snrrsc";
         public const string SonarSignal = @"sonsig";
         public const string SourceFirst = @"sorfir";
         public const string SourceLast = @"sorlst";
         public const string SoundingDate = @"soudat";
         public const string SourceVelocity = @"souvel";
         public const string Species = @"spcies";
         public const string SpottingNumber = @"sptnnd";
         public const string SurfaceHeight = @"srfhgt";
         public const string SurfaceZone = @"srfzne";
         public const string StationConnection = @"stacon";
         public const string StationObject = @"staobj";
         public const string StandbyActivity = @"stbacv";
         public const string StationFootnote = @"stfotn";
         public const string SurveyDate = @"surdat";
         public const string SurveyThreshold = @"surtht";
         public const string SwellHeight = @"swlhgt";
         public const string SweepDate = @"swpdat";
         public const string TargetStage = @"tarstg";
         public const string TideRange = @"tdlrng";
         public const string TideType = @"tdltyp";
         public const string TargetWeight = @"tgrfwt";
         public const string TimeYear = @"timeyr";
         public const string Tonnage = @"tonage";
         public const string TradeDensity = @"traden";
         public const string TwinDepth = @"twdbdp";
         public const string TextDescriptor = @"txtdes";
         public const string TypeOfWreck = @"typewk";
         public const string TypeOfResponse = @"typres";
         public const string TypeOfShape = @"typshp";
         public const string TypeOfTonnage = @"typton";
         public const string UnmarkedWaterBoundary = @"umnrwb";
         public const string UnmarkedObstruction = @"umrwob";
         public const string UnderminedRegion = @"undmnr";
         public const string UnwrittenFormat = @"unwrfm";
         public const string UpperBearing = @"upbear";
         public const string VerticalShift = @"vershf";
         public const string VesselBeam = @"vesbem";
         public const string VesselDraught = @"vesdgh";
         public const string VesselLength = @"veslen";
         public const string WaterClarity = @"watclr";
         public const string WaveLength = @"wavlen";
         public const string WaterbodyCapacity = @"wbrcap";
         public const string WeaponCoverage = @"wpncov";
         public const string ZoneColour = @"znecol";
         /// <summary>
         /// This upper-case code sits after the lower-case run, so it breaks the sorted order of
         /// both runs. Moving it changes nothing at run time, because const members have no
         /// ordering semantics. Its value follows the same six-character upper-case form as the
         /// first run.
         /// </summary>
         public const string EncAffiliation = @"ENCAFF";
    }
}
