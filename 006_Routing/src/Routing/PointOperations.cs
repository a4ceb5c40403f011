using System;
using System.Runtime.InteropServices;

namespace Routing {
	[ComVisible(false)]
	internal partial class PointOperations : IVectorOperations<Vector2D2>, IVectorOperations<FloatPoint> {
		public void Accumulate(in Vector2D2 a, in Vector2D2 b, ref Vector2D2 c) {
			Clamp(a.X, b.X, a.Y, b.Y, ref c);
		}

		public void Accumulate(in Vector2D2 a, in Vector2D2 b, Vector2D2[] c) {
			for (int num = EmbeddedData.ReadInt32(16); num < c.Length; num += EmbeddedData.ReadInt32(20)) {
				Clamp(a.X, b.X, a.Y, b.Y, ref c[num]);
			}
		}

		/// <summary>
		/// Pulls e into the box with corners (a, c) and (b, d); x is bounded by a..b and y by c..d.
		/// A NaN coordinate fails every comparison and passes through unchanged.
		/// </summary>
		private void Clamp(double a, double b, double c, double d, ref Vector2D2 e) {
			e.X = ((!(e.X < a)) ? ((!(e.X > b)) ? e.X : b) : a);
			e.Y = ((e.Y < c) ? c : ((!(e.Y > d)) ? e.Y : d));
			// An infinity that got past the comparisons is mapped to the matching box edge, so the
			// result is always finite when the bounds are finite.
			if (double.IsInfinity(e.X)) {
				e.X = (double.IsPositiveInfinity(e.X) ? b : a);
			}
			if (double.IsInfinity(e.Y)) {
				e.Y = (double.IsPositiveInfinity(e.Y) ? d : c);
			}
		}

		/// <summary>
		/// The test is inclusive on all four edges and expects a to be the low corner and b the
		/// high corner; with the corners reversed it returns false for every point.
		/// </summary>
		public bool IsInside(in Vector2D2 a, in Vector2D2 b, in Vector2D2 c) {
			return c.X >= a.X && c.X <= b.X && c.Y >= a.Y && c.Y <= b.Y;
		}

		public Vector2D2 Difference(in Vector2D2 a, in Vector2D2 b) {
			return new Vector2D2(a.X + (b.X - a.X) / EmbeddedData.ReadDouble(44), a.Y + (b.Y - a.Y) / EmbeddedData.ReadDouble(52));
		}

		public void Accumulate(in FloatPoint a, in FloatPoint b, ref FloatPoint c) {
			Clamp(a.X, b.X, a.Y, b.Y, ref c);
		}

		public void Accumulate(in FloatPoint a, in FloatPoint b, FloatPoint[] c) {
			for (int num = EmbeddedData.ReadInt32(60); num < c.Length; num += EmbeddedData.ReadInt32(64)) {
				Clamp(a.X, b.X, a.Y, b.Y, ref c[num]);
			}
		}

		private void Clamp(float a, float b, float c, float d, ref FloatPoint e) {
			e.X = ((!(e.X < a)) ? ((!(e.X > b)) ? e.X : b) : a);
			e.Y = ((e.Y < c) ? c : ((!(e.Y > d)) ? e.Y : d));
			// double.IsInfinity takes the widened float, which is still infinite exactly when the
			// float is.
			if (double.IsInfinity(e.X)) {
				e.X = (float.IsPositiveInfinity(e.X) ? b : a);
			}
			if (double.IsInfinity(e.Y)) {
				e.Y = (float.IsPositiveInfinity(e.Y) ? d : c);
			}
		}

		public bool IsInside(in FloatPoint a, in FloatPoint b, in FloatPoint c) {
			return c.X >= a.X && c.X <= b.X && c.Y >= a.Y && c.Y <= b.Y;
		}

		public FloatPoint Difference(in FloatPoint a, in FloatPoint b) {
			// The float version divides the sum of the coordinates, while the double version steps
			// from a toward b; both give the midpoint when the divisors read are 2, e.g. (1,3) and
			// (5,7) give (3,5).
			return new FloatPoint((a.X + b.X) / EmbeddedData.ReadSingle(88), (a.Y + b.Y) / EmbeddedData.ReadSingle(92));
		}

