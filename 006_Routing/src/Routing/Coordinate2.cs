/*
 * Holds a 3D point as a single vector and offers several ways to build it and to convert it back
 * out. Each factory feeds the private constructor, which keeps, zeroes or uniformly rescales the
 * components depending on their ellipsoid quadratic form. FromGeodetic and FromGeocentric first
 * turn their input into a direction through atan2, applying the axis ratio on opposite sides.
 * Convert dispatches on Phase: Final returns the stored or normalized vector, while Middle and
 * Initial rebuild a direction from the unit vector and can rescale it. Equality is exact, and
 * NearlyEquals measures Euclidean distance against a Length3 tolerance.
 */
using System;
using System.Globalization;

namespace Routing
{
    [ByRefInput]
    internal partial struct Coordinate2 : IInterval<double>, IValueSet<double>, IFormattable, IEquatable<Coordinate2>
    {
        /// <summary>
        /// The only state of the struct; every accessor, comparison and conversion reads it, and
        /// being readonly it cannot change after construction.
        /// </summary>
        private readonly Vector3D2 vector;

        /// <summary>
        /// Chooses one of three outcomes from the form computed below, so the stored components may
        /// differ from the arguments.
        /// </summary>
        private Coordinate2(double x, double y, double z)
        {
            double semiMajor = GeoCoordinate.SemiMajorAxis;
            double semiMinor = GeoCoordinate.SemiMinorAxis;
            double axisRatio = GeoCoordinate.AxisRatio;
            // Equals 1 exactly for points on the ellipsoid with semi-axes a, a and b; for example
            // (a, 0, 0) gives a²/a² + 0 = 1.
            double ellipsoidForm = ((x * x) + (y * y)) / (semiMajor * semiMajor) + (z * z) / (semiMinor * semiMinor);
            // Points whose form is below this threshold collapse to the zero vector, which IsValid
            // then reports as having no position.
            if (ellipsoidForm < Numbers.GetDouble(0x30d))
            {
                this.vector = Vector3D2.Zero;
            }
            else if (Math.Abs(ellipsoidForm - Numbers.GetDouble(0x315)) < Numbers.GetDouble(0x31d))
            {
                // A form within tolerance of the reference value is kept unscaled, so the stored
                // components equal the arguments exactly.
                this.vector = new Vector3D2(x, y, z);
            }
            else
            {
                // All three components are multiplied by one factor, so the direction from the
                // origin is kept and only the length changes.
                double scale = semiMinor / Math.Sqrt((MathExtensions.Square(x * axisRatio) + MathExtensions.Square(y * axisRatio)) + MathExtensions.Square(z));
                this.vector = new Vector3D2(x * scale, y * scale, z * scale);
            }
        }

        /// <summary>
        /// Passes the raw components straight to the constructor with no angle conversion.
        /// </summary>
        public static Coordinate2 FromCartesian(double x, double y, double z)
        {
            return new Coordinate2(x, y, z);
        }

        /// <summary>
        /// Differs from FromGeocentric only in whether the axis ratio scales z or the axis distance
        /// inside atan2.
        /// </summary>
        public static Coordinate2 FromGeodetic(double x, double y, double z)
        {
            return CreateFromGeodetic(x, y, z);
        }

        public static Coordinate2 FromGeocentric(double x, double y, double z)
        {
            return CreateFromGeocentric(x, y, z);
        }

        /// <summary>
        /// Each Length3 is reduced to meters before the constructor compares it with the semi-axes.
        /// </summary>
        public static Coordinate2 FromTolerances(Length3 x, Length3 y, Length3 z)
        {
            return new Coordinate2(x.GetMeters(), y.GetMeters(), z.GetMeters());
        }

        /// <summary>
        /// Wraps the out-parameter overload and packs its three results into a new vector.
        /// </summary>
        public Vector3D2 Convert(Phase phase, ConversionMode mode)
        {
            double x;
            double y;
            double z;
            this.Convert(out x, out y, out z, phase, mode);
            return new Vector3D2(x, y, z);
        }

