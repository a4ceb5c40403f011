using System.Linq;

namespace LORVETRO.NorreDor.RouteCalculator
{
  /// <summary>
  /// A class holding information about a current solution proposed in the course of attempting
  /// to devise an optimal route within constraints.
  /// </summary>
  [System.Serializable]
  internal class State : System.ICloneable
  {
    /// <summary>
    /// A private member to store a new proposed Route.
    /// </summary>
    private Route route;
    /// <summary>
    /// A private member holding the cost of the current proposed solution.
    /// </summary>
    private double cost;

    /// <summary>
    /// A default constructor that initialises all members.
    /// </summary>
    public State()
    {
      this.EvStatus = new Routing.ValidationResult2();
      this.route = new LORVETRO.NorreDor.RouteCalculator.Route();
    }

    /// <summary>
    /// A constructor that initialises all members.
    /// </summary>
    /// <param name="route">Value that will be used to initialise route member</param>
    public State(Route route)
    {
      this.EvStatus = new Routing.ValidationResult2();
      this.route = route;
    }

    /// <summary>
    /// A public property that provides setting and getting capability
    /// for the private member.
    /// </summary>
    public Route Route
    {
      [System.Diagnostics.DebuggerHidden]
      get
      {
        return route;
      }
      [System.Diagnostics.DebuggerHidden]
      set
      {
        // The assigned route is cloned, so the state never shares a route with the caller; a null
        // value throws on Clone before the null test is reached.
        route = value.Clone() as Route;
        if (route != null)
        {
          // Evaluation and cost are refreshed only when the route reports full points evaluated;
          // otherwise EvStatus and the stored cost keep their earlier values.
          if (route.EvaluationState == Routing.PeriodCode.FullPointsEvaluated)
          {
            this.EvStatus = route.PerformEvaluation();
            // A route that fails validation or lacks water depth gets double.MaxValue, so any
            // feasible route compares as cheaper.
            this.cost = this.EvStatus.IsValid && this.EvStatus.HasSufficientWaterDepth ?
              route.GetOptimizationObjective() : double.MaxValue;
          }
        }
      }
    }

    /// <summary>
    /// A public property that provides getting capability
    /// for the cost of the current route.
    /// </summary>
    public double Cost
    {
      [System.Diagnostics.DebuggerHidden]
      get
      {
        // This getter recomputes the objective from the route, except when the stored cost is
        // double.MaxValue, which marks an infeasible route and is returned as is.
        return cost == double.MaxValue ? cost : route.GetOptimizationObjective();
      }
    }

    public Routing.ValidationResult2 EvStatus { get; set; }

    /// <summary>
    /// A public method that adjusts a copy of the current route in a specified way to generate a
    /// new route.
    /// </summary>
    /// <param name="oneDegreeInNm">scaling factor</param>
    /// <param name="temperature">scaling factor</param>
    /// <returns>Neighbor route</returns>
    public State MoveLegs(
      double oneDegreeInNm,
      double temperature)
    {
      int i = 0;
      // The legs are moved on a clone, so this state stays unchanged and can still be kept if the
      // neighbour is rejected.
      State cr_neighbour = this.Clone() as State;
      if (cr_neighbour != null)
      {
        Routing.ValidationResult2 ev_status;
        do
        {
          // go through all legs and adjust them as required
          foreach (Leg leg in cr_neighbour.Route.Legs.Where(l => l is LegOptimizedGC || l is LegOptimizedRL))
          {
            // Movements add up over retries: each pass moves the legs from where the previous pass
            // left them, not from the original route.
            leg.ApplyMovement(cr_neighbour.Route.OptimizerSettings.MovementScheme, oneDegreeInNm, temperature);
          }
          // The evaluation is marked outdated first so that PerformEvaluation recomputes for the
          // moved legs instead of reusing an old result.
          cr_neighbour.route.MarkEvaluationOutdated();
          ev_status = cr_neighbour.route.PerformEvaluation();
          // The test uses i <= Max after the increment, so at most Max + 1 moves are tried; with
          // Max = 2 the loop runs up to 3 times.
          i++;
        } while ((ev_status.HasSufficientWaterDepth == false) &&
            (i <= cr_neighbour.Route.SaSettings.MaxNumberNeighborsWithInsufficientWaterDepth));
        // If every retry still lacks water depth, the last neighbour is returned anyway, with the
        // MaxValue cost below that marks it infeasible.
        cr_neighbour.EvStatus = ev_status;
        cr_neighbour.cost = ev_status.IsValid && ev_status.HasSufficientWaterDepth ? cr_neighbour.route.GetOptimizationObjective() : double.MaxValue;
      }
      return cr_neighbour;
    }

