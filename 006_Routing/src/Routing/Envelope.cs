using System;
using System.Runtime.InteropServices;

namespace Routing
{
    /// <summary>
    /// An immutable rectangular area spanned by a start and an end corner point.
    /// </summary>
    [ComVisible(false)]
    internal readonly struct Envelope<D>
        where D : struct
    {
        private readonly D _start;
        private readonly D _end;

        #region Constructors

        public Envelope(D start, D end)
        {
            _start = start;
            _end = end;
        }

        /// <summary>
        /// The span is split by AsVector into the start corner and the end corner.
        /// </summary>
        public Envelope(ReadOnlySpan<D> xy)
        {
            AsVector.Split(out _start, out _end, xy);
        }

        #endregion Constructors

        #region Static Extenders

        /// <summary>
        /// The "as" cast yields null when D is not a point kind that PointOperations serves, so
        /// every member that uses AsVector then throws NullReferenceException.
        /// </summary>
        private static IVectorOperations<D> AsVector = (object)new PointOperations() as IVectorOperations<D>;

        #endregion Static Extenders

        public D Start => _start;

        public D End => _end;

        /// <summary>
        /// The end corner's x minus the start corner's x, e.g. start (2, 3) and end (7, 9) give 5.
        /// The result is negative when the end lies left of the start.
        /// </summary>
        public double DeltaX
        {
            get
            {
                var (end, _) = getPointLocation(in _end);
                var (start, _) = getPointLocation(in _start);
                return end - start;
            }
        }

        /// <summary>
        /// Same rule on y: start (2, 3) and end (7, 9) give 6.
        /// </summary>
        public double DeltaY
        {
            get
            {
                var (_, end) = getPointLocation(in _end);
                var (_, start) = getPointLocation(in _start);
                return end - start;
            }
        }

        /// <summary>
        /// Both coordinates come from one Decompose call, and each delta property keeps only one of
        /// them.
        /// </summary>
        private static (double, double) getPointLocation(in D value)
        {
            AsVector.Decompose(in value, out var affineX, out var affineY);
            return (affineX, affineY);
        }

        public Envelope<D> Union(Envelope<D> other)
        {
            AsVector.Decompose(in _start, out var start_x, out var start_y);
            AsVector.Decompose(in _end, out var end_x, out var end_y);

            AsVector.Decompose(in other._start, out var v2_x, out var v2_y);
            AsVector.Decompose(in other._end, out var v2_end_x, out var v2_end_y);

            //compare the two `start` points
            var min_x = Math.Min(start_x, v2_x);
            var min_y = Math.Min(start_y, v2_y);

            //compare the two `end` points
            var max_x = Math.Max(end_x, v2_end_x);
            var max_y = Math.Max(end_y, v2_end_y);

            return new Envelope<D>(AsVector.FromCoordinates(min_x, min_y), AsVector.FromCoordinates(max_x, max_y));
        }

        /// <summary>
        /// Returns a new envelope and leaves this one as it is, since the struct is readonly.
        /// </summary>
        public Envelope<D> Expand(D p)
        {
            return AsVector.Expand(in _start, in _end, in p);
        }

        public void Clamp(D[] ps)
        {
            AsVector.ClampToBox(in _start, in _end, ps);
        }

        public void Clamp(ref D p)
        {
            AsVector.ClampToBox(in _start, in _end, ref p);
        }

        public bool Contains(in D p)
        {
            return AsVector.IsInside(in _start, in _end, in p);
        }

        public bool Intersects(in Envelope<D> other)
        {
            return AsVector.Overlaps(in _start, in _end, in other._start, in other._end);
        }

        /// <summary>
        /// The centre is whatever AsVector.Center gives for the two corners.
        /// </summary>
        public D Center => AsVector.Center(in _start, in _end);

        public override string ToString()
        {
            return string.Format(StringPool.ReadInternedString(1), Start, End);
        }
    }

    /// <summary>
    /// Extension helpers converting points to and from their coordinate pairs.
    /// </summary>
    [ComVisible(false)]
    internal static class PointConverterExtensions
    {
        /// <summary>
        /// Returns the coordinates of the point as a `ValueTuple<double,double>`.
        /// </summary>
        public static (double, double) ToCoordinates<A>(this IVectorOperations<A> self, in A p)
            where A : struct
        {
            self.Decompose(in p, out double plotX, out double plotY);
            return (plotX, plotY);
        }

        /// <summary>
        /// The reverse of ToCoordinates: Compose builds a point of kind A from x and y.
        /// </summary>
        public static A FromCoordinates<A>(this IVectorOperations<A> self, double x, double y)
            where A : struct
        {
            self.Compose(x, y, out A point);
            return point;
        }
    }
}
