using System.ComponentModel;
using System;
using LORVETRO.NorreDor.Bathymetry;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// This class contains settings that control the search behaviour of the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingLocalOptimizer"/>
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimulatedAnnealingSettings : ICloneable
    {
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_MaxNumberTemperatureLoops"/> property.
        /// </summary>
        private const Int32 DefaultMaxNumberTemperatureLoops = 100;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_MaxNumberInnerLoops"/> property.
        /// </summary>
        private const Int32 DefaultMaxNumberInnerLoops = 100;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_MaxNumberIterationsWithoutImprovement"/> property.
        /// </summary>
        private const Int32 DefaultMaxNumberIterationsWithoutImprovement = 50;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_RelativeCostChangeToTreatAsImprovement"/> property.
        /// </summary>
        private const Double DefaultRelativeCostChangeToTreatAsImprovement = 0.00025;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_MaxNumberIterationsWithIllegalTrials"/> property.
        /// </summary>
        private const Int32 DefaultMaxNumberIterationsWithIllegalTrials = 25;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_MaxNumberNeighborsWithInsufficientWaterDepth"/> property.
        /// </summary>
        private const Int32 DefaultMaxNumberNeighborsWithInsufficientWaterDepth = 1000;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_MaxNumberAcceptedTrials"/> property.
        /// </summary>
        private const Int32 DefaultMaxNumberAcceptedTrials = 500;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_InitialTemperature"/> property.
        /// </summary>
        private const Double DefaultInitialTemperature = 100.0;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_TemperatureDecayFactor"/> property.
        /// </summary>
        private const Double DefaultTemperatureDecayFactor = 0.95;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_InitialAdjustmentRadius"/> property.
        /// </summary>
        private const Double DefaultInitialAdjustmentRadius = 0.5;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_AdjustmentRadiusDecayFactor"/> property.
        /// </summary>
        private const Double DefaultAdjustmentRadiusDecayFactor = 0.98;
        /// <summary>
        /// Default value for the <cRef refid="cls_FT_NorreDor_RouteCalculator_SimulatedAnnealingSettings_RaiseEventForTrialState"/> property.
        /// </summary>
        private const bool DefaultRaiseEventForTrialState = false;

        /// <summary>
        /// Maximum number of outer loops that are extent as the temperature decays.
        /// </summary>
        private int maxNumberTemperatureLoops;
        /// <summary>
        ///  Maximum number of inner loops that are performed for each decay of the temperature.
        /// </summary>
        private int maxNumberInnerLoops;
        ///  <summary>
        ///  Maximum number of iterations without any solution improvement.
        ///  </summary>
        private int maxNumberIterationsWithoutImprovement;
        ///  <summary>
        ///  Relative cost change required to accept new solution.
        ///  </summary>
        private double relativeCostChangeToTreatAsImprovement;
        ///  <summary>
        ///  Maximum number of iterations with no legal trials.
        ///  </summary>
        private int maxNumberIterationsWithIllegalTrials;
        ///  <summary>
        ///  Maximum number of neighbors with insufficient water depth.
        ///  </summary>
        private int maxNumberNeighborsWithInsufficientWaterDepth;
        ///  <summary>
        ///  Maximum number of solutions accepted.
        ///  </summary>
        private int maxNumberAcceptedTrials;
        ///  <summary>
        ///  Initial temperature.
        ///  </summary>
        private double initialTemperature;
        ///  <summary>
        ///  Temperature decay factor.
        ///  </summary>
        private double temperatureDecayFactor;
        private double initialAdjustmentRadius;
        private double adjustmentRadiusDecayFactor;
        ///  <summary>
        ///  Value indicating whether to raise an event for each trial
        ///  state.
        ///  </summary>
        private bool raiseEventForTrialState;

        /// <summary>
        /// Initializes a new instance of the SimulatedAnnealingSettings type to contain default values.
        /// </summary>
        public SimulatedAnnealingSettings()
        {
            // Every field starts from its Default constant, so a fresh instance matches the
            // DefaultValue attributes on the properties.
            maxNumberTemperatureLoops = DefaultMaxNumberTemperatureLoops;
            maxNumberInnerLoops = DefaultMaxNumberInnerLoops;
            maxNumberIterationsWithoutImprovement = DefaultMaxNumberIterationsWithoutImprovement;
            relativeCostChangeToTreatAsImprovement = DefaultRelativeCostChangeToTreatAsImprovement;
            maxNumberIterationsWithIllegalTrials = DefaultMaxNumberIterationsWithIllegalTrials;
            maxNumberNeighborsWithInsufficientWaterDepth = DefaultMaxNumberNeighborsWithInsufficientWaterDepth;
            maxNumberAcceptedTrials = DefaultMaxNumberAcceptedTrials;
            initialTemperature = DefaultInitialTemperature;
            temperatureDecayFactor = DefaultTemperatureDecayFactor;
            initialAdjustmentRadius = DefaultInitialAdjustmentRadius;
            adjustmentRadiusDecayFactor = DefaultAdjustmentRadiusDecayFactor;
            raiseEventForTrialState = DefaultRaiseEventForTrialState;
        }

        /// <summary>
        /// Gets/sets the maximum number of outer loops that are extent as the temperature decays.
        /// </summary>
        [DefaultValue(DefaultMaxNumberTemperatureLoops)]
        public int MaxNumberTemperatureLoops
        {
            get { return maxNumberTemperatureLoops; }
            set
            {
                // Values of 1 or less are ignored without an error, so the previous value stays.
                // The same rule holds for every integer limit in this class.
                if (value > 1)
                {
                    maxNumberTemperatureLoops = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the maximum number of innerloops that are extent for each temperature decay.
        /// </summary>
        [DefaultValue(DefaultMaxNumberInnerLoops)]
        public int MaxNumberInnerLoops
        {
            get { return maxNumberInnerLoops; }
            set
            {
                // Values of 1 or less are ignored and the previous value stays.
                if (value > 1)
                {
                    maxNumberInnerLoops = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the Maximum number of iterations without any solution improvement.
        /// </summary>
        [DefaultValue(DefaultMaxNumberIterationsWithoutImprovement)]
        public int MaxNumberIterationsWithoutImprovement
        {
            get
            {
                return maxNumberIterationsWithoutImprovement;
            }
            set
            {
                // Values of 1 or less are ignored and the previous value stays.
                if (value > 1)
                {
                    maxNumberIterationsWithoutImprovement = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the Relative cost change required to accept new solution
        /// </summary>
        [DefaultValue(DefaultRelativeCostChangeToTreatAsImprovement)]
        public double RelativeCostChangeToTreatAsImprovement 
        {
            get
            {
                return relativeCostChangeToTreatAsImprovement;
            }
            set
            {
                // Zero or negative values are ignored, so the threshold always stays strictly
                // positive. The default 0.00025 corresponds to a relative change of 0.025 percent.
                if (value > 0D)
                {
                    relativeCostChangeToTreatAsImprovement = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the maximum number of iterations with no valid trials.
        /// </summary>
        [DefaultValue(DefaultMaxNumberIterationsWithIllegalTrials)]
        public int MaxNumberIterationsWithIllegalTrials
        {
            get { return maxNumberIterationsWithIllegalTrials; }
            set
            {
                // Values of 1 or less are ignored and the previous value stays.
                if (value > 1)
                {
                    maxNumberIterationsWithIllegalTrials = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the maximum number of neighbors allowed with not sufficient water depth.
        /// </summary>
        /// <remarks>
        /// When the search algorithm is looking for new feasible trials, it will keep 
        /// track of the number of neighbors checked with insufficient water depth. If
        /// this number gets large, the search will be suspended and restarted. This
        /// will typically happen in areas outside of a passage.
        /// </remarks>
        [DefaultValue(DefaultMaxNumberNeighborsWithInsufficientWaterDepth)]
        public int MaxNumberNeighborsWithInsufficientWaterDepth
        {
            get { return maxNumberNeighborsWithInsufficientWaterDepth; }
            set
            {
                // Values of 1 or less are ignored and the previous value stays.
                if (value > 1)
                {
                    maxNumberNeighborsWithInsufficientWaterDepth = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the maximum number of accepted
        /// trials.
        /// </summary>
        [DefaultValue(DefaultMaxNumberAcceptedTrials)]
        public int MaxNumberAcceptedTrials
        {
            get { return maxNumberAcceptedTrials; }
            set
            {
                // Values of 1 or less are ignored and the previous value stays.
                if (value > 1)
                {
                    maxNumberAcceptedTrials = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the initial temperature.
        /// </summary>
        [DefaultValue(DefaultInitialTemperature)]
        public double InitialTemperature
        {
            get
            {
                return initialTemperature;
            }
            set
            {
                // Zero or negative values are ignored, so the temperature always starts strictly
                // positive.
                if (value > 0D)
                {
                    initialTemperature = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the temperature decay factor.
        /// </summary>
        [DefaultValue(DefaultTemperatureDecayFactor)]
        public double TemperatureDecayFactor
        {
            get { return temperatureDecayFactor; }
            set
            {
                // Only values in the range (0, 1] are accepted. A factor of 1 keeps the value
                // constant and never shrinks it. Other values are ignored.
                if (value > 0D && value <= 1D)
                {
                    temperatureDecayFactor = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the initial radius to be used for defining the search range.
        /// </summary>
        [DefaultValue(DefaultInitialAdjustmentRadius)]
        public double InitialAdjustmentRadius 
        {
            get
            {
                return initialAdjustmentRadius;
            }
            set
            {
                // Zero or negative values are ignored, so the radius always starts strictly
                // positive.
                if (value > 0D)
                {
                    initialAdjustmentRadius = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the radius decay factor.
        /// </summary>
        [DefaultValue(DefaultAdjustmentRadiusDecayFactor)]
        public double AdjustmentRadiusDecayFactor
        {
            get { return adjustmentRadiusDecayFactor; }
            set
            {
                // Only values in the range (0, 1] are accepted, the same as for
                // TemperatureDecayFactor. Other values are ignored.
                if (value > 0D && value <= 1D)
                {
                    adjustmentRadiusDecayFactor = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets a value indicating whether to raise an event for each trial state.
        /// </summary>
        [DefaultValue(DefaultRaiseEventForTrialState)]
        public bool RaiseEventForTrialState
        {
            get { return raiseEventForTrialState; }
            set { raiseEventForTrialState = value; }
        }

        /// <summary>
        /// Gets a string representation of this instance.
        /// </summary>
        /// <returns>A string representing the object.</returns>
        public override string ToString()
        {
            // The decay factors are printed with 7 decimals because values close to 1, such as
            // 0.98, are what the setters allow.
            string s = 
                "Temperature: " + Environment.NewLine +
                "--------------------" + Environment.NewLine +
                "Initial temperature: " + Environment.NewLine + 
                string.Format("\t{0:N1}", initialTemperature) + Environment.NewLine +
                "Decay factor: " + Environment.NewLine +
                string.Format("\t{0:N7}", temperatureDecayFactor) + Environment.NewLine +
                "Maximum number of outer loops: " + Environment.NewLine +
                "\t" + maxNumberTemperatureLoops + Environment.NewLine + Environment.NewLine +
                "Route adjustment radius: " + Environment.NewLine +
                "--------------------" + Environment.NewLine +
                "Initial adjustment radius: " + Environment.NewLine +
                string.Format("\t{0:N1}", initialAdjustmentRadius) + Environment.NewLine +
                "Adjustment radius decay factor: " + Environment.NewLine +
                string.Format("\t{0:N7}", adjustmentRadiusDecayFactor) + Environment.NewLine + Environment.NewLine +
                "Termination: " + Environment.NewLine +
                "--------------------" + Environment.NewLine +
                "Maximum number of accepted trials: " + Environment.NewLine +
                "\t" + maxNumberAcceptedTrials + Environment.NewLine +
                "Maximum number of inner loops: " + Environment.NewLine +
                "\t" + maxNumberInnerLoops + Environment.NewLine +
                "Maximum number of iterations with illegal trials: " + Environment.NewLine +
                "\t" + maxNumberIterationsWithIllegalTrials + Environment.NewLine +
                "Maximum number of iterations without improvement: " + Environment.NewLine +
                "\t" + maxNumberIterationsWithoutImprovement + Environment.NewLine +
                "Relative cost change to treat as no improvement: " + Environment.NewLine +
                "\t" + string.Format("{0:0.00######}", relativeCostChangeToTreatAsImprovement) + Environment.NewLine + Environment.NewLine +
                "Maximum number of neighbors with insufficient water depth: " + Environment.NewLine +
                "\t" + maxNumberNeighborsWithInsufficientWaterDepth + Environment.NewLine + Environment.NewLine + 
                "Raise event for every trial: " + Environment.NewLine +
                "\t" + raiseEventForTrialState;

            return s;
        }

        /// <summary>
        /// Assign all values of another SimulatedAnnealingSettings.
        /// </summary>
        /// <param name="sas">Settings object to copy values from</param>
        public void Assign(SimulatedAnnealingSettings sas)
        {
            // Fields are copied directly, bypassing the setter checks. The source already holds
            // only values those checks allowed. A null argument throws a NullReferenceException.
            maxNumberTemperatureLoops = sas.maxNumberTemperatureLoops;
            maxNumberInnerLoops = sas.maxNumberInnerLoops;
            maxNumberIterationsWithoutImprovement = sas.maxNumberIterationsWithoutImprovement;
            relativeCostChangeToTreatAsImprovement = sas.relativeCostChangeToTreatAsImprovement;
            maxNumberIterationsWithIllegalTrials = sas.maxNumberIterationsWithIllegalTrials;
            maxNumberNeighborsWithInsufficientWaterDepth = sas.maxNumberNeighborsWithInsufficientWaterDepth;
            maxNumberAcceptedTrials = sas.maxNumberAcceptedTrials;
            initialTemperature = sas.initialTemperature;
            temperatureDecayFactor = sas.temperatureDecayFactor;
            initialAdjustmentRadius = sas.initialAdjustmentRadius;
            adjustmentRadiusDecayFactor = sas.adjustmentRadiusDecayFactor;
            raiseEventForTrialState = sas.raiseEventForTrialState;
        }

        /// <summary>
        /// Create a copy of this instance.
        /// </summary>
        /// <returns>A copy of the current instance.</returns>
        public SimulatedAnnealingSettings DeepCopy()
        {
            // The new instance starts from the defaults, and Assign then overwrites every field.
            // All fields are value types, so the copy shares no state with this instance.
            SimulatedAnnealingSettings sas = new SimulatedAnnealingSettings();
            sas.Assign(this);
            return sas;
        }

        /// <summary>
        /// Create a copy of this instance.
        /// </summary>
        /// <returns>A copy of the current instance.</returns>
        public object Clone()
        {
            return this.DeepCopy();
        }
    }
}
