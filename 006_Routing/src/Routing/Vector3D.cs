using System;

namespace Routing
{
    /// <summary>
    /// Three doubles exposed through IExtremes: X holds the first component, Y the second and Z
    /// the third.
    /// </summary>
    public struct Vector3D : IExtremes<double>, IItemSource<double>, IEquatable<Vector3D>
    {
        private readonly Double _x;
        private readonly Double _y;
        private readonly Double _z;

        /// <summary>
        /// Copies X, Y and Z into the first, second and third components in that order.
        /// </summary>
        public Vector3D(IExtremes<double> extremes)
        {
            this._x = extremes.X;
            this._y = extremes.Y;
            this._z = extremes.Z;
        }

        public Vector3D(Double x, Double y, Double z)
        {
            this._x = x;
            this._y = y;
            this._z = z;
        }

        /// <summary>
        /// A static field rather than readonly, so any code can reassign it. Because NaN never
        /// equals NaN, Undefined.Equals(Undefined) is false.
        /// </summary>
        public static Vector3D Undefined = new Vector3D(Double.NaN, Double.NaN, Double.NaN);

        // The three components under the names GeodesicLine and Coordinate3 read.
        public double X => this._x;

        public double Y => this._y;

        public double Z => this._z;

        /// <summary>
        /// Returns the Euclidean length; for (3, 4, 0) it gives 5.
        /// </summary>
        public Double Length
        {
            get
            {
                return Math.Sqrt(this._x * this._x + this._y * this._y + this._z * this._z);
            }
        }

        public Vector3D Normalized()
        {
            Double t = Length;

            // Lengths below 1e-7 are returned unchanged, avoiding division by zero. A NaN length
            // fails the comparison, so the result is NaN components.
            if (t < 0.0000001)
            {
                return this;
            }

            // For (3, 4, 0) with length 5, this gives (0.6, 0.8, 0).
            return new Vector3D(this._x / t, this._y / t, this._z / t);
        }

        public bool Equals(Vector3D other)
        {
            // This is exact floating-point comparison, with no tolerance.
            return this.X == other.X && this.Y == other.Y && this.Z == other.Z;
        }

        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0},{1},{2}]", this.X, this.Y, this.Z);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Vector3D))
            {
                return false;
            }

            return Equals((Vector3D)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Multiplication wraps silently in the default unchecked context; equal vectors always
            // hash alike.
            return this._x.GetHashCode() * 397 + this._y.GetHashCode() * 37 + this._z.GetHashCode();
        }

        public Double[] Items
        {
            get
            {
                // Each call allocates a new array, so changing it leaves the vector untouched.
                return new Double[] { this._x, this._y, this._z };
            }
        }
    }

    internal sealed class FnvHasher
    {
        /// <summary>Default implementation of string.GetHashCode() can return different values for each run.</summary>
        internal static UInt32 Compute(string s)
        {
            // A null string hashes to 0.
            UInt32 hash = default(UInt32);
            if (s != null)
            {
                hash = 2166136261;
                for (int i = 0; i < s.Length; i++)
                {
                    // This is FNV-1a over UTF-16 code units: XOR, then multiply by the 32-bit FNV
                    // prime, wrapping modulo 2^32. The empty string keeps the offset basis
                    // 2166136261.
                    hash = (s[i] ^ hash) * ((UInt32)0x01000193);
                }
            }

            return hash;
        }
    }
}
