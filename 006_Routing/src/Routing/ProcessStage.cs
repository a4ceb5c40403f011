namespace Routing
{
    /// <summary>
    /// Pending is 0, so a new default value counts as not yet started.
    /// </summary>
    enum ProcessStage
    {
        Pending = 0,
        Running = 1,
        Completed = 2,
        Failed = 3,
        // Zone kinds read under the same values, in the order ZoneCatalog builds them.
        Eca = Pending,
        AntiPiracy = Running,
        LoadLine = Completed,
        Marpol = Failed,
        Avoid = AntiPiracy,
        Prefer = Eca,
    }
}