		/// <summary>
		/// Two closed ranges, each (low, high), overlap when neither ends before the other starts.
		/// </summary>
		private static bool RangesOverlap<T>(ValueTuple<T, T> a, ValueTuple<T, T> b) where T : IComparable<T> {
			return a.Item1.CompareTo(b.Item2) <= 0 && b.Item1.CompareTo(a.Item2) <= 0;
		}

		/// <summary>
		/// Two boxes, (a, b) and (c, d), pass when their x ranges overlap and their y ranges also
		/// overlap. The y test only runs after the x test succeeds.
		/// </summary>
		public bool IsCollinear(in Vector2D2 a, in Vector2D2 b, in Vector2D2 c, in Vector2D2 d) {
			if (RangesOverlap(new ValueTuple<double, double>(a.X, b.X), new ValueTuple<double, double>(c.X, d.X))) {
				return RangesOverlap(new ValueTuple<double, double>(a.Y, b.Y), new ValueTuple<double, double>(c.Y, d.Y));
			}
			return false;
		}

		public bool IsCollinear(in FloatPoint a, in FloatPoint b, in FloatPoint c, in FloatPoint d) {
			if (RangesOverlap(new ValueTuple<float, float>(a.X, b.X), new ValueTuple<float, float>(c.X, d.X))) {
				return RangesOverlap(new ValueTuple<float, float>(a.Y, b.Y), new ValueTuple<float, float>(c.Y, d.Y));
			}
			return false;
		}

		/// <summary>
		/// Given corners (x1, y1) and (x2, y2), yields the other two corners (x1, y2) and (x2, y1).
		/// The Item2 values trade places, so the two results can stand in for the same rectangle.
		/// </summary>
		private void SwapCorners<T>(ref ValueTuple<T, T> a, ref ValueTuple<T, T> b, out ValueTuple<T, T> c, out ValueTuple<T, T> d) where T : struct {
			c = new ValueTuple<T, T>(a.Item1, b.Item2);
			d = new ValueTuple<T, T>(b.Item1, a.Item2);
		}

		public void Intersect(in Vector2D2 a, in Vector2D2 b, out Vector2D2 c, out Vector2D2 d) {
			ValueTuple<double, double> a2 = new ValueTuple<double, double>(a.X, a.Y);
			ValueTuple<double, double> b2 = new ValueTuple<double, double>(b.X, b.Y);
			SwapCorners(ref a2, ref b2, out var c2, out var d2);
			c = new Vector2D2(c2.Item1, c2.Item2);
			d = new Vector2D2(d2.Item1, d2.Item2);
		}

		public void Intersect(in FloatPoint a, in FloatPoint b, out FloatPoint c, out FloatPoint d) {
			ValueTuple<float, float> a2 = new ValueTuple<float, float>(a.X, a.Y);
			ValueTuple<float, float> b2 = new ValueTuple<float, float>(b.X, b.Y);
			SwapCorners(ref a2, ref b2, out var c2, out var d2);
			c = new FloatPoint(c2.Item1, c2.Item2);
			d = new FloatPoint(d2.Item1, d2.Item2);
		}

		/// <summary>
		/// Widens the box a..b by c on each side; for a = (0,0), b = (4,2) and c = (1,1) the result
		/// runs from (-1,-1) to (5,3). A negative c shrinks the box and can leave it inverted.
		/// </summary>
		public Envelope<Vector2D2> Blend(in Vector2D2 a, in Vector2D2 b, in Vector2D2 c) {
			return new Envelope<Vector2D2>(a - c, b + c);
		}

		public Envelope<FloatPoint> Blend(in FloatPoint a, in FloatPoint b, in FloatPoint c) {
			return new Envelope<FloatPoint>(a - c, b + c);
		}

		public void ToPolar(in Vector2D2 a, out double b, out double c) {
			b = a.X;
			c = a.Y;
		}

