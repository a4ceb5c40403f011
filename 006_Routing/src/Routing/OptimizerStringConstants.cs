namespace Routing
{
    /// <summary>
    /// Named texts of the route optimiser.
    /// </summary>
    internal static class OptimizerStringConstants
    {
        /// <summary>Description of the propulsion event that PowerCalculator makes up when it has no schedule.</summary>
        public const string DebugFilesEventName = "Default propulsion plant";
    }
}