        public void Convert(out double x, out double y, out double z, Phase phase, ConversionMode mode)
        {
            Vector3D2 cf = this.vector;
            // A Phase value outside the three cases skips every return and reaches the throw at
            // the end.
            switch (phase)
            {
                case Phase.Final:
                    // Any mode other than Direct returns the stored vector unchanged; Direct
                    // returns it scaled to unit length.
                    if (mode != ConversionMode.Direct)
                    {
                        x = cf.X;
                        y = cf.Y;
                        z = cf.Z;
                        return;
                    }
                    Vector3D2 normal = cf.Normalize();
                    x = normal.X;
                    y = normal.Y;
                    z = normal.Z;
                    return;

                case Phase.Middle:
                    ConvertMiddle(this, out x, out y, out z, mode);
                    return;

                case Phase.Initial:
                    ConvertInitial(this, out x, out y, out z, mode);
                    return;
            }
            throw new InvalidOperationException(StringHeap.ReadString(0xfa));
        }

        /// <summary>
        /// A boxed Coordinate2 is unboxed and compared exactly; any other argument, including null,
        /// gets the result of a stored flag.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other is Coordinate2)
            {
                return this.Equals((Coordinate2) other);
            }
            return (Numbers.GetInt32(0x295) != 0);
        }

        /// <summary>
        /// Delegates to the typed Equals, so the operator uses exact comparison with no tolerance.
        /// </summary>
        public static bool operator ==(Coordinate2 a, Coordinate2 b)
        {
            return a.Equals(b);
        }

        /// <summary>
        /// Compares the exact-equality result with a stored flag instead of negating it.
        /// </summary>
        public static bool operator !=(Coordinate2 a, Coordinate2 b)
        {
            return (a.Equals(b) == (Numbers.GetInt32(0x299) != 0));
        }

        public bool Equals2(Coordinate2 other)
        {
            return this.Equals(other);
        }

        /// <summary>
        /// Compares the stored vectors exactly, with no tolerance.
        /// </summary>
        public bool Equals(Coordinate2 other)
        {
            return this.vector.Equals(other.vector);
        }

        /// <summary>
        /// These read the stored components, which can differ from what a factory received because
        /// the constructor may rescale or zero them.
        /// </summary>
        public double X => this.vector.X;

        public double Y => this.vector.Y;

        public double Z => this.vector.Z;

        public double[] Values => this.vector.Values;

        /// <summary>
        /// A point that collapsed to the zero vector, or holds NaN, has no position.
        /// </summary>
        public bool IsValid => !double.IsNaN(this.vector.X) && !this.vector.Equals(Vector3D2.Zero);

        public Vector3D2 Normalize()
        {
            return this.vector.Normalize();
        }

        /// <summary>
        /// Checks in a fixed order: an invalid tolerance falls back to exact equality, then
        /// both-invalid and one-invalid cases return stored flags, and only two valid points reach
        /// the distance test.
        /// </summary>
        public bool NearlyEquals(Coordinate2 other, Length3 tolerance)
        {
            if (!tolerance.IsValid)
            {
                return (this.Equals(other) == (Numbers.GetInt32(0x29d) != 0));
            }
            // This must come before the single-invalid test, which would otherwise also catch the
            // case where both points are invalid.
            if (!this.IsValid && !other.IsValid)
            {
                return (Numbers.GetInt32(0x2a1) != 0);
            }
            if (!this.IsValid || !other.IsValid)
            {
                return (Numbers.GetInt32(0x2a5) != 0);
            }
            Vector3D2 cf = this.vector;
            Vector3D2 cf2 = other.vector;
            double dx = cf.X - cf2.X;
            double dy = cf.Y - cf2.Y;
            double dz = cf.Z - cf2.Z;
            // The test is strict, so a distance equal to the tolerance does not count as within
            // it; for example, offsets of 3 and 4 give a distance of 5, which fails a 5-meter
            // tolerance.
            return ((!(Math.Sqrt((MathExtensions.Square(dx) + MathExtensions.Square(dy)) + MathExtensions.Square(dz)) >= tolerance.GetMeters()) ? 1 : 0) == Numbers.GetInt32(0x2a9));
        }

