/*
 * Immutable X, Y pair; as a tuple it compares and sorts by X, then Y.
 */
using System;

namespace LORVETRO.Calculations
{
    public class Point : Tuple<double, double>
    {
        public Point(double x, double y) : base(x, y)
        {
        }

        public double X => Item1;

        public double Y => Item2;
    }
}
