/*
 * Vector2 is a mutable pair of float coordinates with exact equality, a hash consistent with that
 * equality, and static arithmetic helpers in which subtraction is built on negation and addition.
 */
using System;
using System.Globalization;

namespace Routing
{
    struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public Vector2(CellIndex cell)
        {
            X = cell.X;
            Y = cell.Y;
        }

        /// <summary>
        /// Returns true when either component of the ScaledOffset built from the two vectors has an
        /// absolute value strictly above tolerance; a value equal to tolerance still counts as
        /// within.
        /// </summary>
        public bool ExceedsTolerance(Vector2 other, double tolerance)
        {
            var ac  = new ScaledOffset(this, other);

            return (Math.Abs(ac.X) > tolerance || Math.Abs(ac.Y) > tolerance);
        }

        public override string ToString()
        {
            // The invariant culture keeps the number format independent of the current thread
            // culture.
            return string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(81815), X, Y);
        }

        public override bool Equals(object obj)
        {
            if (obj is Vector2)
                return IsEqual(this, (Vector2)obj);
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return X.GetHashCode() ^ Y.GetHashCode();
            }
        }

        public bool Equals(Vector2 other)
        {
            return IsEqual(this, other);
        }

        public static bool IsEqual(Vector2 first, Vector2 second)
        {
            // Exact float comparison with no tolerance, so a NaN component makes a vector unequal
            // even to itself.
            return first.X == second.X && first.Y == second.Y;
        }

        public static bool IsNotEqual(Vector2 first, Vector2 second)
        {
            return !IsEqual(first, second);
        }

        public static Vector2 Negate(Vector2 vector)
        {
            return new Vector2(-vector.X, -vector.Y);
        }

        public static Vector2 Add(Vector2 first, Vector2 second)
        {
            return new Vector2(first.X + second.X, first.Y + second.Y);
        }

        public static Vector2 Subtract(Vector2 first, Vector2 second)
        {
            // For example, (5,3) minus (2,1) becomes (5,3) plus (-2,-1), which gives (3,2).
            return Add(first, Negate(second));
        }
    }
}
