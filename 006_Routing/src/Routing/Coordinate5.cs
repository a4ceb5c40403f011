/*
 * Stores either a point on a reference ellipsoid, whose radii and axis ratio come from
 * Coordinate3, or no point at all. Every factory ends in the private constructor, which scales its
 * input along the ray from the origin onto that surface. The geodetic and authalic factories first
 * turn the input into a unit direction using AxisRatio. ToComponents reads the stored point back
 * as a unit vector, as the raw point, or through the two private helpers. Those helpers repeat the
 * factory math on the normalized point and can rescale the result onto the surface again.
 * Equality, hashing and formatting all work on the one nullable field.
 */
namespace Routing {
	using System;
	using System.Globalization;

	/// <summary>
	/// Represents a point projected onto the reference ellipsoid.
	/// </summary>
	public struct Coordinate5 : IExtremes<double>, IItemSource<double>, IFormattable, IEquatable<Coordinate5> {
		/// <summary>
		/// Chooses the form of output in ToComponents and the private helpers: Primary gives an
		/// unscaled or normalized result, and Alternate gives one scaled onto the ellipsoid or the
		/// raw stored point.
		/// </summary>
		public enum SolutionBranch {
			Primary, // = 0
			Alternate, // = 1
		}

		/// <summary>
		/// Null marks an undefined coordinate. Because this is a struct, default(Coordinate5) has
		/// no point, and only the constructor sets the field.
		/// </summary>
		readonly Vector3D? _point;

		/// <summary>
		/// Creates an instance from the given x, y and z values, scaled onto the reference ellipsoid.
		/// </summary>
		/// <param name="x">x</param>
		/// <param name="y">y</param>
		/// <param name="z">z</param>
		Coordinate5(double x,double y,double z) {
			double equatorialRadius = Coordinate3.EquatorialRadius;
			double polarRadius = Coordinate3.PolarRadius;
			double axisRatio = Coordinate3.AxisRatio;
			if (Math.Abs((x * x + y * y) / (equatorialRadius * equatorialRadius) + z * z / (polarRadius * polarRadius) - 1.0) < 1.0e-14)
			{
				_point = new Vector3D(x,y,z);
			}

			// The scale makes (x·AxisRatio)² + (y·AxisRatio)² + z² equal PolarRadius² for the
			// scaled point. For example, (0, 0, 2) gives scale PolarRadius/2 and ends at (0, 0,
			// PolarRadius).
			double scale = polarRadius / Math.Sqrt(MathExtensions2.Square(x * axisRatio) + MathExtensions2.Square(y * axisRatio) + MathExtensions2.Square(z));
			_point = new Vector3D(x * scale, y * scale, z * scale);
		}

		#region Constructors

		/// <summary>
		/// Creates an instance from the given x, y and z values, scaled onto the reference ellipsoid.
		/// </summary>
		/// <param name="x">x</param>
		/// <param name="y">y</param>
		/// <param name="z">z</param>
		/// <returns></returns>
		public static Coordinate5 FromComponents(double x,double y,double z) {
			// The scale is inversely proportional to the input's magnitude, so the result depends
			// only on the input's direction: (1, 0, 0) and (5, 0, 0) give the same coordinate.
			return new Coordinate5(x,y,z);
		}

		/// <summary>
		/// Creates an instance from cartesian values, taking their latitude as geodetic.
		/// </summary>
		/// <param name="x">x</param>
		/// <param name="y">y</param>
		/// <param name="z">z</param>
		public static Coordinate5 FromCartesianGeodetic (double x,double y,double z) {
			return ProjectGeodetic (x,y,z);
		}

		/// <summary>
		/// Creates an instance from cartesian values, taking their latitude as authalic.
		/// </summary>
		/// <param name="x">x</param>
		/// <param name="y">y</param>
		/// <param name="z">z</param>
		/// <returns></returns>
		public static Coordinate5 FromCartesianAuthalic(double x,double y,double z) {
			return ProjectAuthalic (x,y,z);
		}

