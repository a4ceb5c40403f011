/*
 * An immutable axis-aligned rectangle stored as two corners, with the measures and set operations
 * used to compare and combine boxes: area, margin, union, intersection, containment and squared
 * center distance. A box is treated as invalid when X1 is NaN. Union returns the other box in that
 * case, so an invalid box can start an accumulation of merged boxes. Preset boxes, format strings
 * and several flag values are read from EmbeddedData and StringPool rather than written inline.
 */
namespace Routing
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    internal readonly struct BoundingBox2
    {
        /// <summary>
        /// The operations treat (x1, y1) as the lower corner and (x2, y2) as the upper corner, but
        /// neither constructor enforces that order.
        /// </summary>
        private readonly double x1;
        private readonly double y1;
        private readonly double x2;
        private readonly double y2;
        /// <summary>
        /// Maps West and South to the first corner and East and North to the second. The chained
        /// constructor assigns the fields before the check runs, but the exception stops the struct
        /// from being returned.
        /// </summary>
        public BoundingBox2(LatLngRect rect)
            : this(rect.West, rect.South, rect.East, rect.North)
        {
            if (rect.East < rect.West)
            {
                throw new System.ArgumentException(StringPool.ReadInternedString(55));
            }
        }

        public BoundingBox2(double x1, double y1, double x2, double y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        /// <summary>
        /// These static readonly presets are built once, when the type is initialized, from stored
        /// doubles. IsInvalid reports true only for a preset whose first value is NaN.
        /// </summary>
        private static readonly BoundingBox2 invalid = new BoundingBox2(
            EmbeddedData.ReadDouble(644),
            EmbeddedData.ReadDouble(652),
            EmbeddedData.ReadDouble(660),
            EmbeddedData.ReadDouble(668));
        private static readonly BoundingBox2 infiniteBounds = new BoundingBox2(
            EmbeddedData.ReadDouble(676),
            EmbeddedData.ReadDouble(684),
            EmbeddedData.ReadDouble(692),
            EmbeddedData.ReadDouble(700));
        private static readonly BoundingBox2 emptyBounds = new BoundingBox2(
            EmbeddedData.ReadDouble(708),
            EmbeddedData.ReadDouble(716),
            EmbeddedData.ReadDouble(724),
            EmbeddedData.ReadDouble(732));

        public static BoundingBox2 Invalid
        {
            get
            {
                return invalid;
            }
        }

        public static BoundingBox2 InfiniteBounds
        {
            get
            {
                return infiniteBounds;
            }
        }

        public static BoundingBox2 EmptyBounds
        {
            get
            {
                return emptyBounds;
            }
        }

        public bool IsInvalid
        {
            get
            {
                // Only X1 is tested, so a NaN in any other field leaves the box counted as valid.
                return double.IsNaN(X1);
            }
        }

        public double X1
        {
            get
            {
                return x1;
            }
        }

        public double Y1
        {
            get
            {
                return y1;
            }
        }

        public double X2
        {
            get
            {
                return x2;
            }
        }

        public double Y2
        {
            get
            {
                return y2;
            }
        }

        internal double Area
        {
            get
            {
                // Nothing clamps negative extents, so a reversed box can give a positive area from
                // two negative sides. GetIntersectionArea checks for overlap before it reads this
                // value.
                return (X2 - X1) * (Y2 - Y1);
            }
        }

        internal double Margin
        {
            get
            {
                // This is half the perimeter. For example, a 3 by 2 box gives 5.
                return X2 - X1 + (Y2 - Y1);
            }
        }

        public double Width
        {
            get
            {
                return X2 - X1;
            }
        }

        public double Height
        {
            get
            {
                return Y2 - Y1;
            }
        }

        internal BoundingBox2 Union(in BoundingBox2 other)
        {
            // Returning other here lets an invalid box act as the starting value when merging a
            // sequence of boxes.
            if (IsInvalid)
            {
                return other;
            }
            double minX = System.Math.Min(X1, other.X1);
            double minY = System.Math.Min(Y1, other.Y1);
            double maxX = System.Math.Max(X2, other.X2);
            double maxY = System.Math.Max(Y2, other.Y2);
            return new BoundingBox2(minX, minY, maxX, maxY);
        }

        public override string ToString()
        {
            // Invariant culture keeps the decimal separator the same whatever the thread culture
            // is.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
            string format = StringPool.ReadInternedString(20);
            // The array size and the slot for each coordinate come from stored integers, so they
            // must match the placeholders in the stored format string.
            object[] args = new object[EmbeddedData.ReadInt32(564)];
            args[EmbeddedData.ReadInt32(568)] = X1;
            args[EmbeddedData.ReadInt32(572)] = Y1;
            args[EmbeddedData.ReadInt32(576)] = X2;
            args[EmbeddedData.ReadInt32(580)] = Y2;
            return string.Format(culture, format, args);
        }

        internal bool Intersects(in BoundingBox2 other)
        {
            // All comparisons include equality, so boxes that only touch at an edge pass the first
            // three tests. The last Y test is compared with a stored flag, and any earlier failed
            // test returns another stored flag.
            if (other.X1 <= X2)
            {
                if (other.Y1 <= Y2)
                {
                    if (other.X2 >= X1)
                    {
                        return (!(other.Y2 >= Y1) ? 1 : 0) == EmbeddedData.ReadInt32(584);
                    }
                }
            }
            return EmbeddedData.ReadInt32(588) != 0;
        }

        internal bool Contains(in BoundingBox2 other)
        {
            // Each bound of other must lie inside or on this box's bounds, tested in the order
            // left, bottom, right, top.
            if (X1 <= other.X1)
            {
                if (Y1 <= other.Y1)
                {
                    if (other.X2 <= X2)
                    {
                        return (!(other.Y2 <= Y2) ? 1 : 0) == EmbeddedData.ReadInt32(592);
                    }
                }
            }
            return EmbeddedData.ReadInt32(596) != 0;
        }

        internal bool IsEqualTo(in BoundingBox2 other)
        {
            // This uses exact double equality with no tolerance. Because NaN never equals NaN, two
            // invalid boxes fail the final Y2 comparison.
            if (X1 == other.X1)
            {
                if (Y1 == other.Y1)
                {
                    if (other.X2 == X2)
                    {
                        return other.Y2 == Y2;
                    }
                }
            }
            return EmbeddedData.ReadInt32(600) != 0;
        }

        public BoundingBox2 Intersect(in BoundingBox2 other)
        {
            // When the boxes are disjoint, the result has a negative width or height rather than
            // being marked invalid.
            return new BoundingBox2(
                System.Math.Max(X1, other.X1),
                System.Math.Max(Y1, other.Y1),
                System.Math.Min(X2, other.X2),
                System.Math.Min(Y2, other.Y2)
            );
        }

        internal double GetIntersectionArea(in BoundingBox2 other)
        {
            // This overlap test runs first so that a reversed Intersect result is never measured.
            // For example, boxes (0,0,2,2) and (1,1,3,3) pass the test, intersect to (1,1,2,2) and
            // give an area of 1.
            if ((X1 > other.X2) || ((X2 < other.X1) || ((Y1 > other.Y2) || (Y2 < other.Y1))))
            {
                return EmbeddedData.ReadDouble(604);
            }
            return Intersect(in other).Area;
        }

        public double GetCenterDistanceSquared(in BoundingBox2 other)
        {
            // Each center is the sum of a box's two coordinates on one axis divided by a stored
            // constant. The result stays squared, which avoids a square root when distances are
            // only compared.
            double centerX = ((X1 + X2) / EmbeddedData.ReadDouble(612));
            double centerY = ((Y1 + Y2) / EmbeddedData.ReadDouble(620));
            double otherCenterX = ((other.X1 + other.X2) / EmbeddedData.ReadDouble(628));
            double otherCenterY = ((other.Y1 + other.Y2) / EmbeddedData.ReadDouble(636));
            double dx = (otherCenterX - centerX);
            double dy = (otherCenterY - centerY);
            return ((dx * dx) + (dy * dy));
        }
    }
}
