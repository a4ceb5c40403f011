/*
 * Finds a root with Brent's method inside a bracket whose end values differ in sign, mixing secant
 * and inverse quadratic interpolation steps with bisection. It returns NaN instead of throwing
 * when AllowExceptionThrown is false.
 */
using System;
using LORVETRO.NorreDor.RootSolver;

namespace Routing {
    internal class BrentDekkerSolver : SolverBase
    {
        public BrentDekkerSolver(Transform function) : base(function, 30, 0.0001)
        {
        }

        public BrentDekkerSolver(Transform function, int maxNumberIterations, double accuracy) : base(function, maxNumberIterations, accuracy)
        {
        }
        protected override double DoSolve()
        {
            // b holds the best estimate, a the previous one and c the point whose value has the
            // opposite sign to b's; d is the last step and e the one before it.
            double a = XMin,
            b = XMax,
            c = XMax,
            d = 0,
            e = 0,
            fa = Function(a),
            fb = Function(b),
            fc = fb,
            rm = double.NaN;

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


            for (int i = 0; i < MaxNumberIterations; i++)
            {
                // Because c starts equal to b, this branch runs on the first pass, so c becomes
                // XMin and the bracket is [XMin, XMax].
                if (Sign(fb) == Sign(fc))
                {
                    c = a;
                    fc = fa;
                    e = d = b - a;
                }

                // Swaps so that b is the end with the smaller absolute value.
                if (Math.Abs(fc) < Math.Abs(fb))
                {
                    a = b;
                    fa = fb;
                    b = c;
                    fb = fc;
                    c = a;
                    fc = fa;
                }

                // The tolerance is half the accuracy plus a part that grows with |b|; with the
                // default 0.0001 it is about 0.00005 near b = 0.
                double tol1 = (2.0 * Epsilon) * Math.Abs(b) + 0.5 * Accuracy;
                rm = 0.5 * (c - b);

                if (Math.Abs(rm) <= tol1 || fb == 0.0)
                {
                    return (b);
                }

                // Interpolation is tried only when the step before last exceeded the tolerance and
                // the value at b is no larger in size than the value at a.
                if (Math.Abs(e) >= tol1 && Math.Abs(fa) >= Math.Abs(fb))
                {
                    double s = fb / fa;

                    double p, q, r;

                    // With only two distinct points a secant step is used; otherwise the step uses
                    // inverse quadratic interpolation through a, b and c.
                    if (a == c)
                    {
                        p = 2.0 * rm * s;
                        q = 1.0 - s;
                    }
                    else
                    {
                        q = fa / fc;
                        r = fb / fc;
                        p = s * (2.0 * rm * q * (q - r) - (b - a) * (r - 1.0));
                        q = (q - 1.0) * (r - 1.0) * (s - 1.0);
                    }

                    if (p > 0)
                    {
                        q = -q;
                    }

                    p = Math.Abs(p);
                    double min1 = 3.0 * rm * q - Math.Abs(tol1 * q);
                    double min2 = Math.Abs(e * q);

                    // The interpolated step is kept only if it lands short of three quarters of
                    // the way to c and is under half of the step before last; otherwise bisection
                    // is used.
                    if (2.0 * p < Math.Min(min1, min2))
                    {
                        e = d;
                        d = p / q;
                    }
                    else
                    {
                        d = rm;
                        e = d;
                    }
                }
                else
                {
                    d = rm;
                    e = d;
                }

                a = b;
                fa = fb;

                // A step no larger than tol1 is replaced by a full tol1 toward c, so each new b
                // differs from the last by at least the tolerance.
                b += (Math.Abs(d) > tol1 ? d : (Sign(rm) * tol1));
                fb = Function(b);
            }

            if (AllowExceptionThrown)
            {
                throw (new RootSolverException(LogLevel.Information, ResourceStrings.GetString(404832), MaxNumberIterations, new Interval2(a, b), Math.Abs(rm)));
            }
            else
            {
                return (double.NaN);
            }
        }

        protected override double DoSolveWithGuess()
        {
            return (XGuess);
        }
    }
}
