using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace LORVETRO.NorreDor.RouteCalculator
{
    /// <summary>
    /// A settings class for specifying how to evaluate a route for a vessel.
    /// This class can be serialized to XML.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class EvaluationSettings : ICloneable
    {
        /// <summary>
        /// These constants also feed the DefaultValue attributes, so XML serialization leaves out
        /// any property that still has its default. Changing a constant therefore changes what
        /// older files without that element load as.
        /// </summary>
        private const EvaluationPointInjectionScheme DefaultInjectionScheme = EvaluationPointInjectionScheme.InjectByDistanceAndNumber;
        private const int DefaultMinimumNumberEvaluationPointsPerLeg = 2;
        private const int DefaultMaximumNumberEvaluationPointsPerLeg = 30;
        /// <summary>
        /// The shown code gives no unit for this distance; its own comment calls the depth default
        /// of 1000 "1km", which would make this 100 km if the unit is metres.
        /// </summary>
        private const double DefaultMaxEvaluationPointDistance = 100000;
        private const double DefaultMaxDepthEvaluationPointDistance = 1000;

        /// <summary>
        /// Initializes a new instance of the <see cref="EvaluationSettings"/> class.
        /// </summary>
        public EvaluationSettings()
        {
            InjectionScheme = DefaultInjectionScheme;
            MinimumNumberEvaluationPointsPerLeg = DefaultMinimumNumberEvaluationPointsPerLeg;
            MaximumNumberEvaluationPointsPerLeg = DefaultMaximumNumberEvaluationPointsPerLeg;
            // The current per-leg count starts at the minimum, not the maximum.
            NumberEvaluationPointsPerLeg = DefaultMinimumNumberEvaluationPointsPerLeg;
            MaxEvaluationPointDistance = DefaultMaxEvaluationPointDistance;
            MaxDepthEvaluationPointDistance = DefaultMaxDepthEvaluationPointDistance;
        }

        /// <summary>
        /// How should theleg be injoected with additional evaluation points.
        /// </summary>
        [DefaultValue(DefaultInjectionScheme)]
        public EvaluationPointInjectionScheme InjectionScheme { get; set; }

        /// <summary>
        /// The number of evaluation points to add to each leg.
        /// </summary>
        [DefaultValue(DefaultMinimumNumberEvaluationPointsPerLeg)]
        public int NumberEvaluationPointsPerLeg { get; set; }

        /// <summary>
        /// Gets/sets the minimum number of evaluation points per leg.
        /// </summary>
        [DefaultValue(DefaultMinimumNumberEvaluationPointsPerLeg)]
        public int MinimumNumberEvaluationPointsPerLeg { get; set; }

        /// <summary>
        /// Gets/sets the maximum number of evaluation points per leg.
        /// </summary>
        [DefaultValue(DefaultMaximumNumberEvaluationPointsPerLeg)]
        public int MaximumNumberEvaluationPointsPerLeg { get; set; }

        /// <summary>
        /// The maximum allowed distance between two evaluation points along the path.
        /// </summary>
        [DefaultValue(DefaultMaxEvaluationPointDistance)]
        public double MaxEvaluationPointDistance { get; set; }

        /// <summary>
        /// The maximum allowed distance between two evaluation points along the path to node positions for edges with water depth, default is 1km
        /// </summary>
        [DefaultValue(DefaultMaxDepthEvaluationPointDistance)]
        public double MaxDepthEvaluationPointDistance { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // The empty string followed by two newlines only adds a blank line under the heading.
            // MaxDepthEvaluationPointDistance does not appear in this text.
            return "Calculation Settings:" + Environment.NewLine +
                   string.Empty + Environment.NewLine +
                   Environment.NewLine +
                   "Injection scheme:   " + InjectionScheme +
                   Environment.NewLine +
                   $"Max distance:        {MaxEvaluationPointDistance}" +
                   Environment.NewLine +
                   "Min. num. per leg:  " + MinimumNumberEvaluationPointsPerLeg +
                   Environment.NewLine +
                   "Max. num. per leg:  " + MaximumNumberEvaluationPointsPerLeg +
                   Environment.NewLine +
                   "Current value:      " + NumberEvaluationPointsPerLeg;
        }

        /// <summary>
        /// Deep copy of this object.
        /// </summary>
        public EvaluationSettings DeepCopy()
        {
            var es = new EvaluationSettings();
            es.Assign(this);
            return es;
        }

        /// <summary>
        /// Every settable property is copied here, so a new property must also be added to Assign
        /// or DeepCopy and Clone will not carry it over.
        /// </summary>
        public void Assign(EvaluationSettings es)
        {
            InjectionScheme = es.InjectionScheme;
            NumberEvaluationPointsPerLeg = es.NumberEvaluationPointsPerLeg;
            MinimumNumberEvaluationPointsPerLeg = es.MinimumNumberEvaluationPointsPerLeg;
            MaximumNumberEvaluationPointsPerLeg = es.MaximumNumberEvaluationPointsPerLeg;
            MaxEvaluationPointDistance = es.MaxEvaluationPointDistance;
            MaxDepthEvaluationPointDistance = es.MaxDepthEvaluationPointDistance;
        }

        /// <summary>
        /// Returns the deep copy as object to satisfy ICloneable; DeepCopy gives the typed result.
        /// </summary>
        public object Clone()
        {
            return DeepCopy();
        }
    }
}
