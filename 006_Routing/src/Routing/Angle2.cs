using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Routing {
    /// <summary>
    /// Represents a single angular value.
    /// </summary>
    [ByRefInput]
    internal struct Angle2 : IComparable<Angle2>, IEquatable<Angle2>, IFormattable {

        #region Constructors

        private readonly double value;

        /// <summary>
        /// Initializes a new instance of the <see cref="Angle2"/> struct.
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="unit"></param>
        public Angle2(double amount, Phase2 unit) : this(Angle5.ConvertFromUnit(unit, amount)) { }

        /// <summary>
        /// Every stored value passes through WrapToModulus with one fixed modulus, so all operators
        /// built on this constructor return wrapped angles without wrapping again themselves.
        /// </summary>
        private Angle2(double radians) => value = MathExtensions.WrapToModulus(radians, Numbers.GetDouble(609));

        #endregion

        public static readonly Angle2 Straight = new Angle2(Numbers.GetDouble(617), (Phase2)Numbers.GetInt32(625));
        public static readonly Angle2 Right = new Angle2(Numbers.GetDouble(629), (Phase2)Numbers.GetInt32(637));
        /// <summary>
        /// Zero is the default struct, so its stored value is 0 and never goes through wrapping.
        /// </summary>
        public static readonly Angle2 Zero = default(Angle2);
        public static readonly Angle2 Full = new Angle2(Numbers.GetDouble(641));

        public static Angle2 FromRadians(double radians) {
            return new Angle2(radians);
        }
        public static Angle2 FromDegrees(double degrees) {
            return new Angle2(degrees, (Phase2)Numbers.GetInt32(333));
        }
        public static Angle2 FromVector(double y, double x) {
            return new Angle2(Math.Atan2(y, x), (Phase2)Numbers.GetInt32(337));
        }
        public static implicit operator Angle5(Angle2 angle) =>
            new Angle5(angle.InRadians(), (Phase2)Numbers.GetInt32(341));


        /// <summary>
        /// Goes through the implicit conversion above, so the result is always built from
        /// InRadians.
        /// </summary>
        public Angle5 AsAngleValue() => this;

        #region Queries

        public double InUnit(Phase2 unit) => Angle5.ConvertToUnit(unit, value);

        /// <summary>
        /// Gets whether the angle has been set to a valid value.
        /// </summary>
        public bool HasValue => (double.IsNaN(value) ? 1 : 0) == Numbers.GetInt32(345);
        public void Reset() { }

        /// <summary>
        /// Returns a hash code for the current instance.
        /// </summary>
        public override int GetHashCode() => value.GetHashCode();
        
        public bool IsBetweenZeroAndPiOrNaN() {
            if (value > Numbers.GetDouble(349)) return value < Numbers.GetDouble(357);
            return Numbers.GetInt32(365) != 0;
        }

        /// <summary>
        /// Returns whether the current instance represents a positive angle.
        /// </summary>
        public bool IsPositive() => value > Numbers.GetDouble(369);

        public bool IsOutsideRange() {
            if (!(value < Numbers.GetDouble(377))) return value > Numbers.GetDouble(385);
            return Numbers.GetInt32(393) != 0;
        }

        public bool IsBetweenPiAndTwoPiOrNaN() {
            if (value > Numbers.GetDouble(397)) return value < Numbers.GetDouble(405);
            return Numbers.GetInt32(413) != 0;
        }

        #endregion

        #region Unary operators

        public static Angle2 operator -(Angle2 a) {
            // The difference is wrapped here and then wrapped again by the constructor; the result
            // has the same range as any other constructed angle.
            return new Angle2(MathExtensions.WrapToModulus(Numbers.GetDouble(417) - a.value, Numbers.GetDouble(425)));
        }

        #endregion

        #region Binary operators

        /// <summary>
        /// Adds one instance of <see cref="Angle2"/> to another.
        /// </summary>
        /// <param name="a">The first angle.</param>
        /// <param name="b">The second angle.</param>
        public static Angle2 operator +(Angle2 a, Angle2 b) => new Angle2(a.value + b.value);

        /// <summary>
        /// Subtracts one instance of <see cref="Angle2"/> from another.
        /// </summary>
        /// <param name="a">The angle from which to subtract.</param>
        /// <param name="b">The angle to subtract.</param>
        public static Angle2 operator -(Angle2 a, Angle2 b) => new Angle2(a.value - b.value);

        // The operators under the method names their callers use.
        public static Angle2 Add(Angle2 a, Angle2 b) => a + b;

        public static Angle5 ConvertToAngleValue(Angle2 angle) => angle;

        public static Angle2 Subtract(Angle2 a, Angle2 b) => a - b;

        public static bool NotEqualTo(Angle2 a, Angle2 b) => a != b;

        /// <summary>
        /// Multiplies an instance of <see cref="Angle2"/> by a value of type double.
        /// </summary>
        /// <param name="a">The angle.</param>
        /// <param name="b">The value by which to multiply the angle.</param>
        public static Angle2 operator *(Angle2 a, double b) => new Angle2(a.value * b);

        /// <summary>
        /// Multiplies a value of type double by an instance of <see cref="Angle2"/>.
        /// </summary>
        /// <param name="a">The value by which to multiply the angle.</param>
        /// <param name="b">The angle.</param>
        public static Angle2 operator *(double a, Angle2 b) => new Angle2(b.value * a);

        #endregion

        #region Functions

        /// <summary>
        /// The operand order is reversed: this returns other minus this, not this minus other.
        /// </summary>
        public Angle2 SubtractFrom(Angle2 other) => other - this;
        public Angle2 AddTo(Angle2 other) => other + this;

        /// <summary>
        /// Gets the Sine of this <see cref="Angle2"/>.
        /// </summary>
        /// <returns></returns>
        public double Sine() => Math.Sin(InUnit((Phase2)Numbers.GetInt32(433)));

        /// <summary>
        /// Gets the Cosine of this <see cref="Angle2"/>.
        /// </summary>
        /// <returns></returns>
        public double Cosine() => Math.Cos(InUnit((Phase2)Numbers.GetInt32(437)));

        /// <summary>
        /// Gets the Tangent of this <see cref="Angle2"/>.
        /// </summary>
        /// <returns></returns>
        public double Tangent() => Math.Tan(InUnit((Phase2)Numbers.GetInt32(441)));

        public Angle2 Normalized() {
            var r = value;
            // Values above the threshold are mirrored by subtracting them from a constant, and the
            // result is wrapped again by the constructor.
            return new Angle2((r > Numbers.GetDouble(445)) ? Numbers.GetDouble(453) - r : r);
        }

        public Angle2 Increment() {
            return new Angle2(value + Numbers.GetDouble(461));
        }

        #endregion

        #region Comparison

        /// <summary>
        /// Two NaN values are unequal under !=, so they always reach the HasValue branch; the
        /// result for unequal values depends only on both HasValue flags.
        /// </summary>
        public bool Equals(Angle2 other) {
            if (value != other.value) {
                if (!HasValue) return (other.HasValue ? 1 : 0) == Numbers.GetInt32(469);
                return Numbers.GetInt32(473) != 0;
            }
            return Numbers.GetInt32(477) != 0;
        }

        public override bool Equals(object other) {
            if (other is Angle2) return Equals((Angle2)other);
            return Numbers.GetInt32(481) != 0;
        }

        public static bool operator ==(Angle2 a, Angle2 b) => a.Equals(b);

        public static bool operator !=(Angle2 a, Angle2 b) => (a.Equals(b) ? 1 : 0) == Numbers.GetInt32(485);

        public bool IsEqualTo(Angle2 other) => Equals(other);


        /// <summary>
        /// double.CompareTo orders NaN below every number and treats two NaN values as equal. The
        /// ordering operators below inherit this, so for NaN they can disagree with Equals.
        /// </summary>
        public int CompareTo(Angle2 other) => value.CompareTo(other.value);

        /// <summary>
        /// The same less-than comparison is used whether or not either angle lacks a value. Both
        /// sides are normalized before they are compared.
        /// </summary>
        public bool IsLessThanAngle(Angle2 other) =>
            (!other.HasValue || !HasValue) ?
            (Normalized() < other.Normalized()) :
            (Normalized() < other.Normalized());

        public bool IsBetween(Angle2 start, Angle2 width) {
            // The difference is already wrapped by the subtraction operator before it is
            // normalized and compared with width.
            var offset = this - start;
            if (!(width > offset.Normalized()))
                return (HasValue == start.HasValue ? 1 : 0) == Numbers.GetInt32(489);
            return Numbers.GetInt32(493) != 0;
        }

        public static bool operator >(Angle2 a, Angle2 b) => a.CompareTo(b) == Numbers.GetInt32(509);

        public static bool operator >=(Angle2 a, Angle2 b) =>
            (a.CompareTo(b) == Numbers.GetInt32(513) ? 1 : 0) == Numbers.GetInt32(517);

        public static bool operator <(Angle2 a, Angle2 b) => a.CompareTo(b) == Numbers.GetInt32(497);

        public static bool IsOrderedLess(Angle2 a, Angle2 b) => a < b;

        public static bool IsOrderedNotGreater(Angle2 a, Angle2 b) => a <= b;

        public static bool EqualTo(Angle2 a, Angle2 b) => a == b;

        public static bool operator <=(Angle2 a, Angle2 b) =>
            (a.CompareTo(b) == Numbers.GetInt32(501) ? 1 : 0) == Numbers.GetInt32(505);

        #endregion

        #region Formatting

        public override string ToString() => !HasValue ? StringHeap.ReadString(4) :
            string.Format(CultureInfo.CurrentCulture, StringHeap.ReadString(229), value);

        public string ToFormattedString(string format) => !HasValue ? StringHeap.ReadString(4) :
            ToString(format, CultureInfo.CurrentCulture);

        public string ToString(string format, IFormatProvider provider) {
            if (!HasValue)
                return StringHeap.ReadString(4);
            // Null or empty formats are replaced before Trim, so Trim is never called on null.
            if (string.IsNullOrEmpty(format))
                format = StringHeap.ReadString(1);
            // Matching against the named formats ignores case and surrounding spaces.
            format = format.Trim().ToUpper();
            var d = value;
            if (format == StringHeap.ReadString(1))
                return string.Format(provider, StringHeap.ReadString(55), value);
            if (format == StringHeap.ReadString(19)) {
                double degrees = Math.Abs((d * Numbers.GetDouble(521)) % Numbers.GetDouble(529));
                // The cast truncates toward zero, so a negative value keeps its sign in the
                // whole-number part.
                var dd = (int)d;
                return string.Format(provider, StringHeap.ReadString(76), dd, degrees);
            }
            if (format == StringHeap.ReadString(22)) {
                // The fractional part comes from subtracting a truncated, rescaled copy of the
                // value; Math.Abs keeps minutes non-negative for negative angles.
                double minutes = Math.Abs(d - (int)(d * Numbers.GetDouble(537)) / Numbers.GetDouble(545)) * Numbers.GetDouble(553);
                double degrees = (int)Math.Abs((d * Numbers.GetDouble(561)) % Numbers.GetDouble(569));
                var dd = (int)d;
                return string.Format(provider, StringHeap.ReadString(113), dd, degrees, minutes);
            }
            if (format == StringHeap.ReadString(25))
                return string.Format(provider, StringHeap.ReadString(166), Normalized(), (d < Numbers.GetDouble(577) ? StringHeap.ReadString(188) : StringHeap.ReadString(185)));
            if (format == StringHeap.ReadString(30))
                return string.Format(provider, StringHeap.ReadString(191), Normalized(), (d < Numbers.GetDouble(585) ? StringHeap.ReadString(188) : StringHeap.ReadString(185)));
            if (format == StringHeap.ReadString(35))
                return string.Format(provider, StringHeap.ReadString(210), Normalized(), (d < Numbers.GetDouble(593) ? StringHeap.ReadString(188) : StringHeap.ReadString(185)));
            // An unrecognized format is used as a composite format string with the raw value as
            // argument 0. A string with malformed braces throws FormatException.
            return string.Format(provider, format, d);
        }

        #endregion
        public double InRadians() => InUnit((Phase2)Numbers.GetInt32(601));
        public double InDegrees() => InUnit((Phase2)Numbers.GetInt32(605));

    }
}
