/*
 * Holds three independent on/off routing switches. Each is a read-write property over its own
 * backing field, with no checks or links between them.
 */
namespace Routing
{
    internal class RoutingOptions
    {
        private bool ignoreAllRouting;
        public bool IgnoreAllRouting { get { return ignoreAllRouting; } set { ignoreAllRouting = value; } }

        private bool useFullMajorRouteSplicing;
        public bool UseFullMajorRouteSplicing { get { return useFullMajorRouteSplicing; } set { useFullMajorRouteSplicing = value; } }

        private bool ignoreUnreviewedDestinationChecking;
        public bool IgnoreUnreviewedDestinationChecking { get { return ignoreUnreviewedDestinationChecking; } set { ignoreUnreviewedDestinationChecking = value; } }

        /// <summary>
        /// The constructor sets nothing, so every flag starts false. Because it is internal, only
        /// code in this assembly can create options.
        /// </summary>
        internal RoutingOptions()
        {
        }
    }
}
