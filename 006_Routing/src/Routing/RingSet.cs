/*
 * Stores polygon rings as one flat vertex list plus a parallel list of ring lengths, so each ring
 * is the slice that starts at the sum of the earlier sizes. The Add overloads turn a rectangle, a
 * cell list or rounded vectors into a ring and pass it to AddRing. RingLists and ToString read the
 * slices back in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
	/// <summary>
	/// A list of <see cref="CellIndex"/> that can be subdivided into (possibly) multiple rings.
	/// </summary>
	internal struct RingSet
	{
		internal List<CellIndex> Vertices;
		internal List<int> RingSizes;

		internal RingSet(List<CellIndex> vertices, List<int> ringSizes)
		{
			Vertices = vertices;
			RingSizes = ringSizes;
		}

		internal void Add(IntRect2 rect)
		{
			var points = rect.Corners;
			AddRing(points);
		}

		internal void Add(List<CellIndex> points)
		{
			AddRing(points);
		}

		internal void Add(List<Vector2> vectors)
		{
			var points = new List<CellIndex>(vectors.Count);
			foreach (var vector in vectors)
			{
				var cell = new CellIndex((int) Math.Round(vector.X), (int) Math.Round(vector.Y));

				// Consecutive vectors that round to the same cell collapse into one point, e.g.
				// (1.2, 0.4) then (0.8, -0.3) both give (1, 0).
				if (points.Any() && points.Last().Equals(cell))
					continue;

				points.Add(cell);
			}

			AddRing(points);
		}

		/// <param name="points">A list of points.</param>
		private void AddRing(List<CellIndex> points)
		{
			// Rings with fewer than three points are dropped without notice.
			if (points.Count >= 3)
			{
				if (Vertices == null)
				{
					// The first ring's list becomes the backing storage itself, so later rings are
					// appended to that same list.
					Vertices = points;
					RingSizes = new List<int> { points.Count };
				}
				else
				{
					Vertices.AddRange(points);
					RingSizes.Add(points.Count);
				}
			}
		}

		/// <summary>
		/// Flat list of points.
		/// </summary>
		public IList<CellIndex> Points => Vertices;

		/// <summary>
		/// The subdivisions (rings) of <see cref="Points"/>.
		/// </summary>
		[Obsolete("Use Rings instead; this property will be made internal soon")]
		public IList<int> Rings => RingSizes;

		/// <summary>
		/// Ring-ordered but structured list of points.
		/// </summary>
		public IEnumerable<IList<CellIndex>> RingLists
		{
			get
			{
				if (Vertices != null)
				{
					int offset = 0;

					foreach (var size in RingSizes)
					{
						// Sizes [4, 3] yield windows at offsets 0 and 4.
						yield return new ListWindow<CellIndex>(Vertices, offset, size);
						offset += size;
					}
				}
			}
		}

		public bool IsEmpty
		{
			get
			{
				// A default struct, whose Vertices is null, counts as empty.
				if (Vertices != null)
					return Vertices.Count == 0;

				return true;
			}
		}

		public override string ToString()
		{
			var builder = new System.Text.StringBuilder();
			var aaa = RingLists.ToList();
			builder.AppendLine($"RingCount={aaa.Count}");
			int index = 0;
			foreach (var ring in aaa)
			{
				builder.AppendLine($"Ring {index++}");
				foreach (var cell in ring)
					builder.AppendLine(cell.ToString());
			}
			return builder.ToString();
		}
	}
}
