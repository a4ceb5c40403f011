using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Routing
{
	#region Working with lists

	/// <summary>
	/// A set of lines stored as one flat list of points plus the number of points in each line.
	/// </summary>
	[Obsolete("Don't use this in new code")]
	internal struct PolylineSet
	{
		// Backing stores for the public properties
		private List<FloatPoint> _Points;
		private List<int> _Lines;

		public PolylineSet(List<FloatPoint> p1, List<int> p2)
		{
			_Points = p1;
			_Lines = p2;
		}

		/// <summary>
		/// All the points in this structure including connecting points.
		/// </summary>
		public IList<FloatPoint> Points
		{
			get
			{
				return _Points;
			}
		}

		/// <summary>
		/// The number of points in each line of this structure.
		/// </summary>
		[Obsolete("Use the Lines property instead of iterating this yourself. This property will be made internal soon")]
		public IList<int> LineSizes
		{
			get
			{
				return _Lines;
			}
		}

		/// <summary>
		/// Iterates the lines in this structure.
		/// </summary>
		public IEnumerable<IList<FloatPoint>> Lines
		{
			get
			{
				if (IsEmpty)
					yield break;
				int start = 0;
				// Each entry is a point count, so the running sum is the start offset of the next
				// line; with sizes 2,3 the second line begins at index 2.
				foreach (int each_index in _Lines)
				{
					var line = new ReadOnlySlice<FloatPoint>(_Points, start, each_index);
					start = start + each_index;
					yield return line;
				}
			}
		}

		/// <summary>
		/// Adds a segment from a to b. When a is the last point of the last line, b extends that line;
		/// otherwise the segment starts a new line.
		/// </summary>
		internal void AddSegment(FloatPoint a, FloatPoint b)
		{
			// If the lists are null, they have never been initialized
			if (this._Points == null)
			{
				this._Points = new List<FloatPoint>();
				this._Lines = new List<int>();
			}

			// If there's never been points, add both and call it a day
			if (!this._Points.HasItems())
			{
				this._Points.Add(a);
				this._Points.Add(b);
				this._Lines.Add(2);
			}
			// The segment doesn't continue the last line, so it starts a new one
			else if (isDifferent(this._Points.LastItem(), a))
			{
				// A last line of two coinciding points is reused
				if (this._Lines.LastItem() == 2)
				{
					// A two-point last line whose points coincide carries no length, so the new
					// segment overwrites it instead of leaving a degenerate line behind.
					if (!isDifferent(this._Points[this._Points.Count - 2], this._Points.LastItem()))
					{
						this._Points[this._Points.Count - 2] = a;
						this._Points[this._Points.Count - 1] = b;
						return;
					}
				}
				this._Points.Add(a);
				this._Points.Add(b);
				this._Lines.Add(2);
			}
			else if (isDifferent(this._Points.LastItem(), b))
			{
				// Only b is appended because a equals the previous end point; if b also equals it,
				// nothing is added and the line stays unchanged.
				this._Points.Add(b);
				this._Lines[this._Lines.Count - 1] = this._Lines[this._Lines.Count - 1] + 1;
			}
		}

		private static bool isDifferent(FloatPoint a, FloatPoint b)
		{
			float diffx = a.X - b.X;
			float diffy = a.Y - b.Y;
			// Points count as equal only when both coordinates differ by at most 1e-8, which for
			// floats of ordinary size means nearly bit-equal.
			if (Math.Abs(diffx) > 0.00000001F)
				return true;
			if (Math.Abs(diffy) > 0.00000001F)
				return true;
			return false;
		}

		/// <summary>
		/// Removes the last line if it has fewer than two points or its two points coincide.
		/// </summary>
		internal void TrimLast()
		{
			if (this._Lines != null)
			{
				if (this._Lines.HasItems())
				{
					// A line of fewer than two points is dropped outright; a two-point line is
					// dropped only when its ends coincide.
					if (this._Lines.LastItem() < 2 || this._Lines.LastItem() == 2 && !isDifferent(this._Points[this._Points.Count - 2], this._Points.LastItem()))
					{
						// Removes exactly the points counted by the last size, keeping the flat
						// point list and the size list in step.
						this._Points.RemoveRange(this._Points.Count - this._Lines.LastItem(), this._Lines.LastItem());
						this._Lines.RemoveAt(this._Lines.Count - 1);
					}
				}
			}
		}

		public bool IsEmpty { get { return this._Points == null || this._Points.Count == 0; } }

		public bool IsDisabled => IsEmpty;

		internal void EnsureCapacity(int capacity)
		{
			if (this._Points == null)
			{
				this._Points = new List<FloatPoint>(capacity);
				// Both lists are created together so later code can rely on _Lines being non-null
				// whenever _Points is.
				this._Lines = new List<int>();
				return;
			}
			// Capacity grows by the given amount on top of the current capacity, not to it.
			this._Points.Capacity += capacity;
		}

		public override string ToString()
		{
			// Materialized once so the line count and the printed lines come from the same pass.
			var lcount = Lines.ToList();
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Format("-- start with {0} lines", lcount.Count));
			int i = 1;
			foreach (var line in lcount)
			{
				sb.AppendLine(string.Format("-- Line {0}", i++));
				foreach (var point in line)
				{
					sb.AppendLine(point.ToString());
				}
			}
			return sb.ToString();
		}
	}

	internal static class ListExtensions
	{
		public static T FirstItem<T>(this List<T> l)
		{
			return l[0];
		}

		public static int IndexWhere<T>(this List<T> l, Func<T, bool> fn)
		{
			for (int i = 0; i < l.Count; i += 1)
			{
				if (fn(l[i]))
					return i;
			}
			return -1;
		}

		public static T LastItem<T>(this List<T> l)
		{
			return l[l.Count - 1];
		}

		public static bool HasItems<T>(this List<T> l)
		{
			return l.Count > 0;
		}
	}

	#endregion

	[MarkerAttribute4]
	sealed class MarkerAttribute4 : Attribute { }

	class NoteAttribute : Attribute
	{
		public NoteAttribute(string reason) { }
	}

	[MarkerAttribute4]
	sealed class PrimaryAttribute : Attribute { }

	[MarkerAttribute4]
	sealed class SecondaryAttribute : Attribute { }
}
