/*
 * Finds a root of F from the two ends of [XMin, XMax] by repeated secant steps. Failures follow
 * SolverBase's AllowExceptionThrown switch: they throw a RootSolverException or return NaN. A
 * guess-seeded solve returns the guess unchanged.
 */
using System;
using LORVETRO.NorreDor.RootSolver;

namespace Routing
{
	internal class DekkerSolver : SolverBase
	{
        public DekkerSolver(Transform function) : base(function)
		{
		}

		public DekkerSolver(Transform function, int maxNumberIterations, double accuracy) : base(function, maxNumberIterations, accuracy)
		{
		}

		protected override double DoSolve()
		{
			double lower = XMin;
			double upper = XMax;
			double fPrevious = F(lower);
			double fCurrent = F(upper);

			double xCurrent;
			double xPrevious;
			// The end with the smaller |F| becomes the current point, so the first step starts
			// from the end whose F is nearer zero.
			if (Math.Abs(fPrevious) < Math.Abs(fCurrent))
			{
				xCurrent = lower;
				xPrevious = upper;
				Swap(ref fPrevious, ref fCurrent);
			}
			else
			{
				xPrevious = lower;
				xCurrent = upper;
			}

			int iteration;
			for (iteration = 0; iteration < MaxNumberIterations; iteration++)
			{
				// Equal F values would make the secant denominator zero, so the search stops
				// before dividing.
				if (fCurrent == fPrevious)
				{
					if (AllowExceptionThrown)
					{
						throw new RootSolverException(LogLevel.Fatal,
							ResourceStrings.GetString(405031), iteration, new Interval2(lower, upper), Math.Abs(lower - upper));
					}
					return double.NaN;
				}

				// Secant step through the two latest points. For example, F(x)=2x-1 on [0,2]
				// starts at xCurrent=0 (f=-1) and xPrevious=2 (f=3), so step = 2*(-1)/(-4) = 0.5,
				// and x=0.5 is the exact root.
				double step = (xPrevious - xCurrent)*fCurrent/(fCurrent - fPrevious);
				xPrevious = xCurrent;
				fPrevious = fCurrent;
				xCurrent += step;
				fCurrent = F(xCurrent);

				// No bracket is kept between steps, so the returned point is not confined to
				// [XMin, XMax].
				if ((Math.Abs(step) < Accuracy) || (fCurrent == 0.0))
				{
					return xCurrent;
				}
			}

			if (AllowExceptionThrown)
			{
				throw new RootSolverException(LogLevel.Warning, ResourceStrings.GetString(404976), iteration, 
					new Interval2(lower, upper), Accuracy);
			}
			return double.NaN;
		}

		protected override double DoSolveWithGuess()
		{
			return XGuess; // give the initial guess x as the root
		}
	}
}
