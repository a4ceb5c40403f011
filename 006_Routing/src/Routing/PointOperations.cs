/*
 * Provides 2D box geometry for two point types: Vector2D2 with double coordinates and FloatPoint
 * with float coordinates, each exposed through its own IVectorOperations<T>. Each operation is
 * written once per type as a public method, and the explicit interface members simply forward to
 * those methods. A box is passed as two corners, min then max, and clamping, containment and
 * overlap all expect min to hold the low coordinates. The array loops take their start and step
 * from EmbeddedData at call time, and Center takes its divisors from there too.
 */
using System;
using System.Runtime.InteropServices;

namespace Routing {
	[ComVisible(false)]
	internal partial class PointOperations : IVectorOperations<Vector2D2>, IVectorOperations<FloatPoint> {
		public void ClampToBox(in Vector2D2 min, in Vector2D2 max, ref Vector2D2 point) {
			Clamp(min.X, max.X, min.Y, max.Y, ref point);
		}

		public void ClampToBox(in Vector2D2 min, in Vector2D2 max, Vector2D2[] points) {
			// The start index and step both come from EmbeddedData, so which elements get clamped
			// depends on those values. Each visited element is changed in place through a ref to
			// its array slot, and a null array throws when Length is read.
			for (int i = EmbeddedData.ReadInt32(16); i < points.Length; i += EmbeddedData.ReadInt32(20)) {
				Clamp(min.X, max.X, min.Y, max.Y, ref points[i]);
			}
		}

		/// <summary>
		/// Pulls point into the box with corners (minX, minY) and (maxX, maxY); x is bounded by minX..maxX and y by minY..maxY.
		/// A NaN coordinate fails every comparison and passes through unchanged.
		/// </summary>
		private void Clamp(double minX, double maxX, double minY, double maxY, ref Vector2D2 point) {
			// X is tested against minX first, then maxX. With minX = 0 and maxX = 10, an X of -3
			// becomes 0, 12 becomes 10, and 5 stays 5. When minX > maxX, a value below minX takes
			// minX, even though that is above maxX.
			point.X = ((!(point.X < minX)) ? ((!(point.X > maxX)) ? point.X : maxX) : minX);
			point.Y = ((point.Y < minY) ? minY : ((!(point.Y > maxY)) ? point.Y : maxY));
			if (double.IsInfinity(point.X)) {
				point.X = (double.IsPositiveInfinity(point.X) ? maxX : minX);
			}
			if (double.IsInfinity(point.Y)) {
				point.Y = (double.IsPositiveInfinity(point.Y) ? maxY : minY);
			}
		}

		/// <summary>
		/// The test is inclusive on all four edges and expects min to be the low corner and max the
		/// high corner; with the corners reversed it returns false for every point.
		/// </summary>
		public bool IsInside(in Vector2D2 min, in Vector2D2 max, in Vector2D2 point) {
			return point.X >= min.X && point.X <= max.X && point.Y >= min.Y && point.Y <= max.Y;
		}

		public Vector2D2 Center(in Vector2D2 a, in Vector2D2 b) {
			// Each axis moves from a toward b by the difference divided by a value read from
			// EmbeddedData. The X and Y divisors are read separately, and a and b are never added
			// together.
			return new Vector2D2(a.X + (b.X - a.X) / EmbeddedData.ReadDouble(44), a.Y + (b.Y - a.Y) / EmbeddedData.ReadDouble(52));
		}

		public void ClampToBox(in FloatPoint min, in FloatPoint max, ref FloatPoint point) {
			Clamp(min.X, max.X, min.Y, max.Y, ref point);
		}

		public void ClampToBox(in FloatPoint min, in FloatPoint max, FloatPoint[] points) {
			// Walks the array with its own start and step from EmbeddedData, read separately from
			// the ones the Vector2D2 overload uses.
			for (int i = EmbeddedData.ReadInt32(60); i < points.Length; i += EmbeddedData.ReadInt32(64)) {
				Clamp(min.X, max.X, min.Y, max.Y, ref points[i]);
			}
		}

		private void Clamp(float minX, float maxX, float minY, float maxY, ref FloatPoint point) {
			// Follows the same order of comparisons as the double Clamp, and a NaN coordinate
			// still fails every test and passes through unchanged.
			point.X = ((!(point.X < minX)) ? ((!(point.X > maxX)) ? point.X : maxX) : minX);
			point.Y = ((point.Y < minY) ? minY : ((!(point.Y > maxY)) ? point.Y : maxY));
			// The float coordinate widens to double for the infinity test, which gives the same
			// answer as float.IsInfinity.
			if (double.IsInfinity(point.X)) {
				point.X = (float.IsPositiveInfinity(point.X) ? maxX : minX);
			}
			if (double.IsInfinity(point.Y)) {
				point.Y = (float.IsPositiveInfinity(point.Y) ? maxY : minY);
			}
		}