        private static Coordinate2 CreateFromGeodetic(double x, double y, double z)
        {
            // For x = 3 and y = 4 this is 5; near zero the point lies on the polar axis and is
            // passed through unchanged, which avoids dividing by it below.
            double axisDistance = Math.Sqrt(x * x + y * y);
            if (axisDistance < Numbers.GetDouble(0x2ad))
            {
                return new Coordinate2(x, y, z);
            }
            double phi = Math.Atan2(z * GeoCoordinate.AxisRatio, axisDistance);
            // Dividing by the axis distance turns x and y into cosine and sine of longitude, so
            // the result is a direction the constructor scales onto the ellipsoid.
            double scale = Math.Cos(phi) / axisDistance;
            double directionX = scale * x;
            double directionY = scale * y;
            double directionZ = Math.Sin(phi);
            return new Coordinate2(directionX, directionY, directionZ);
        }

        /// <summary>
        /// Mirrors CreateFromGeodetic but applies the axis ratio to the axis distance rather than
        /// to z.
        /// </summary>
        private static Coordinate2 CreateFromGeocentric(double x, double y, double z)
        {
            double d = Math.Sqrt(x * x + y * y);
            if (d < Numbers.GetDouble(0x2b5))
            {
                return new Coordinate2(x, y, z);
            }
            double theta = Math.Atan2(z, d * GeoCoordinate.AxisRatio);
            double scale = Math.Cos(theta) / d;
            double directionX = scale * x;
            double directionY = scale * y;
            double directionZ = Math.Sin(theta);
            return new Coordinate2(directionX, directionY, directionZ);
        }

        /// <summary>
        /// Invalid points yield three stored constants; valid ones are normalized before the
        /// direction is rebuilt, so the original length never affects the result.
        /// </summary>
        private static void ConvertMiddle(Coordinate2 point, out double x, out double y, out double z, ConversionMode mode)
        {
            if (!point.IsValid)
            {
                x = Numbers.GetDouble(0x2bd);
                y = Numbers.GetDouble(0x2c5);
                z = Numbers.GetDouble(0x2cd);
            }
            else
            {
                Vector3D2 unit = point.Normalize();
                double unitX = unit.X;
                double unitY = unit.Y;
                double unitZ = unit.Z;
                double axisDistance = Math.Sqrt(MathExtensions.Square(unitX) + MathExtensions.Square(unitY));
                // Near the polar axis, Direct returns the unit vector and the matching mode
                // returns the stored point; any other mode falls through to the general formula.
                if (axisDistance < Numbers.GetDouble(0x2d5))
                {
                    if (mode == ConversionMode.Direct)
                    {
                        x = unit.X;
                        y = unit.Y;
                        z = unit.Z;
                        return;
                    }
                    if ((int)mode == Numbers.GetInt32(0x2dd))
                    {
                        x = point.X;
                        y = point.Y;
                        z = point.Z;
                        return;
                    }
                }
                double theta = Math.Atan2(unitZ * GeoCoordinate.AxisRatio, axisDistance);
                // The x and y results have squared sum cos²θ and z is sinθ, so the direction built
                // here always has unit length.
                double scale = Math.Cos(theta) / axisDistance;
                x = scale * unitX;
                y = scale * unitY;
                z = Math.Sin(theta);
                // Direct leaves the unit-length direction as the result; other modes continue to
                // the surface rescaling or the throw.
                if (mode != ConversionMode.Direct)
                {
                    if ((int)mode == Numbers.GetInt32(0x2e1))
                    {
                        // The same weighted sum of squares the constructor uses, so this rescale
                        // matches what construction does to an off-surface point.
                        double ellipsoidForm = ((MathExtensions.Square(x * GeoCoordinate.AxisRatio) + MathExtensions.Square(y * GeoCoordinate.AxisRatio)) + MathExtensions.Square(z));
                        double surfaceScale = GeoCoordinate.SemiMinorAxis / Math.Sqrt(ellipsoidForm);
                        x *= surfaceScale;
                        y *= surfaceScale;
                        z *= surfaceScale;
                        return;
                    }
                    // Reached when mode is neither Direct nor the one value that the stored number
                    // matches.
                    throw new InvalidOperationException(StringHeap.ReadString(0x139));
                }
            }
        }

