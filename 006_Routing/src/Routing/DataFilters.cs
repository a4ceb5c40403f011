/*
 * Declares the shared vocabulary for routing, vessel performance and reporting: enums for
 * statuses, phases, severities and feature flags, one value struct, a delegate, and interfaces
 * that other classes implement. Nothing here has a method body, so no state is shared and the
 * types require no order of calls; behavior belongs to the implementing classes. Several enums
 * give extra names to values that already exist, and several start at 1 rather than 0. Both
 * choices affect defaults, switch statements and the text that ToString returns.
 */
namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Members start at 1, so a zero-initialized field or default(ResultStatus2) holds 0, which
    /// matches no named member. Unspecified sits at 255, leaving 4 through 254 free for new codes.
    /// </summary>
    internal enum ResultStatus2 : int
    {
        Success = 1,
        Warning = 2,
        Failure = 3,
        Unspecified = 255,
    }

    /// <summary>
    /// Every field is a plain value, so copying a SolverState copies all nine fields. The three
    /// UIntPtr fields take 4 bytes in a 32-bit process and 8 in a 64-bit one, so the struct's size
    /// and field offsets differ between the two. Code that sizes or stores it as raw bytes must not
    /// assume a fixed length.
    /// </summary>
    internal struct SolverState
    {
        public long Timestamp;
        public long Duration;
        public uint Sequence;
        public UIntPtr Offset;
        public UIntPtr Length;
        public uint Count;
        public UIntPtr Capacity;
        public uint Revision;
        public uint Checksum;
    }

    /// <summary>
    /// Avoid and Prefer reuse the values of Off and On, so ToggleState.Avoid == ToggleState.Off is
    /// true. A switch cannot list both Off and Avoid as separate cases, and ToString on 0 may
    /// return either name.
    /// </summary>
    internal enum ToggleState : int
    {
        Off = 0,
        On = 1,
        Avoid = Off,
        Prefer = On,
    }

    /// <summary>
    /// First to Fourth map onto 0 to 3, so any int masked with &amp; 3 lands on a named member. For
    /// example, 6 &amp; 3 = 2, which is Third.
    /// </summary>
    internal enum Quadrant : int
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
    }

    public interface IWeatherSource2
    {
        LORVETRO.NorreDor.Data.WeatherDataShort GetWeatherData(IGridDefinition grid, double latitude, double longitude, DateTime time);
    }

    /// <summary>
    /// Extending IEquatable&lt;IDataSeries&gt; makes every implementer supply Equals(IDataSeries).
    /// Hashed collections also need GetHashCode to agree with that Equals, which the interface
    /// itself cannot enforce.
    /// </summary>
    public interface IDataSeries : IEquatable<IDataSeries>
    {
        IPackageInfo2 Provider { get; }
        string Name { get; }
        string Title { get; }
        /// <summary>
        /// Scale is nullable, so callers must handle a series that has no scale at all rather than
        /// treating the value as zero.
        /// </summary>
        long? Scale { get; }
        string Tags { get; }
        string Unit { get; }
        bool Suppressed { get; }
        RouteCollection Extent { get; }
        IReadOnlyList<IRateRecord> Items { get; }
    }

    /// <summary>
    /// The underlying type is byte, so Fatal at 255 is the largest value it can hold. Cancelled
    /// (254) and Fatal both sort above Critical (4), so an ordered test such as severity &gt;=
    /// Severity.Major also matches Cancelled.
    /// </summary>
    internal enum Severity : byte
    {
        None = 0,
        Minor = 1,
        Moderate = 2,
        Major = 3,
        Critical = 4,
        Cancelled = 254,
        Fatal = 255,
    }

    /// <summary>
    /// Exists and OpenRead are separate calls, so the file at a path can change between them. A
    /// caller that checks first must still handle OpenRead failing.
    /// </summary>
    internal interface IFileStore
    {
        bool Exists(string path);
        System.IO.Stream OpenRead(string path);
        System.IO.Stream OpenWrite(string path);
        void Delete(string path);
    }

    internal enum ChartType : int
    {
        Line = 0,
        Bar = 1,
        Area = 2,
    }

    /// <summary>
    /// After Complete, every further name is an alias for an existing value. Sixteen names equal 0
    /// and two equal 3, so a switch over Phase2 may use only one name per value. Enum.GetName or
    /// ToString on 0 can return any of those sixteen names.
    /// </summary>
    internal enum Phase2 : int
    {
        Initial = 0,
        Warmup = 1,
        Running = 2,
        Cooldown = 3,
        Complete = 4,
        // The geometry code reads the same values as angle units: 0 is degrees (under the names
        // of its call sites) and 3 is radians.
        Degrees = Initial, Geodetic = Initial, Default = Initial, PositiveInfinity = Initial, NegativeInfinity = Initial,
        ArcEntry = Initial, ArcExit = Initial, ArcReturn = Initial, SideArcEntry = Initial, SideArcExit = Initial, SideArcReturn = Initial,
        LowerCut = Initial, UpperCut = Initial, OffsetCut = Initial, ScaleCut = Initial,
        /// <summary>
        /// Radians equals Cooldown (3), so a test against Phase2.Cooldown also succeeds for a value
        /// meant as radians; the two meanings cannot be told apart from the value.
        /// </summary>
        Radians = Cooldown,
    }

    internal interface IProcessListener
    {
        void OnStarted();
        void OnError(Exception exception);
        void OnCompleted();
    }

    internal enum Level : int
    {
        Low = 0,
        Medium = 1,
        High = 2,
    }

    internal enum Kind : int
    {
        Primary = 0,
        Secondary = 1,
        Tertiary = 2,
    }

    internal enum Operation : int
    {
        Idle = 0,
        Load = 1,
        Parse = 2,
        Validate = 3,
        Compute = 4,
        Render = 5,
        Save = 6,
        Export = 7,
        Close = 8,
    }

    internal enum Rating : int
    {
        None = 0,
        Poor = 1,
        Fair = 2,
        Good = 3,
        Excellent = 4,
    }

    /// <summary>
    /// DownloadSize is a string, so it carries display text and cannot be summed or compared as a
    /// number without parsing.
    /// </summary>
    internal interface IUpdateItem
    {
        void Apply();
        bool Busy { get; }
        string DownloadSize { get; }
        bool IsEnabled { get; }
        bool ShowTick { get; }
        string SmallText { get; }
        string ToolTip { get; }
        OBBEBEX.Enums.UpdateConfidence UpdateConfidence { get; }
    }

    internal enum Alignment : int
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    /// <summary>
    /// The record and point parameters are passed with in, as read-only references, so a large
    /// struct T is not copied on each call and the implementation cannot assign to it. The Try
    /// methods report failure through their bool result. C# requires every out parameter to be
    /// assigned before the method returns, so the out value is set even when the result is false.
    /// </summary>
    internal interface IRecordReader<T> : IVoyageLeg, ILegacyReader
    {
        bool TryProject(out FloatPoint point, in T record);
        bool TryUnproject(out T record, in FloatPoint point);
        FloatPoint Project(in T record);
        bool TryClipRecords(out PolylineSet polylines, IRecordSource<T> source);
        bool TryClipRoute(out RingSet2 rings, IRangeQuery<T> query);
    }

    /// <summary>
    /// Each member is a distinct power of two, from Alpha (1) to Upsilon (524288, or 2^19), so the
    /// twenty flags use bits 0 to 19 and combine with |. For example, Alpha | Gamma | Delta is 1 +
    /// 4 + 8 = 13. None is 0, so value.HasFlag(Features.None) is true for every value; test for an
    /// empty set with value == Features.None instead.
    /// </summary>
    [Flags]
    public enum Features : int
    {
        None = 0,
        Alpha = 1,
        Beta = 2,
        Gamma = 4,
        Delta = 8,
        Epsilon = 16,
        Zeta = 32,
        Eta = 64,
        Theta = 128,
        Iota = 256,
        Kappa = 512,
        Lambda = 1024,
        Mu = 2048,
        Nu = 4096,
        Xi = 8192,
        Omicron = 16384,
        Pi = 32768,
        Rho = 65536,
        Sigma = 131072,
        Tau = 262144,
        Upsilon = 524288,
    }

    /// <summary>
    /// Build receives a List&lt;CellInfo&gt; rather than a read-only view, so the signature lets an
    /// implementation add to or remove from the caller's list.
    /// </summary>
    internal interface IReportBuilder
    {
        void Build(IDataSeries series, List<CellInfo> cells, Catalog catalog, ImportLogger logger);
    }

    /// <summary>
    /// The handler takes no arguments and returns nothing, so it signals only that completion
    /// happened, not any result. A multicast instance runs its handlers in the order they were
    /// added.
    /// </summary>
    public delegate void CompletionHandler();

    internal interface IResultProvider
    {
        Coordinate3 ToCoordinate3();
    }

    /// <summary>
    /// Like ResultStatus2, Quality and Grade, Mode starts at 1, so default(Mode) is 0, which
    /// Enum.IsDefined reports as undefined.
    /// </summary>
    internal enum Mode : int
    {
        Standard = 1,
        Detailed = 2,
        Extended = 3,
    }

    /// <summary>
    /// ComVisible(false) keeps this public interface from being exposed to COM. IsEnabled is its
    /// only settable member; the others are read-only or actions.
    /// </summary>
    [ComVisible(false)]
    public interface INotifier
    {
        bool IsValid { get; }
        bool IsReady { get; }
        List<ServiceOption> Items { get; }
        event RouteManager.ChangedHandler Changed;
        void Start();
        void Stop();
        bool IsEnabled { get; set; }
        void Reset();
    }

    /// <summary>
    /// The model components, from Hull to Performance, and ID are settable, so an implementation
    /// can swap a component after construction. The derived figures, such as TotalMcr and McrSpeed,
    /// are get-only.
    /// </summary>
    internal interface IVesselModel
    {
        ResistanceModel Hull { get; set; }
        PropulsionPlant2 Propeller { get; set; }
        ResistanceCorrectionModel Machinery { get; set; }
        WeightedInterpolator FreeSurface { get; set; }
        IWaveResponseModel Wave { get; set; }
        IWindResistanceModel Wind { get; set; }
        VesselDegradation Performance { get; set; }
        int ID { get; set; }
        double ShaftingEfficiency { get; }
        double TotalMinContinuousRating { get; }
        double TotalMcr { get; }
        double MinimumSpeed { get; }
        double McrSpeed { get; }
        double MinRpm { get; }
        double MaxRpm { get; }
        double TotalFuelRate { get; }

        void SetReferenceCondition(double mcrPercent, double summerDraughtPercent, double maxSeaState, double minWaterDepth);
        /// <summary>
        /// The plain and Simple variants take identical inputs and differ in their first output,
        /// power versus thrust, so the caller picks one by the quantity it needs.
        /// </summary>
        void CalculatePropellerPerformance(double speed, double draught, double trim, double rpm, double? pitchPercent, double waterTemperature, double hullFouling, double propellerFouling, out double power, out double averageAdvanceRatio);
        void CalculatePropellerPerformanceSimple(double speed, double draught, double trim, double rpm, double? pitchPercent, double waterTemperature, double hullFouling, double propellerFouling, out double thrust, out double averageAdvanceRatio);
        double CalculatePowerAtSpeed(double draught, double trim, double speed);
        /// <summary>
        /// Both CalculateOperatingPoint overloads share every input. Overload resolution picks the
        /// second only when the caller also passes an out OperatingPointCollection.
        /// </summary>
        void CalculateOperatingPoint(double draught, double trim, double metacentricHeight, double speed, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, double waveDirection, double? wavePeriod, double swellHeight, double swellDirection, double? swellPeriod, double windSpeed, double windDirection, double waterDepth, double propellerFouling, double hullFouling, out double power, out double rpm);
        void CalculateOperatingPoint(double draught, double trim, double metacentricHeight, double speed, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, double waveDirection, double? wavePeriod, double swellHeight, double swellDirection, double? swellPeriod, double windSpeed, double windDirection, double waterDepth, double propellerFouling, double hullFouling, out double power, out double rpm, out OperatingPointCollection operatingPoints);
        /// <summary>
        /// Every input is nullable, so a caller can leave any value unset. Here beaufortNumber and
        /// waveDirection are int? while the wind inputs are double?.
        /// </summary>
        double CalculateSubsystemResult(double? draught, double? trim, double? metacentricHeight, double? targetValue, double? alternativeTargetValue, double? waterTemperature, double? airTemperature, double? airPressure, int? beaufortNumber, int? waveDirection, double? windSpeed, double? windDirection, double? waterDepth, double? propellerFouling, double? hullFouling);
        /// <summary>
        /// SolveDesignSpeed and SolveSpeedFromPower have identical parameter lists, down to the
        /// optional initialSpeed. Wave and swell directions are int here but double in
        /// CalculateOperatingPoint, so passing a double direction needs an explicit cast.
        /// </summary>
        double SolveDesignSpeed(double draught, double trim, double metacentricHeight, double targetPower, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, int waveDirection, double? wavePeriod, double swellHeight, int swellDirection, double? swellPeriod, double relativeWindSpeed, double relativeWindDirection, double? trueWindSpeed, double? trueWindDirection, double waterDepth, double propellerFouling, double hullFouling, double? initialSpeed);
        void CalculatePropellerOutput(double draught, double trim, double metacentricHeight, double speed, double power, double? pitchPercent, double waterTemperature, double propellerFouling, double hullFouling, out double thrust, out double rpm);
        double SolveSpeedFromPower(double draught, double trim, double metacentricHeight, double targetPower, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, int waveDirection, double? wavePeriod, double swellHeight, int swellDirection, double? swellPeriod, double relativeWindSpeed, double relativeWindDirection, double? trueWindSpeed, double? trueWindDirection, double waterDepth, double propellerFouling, double hullFouling, double? initialSpeed);
        double SolveSpeedForRpm(double draught, double trim, double targetRpm, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, int waveDirection, double? wavePeriod, double swellHeight, int swellDirection, double? swellPeriod, double relativeWindSpeed, double relativeWindDirection, double? trueWindSpeed, double? trueWindDirection, double waterDepth, double propellerFouling, double hullFouling, double? initialSpeed);
        void Evaluate(double? draught, double? trim, double? scale, double? speed, double? windSpeed, double? windDirection, double? power, double? fouling, double? seaTemperature, double? airTemperature, double? factor, int? powerLevel, int? mode, double? offset, double? margin, double? depth, out double primaryResult, out double secondaryResult);
        void SolvePropulsion(double draught, double trim, double metacentricHeight, double speed, double power, double rpm, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, int waveDirection, double windSpeed, double windDirection, double waterDepth, out double torqueCorrection, out double resistanceCorrection);
        double ResistanceIncrement(double draught, double trim, double speed, double waterTemperature, double resistanceCorrection);
        double PowerDifference(double draught, double trim, double metacentricHeight, double speed, double waterTemperature, double airTemperature, double airPressure, double waveHeight, int waveDirection, double windSpeed, double windDirection, double waterDepth, double torqueCorrection, double resistanceCorrection);
        double EvaluateDifference(double draught, double trim, double metacentricHeight, double power, double waterTemperature, double airTemperature, double airPressure, double waveHeight, int waveDirection, double windSpeed, double windDirection, double waterDepth, double torqueCorrection, double resistanceCorrection);
        double EvaluateCrossDifference(double draught, double trim, double metacentricHeight, double power, double waterTemperature, double airTemperature, double airPressure, double waveHeight, int waveDirection, double swellHeight, int swellDirection, double windSpeed, double windDirection, double waterDepth, double torqueCorrection, double resistanceCorrection);
        double GetHullCoefficient(DateTime date);
        double GetPropellerCoefficient(DateTime date);
        double GetEngineCoefficient(DateTime date);
        double CalculateTotalResistance(double draught, double trim, double metacentricHeight, double speed, double waterTemperature, double airTemperature, double airPressure, double waveHeight, double waveDirection, double? wavePeriod, double swellHeight, double swellDirection, double? swellPeriod, double windSpeed, double windDirection, double waterDepth, double resistanceCorrection);
        double EvaluateThrust(double draught, double trim, double speed, double rpm, double pitchPercent, double waterTemperature, double torqueCorrection, double resistanceCorrection, bool useCavitation, bool useSkew);
        /// <summary>
        /// One call yields two values: the advance ratio as the return value and the total thrust
        /// through the out parameter.
        /// </summary>
        double CalculateAverageAdvanceRatio(double T, double Trim, double U, double R, double? pitchPercent, double TEWA, double thrustParameter, double CF_Fouling, bool MTCorr, bool FSCorr, out double totalThrust);
        double GetAverageTorqueCoefficient(double advanceRatio);
        double GetAverageThrustCoefficient(double advanceRatio);
        double InterpolateResistance(double T, double Trim, double U, double TEWA, double CF_Fouling, bool MTCorr, bool FSCorr);
        double ComputeResistance(double T, double Trim, double U, double TEWA, double CF_Fouling, bool MTCorr, bool FSCorr);
        double ComputeSquatEffect(double T, double Trim, double unused, double U, double TEWA, double Depth);
        double ComputeEfficiencyRatio(double T, double Trim, double U, double TEWA, double DP, double CF_Fouling, bool MTCorr);
        double ComputeEfficiency(double T, double Trim, double U, double pdr, double DP, bool MTCorr);
        double InterpolateWake(double T, double Trim, double U, double TEWA, double DP, double CF_Fouling, bool MTCorr, bool FSCorr);
        /// <summary>
        /// The default of throwExceptionIfAnswerIsOver1 is compiled into each caller. Changing it here does not affect
        /// callers that were already built until they are rebuilt.
        /// </summary>
        double ComputeWakeFraction(double T, double Trim, double U, double TEWA, double DP, double CF_Fouling, bool MTCorr, bool FSCorr, bool throwExceptionIfAnswerIsOver1 = true);
        void ComputeWaveSpectrum(double draught, double trim, double metacentricHeight, double speed, double waveHeight, double waveDirection, double wavePeriod, double swellHeight, double swellDirection, double swellPeriod, double? duration, double? timeStep, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] statistics);
        void SimulateShortRun(double draught, double trim, double metacentricHeight, double speed, double waveHeight, double waveDirection, double wavePeriod, double swellHeight, double swellDirection, double swellPeriod, double? duration, double? level, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] statistics);
        void SimulateLongRun(double draught, double trim, double metacentricHeight, double speed, double waveHeight, double waveDirection, double wavePeriod, double swellHeight, double swellDirection, double swellPeriod, double? duration, double? level, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] statistics);
        double ApplyMarginCorrection(double draught, double speed, double propellerDiameter, bool applyCorrection);
        /// <summary>
        /// This overload takes power alone; the one below also takes additionalRate, so the
        /// argument count selects which one runs.
        /// </summary>
        double CalculateRunHours(double power);
        double CalculateFuelConsumption(double power);
        double CalculateRunHours(double power, double additionalRate);
        double SolveSpeedForPower(double target);
        double CalculateDieselPower(double load);
        double CalculateFuelRate(double load);
        /// <summary>
        /// The six outputs are double?, so an implementation can report null for a percentage it
        /// cannot compute, and callers must check HasValue. The WithCount variant takes powerFactor
        /// and mode as double? where this one takes powerLevel and mode as int?.
        /// </summary>
        void CalculateAnalysis(double? draught, double? trim, double? densityRatio, double? power, double? speed, double? groundSpeed, double? heading, double? propellerSetting, double? airTemperature, double? seaTemperature, double? foulingFactor, int? powerLevel, int? mode, double? windSpeed, double? waveHeight, double? waterDepth, out double? speedPercent, out double? speedPercentFirstCorrection, out double? speedPercentBothCorrections, out double? fuelPercent, out double? fuelPercentFirstCorrection, out double? fuelPercentBothCorrections);
        void CalculateAnalysisWithCount(double? draught, double? trim, double? densityRatio, double? power, double? speed, double? groundSpeed, double? heading, double? propellerSetting, double? airTemperature, double? seaTemperature, double? foulingFactor, double? powerFactor, double? mode, double? windSpeed, double? waveHeight, double? waterDepth, out double? speedPercent, out double? speedPercentFirstCorrection, out double? speedPercentBothCorrections, out double? fuelPercent, out double? fuelPercentFirstCorrection, out double? fuelPercentBothCorrections);
        void CalculateCoreValues(double draught, double trim, double metacentricHeight, double speed, double power, double rpm, double? pitchPercent, double waterTemperature, double airTemperature, double airPressure, double waveHeight, int waveDirection, double windSpeed, double windDirection, double waterDepth, out double? speedPercent, out double? speedPercentFirstCorrection, out double? speedPercentBothCorrections, out double? fuelPercent, out double? fuelPercentFirstCorrection, out double? fuelPercentBothCorrections);
        /// <summary>
        /// Every result comes back through an out parameter, so the implementation must assign all
        /// thirteen on every return path. waveDirection is an int here, as in the Solve methods.
        /// </summary>
        void CalculateReferenceValues(out double referenceSpeed, out double draught, out double trim, out double metacentricHeight, out double power, out double waterTemperature, out double airTemperature, out double airPressure, out double waveHeight, out int waveDirection, out double trueWindSpeed, out double trueWindDirection, out double waterDepth);
    }

    /// <summary>
    /// Each TierN equals N, so (int)Tier.Tier4 is 4 and (Tier)6 is Tier6. None is 0, so
    /// default(Tier) is None.
    /// </summary>
    internal enum Tier : int
    {
        None = 0,
        Tier1 = 1,
        Tier2 = 2,
        Tier3 = 3,
        Tier4 = 4,
        Tier5 = 5,
        Tier6 = 6,
    }

    /// <summary>
    /// Draft starts at 1, so default(Quality) is an unnamed 0. Unspecified at 255 matches the same
    /// slot in ResultStatus2.
    /// </summary>
    internal enum Quality : int
    {
        Draft = 1,
        Final = 2,
        Unspecified = 255,
    }

    internal enum Grade : int
    {
        GradeA = 1,
        GradeB = 2,
        GradeC = 3,
    }

    internal enum Visibility2 : int
    {
        Hidden = 0,
        Visible = 1,
        Collapsed = 2,
    }
}
