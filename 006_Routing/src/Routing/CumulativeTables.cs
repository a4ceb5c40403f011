/*
 * Holds the configuration and working state for a wave response model as fields of a partial
 * class. The constructors differ only in how much they set up. They can fix the deep-water flag.
 * They can also switch on the response table, which calls Reset and then marks the data as loaded.
 */
using System.Collections.Generic;
namespace Routing
{
    public partial class CumulativeTables : IWaveResponseModel
    {
        #region Local variables
        /// <summary>
        /// Gravity
        /// </summary>
        private double gravity = 9.81;
        private double density = 1025.88;
        private double surgeDamping;
        private double swayDamping;
        private double heaveDamping;
        private double rollDamping;
        private double pitchDamping;
        /// <summary>
        /// Readonly, so only a constructor can set it; the parameterless constructor leaves it
        /// false.
        /// </summary>
        private readonly bool isDeepWater;
        private bool responseTableReady;
        private double ShipLength;
        private double WaterlineLength;
        private double ShipBreadth;
        private double ShipDraught;
        private double ShipTrim;
        private double VerticalCentre;
        private double BlockCoefficient;
        private double ShipSpeed;
        private double WaveHeading;
        private double? WavePeriod;
        List<DraughtCase> draughtGroups;
        private bool fileLoaded;
        private List<VesselLoadCase> dataPoints;
        private CalculationOptions outputOptions;
        private DataDictionaryCache dataDictionaryCache;
        /// <summary>
        /// Its dimensions come from the lengths of ScaleFactors and RateSteps when the object is
        /// built, and they never change afterwards.
        /// </summary>
        private readonly double[,] responseTable = new double[ScaleFactors.Length, RateSteps.Length];

        #endregion Local variables

        #region Constants
        private const double surgeTolerance = 0.001;
        private const double swayTolerance = 0.001;
        private const double heaveTolerance = 0.001;
        private const double rollTolerance = 0.001;
        private const double minimumTolerance = 0.0001;
        #endregion Constants

        /// <summary>
        /// Leaves isDeepWater and fileLoaded at false.
        /// </summary>
        public CumulativeTables()
        {
        }

        public CumulativeTables(bool deepWater)
        {
            isDeepWater = deepWater;
        }

        public CumulativeTables(bool deepWater, bool useResponseTable)
        {
            isDeepWater = deepWater;
            UseResponseTable = useResponseTable;
            // When this is false, Reset is skipped and fileLoaded stays false.
            if (useResponseTable)
            {
                Reset();
                fileLoaded = true;
            }
        }
    }
}