        /// <summary>
        /// Follows the same steps as ConvertMiddle, differing only in where the axis ratio enters
        /// atan2.
        /// </summary>
        private static void ConvertInitial(Coordinate2 point, out double x, out double y, out double z, ConversionMode mode)
        {
            if (!point.IsValid)
            {
                x = Numbers.GetDouble(0x2e5);
                y = Numbers.GetDouble(0x2ed);
                z = Numbers.GetDouble(0x2f5);
            }
            else
            {
                Vector3D2 unit = point.Normalize();
                double unitX = unit.X;
                double unitY = unit.Y;
                double unitZ = unit.Z;
                double axisDistance = Math.Sqrt(MathExtensions.Square(unitX) + MathExtensions.Square(unitY));
                if (axisDistance < Numbers.GetDouble(0x2fd))
                {
                    if (mode == ConversionMode.Direct)
                    {
                        x = unit.X;
                        y = unit.Y;
                        z = unit.Z;
                        return;
                    }
                    if ((int)mode == Numbers.GetInt32(0x305))
                    {
                        x = point.X;
                        y = point.Y;
                        z = point.Z;
                        return;
                    }
                }
                // The axis ratio multiplies the axis distance here, the same split that separates
                // CreateFromGeocentric from CreateFromGeodetic.
                double theta = Math.Atan2(unitZ, axisDistance * GeoCoordinate.AxisRatio);
                double scale = Math.Cos(theta) / axisDistance;
                x = scale * unitX;
                y = scale * unitY;
                z = Math.Sin(theta);
                if (mode != ConversionMode.Direct)
                {
                    if ((int)mode == Numbers.GetInt32(0x309))
                    {
                        double ellipsoidForm = ((MathExtensions.Square(x * GeoCoordinate.AxisRatio) + MathExtensions.Square(y * GeoCoordinate.AxisRatio)) + MathExtensions.Square(z));
                        double surfaceScale = GeoCoordinate.SemiMinorAxis / Math.Sqrt(ellipsoidForm);
                        x *= surfaceScale;
                        y *= surfaceScale;
                        z *= surfaceScale;
                        return;
                    }
                    throw new InvalidOperationException(StringHeap.ReadString(0x139));
                }
            }
        }

        /// <summary>
        /// Formats with the current culture instead of a caller-supplied provider.
        /// </summary>
        public string ToString2(string format)
        {
            return this.ToString(format, CultureInfo.CurrentCulture);
        }

        public string ToString(string format, IFormatProvider provider)
        {
            // Trimming and upper-casing make the format match case-insensitive and tolerant of
            // surrounding spaces; a null format skips the match.
            format = format?.Trim().ToUpper();
            if ((format != null) && (format == StringHeap.ReadString(0x17c)))
            {
                // Numbers are formatted through the given provider, so decimal separators follow
                // that culture.
                return string.Format(provider, StringHeap.ReadString(0x18d), new object[] { this.X, this.Y, this.Z });
            }
            // Any other or null format falls back to the parameterless ToString.
            return this.ToString();
        }

        /// <summary>
        /// With default numbering Direct is 0 and Inverse is 1; the conversions compare the integer
        /// value of a mode with stored numbers.
        /// </summary>
        public enum ConversionMode
        {
            Direct,
            Inverse
        }
    }
}
