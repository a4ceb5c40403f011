/*
 * Holds an integer grid cell (X, Y), built from two ints or a rounded vector, with (-1, -1) as the
 * Invalid sentinel; every equality path reduces to IsEqual, so equality agrees with GetHashCode in
 * hashed collections.
 */
using System;

namespace Routing
{
    struct CellIndex : IEquatable<CellIndex>
    {
        public int X;
        public int Y;

        public CellIndex(int x, int y)
        {
            X = x;
            Y = y;
        }

        public CellIndex(Vector2 vector)
        {
            // Convert.ToInt32 rounds fractional values to the nearest integer and sends halves to
            // the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
            X = Convert.ToInt32(vector.X);
            Y = Convert.ToInt32(vector.Y);
        }

        public static CellIndex Invalid
        {
            get { return new CellIndex(-1, -1); }
        }

        public override string ToString()
        {
            return string.Format(ResourceStrings.GetString(81800), X, Y);
        }

        public override bool Equals(object obj)
        {
            if (obj is CellIndex)
                return IsEqual(this, (CellIndex)obj);
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets X * 297 wrap on overflow instead of throwing; for (1, 2) the hash
                // is 297 ^ 2 = 299.
                return X.GetHashCode() * 297 ^ Y.GetHashCode();
            }
        }

        public bool Equals(CellIndex other)
        {
            return IsEqual(this, other);
        }

        public static bool IsEqual(CellIndex first, CellIndex second)
        {
            return first.X == second.X && first.Y == second.Y;
        }

        public static bool IsNotEqual(CellIndex first, CellIndex second)
        {
            return !IsEqual(first, second);
        }
    }
}