		public bool IsInside(in FloatPoint min, in FloatPoint max, in FloatPoint point) {
			return point.X >= min.X && point.X <= max.X && point.Y >= min.Y && point.Y <= max.Y;
		}

		public FloatPoint Center(in FloatPoint a, in FloatPoint b) {
			// Unlike the Vector2D2 form, this adds the coordinates before dividing, so two large
			// finite floats can sum to infinity before the divisor from EmbeddedData is applied.
			return new FloatPoint((a.X + b.X) / EmbeddedData.ReadSingle(88), (a.Y + b.Y) / EmbeddedData.ReadSingle(92));
		}

		/// <summary>
		/// Two closed ranges, each (low, high), overlap when neither ends before the other starts.
		/// </summary>
		private static bool RangesOverlap<T>(ValueTuple<T, T> a, ValueTuple<T, T> b) where T : IComparable<T> {
			// Ranges that only touch still count as overlapping. For (0, 2) and (2, 5), 0 <= 5 and
			// 2 <= 2, so the result is true.
			return a.Item1.CompareTo(b.Item2) <= 0 && b.Item1.CompareTo(a.Item2) <= 0;
		}

		public bool Overlaps(in Vector2D2 a, in Vector2D2 b, in Vector2D2 c, in Vector2D2 d) {
			// Each pair is read as (low, high), so a and c must be the low corners. The Y ranges
			// are compared only when the X ranges overlap. Boxes (0,0)-(2,2) and (2,1)-(5,3) share
			// the edge x = 2 and return true.
			if (RangesOverlap(new ValueTuple<double, double>(a.X, b.X), new ValueTuple<double, double>(c.X, d.X))) {
				return RangesOverlap(new ValueTuple<double, double>(a.Y, b.Y), new ValueTuple<double, double>(c.Y, d.Y));
			}
			return false;
		}

		public bool Overlaps(in FloatPoint a, in FloatPoint b, in FloatPoint c, in FloatPoint d) {
			if (RangesOverlap(new ValueTuple<float, float>(a.X, b.X), new ValueTuple<float, float>(c.X, d.X))) {
				return RangesOverlap(new ValueTuple<float, float>(a.Y, b.Y), new ValueTuple<float, float>(c.Y, d.Y));
			}
			return false;
		}

		private void SwapCorners<T>(ref ValueTuple<T, T> a, ref ValueTuple<T, T> b, out ValueTuple<T, T> c, out ValueTuple<T, T> d) where T : struct {
			// Builds c from a's first item and b's second, and d from b's first and a's second.
			// With a = (0,0) and b = (4,2), c = (0,2) and d = (4,0).
			c = new ValueTuple<T, T>(a.Item1, b.Item2);
			d = new ValueTuple<T, T>(b.Item1, a.Item2);
		}

		public void GetOtherCorners(in Vector2D2 a, in Vector2D2 b, out Vector2D2 c, out Vector2D2 d) {
			ValueTuple<double, double> a2 = new ValueTuple<double, double>(a.X, a.Y);
			ValueTuple<double, double> b2 = new ValueTuple<double, double>(b.X, b.Y);
			// Points go through tuples so that one generic routine can serve both coordinate
			// types. The corners come back in the same order as the swap example: (a.X, b.Y), then
			// (b.X, a.Y).
			SwapCorners(ref a2, ref b2, out var c2, out var d2);
			c = new Vector2D2(c2.Item1, c2.Item2);
			d = new Vector2D2(d2.Item1, d2.Item2);
		}

		public void GetOtherCorners(in FloatPoint a, in FloatPoint b, out FloatPoint c, out FloatPoint d) {
			ValueTuple<float, float> a2 = new ValueTuple<float, float>(a.X, a.Y);
			ValueTuple<float, float> b2 = new ValueTuple<float, float>(b.X, b.Y);
			SwapCorners(ref a2, ref b2, out var c2, out var d2);
			c = new FloatPoint(c2.Item1, c2.Item2);
			d = new FloatPoint(d2.Item1, d2.Item2);
		}

		/// <summary>
		/// Widens the box min..max by margin on each side; for min = (0,0), max = (4,2) and margin = (1,1) the result
		/// runs from (-1,-1) to (5,3). A negative margin shrinks the box and can leave it inverted.
		/// </summary>
		public Envelope<Vector2D2> Expand(in Vector2D2 min, in Vector2D2 max, in Vector2D2 margin) {
			return new Envelope<Vector2D2>(min - margin, max + margin);
		}