		/// <summary>
		/// The float coordinates are widened to double, so no precision is lost here.
		/// </summary>
		public void ToPolar(in FloatPoint a, out double b, out double c) {
			b = a.X;
			c = a.Y;
		}

		/// <summary>
		/// The span holds the start corner and then the end corner.
		/// </summary>
		public void Split(out Vector2D2 a, out Vector2D2 b, ReadOnlySpan<Vector2D2> c) {
			a = c[0];
			b = c[1];
		}

		public void Split(out FloatPoint a, out FloatPoint b, ReadOnlySpan<FloatPoint> c) {
			a = c[0];
			b = c[1];
		}

		public void Compose(double a, double b, out Vector2D2 c) {
			c = new Vector2D2(a, b);
		}

		public void Compose(double a, double b, out FloatPoint c) {
			// The narrowing casts round to float precision, and values outside the float range
			// become infinity.
			c = new FloatPoint((float)a, (float)b);
		}

		/// <summary>
		/// The explicit interface members below only forward to the public overloads so that each
		/// element type resolves to its own implementation.
		/// </summary>
		bool IVectorOperations<Vector2D2>.IsInside(in Vector2D2 a, in Vector2D2 b, in Vector2D2 c) {
			return IsInside(in a, in b, in c);
		}

		void IVectorOperations<Vector2D2>.Accumulate(in Vector2D2 a, in Vector2D2 b, ref Vector2D2 c) {
			Accumulate(in a, in b, ref c);
		}

		void IVectorOperations<Vector2D2>.Accumulate(in Vector2D2 a, in Vector2D2 b, Vector2D2[] c) {
			Accumulate(in a, in b, c);
		}

		void IVectorOperations<Vector2D2>.ToPolar(in Vector2D2 a, out double b, out double c) {
			ToPolar(in a, out b, out c);
		}

		Vector2D2 IVectorOperations<Vector2D2>.Difference(in Vector2D2 a, in Vector2D2 b) {
			return Difference(in a, in b);
		}

		bool IVectorOperations<Vector2D2>.IsCollinear(in Vector2D2 a, in Vector2D2 b, in Vector2D2 c, in Vector2D2 d) {
			return IsCollinear(in a, in b, in c, in d);
		}

		void IVectorOperations<Vector2D2>.Intersect(in Vector2D2 a, in Vector2D2 b, out Vector2D2 c, out Vector2D2 d) {
			Intersect(in a, in b, out c, out d);
		}

		Envelope<Vector2D2> IVectorOperations<Vector2D2>.Blend(in Vector2D2 a, in Vector2D2 b, in Vector2D2 c) {
			return Blend(in a, in b, in c);
		}

		bool IVectorOperations<FloatPoint>.IsInside(in FloatPoint a, in FloatPoint b, in FloatPoint c) {
			return IsInside(in a, in b, in c);
		}

		void IVectorOperations<FloatPoint>.Accumulate(in FloatPoint a, in FloatPoint b, ref FloatPoint c) {
			Accumulate(in a, in b, ref c);
		}

		void IVectorOperations<FloatPoint>.Accumulate(in FloatPoint a, in FloatPoint b, FloatPoint[] c) {
			Accumulate(in a, in b, c);
		}

		void IVectorOperations<FloatPoint>.ToPolar(in FloatPoint a, out double b, out double c) {
			ToPolar(in a, out b, out c);
		}

		FloatPoint IVectorOperations<FloatPoint>.Difference(in FloatPoint a, in FloatPoint b) {
			return Difference(in a, in b);
		}

		bool IVectorOperations<FloatPoint>.IsCollinear(in FloatPoint a, in FloatPoint b, in FloatPoint c, in FloatPoint d) {
			return IsCollinear(in a, in b, in c, in d);
		}

		void IVectorOperations<FloatPoint>.Intersect(in FloatPoint a, in FloatPoint b, out FloatPoint c, out FloatPoint d) {
			Intersect(in a, in b, out c, out d);
		}

		Envelope<FloatPoint> IVectorOperations<FloatPoint>.Blend(in FloatPoint a, in FloatPoint b, in FloatPoint c) {
			return Blend(in a, in b, in c);
		}
	}
}
