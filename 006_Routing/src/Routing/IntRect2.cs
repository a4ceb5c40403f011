/*
 * Integer rectangle with half-open edges: left and top lie inside it, right and bottom do not, and
 * InRange, ContainsPoint and Intersect all rely on that. Width and Height are plain differences,
 * and a zero-size rectangle, not null, marks an empty result.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
    struct IntRect2
    {
        internal int left;
        internal int top;
        internal int right;
        internal int bottom;

        public IntRect2(IntRect2 other)
            : this(other.left, other.top, other.right, other.bottom)
        {
        }

        public IntRect2(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        /// <summary>
        /// Lowers left and top by the second rectangle's left and top but raises right and bottom
        /// by its right and bottom, so each field of the second acts as an outward amount for its
        /// side; (5,5,10,10) with (1,2,3,4) gives (4,3,13,14).
        /// </summary>
        internal static IntRect2 Subtract(IntRect2 first, IntRect2 second)
        {
            return new IntRect2(
                first.left - second.left,
                first.top - second.top,
                first.right + second.right,
                first.bottom + second.bottom);
        }

        public int Height
        {
            get { return bottom - top; }
        }

        public int Width
        {
            get { return right - left; }
        }

        /// <summary>
        /// Only equal edges count as empty; a rectangle whose right is less than its left is not
        /// reported empty here.
        /// </summary>
        internal bool IsEmpty
        {
            get { return left == right || top == bottom; }
        }

        private static bool InRange(int value, int min, int max)
        {
            return value >= min && value < max;
        }

        /// <summary>
        /// Takes the left edge from whichever rectangle starts inside the other's horizontal span,
        /// the top edge the same way, and the smaller right and bottom; no overlap on either axis
        /// yields (0,0,0,0). For a (0,0,10,10) and b (5,5,20,20), b.left and b.top fall inside a,
        /// giving (5,5,10,10).
        /// </summary>
        internal static IntRect2 Intersect(IntRect2 a, IntRect2 b)
        {
            if (InRange(a.left, b.left, b.right))
            {
                if (InRange(a.top, b.top, b.bottom))
                    return new IntRect2(a.left, a.top, Math.Min(a.right, b.right), Math.Min(a.bottom, b.bottom));
                if (InRange(b.top, a.top, a.bottom))
                    return new IntRect2(a.left, b.top, Math.Min(a.right, b.right), Math.Min(a.bottom, b.bottom));
                return new IntRect2(0, 0, 0, 0);
            }

            if (InRange(b.left, a.left, a.right))
            {
                if (InRange(a.top, b.top, b.bottom))
                    return new IntRect2(b.left, a.top, Math.Min(a.right, b.right), Math.Min(a.bottom, b.bottom));
                if (InRange(b.top, a.top, a.bottom))
                    return new IntRect2(b.left, b.top, Math.Min(a.right, b.right), Math.Min(a.bottom, b.bottom));
                return new IntRect2(0, 0, 0, 0);
            }

            return new IntRect2(0, 0, 0, 0);
        }

        internal bool ContainsPoint(CellIndex cell)
        {
            if (IsEmpty)
                return false;

            return InRange(cell.X, left, right) && InRange(cell.Y, top, bottom);
        }

        public List<CellIndex> Corners
        {
            get
            {
                return new List<CellIndex>
                {
                    new CellIndex(left, top),
                    new CellIndex(right, top),
                    new CellIndex(right, bottom),
                    new CellIndex(left, bottom)
                };
            }
        }
    }
}
