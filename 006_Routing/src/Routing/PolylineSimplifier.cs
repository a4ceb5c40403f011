/*
 * Thins a sequence of items to those that shape it, in the style of Douglas–Peucker. Between two
 * kept endpoints, the item with the largest measure is kept when that measure exceeds the
 * tolerance, and the span is split there. The other overloads supply ProjectionMath.ResidualNorm
 * as the measure, collect kept items into a list, or use KeyedItem so that a selected key drives
 * the measure while callbacks receive the original item. Callbacks run after the whole pass, in
 * input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	internal static class PolylineSimplifier
	{
		public static void Simplify<T>(IEnumerable<T> items, AreaMeasure<T> measure, double tolerance, Action<T> keep, Action<T> drop = null)
		{
			// The sequence is enumerated once here so that items can be read by index.
			var list = items.ToList();
			var count = list.Count;
			if (count == 0)
				return;
			var kept = new System.Collections.BitArray(count);
			var start = 0;
			var end = count - 1;
			var stack = new Stack<int>();
			// The first and last items are marked kept before any splitting; with one item, both
			// indexes are 0.
			kept[start] = kept[end] = true;
			// With a single item, end is 0, so the loop is skipped.
			while (end > 0)
			{
				var maxDistance = 0.0;
				var maxIndex = 0;

				for (var index = start + 1; index < end; index++)
				{
					var distance = measure(list[index], list[start], list[end]);
					// Because the test is strict and starts from 0, a span whose measures are all
					// zero is never split, and on ties the earliest index wins.
					if (distance > maxDistance)
					{
						maxIndex = index;
						maxDistance = distance;
					}
				}

				// With ResidualNorm the measure is a squared distance, so the tolerance is in
				// squared units.
				if (maxDistance > tolerance)
				{
					kept[maxIndex] = true;
					stack.Push(start);
					// Pushing start and then maxIndex defers the left span; the right span
					// maxIndex..end runs next, and popping yields end before start.
					stack.Push(maxIndex);
					start = maxIndex;
				}
				else
				{
					if (stack.Count == 0)
						break;
					end = stack.Pop();
					start = stack.Pop();
				}
			}

			// A null drop is skipped by ?., so only kept items are reported.
			for (var index = 0; index < count; index++)
			{
				(kept[index] ? keep : drop)?.Invoke(list[index]);
			}
		}

		private static bool IsNonZero(double value)
		{
			return value != 0;
		}

		public static void Simplify<T>(
				IEnumerable<T> items,
				double tolerance,
				Action<T> keep,
				Action<T> drop = null)
				where T : IItemSource<double>
		{
			Simplify(items, ProjectionMath.ResidualNorm<T>, tolerance, keep, drop);
		}

		public static IList<T> Simplify<T>(
				IEnumerable<T> items,
				double tolerance)
				where T : IItemSource<double>

		{
			var result = new List<T>();
			Simplify(items, tolerance, result.Add);
			return result;
		}

		public static IList<T> Simplify<T, TKey>(
				IEnumerable<T> items,
				Func<T, TKey> selector,
				double tolerance)
				where TKey : IItemSource<double>

		{
			var result = new List<T>();
			Simplify(items, selector, tolerance, result.Add);
			return result;
		}

		public static void Simplify<T, TKey>(
				IEnumerable<T> items,
				Func<T, TKey> selector,
				double tolerance,
				Action<T> keep,
				Action<T> drop = null)
				where TKey : IItemSource<double>
		{
			Simplify(
				items.Select(item => new KeyedItem<T, TKey>(item, selector(item))),
				tolerance,
				WrapAction<T, TKey>(keep),
				WrapAction<T, TKey>(drop)
			);
		}

		private static Action<KeyedItem<T, TKey>>
		WrapAction<T, TKey>(Action<T> action)
			where TKey : IItemSource<double>
		{
			// A null action stays null, so an omitted drop still means no callback.
			if (action == null)
				return null;
			return item => action(item.Value);
		}

		public static class ProjectionMath
		{
			/// <summary>
			/// Returns the squared distance from the point to the segment, with the projection
			/// ratio clamped: above 1 uses the end, between 0 and 1 the foot of the perpendicular,
			/// otherwise the start. For example, start (0,0), end (2,0) and point (1,1) give dot 2,
			/// length squared 4, ratio 0.5, foot (1,0) and result 1.
			/// </summary>
			public static double ResidualNorm<T>(T point, T lineStart, T lineEnd)
				where T : IItemSource<double>
			{
				var pointItems = point.Items;
				var dimension = pointItems.Length;
				var startItems = lineStart.Items;
				var endItems = lineEnd.Items;
				var direction = endItems.Zip(startItems, (x, y) => x - y).ToArray();

				// When start and end coincide, the distance is measured to the start.
				if (direction.Any(IsNonZero))
				{
					var dot = pointItems.Zip(startItems, (x, y) => x - y).Zip(direction, (x, y) => x * y).Sum();
					var lengthSquared = direction.Sum(x => x * x);
					var ratio = dot / lengthSquared;
					if (ratio > 1)
						startItems = endItems;
					else if (ratio > 0)
					{
						for (int index = 0; index < dimension; index++)
						{
							startItems[index] += direction[index] * ratio;
						}
					}
				}

				for (int index = 0; index < dimension; index++)
				{
					direction[index] = pointItems[index] - startItems[index];
				}

				return direction.Sum(x => x * x);
			}
		}

		/// <summary>
		/// Reports the key's coordinates as its own Items and carries the original item in Value
		/// for the callbacks.
		/// </summary>
		private struct KeyedItem<T, TKey> : IItemSource<double>
				where TKey : IItemSource<double>
		{
			public readonly T Value;
			private readonly TKey key;

			public KeyedItem(
					T value,
					TKey key)
			{
				Value = value;
				this.key = key;
			}

			public double[] Items => key.Items;
		}

		public delegate double AreaMeasure<in T>(T point, T lineStart, T lineEnd);
	}
}
