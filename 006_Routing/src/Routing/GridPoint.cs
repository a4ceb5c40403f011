using System;

namespace Routing
{
	/// <summary>
	/// A whole-pixel point on the planner's screen grid.
	/// </summary>
	internal struct GridPoint : IEquatable<GridPoint>
	{
		public int X;

		public int Y;

		public GridPoint(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// The pixel nearest to a projected point.
		/// </summary>
		public GridPoint(FloatPoint point)
			: this((int)Math.Round(point.X), (int)Math.Round(point.Y))
		{
		}

		public static readonly GridPoint Zero = new GridPoint(0, 0);

		public static readonly GridPoint Invalid = new GridPoint(int.MinValue, int.MinValue);

		public bool Equals(GridPoint other)
		{
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is GridPoint other && Equals(other);
		}

		public override int GetHashCode()
		{
			return (X * 397) ^ Y;
		}
	}
}
