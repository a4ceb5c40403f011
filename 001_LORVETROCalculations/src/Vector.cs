using System;

namespace LORVETRO.Calculations
{
    /// <summary>
    /// Plane displacement used by LinearRegression for the principal axes of the covariance
    /// ellipse: length, scaling and sums.
    /// </summary>
    public struct Vector
    {
        public Vector(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        public double Length => Math.Sqrt(X * X + Y * Y);

        public static Vector operator +(Vector a, Vector b) => new Vector(a.X + b.X, a.Y + b.Y);

        public static Vector operator *(double scalar, Vector v) => new Vector(scalar * v.X, scalar * v.Y);

        public static Vector operator /(Vector v, double scalar) => new Vector(v.X / scalar, v.Y / scalar);
    }
}