		/// <summary>
		/// Creates an instance from three lengths.
		/// </summary>
		/// <param name="x">x</param>
		/// <param name="y">y</param>
		/// <param name="z">z</param>
		public static Coordinate5 FromTolerances (Length2 x,Length2 y,Length2 z) {
			// Only each length's Value is read, with no unit handling here. As with
			// FromComponents, only the resulting direction matters.
			return new Coordinate5 (x.Value,y.Value,z.Value);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets whether the coordinate holds a value.
		/// </summary>
		public bool IsDefined {
			get {
				return _point.HasValue;
			}
		}

		/// <summary>
		/// Serves as the default hash function.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() {
			// Nullable hashing gives every undefined instance the same hash, which agrees with
			// Equals treating all undefined instances as equal.
			return _point.GetHashCode();
		}

		/// <summary>
		/// Builds a vector from ToComponents, so an undefined coordinate yields NaN components.
		/// </summary>
		public Vector3D ToVector ( SortOrder2 system, SolutionBranch branch ) {
			double x, y, z;
			ToComponents ( out x, out y, out z, system, branch );
			return new Vector3D ( x, y, z );
		}

		public void ToComponents ( out double x, out double y, out double z, SortOrder2 system, SolutionBranch branch ) {
			// An undefined coordinate returns NaN for all three components before the system is
			// examined. As a result, the helpers' zero-filled undefined path is not reached from
			// here.
			if ( _point == null ) {
				x = double.NaN; y = double.NaN; z = double.NaN;
				return;
			}
			// The fallback is never taken here, because null was handled just above.
			var point = _point.GetValueOrDefault ( Vector3D.Undefined );
			switch ( system ) {
			case SortOrder2.Cartesian:
				if ( branch == SolutionBranch.Primary ) {
					// Primary returns the unit direction of the stored point, while Alternate
					// returns the stored point on the ellipsoid unchanged.
					var normalized = point.Normalized ();
					x = normalized.X;
					y = normalized.Y;
					z = normalized.Z;
					return;
				} else {
					x = point.X;
					y = point.Y;
					z = point.Z;
					return;
				}
			case SortOrder2.Geodetic:
				Compute4DegreeDeviationsComponents ( this, out x, out y, out z, branch );
				return;
			case SortOrder2.Authalic:
				Compute4dAzElComponents ( this, out x, out y, out z, branch );
				return;
			default:
				// Any SortOrder2 value other than the three handled cases is rejected.
				throw new System.InvalidOperationException ( ResourceStrings.GetString ( 383577 ) );
			}
		}

		#region IEquatable<Coordinate5> Members

		/// <summary>
		/// An undefined instance equals only another undefined instance. Two defined instances
		/// compare by their Vector3D values.
		/// </summary>
		public bool Equals(Coordinate5 other) {
			// Two undefined coordinates are equal.
			if (!IsDefined || !other.IsDefined)
				return ((!IsDefined) && (!other.IsDefined));

			var t = _point.GetValueOrDefault(Vector3D.Undefined);
			return t.Equals(other._point.GetValueOrDefault(Vector3D.Undefined));
		}

		#endregion

		/// <summary>
		/// Overrides <see cref="object.Equals(object)"/>.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public override bool Equals(object other) {
			if (other is Coordinate5) {
				return this.Equals((Coordinate5)other);
			}

			return false;
		}

		#region Comparison Operators

