/*
 * Carries a root-search failure with its log level, the iteration reached, an interval and an
 * accuracy figure. The short constructor sets the level to Trace, and the longer one calls it
 * first and then replaces that level.
 */
using System;
using Routing;

namespace LORVETRO.NorreDor.RootSolver
{
    [Serializable]
    internal class RootSolverException : Exception
    {
        public RootSolverException(string msg, int itr, Interval2 range, double acc)
            : base(msg)
        {
            Type = LogLevel.Trace;
            Iteration = itr;
            Range = range;
            Accuracy = acc;
        }

        public RootSolverException(LogLevel type, string msg, int iteration,
            Interval2 range, double accuracy)
            : this(msg, iteration, range, accuracy)
        {
            Type = type;
        }

        public LogLevel Type { get; set; }
        public int Iteration { get; set; }
        public Interval2 Range { get; set; }
        public double Accuracy { get; set; }
    }
}
