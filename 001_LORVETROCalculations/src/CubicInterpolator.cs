/*
 * Builds a natural cubic spline through (X, Y) offsets and evaluates it at any X. The offsets are
 * kept sorted, and every change reruns a solve for the second derivative at each offset, with both
 * end values pinned to zero. Interpolate finds the interval around X by binary search and blends
 * its two end values with those second derivatives. Evaluation needs at least four offsets; with
 * one it returns that Y, and with none, two or three it throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVETRO.Calculations
{
    public class CubicInterpolator : ICloneable
    {
        public List<Point> Offsets { get; set; } = new List<Point>();

        /// <summary>
        /// Scratch values of the forward sweep in EstablishDerivatives; Interpolate never reads
        /// them.
        /// </summary>
        private List<double> derivative1 = new List<double>();
        /// <summary>
        /// After EstablishDerivatives, the spline's second derivative at each offset, zero at the
        /// first and last.
        /// </summary>
        private List<double> derivative2 = new List<double>();

        public CubicInterpolator() { }

        /// <summary>
        /// The caller's list becomes Offsets and is sorted in place, so the caller sees the new
        /// order.
        /// </summary>
        public CubicInterpolator(List<Point> offsets)
        {
            Offsets = offsets;
            offsets.Sort();

            for (var i = 0; i < offsets.Count; i++)
            {
                derivative1.Add(0);
                derivative2.Add(0);
            }

            // With two or fewer points the derivatives stay zero.
            if (offsets.Count > 2)
                EstablishDerivatives();
        }

        public void Clear()
        {
            Offsets.Clear();
            derivative1.Clear();
            derivative2.Clear();
        }

        public void AddOffset(Point p)
        {
            Offsets.Add(p);
            Offsets.Sort();
            // The new zero entries only keep the lists the same length as Offsets;
            // EstablishDerivatives recomputes every value, so their place after the sort does not
            // matter.
            derivative1.Add(0);
            derivative2.Add(0);
            EstablishDerivatives();
        }

        /// <summary>
        /// Solves the tridiagonal system for the second derivatives with one forward and one
        /// backward pass.
        /// </summary>
        private void EstablishDerivatives()
        {
            if (Offsets.Count > 2)
            {
                derivative2[0] = 0;
                derivative1[0] = 0;

                for (var i = 1; i <= Offsets.Count - 2; i++)
                {
                    // sig is where offset i lies between its neighbours, as a fraction of their X
                    // span; e.g. X = 0, 1, 4 gives 1/4.
                    var sig = (Offsets[i].X - Offsets[i - 1].X) / (Offsets[i + 1].X - Offsets[i - 1].X);
                    var k = sig * derivative2[i - 1] + 2.0;
                    derivative2[i] = (sig - 1.0) / k;

                    // Six times the change in slope across offset i, divided by the neighbour
                    // span, less the previous row's share.
                    derivative1[i] =
                        (((Offsets[i + 1].Y - Offsets[i].Y) / (Offsets[i + 1].X - Offsets[i].X)
                          - (Offsets[i].Y - Offsets[i - 1].Y) / (Offsets[i].X - Offsets[i - 1].X))
                         * 6.0
                         / (Offsets[i + 1].X - Offsets[i - 1].X) - sig * derivative1[i - 1])
                        / k;
                }

                derivative2[Offsets.Count - 1] = 0;

                // Back substitution from the right; at i = 0 both terms are zero, so the first
                // second derivative stays 0.
                for (var i = Offsets.Count - 2; i >= 0; i--)
                    derivative2[i] = derivative2[i] * derivative2[i + 1] + derivative1[i];
            }
        }

        public double Interpolate(double x)
        {
            if (Offsets.Count < 1)
                throw new Exception("No offset points defined, cannot interpolate");
            if (Offsets.Count == 1)
                return Offsets[0].Y;

            switch (Offsets.Count)
            {
                case 2:
                    throw new NotImplementedException("Linear interpolation is not implemented yet");
                case 3:
                    throw new NotImplementedException("Parabolic interpolation is not implemented yet");
                default:
                    break;
            }

            // Find the closest offsets via binary search. 
            var lowerIndex = 0;
            var higherIndex = Offsets.Count - 1;
            // Ends with the pair that brackets x; e.g. X = 0, 1, 2, 3 and x = 1.5 give lowerIndex
            // 1 and higherIndex 2. An x outside the range ends on the first or last interval.
            while (higherIndex - lowerIndex > 1)
            {
                var i = (higherIndex + lowerIndex) >> 1;

                if (Offsets[i].X > x)
                    higherIndex = i;
                else
                    lowerIndex = i;
            }

            var width = Offsets[higherIndex].X - Offsets[lowerIndex].X;
            if (Math.Abs(width) < double.Epsilon)
            {
                throw new Exception("Encountered consecutive offset points with identical x co-ordinates");
            }

            // a and b weight the lower and higher point and sum to 1; for x = 1.5 in [1, 2] both
            // are 0.5. Outside the range one of them is negative.
            var a = (Offsets[higherIndex].X - x) / width;
            var b = (x - Offsets[lowerIndex].X) / width;

            var value = a * Offsets[lowerIndex].Y
                        + b * Offsets[higherIndex].Y;

            // Beyond the first or last X, the end interval is extended with a correction linear in
            // a and b instead of the cubic terms.
            if (x < Offsets.First().X || x > Offsets.Last().X)
            {
                return value -
                       (a * derivative2[lowerIndex] + b * derivative2[higherIndex]) *
                       Square(width) / 6.0;
            }

            // (a³ − a) and (b³ − b) vanish at both ends of the interval, so the curve passes
            // exactly through each offset.
            return value + 
                ((Cube(a) - a) * derivative2[lowerIndex] + (Cube(b) - b) * derivative2[higherIndex]) *
                Square(width) / 6.0;
        }

        public static double Square(double x)
        {
            return x * x;
        }

        public static double Cube(double x)
        {
            return x * x * x;
        }

        public override string ToString()
        {
            // Each offset prints in tuple form followed by ';', e.g. "(0, 1);(2, 3);".
            return Offsets.Aggregate(string.Empty, (current, offset) => current + (offset + ";"));
        }

        /// <summary>
        /// Takes ci's list references rather than copies, so afterwards both instances share their
        /// offsets and derivative lists.
        /// </summary>
        public void Assign(CubicInterpolator ci)
        {
            Offsets = ci.Offsets;
            derivative1 = ci.derivative1;
            derivative2 = ci.derivative2;
        }

        public object Clone()
        {
            var cubicInterpolator = new CubicInterpolator();
            cubicInterpolator.Assign(this);
            return cubicInterpolator;
        }
    }
}
