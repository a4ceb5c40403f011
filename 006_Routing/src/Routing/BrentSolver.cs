/*
 * Finds a root inside a bracket whose end values differ in sign by mixing inverse quadratic
 * interpolation with bisection. DoSolve first handles an invalid bracket and a zero at either end.
 * It then runs one of two mirrored loops chosen by the sign at XMin, with a keeping that sign
 * while a trial point c moves between a and b. A loop returns when the bracket, or c's distance to
 * an end, drops below Accuracy, or when an interpolation lands on an exact zero; otherwise it
 * gives up after MaxNumberIterations passes. DoSolveWithGuess returns the guess as given.
 */
using System;
using LORVETRO.NorreDor.RootSolver;

namespace Routing {
    internal class BrentSolver : SolverBase
    {
        public BrentSolver(Transform function) : base(function, 30, 0.0001)
        {
        }

        public BrentSolver(Transform function, int maxNumberIterations, double accuracy) : base(function, maxNumberIterations, accuracy)
        {
        }
        protected override double DoSolve()
        {
            double a = XMin;
            double b = XMax;
            double c = 0.5 * (a + b);
            double fa = Function(a);
            double fb = Function(b);
            // fai first holds the product of the end values, where positive means the ends share a
            // sign and zero means at least one end is a root; later it is reused for the value at
            // c.
            double fai = fa * fb;

            if (XMin > XMax)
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
            else if (fai >= 0)
            {
                // A positive product means no sign change. For a zero product, |fa| below
                // double.Epsilon, the smallest positive double, means fa is zero, so XMin is
                // returned; otherwise XMax is. With XMin == XMax both ends share one value, so the
                // result is either this error or XMin.
                if (fai > 0)
                {
                    if (AllowExceptionThrown)
                    {
                        throw (new RootSolverException(LogLevel.Error, ResourceStrings.GetString(404789), 0, new Interval2(XMin, XMax), 0));
                    }
                    else
                    {
                        return (double.NaN);
                    }
                }
                else if (Math.Abs(fa) < double.Epsilon)
                {
                    return (a);
                }
                else
                {
                    return (b);
                }
            }

            if (a > b)
            {
                double s;
                s = a;
                a = b;
                b = s;
                s = fa;
                fa = fb;
                fb = s;
            }

            // Past the checks fa and fb have opposite signs; this loop keeps f(a) > 0 > f(b), and
            // the loop below keeps the reverse.
            if (fa > 0)
            {
                for (int i = 0; i < MaxNumberIterations; i++)
                {
                    if (b - a < Accuracy)
                    {
                        return (0.5 * (a + b));
                    }

                    fai = Function(c);

                    // When c has come within Accuracy of a, a moves to c only if the value there
                    // still has a's sign; otherwise c is returned.
                    if (c - a < Accuracy)
                    {
                        if (fai > 0)
                        {
                            a = c;
                            fa = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            return (c);
                        }
                    }
                    else if (b - c < Accuracy)
                    {
                        if (fai < 0)
                        {
                            b = c;
                            fb = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            return (c);
                        }
                    }
                    else
                    {
                        // Interpolation is tried only when the three values fall strictly from a
                        // through c to b, so no two of them are equal.
                        if (fa > fai && fai > fb)
                        {
                            double tmp = InterpolationDenominator(fa, fai, fb);

                            if (Math.Abs(tmp) > double.Epsilon)
                            {
                                double a_c_b, b_c_b;
                                a_c_b = a - c;
                                b_c_b = b - c;

                                tmp = InterpolationNumerator(a_c_b, b_c_b, fa, fai, fb) / tmp;

                                // The offset is accepted only when c + offset lies strictly inside
                                // (a, b); the end on c's side of the root then moves to c.
                                if (tmp > a_c_b && tmp < b_c_b)
                                {
                                    if (fai > 0)
                                    {
                                        a = c;
                                        fa = fai;
                                    }
                                    else if (fai < 0)
                                    {
                                        b = c;
                                        fb = fai;
                                    }
                                    else
                                    {
                                        return (c);
                                    }

                                    // The new c comes from the interpolation step, which starts
                                    // from the old c even though one end has just moved to c, so a
                                    // c outside the new bracket falls back to the midpoint.
                                    c = c + tmp;
                                    if (c <= a || c >= b)
                                    {
                                        c = 0.5 * (a + b);
                                    }

                                    continue;
                                }
                            }
                        }

                        // In the bisection step, c replaces the end whose value has the same sign,
                        // which keeps the sign change inside [a, b], and then c goes to the new
                        // midpoint. A zero at c is treated like a negative value here, so b moves
                        // onto the root.
                        if (fai > 0)
                        {
                            a = c;
                            fa = fai;
                        }
                        else
                        {
                            b = c;
                            fb = fai;
                        }

                        c = 0.5 * (a + b);
                    }
                }
            }
            else
            {
                // Mirrors the loop above for f(a) < 0 < f(b), with every sign test reversed.
                for (int i = 0; i < MaxNumberIterations; i++)
                {
                    if (b - a < Accuracy)
                    {
                        return (0.5 * (a + b));
                    }

                    fai = Function(c);

                    if (c - a < Accuracy)
                    {
                        if (fai < 0)
                        {
                            a = c;
                            fa = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            return (c);
                        }
                    }
                    else if (b - c < Accuracy)
                    {
                        if (fai > 0)
                        {
                            b = c;
                            fb = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            return (c);
                        }
                    }
                    else
                    {
                        if (fa < fai && fai < fb)
                        {
                            double tmp = InterpolationDenominator(fa, fai, fb);

                            if (Math.Abs(tmp) > double.Epsilon)
                            {
                                double a_c_b, b_c_b;
                                a_c_b = a - c;
                                b_c_b = b - c;

                                // For f(x) = x - 1 on [0, 3], c = 1.5 and f(c) = 0.5. The
                                // denominator is 1.5 * -1.5 * -3 = 6.75 and the numerator is 0.5 *
                                // (-4.5 - 2.25) = -3.375, so the offset is -0.5, b moves to 1.5
                                // and c to 1. On the next pass f(1) = 0 gives a zero offset and 1
                                // is returned.
                                tmp = InterpolationNumerator(a_c_b, b_c_b, fa, fai, fb) / tmp;

                                if (tmp > a_c_b && tmp < b_c_b)
                                {
                                    if (fai < 0)
                                    {
                                        a = c;
                                        fa = fai;
                                    }
                                    else if (fai > 0)
                                    {
                                        b = c;
                                        fb = fai;
                                    }
                                    else
                                    {
                                        return (c);
                                    }

                                    c = c + tmp;
                                    if (c <= a || c >= b)
                                    {
                                        c = 0.5 * (a + b);
                                    }

                                    continue;
                                }
                            }
                        }

                        if (fai < 0)
                        {
                            a = c;
                            fa = fai;
                        }
                        else
                        {
                            b = c;
                            fb = fai;
                        }

                        c = 0.5 * (a + b);
                    }
                }
            }

            // After MaxNumberIterations passes the error carries the current bracket and |fai|,
            // the size of the last value at c.
            if (AllowExceptionThrown)
            {
                throw (new RootSolverException(LogLevel.Information, ResourceStrings.GetString(404832), MaxNumberIterations, new Interval2(a, b), Math.Abs(fai)));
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

        /// <summary>
        /// The parameters are, in order, a - c, b - c, f(a), f(c) and f(b). Divided by the
        /// denominator below, the result is the offset from c to the inverse quadratic
        /// interpolation point.
        /// </summary>
        private static double InterpolationNumerator(double a, double b, double c, double d, double e)
        {
            return (d * (a * e * (e - d) - c * b * (c - d)));
        }

        /// <summary>
        /// Takes f(a), f(c) and f(b) and multiplies their pairwise differences, so the result is
        /// zero whenever any two values match.
        /// </summary>
        private static double InterpolationDenominator(double a, double b, double c)
        {
            return ((c - b) * (a - b) * (a - c));
        }
    }
}
