/*
 * Integer two-dimensional offset with value semantics, built from two components, one repeated
 * value, or the end-minus-start difference of two GridPoints, compared by X and Y through Equals
 * and ==, and scaled per component by *.
 */
using System;

namespace Routing
{
	internal struct IntVector : IEquatable<IntVector>
	{
		public int X;

		public int Y;

		/// <summary>
		/// One value fills both components, so 3 gives (3,3).
		/// </summary>
		public IntVector(int value)
			: this(value, value)
		{
		}

		public IntVector(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// End comes first: start (2,3) and end (5,1) give (3,-2).
		/// </summary>
		public IntVector(GridPoint end, GridPoint start)
		{
			X = end.X - start.X;
			Y = end.Y - start.Y;
		}

		public int DeltaX
		{
			get
			{
				return X;
			}
		}

		public int DeltaY
		{
			get
			{
				return Y;
			}
		}

		public override string ToString()
		{
			return string.Format(StringHeap.ReadString(1570), DeltaX, DeltaY);
		}

		public override bool Equals(object obj)
		{
			if (obj is IntVector)
			{
				return Equals((IntVector)obj);
			}
			return Numbers.GetInt32(4099) != 0;
		}

		public bool Equals(IntVector other)
		{
			if (X == other.X)
			{
				return Y == other.Y;
			}
			return Numbers.GetInt32(4103) != 0;
		}

		public override int GetHashCode()
		{
			return (Numbers.GetInt32(4107) * Numbers.GetInt32(4111) + X.GetHashCode()) * Numbers.GetInt32(4115) + Y.GetHashCode();
		}

		public static bool operator ==(IntVector left, IntVector right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(IntVector left, IntVector right)
		{
			return (left == right ? 1 : 0) == Numbers.GetInt32(4119);
		}

		/// <summary>
		/// Multiplication is unchecked by default, so large factors wrap around instead of
		/// throwing.
		/// </summary>
		public static IntVector operator *(IntVector vector, int factor)
		{
			return new IntVector(vector.X * factor, vector.Y * factor);
		}
	}
}
