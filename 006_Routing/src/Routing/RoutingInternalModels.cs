namespace Routing
{
  /// <summary>
  /// A class holding all the necessary information about the progress of a monitorable
  /// process.
  /// </summary>
  internal class CalculationProgress : System.ICloneable
  {
    /// <summary>
    /// Specifies how the remaining properties will be interpreted.
    /// </summary>
    private ChartType type;
    private int numberCalculationCycles;
    private int maxCalculationCycles;
    private double timeElapsed;
    private double maxTimeLapsed;
    private double costChange;
    private double latestCost;
    private double bestCost;
    /// <summary>
    /// Public default constructor that does nothing.
    /// </summary>
    public CalculationProgress()
    {
    }
    /// <summary>
    /// Constructor for progress counted in calculation cycles.
    /// </summary>
    /// <param name="cycles">Used to initialise NumberCalculationCycles</param>
    /// <param name="maxCycles">Used to initialise MaxCalculationCycles</param>
    public CalculationProgress(int cycles, int maxCycles)
    {
      // Each constructor sets type to match the group of properties it fills; the other groups
      // keep their zero defaults and should be read according to type.
      type = ChartType.Line;
      NumberCalculationCycles = cycles;
      MaxCalculationCycles = maxCycles;
    }
    /// <summary>
    /// Constructor for progress measured in elapsed time.
    /// </summary>
    /// <param name="elapsed">Used to initialise TimeElapsed</param>
    /// <param name="maxElapsed">Used to initialise MaxTimeLapsed</param>
    public CalculationProgress(double elapsed, double maxElapsed)
    {
      type = ChartType.Bar;
      TimeElapsed = elapsed;
      MaxTimeLapsed = maxElapsed;
    }
    /// <summary>
    /// Constructor for progress measured as convergence to the optimum.
    /// </summary>
    /// <param name="change">Used to initialise CostChange</param>
    /// <param name="latest">Used to initialise LatestCost</param>
    /// <param name="best">Used to initialise BestCost</param>
    public CalculationProgress(double change, double latest, double best)
    {
      type = ChartType.Area;
      CostChange = change;
      LatestCost = latest;
      BestCost = best;
    }
    /// <summary>
    /// Public property used when progress is counted in calculation cycles.
    /// Holds information on how many calculation cycles out of total MaxCalculationCycles have been
    /// executed.
    /// </summary>
    public int NumberCalculationCycles
    {
      get { return numberCalculationCycles; }
      set { numberCalculationCycles = value; }
    }
    /// <summary>
    /// Public property used when progress is counted in calculation cycles.
    /// Holds information on how many calculation cycles are expected to be executed in total process.
    /// </summary>
    public int MaxCalculationCycles
    {
      get { return maxCalculationCycles; }
      set { maxCalculationCycles = value; }
    }
    /// <summary>
    /// Public property used when progress is measured in elapsed time.
    /// Holds information on how many seconds the job has been running.
    /// </summary>
    public double TimeElapsed
    {
      get { return timeElapsed; }
      set { timeElapsed = value; }
    }
    /// <summary>
    /// Public property used when progress is measured in elapsed time.
    /// Holds information on how many seconds the job will run.
    /// </summary>
    public double MaxTimeLapsed
    {
      get { return maxTimeLapsed; }
      set { maxTimeLapsed = value; }
    }
    /// <summary>
    /// Public property used when progress is measured as convergence to the optimum.
    /// Holds information by how much the most recent calculation changed the cost of the solution.
    /// </summary>
    public double CostChange
    {
      get { return costChange; }
      set { costChange = value; }
    }
    /// <summary>
    /// Public property used when progress is measured as convergence to the optimum.
    /// Holds information at what cost the most recent calculation step ended.
    /// </summary>
    public double LatestCost
    {
      get { return latestCost; }
      set { latestCost = value; }
    }
    /// <summary>
    /// Public property used when progress is measured as convergence to the optimum.
    /// Holds the information about the smallest cost found for any calculation that has completed thus far.
    /// </summary>
    public double BestCost
    {
      get { return bestCost; }
      set { bestCost = value; }
    }
    /// <summary>
    /// Public memberwise copy function.
    /// </summary>
    /// <param name="source">Copy object</param>
    public void CopyFrom(CalculationProgress source)
    {
      // The type is copied along with every value group, so a copy is read the same way as its
      // source whichever constructor made it.
      type = source.type;
      NumberCalculationCycles = source.NumberCalculationCycles;
      MaxCalculationCycles = source.MaxCalculationCycles;
      TimeElapsed = source.TimeElapsed;
      MaxTimeLapsed = source.MaxTimeLapsed;
      CostChange = source.CostChange;
      LatestCost = source.LatestCost;
      BestCost = source.BestCost;
    }
    /// <summary>
    /// Public memberwise clone function.
    /// </summary>
    /// <returns>A clone of the object as a plain object</returns>
    public object Clone()
    {
      // The parameterless constructor leaves type at the enum's default; CopyFrom then overwrites
      // it, so the clone takes the source's type.
      CalculationProgress clone = new CalculationProgress();
      clone.CopyFrom(this);
      return (clone);
    }
  }
  /// <summary>
  /// A class holding all the information to be sent between the calculating thread and the UI
  /// when monitoring the status of the route calculation.
  /// </summary>
  internal class CalculationStatusEventArgs : System.EventArgs
  {
    /// <summary>
    /// Private member.
    /// </summary>
    private Phase4 status; // the status of the calculation
    /// <summary>
    /// Private member.
    /// </summary>
    private string statusText; // text description of the status
    /// <summary>
    /// Private member.
    /// </summary>
    private PeriodCode evaluationStatus; // status of the most recent evaluation
    /// <summary>
    /// Private member.
    /// </summary>
    private CalculationProgress progress; // progress of the calculation
    /// <summary>
    /// Private member.
    /// </summary>
    private System.Collections.Generic.List<LORVETRO.NorreDor.RouteCalculator.EvaluationPoint> routePoints;
    /// <summary>
    /// Private member.
    /// </summary>
    private System.Collections.Generic.List<LORVETRO.NorreDor.RouteCalculator.EvaluationPoint> legPoints;
    /// <summary>
    /// Default constructor that initialises the members with default values.
    /// </summary>
    public CalculationStatusEventArgs()
    {
      Status = Phase4.Unknown;
      StatusText = string.Empty;
      EvaluationStatus = PeriodCode.CheckingNotStarted;
      // Cycle-based progress of 0 out of 1 gives a valid start state with a nonzero maximum, so a
      // ratio of the two cannot divide by zero.
      Progress = new CalculationProgress(0, 1);
      RoutePoints = new System.Collections.Generic.List<LORVETRO.NorreDor.RouteCalculator.EvaluationPoint>();
      LegPoints = new System.Collections.Generic.List<LORVETRO.NorreDor.RouteCalculator.EvaluationPoint>();
    }
    /// <summary>
    /// General constructor that sets all members at once.
    /// </summary>
    /// <param name="initialStatus">Initial value for "Status"</param>
    /// <param name="initialStatusText">Initial value for "StatusText"</param>
    /// <param name="initialEvaluationStatus">Initial value for "EvaluationStatus"</param>
    /// <param name="initialProgress">Initial value for "Progress"</param>
    /// <param name="initialRoutePoints">Initial values for "RoutePoints"</param>
    /// <param name="initialLegPoints">Initial values for "LegPoints"</param>
    public CalculationStatusEventArgs(Phase4 initialStatus, string initialStatusText, PeriodCode initialEvaluationStatus, CalculationProgress initialProgress, System.Collections.Generic.IEnumerable<LORVETRO.NorreDor.RouteCalculator.EvaluationPoint> initialRoutePoints, System.Collections.Generic.IEnumerable<LORVETRO.NorreDor.RouteCalculator.EvaluationPoint> initialLegPoints)
    {
      Status = initialStatus;
      StatusText = initialStatusText;
      EvaluationStatus = initialEvaluationStatus;
      // Progress is cloned, so later changes to the caller's object do not alter the event; a null
      // initialProgress throws here rather than leaving Progress empty.
      Progress = initialProgress.Clone() as CalculationProgress;
      // A null sequence leaves RoutePoints null instead of empty, unlike the default constructor,
      // so handlers must test for null.
      if (initialRoutePoints != null)
      {
        RoutePoints = new System.Collections.Generic.List<LORVETRO.NorreDor.RouteCalculator.EvaluationPoint>();
        foreach (LORVETRO.NorreDor.RouteCalculator.EvaluationPoint j in initialRoutePoints)
        {
          // Each point is copied through CreateCopy so the receiving thread holds its own points
          // while the calculation goes on changing the originals.
          RoutePoints.Add(j.CreateCopy());
        }
      }
      else
      {
        RoutePoints = null;
      }
      if (initialLegPoints != null)
      {
        // LegPoints keeps the same null-versus-empty rule as RoutePoints: null in, null out; an
        // empty sequence gives an empty list.
        LegPoints = new System.Collections.Generic.List<LORVETRO.NorreDor.RouteCalculator.EvaluationPoint>();
        foreach (LORVETRO.NorreDor.RouteCalculator.EvaluationPoint j in initialLegPoints)
        {
          LegPoints.Add(j.CreateCopy());
        }
      }
      else
      {
        LegPoints = null;
      }
    }
    /// <summary>
    /// The status of the thread doing the calculations.
    /// </summary>
    public Phase4 Status
    {
      [System.Diagnostics.DebuggerHidden]
      get
      {
        return status;
      }
      [System.Diagnostics.DebuggerHidden]
      set
      {
        status = value;
      }
    }
    /// <summary>
    /// A string, whose contents depends on the context
    /// </summary>
    public string StatusText
    {
      [System.Diagnostics.DebuggerHidden]
      get
      {
        return statusText;
      }
      [System.Diagnostics.DebuggerHidden]
      set
      {
        statusText = value;
      }
    }
    /// <summary>
    /// The status of most recent evaluation of a proposed route
    /// </summary>
    public PeriodCode EvaluationStatus
    {
      [System.Diagnostics.DebuggerHidden]
      get
      {
        return evaluationStatus;
      }
      [System.Diagnostics.DebuggerHidden]
      set
      {
        evaluationStatus = value;
      }
    }
    /// <summary>
    /// The event owns a cloned progress object when built by the general constructor; assigning
    /// this property directly shares the caller's instance instead.
    /// </summary>
    public CalculationProgress Progress
    {
      [System.Diagnostics.DebuggerHidden]
      get
      {
        return progress;
      }
      [System.Diagnostics.DebuggerHidden]
      set
      {
        progress = value;
      }
    }
    public System.Collections.Generic.List<LORVETRO.NorreDor.RouteCalculator.EvaluationPoint> RoutePoints
    {
      [System.Diagnostics.DebuggerHidden]
      get
      {
        return routePoints;
      }
      [System.Diagnostics.DebuggerHidden]
      set
      {
        routePoints = value;
      }
    }
    public System.Collections.Generic.List<LORVETRO.NorreDor.RouteCalculator.EvaluationPoint> LegPoints
    {
      [System.Diagnostics.DebuggerHidden]
      get
      {
        return legPoints;
      }
      [System.Diagnostics.DebuggerHidden]
      set
      {
        legPoints = value;
      }
    }
  }
}
