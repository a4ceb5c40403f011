/*
 * Plain settings holders for propulsion, where each property reads and writes one private field
 * with no checks, so any value is stored as given, including null or negative numbers. Reference
 * settings hold the performance reference condition and the filter limits. A plant groups trains
 * under an optional control mechanism, and each train lists its engines and propellers along with
 * a combinator table and a gear ratio. The configuration pairs engines and propellers with an
 * integer mode, in two separate arrays.
 */
using System.Collections.Generic;

namespace Routing
{
    #region "312": "Propulsion_Configuration"
    class ReferenceSettings
    {
        /// <summary>
        /// Has no initializer, so it is 0 until set.
        /// </summary>
        double filterMinWaterDepth;
        /// <summary>
        /// Defaults to 85 percent, and the setter below accepts any value without a range check.
        /// </summary>
        double performanceReferenceConditionMcrPercent = 85d;
        /// <summary>
        /// Defaults to 100 percent of summer draught.
        /// </summary>
        double performanceReferenceConditionSummerDraughtPercent = 100d;
        /// <summary>
        /// Defaults to 4, and any value, including a negative one, is stored as given.
        /// </summary>
        double filterMaxSeaState = 4d;

        public double PerformanceReferenceConditionMCRPercent
        {
            get { return performanceReferenceConditionMcrPercent; }
            set { performanceReferenceConditionMcrPercent = value; }
        }

        public double PerformanceReferenceConditionSummerDraughtPercent
        {
            get { return performanceReferenceConditionSummerDraughtPercent; }
            set { performanceReferenceConditionSummerDraughtPercent = value; }
        }

        public double FilterMaxSeaState
        {
            get { return filterMaxSeaState; }
            set { filterMaxSeaState = value; }
        }

        public double FilterMinWaterDepth
        {
            get { return filterMinWaterDepth; }
            set { filterMinWaterDepth = value; }
        }
    }

    class PropulsionPlant2
    {
        /// <summary>
        /// Null until assigned, so readers must handle the case where no value was given.
        /// </summary>
        int?                trainsControlMechanism;
        /// <summary>
        /// Starts null, and the property keeps the caller's list instance, so later edits to that
        /// list show through here.
        /// </summary>
        List <PropulsionTrain2>  propulsionTrains;

        public int? TrainsControlMechanism
        {
            get { return trainsControlMechanism; }
            set { trainsControlMechanism = value; }
        }

        public List <PropulsionTrain2> PropulsionTrains
        {
            get { return propulsionTrains; }
            set { propulsionTrains = value; }
        }
    }

    class PropulsionTrain2
    {
        double                            averageGeneratorLoad;
        List<EngineModel>                 dieselEngine;
        List<PropellerModel>              propeller;
        PropulsionTable                   combinatorCurve;
        /// <summary>
        /// Defaults to 1, while the other fields of the train start at zero or null.
        /// </summary>
        double                            gearRatio = 1d;

        public double GearRatio
        {
            get { return gearRatio; }
            set { gearRatio = value; }
        }

        public double AverageGeneratorLoad
        {
            get { return averageGeneratorLoad; }
            set { averageGeneratorLoad = value; }
        }

        public List<EngineModel> DieselEngine
        {
            get { return dieselEngine; }
            set { dieselEngine = value; }
        }

        public List<PropellerModel> Propeller
        {
            get { return propeller; }
            set { propeller = value; }
        }

        public PropulsionTable CombinatorCurve
        {
            get { return combinatorCurve; }
            set { combinatorCurve = value; }
        }
    }

    class DieselEngineConfig
    {
        EngineModel dieselEngine;
        /// <summary>
        /// Starts at 0 when never set.
        /// </summary>
        int mode;

        public EngineModel DieselEngine
        {
            get { return dieselEngine; }
            set { dieselEngine = value; }
        }

        public int Mode
        {
            get { return mode; }
            set { mode = value; }
        }
    }

    class PropellerConfig
    {
        PropellerModel propeller;
        /// <summary>
        /// Starts at 0 when never set, as in the engine config.
        /// </summary>
        int mode;

        public PropellerModel Propeller
        {
            get { return propeller; }
            set { propeller = value; }
        }

        public int Mode
        {
            get { return mode; }
            set { mode = value; }
        }
    }

    class PropulsionConfiguration
    {
        /// <summary>
        /// Both arrays start null and are stored by reference, with no checks on length or
        /// elements.
        /// </summary>
        DieselEngineConfig[] dieselEngineConfig;
        PropellerConfig[] propellerConfig;

        public DieselEngineConfig[] DieselEngine_Config
        {
            get { return dieselEngineConfig; }
            set { dieselEngineConfig = value; }
        }

        public PropellerConfig[] Propeller_Config
        {
            get { return propellerConfig; }
            set { propellerConfig = value; }
        }
    }
    #endregion
}