		/// <summary>
		/// Performs a comparison.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		public static bool Equality(Coordinate5 left, Coordinate5 right) {
			// Delegates to Equals(Coordinate5), so the undefined-equals-undefined rule applies
			// here too.
			return left.Equals(right);
		}

		/// <summary>
		/// Performs a comparison.
		/// </summary>
		/// <param name="left"></param>
		/// <param name="right"></param>
		/// <returns></returns>
		public static bool Inequality(Coordinate5 left, Coordinate5 right) {
			return !left.Equals(right);
		}

		public bool IsEqualTo (Coordinate5 other) {
			return Equals (other);
		}

        public bool IsWithin(Coordinate5 other, 
            Length2 tolerance) {
            if (!tolerance.IsDefined)
                return (!Equals(other));
            if (!IsDefined)
            {
                if (!other.IsDefined)
                    return false;
            }
            if (IsDefined && other.IsDefined)
            {
                var v0 = _point;
                var x0 = v0.GetValueOrDefault(Vector3D.Undefined);
                v0 = other._point;
                var x1 = v0.GetValueOrDefault(Vector3D.Undefined);

                var dx = x0.X - x1.X;
                var dy = x0.Y - x1.Y;
                var dz = x0.Z - x1.Z;

                return (Math.Sqrt(MathExtensions2.Square(dx) + MathExtensions2.Square(dy) + MathExtensions2.Square(dz)) >= tolerance.Value);
            }
            return true;
        }

		#endregion

		#endregion

		#region Private Methods

		/// <summary>
		/// The name radsquared holds the distance from the z axis, not its square. Inputs within
		/// 1e-7 of the axis skip the angle step and go straight to scaling.
		/// </summary>
		private static Coordinate5 ProjectGeodetic(double x0, double y0, double z0) {
			double radsquared = Math.Sqrt(x0 * x0 + y0 * y0);
			if (radsquared < 1.0e-7)
				return new Coordinate5(x0, y0, z0);
			// This builds a unit vector (cos v·x0/r, cos v·y0/r, sin v) whose elevation comes from
			// z0·AxisRatio. For example, (3, 4, 0) gives r = 5 and v = 0, so the vector is (0.6,
			// 0.8, 0) before the constructor scales it.
			double v = Math.Atan2(z0 * Coordinate3.AxisRatio, radsquared);
			double s = Math.Cos(v) / radsquared;
			double x = s * x0;
			double y = s * y0;
			double z = Math.Sin(v);
			return new Coordinate5(x, y, z);
		}

		private static Coordinate5 ProjectAuthalic(double x0, double y0, double z0) {
			double radsquared = Math.Sqrt(x0 * x0 + y0 * y0);
			if (radsquared < 1.0e-7)
				return new Coordinate5(x0, y0, z0);
			// Unlike ProjectGeodetic, AxisRatio multiplies the axis distance instead of z0, so the
			// same input produces a different elevation angle.
			double o = Math.Atan2(z0, radsquared * Coordinate3.AxisRatio);
			double s = Math.Cos(o) / radsquared;
			double x = s * x0;
			double y = s * y0;
			double z = Math.Sin(o);
			return new Coordinate5(x, y, z);
		}

		/// <summary>
		/// This applies the ProjectGeodetic angle step to the normalized stored point. Primary
		/// returns that unit-length result, and Alternate rescales it onto the ellipsoid with the
		/// constructor's formula.
		/// </summary>
		private static void Compute4DegreeDeviationsComponents ( Coordinate5 Alt, out double x, out double y, out double z, SolutionBranch reference ) {
			if ( !Alt.IsDefined ) {
				x = 0.0;
				y = 0.0;
				z = 0.0;
				return;
			}
			var pretrans = Alt.AsVector ();
			double x0 = pretrans.X;
			double x1 = pretrans.Y;
			double x2 = pretrans.Z;
			double radsquared = Math.Sqrt ( x0 * x0 + x1 * x1 );
			// Near the axis, Primary returns the normalized point and Alternate returns the stored
			// point. Any other branch value falls through to the general case and then reaches the
			// throw below.
			if ( radsquared < 1.0e-7 ) {
				switch ( reference ) {
				case SolutionBranch.Primary:
					x = pretrans.X;
					y = pretrans.Y;
					z = pretrans.Z;
					return;
				case SolutionBranch.Alternate:
					x = Alt.X;
					y = Alt.Y;
					z = Alt.Z;
					return;
				}
			}
			double v = Math.Atan2 ( x2 * Coordinate3.AxisRatio, radsquared );
			double s = Math.Cos ( v ) / radsquared;
			x = s * x0;
			y = s * x1;
			z = Math.Sin ( v );
			switch ( reference ) {
			case SolutionBranch.Primary:
				break;
			case SolutionBranch.Alternate:
				double adjust =
				MathExtensions2.Square(x * Coordinate3.AxisRatio) +
				MathExtensions2.Square(y * Coordinate3.AxisRatio) +
				MathExtensions2.Square(z);
				double sf = Coordinate3.PolarRadius / Math.Sqrt (adjust);
				x *= sf;
				y *= sf;
				z *= sf;
				break;
			default:
				throw new System.InvalidOperationException ( ResourceStrings.GetString ( 383640 ) );
			}
		}

		/// <summary>
		/// This follows the same steps as Compute4DegreeDeviationsComponents, but uses
		/// ProjectAuthalic's angle, with AxisRatio applied to the axis distance.
		/// </summary>
		private static void Compute4dAzElComponents ( Coordinate5 Alt, out double x, out double y, out double z, SolutionBranch reference ) {
			if ( !Alt.IsDefined ) {
				x = 0.0;
				y = 0.0;
				z = 0.0;
				return;
			}
			var pretrans = Alt.AsVector ();
			double x0 = pretrans.X;
			double x1 = pretrans.Y;
			double x2 = pretrans.Z;
			double radsquared = Math.Sqrt ( x0 * x0 + x1 * x1 );
			if ( radsquared < 1.0e-7 ) {
				switch ( reference ) {
				case SolutionBranch.Primary:
					x = pretrans.X;
					y = pretrans.Y;
					z = pretrans.Z;
					return;
				case SolutionBranch.Alternate:
					x = Alt.X;
					y = Alt.Y;
					z = Alt.Z;
					return;
				}
			}
			// With z0 unchanged and r scaled by AxisRatio, the resulting (x, y, z) still has unit
			// length before any Alternate rescaling.
			double o = Math.Atan2 ( x2, radsquared * Coordinate3.AxisRatio );
			double s = Math.Cos ( o ) / radsquared;
			x = s * x0;
			y = s * x1;
			z = Math.Sin ( o );
			switch ( reference ) {
			case SolutionBranch.Primary:
				break;
			case SolutionBranch.Alternate:
				double adjust =
				MathExtensions2.Square(x * Coordinate3.AxisRatio) +
				MathExtensions2.Square(y * Coordinate3.AxisRatio) +
				MathExtensions2.Square(z);
				double sf = Coordinate3.PolarRadius / Math.Sqrt ( adjust );
				x *= sf;
				y *= sf;
				z *= sf;
				break;
			default:
				throw new System.InvalidOperationException ( ResourceStrings.GetString ( 383640 ) );
			}
		}

		#endregion

		#region Overrides

		public string ToFormattedString ( string format ) {
			// Uses the current culture; callers that need stable output should call
			// ToString(format, provider) directly.
			return ToString ( format, CultureInfo.CurrentCulture );
		}

		public string ToString(string format, IFormatProvider provider) {
			// A null format is treated as empty. Trimming and upper-casing let the comparison
			// below ignore surrounding spaces and letter case.
			format = (format ?? string.Empty).Trim().ToUpper();
			if (format == ResourceStrings.GetString (383707)) {
				return String.Format(provider, ResourceStrings.GetString (383724),
					X, Y, Z);
			}
			// Any unrecognized format falls back to the parameterless ToString.
			return ToString();
		}

		/// <summary>
		/// Overrides <see cref="object.ToString()"/>.
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return _point.ToString ();
		}

		#endregion

		#region Properties

		/// <summary>
		/// X, Y and Z read the stored point, or fall back to the components of Vector3D.Undefined
		/// when no point is stored.
		/// </summary>
		public double X => _point.GetValueOrDefault(Vector3D.Undefined).X;

		public double Y => _point.GetValueOrDefault(Vector3D.Undefined).Y;

		public double Z => _point.GetValueOrDefault(Vector3D.Undefined).Z;

		public double Length => _point.GetValueOrDefault(Vector3D.Undefined).Length;

		/// <summary>
		/// Returns the unit direction of the stored point, and the helpers above work on this
		/// normalized vector.
		/// </summary>
		public Vector3D AsVector() => _point.GetValueOrDefault(Vector3D.Undefined).Normalized();

		public double [ ] Items => _point.GetValueOrDefault(Vector3D.Undefined).Items;

		#endregion
	}
}
