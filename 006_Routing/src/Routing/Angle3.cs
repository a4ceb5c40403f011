/*
 * Holds an angle as a nullable double in degrees, where a missing value means an empty angle,
 * together with a small vector of two doubles. An Angle3 is built through the unit constructor or
 * FromDegrees. ToBase turns the amount into the stored value, and FromBase reads it back in any
 * AngleUnit. Arithmetic, equality and ordering all treat the missing value as its own state, which
 * either propagates or sorts first. Text output goes through ToString(format, provider), which
 * pulls a unit label and a number format out of the format string and passes them to Format(unit,
 * ...). Vector2D copies X and Y from an IRange and offers length, normalization and exact
 * equality.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Routing {
    public struct Angle3 : IComparable<Angle3>, IEquatable<Angle3>, IFormattable {
        /// <summary>
        /// Null marks an empty angle, and a set value may still be NaN, which IsValid tells apart.
        /// default(Angle3) also has null here, so it behaves exactly like Empty.
        /// </summary>
        private readonly double? value;
        private const double SecondsPerHour = 3600.0;
        public static readonly Angle3 Zero;
        public static readonly Angle3 Empty;
        /// <summary>
        /// UnitName indexes this table by (int)AngleUnit and ToString casts a found index back to
        /// AngleUnit, so its order must match the enum: index 0 is Seconds through index 5
        /// Gradians.
        /// </summary>
        private static readonly string[] unitNames;
        private Angle3(double? degrees) {
            value = degrees;
        }
        /// <summary>
        /// Stores the magnitude only, so -30 Degrees is kept as 30.
        /// </summary>
        public Angle3(double amount, AngleUnit unit) {
            value = ToBase(Math.Abs(amount), unit);
        }
        static Angle3() {
            unitNames = new string[] {
                ResourceStrings.GetString(383784),
                ResourceStrings.GetString(383779),
                ResourceStrings.GetString(383793),
                ResourceStrings.GetString(383800),
                ResourceStrings.GetString(383807),
                ResourceStrings.GetString(383816)
            };
            Zero = new Angle3(0.0);
            Empty = new Angle3 ( default(double?) );
        }
        public static Angle3 FromDegrees(double degrees) {
            return new Angle3(Math.Abs(degrees));
        }
        public double ValueIn(AngleUnit unit) {
            if(!value.HasValue)
                return 0d / 0d;
            return FromBase(value.Value, unit);
        }
        public double Degrees => ValueIn(AngleUnit.Degrees);
        public bool HasValue => value.HasValue;
        // The raw stored value and its validity under the names other callers use.
        public double Value => value ?? double.NaN;
        public bool IsSet => IsValid;
        /// <summary>
        /// True only when a value is present and not NaN; both Empty and a stored NaN give false.
        /// </summary>
        public bool IsValid {
            get {
                if(value.HasValue)
                    return !double.IsNaN(value.Value);
                return false;
            }
        }
        /// <summary>
        /// Only a stored NaN fails, and an empty angle passes without an exception.
        /// </summary>
        public void ValidateNotNaN() {
            if(value.HasValue && double.IsNaN(value.Value))
                throw new ArgumentNullException(ResourceStrings.GetString(382996));
        }
        public static Angle3 Add(Angle3 left, Angle3 right) {
            double? leftValue = left.value;
            double? rightValue = right.value;
double? result;
            // If either operand is empty the result is empty, so Zero + Empty is Empty. Otherwise
            // the raw values are added.
            if(!(leftValue.HasValue & rightValue.HasValue)) {
                double? empty;
                empty = new double?();
                result = empty;
            }else {
                result = new double?(leftValue.GetValueOrDefault() + rightValue.GetValueOrDefault());
            }
            return new Angle3(result);
        }
        public static Angle3 Subtract(Angle3 left, Angle3 right) {
            double? leftValue = left.value;
            double? rightValue = right.value;
double? result;
            // The raw difference is kept even when negative, so 5 - 8 stores -3, although the
            // constructors only store magnitudes.
            if(!(leftValue.HasValue & rightValue.HasValue)) {
                double? empty;
                empty = new double?();
                result = empty;
            }else {
                result = new double?(leftValue.GetValueOrDefault() - rightValue.GetValueOrDefault());
            }
            return new Angle3(result);
        }
        public static Angle3 Divide(Angle3 angle, double divisor) {
            double? angleValue = angle.value;
            double? result;
            if(!angleValue.HasValue) {
                double? empty;
                empty = new double?();
                result = empty;
            }else {
                // Uses plain IEEE division: 10 / 0 gives positive infinity and 0 / 0 gives NaN,
                // with no exception.
                result = new double?(angleValue.GetValueOrDefault() / divisor);
            }
            return new Angle3(result);
        }
        public static Angle3 Multiply(Angle3 angle, double factor) {
            double? angleValue = angle.value;
            double? result;
            if(!angleValue.HasValue) {
                double? empty;
                empty = new double?();
                result = empty;
            }else {
                // A negative factor gives a negative stored value, so 30 * -2 stores -60.
                result = new double?(angleValue.GetValueOrDefault() * factor);
            }
            return new Angle3(result);
        }
        public static Angle3 Multiply(double factor, Angle3 angle) {
            double? angleValue = angle.value;
            double? result;
            if(!angleValue.HasValue) {
                double? empty;
                empty = new double?();
                result = empty;
            }else {
                result = new double?(factor * angleValue.GetValueOrDefault());
            }
            return new Angle3(result);
        }
        public override int GetHashCode() {
            // Degrees is NaN for every empty angle, so all empty angles share one hash, in line
            // with Equals treating them as equal.
            return unchecked(17 * 23) + Degrees.GetHashCode();
        }
        public bool Equals(Angle3 other) {
            // Two empty angles are equal, and an empty angle never equals a set one.
            if(!HasValue || !other.HasValue) {
                if(HasValue)
                    return false;
                return !other.HasValue;
            }
            double? thisValue = value;
            double? otherValue = other.value;
            // Set values are compared with exact ==, so two NaN-valued angles are unequal and 0.1
            // + 0.2 differs from 0.3.
            if(thisValue.GetValueOrDefault() == otherValue.GetValueOrDefault() && thisValue.HasValue == otherValue.HasValue)
                return true;
            return false;
        }
        public override bool Equals(object other) {
            if(!(other is Angle3))
                return false;
            return Equals((Angle3)other);
        }
        public bool IsEqualTo(Angle3 other) {
            return Equals(other);
        }
        public static bool Equal(Angle3 left, Angle3 right) {
            return left.Equals(right);
        }
        public static bool NotEqual(Angle3 left, Angle3 right) {
            return !left.Equals(right);
        }
        public int CompareTo(Angle3 other) {
            // An empty angle sorts before any set angle.
            if(!HasValue && !other.HasValue)
                return 0;
            if(!HasValue)
                return -1;
            if(!other.HasValue)
                return 1;
            double? current = value;
            double thisValue = current.GetValueOrDefault();
            current = other.value;
            // Set values use double.CompareTo, which places NaN below every number and treats two
            // NaNs as equal, unlike Equals.
            return thisValue.CompareTo(current.GetValueOrDefault());
        }
        public bool IsBeyondTolerance(Angle3 other, Angle3 tolerance) {
            // Without a tolerance this falls back to plain inequality.
            if(!tolerance.HasValue)
                return !Equals(other);
            if(!HasValue && !other.HasValue)
                return false;
            if(HasValue && other.HasValue) {
                double? current = value;
                double thisValue = current.GetValueOrDefault();
                current = other.value;
                double difference = Math.Abs(thisValue - current.GetValueOrDefault());
                // Returns true when the gap exceeds the tolerance. For 10 and 12.5 with tolerance
                // 2 the gap is 2.5 and tolerance.CompareTo gives -1, so the result is true. A gap
                // exactly equal to the tolerance gives false.
                return tolerance.CompareTo(new Angle3(difference)) == -1;
            }
            // Reached only when one angle is set and the other empty, which always counts as
            // beyond tolerance.
            return true;
        }
        /// <summary>
        /// These four operators build on CompareTo, so an empty angle is less than any set angle,
        /// and two empty angles count as equal for the inclusive forms.
        /// </summary>
        public static bool GreaterThan(Angle3 left, Angle3 right) {
            return left.CompareTo(right) == 1;
        }
        public static bool GreaterThanOrEqual(Angle3 left, Angle3 right) {
            return left.CompareTo(right) != -1;
        }
        public static bool LessThan(Angle3 left, Angle3 right) {
            return left.CompareTo(right) == -1;
        }
        public static bool LessThanOrEqual(Angle3 left, Angle3 right) {
            return left.CompareTo(right) != 1;
        }
        public override string ToString() {
            // Always renders in Minutes with a resource number format; the null provider becomes
            // the current culture inside Format.
            return Format(AngleUnit.Minutes, ResourceStrings.GetString(110273), null);
        }
        public string Format(string format) {
            return ToString(format, CultureInfo.CurrentCulture);
        }
        public string ToString(string format, IFormatProvider provider) {
            string label = null;
            // An empty angle renders as the same resource text used by Format, before the format
            // string is looked at.
            if(!HasValue)
                return ResourceStrings.GetString(382612);
            if(format == null || string.IsNullOrWhiteSpace(format))
                format = ResourceStrings.GetString(383779);
            string names = string.Join(ResourceStrings.GetString(383189), unitNames);
            // The pattern is a prefix, then the unit names joined by a separator resource, then a
            // suffix. Named groups capture the unit label and the number format.
            Match match = Regex.Match(format, ResourceStrings.GetString(383192) + names + ResourceStrings.GetString(383211));
            label = "";
            string numberFormat = ResourceStrings.GetString(110273);
            if(match.Success) {
                if(match.Groups[ResourceStrings.GetString(375335)].Success)
                    label = match.Groups[ResourceStrings.GetString(375335)].Value;
                if(match.Groups[ResourceStrings.GetString(383286)].Success)
                    numberFormat = match.Groups[ResourceStrings.GetString(383286)].Value;
            }
            // If the label is not among the names, including when the match failed and the label
            // stays empty, the unit falls back to Minutes.
            int index = Array.FindIndex(unitNames, name => name.Equals(label));
            AngleUnit unit = AngleUnit.Minutes;
            if(index != -1)
                unit = (AngleUnit)index;
            return Format(unit, numberFormat, provider);
        }
        /// <summary>
        /// A null provider becomes the current culture, and a null numberFormat becomes "", which
        /// gives general numeric formatting.
        /// </summary>
        public string Format(AngleUnit unit, string numberFormat = "F", IFormatProvider provider = null) {
            if(!HasValue)
                return ResourceStrings.GetString(382612);
            if(provider == null)
                provider = CultureInfo.CurrentCulture;
            double amount = ValueIn(unit);
            // The number, a separator resource and the unit name are concatenated in that order.
            return amount.ToString(numberFormat ?? "", provider) + ResourceStrings.GetString(21530) + UnitName(unit);
        }
        public static string UnitName(AngleUnit unit) {
            // A value outside the enum range fails on the array index with
            // IndexOutOfRangeException.
            return unitNames[(int)unit];
        }
        /// <summary>
        /// Degrees passes through unchanged. Every other unit is routed through a Length2 built in
        /// a length unit and read back in meters, and Seconds, Minutes and Hours are then divided
        /// by 3600.
        /// </summary>
        private static double ToBase(double amount, AngleUnit unit) {
            switch(unit) {
                case AngleUnit.Seconds:
                    return new Length2(amount, Length2.LengthUnit.Kilometers).Meters / SecondsPerHour;
                case AngleUnit.Minutes:
                    return new Length2(amount, Length2.LengthUnit.NauticalMiles).Meters / SecondsPerHour;
                case AngleUnit.Hours:
                    return new Length2(amount, Length2.LengthUnit.Miles).Meters / SecondsPerHour;
                case AngleUnit.Degrees:
                    return amount;
                case AngleUnit.Radians:
                    return new Length2(amount, Length2.LengthUnit.Feet).Meters;
                case AngleUnit.Gradians:
                    return new Length2(amount, Length2.LengthUnit.Centimeters).Meters;
                default:
                    // Any undefined AngleUnit value throws ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Mirrors ToBase by reading the stored amount in the paired length unit. Seconds, Minutes
        /// and Hours are then multiplied by 3600.
        /// </summary>
        private static double FromBase(double amount, AngleUnit unit) {
            Length2 length = Length2.FromNullable(amount);
            switch(unit) {
                case AngleUnit.Seconds:
                    return length.ValueIn(Length2.LengthUnit.Kilometers) * SecondsPerHour;
                case AngleUnit.Minutes:
                    return length.ValueIn(Length2.LengthUnit.NauticalMiles) * SecondsPerHour;
                case AngleUnit.Hours:
                    return length.ValueIn(Length2.LengthUnit.Miles) * SecondsPerHour;
                case AngleUnit.Degrees:
                    return length.ValueIn(Length2.LengthUnit.Meters);
                case AngleUnit.Radians:
                    return length.ValueIn(Length2.LengthUnit.Feet);
                case AngleUnit.Gradians:
                    return length.ValueIn(Length2.LengthUnit.Centimeters);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// The member order fixes the indices into unitNames.
        /// </summary>
        public enum AngleUnit {
            Seconds,
            Minutes,
            Hours,
            Degrees,
            Radians,
            Gradians
        }
        public enum SignStyle {
            Unsigned,
            Signed
        }
    }
    /// <summary>
    /// Two doubles exposed through IRange as X and Y, the first and second component of a
    /// vector for Length and Normalized.
    /// </summary>
    internal struct Vector2D : IRange<double>, IItemSource<double>, IEquatable<Vector2D> {
        private readonly double x;
        private readonly double y;
        /// <summary>
        /// X and Y are copied once, so later changes to the range are not seen.
        /// </summary>
        public Vector2D(IRange<double> range) {
            x = range.X;
            y = range.Y;
        }
        public Vector2D(double x, double y) {
            this.x = x;
            this.y = y;
        }
        /// <summary>
        /// Both components are NaN, so under Equals this vector never equals itself.
        /// </summary>
        public static Vector2D NotANumber = new Vector2D(double.NaN, double.NaN);
        public double X => x;
        public double Y => y;
        /// <summary>
        /// Euclidean length, for example (3, 4) gives 5.
        /// </summary>
        public double Length => Math.Sqrt(x * x + y * y);
        public Vector2D Normalized() {
            double length = Length;
            // A near-zero vector is returned unchanged instead of being divided, so (0, 0) stays
            // (0, 0), while (3, 4) becomes (0.6, 0.8).
            if(length < 0.0000001)
                return this;
            double x = this.x / length;
            double y = this.y / length;
            return new Vector2D(x, y);
        }
        public bool Equals(Vector2D other) {
            // Exact comparison with no tolerance, and any NaN component makes the result false.
            if(X == other.X)
                return Y == other.Y;
            return false;
        }
        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, ResourceStrings.GetString(383825), X, Y);
        }
        public override bool Equals(object obj) {
            if(!(obj is Vector2D))
                return false;
            return Equals((Vector2D)obj);
        }
        public override int GetHashCode() {
            // Weights the components differently, so (1, 2) and (2, 1) usually hash apart.
            return x.GetHashCode() * 397 + y.GetHashCode() * 37;
        }
        /// <summary>
        /// Each read builds a new array, so changing it leaves the vector unchanged.
        /// </summary>
        public double[] Items => new double[] {
            x,
            y
        };
    }
}
