using System;
using System.Xml.Serialization;

namespace LORVETRO.NorreDor.Data
{
    /// <summary>
    /// Description of main engines performance.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MainEngineConsumption
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public MainEngineConsumption()
        {
            // ShaftPower starts as an empty Power instance rather than null, while StartTime,
            // EndTime and the navigation and engine references stay null until they are set.
            ShaftPower = new Power();
            Guid = System.Guid.NewGuid();
        }

        #region Properties

        /// <summary>
        /// Get or set ID.
        /// </summary>
        [XmlElement("Id")]
        public int ID { get; set; }
        /// <summary>
        /// Get or set GUID.
        /// </summary>
        public Guid Guid { get; set; }
        /// <summary>
        /// Get or set start time.
        /// </summary>
        public Time StartTime { get; set; }
        /// <summary>
        /// Get or set end time.
        /// </summary>
        public Time EndTime { get; set; }
        /// <summary>
        /// Get or set amount.
        /// </summary>
        public double? Amount { get; set; }
        /// <summary>
        /// Get or set remarks.
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// Get or set speed through water in knots.
        /// </summary>
        public double? SpeedThroughWater { get; set; }
        /// <summary>
        /// Get or set speed over ground in knots.
        /// </summary>
        public double? SpeedOverGround { get; set; }
        /// <summary>
        /// Get or set engine rotation speed in rotations per minute.
        /// </summary>
        public double? EngineRPM { get; set; }
        /// <summary>
        /// Get or set propeller rotation speed in rotations per minute.
        /// </summary>
        public double? PropellerRPM { get; set; }
        /// <summary>
        /// Get or set turbocharger rotation speed in rotations per minute.
        /// </summary>
        public double? TurbochargerRPM { get; set; }
        /// <summary>
        /// Get or set pump index 0-100%.
        /// </summary>
        public double? PumpIndex { get; set; }
        /// <summary>
        /// Get or set shaft power in kilowatts.
        /// </summary>
        public Power ShaftPower { get; set; }
        /// <summary>
        /// Get or set shaft thrust in couplings in kilonewtons.
        /// </summary>
        public double? ShaftThrust { get; set; }
        /// <summary>
        /// Get or set propeller pitch in degrees.
        /// </summary>
        public double? CPPropellerPitch { get; set; }
        /// <summary>
        /// Get or set power production in shaft generator in kilowatts.
        /// </summary>
        public double? ShaftGeneratorProduction { get; set; }

        /// <summary>
        /// Get or set navigation info.
        /// </summary>
        public NavigationInfo NavigationInfo { get; set; }
        /// <summary>
        /// Get or set engine model.
        /// </summary>
        public virtual DieselEngineModel DieselEngineModel { get; set; }
        /// <summary>
        /// Get or set fuel detail.
        /// </summary>
        public virtual FuelDetail FuelDetail { get; set; }
        /// <summary>
        /// Get or set sea report.
        /// </summary>
        public virtual SeaReport SeaReport { get; set; }
        #endregion
    }
}
