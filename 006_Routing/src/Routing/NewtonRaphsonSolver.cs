/*
 * Runs Newton steps from the midpoint of [XMin, XMax] using the supplied derivative. It gives up
 * once an iterate leaves that range. Failures throw or return NaN according to
 * AllowExceptionThrown, and a guess-seeded solve returns the guess.
 */
using System;
using LORVETRO.NorreDor.RootSolver;

namespace Routing
{
	internal class NewtonRaphsonSolver : SolverBase
	{
		private readonly Transform _derivative;

		public NewtonRaphsonSolver(Transform function, Transform derivative) : base(function)
		{
			_derivative = derivative;
		}

		public NewtonRaphsonSolver(Transform function, Transform derivative, int maxNumberIterations, double accuracy) : base(function, maxNumberIterations, accuracy)
		{
			_derivative = derivative;
		}

		protected override double DoSolve()
		{
			double step = 0.0;

			// An empty or reversed range is refused before F is evaluated.
			if (XMin >= XMax)
			{
				if (AllowExceptionThrown)
				{
					throw new RootSolverException(LogLevel.Debug,
						ResourceStrings.GetString(404686), 0, new Interval2(XMin, XMax), 0.0);
				}
				return double.NaN;
			}

			double x = 0.5 * (XMin + XMax);
			int iteration;
			for (iteration = 0; iteration < MaxNumberIterations; iteration++)
			{
				step = F(x)/_derivative(x);
				x -= step;

				// The difference is zero only for x inside [XMin, XMax]. For example, x < XMin
				// gives 1 - (-1) = 2, so an iterate that escapes ends the search.
				if (Math.Abs(Sign(XMin - x) - Sign(x - XMax)) > double.Epsilon)
				{
					if (AllowExceptionThrown)
					{
						throw new RootSolverException(LogLevel.Debug,
							ResourceStrings.GetString(404686), iteration, new Interval2(x, x + step), Math.Abs(step));
					}
					return double.NaN;
				}

				// Convergence is tested against a fixed 1e-05 step size, not against Accuracy.
				if (Math.Abs(step) < 1e-05)
				{
					return x;
				}
			}

			if (AllowExceptionThrown)
			{
				throw new RootSolverException(LogLevel.Warning,
					ResourceStrings.GetString(404976), iteration, new Interval2(x, x + step), Math.Abs(step));
			}
			return double.NaN;
		}

		protected override double DoSolveWithGuess()
		{
			return XGuess;
		}
	}
}