    /// <summary>
    /// A memberwise copy method.
    /// </summary>
    /// <param name="from">Memberwise copy</param>
    public void CopyFrom(State from)
    {
      // The route is cloned but EvStatus is shared by reference between the two states.
      route = from.route.Clone() as Route;
      cost = from.cost;
      this.EvStatus = from.EvStatus;
    }

    /// <summary>
    /// A memberwise clone method.
    /// </summary>
    /// <returns>memberwise clone</returns>
    public object Clone()
    {
      // The parameterless constructor builds a route and a status that CopyFrom then replaces.
      State copy = new State();
      copy.CopyFrom(this);
      return (copy);
    }
  }

  /// <summary>
  /// A class holding basic information about the (simulated annealing) optimiser itself at any
  /// stage during the optimisation process.
  /// </summary>
  [System.Serializable]
  internal class OptimizerStatistics : System.ICloneable
  {
    /// <summary>
    /// Default constructor that sets member last to some default value.
    /// </summary>
    public OptimizerStatistics()
    {
      // Only Finalised is set explicitly; every counter and cost starts at the language default of
      // zero.
      Finalised = false;
    }
    /// <summary>
    /// Public member holding information on the "temperature" prevailing at time of creating
    /// a snapshot of the state of the optimiser for debugging purposes.
    /// Corresponds to the range of variations that any individual element may be modified by.
    /// </summary>
    public double Temperature { get; set; }
    /// <summary>
    /// Public member holding information on the threshold radius around the initial
    /// position of an adjusted cost element for evaluation at this stage of the optimisation
    /// process.
    /// Any distance beyond this threshold will cause illegality of the resulting neighbouring
    /// solution.
    /// Corresponds to the maximum deviation of any individual element from its original location
    /// during the optimisation process.
    /// </summary>
    public double AdjustmentRadius { get; set; }
    /// <summary>
    /// Public member holding the total number of trial solutions evaluated for this stage of
    /// the optimisation.
    /// </summary>
    public int NumberTrials { get; set; }
    /// <summary>
    /// Public member holding the number of infeasble solutions found during this stage of
    /// the optimisation.
    /// </summary>
    public int NumberIllegalTrials { get; set; }
    /// <summary>
    /// Public member indicating how often in a row we were unable to find an improvement.
    /// </summary>
    public int NumberTrialsWithoutImprovement { get; set; }
    /// <summary>
    /// Public member holding the number of new solutions accepted for further iteration
    /// during this stage of the optimisation.
    /// These would be both new improvements or, due to the nature of the simulated
    /// annealing methodology, new solutions at a cost exceeding the best of the old ones.
    /// </summary>
    public int NumberAcceptedTrials { get; set; }
    /// <summary>
    /// Public member holding the best cost function evaluated at the start of the most recent
    /// iteration.
    /// </summary>
    public double CostBefore { get; set; }
    /// <summary>
    /// Public member holding the best cost function evaluated at the end of the most recent
    /// iteration.
    /// </summary>
    public double CostAfter { get; set; }
    /// <summary>
    /// Public member indicating whether this specific iteration has been finalised.
    /// </summary>
    public bool Finalised { get; set; }
    /// <summary>
    /// Public memberwise copy method.
    /// </summary>
    /// <param name="from">Memberwise copy.</param>
    public void CopyFrom(OptimizerStatistics from)
    {
      Temperature = from.Temperature;
      AdjustmentRadius = from.AdjustmentRadius;
      NumberTrials = from.NumberTrials;
      NumberIllegalTrials = from.NumberIllegalTrials;
      NumberTrialsWithoutImprovement = from.NumberTrialsWithoutImprovement;
      NumberAcceptedTrials = from.NumberAcceptedTrials;
      CostBefore = from.CostBefore;
      CostAfter = from.CostAfter;
      Finalised = from.Finalised;
    }
    /// <summary>
    /// Public memberwise clone method.
    /// </summary>
    /// <returns>Memberwise clone.</returns>
    public object Clone()
    {
      OptimizerStatistics copy = new OptimizerStatistics();
      copy.CopyFrom(this);
      return (copy);
    }
  }

