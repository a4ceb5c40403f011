using System;
using LORVETRO.NorreDor.RootSolver;

namespace Routing
{
	internal class MullerSolver : SolverBase
	{
		public MullerSolver(Transform function) : base(function)
		{
		}

		protected override double DoSolve()
		{
			double x0 = XMin;
			double x1 = (XMin + XMax)/2.0;
			double x2 = XMax;
			// Each pass fits a parabola through the three latest points and replaces the oldest
			// with its root, until the root moves less than Accuracy from the latest point x1.
			for (int i = 0; i < MaxNumberIterations; i++)
			{
				double f0 = F(x0);
				double f1 = F(x1);
				double f2 = F(x2);
				double span20 = x2 - x0;
				double span21 = x2 - x1;
				double span10 = x1 - x0;
				double delta21 = f2 - f1;
				double delta10 = f1 - f0;
				// Coefficients of the parabola through (x0,f0), (x1,f1), (x2,f2), written as c + b*x +
				// a*x^2 in absolute x rather than offsets from x1.
				double constantTerm = (x1*x0*delta21/span21 - x1*x2*delta10/span10 + f1*span20)/span20;
				double linearTerm = ((x1 + x2)*delta10/span10 - (x0 + x1)*delta21/span21)/span20;
				double quadraticTerm = (delta21/span21 - delta10/span10)/span20;
				double discriminant = linearTerm*linearTerm - 4.0*quadraticTerm*constantTerm;
				if (discriminant >= 0.0)
				{
					double root1 = (-linearTerm + Math.Sqrt(discriminant))/(2.0*quadraticTerm);
					double root2 = (-linearTerm - Math.Sqrt(discriminant))/(2.0*quadraticTerm);
					double distance1 = Math.Abs(root1 - x1);
					double distance2 = Math.Abs(root2 - x1);
					// Of the two parabola roots, the one nearest x1 is taken; one outside the range
					// ends the search.
					double root = distance1 < distance2 ? root1 : root2;
					if (root >= XMin && root <= XMax)
					{
						if (Math.Abs(root - x1) < Accuracy)
						{
							return root;
						}
						x0 = x2;
						x2 = x1;
						x1 = root;
						continue;
					}
				}
				break;
			}
			// A negative discriminant, a root outside the range or no convergence within
			// MaxNumberIterations throws, or gives NaN when AllowExceptionThrown is false.
			if (AllowExceptionThrown)
			{
				throw new RootSolverException(LogLevel.Warning, ResourceStrings.GetString(404976), 0, new Interval2(XMin, XMax), Accuracy);
			}
			return double.NaN;
		}

		protected override double DoSolveWithGuess()
		{
			return XGuess;
		}
	}
}
