/*
 * Finds a root inside a sign-changing bracket [XMin, XMax] by Ridders' method. Each pass evaluates
 * the midpoint, computes a corrected false-position point, and keeps a pair of points across which
 * F changes sign. Without a sign change, only an end whose F is exactly zero is returned; other
 * cases throw or give NaN.
 */
using System;
using LORVETRO.NorreDor.RootSolver;

namespace Routing
{
	internal class RiddersSolver : SolverBase
	{
        public RiddersSolver(Transform function) : base(function)
		{
		}

		public RiddersSolver(Transform function, int maxNumberIterations, double accuracy) : base(function, maxNumberIterations, accuracy)
		{
		}

		protected override double DoSolve()
		{
			int iteration = 0;
			// Starting value for the previous estimate, which the first xNew is compared against.
			double root = -1.11e+30;
			double xHigh = XMax;
			double xLow = XMin;

			if (XMin >= XMax)
			{
				if (AllowExceptionThrown)
				{
					throw new RootSolverException(LogLevel.Debug,
						ResourceStrings.GetString(404686), 0, new Interval2(XMin, XMax), 0.0);
				}
				return double.NaN;
			}

			double fLow = F(XMin);
			double fHigh = F(XMax);

			// Sign maps zero to -1, so an end with F exactly zero brackets only against a positive
			// value; the exact-zero checks after this block cover the rest.
			if (Sign(fLow) != Sign(fHigh))
			{
				for (iteration = 0; iteration < MaxNumberIterations; iteration++)
				{
					double xMid = 0.5*(xLow + xHigh);
					double fMid = F(xMid);
					double s = Math.Sqrt(fMid*fMid - fLow*fHigh);
					if (s == 0.0)
					{
						// s is zero only when fMid and fLow*fHigh are both zero; the midpoint is
						// then a root.
						return xMid;
					}

					// Example: F(x)=x-1 on [0,4] gives fLow=-1, fHigh=3, xMid=2, fMid=1 and
					// s=sqrt(1+3)=2. Then xNew = 2 + 2*(-1*1/2) = 1, which is the root.
					double xNew = xMid + (xMid - xLow)*((fLow >= fHigh ? 1.0 : -1.0)*fMid/s);
					if (Math.Abs(xNew - root) <= Accuracy)
					{
						return root;
					}

					root = xNew;
					double fNew = F(root);
					if (fNew == 0.0)
					{
						return root;
					}
					// CopySign(a, b) differs from a only when a is non-zero and opposite in sign
					// to b. Each branch therefore keeps a pair across which F changes sign, trying
					// [xMid, root] first.
					if (CopySign(fMid, fNew) != fMid)
					{
						xLow = xMid;
						fLow = fMid;
						xHigh = root;
						fHigh = fNew;
					}
					else if (CopySign(fLow, fNew) != fLow)
					{
						xHigh = root;
						fHigh = fNew;
					}
					else if (CopySign(fHigh, fNew) != fHigh)
					{
						xLow = root;
						fLow = fNew;
					}
					else
					{
						throw new Exception();
					}

					if (Math.Abs(xHigh - xLow) <= Accuracy)
					{
						return root;
					}
				}

				if (AllowExceptionThrown)
				{
					throw new RootSolverException(LogLevel.Information, ResourceStrings.GetString(404832),
						iteration, new Interval2(XMin, XMax), Math.Abs(xHigh - xLow));
				}
				return double.NaN;
			}
			// With no sign change, an end that is exactly a root is still accepted.
			if (fLow == 0.0)
			{
				return XMin;
			}
			if (fHigh == 0.0)
			{
				return XMax;
			}

			if (AllowExceptionThrown)
			{
				throw new RootSolverException(LogLevel.Information, ResourceStrings.GetString(404832),
					iteration, new Interval2(XMin, XMax), Math.Abs(xHigh - xLow));
			}
			return double.NaN;
		}

		protected override double DoSolveWithGuess()
		{
			return XGuess; // give the initial guess x as the root
		}
	}
}
