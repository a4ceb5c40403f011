/*
 * Provides value types for 2D routing geometry: a float point and axis-aligned rectangles with
 * integer and float coordinates. The point supports arithmetic, equality and distance queries, and
 * it can be built from a GridPoint. Each bounds type stores its minimum and maximum edges directly
 * and supports growing by per-side margins, intersecting and point tests. Both bounds types use
 * the same half-open rule, where a minimum edge is inside and a maximum edge is outside.
 * FloatBounds can be built from an IntBounds when integer rectangles must meet float geometry.
 */
namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    internal struct FloatPoint : IEquatable<FloatPoint>
    {
        public float X;
        public float Y;

        public FloatPoint(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public FloatPoint(GridPoint point)
        {
            this.X = point.X;
            this.Y = point.Y;
        }

        /// <summary>
        /// Builds a FloatVector from the two points and tests each of its components on its own.
        /// The result is true when either component's magnitude is above distance, so this is a
        /// per-axis check and not a Euclidean radius; a value exactly equal to distance does not
        /// count as exceeding it.
        /// </summary>
        public bool ExceedsDistance(FloatPoint other, double distance)
        {
            FloatVector vector = new FloatVector(this, other);
            return (Math.Abs(vector.X) > distance) || (Math.Abs(vector.Y) > distance);
        }

        /// <summary>
        /// Returns a new point moved by the vector; this point is not changed.
        /// </summary>
        public FloatPoint Offset([In] ref FloatVector vector)
        {
            return new FloatPoint(this.X + vector.X, this.Y + vector.Y);
        }

        public override string ToString()
        {
            return string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "({0}, {1})", new object[] { this.X, this.Y });
        }

        /// <summary>
        /// Boxed values of any other type compare unequal, and matching FloatPoints defer to the ==
        /// operator so both equality paths agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ((obj is FloatPoint) && (this == (FloatPoint) obj));
        }

        /// <summary>
        /// XOR of the component hashes keeps equal points (per ==) on the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.X.GetHashCode() ^ this.Y.GetHashCode());
        }

        public bool Equals(FloatPoint other)
        {
            return this == other;
        }

        /// <summary>
        /// The differences and the sum are computed in float and only widened to double on return.
        /// For example, from (0, 0) to (3, 4) the result is 9 + 16 = 25.
        /// </summary>
        public double DistanceSquaredTo([In] ref FloatPoint other)
        {
            float dx = other.X - this.X;
            float dy = other.Y - this.Y;
            return ((dx * dx) + (dy * dy));
        }

        /// <summary>
        /// Square root of the squared distance, so (0, 0) to (3, 4) gives 5.
        /// </summary>
        public double DistanceTo([In] ref FloatPoint other)
        {
            return Math.Sqrt(this.DistanceSquaredTo(ref other));
        }

        public static bool operator ==(FloatPoint a, FloatPoint b)
        {
            return ((a.X == b.X) && (a.Y == b.Y));
        }

        public static bool operator !=(FloatPoint a, FloatPoint b)
        {
            return !(a == b);
        }

        public static FloatPoint operator -(FloatPoint a)
        {
            return new FloatPoint(-a.X, -a.Y);
        }

        public static FloatPoint operator +(FloatPoint a, FloatPoint b)
        {
            return new FloatPoint(a.X + b.X, a.Y + b.Y);
        }

        /// <summary>
        /// Subtraction is carried out as adding the negated point, so it relies on unary minus and
        /// + staying consistent.
        /// </summary>
        public static FloatPoint operator -(FloatPoint a, FloatPoint b)
        {
            return a + (-b);
        }

        public static explicit operator FloatPoint(GridPoint point)
        {
            return new FloatPoint((float)point.X, (float)point.Y);
        }
    }

    /// <summary>
    /// Integer rectangle stored as minimum and maximum edges; Width and Height are plain
    /// differences of those edges.
    /// </summary>
    internal struct IntBounds
    {
        internal int MinX;
        internal int MinY;
        internal int MaxX;
        internal int MaxY;

        public IntBounds(IntBounds other) : this(other.MinX, other.MinY, other.MaxX, other.MaxY)
        {
        }

        public IntBounds(int minX, int minY, int maxX, int maxY)
        {
            this.MinX = minX;
            this.MinY = minY;
            this.MaxX = maxX;
            this.MaxY = maxY;
        }

        /// <summary>
        /// Each margin field pushes its own side outward: minimums are reduced and maximums are
        /// increased. For example, bounds (0, 0, 10, 10) with margin (1, 2, 3, 4) become (-1, -2,
        /// 13, 14). Negative margin values shrink the rectangle instead.
        /// </summary>
        internal static IntBounds Expand(IntBounds bounds, IntBounds margin)
        {
            return new IntBounds(bounds.MinX - margin.MinX, bounds.MinY - margin.MinY, bounds.MaxX + margin.MaxX, bounds.MaxY + margin.MaxY);
        }

        public int Height
        {
            get
            {
                return (this.MaxY - this.MinY);
            }
        }

        public int Width
        {
            get
            {
                return (this.MaxX - this.MinX);
            }
        }

        /// <summary>
        /// True when either side has zero length, such as (0, 0, 0, 5).
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                return ((this.MinX == this.MaxX) || (this.MinY == this.MaxY));
            }
        }

        /// <summary>
        /// Half-open test: min is included and max is excluded, so a value equal to max is outside.
        /// </summary>
        private static bool InRange(int value, int min, int max)
        {
            return ((value >= min) && (value < max));
        }

        /// <summary>
        /// Finds the larger of the two minimums on each axis by asking which rectangle's minimum
        /// falls inside the other's half-open span, and takes the smaller maximum on each axis with
        /// Math.Min. For example, a = (0, 0, 10, 10) and b = (5, 2, 20, 8): a.MinX 0 is not in [5,
        /// 20), but b.MinX 5 is in [0, 10); a.MinY 0 is not in [2, 8), but b.MinY 2 is in [0, 10).
        /// The result is (5, 2, 10, 8).
        /// </summary>
        internal static IntBounds Intersect(IntBounds a, IntBounds b)
        {
            if (InRange(a.MinX, b.MinX, b.MaxX))
            {
                if (InRange(a.MinY, b.MinY, b.MaxY))
                {
                    return new IntBounds(a.MinX, a.MinY, Math.Min(a.MaxX, b.MaxX), Math.Min(a.MaxY, b.MaxY));
                }
                if (InRange(b.MinY, a.MinY, a.MaxY))
                {
                    return new IntBounds(a.MinX, b.MinY, Math.Min(a.MaxX, b.MaxX), Math.Min(a.MaxY, b.MaxY));
                }
                // When there is no overlap, the result is an inverted rectangle whose minimums are
                // int.MaxValue and whose maximums are int.MinValue.
                return new IntBounds(0x7fffffff, 0x7fffffff, -2147483648, -2147483648);
            }
            if (InRange(b.MinX, a.MinX, a.MaxX))
            {
                if (InRange(a.MinY, b.MinY, b.MaxY))
                {
                    return new IntBounds(b.MinX, a.MinY, Math.Min(a.MaxX, b.MaxX), Math.Min(a.MaxY, b.MaxY));
                }
                if (InRange(b.MinY, a.MinY, a.MaxY))
                {
                    return new IntBounds(b.MinX, b.MinY, Math.Min(a.MaxX, b.MaxX), Math.Min(a.MaxY, b.MaxY));
                }
                return new IntBounds(0x7fffffff, 0x7fffffff, -2147483648, -2147483648);
            }
            return new IntBounds(0x7fffffff, 0x7fffffff, -2147483648, -2147483648);
        }

        internal bool Contains(GridPoint point)
        {
            return (this.IsEmpty || (InRange(point.X, this.MinX, this.MaxX) && InRange(point.Y, this.MinY, this.MaxY)));
        }

        /// <summary>
        /// Corner properties treat min Y as the top edge; each one pairs a min or max X with a min
        /// or max Y.
        /// </summary>
        public GridPoint TopLeft
        {
            get
            {
                return new GridPoint(this.MinX, this.MinY);
            }
        }

        public GridPoint TopRight
        {
            get
            {
                return new GridPoint(this.MaxX, this.MinY);
            }
        }

        public GridPoint BottomLeft
        {
            get
            {
                return new GridPoint(this.MinX, this.MaxY);
            }
        }

        public GridPoint BottomRight
        {
            get
            {
                return new GridPoint(this.MaxX, this.MaxY);
            }
        }

        /// <summary>
        /// A new list is built on each call, with the corners in order around the rectangle:
        /// min/min, max/min, max/max, min/max.
        /// </summary>
        public List<GridPoint> Corners
        {
            get
            {
                return new List<GridPoint> { new GridPoint(this.MinX, this.MinY), new GridPoint(this.MaxX, this.MinY), new GridPoint(this.MaxX, this.MaxY), new GridPoint(this.MinX, this.MaxY) };
            }
        }
    }

    /// <summary>
    /// Float form of IntBounds with the same edge layout, margin rules and half-open range tests.
    /// </summary>
    internal struct FloatBounds
    {
        internal float MinX;
        internal float MinY;
        internal float MaxX;
        internal float MaxY;

        public FloatBounds(FloatBounds other) : this(other.MinX, other.MinY, other.MaxX, other.MaxY)
        {
        }

        /// <summary>
        /// Converts each integer edge to float so integer rectangles can be combined with float
        /// geometry.
        /// </summary>
        public FloatBounds(IntBounds bounds) : this((float)bounds.MinX, (float)bounds.MinY, (float)bounds.MaxX, (float)bounds.MaxY)
        {
        }

        public FloatBounds(float minX, float minY, float maxX, float maxY)
        {
            this.MinX = minX;
            this.MinY = minY;
            this.MaxX = maxX;
            this.MaxY = maxY;
        }

        internal static FloatBounds Expand(FloatBounds bounds, FloatBounds margin)
        {
            return new FloatBounds(bounds.MinX - margin.MinX, bounds.MinY - margin.MinY, bounds.MaxX + margin.MaxX, bounds.MaxY + margin.MaxY);
        }

        internal bool IsEmpty
        {
            get
            {
                return ((this.MinX == this.MaxX) || (this.MinY == this.MaxY));
            }
        }

        private static bool InRange(float value, float min, float max)
        {
            return ((value >= min) && (value < max));
        }

        /// <summary>
        /// Uses the same case analysis as IntBounds.Intersect. When there is no overlap, it returns
        /// float.MaxValue minimums and float.MinValue maximums.
        /// </summary>
        internal static FloatBounds Intersect(FloatBounds a, FloatBounds b)
        {
            if (InRange(a.MinX, b.MinX, b.MaxX))
            {
                if (InRange(a.MinY, b.MinY, b.MaxY))
                {
                    return new FloatBounds(a.MinX, a.MinY, Math.Min(a.MaxX, b.MaxX), Math.Min(a.MaxY, b.MaxY));
                }
                if (InRange(b.MinY, a.MinY, a.MaxY))
                {
                    return new FloatBounds(a.MinX, b.MinY, Math.Min(a.MaxX, b.MaxX), Math.Min(a.MaxY, b.MaxY));
                }
                return new FloatBounds(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            }
            if (InRange(b.MinX, a.MinX, a.MaxX))
            {
                if (InRange(a.MinY, b.MinY, b.MaxY))
                {
                    return new FloatBounds(b.MinX, a.MinY, Math.Min(a.MaxX, b.MaxX), Math.Min(a.MaxY, b.MaxY));
                }
                if (InRange(b.MinY, a.MinY, a.MaxY))
                {
                    return new FloatBounds(b.MinX, b.MinY, Math.Min(a.MaxX, b.MaxX), Math.Min(a.MaxY, b.MaxY));
                }
                return new FloatBounds(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            }
            return new FloatBounds(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
        }

        /// <summary>
        /// The point's integer coordinates are converted to float before the half-open comparisons
        /// against the float edges.
        /// </summary>
        internal bool Contains(GridPoint point)
        {
            return (this.IsEmpty || (InRange(point.X, this.MinX, this.MaxX) && InRange(point.Y, this.MinY, this.MaxY)));
        }

        public FloatPoint TopLeft
        {
            get
            {
                return new FloatPoint(this.MinX, this.MinY);
            }
        }

        public FloatPoint TopRight
        {
            get
            {
                return new FloatPoint(this.MaxX, this.MinY);
            }
        }

        public FloatPoint BottomLeft
        {
            get
            {
                return new FloatPoint(this.MinX, this.MaxY);
            }
        }

        public FloatPoint BottomRight
        {
            get
            {
                return new FloatPoint(this.MaxX, this.MaxY);
            }
        }
    }
}