  /// <summary>
  /// This class is used to provide settings used when a route is evaluated,
  /// and it top-level class that holds all lower level classes, all the
  /// necessary parameters to be loaded for specific work activities.
  /// </summary>
  [System.Serializable]
  [System.Runtime.InteropServices.ComVisible(false)]
  public class RouteSettings : System.ICloneable
  {
    /// <summary>
    /// A constant defining the default value for the corresponding data member.
    /// Under-keel clearance is 0.
    /// </summary>
    private const double DefaultMinimumUnderKeelClearance = 0.00;
    /// <summary>
    /// A constant defining the default value for the corresponding data member.
    /// Do not check under-keel clearance.
    /// </summary>
    private const bool DefaultCheckUnderKeelClearance = false;
    /// <summary>
    /// A constant defining the default value for the corresponding data member.
    /// Setting to 1 ms which is 1/1000 s.
    /// </summary>
    private const double DefaultTimeTooEarlyTolerance = 1E-3;
    /// <summary>
    /// A constant defining the default value for the corresponding data member.
    /// Setting to 1 ms which is 1/1000 s.
    /// </summary>
    private const double DefaultTimeTooLateTolerance = 1E-3;
    /// <summary>
    /// A constant defining the default value for the corresponding data member.
    /// </summary>
    private const double DefaultTimeSolverAccuracy = 1E-4;
    /// <summary>
    /// A constant defining the default value for the corresponding data member.
    /// </summary>
    private const double DefaultSpeedSolverAccuracy = 1E-3;
    /// <summary>
    /// A constant defining the default value for the corresponding data member.
    /// </summary>
    private const double DefaultFcdSolverAccuracy = 1E-4;
    /// <summary>
    /// A constant defining the default value for the corresponding data member.
    /// </summary>
    private const bool DefaultAllowStretchTimestampsToFitETA = true;
    /// <summary>
    /// Private data member.
    /// </summary>
    private double minimumUnderKeelClearance;
    /// <summary>
    /// Private data member.
    /// </summary>
    private double timeTooEarlyTolerance;
    /// <summary>
    /// Private data member.
    /// </summary>
    private double timeTooLateTolerance;
    /// <summary>
    /// Private data member.
    /// </summary>
    private double timeSolverAccuracy;
    /// <summary>
    /// Private data member.
    /// </summary>
    private double speedSolverAccuracy;
    /// <summary>
    /// Private data member.
    /// </summary>
    private double fcdSolverAccuracy;

    /// <summary>
    /// Default constructor that initialises all members to their respective default values.
    /// </summary>
    public RouteSettings()
    {
      // Backing fields are set directly, so the defaults do not pass through the setters' range
      // checks.
      minimumUnderKeelClearance = DefaultMinimumUnderKeelClearance;
      CheckUnderKeelClearance = DefaultCheckUnderKeelClearance;
      timeTooEarlyTolerance = DefaultTimeTooEarlyTolerance;
      timeTooLateTolerance = DefaultTimeTooLateTolerance;
      timeSolverAccuracy = DefaultTimeSolverAccuracy;
      speedSolverAccuracy = DefaultSpeedSolverAccuracy;
      fcdSolverAccuracy = DefaultFcdSolverAccuracy;
      AllowStretchTimestampsToFitETA = DefaultAllowStretchTimestampsToFitETA;
    }

    /// <summary>
    /// Public property used to get and set data member.
    /// </summary>
    [System.ComponentModel.DefaultValue(DefaultMinimumUnderKeelClearance)]
    public double MinimumUnderKeelClearance
    {
      get
      {
        return minimumUnderKeelClearance;
      }
      set
      {
        // Negative clearances are ignored without any error and the previous value stays; zero is
        // allowed.
        if (value >= 0.0d)
        {
          minimumUnderKeelClearance = value;
        }
      }
    }

    /// <summary>
    /// Public property used to get and set data member.
    /// </summary>
    [System.ComponentModel.DefaultValue(DefaultCheckUnderKeelClearance)]
    public bool CheckUnderKeelClearance { get; set; }

    /// <summary>
    /// Public property used to get and set data member.
    /// </summary>
    [System.ComponentModel.DefaultValue(DefaultTimeTooEarlyTolerance)]
    public double TimeTooEarlyTolerance
    {
      get
      {
        return timeTooEarlyTolerance;
      }
      set
      {
        // This tolerance must be strictly positive; zero or negative values are dropped without
        // notice. The same rule holds for the tolerance and solver accuracy setters that follow.
        if (value > 0.0d)
        {
          timeTooEarlyTolerance = value;
        }
      }
    }

    /// <summary>
    /// Public property used to get and set data member.
    /// </summary>
    [System.ComponentModel.DefaultValue(DefaultTimeTooLateTolerance)]
    public double TimeTooLateTolerance
    {
      get
      {
        return timeTooLateTolerance;
      }
      set
      {
        if (value > 0.0d)
        {
          timeTooLateTolerance = value;
        }
      }
    }

