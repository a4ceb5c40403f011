/*
 * Represents an angle as one immutable double held in radians and reaches every other unit through
 * UnitConversion on demand. Arithmetic combines the stored radians directly and wraps the result
 * with the internal constructor, so no unit conversion happens there. Equality counts two NaN
 * values as equal, while ordering uses double.CompareTo. Formatting normalizes the format string,
 * then either builds text from the degree value itself or hands off to the Angle2 that ToDms
 * produces.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;

namespace Routing
{
    [ByRefInput]
    internal struct Angle5 : IComparable<Angle5>, IEquatable<Angle5>, IFormattable
    {
        /// <summary>
        /// The only instance state; every unit, comparison and format is derived from it.
        /// </summary>
        private readonly double radians;

        /// <summary>
        /// Stores the value without conversion, so callers must already pass radians; the
        /// arithmetic helpers and FromRadians rely on this.
        /// </summary>
        internal Angle5(double value)
        {
            radians = value;
        }

        /// <summary>
        /// Converts an amount given in unit to radians before storing it.
        /// </summary>
        public Angle5(double amount, Phase2 unit) : this(ConvertFromUnit(unit, amount))
        {
        }

        /// <summary>
        /// Static initializers run in textual order, so Degree must stay above ArcMinute and
        /// ArcMinute above ArcSecond, because each is built by dividing the one before.
        /// </summary>
        public static readonly Angle5 Degree = new Angle5(Numbers.GetDouble(224), (Phase2)Numbers.GetInt32(232));
        public static readonly Angle5 ArcMinute = Divide(Degree, Numbers.GetDouble(236));
        public static readonly Angle5 ArcSecond = Divide(ArcMinute, Numbers.GetDouble(244));
        public static readonly Angle5 Radian = new Angle5(Numbers.GetDouble(252), (Phase2)Numbers.GetInt32(260));
        public static readonly Angle5 Zero = new Angle5(Numbers.GetDouble(264));
        public static readonly Angle5 NotANumber = new Angle5(Numbers.GetDouble(272));

        public static Angle5 FromRadians(double radians)
        {
            return new Angle5(radians);
        }

        /// <summary>
        /// Unlike FromRadians, this routes the value through ConvertFromUnit with a unit read from
        /// Numbers, so the result depends on that unit's table entry.
        /// </summary>
        public static Angle5 FromRadiansValue(double radians)
        {
            return new Angle5(radians, (Phase2)Numbers.GetInt32(0));
        }

        public double ValueIn(Phase2 unit)
        {
            return ConvertToUnit(unit, radians);
        }

        public bool IsNumber
        {
            get
            {
                // Turns the NaN test into 1 or 0 and compares it against a constant from Numbers.
                return (double.IsNaN(radians) ? 1 : 0) == Numbers.GetInt32(4);
            }
        }

        public override int GetHashCode()
        {
            // The hash comes from the degree value, so two angles with identical radians always
            // hash alike, as Equals requires; the added product of Numbers constants only offsets
            // the result.
            var degrees = Degrees;
            var hash = degrees.GetHashCode();
            return Numbers.GetInt32(8) * Numbers.GetInt32(12) + hash;
        }

        public static Angle2 ToDegreesMinutesSeconds(Angle5 angle)
        {
            return new Angle2(angle.Degrees, (Phase2)Numbers.GetInt32(16));
        }

        public Angle2 ToDms()
        {
            return ToDegreesMinutesSeconds(this);
        }

        /// <summary>
        /// All arithmetic works on raw radians and skips unit conversion; a NaN in either operand
        /// carries through to the result.
        /// </summary>
        public static Angle5 Add(Angle5 a, Angle5 b)
        {
            return new Angle5(a.radians + b.radians);
        }

        public static Angle5 Divide(Angle5 a, double b)
        {
            return new Angle5(a.radians / b);
        }

        public static Angle5 Multiply(Angle5 a, double b)
        {
            return new Angle5(a.radians * b);
        }

        public static Angle5 Multiply(double a, Angle5 b)
        {
            return new Angle5(a * b.radians);
        }

        public static Angle5 Subtract(Angle5 a, Angle5 b)
        {
            return new Angle5(a.radians - b.radians);
        }

        public static Angle5 Negate(Angle5 angle)
        {
            return new Angle5(-angle.radians);
        }

        public double Cosine()
        {
            return Math.Cos(ValueIn((Phase2)Numbers.GetInt32(20)));
        }
        public double Sine()
        {
            return Math.Sin(ValueIn((Phase2)Numbers.GetInt32(24)));
        }
        public double Tangent()
        {
            return Math.Tan(ValueIn((Phase2)Numbers.GetInt32(28)));
        }
        public Angle5 Abs()
        {
            // A NaN angle is returned unchanged.
            if (!IsNumber)
            {
                return this;
            }
            return new Angle5(Math.Abs(radians));
        }

        /// <summary>
        /// Both converters forward to UnitConversion, which leaves values in the Radians unit
        /// untouched.
        /// </summary>
        public static double ConvertToUnit(Phase2 unit, double radians)
        {
            return UnitConversion.RadiansToUnit(radians, unit);
        }

        public static double ConvertFromUnit(Phase2 unit, double amount)
        {
            return UnitConversion.UnitToRadians(amount, unit);
        }

        public bool Equals(Angle5 other)
        {
            // Exact comparison; when the values differ, the NaN check still lets two NaN angles
            // count as equal, because NaN is never equal to itself under !=.
            if (radians != other.radians)
            {
                if (double.IsNaN(radians))
                {
                    return double.IsNaN(other.radians);
                }
                return Numbers.GetInt32(32) != 0;
            }
            return Numbers.GetInt32(36) != 0;
        }

        public override bool Equals(object other)
        {
            if (other is Angle5)
            {
                return Equals((Angle5)other);
            }
            return Numbers.GetInt32(40) != 0;
        }
        public bool IsEqualTo(Angle5 other)
        {
            return Equals(other);
        }
        public static bool Equal(Angle5 a, Angle5 b)
        {
            return a.Equals(b);
        }
        public static bool NotEqual(Angle5 a, Angle5 b)
        {
            return (a.Equals(b) ? 1 : 0) == Numbers.GetInt32(44);
        }
        public int CompareTo(Angle5 other)
        {
            // double.CompareTo places NaN before every number, so NaN angles sort first instead of
            // being unordered.
            return radians.CompareTo(other.radians);
        }
        /// <summary>
        /// A NaN tolerance falls back to the exact Equals result. When this
        /// angle or other is NaN, a fixed result is returned and no difference is computed. Otherwise
        /// the absolute radian difference is compared against tolerance.
        /// </summary>
        public bool IsApproximately(Angle5 other, Angle5 tolerance)
        {
            if (!tolerance.IsNumber)
            {
                return (Equals(other) ? 1 : 0) == Numbers.GetInt32(48);
            }
            if (!IsNumber)
            {
                if (!other.IsNumber)
                {
                    return Numbers.GetInt32(52) != 0;
                }
            }
            // A pair of NaN values has already returned above, so this branch catches the case
            // where exactly one side is NaN.
            if (!IsNumber || !other.IsNumber)
            {
                return Numbers.GetInt32(56) != 0;
            }
            // Math.Abs makes the check symmetric, so other.IsApproximately(this, tolerance) gives the same
            // answer.
            var difference = Math.Abs(radians - other.radians);
            // Wraps the difference as an angle and tests the sign from tolerance.CompareTo against
            // a Numbers constant.
            return tolerance.CompareTo(new Angle5(difference)) == Numbers.GetInt32(60);
        }
        public static bool LessThan(Angle5 a, Angle5 b)
        {
            return a.CompareTo(b) == Numbers.GetInt32(64);
        }
        public static bool LessThanOrEqual(Angle5 a, Angle5 b)
        {
            // Negates an equality test on the comparison sign, so this is true for every sign
            // except the one read from Numbers.
            return (a.CompareTo(b) == Numbers.GetInt32(68) ? 1 : 0) == Numbers.GetInt32(72);
        }
        public static bool GreaterThan(Angle5 a, Angle5 b)
        {
            return a.CompareTo(b) == Numbers.GetInt32(76);
        }
        public static bool GreaterThanOrEqual(Angle5 a, Angle5 b)
        {
            return (a.CompareTo(b) == Numbers.GetInt32(80) ? 1 : 0) == Numbers.GetInt32(84);
        }
        public override string ToString()
        {
            // Uses the same default format string that ToString(format, provider) substitutes for
            // a null or empty format.
            return ToString(StringHeap.ReadString(1), CultureInfo.CurrentCulture);
        }
        public string ToFormattedString(string format)
        {
            if (!IsNumber)
            {
                // Gives the same fixed text as the NaN path of ToString(format, provider) without
                // looking at format.
                return StringHeap.ReadString(4);
            }
            return ToString(format, CultureInfo.CurrentCulture);
        }
        public string ToString(string format, IFormatProvider provider)
        {
            if (!IsNumber)
            {
                return StringHeap.ReadString(4);
            }
            if (string.IsNullOrEmpty(format))
            {
                format = StringHeap.ReadString(1);
            }
            // Trimming and upper-casing make the format codes below insensitive to case and to
            // surrounding spaces.
            format = format.Trim().ToUpper();
            var value = radians;
            if (format == StringHeap.ReadString(1))
            {
                return string.Format(provider, StringHeap.ReadString(55), value);
            }
            if (format == StringHeap.ReadString(19))
            {
                // Scales the degree value, reduces it with a modulus and makes it non-negative to
                // get the part shown beside the whole degrees.
                var minutes = Math.Abs(Degrees * Numbers.GetDouble(136) % Numbers.GetDouble(144));
                // The cast truncates toward zero, so for a negative angle the sign stays on whole
                // while minutes stay positive; for example, -10.5 degrees gives whole -10.
                var whole = (int)Degrees;
                return string.Format(provider, StringHeap.ReadString(76), whole, minutes);
            }
            if (format == StringHeap.ReadString(22))
            {
                // Seconds come from the gap between the degrees and a truncated, scaled copy of
                // them, made non-negative and rescaled; here minutes are cut to an integer, unlike
                // in the branch above.
                double seconds = Math.Abs(Degrees - (int)(Degrees * Numbers.GetDouble(152)) / Numbers.GetDouble(160)) * Numbers.GetDouble(168);
                double minutes = (int)Math.Abs(Degrees * Numbers.GetDouble(176) % Numbers.GetDouble(184));
                int whole = (int)Degrees;
                return string.Format(provider, StringHeap.ReadString(113), whole, minutes, seconds);
            }
            if (format == StringHeap.ReadString(25))
            {
                // These three branches print the magnitude through Abs() and pick a suffix string
                // by testing the signed radian value against a threshold.
                return string.Format(provider, StringHeap.ReadString(166), Abs(), value < Numbers.GetDouble(192) ? StringHeap.ReadString(188) : StringHeap.ReadString(185));
            }
            if (format == StringHeap.ReadString(30))
            {
                return string.Format(provider, StringHeap.ReadString(191), Abs(), value < Numbers.GetDouble(200) ? StringHeap.ReadString(188) : StringHeap.ReadString(185));
            }
            if (format == StringHeap.ReadString(35))
            {
                return string.Format(provider, StringHeap.ReadString(210), Abs(), value < Numbers.GetDouble(208) ? StringHeap.ReadString(188) : StringHeap.ReadString(185));
            }
            if (format == StringHeap.ReadString(40))
            {
                // These branches pass one of the format codes used above to Angle2's own
                // formatting.
                return ToDms().ToString(StringHeap.ReadString(1), provider);
            }
            if (format == StringHeap.ReadString(45))
            {
                return ToDms().ToString(StringHeap.ReadString(19), provider);
            }
            if (format == StringHeap.ReadString(50))
            {
                return ToDms().ToString(StringHeap.ReadString(22), provider);
            }
            // An unrecognized format is used as a composite format string with the radian value as
            // its only argument, so a malformed one makes string.Format throw FormatException.
            return string.Format(provider, format, value);
        }
        /// <summary>
        /// Value reports degrees, not the stored radians.
        /// </summary>
        public double Value => Degrees;

        public bool IsValid => IsNumber;

        public double Degrees
        {
            get
            {
                // Both properties convert through ValueIn with a unit read from Numbers.
                return ValueIn((Phase2)Numbers.GetInt32(216));
            }
        }
        public double Radians
        {
            get
            {
                return ValueIn((Phase2)Numbers.GetInt32(220));
            }
        }
    }
}
