using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Routing
{
	/// <summary>
	/// Implements the iterative Douglas-Peucker (RDP) algorithm.
	/// </summary>
	/// <remarks>
	/// http://en.wikipedia.org/wiki/Ramer-Douglas-Peucker_algorithm
	/// </remarks>
	[ComVisible(false)]
	internal static partial class LineSimplifier
	{
		/// <summary>
		/// Walks a list and decides which elements to keep.
		/// </summary>
		/// <param name="points">The list to perform the reduction on.</param>
		/// <param name="distance">The delegate function that calculates the distance to the line.</param>
		/// <param name="threshold">The threshold that determines whether to retain or drop the item from the list.</param>
		/// <param name="keep">The delegate function called for each item that is kept.</param>
		/// <param name="drop">The delegate function called for each item that is omitted.</param>
		/// <typeparam name="A">The type of elements to reduce.</typeparam>
		public static void ClassifyPoints<A>
		(
			IEnumerable<A> points,
			DistanceMetric<A> distance,
			double threshold,
			Action<A> keep,
			Action<A> drop = null
		)
		{
			/* Local Variables */
			var list = points.ToList();
			// Every point gets one flag, false until marked kept; an empty input returns at
			// once, since there is no point to mark.
			Int32 count = list.Count;
			if (count == 0)
			{
				return;
			}
			var kept = new BitArray(count);
			Int32 start = EmbeddedData.ReadInt32(148);
			// The end index is offset from the count, so it follows the list length; a single
			// point makes start and end the same slot.
			Int32 end = count - EmbeddedData.ReadInt32(152);
			var stack = new Stack<Int32>();
			// Both endpoints take the same flag, so the first and last points share one fate
			// however the threshold is set.
			var mark = EmbeddedData.ReadInt32(156) != 0;
			kept[start] = mark;
			kept[end] = mark;

			/* Execute */
			// While there is a point that has not been processed ...
			while (end > EmbeddedData.ReadInt32(184))
			{
				// Find the furthest point.
				Double furthest = EmbeddedData.ReadDouble(160);
				// The index stays at its initial value when no interior point beats the starting
				// distance, e.g. a segment of two adjacent points.
				Int32 index = EmbeddedData.ReadInt32(168);
				// Only the points strictly between start and end are measured; the endpoints are
				// already decided.
				for (Int32 k = start + EmbeddedData.ReadInt32(172); k < end; k += EmbeddedData.ReadInt32(176))
				{
					// The metric is called as (point, segment start, segment end); a custom metric
					// must keep that order.
					var dt = distance(list[k], list[start], list[end]);
					// Strict comparison, so on a tie the earliest point in the range wins.
					if (dt > furthest)
					{
						index = k;
						furthest = dt;
					}
				}

				// Is the furthest point from the start-finish line above the threshold?
				if (furthest > threshold)
				{
					// Keep the point.
					kept[index] = EmbeddedData.ReadInt32(180) != 0;
					// Start is pushed before the split index so the pops below come back as end
					// first, then start, restoring the right-hand half.
					stack.Push(start);
					// Only the left half is narrowed next; the pushed pair brings back the half to
					// the right of the split once the left half settles.
					stack.Push(index);
					start = index;
				}
				else
				{
					// The segment is done; resume the previous one.
					if (stack.Count == 0)
					{
						// No more points to process.
						break;
					}
					// Pops reverse the push order: the top is the split index, which becomes the
					// new end.
					end = stack.Pop();
					start = stack.Pop();
				}
			}

			// Execute delegates to hand the caller the points kept and tossed away.
			for (Int32 i = EmbeddedData.ReadInt32(188); i < count; i += EmbeddedData.ReadInt32(196))
			{
				// Each point goes to exactly one delegate, in input order, once the whole list is
				// classified.
				var action = kept[i] ? keep : drop;
				if (action == null)
				{
					// A null drop delegate just skips dropped points; a null keep delegate skips
					// kept points the same way.
					continue;
				}

				// The delegates run only after classification, so they may change the caller's
				// collection without disturbing the walk, which uses its own copy.
				action(list[i]);
			}
		}

		/// <summary>
		/// Walks a list and decides which elements to keep.
		/// </summary>
		/// <param name="points">The list to perform the reduction on.</param>
		/// <param name="threshold">The threshold that determines whether to retain or drop the item from the list.</param>
		/// <param name="keep">The delegate function called for each item that is kept.</param>
		/// <param name="drop">The delegate function called for each item that is omitted.</param>
		/// <typeparam name="A">The type of the items in the list.</typeparam>
		public static void ClassifyPoints<A>(IEnumerable<A> points, Double threshold, Action<A> keep, Action<A> drop = null)
		{
			// This overload fixes the metric to SquaredSegmentDistance, so the threshold is
			// compared against a squared distance and not a plain distance.
			LineSimplifier.ClassifyPoints(points, new DistanceMetric<A>(Metrics.SquaredSegmentDistance<A>), threshold, keep, drop);
		}

		/// <summary>
		/// Walks a list and reduces the number of elements.
		/// </summary>
		/// <param name="points">The list to perform the reduction on.</param>
		/// <param name="distance">The delegate function that calculates the distance to the line.</param>
		/// <param name="threshold">The threshold that determines whether to retain or drop the item from the list.</param>
		/// <typeparam name="A">The type of items in the list.</typeparam>
		/// <returns>A new list containing the points kept.</returns>
		public static IList<A> Simplify<A>(IEnumerable<A> points, DistanceMetric<A> distance, Double threshold)
		{
			// The list only fills through the keep delegate; dropped points are discarded because
			// no drop delegate is passed.
			var r = new List<A>();
			LineSimplifier.ClassifyPoints(points, distance, threshold, r.Add);
			return r;
		}

		/// <summary>
		/// Walks a list and reduces the number of elements.
		/// </summary>
		/// <param name="points">The list to perform the reduction on.</param>
		/// <param name="threshold">The threshold that determines whether to retain or drop the item from the list.</param>
		/// <typeparam name="A">The type of items in the list.</typeparam>
		/// <returns>A new list containing the points kept.</returns>
		public static IList<A> Simplify<A>(IEnumerable<A> points, Double threshold)
		{
			var r = new List<A>();
			LineSimplifier.ClassifyPoints(points, threshold, r.Add);
			return r;
		}

		/// <summary>
		/// Walks a list and reduces the number of elements.
		/// </summary>
		/// <param name="points">The list to perform the reduction on.</param>
		/// <param name="selector">The selector to get the position to perform the calculations on.</param>
		/// <param name="threshold">The threshold that determines whether to retain or drop the item from the list.</param>
		/// <typeparam name="A">The type of items in the list.</typeparam>
		/// <typeparam name="T1">The type returned when selecting the position from an element.</typeparam>
		/// <returns>A new list containing the points kept.</returns>
		public static IList<A> Simplify<A, T1>
		(
			IEnumerable<A> points,
			Func<A, T1> selector,
			Double threshold
		)
		{
			var r = new List<A>();
			// The selector runs once per element as the sequence is copied, not once per distance
			// call.
			LineSimplifier.ClassifyPoints(points, selector, threshold, r.Add);
			return r;
		}

		/// <summary>
		/// Walks a list and decides which elements to keep.
		/// </summary>
		/// <param name="points">The list to perform the reduction on.</param>
		/// <param name="selector">The selector to get the position to perform the calculations on.</param>
		/// <param name="threshold">The threshold that determines whether to retain or drop the item from the list.</param>
		/// <param name="keep">The delegate function called for each item that is kept.</param>
		/// <param name="drop">The delegate function called for each item that is omitted.</param>
		/// <typeparam name="A">The type of elements to reduce.</typeparam>
		/// <typeparam name="T1">The type returned when selecting the position from an element.</typeparam>
		public static void ClassifyPoints<A, T1>
		(
			IEnumerable<A> points,
			Func<A, T1> selector,
			Double threshold,
			Action<A> keep,
			Action<A> drop = null
		)
		{
			/* Local Variables */
			var q = new {selector};
			// Each element is wrapped with its selected position so the threshold-only overload
			// and its default metric can measure the pairs; the wrappers are unwrapped again
			// before the caller's delegates run.
			LineSimplifier.ClassifyPoints
			(
				points.Select(i => new PointWeight<A, T1>(i, q.selector(i))),
				threshold,
				ToPointWeightAction<A, T1>(keep),
				ToPointWeightAction<A, T1>(drop)
			);
		}

		/// <summary>
		/// Bends an action on an element of type 'A' to match an element of type 'PointWeight{A, T1}'.
		/// </summary>
		/// <param name="action">The action on an element of type 'A'.</param>
		/// <typeparam name="A">The type of the wrapped element in 'PointWeight{A, T1}'.</typeparam>
		/// <typeparam name="T1">The type of the selected position.</typeparam>
		private static Action<PointWeight<A, T1>> ToPointWeightAction<A, T1>(Action<A> action)
		{
			/* Local Variables */
			var b = new {action};

			/* Execute */
			return b.action != null ? new Action<PointWeight<A, T1>>(e => b.action(e.Point))
				: null;
		}

		/// <summary>
		/// A container for distance functions.
		/// </summary>
		public static partial class Metrics
		{
			/// <summary>
			/// The same measure for elements that are value sets: the squared cross product of
			/// q - p0 and p1 - p0 over the squared segment length, in two or three dimensions.
			/// </summary>
			public static Double SquaredSegmentDistance<A>(A q, A p0, A p1)
			{
				Double[] a = ((IValueSet<Double>)q).Values, b = ((IValueSet<Double>)p0).Values, c = ((IValueSet<Double>)p1).Values;
				if (a.Length < 3)
					return SquaredSegmentDistance((a[0], a[1]), (b[0], b[1]), (c[0], c[1]));
				Double ux = c[0] - b[0], uy = c[1] - b[1], uz = c[2] - b[2];
				Double vx = a[0] - b[0], vy = a[1] - b[1], vz = a[2] - b[2];
				Double n = ux * ux + uy * uy + uz * uz;
				if (n == 0d)
					return vx * vx + vy * vy + vz * vz;
				Double cx = vy * uz - vz * uy, cy = vz * ux - vx * uz, cz = vx * uy - vy * ux;
				return (cx * cx + cy * cy + cz * cz) / n;
			}

			/// <summary>
			/// Calculates the distance from a point to a line that crosses over two other points.
			/// </summary>
			/// <param name="q">The point to calculate its distance from the line.</param>
			/// <param name="p0">The point that defines one end of the line.</param>
			/// <param name="p1">The point that defines the other end of the line.</param>
			/// <returns>The distance of the point 'q' from the line that crosses over points 'p0' and 'p1'.</returns>
			public static Double PerpendicularDistance(FloatPoint q, FloatPoint p0, FloatPoint p1)
			{
				// The algorithm is: It follows the Euclid's formula.
				var denominator = p1.DistanceTo(ref p0);
				// The numerator is twice the triangle area of q, p0 and p1; dividing by the base
				// length gives the height. Coinciding p0 and p1 make the denominator zero.
				return Math.Abs(
					       q.X * (p1.Y - p0.Y) -
					       q.Y * (p1.X - p0.X) + p1.X * p0.Y - p1.Y * p0.X) / denominator;
			}

			/// <summary>
			/// Calculates the squared distance of a point from the line that crosses over two other points.
			/// </summary>
			/// <param name="q">The point to measure.</param>
			/// <param name="p0">The point that defines one end of the line.</param>
			/// <param name="p1">The point that defines the other end of the line.</param>
			/// <returns>The squared distance of the point 'q' from the line, or from 'p0' when 'p0' and 'p1' coincide.</returns>
			public static Double SquaredSegmentDistance
				((Double X, Double Y) q, (Double X, Double Y) p0, (Double X, Double Y) p1)
			{
				// i and j form the segment vector, and n is its squared length.
				var i = p1.X - p0.X;
				var j = p1.Y - p0.Y;
				var n = (i * i) + (j * j);
				// When both ends coincide there is no line to measure against, so the squared
				// distance to p0 is returned.
				if (n == EmbeddedData.ReadDouble(1200))
				{
					var s = q.X - p0.X;
					// j is reused here for the y offset of q from p0.
					j = q.Y - p0.Y;
					return (s * s) + (j * j);
				}
				// The squared cross product is divided by the squared length, giving the squared
				// distance to the line. Example: q (0,1), p0 (0,0), p1 (2,0) gives 4 / 4 = 1.
				var c = (q.X * (p1.Y - p0.Y)) -
					(q.Y * (p1.X - p0.X)) + p1.X * p0.Y - p1.Y * p0.X;
				return (c * c) / n;
			}
		}

		/// <summary>
		/// An element paired with the position selected from it.
		/// </summary>
		private partial struct PointWeight<A, T1> : IValueSet<Double>
		{
			public A Point;

			/// <summary>
			/// The position is the value measured by the metric; Point is what the caller sees.
			/// </summary>
			private T1 Position;

			public PointWeight(A point, T1 position)
			{
				Point = point;
				Position = position;
			}

			/// <summary>
			/// The values of the selected position, which must itself be a value set.
			/// </summary>
			public Double[] Values
			{
				get { return ((IValueSet<Double>)Position).Values; }
			}
		}

		/// <summary>
		/// Calculates the distance of point 'q' from the line that crosses over points 'p0' and 'p1'.
		/// </summary>
		public delegate double DistanceMetric<in A>(A q, A p0, A p1);
	}
}
