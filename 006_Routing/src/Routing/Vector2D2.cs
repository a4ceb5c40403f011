/*
 * Double-precision two-dimensional vector with addition, subtraction, Euclidean distance, absolute
 * value per component and value equality; Horizontal and Vertical read X and Y, and Deconstruct
 * allows var (x, y) = v.
 */
using System;
using System.Globalization;

namespace Routing
{
	internal struct Vector2D2 : IEquatable<Vector2D2>
	{
		public double X;

		public double Y;

		public static Vector2D2 Origin = new Vector2D2(Numbers.GetDouble(4199), Numbers.GetDouble(4207));

		public Vector2D2(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double Horizontal
		{
			get
			{
				return X;
			}
		}

		public double Vertical
		{
			get
			{
				return Y;
			}
		}

		public void Deconstruct(out double x, out double y)
		{
			x = X;
			y = Y;
		}

		public static Vector2D2 operator -(Vector2D2 left, Vector2D2 right)
		{
			return new Vector2D2(left.X - right.X, left.Y - right.Y);
		}

		public static Vector2D2 operator +(Vector2D2 left, Vector2D2 right)
		{
			return new Vector2D2(left.X + right.X, left.Y + right.Y);
		}

		public bool Equals(Vector2D2 other)
		{
			if (X != other.X || Y != other.Y)
			{
				// NaN never equals itself, so without this branch a vector whose components are
				// both NaN could not equal a copy of itself; here two vectors whose X and Y are
				// all NaN count as equal.
				if (double.IsNaN(X) && double.IsNaN(other.X) && double.IsNaN(Y))
				{
					return double.IsNaN(other.Y);
				}
				return Numbers.GetInt32(4155) != 0;
			}
			return Numbers.GetInt32(4159) != 0;
		}

		public override bool Equals(object obj)
		{
			if (obj is Vector2D2)
			{
				// Calls the unboxed value's Equals with this, so the result matches the typed
				// overload.
				return ((Vector2D2)obj).Equals(this);
			}
			return Numbers.GetInt32(4163) != 0;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() * Numbers.GetInt32(4167) ^ Y.GetHashCode();
		}

		public static bool operator ==(Vector2D2 left, Vector2D2 right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(Vector2D2 left, Vector2D2 right)
		{
			return (left == right ? 1 : 0) == Numbers.GetInt32(4171);
		}

		/// <summary>
		/// Skips the square root, which makes it enough for comparing nearness; from (0,0) to (3,4)
		/// it gives 25, and Distance gives 5.
		/// </summary>
		public double DistanceSquared(in Vector2D2 other)
		{
			double dx = other.X - X;
			double dy = other.Y - Y;
			return dx * dx + dy * dy;
		}

		public double Distance(in Vector2D2 other)
		{
			return Math.Sqrt(DistanceSquared(in other));
		}

		public override string ToString()
		{
			// Writes a prefix, X, a separator, Y and a suffix into slots of an array whose size
			// and slot positions come from Numbers, then concatenates it; both numbers use the
			// invariant culture.
			string[] parts = new string[Numbers.GetInt32(4175)];
			parts[Numbers.GetInt32(4179)] = StringHeap.ReadString(1598);
			int index = Numbers.GetInt32(4183);
			double value = Horizontal;
			parts[index] = value.ToString((IFormatProvider)CultureInfo.InvariantCulture);
			parts[Numbers.GetInt32(4187)] = StringHeap.ReadString(473);
			int index2 = Numbers.GetInt32(4191);
			value = Vertical;
			parts[index2] = value.ToString((IFormatProvider)CultureInfo.InvariantCulture);
			parts[Numbers.GetInt32(4195)] = StringHeap.ReadString(1601);
			return string.Concat(parts);
		}

		/// <summary>
		/// For example, (-2, 3) becomes (2, 3).
		/// </summary>
		public Vector2D2 Abs()
		{
			return new Vector2D2(Math.Abs(X), Math.Abs(Y));
		}
	}
}
