namespace Routing
{
    /// <summary>
    /// State of the most recent evaluation of a LORVETRO route, and of a route calculation.
    /// </summary>
    public enum PeriodCode
    {
        CheckingNotStarted,
        Uncalculated,
        Evaluating,
        Valid,

        /// <summary>All points of the route are evaluated: the name the optimiser's state reads for Valid.</summary>
        FullPointsEvaluated = Valid,

        WaterDepthTooLow,
        TargetNotReachable,
        TargetArrivalTimeTooEarly,
        TargetArrivalTimeTooLate,
        TimeTooEarly,
        TimeTooLate,
        InvalidPerformanceModelDataCannotBeInterpolated,
        InvalidOverloadedExceptionCaught,

        /// <summary>An optimisation iteration found a route cheaper than the best so far.</summary>
        NewRouteFound,
    }
}
