namespace Routing
{
    /// <summary>
    /// Phase of a route calculation, reported with each <see cref="CalculationStatusEventArgs"/>.
    /// </summary>
    internal enum Phase4
    {
        Unknown,
        Idle,
        Initializing,
        Evaluating,
        Optimizing,
        IterationEnded,
        Completed,
        Failed,
    }
}
