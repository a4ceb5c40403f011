/*
 * Finds a root of a one-variable function by the secant method, starting from initialGuess and
 * 0.99 × initialGuess and logging each iteration through Trace, whose calls this #define TRACE
 * keeps compiled in.
 */
#define TRACE
using System;
using System.Diagnostics;

namespace Routing {
    internal static class RootFinder {
        public static double FindRoot(RealFunction function, double initialGuess, int maxIterations, double tolerance) {
            double x0 = 0.99*initialGuess;
            double x1 = initialGuess;
            double f0 = function(x0);
            double f1 = function(x1);
            Trace.WriteLine("Secant method (VC): Start iterations" );
            for (int iteration = 0; iteration < maxIterations; iteration++) {
                // Throws when the two function values differ by no more than Double.Epsilon; an
                // initialGuess of 0 gives x0 = x1 and so throws on the first iteration.
                if (Math.Abs(f1 - f0) > Double.Epsilon) {
                    Trace.WriteLine(@"Iteration = " + x0 + @" " + f0 + @" " + x1 + @" " + f1);
                    double step = f1*(x1 - x0)/(f1 - f0);
                    // Convergence is judged by the step size, not by the function value; reaching
                    // maxIterations returns the latest x1 without an error.
                    if (Math.Abs(step) < tolerance) {
                        return x1;
                    }
                    else {
                        x0 = x1;
                        x1 = x1 - step;
                        f0 = f1;
                        f1 = function(x1);
                    }
                }
                else {
                    throw new Exception(@"pAsAp != pA.");
                }
            }
            return x1;
        }

        public delegate double RealFunction(double x);
    }
}
