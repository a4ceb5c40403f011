/*
 * Holds the tuning values the route optimizer reads: the optimization type, how control points are
 * injected, moved and confined to a corridor, how many a leg gets and how far apart they may be,
 * plus progress, integration and event flags. The constructor seeds every member from the private
 * constants, which also feed the DefaultValue attributes so XML serialization can omit members
 * still at their default. Range-checked setters either ignore out-of-range input or clamp it. The
 * constructor and Assign write the backing fields directly and so skip those checks. DeepCopy and
 * Clone both build a fresh instance and fill it through Assign.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Globalization;
using System.Runtime.InteropServices;
using Routing;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// Encapsulates global settings near all optimizations of the route optimizer 
    /// </summary>
    [Serializable()]
    [ComVisible(false)]
    public class OptimizerSettings : ICloneable
    {
        // Property defaults
        private const OptimizationTypes DefaultOptimizationType = OptimizationTypes.ExtendedMinEnrouteTime;
        private const ControlPointInjectionScheme DefaultInjectionScheme = ControlPointInjectionScheme.InjectByDistanceAndNumber;
        private const ControlPointMovementScheme DefaultMovementScheme = ControlPointMovementScheme.MoveAcrossOnly;
        private const ControlPointCorridorType DefaultCorridorType = ControlPointCorridorType.Parabola;

        /// <summary>
        /// These defaults already satisfy the setter bounds: 1 is positive, 10 is below 20, and 1
        /// lies between them, so NumberControlPointsPerLeg starts within range.
        /// </summary>
        private const int DefaultMinimumNumberControlPointsPerLeg = 1;
        private const int DefaultMaximumNumberControlPointsPerLeg = 10;
        private const int DefaultNumberControlPointsPerLeg = 1;

        private const double DefaultMaxControlPointDistance = 400000; // in meters, 
        private const double DefaultCorridorWidthPct = 20.0;
        private const double DefaultMaxCourseChange = 20.0;

        private const int DefaultProgressPercentageGranularity = 10;

        private const bool DefaultImprovedIntegration = true;
        private const bool DefaultEventIsAsynchronous = false;
        private const bool DefaultSplitIntoLegsAtControlPoints = false;

        /// <summary>
        /// Backing fields exist only for the members whose setters validate or clamp; the remaining
        /// members are auto-properties.
        /// </summary>
        private int minimumNumberControlPointsPerLeg;
        private int maximumNumberControlPointsPerLeg;
        private int numberControlPointsPerLeg;

        private double maxControlPointDistance;
        private double corridorWidthPct;
        private double maxCourseChange;

        /// <summary>
        /// Writes the backing fields rather than the validating setters, so a default constant is
        /// stored here even if the matching setter would reject it.
        /// </summary>
        public OptimizerSettings()
        {
            OptimizationType = DefaultOptimizationType;
            InjectionScheme = DefaultInjectionScheme;
            MovementScheme = DefaultMovementScheme;
            CorridorType = DefaultCorridorType;

            minimumNumberControlPointsPerLeg = DefaultMinimumNumberControlPointsPerLeg;
            maximumNumberControlPointsPerLeg = DefaultMaximumNumberControlPointsPerLeg;
            numberControlPointsPerLeg = DefaultNumberControlPointsPerLeg;

            maxControlPointDistance = DefaultMaxControlPointDistance;
            corridorWidthPct = DefaultCorridorWidthPct;
            maxCourseChange = DefaultMaxCourseChange;

            ProgressPercentageGranularity = DefaultProgressPercentageGranularity;

            ImprovedIntegration = DefaultImprovedIntegration;
            EventIsAsynchronous = DefaultEventIsAsynchronous;
            SplitIntoLegsAtControlPoints = DefaultSplitIntoLegsAtControlPoints;
        }

        [DefaultValue(DefaultOptimizationType)]
        public OptimizationTypes OptimizationType { get; set; }

        /// <summary>
        /// Computed from OptimizationType on every read and has no setter, so it is never stored,
        /// copied by Assign or printed by ToString.
        /// </summary>
        public ViewMode PropulsionControl
        {
            get
            {
                switch (OptimizationType)
                {
                    case OptimizationTypes.ExtendedMinEnrouteTime:
                    case OptimizationTypes.ExtendedFixedETA:
                    case OptimizationTypes.ExtendedFixedAverageSpeedConstPower:
                    case OptimizationTypes.ExtendedMaxEnrouteTime:
                        return ViewMode.Ordered;

                    case OptimizationTypes.ExtendedFixedETAConstLoad:
                        return ViewMode.Grouped;

                    case OptimizationTypes.ExtendedFixedETAConstRPM:
                        return ViewMode.Filtered;

                    case OptimizationTypes.ExtendedFixedETAConstSpeed:
                        return ViewMode.Simple;

                    case OptimizationTypes.ExtendedFixedETAOptimalSpeed:
                    case OptimizationTypes.ExtendedFixedAverageSpeedOptimalSpeed:
                        return ViewMode.Cached;

                    // Covers every OptimizationTypes value not listed above, including integers
                    // cast to the enum that match no member, and yields None instead of throwing.
                    default:
                        return ViewMode.None;
                }
            }
        }

        [DefaultValue(DefaultInjectionScheme)]
        public ControlPointInjectionScheme InjectionScheme { get; set; }

        [DefaultValue(DefaultMovementScheme)]
        public ControlPointMovementScheme MovementScheme { get; set; }

        [DefaultValue(DefaultCorridorType)]
        public ControlPointCorridorType CorridorType { get; set; }

        /// <summary>
        /// Gets or sets the minimum number of control points injected between two waypoints. Must be positive, defaults to 1. Setting this property to values smaller than 1 has no effect.
        /// </summary>
        [DefaultValue(DefaultMinimumNumberControlPointsPerLeg)]
        public int MinimumNumberControlPointsPerLeg
        {
            get { return minimumNumberControlPointsPerLeg; }
            set
            {
                // Zero and negative values are dropped and the previous minimum is kept. A new
                // minimum does not re-clamp NumberControlPointsPerLeg, which checks its bounds
                // only when it is itself set.
                if (value > 0)
                {
                    minimumNumberControlPointsPerLeg = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of control points injected between two waypoints. Must be smaller than 20, defaults to 10. Cannot be exceeded by <see cref="NumberControlPointsPerLeg"/>. Setting this property to values of 20 or more has no effect.
        /// </summary>
        [DefaultValue(DefaultMaximumNumberControlPointsPerLeg)]
        public int MaximumNumberControlPointsPerLeg
        {
            get { return maximumNumberControlPointsPerLeg; }
            set
            {
                // Only the upper bound is checked: setting 25 keeps the old value, setting 15
                // stores 15. The maximum is not compared with the minimum.
                if (value < 20)
                {
                    maximumNumberControlPointsPerLeg = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of control points injected between two waypoints. The value is kept within <see cref="MinimumNumberControlPointsPerLeg"/> and <see cref="MaximumNumberControlPointsPerLeg"/>. Defaults to 1.
        /// </summary>
        [DefaultValue(DefaultNumberControlPointsPerLeg)]
        public int NumberControlPointsPerLeg
        {
            get { return numberControlPointsPerLeg; }
            set
            {
                // Clamps against the bounds current at set time: first raise to the minimum, then
                // lower to the maximum, so if the minimum exceeds the maximum the maximum wins.
                // With bounds 1 and 10, setting 15 gives Max(1,15)=15 then Min(10,15)=10, and
                // setting 0 gives Max(1,0)=1 then Min(10,1)=1.
                numberControlPointsPerLeg = value;
                numberControlPointsPerLeg = Math.Max(minimumNumberControlPointsPerLeg, numberControlPointsPerLeg);
                numberControlPointsPerLeg = Math.Min(maximumNumberControlPointsPerLeg, numberControlPointsPerLeg);
            }
        }

        /// <summary>
        /// Gets or sets the maximum distance in meters between control points. Defaults to 400000. Setting this property to values of 10 or less has no effect.
        /// </summary>
        [DefaultValue(DefaultMaxControlPointDistance)]
        public double MaxControlPointDistance
        {
            get { return maxControlPointDistance; }
            set
            {
                // A distance of 10 meters or less leaves the previous value in place without any
                // error.
                if (value > 10)
                {
                    maxControlPointDistance = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the corridor width in percent of the total leg distance. Values below 0.01 are raised to 0.01 and values above 100 are lowered to 100. Defaults to 20.0.
        /// </summary>
        [DefaultValue(DefaultCorridorWidthPct)]
        public double CorridorWidthPct
        {
            get { return corridorWidthPct; }
            set
            {
                // Clamps rather than rejects: 0 becomes 0.01, 150 becomes 100 and 35 is kept. A
                // NaN input passes through both Math calls unchanged.
                corridorWidthPct = value;
                corridorWidthPct = Math.Max(0.01, corridorWidthPct);
                corridorWidthPct = Math.Min(100.0, corridorWidthPct);
            }
        }

        /// <summary>
        /// Gets or sets the maximum course change per control point in degrees. Must be positive. Defaults to 20. Setting this property to values of 0 or less has no effect.
        /// </summary>
        [DefaultValue(DefaultMaxCourseChange)]
        public double MaxCourseChange
        {
            get
            {
                return maxCourseChange;
            }
            set
            {
                // NaN fails the comparison as well, so it is ignored like zero or negative values.
                if (value > 0)
                {
                    maxCourseChange = value;
                }
            }
        }

        /// <summary>
        /// The granularity and the three flags below have no range checks, so any value, including
        /// a zero or negative granularity, is stored as given.
        /// </summary>
        [DefaultValue(DefaultProgressPercentageGranularity)]
        public int ProgressPercentageGranularity { get; set; }

        [DefaultValue(DefaultImprovedIntegration)]
        public bool ImprovedIntegration { get; set; }

        [DefaultValue(DefaultEventIsAsynchronous)]
        public bool EventIsAsynchronous { get; set; }

        [DefaultValue(DefaultSplitIntoLegsAtControlPoints)]
        public bool SplitIntoLegsAtControlPoints { get; set; }

        /// <summary>
        /// Lists each stored member on its own line behind an opening tag-style label, with no
        /// closing tags. The integers and booleans use the invariant culture, while the three
        /// doubles and the granularity are concatenated with the current culture.
        /// </summary>
        public override string ToString()
        {
            string settings = "<OptimizerSettings>" + Environment.NewLine + "<OptimizationType>";
            settings += Environment.NewLine + OptimizationType + Environment.NewLine;
            settings += Environment.NewLine + "<InjectionScheme>" + InjectionScheme;
            settings += Environment.NewLine + "<MaxControlPointDistance>" + maxControlPointDistance;
            settings += Environment.NewLine + "<MinimumNumberControlPointsPerLeg>" +
                        minimumNumberControlPointsPerLeg.ToString(CultureInfo.InvariantCulture);
            settings += Environment.NewLine + "<MaximumNumberControlPointsPerLeg>" +
                        maximumNumberControlPointsPerLeg.ToString(CultureInfo.InvariantCulture);
            settings += Environment.NewLine + "<NumberControlPointsPerLeg>" +
                        numberControlPointsPerLeg.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
            settings += Environment.NewLine + "<CorridorType>" + CorridorType +
                        Environment.NewLine + "<CorridorWidthPct>" + corridorWidthPct + Environment.NewLine;
            settings += Environment.NewLine + "<EventIsAsynchronous>" +
                        EventIsAsynchronous.ToString(CultureInfo.InvariantCulture);
            settings += Environment.NewLine + "<ImprovedIntegration>" +
                        ImprovedIntegration.ToString(CultureInfo.InvariantCulture) +
                        Environment.NewLine + "<MaxCourseChange>" + maxCourseChange;
            settings += Environment.NewLine + "<MovementScheme>" + MovementScheme;
            settings += Environment.NewLine + "<SplitIntoLegsAtControlPoints>" +
                        SplitIntoLegsAtControlPoints.ToString(CultureInfo.InvariantCulture) +
                        Environment.NewLine + "<ProgressPercentageGranularity>" +
                        ProgressPercentageGranularity;
            return settings;
        }

        /// <summary>
        /// Creates a deep copy of the current object.
        /// </summary>
        /// <returns>The object returned is a completely independent copy.</returns>
        public OptimizerSettings DeepCopy()
        {
            // Every member is a value type or an enum, so the copy filled by Assign shares no
            // state with the source.
            OptimizerSettings newObject = new OptimizerSettings();
            newObject.Assign(this);
            return newObject;
        }

        /// <summary>
        /// Copies the backing fields directly, so the source's values are taken as they are without
        /// passing through the setters. This also avoids an order dependence: setting
        /// NumberControlPointsPerLeg through its property before the new bounds were in place would
        /// clamp it against the old ones. A null argument throws NullReferenceException on the
        /// first read.
        /// </summary>
        public void Assign(OptimizerSettings os)
        {
            OptimizationType = os.OptimizationType;
            InjectionScheme = os.InjectionScheme;
            MovementScheme = os.MovementScheme;
            CorridorType = os.CorridorType;

            minimumNumberControlPointsPerLeg = os.minimumNumberControlPointsPerLeg;
            maximumNumberControlPointsPerLeg = os.maximumNumberControlPointsPerLeg;
            numberControlPointsPerLeg = os.numberControlPointsPerLeg;

            maxControlPointDistance = os.maxControlPointDistance;
            corridorWidthPct = os.corridorWidthPct;
            maxCourseChange = os.maxCourseChange;

            ProgressPercentageGranularity = os.ProgressPercentageGranularity;

            ImprovedIntegration = os.ImprovedIntegration;
            EventIsAsynchronous = os.EventIsAsynchronous;
            SplitIntoLegsAtControlPoints = os.SplitIntoLegsAtControlPoints;
        }

        #region ICloneable Members

        /// <summary>
        /// Returns the instance DeepCopy builds, typed as object for ICloneable callers, who must
        /// cast it back to OptimizerSettings.
        /// </summary>
        public object Clone()
        {
            return DeepCopy();
        }

        #endregion
    }
}
