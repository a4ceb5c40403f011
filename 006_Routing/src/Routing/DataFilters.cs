namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// No member is 0, so default(ResultStatus2) and a zeroed field hold a value that matches no
    /// named status. Check for Success explicitly rather than relying on the default.
    /// </summary>
    internal enum ResultStatus2 : int
    {
        Success = 1,
        Warning = 2,
        Failure = 3,
        Unspecified = 255,
    }

    /// <summary>
    /// The UIntPtr fields are 4 bytes in a 32-bit process and 8 bytes in a 64-bit process, so the
    /// size and field offsets of this struct depend on the bitness of the process. Any code that
    /// copies it as raw bytes has to use the same bitness on both sides.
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
    /// Off is 0, so default(ToggleState) and a zeroed field read as Off.
    /// </summary>
    internal enum ToggleState : int
    {
        Off = 0,
        On = 1,
        Avoid = Off,
        Prefer = On,
    }

    /// <summary>
    /// The quadrants are numbered 0 to 3, which fits modulo-4 arithmetic. default(Quadrant) is
    /// First.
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
    /// Implementations of IEquatable should keep Equals consistent with GetHashCode, so that series
    /// behave correctly as dictionary keys or in sets.
    /// </summary>
    public interface IDataSeries : IEquatable<IDataSeries>
    {
        IPackageInfo2 Provider { get; }
        string Name { get; }
        string Title { get; }
        /// <summary>
        /// Scale is nullable, so callers must handle null separately from zero.
        /// </summary>
        long? Scale { get; }
        string Tags { get; }
        string Unit { get; }
        bool Suppressed { get; }
        RouteCollection Extent { get; }
        IReadOnlyList<IRateRecord> Items { get; }
    }

    /// <summary>
    /// The backing type is byte, so every value lies in 0 to 255. Cancelled and Fatal sit above
    /// Critical, which means a check such as severity &gt;= Critical also matches them.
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
    /// Each returned Stream belongs to the caller, who must dispose it to release the underlying
    /// file.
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
    /// The values rise in order of progress, so a comparison such as phase &gt;= Running also
    /// covers Cooldown and Complete. Inserting a new member in the middle would shift that meaning.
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
        Radians = Cooldown,
    }

    internal interface IProcessListener
    {
        void OnStarted();
        void OnError(Exception exception);
        void OnCompleted();
    }

    /// <summary>
    /// Low is 0, so an unset Level reads as Low. The values rise, so they can be compared with &lt;
    /// and &gt;.
    /// </summary>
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

    /// <summary>
    /// The values run without gaps from 0 to 8, so they can index an array of nine entries. Idle is
    /// the default.
    /// </summary>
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

    /// <summary>
    /// None is 0 and the ratings rise with quality, so a comparison like rating &gt;= Good works.
    /// default(Rating) is None.
    /// </summary>
    internal enum Rating : int
    {
        None = 0,
        Poor = 1,
        Fair = 2,
        Good = 3,
        Excellent = 4,
    }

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
    /// The in parameters pass the record or point by read-only reference. The callee cannot
    /// reassign them, and a large struct is not copied at the call. Each Try method assigns its out
    /// value even when it returns false, because the language requires it, so callers should read
    /// that value only after a true result.
    /// </summary>
    internal interface IRecordReader<T> : IVoyageLeg, ILegacyReader
    {
        bool TryRead(out FloatPoint point, in T record);
        bool TryReadReverse(out T record, in FloatPoint point);
        FloatPoint Read(in T record);
        bool TryLoad(out PolylineSet polylines, IRecordSource<T> source);
        bool TryFind(out RingSet2 rings, IRangeQuery<T> query);
    }

    /// <summary>
    /// Each member is a distinct power of two, so values combine with | and are tested with HasFlag
    /// or &amp;. For example, Alpha | Gamma is 1 + 4 = 5, and (5 &amp; Beta) is 0. The highest bit
    /// in use is Upsilon (2^19), so 20 flags fit in the signed int. A new member must take the next
    /// unused power of two, 1048576, so it does not overlap an existing bit.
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

    internal interface IReportBuilder
    {
        void Build(IDataSeries series, List<CellInfo> cells, Catalog catalog, ImportLogger logger);
    }

    public delegate void CompletionHandler();

    internal interface IResultProvider
    {
        Coordinate3 GetResult();
    }

    /// <summary>
    /// The numbering starts at 1, so default(Mode) is 0 and does not match Standard. Treat an unset
    /// field as invalid rather than as Standard.
    /// </summary>
    internal enum Mode : int
    {
        Standard = 1,
        Detailed = 2,
        Extended = 3,
    }

    /// <summary>
    /// This hides the interface from COM even if the assembly is marked COM-visible.
    /// </summary>
    [ComVisible(false)]
    public interface INotifier
    {
        bool IsValid { get; }
        bool IsReady { get; }
        List<ServiceOption> Items { get; }
        /// <summary>
        /// Handlers attached to Changed keep their targets alive for as long as the notifier is
        /// alive, so subscribers should detach when they are done.
        /// </summary>
        event RouteManager.ChangedHandler Changed;
        void Start();
        void Stop();
        bool IsEnabled { get; set; }
        void Reset();
    }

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
        double Thrust { get; }
        double Torque { get; }
        double Resistance { get; }
        double Power { get; }
        double Revolutions { get; }
        double Advance { get; }
        double Draft { get; }

        void SetOperatingPoint(double value1, double value2, double value3, double value4);
        void SolveOpenWater(double value1, double value2, double value3, double value4, double? value5, double value6, double value7, double value8, out double result1, out double result2);
        void SolveBehindHull(double value1, double value2, double value3, double value4, double? value5, double value6, double value7, double value8, out double result1, out double result2);
        double EstimateWakeFraction(double value1, double value2, double value3);
        void SolvePropulsion(double value1, double value2, double value3, double value4, double? value5, double value6, double value7, double value8, double value9, double value10, double? value11, double value12, double value13, double? value14, double value15, double value16, double value17, double value18, double value19, out double result1, out double result2);
        void SolvePropulsionDetailed(double value1, double value2, double value3, double value4, double? value5, double value6, double value7, double value8, double value9, double value10, double? value11, double value12, double value13, double? value14, double value15, double value16, double value17, double value18, double value19, out double result1, out double result2, out OperatingPointCollection points);
        double ComputeEfficiency(double? value1, double? value2, double? value3, double? value4, double? value5, double? value6, double? value7, double? value8, int? value9, int? value10, double? value11, double? value12, double? value13, double? value14, double? value15);
        double ComputeThrustCoefficient(double value1, double value2, double value3, double value4, double? value5, double value6, double value7, double value8, double value9, int value10, double? value11, double value12, int value13, double? value14, double value15, double value16, double? value17, double? value18, double value19, double value20, double value21, double? value22);
        void SolveEngineLoad(double value1, double value2, double value3, double value4, double value5, double? value6, double value7, double value8, double value9, out double result1, out double result2);
        double ComputeTorqueCoefficient(double value1, double value2, double value3, double value4, double? value5, double value6, double value7, double value8, double value9, int value10, double? value11, double value12, int value13, double? value14, double value15, double value16, double? value17, double? value18, double value19, double value20, double value21, double? value22);
        double ComputeRevolutionFactor(double value1, double value2, double value3, double? value4, double value5, double value6, double value7, double value8, int value9, double? value10, double value11, int value12, double? value13, double value14, double value15, double? value16, double? value17, double value18, double value19, double value20, double? value21);
        void SolveFullScale(double? value1, double? value2, double? value3, double? value4, double? value5, double? value6, double? value7, double? value8, double? value9, double? value10, double? value11, int? value12, int? value13, double? value14, double? value15, double? value16, out double result1, out double result2);
        void SolveLoadCondition(double value1, double value2, double value3, double value4, double value5, double value6, double? value7, double value8, double value9, double value10, double value11, int value12, double value13, double value14, double value15, out double result1, out double result2);
        double ComputeAdvanceRatio(double value1, double value2, double value3, double value4, double value5);
        double ComputeSlipRatio(double value1, double value2, double value3, double value4, double value5, double value6, double value7, double value8, int value9, double value10, double value11, double value12, double value13, double value14);
        double ComputeThrustDeduction(double value1, double value2, double value3, double value4, double value5, double value6, double value7, double value8, int value9, double value10, double value11, double value12, double value13, double value14);
        double ComputeWakeCoefficient(double value1, double value2, double value3, double value4, double value5, double value6, double value7, double value8, int value9, double value10, int value11, double value12, double value13, double value14, double value15, double value16);
        double ComputeSunElevation(DateTime time);
        double ComputeTidalHeight(DateTime time);
        double ComputeDayFactor(DateTime time);
        double ComputeFuelRate(double value1, double value2, double value3, double value4, double value5, double value6, double value7, double value8, double value9, double? value10, double value11, double value12, double? value13, double value14, double value15, double value16, double value17);
        double ComputePower(double value1, double value2, double value3, double value4, double value5, double value6, double value7, double value8, bool flag1, bool flag2);
        double ComputeSpeedFromPower(double value1, double value2, double value3, double value4, double? value5, double value6, double value7, double value8, bool flag1, bool flag2, out double result);
        double ConvertKnotsToMps(double speed);
        double ConvertMpsToKnots(double speed);
        double ComputeResistance(double value1, double value2, double value3, double value4, double value5, bool flag1, bool flag2);
        double ComputeFrictionResistance(double value1, double value2, double value3, double value4, double value5, bool flag1, bool flag2);
        double ComputeWaveResistance(double value1, double value2, double value3, double value4, double value5, double value6);
        double ComputeAirResistance(double value1, double value2, double value3, double value4, double value5, double value6, bool flag);
        double ComputeAppendageResistance(double value1, double value2, double value3, double value4, double value5, bool flag);
        double ComputeAddedResistance(double value1, double value2, double value3, double value4, double value5, double value6, bool flag1, bool flag2);
        /// <summary>
        /// The default of flag3 is compiled into each caller. Changing it here does not affect
        /// callers that were already built until they are rebuilt.
        /// </summary>
        double ComputeTotalResistance(double value1, double value2, double value3, double value4, double value5, double value6, bool flag1, bool flag2, bool flag3 = true);
        void SolveCurveSet(double value1, double value2, double value3, double value4, double value5, double value6, double value7, double value8, double value9, double value10, double? value11, double? value12, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] statistics);
        void SolveCurveSetBounded(double value1, double value2, double value3, double value4, double value5, double value6, double value7, double value8, double value9, double value10, double? value11, double? value12, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] statistics);
        void SolveCurveSetLimited(double value1, double value2, double value3, double value4, double value5, double value6, double value7, double value8, double value9, double value10, double? value11, double? value12, CumulativeTables.MotionOffset[] offsets, out CumulativeTables.MotionStatistics[] statistics);
        double ComputeCorrection(double value1, double value2, double value3, bool flag);
        double ComputeScale(double value);
        double ComputeStepCoefficient(double value);
        double ComputeScaleRatio(double value1, double value2);
        double ComputeRatio(double value);
        double ComputeLoadFactor(double value);
        double ComputeDensityFactor(double value);
        void SolveBoundaryConditions(double? value1, double? value2, double? value3, double? value4, double? value5, double? value6, double? value7, double? value8, double? value9, double? value10, double? value11, int? value12, int? value13, double? value14, double? value15, double? value16, out double? result1, out double? result2, out double? result3, out double? result4, out double? result5, out double? result6);
        void SolveBoundaryConditionsFull(double? value1, double? value2, double? value3, double? value4, double? value5, double? value6, double? value7, double? value8, double? value9, double? value10, double? value11, double? value12, double? value13, double? value14, double? value15, double? value16, out double? result1, out double? result2, out double? result3, out double? result4, out double? result5, out double? result6);
        void SolveBoundaryConditionsCompact(double value1, double value2, double value3, double value4, double value5, double value6, double? value7, double value8, double value9, double value10, double value11, int value12, double value13, double value14, double value15, out double? result1, out double? result2, out double? result3, out double? result4, out double? result5, out double? result6);
        void ReadResults(out double result1, out double result2, out double result3, out double result4, out double result5, out double result6, out double result7, out double result8, out double result9, out int result10, out double result11, out double result12, out double result13);
    }

    /// <summary>
    /// None is 0 and the tiers run from 1 to 6 in order, so the tier number equals the integer
    /// value.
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
    /// As with Mode, default(Quality) is 0 and matches none of Draft, Final or Unspecified.
    /// </summary>
    internal enum Quality : int
    {
        Draft = 1,
        Final = 2,
        Unspecified = 255,
    }

    /// <summary>
    /// default(Grade) is 0 and matches no grade, so an uninitialised value is not GradeA.
    /// </summary>
    internal enum Grade : int
    {
        GradeA = 1,
        GradeB = 2,
        GradeC = 3,
    }

    /// <summary>
    /// Hidden is 0, so an unset value is Hidden rather than Visible.
    /// </summary>
    internal enum Visibility2 : int
    {
        Hidden = 0,
        Visible = 1,
        Collapsed = 2,
    }
}