    /// <summary>
    /// Public property used to get and set data member.
    /// </summary>
    [System.ComponentModel.DefaultValue(DefaultTimeSolverAccuracy)]
    public double TimeSolverAccuracy
    {
      get
      {
        return timeSolverAccuracy;
      }
      set
      {
        if (value > 0.0d)
        {
          timeSolverAccuracy = value;
        }
      }
    }

    /// <summary>
    /// Public property used to get and set data member.
    /// </summary>
    [System.ComponentModel.DefaultValue(DefaultSpeedSolverAccuracy)]
    public double SpeedSolverAccuracy
    {
      get
      {
        return speedSolverAccuracy;
      }
      set
      {
        if (value > 0.0d)
        {
          speedSolverAccuracy = value;
        }
      }
    }

    /// <summary>
    /// Public property used to get and set data member.
    /// </summary>
    [System.ComponentModel.DefaultValue(DefaultFcdSolverAccuracy)]
    public double FcdSolverAccuracy
    {
      get
      {
        return fcdSolverAccuracy;
      }
      set
      {
        if (value > 0.0d)
        {
          fcdSolverAccuracy = value;
        }
      }
    }

    /// <summary>
    /// Public property used to get and set data member.
    /// </summary>
    [System.ComponentModel.DefaultValue(DefaultAllowStretchTimestampsToFitETA)]
    public bool AllowStretchTimestampsToFitETA { get; set; }

    /// <summary>
    /// Public member
    /// </summary>
    /// <returns>string representation of each public member</returns>
    public override string ToString()
    {
      // Each label is padded with dots to 50 characters so that the values line up in one column.
      return (Routing.ResourceStrings.GetString(441824) + System.Environment.NewLine + Routing.ResourceStrings.GetString(441853) +
               System.Environment.NewLine + System.Environment.NewLine + "CheckUnderKeelClearance:".PadRight(50, '.') + CheckUnderKeelClearance.ToString() +
               System.Environment.NewLine + "minimumUnderKeelClearance:".PadRight(50, '.') + string.Format("{0}", minimumUnderKeelClearance) +
               System.Environment.NewLine + "timeSolverAccuracy:".PadRight(50, '.') + string.Format("{0}", timeSolverAccuracy) +
               System.Environment.NewLine + "speedSolverAccuracy:".PadRight(50, '.') + string.Format("{0}", speedSolverAccuracy) +
               System.Environment.NewLine + "fcdSolverAccuracy:".PadRight(50, '.') + string.Format("{0}", fcdSolverAccuracy) +
               System.Environment.NewLine + "timeTooEarlyTolerance:".PadRight(50, '.') + string.Format("{0}", timeTooEarlyTolerance) +
               System.Environment.NewLine + "timeTooLateTolerance:".PadRight(50, '.') + string.Format("{0}", timeTooLateTolerance) +
               System.Environment.NewLine + "AllowStretchTimestampsToFitETA:".PadRight(50, '.') + AllowStretchTimestampsToFitETA.ToString());
    }

    /// <summary>
    /// Creates a real deep copy.
    /// </summary>
    /// <returns>A copy of this object.</returns>
    public RouteSettings DeepCopy()
    {
      RouteSettings o = new RouteSettings();
      o.Assign(this);
      return o;
    }

    /// <summary>
    /// Public member
    /// </summary>
    /// <param name="rs">memberwise copy</param>
    public void Assign(RouteSettings rs)
    {
      // Fields are copied directly, so values are taken as they stand without passing through the
      // setters' checks.
      minimumUnderKeelClearance = rs.minimumUnderKeelClearance;
      CheckUnderKeelClearance = rs.CheckUnderKeelClearance;
      timeTooEarlyTolerance = rs.timeTooEarlyTolerance;
      timeTooLateTolerance = rs.timeTooLateTolerance;
      timeSolverAccuracy = rs.timeSolverAccuracy;
      speedSolverAccuracy = rs.speedSolverAccuracy;
      fcdSolverAccuracy = rs.fcdSolverAccuracy;
      AllowStretchTimestampsToFitETA = rs.AllowStretchTimestampsToFitETA;
    }

    /// <summary>
    /// Public member
    /// </summary>
    /// <returns>memberwise clone</returns>
    public object Clone()
    {
      // Clone gives the same deep copy as DeepCopy, returned as a plain object.
      return (DeepCopy());
    }

  }

}
