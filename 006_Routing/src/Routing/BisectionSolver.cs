/*
 * Finds a root by repeatedly halving a bracket whose end values differ in sign. The function,
 * bracket, accuracy, iteration limit and the choice between throwing and returning a fallback all
 * come from SolverBase.
 */
using System;
using LORVETRO.NorreDor.RootSolver;

namespace Routing {
    internal class BisectionSolver : SolverBase
    {
        public BisectionSolver(Transform function) : base(function, 30, 0.0001)
        {
        }

        public BisectionSolver(Transform function, int maxNumberIterations, double accuracy) : base(function, maxNumberIterations, accuracy)
        {
        }
        protected override double DoSolve()
        {
            double fa = Function(XMin);
            double fb = Function(XMax);

            if (XMin >= XMax || Sign(fa) == Sign(fb))
            {
                if (AllowExceptionThrown)
                {
                    throw (new RootSolverException(LogLevel.Debug, ResourceStrings.GetString(404686), 0, new Interval2(XMin, XMax), 0));
                }
                else
                {
                    return (double.NaN);
                }
            }

            double dx, rtb;

            // rtb always holds a point whose value is at most zero, and dx is signed so that rtb +
            // dx reaches the other end; for f(x) = x - 1 on [0, 2], rtb = 0 and dx = 2.
            if (fa < 0)
            {
                dx = XMax - XMin;
                rtb = XMin;
            }
            else
            {
                dx = XMin - XMax;
                rtb = XMax;
            }

            int j = 0;
            double xm;

            // The body runs before the first test, so up to MaxNumberIterations + 1 halvings can
            // happen.
            do
            {
                fb = Function(xm = rtb + (dx *= 0.5));

                // In the example the first midpoint is 1 with value 0, so rtb moves to 1 and the
                // zero ends the loop.
                if (fb <= 0)
                {
                    rtb = xm;
                }

                if (Math.Abs(dx) < Accuracy || fb == 0)
                {
                    return (rtb);
                }
            } while (j++ < MaxNumberIterations);

            if (AllowExceptionThrown)
            {
                throw (new RootSolverException(LogLevel.Information, ResourceStrings.GetString(404832), j, new Interval2(Math.Min(xm, rtb), Math.Max(xm, rtb)), Math.Abs(dx)));
            }
            else
            {
                return (rtb);
            }
        }

        /// <summary>
        /// Returns the guess without evaluating the function.
        /// </summary>
        protected override double DoSolveWithGuess()
        {
            return (XGuess);
        }
    }
}
