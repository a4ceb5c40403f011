namespace Routing
{
    /// <summary>
    /// What a weather route optimisation changes (<see cref="OptimizationRequest.Approach"/>), and
    /// the channel a <see cref="ReportHeader"/> names.
    /// </summary>
    internal enum Direction3
    {
        /// <summary>The whole route: track and schedule.</summary>
        Route = 0,

        /// <summary>The schedule (speed) alone.</summary>
        Schedule = 1,

        /// <summary>The name the optimiser reads for a whole-route optimisation.</summary>
        Direct = Route,

        DEBUG = 2,

        RELEASE = 3,
    }
}
