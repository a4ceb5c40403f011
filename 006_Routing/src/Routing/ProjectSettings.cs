/*
 * Holds the default project settings for routing. ProjectSettings owns one VesselDimensions and
 * one navigation notifier, creates both in its constructor and exposes them read-only.
 * VesselDimensions is a plain holder of vessel sizes, speed, units and their limits. Neither class
 * validates or links its values; each setter stores whatever it is given.
 */
namespace Routing
{
    internal class ProjectSettings : IVessel
    {
        private IVesselDimensions dimensions;
        private INotifier routing;
        private OBBEBEX.Model.LicencePeriodOption licencePeriod;

        /// <summary>
        /// Dimensions and Routing have private setters, so the instances created here last for the
        /// life of the object. Only LicencePeriod can be changed later, and it starts at twelve
        /// months.
        /// </summary>
        public ProjectSettings()
        {
            Dimensions = new VesselDimensions();
            Routing = new NavigationMenu();
            LicencePeriod = OBBEBEX.Model.LicencePeriodOption.TwelveMonths;
        }

        public IVesselDimensions Dimensions
        { 
            get { return dimensions; } 
            private set { dimensions = value; }
        }

        #region Shared LayerFileOptions

        /// <summary>
        /// Name and Description are looked up from ResourceStrings on every read instead of being
        /// cached, so each read returns whatever that lookup gives at that moment.
        /// </summary>
        public string Name
        {
            get { return ResourceStrings.GetString(17226); }
        }

        public string Description
        {
            get { return ResourceStrings.GetString(17247); }
        }

        public INotifier Routing
        { 
            get { return routing; }
            private set { routing = value; }
        }
        public OBBEBEX.Model.LicencePeriodOption LicencePeriod
        {
            get { return licencePeriod; }
            set { licencePeriod = value; }
        }

        #endregion
    }

    internal class VesselDimensions : IVesselDimensions
    {
        private double beam;
        private double defaultSpeed;
        private Length2.LengthUnit distanceUnits;
        private double length;
        private double safeDepth;
        private Angle3.AngleUnit speedUnits;
        private double safeDepthMax;
        private double lengthMax;
        private double beamMax;
        private double corridorWidth;
        private double corridorWidthMax;
        private double corridorWidthMin;

        /// <summary>
        /// The defaults are plain numbers with no unit attached, and changing DistanceUnits does
        /// not convert them. For example, Length stays 120 whatever DistanceUnits later reads.
        /// </summary>
        public VesselDimensions()
        {
            DefaultSpeed = 5;
            SafeDepth = 12.5;
            Length = 120;
            Beam = 20;
            DistanceUnits = Length2.LengthUnit.Meters;
            SpeedUnits = Angle3.AngleUnit.Minutes;
            SafeDepthMax = 20000;
            LengthMax = 20000;
            BeamMax = 20000;
            CorridorWidth = 500;
            CorridorWidthMax = 20000;
            CorridorWidthMin = 100;
        }

        #region Shared

        public double Beam
        {
            get { return beam; }
            set { beam = value; }
        }

        public double DefaultSpeed
        {
            get { return defaultSpeed; }
            set { defaultSpeed = value; }
        }

        public Length2.LengthUnit DistanceUnits
        {
            get { return distanceUnits; }
            set { distanceUnits = value; }
        }

        public double Length
        {
            get { return length; }
            set { length = value; }
        }

        public double SafeDepth
        {
            get { return safeDepth; }
            set { safeDepth = value; }
        }

        public Angle3.AngleUnit SpeedUnits
        {
            get { return speedUnits; }
            set { speedUnits = value; }
        }

        #endregion

        #region Unit Restrictions

        /// <summary>
        /// By name, the Max and Min values bound the values above them, but no setter here compares
        /// them. Setting Beam to 25000 is stored as is even though BeamMax defaults to 20000.
        /// </summary>
        public double SafeDepthMax
        {
            get { return safeDepthMax; }
            set { safeDepthMax = value; }
        }

        public double LengthMax
        {
            get { return lengthMax; }
            set { lengthMax = value; }
        }

        public double BeamMax 
        {
            get { return beamMax; }
            set { beamMax = value; }
        }

        public double CorridorWidth
        {
            get { return corridorWidth; }
            set { corridorWidth = value; }
        }

        public double CorridorWidthMax
        {
            get { return corridorWidthMax; }
            set { corridorWidthMax = value; }
        }

        public double CorridorWidthMin
        {
            get { return corridorWidthMin; }
            set { corridorWidthMin = value; }
        }

        #endregion
    }
}