		public Envelope<FloatPoint> Expand(in FloatPoint min, in FloatPoint max, in FloatPoint margin) {
			// Widens the box the same way as the Vector2D2 overload, using FloatPoint's own
			// subtraction and addition operators in float arithmetic.
			return new Envelope<FloatPoint>(min - margin, max + margin);
		}

		public void Decompose(in Vector2D2 point, out double x, out double y) {
			x = point.X;
			y = point.Y;
		}

		public void Decompose(in FloatPoint point, out double x, out double y) {
			// Widening float to double is exact, so the outputs equal the stored coordinates.
			x = point.X;
			y = point.Y;
		}

		/// <summary>
		/// The span holds the start corner and then the end corner.
		/// </summary>
		public void Split(out Vector2D2 start, out Vector2D2 end, ReadOnlySpan<Vector2D2> corners) {
			// A span with fewer than two elements throws IndexOutOfRangeException here, and
			// elements after the second are ignored.
			start = corners[0];
			end = corners[1];
		}

		public void Split(out FloatPoint start, out FloatPoint end, ReadOnlySpan<FloatPoint> corners) {
			start = corners[0];
			end = corners[1];
		}

		public void Compose(double x, double y, out Vector2D2 point) {
			point = new Vector2D2(x, y);
		}

		public void Compose(double x, double y, out FloatPoint point) {
			// Narrowing to float rounds the value, and a double beyond float range becomes
			// infinity.
			point = new FloatPoint((float)x, (float)y);
		}

		bool IVectorOperations<Vector2D2>.IsInside(in Vector2D2 min, in Vector2D2 max, in Vector2D2 point) {
			// The interface members carry no logic of their own. Calls through
			// IVectorOperations<Vector2D2> reach the same public methods, so behaviour changes
			// belong in those methods.
			return IsInside(in min, in max, in point);
		}

		void IVectorOperations<Vector2D2>.ClampToBox(in Vector2D2 min, in Vector2D2 max, ref Vector2D2 point) {
			ClampToBox(in min, in max, ref point);
		}

		void IVectorOperations<Vector2D2>.ClampToBox(in Vector2D2 min, in Vector2D2 max, Vector2D2[] points) {
			ClampToBox(in min, in max, points);
		}

		void IVectorOperations<Vector2D2>.Decompose(in Vector2D2 point, out double x, out double y) {
			Decompose(in point, out x, out y);
		}

		Vector2D2 IVectorOperations<Vector2D2>.Center(in Vector2D2 a, in Vector2D2 b) {
			return Center(in a, in b);
		}

		bool IVectorOperations<Vector2D2>.Overlaps(in Vector2D2 a, in Vector2D2 b, in Vector2D2 c, in Vector2D2 d) {
			return Overlaps(in a, in b, in c, in d);
		}

		void IVectorOperations<Vector2D2>.GetOtherCorners(in Vector2D2 a, in Vector2D2 b, out Vector2D2 c, out Vector2D2 d) {
			GetOtherCorners(in a, in b, out c, out d);
		}

		Envelope<Vector2D2> IVectorOperations<Vector2D2>.Expand(in Vector2D2 min, in Vector2D2 max, in Vector2D2 margin) {
			return Expand(in min, in max, in margin);
		}

		bool IVectorOperations<FloatPoint>.IsInside(in FloatPoint min, in FloatPoint max, in FloatPoint point) {
			// Forwards to the public FloatPoint methods in the same way as the Vector2D2 members
			// above.
			return IsInside(in min, in max, in point);
		}

		void IVectorOperations<FloatPoint>.ClampToBox(in FloatPoint min, in FloatPoint max, ref FloatPoint point) {
			ClampToBox(in min, in max, ref point);
		}

		void IVectorOperations<FloatPoint>.ClampToBox(in FloatPoint min, in FloatPoint max, FloatPoint[] points) {
			ClampToBox(in min, in max, points);
		}

		void IVectorOperations<FloatPoint>.Decompose(in FloatPoint point, out double x, out double y) {
			Decompose(in point, out x, out y);
		}

		FloatPoint IVectorOperations<FloatPoint>.Center(in FloatPoint a, in FloatPoint b) {
			return Center(in a, in b);
		}

		bool IVectorOperations<FloatPoint>.Overlaps(in FloatPoint a, in FloatPoint b, in FloatPoint c, in FloatPoint d) {
			return Overlaps(in a, in b, in c, in d);
		}

		void IVectorOperations<FloatPoint>.GetOtherCorners(in FloatPoint a, in FloatPoint b, out FloatPoint c, out FloatPoint d) {
			GetOtherCorners(in a, in b, out c, out d);
		}

		Envelope<FloatPoint> IVectorOperations<FloatPoint>.Expand(in FloatPoint min, in FloatPoint max, in FloatPoint margin) {
			return Expand(in min, in max, in margin);
		}
	}
}
