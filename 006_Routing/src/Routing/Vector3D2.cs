using System;

namespace Routing
{
	/// <summary>
	/// Three Cartesian components, the vector form of Coordinate2 and GeoCoordinate.
	/// </summary>
	internal struct Vector3D2 : IInterval<double>, IValueSet<double>, IEquatable<Vector3D2>
	{
		private readonly double x;
		private readonly double y;
		private readonly double z;

		public Vector3D2(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static readonly Vector3D2 Zero = new Vector3D2(0d, 0d, 0d);

		public double X => x;

		public double Y => y;

		public double Z => z;

		public double Length => Math.Sqrt(x * x + y * y + z * z);

		public double[] Values => new double[] { x, y, z };

		public Vector3D2 Normalize()
		{
			double length = Length;
			// A zero vector has no direction, so it comes back unchanged rather than being divided
			// by zero into NaN components.
			if (length == 0d)
				return this;
			return new Vector3D2(x / length, y / length, z / length);
		}

		public bool Equals(Vector3D2 other)
		{
			// Components are compared exactly. A vector with a NaN component never equals
			// anything, including itself.
			return x == other.x && y == other.y && z == other.z;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector3D2 other && Equals(other);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() * 397 + y.GetHashCode() * 37 + z.GetHashCode();
		}
	}
}
