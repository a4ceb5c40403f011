/*
 * Runs the same interpolation-and-bisection search as BrentSolver but stops when the value at the
 * trial point is within Accuracy of zero. Alongside most returns it records the chosen point in
 * XValue and its function value in YValue, including the NaN results of bad brackets and exhausted
 * loops. DoSolve starts the trial point at the bracket midpoint. DoSolveWithGuess starts it at
 * XGuess and uses a fixed 0.000001 margin to decide when the trial point sits at an end. Both
 * methods use the same endpoint checks, two mirrored sign loops and interpolation helpers.
 */
using System;
using LORVETRO.NorreDor.RootSolver;

namespace Routing {
    internal class BrentSolverWithValues : SolverBase
    {
        public BrentSolverWithValues(Transform function) : base(function, 30, 0.0001)
        {
        }

        public BrentSolverWithValues(Transform function, int maxNumberIterations, double accuracy) : base(function, maxNumberIterations, accuracy)
        {
        }
        protected override double DoSolve()
        {
            double a = XMin;
            double b = XMax;
            double c = 0.5 * (a + b);
            double fa = Function(a);
            double fb = Function(b);
            // As in BrentSolver, fai starts as the product of the end values and is later reused
            // for f(c).
            double fai = fa * fb;

            if (XMin > XMax)
            {
                // Both outputs are set to NaN before the failure, so callers reading them
                // afterwards see no result left over from an earlier solve.
                XValue = (double.NaN);
                YValue = (double.NaN);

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
                if (fai > 0)
                {
                    XValue = (double.NaN);
                    YValue = (double.NaN);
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
                    // An end whose value is zero is returned directly, with YValue holding the
                    // value at that end.
                    XValue = a;
                    YValue = fa;
                    return (a);
                }
                else
                {
                    XValue = b;
                    YValue = fb;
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

            // f(a) > 0 > f(b) holds in this loop; the else branch handles the opposite
            // orientation.
            if (fa > 0)
            {
                for (int i = 0; i < MaxNumberIterations; i++)
                {
                    // Unlike BrentSolver there is no exit on bracket width, so this loop ends only
                    // by returning a point or by running out of iterations.
                    fai = Function(c);

                    // The stopping test is on the function value: with Accuracy 0.0001, a value of
                    // 0.00005 at c ends the search even if the bracket is still wide.
                    if (Math.Abs(fai) <= Accuracy)
                    {
                        XValue = c;
                        YValue = fai;
                        return (c);
                    }
                    else if (c - a < 0)
                    {
                        if (fai > 0)
                        {
                            a = c;
                            fa = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            XValue = c;
                            YValue = fai;
                            return (c);
                        }

                    }
                    else if (b - c < 0)
                    {
                        if (fai < 0)
                        {
                            b = c;
                            fb = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            XValue = c;
                            YValue = fai;
                            return (c);
                        }
                    }
                    else
                    {
                        // Interpolation needs the values to fall strictly from a through c to b;
                        // otherwise the step is a plain bisection.
                        if (fa > fai && fai > fb)
                        {
                            double tmp = InterpolationDenominator(fa, fai, fb);

                            if (Math.Abs(tmp) > double.Epsilon)
                            {
                                double a_c_b, b_c_b;
                                a_c_b = a - c;
                                b_c_b = b - c;

                                // For f(x) = 3 - x on [0, 4], c = 2 and the values 3, 1 and -1
                                // give a numerator of 1 * (-2 * -1 * -2 - 3 * 2 * 2) = -16 and a
                                // denominator of -2 * 2 * 4 = -16. The offset is 1, a moves to 2
                                // and c lands on 3, which the next pass returns because f(3) = 0.
                                tmp = InterpolationNumerator(a_c_b, b_c_b, fa, fai, fb) / tmp;

                                // An offset that would leave (a, b) is rejected, and the step
                                // falls back to bisection.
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
                                        XValue = c;
                                        YValue = fai;
                                        return (c);
                                    }

                                    // If c + offset reaches or passes an end of the shrunk
                                    // bracket, the midpoint replaces it, keeping c strictly
                                    // between a and b.
                                    c = c + tmp;
                                    if (c <= a || c >= b)
                                    {
                                        c = 0.5 * (a + b);
                                    }

                                    continue;
                                }
                            }
                        }

                        // In the bisection step, c replaces the end with the same sign (a zero
                        // value moves b), and then c becomes the new midpoint.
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
                // Mirrors the loop above for f(a) < 0 < f(b), with every sign comparison reversed.
                for (int i = 0; i < MaxNumberIterations; i++)
                {
                    fai = Function(c);

                    if (Math.Abs(fai) <= Accuracy)
                    {
                        XValue = c;
                        YValue = fai;
                        return (c);
                    }
                    else if (c - a < 0)
                    {
                        if (fai < 0)
                        {
                            a = c;
                            fa = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            XValue = c;
                            YValue = fai;
                            return (c);
                        }
                    }
                    else if (b - c < 0)
                    {
                        if (fai > 0)
                        {
                            b = c;
                            fb = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            XValue = c;
                            YValue = fai;
                            return (c);
                        }
                    }
                    else
                    {
                        // Here the values must rise strictly from a through c to b.
                        if (fa < fai && fai < fb)
                        {
                            double tmp = InterpolationDenominator(fa, fai, fb);

                            if (Math.Abs(tmp) > double.Epsilon)
                            {
                                double a_c_b, b_c_b;
                                a_c_b = a - c;
                                b_c_b = b - c;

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
                                        XValue = c;
                                        YValue = fai;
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

            // By now c has already moved to the next candidate, so XValue is that unevaluated
            // point while YValue is the value at the previous one. Both are stored before the
            // failure is raised or NaN is returned.
            XValue = c;
            YValue = fai;

            if (AllowExceptionThrown)
            {
                throw (new RootSolverException(LogLevel.Information, ResourceStrings.GetString(404832), MaxNumberIterations, new Interval2(a, b), Math.Abs(fai)));
            }
            else
            {
                return (double.NaN);
            }
        }

        /// <summary>
        /// Runs the same search as DoSolve, but the first trial point is XGuess rather than the
        /// midpoint; later trial points come from interpolation or bisection as in DoSolve.
        /// </summary>
        protected override double DoSolveWithGuess()
        {
            double a = XMin;
            double b = XMax;
            double c = XGuess;
            double fa = Function(a);
            double fb = Function(b);
            // The endpoint checks below are the same as in DoSolve, so a bad bracket or a zero end
            // is settled before the guess is evaluated.
            double fai = fa * fb;

            if (XMin > XMax)
            {
                XValue = (double.NaN);
                YValue = (double.NaN);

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
                if (fai > 0)
                {
                    XValue = (double.NaN);
                    YValue = (double.NaN);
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
                    XValue = a;
                    YValue = fa;
                    return (a);
                }
                else
                {
                    XValue = (b);
                    YValue = fb;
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

            if (fa > 0)
            {
                // The loop counts by hand: the interpolation path increments i before its
                // continue, and every other path reaches the increment at the bottom, so each
                // evaluation of f(c) uses one iteration.
                int i = 0;

                while (i < MaxNumberIterations)
                {
                    fai = Function(c);

                    // A good guess can end the search on the first pass: for f(x) = 1 - x on [0,
                    // 3] with XGuess = 1.00005, |f(c)| = 0.00005 <= 0.0001 and the guess is
                    // returned.
                    if (Math.Abs(fai) <= Accuracy)
                    {
                        XValue = c;
                        YValue = fai;
                        return (c);
                    }
                    else if (c - a < 0.000001)
                    {
                        // A trial point less than 0.000001 above a, or anywhere below it, counts
                        // as sitting at a. a moves there if the value still has a's sign;
                        // otherwise the point is returned.
                        if (fai > 0)
                        {
                            a = c;
                            fa = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            XValue = c;
                            YValue = fai;
                            return (c);
                        }
                    }
                    else if (b - c < 0.000001)
                    {
                        // The same margin applies at b: a trial point within 0.000001 of b, or
                        // beyond it, pulls b in only if its value is negative and is returned
                        // otherwise.
                        if (fai < 0)
                        {
                            b = c;
                            fb = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            XValue = c;
                            YValue = fai;
                            return (c);
                        }
                    }
                    else
                    {
                        if (fa > fai && fai > fb)
                        {
                            double tmp = InterpolationDenominator(fa, fai, fb);

                            if (Math.Abs(tmp) > double.Epsilon)
                            {
                                double a_c_b, b_c_b;
                                a_c_b = a - c;
                                b_c_b = b - c;

                                // For f(x) = 3 - x on [0, 4] with XGuess = 1, the values 3, 2 and
                                // -1 give a numerator of 2 * (-1 * -1 * -3 - 3 * 3 * 1) = -24 and
                                // a denominator of -3 * 1 * 4 = -12. The offset is 2, a moves to 1
                                // and c lands on the root 3.
                                tmp = InterpolationNumerator(a_c_b, b_c_b, fa, fai, fb) / tmp;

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
                                        XValue = c;
                                        YValue = fai;
                                        return (c);
                                    }

                                    c = c + tmp;
                                    if (c <= a || c >= b)
                                    {
                                        c = 0.5 * (a + b);
                                    }

                                    i++;
                                    continue;
                                }
                            }
                        }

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

                    i++;
                }
            }
            else
            {
                // Mirrors the loop above for f(a) < 0 < f(b), with the same counting and margins.
                int i = 0;

                while (i < MaxNumberIterations)
                {
                    fai = Function(c);

                    if (Math.Abs(fai) <= Accuracy)
                    {
                        XValue = c;
                        YValue = fai;
                        return (c);
                    }
                    else if (c - a < 0.000001)
                    {
                        if (fai < 0)
                        {
                            a = c;
                            fa = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            XValue = c;
                            YValue = fai;
                            return (c);
                        }
                    }
                    else if (b - c < 0.000001)
                    {
                        if (fai > 0)
                        {
                            b = c;
                            fb = fai;
                            c = 0.5 * (a + b);
                        }
                        else
                        {
                            XValue = c;
                            YValue = fai;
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

                                    i++;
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

                    i++;
                }
            }


            // As in DoSolve, XValue gets the already advanced c and YValue the last evaluated
            // value before the failure is reported.
            XValue = c;
            YValue = fai;

            if (AllowExceptionThrown)
            {
                throw (new RootSolverException(LogLevel.Information, ResourceStrings.GetString(404832), MaxNumberIterations, new Interval2(a, b), Math.Abs(fai)));
            }
            else
            {
                return (double.NaN);
            }
        }

        /// <summary>
        /// The parameters are, in order, a - c, b - c, f(a), f(c) and f(b). Over the denominator
        /// below, the result is the offset from c to the inverse quadratic interpolation point.
        /// </summary>
        private static double InterpolationNumerator(double a, double b, double c, double d, double e)
        {
            return (d * (a * e * (e - d) - c * b * (c - d)));
        }

        /// <summary>
        /// Takes f(a), f(c) and f(b) and multiplies their pairwise differences, which gives zero
        /// when any two values match.
        /// </summary>
        private static double InterpolationDenominator(double a, double b, double c)
        {
            return ((c - b) * (a - b) * (a - c));
        }
    }
}
