using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using Routing;
using LORVETRO.NorreDor.Bathymetry;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// A data class to hold information about a point along a planned route.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EvaluationPoint
    {
        #region init
        /// <summary>
        /// Initializes an empty instance of <see cref="EvaluationPoint"/>.
        /// </summary>
        public EvaluationPoint()
        {
            PropulsionState = SeaSeverity.Option0;
            Name = string.Empty;
            Children = new List<EvaluationPoint>();
            isMinWaterDepthCalculated = false;
        }

        /// <summary>
        /// The position is cloned so later changes to the caller's coordinate do not move this
        /// point. A null position throws here.
        /// </summary>
        public EvaluationPoint(PackageState type, CoordinateExt position)
            : this()
        {
            Type = type;
            Position = position.Clone() as CoordinateExt;
        }

        /// <summary>
        /// Name is already empty from the parameterless constructor, so assigning it again changes
        /// nothing.
        /// </summary>
        public EvaluationPoint(PackageState type, DateTime time, CoordinateExt position)
            : this(type, position)
        {
            Name = string.Empty;
            Time = time;
        }

        public EvaluationPoint(string name, PackageState type, CoordinateExt position, double distance, double relativeDistance, double segmentDistance)
            : this(type, position)
        {
            Name = name;
            Distance = distance;
            RelativeDistance = relativeDistance;
            SegmentDistance = segmentDistance;
        }

        #endregion

        #region props
        /// <summary>
        /// The type of the evaluation point.
        /// </summary>
        [DebuggerHidden]
        public PackageState Type { get; set; }

        /// <summary>
        /// Propulsion state
        /// </summary>
        [DebuggerHidden]
        public SeaSeverity PropulsionState { get; set; }

        /// <summary>
        /// Propulsion plant ID
        /// </summary>
        [DebuggerHidden]
        public int PropulsionPlantID { get; set; }

        /// <summary>
        /// The name of the evaluation point.
        /// Optional.
        /// </summary>
        [DebuggerHidden]
        public string Name { get; set; }

        /// <summary>
        /// The type of the leg
        /// </summary>
        [DebuggerHidden]
        public AccessLevel LegType { get; set; }

        /// <summary>
        /// The planned (UTC) time of passing this evaluation point.
        /// </summary>
        [DebuggerHidden]
        public DateTime Time { get; set; }

        /// <summary>
        /// The elapsed time since the start of the route calculation in hours. Proceeding at UTC+0.
        /// </summary>
        [DebuggerHidden]
        public double LocalTimeElapsed { get; set; }

        /// <summary>
        /// The elapsed time since the start of the route calculation in hours. Proceeding at the local time zone.
        /// </summary>
        [DebuggerHidden]
        public double TimeElapsed { get; set; }

        /// <summary>
        /// The position of the evaluation point.
        /// </summary>
        [DebuggerHidden]
        public CoordinateExt Position { get; private set; }

        /// <summary>
        /// The instantaneous speed at this evaluation point.
        /// </summary>
        [DebuggerHidden]
        public double InstantaneousSpeed { get; set; }

        /// <summary>
        /// The average speed at this evaluation point.
        /// </summary>
        [DebuggerHidden]
        public double AverageSpeed { get; set; }

        /// <summary>
        /// Determines whether the speed has been truncated because the speed was lower than the minimum allowed speed.
        /// </summary>
        [DebuggerHidden]
        public bool IsMinSpeedTruncated { get; set; }

        /// <summary>
        /// Determines whether the speed has been truncated because the speed was greater than the max allowed speed.
        /// </summary>
        [DebuggerHidden]
        public bool IsMaxSpeedTruncated { get; set; }

        /// <summary>
        /// The distance from the previous EP.
        /// </summary>
        [DebuggerHidden]
        public double SegmentDistance { get; set; }

        /// <summary>
        /// The distance from this EP until the next port of call.
        /// </summary>
        [DebuggerHidden]
        public double Distance { get; set; }

        /// <summary>
        /// The relative distance to the next port of call.
        /// </summary>
        [DebuggerHidden]
        public double RelativeDistance { get; set; }

        /// <summary>
        /// The relative distance to the next port of call. This is the relative distance after considering the segment distance (i.e. through this EP).
        /// </summary>
        [DebuggerHidden]
        public double RelativeSegmentDistance { get; set; }

        /// <summary>
        /// The load on engine at this EP.
        /// </summary>
        [DebuggerHidden]
        public double Load { get; set; }

        /// <summary>
        /// The brake power needed.
        /// </summary>
        [DebuggerHidden]
        public double Power { get; set; }

        /// <summary>
        /// True if the brake power has been truncated due to a low required power.
        /// </summary>
        [DebuggerHidden]
        public bool IsMinPowerTruncated { get; set; }

        /// <summary>
        /// True if the brake power has been truncated due to a high required power.
        /// </summary>
        [DebuggerHidden]
        public bool IsMaxPowerTruncated { get; set; }

        /// <summary>
        /// The rotational speed in RPM
        /// </summary>
        [DebuggerHidden]
        public double RPM { get; set; }

        /// <summary>
        /// The fuel consumed per second at optimal RPM.
        /// </summary>
        [DebuggerHidden]
        public double FuelConsumptionPerSecond { get; set; }

        /// <summary>
        /// The fuel consumed at this point.
        /// </summary>
        [DebuggerHidden]
        public double SegmentFuelConsumption { get; set; }

        /// <summary>
        /// The accumulated fuel consumed until this point.
        /// </summary>
        [DebuggerHidden]
        public double AccumulatedFuelConsumption { get; set; }

        /// <summary>
        /// The derivative of the fuel consumption wrt. to speed.
        /// Lower values are better.
        /// </summary>
        [DebuggerHidden]
        public double FuelConsumptionDerivative { get; set; }

        /// <summary>
        /// Weather condition at this point.
        /// </summary>
        [DebuggerHidden]
        public WeatherSnapshot WeatherData { get; set; }

        /// <summary>
        /// Water depth at this point.
        /// </summary>
        [DebuggerHidden]
        public double WaterDepth { get; set; }

        /// <summary>
        /// Minimum seafloor depth over this edge. This is updated for intermediate points during resampling.
        /// </summary>
        [DebuggerHidden]
        public double MinimumWaterDepth
        {
            // When there are no children the point's own depth is the minimum and nothing is
            // cached; otherwise the result is cached until AddChild clears the flag.
            get
            {
                if (Children.Count == 0)
                {
                    return WaterDepth;
                }

                // The cache is only cleared by AddChild, so changing WaterDepth on this point or
                // on a child after the first read leaves the old minimum in place.
                if (!isMinWaterDepthCalculated)
                {
                    // Starting from this point's own depth means the minimum covers the parent as
                    // well as its children; for example depths 40 on the parent and 35 and 52 on
                    // the children give 35.
                    minimumWaterDepth = WaterDepth;
                    foreach (var item in Children.Where(x => x.WaterDepth < minimumWaterDepth))
                    {
                        minimumWaterDepth = item.WaterDepth;
                    }

                    isMinWaterDepthCalculated = true;
                }
                return minimumWaterDepth;
            }
        }
        private double minimumWaterDepth;
        private bool isMinWaterDepthCalculated;

        /// <summary>
        /// Internal collection of child EP's
        /// </summary>
        [DebuggerHidden]
        private List<EvaluationPoint> Children { get; }

        /// <summary>
        /// Determines whether the speed has been truncated because it was lower than the minimum allowed voluntary speed
        /// </summary>
        [DebuggerHidden]
        public bool IsVoluntarySpeedTruncated { get; set; }
        #endregion

        #region components
        /// <summary>
        /// Collection of child EP's used to resample a leg in smaller parts, e.g. for position computation
        /// </summary>
        public IEnumerable<EvaluationPoint> GetChildren
        {
            get { return Children; }
        }

        /// <summary>
        /// Add child EP to the internal collection of child EP's
        /// </summary>
        public void AddChild(EvaluationPoint child)
        {
            Children.Add(child);
            // Adding a child can lower the minimum, so the cached value must be recomputed on the
            // next read.
            isMinWaterDepthCalculated = false;
        }

        /// <summary>
        /// Updates the position of the evaluation point.
        /// </summary>
        /// <param name="latitude">The latitude in degrees.</param>
        /// <param name="longitude">The longitude in degrees.</param>
        /// <param name="heading">The heading in degrees.</param>
        public void SetPosition(double latitude, double longitude, double heading)
        {
            // A new coordinate is created rather than changing the existing one, so any copy that
            // shares the old instance keeps its value.
            Position = new CoordinateExt(latitude, longitude, heading);
        }

        /// <summary>
        /// Sets the time.
        /// </summary>
        public void SetTime(DateTime dateTime)
        {
            Time = dateTime;
        }

        /// <summary>
        /// Unlike the constructors and CopyFrom, this stores the caller's coordinate without
        /// cloning, so both sides share the same instance.
        /// </summary>
        public void SetTimeAndPosition(DateTime dateTime, CoordinateExt position)
        {
            Time = dateTime;
            Position = position;
        }
        #endregion

        #region methods
        /// <summary>
        /// Generates a string representation of the evaluation point.
        /// </summary>
        /// <returns>A string describing the evaluation point.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();

            // Fields are separated by semicolons and numbers use the invariant culture, so the
            // output does not change with the machine's locale. The wave height at the end is
            // appended with no separator before it, and "NA" is written when there is no weather
            // data.
            sb.Append(LegType.ToString())
                .Append(';').Append(Name)
                .Append(';').Append(Type.ToString())
                .Append(';').Append(PropulsionState.ToString())
                .Append(';').Append(PropulsionPlantID.ToString())
                .Append(';').Append(Time.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(TimeElapsed.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(LocalTimeElapsed.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(Position?.Latitude.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(Position?.Longitude.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(Position?.Heading.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(InstantaneousSpeed.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(AverageSpeed.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(IsMinSpeedTruncated.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(IsMaxSpeedTruncated.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(Distance.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(SegmentDistance.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(Load.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(Power.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(IsMinPowerTruncated.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(IsMaxPowerTruncated.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(SegmentFuelConsumption.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(FuelConsumptionPerSecond.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(AccumulatedFuelConsumption.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(FuelConsumptionDerivative.ToString(CultureInfo.InvariantCulture))
                .Append(';').Append(IsVoluntarySpeedTruncated.ToString(CultureInfo.InvariantCulture))
                .Append(WeatherData == null ? "NA" : "HS" + WeatherData.WaveData.Height.ToString(CultureInfo.InvariantCulture));

            return sb.ToString();
        }

        /// <summary>
        /// Children are appended, not replaced, so copying into a point that already has children
        /// keeps the old ones as well. The cached minimum depth and its flag are copied with them,
        /// so the result stays consistent with the copied children.
        /// </summary>
        public void CopyFrom(EvaluationPoint from)
        {
            Type = from.Type;
            PropulsionState = from.PropulsionState;
            PropulsionPlantID = from.PropulsionPlantID;
            Name = from.Name;
            LegType = from.LegType;
            Time = from.Time;
            TimeElapsed = from.TimeElapsed;
            LocalTimeElapsed = from.LocalTimeElapsed;
            // The position is cloned and the children are copied deeply, but WeatherData is shared
            // by reference with the source.
            Position = from.Position?.Clone() as CoordinateExt;
            InstantaneousSpeed = from.InstantaneousSpeed;
            AverageSpeed = from.AverageSpeed;
            IsMinSpeedTruncated = from.IsMinSpeedTruncated;
            IsMaxSpeedTruncated = from.IsMaxSpeedTruncated;
            SegmentDistance = from.SegmentDistance;
            Distance = from.Distance;
            RelativeDistance = from.RelativeDistance;
            RelativeSegmentDistance = from.RelativeSegmentDistance;
            Load = from.Load;
            Power = from.Power;
            IsMinPowerTruncated = from.IsMinPowerTruncated;
            IsMaxPowerTruncated = from.IsMaxPowerTruncated;
            RPM = from.RPM;
            FuelConsumptionPerSecond = from.FuelConsumptionPerSecond;
            SegmentFuelConsumption = from.SegmentFuelConsumption;
            AccumulatedFuelConsumption = from.AccumulatedFuelConsumption;
            FuelConsumptionDerivative = from.FuelConsumptionDerivative;
            WeatherData = from.WeatherData;
            WaterDepth = from.WaterDepth;
            IsVoluntarySpeedTruncated = from.IsVoluntarySpeedTruncated;

            isMinWaterDepthCalculated = from.isMinWaterDepthCalculated;
            minimumWaterDepth = from.minimumWaterDepth;

            foreach (var item in from.Children)
            {
                // Each child is copied recursively, so the copy's children are separate objects
                // from the source's.
                Children.Add(item.CreateCopy());
            }
        }

        /// <summary>
        /// Starting from a new empty point means the copy holds only the source's children.
        /// </summary>
        public EvaluationPoint CreateCopy()
        {
            var ep = new EvaluationPoint();
            ep.CopyFrom(this);
            return ep;
        }
        #endregion
    }
}
