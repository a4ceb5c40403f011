using LORVETRO.NorreDor.RouteCalculator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Routing
{
	/// <summary>
	/// Runs the simulated annealing search over the control points of a LORVETRO route's
	/// optimised legs, as set by the route's <see cref="SimulatedAnnealingSettings"/>, and keeps
	/// the cheapest valid route found. Progress goes out through <see cref="StatusChanged"/>; the route
	/// before and after goes to a <see cref="RouteReportWriter"/> report when its debugger settings ask for a dump.
	/// </summary>
	internal class RouteCalculation
	{
		/// <summary>
		/// The route the search starts from
		/// </summary>
		private readonly Route inputRoute;

		/// <summary>
		/// Random draws for accepting a costlier neighbour
		/// </summary>
		private readonly Random random = new Random();

		/// <summary>
		/// Set by <see cref="Cancel"/>
		/// </summary>
		private volatile bool cancelled;

		/// <summary>
		/// Initializes a new instance of the <see cref="RouteCalculation" /> class
		/// </summary>
		/// <param name="route">The route to optimize</param>
		public RouteCalculation(Route route)
		{
			inputRoute = route;
		}

		/// <summary>
		/// Raised at each phase of the calculation
		/// </summary>
		public event RouteEventHandler StatusChanged;

		/// <summary>
		/// The cheapest valid route found, or the evaluated input route when none was found
		/// </summary>
		public Route BestRoute { get; private set; }

		/// <summary>
		/// Statistics of the last temperature loop
		/// </summary>
		public OptimizerStatistics Statistics { get; private set; } = new OptimizerStatistics();

		/// <summary>
		/// Statistics of every temperature loop, for the post-calculation report
		/// </summary>
		private readonly List<OptimizerStatistics> loopStatistics = new List<OptimizerStatistics>();

		/// <summary>
		/// Stops the search at the next trial
		/// </summary>
		public void Cancel()
		{
			cancelled = true;
		}

		/// <summary>
		/// Places the control points of the optimised legs, evaluates the route and then anneals
		/// it, raising <see cref="StatusChanged"/> as it goes.
		/// </summary>
		public void Evaluate()
		{
			var sa = inputRoute.SaSettings;
			var progress = new CalculationProgress(0, sa.MaxNumberTemperatureLoops);

			try
			{
				Raise(Phase4.Initializing, string.Empty, PeriodCode.Evaluating, progress);

				var debug = inputRoute.DebuggerSettings;
				if (debug.DumpRouteToFile)
				{
					new RouteReportWriter(inputRoute).WriteReport(DumpPath(debug.PreCalculationDumpFilePrefix, debug.PreCalculationDumpFilePostfix), Mode.Standard);
				}

				// The route as given is the first best, so the result is never costlier than the
				// input; the search starts from it with its control points placed.
				var best = new State(inputRoute.Clone() as Route);
				best.Route.MarkEvaluationOutdated();
				best.EvStatus = best.Route.PerformEvaluation();
				var bestCost = CostOf(best);
				BestRoute = best.Route;

				var current = best.Clone() as State;
				foreach (var leg in current.Route.Legs)
				{
					leg.Reset();
				}

				current.Route.MarkEvaluationOutdated();
				current.EvStatus = current.Route.PerformEvaluation();
				var currentCost = CostOf(current);

				if (currentCost < bestCost)
				{
					best = current.Clone() as State;
					bestCost = currentCost;
					BestRoute = best.Route;
				}

				Raise(Phase4.Evaluating, current.Route.EvaluationStateMessage, current.Route.EvaluationState, progress);
				Raise(Phase4.IterationEnded, bestCost.ToString(), ResultOf(bestCost, best), progress);

				var optimizable = current.Route.Legs.Any(l => (l is LegOptimizedGC || l is LegOptimizedRL) && l.ControlPoints.Count > 0);

				var temperature = sa.InitialTemperature;
				var radius = sa.InitialAdjustmentRadius;
				var loopsWithoutImprovement = 0;
				var loopsWithIllegalTrials = 0;

				for (var loop = 0; optimizable && loop < sa.MaxNumberTemperatureLoops && !cancelled; loop++)
				{
					Statistics = new OptimizerStatistics { Temperature = temperature, AdjustmentRadius = radius, CostBefore = bestCost };
					loopStatistics.Add(Statistics);

					Raise(Phase4.Optimizing, temperature.ToString(), PeriodCode.Evaluating, progress);

					for (var trialIndex = 0; trialIndex < sa.MaxNumberInnerLoops && Statistics.NumberAcceptedTrials < sa.MaxNumberAcceptedTrials && !cancelled; trialIndex++)
					{
						// The temperature, relative to where it started, scales the moves together
						// with the adjustment radius, so both shrink as the search cools.
						var trial = current.MoveLegs(radius, temperature / sa.InitialTemperature);
						var trialCost = CostOf(trial);

						Statistics.NumberTrials++;

						if (sa.RaiseEventForTrialState)
						{
							Raise(Phase4.Evaluating, trialCost.ToString(), trial.Route.EvaluationState, progress);
						}

						if (trialCost == double.MaxValue)
						{
							Statistics.NumberIllegalTrials++;
							continue;
						}

						// Metropolis rule on the relative cost change (in percent) at the current
						// temperature: cheaper always, costlier with falling probability.
						var change = 100.0 * (trialCost - currentCost) / Math.Max(Math.Abs(currentCost), double.Epsilon);
						if (currentCost == double.MaxValue || change <= 0 || random.NextDouble() < Math.Exp(-change / temperature))
						{
							current = trial;
							currentCost = trialCost;
							Statistics.NumberAcceptedTrials++;
						}

						if (trialCost < bestCost)
						{
							best = trial.Clone() as State;
							bestCost = trialCost;
							BestRoute = best.Route;
						}
					}

					Statistics.CostAfter = bestCost;
					Statistics.Finalised = true;

					if (Statistics.CostBefore - bestCost > Math.Abs(Statistics.CostBefore) * sa.RelativeCostChangeToTreatAsImprovement)
					{
						loopsWithoutImprovement = 0;
					}
					else
					{
						loopsWithoutImprovement++;
					}

					loopsWithIllegalTrials = Statistics.NumberTrials > 0 && Statistics.NumberIllegalTrials == Statistics.NumberTrials ? loopsWithIllegalTrials + 1 : 0;

					progress = new CalculationProgress(loop + 1, sa.MaxNumberTemperatureLoops);
					Raise(Phase4.IterationEnded, bestCost.ToString(), ResultOf(bestCost, best), progress);

					if (loopsWithoutImprovement >= sa.MaxNumberIterationsWithoutImprovement ||
						loopsWithIllegalTrials >= sa.MaxNumberIterationsWithIllegalTrials)
					{
						break;
					}

					temperature *= sa.TemperatureDecayFactor;
					radius *= sa.AdjustmentRadiusDecayFactor;
				}

				if (debug.DumpRouteToFile)
				{
					new RouteReportWriter(BestRoute, BestRoute.GetEvaluationPointsByTime(false), BestRoute.GetEvaluationPoints(false), loopStatistics).WriteReport(DumpPath(debug.PostCalculationDumpFilePrefix, debug.PostCalculationDumpFilePostfix), Mode.Extended);
				}

				Raise(cancelled ? Phase4.Idle : Phase4.Completed, bestCost.ToString(), ResultOf(bestCost, best), progress);
			}
			catch (Exception ex)
			{
				Raise(Phase4.Failed, ex.Message, PeriodCode.InvalidOverloadedExceptionCaught, progress);
				throw;
			}
		}

		/// <summary>
		/// The cost the search minimises: the route's objective, or double.MaxValue when the route
		/// is invalid or too shallow
		/// </summary>
		private static double CostOf(State state)
		{
			return state.EvStatus.IsValid && state.EvStatus.HasSufficientWaterDepth ? state.Cost : double.MaxValue;
		}

		/// <summary>
		/// NewRouteFound once a valid route is held, else the state of the best route's evaluation
		/// </summary>
		private static PeriodCode ResultOf(double bestCost, State best)
		{
			return bestCost < double.MaxValue ? PeriodCode.NewRouteFound : best.Route.EvaluationState;
		}

		/// <summary>
		/// A route report file in the debugger settings' output folder
		/// </summary>
		private string DumpPath(string prefix, string postfix)
		{
			return Path.Combine(inputRoute.DebuggerSettings.GetOutputFolder(), prefix + postfix + ".txt");
		}

		private void Raise(Phase4 status, string text, PeriodCode evaluationStatus, CalculationProgress progress)
		{
			StatusChanged?.Invoke(this, new CalculationStatusEventArgs(status, text, evaluationStatus, progress, null, null));
		}
	}
}
