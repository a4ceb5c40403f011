/*
 * Represents an angle as an optional value in degrees, with arithmetic, comparison and text
 * formatting, and converts between degrees and other units through a factor table. Every instance
 * stores degrees. Constructors that take a unit multiply by that unit's degrees-per-unit factor,
 * and ValueIn divides by it, both through UnitConversion2. A missing value (null) and NaN both
 * count as invalid: arithmetic carries null through, comparisons treat all invalid angles as equal
 * and lower than any valid one, and formatting returns "N/A". The Severity2 value passed as a unit
 * picks its factor by integer position, with Severity2.None meaning degrees and Severity2.Error
 * used wherever radians are read or written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Routing
{
    public struct Angle4 : IComparable<Angle4>, IEquatable<Angle4>, IFormattable
    {
        /// <summary>
        /// Degrees, or null for an unset angle; a default Angle4 also holds null here. A stored NaN
        /// is also possible and counts as invalid in the same way.
        /// </summary>
        private readonly double? _value;
        internal Angle4(double degrees)
        {
            _value = degrees;
        }

        internal Angle4(double? degrees)
        {
            _value = degrees;
        }

        public Angle4(double value, Severity2 unit) : this(UnitToDegrees(unit, value))
        {
        }

        /// <summary>
        /// A null value becomes NaN before conversion, so the result holds a non-null NaN rather
        /// than null; it is still invalid, but arithmetic on it yields NaN instead of an unset
        /// result.
        /// </summary>
        public Angle4(double? value, Severity2 unit) : this(UnitToDegrees(unit, value.GetValueOrDefault(double.NaN)))
        {
        }

        public static readonly Angle4 OneDegree = new Angle4(1.0, Severity2.None);

        /// <summary>
        /// Static fields initialize in textual order, so OneDegree must stay above OneArcminute,
        /// and OneArcminute above OneArcsecond; otherwise Divide would read a default (unset) angle
        /// and produce an unset constant.
        /// </summary>
        public static readonly Angle4 OneArcminute = Divide(OneDegree, 60.0);

        public static readonly Angle4 OneArcsecond = Divide(OneArcminute, 60.0);

        public static readonly Angle4 OneRadian = new Angle4(1.0, Severity2.Error);

        public static readonly Angle4 Zero = new Angle4(0.0);
        /// <summary>
        /// Holds null, unlike an angle built from NaN, though the two compare equal under Equals.
        /// </summary>
        public static readonly Angle4 Unset = new Angle4((double?)null);
        public static Angle4 FromDegrees(double? degrees)
        {
            return new Angle4(degrees);
        }
        public static Angle4 FromRadians(double? radians)
        {
            return new Angle4(radians, Severity2.Error);
        }
        /// <summary>
        /// A missing value reads as NaN, so every unit conversion of an invalid angle returns NaN.
        /// </summary>
        public double ValueIn(Severity2 unit)
        {
            return DegreesToUnit(unit, _value.GetValueOrDefault(double.NaN));
        }

        public bool IsValid => !double.IsNaN(_value.GetValueOrDefault(double.NaN));

        public override int GetHashCode()
        {
            return 17 * 23 + Degrees.GetHashCode();
        }

        public Angle ToDms()
        {
            return ConvertToDms(this);
        }
        /// <summary>
        /// Builds the Angle from the degree value with Severity2.None as its unit; an invalid angle
        /// passes NaN.
        /// </summary>
        public static Angle ConvertToDms(Angle4 angle)
        {
            return new Angle(angle.Degrees, Severity2.None);
        }
        /// <summary>
        /// Null on either side gives an unset result, while a stored NaN propagates as NaN through
        /// the addition. Example: 30 + 15 gives 45, and 30 + Unset gives Unset.
        /// </summary>
        public static Angle4 Add(Angle4 a, Angle4 b)
        {
            var a2 = a._value;
            var b2 = b._value;

            double? num;
            if (a2 == null || b2 == null)
            {
                num = null;
            }
            else
            {
                num = a2.GetValueOrDefault() + b2.GetValueOrDefault();
            }

            return new Angle4(num);
        }
        /// <summary>
        /// The divisor is used as given: dividing 10 by 0 stores positive infinity, which IsValid
        /// accepts, while 0 divided by 0 stores NaN.
        /// </summary>
        public static Angle4 Divide(Angle4 a, double b)
        {
            var a2 = a._value;
            double? num2;
            if (a2 == null)
            {
                num2 = null;
            }
            else
            {
                num2 = a2.GetValueOrDefault() / b;
            }

            return new Angle4(num2);
        }

        public static Angle4 Multiply(Angle4 a, double b)
        {
            var a2 = a._value;
            double? num2;
            if (a2 == null)
            {
                num2 = null;
            }
            else
            {
                num2 = a2.GetValueOrDefault() * b;
            }

            return new Angle4(num2);
        }

        public static Angle4 Multiply(double a, Angle4 b)
        {
            var b2 = b._value;
            double? num2;
            if (b2 == null)
            {
                num2 = null;
            }
            else
            {
                num2 = a * b2.GetValueOrDefault();
            }

            return new Angle4(num2);
        }
        public static Angle4 Subtract(Angle4 a, Angle4 b)
        {
            var a2 = a._value;
            var b2 = b._value;

            double? num;
            if (a2 == null || b2 == null)
            {
                num = null;
            }
            else
            {
                num = a2.GetValueOrDefault() - b2.GetValueOrDefault();
            }

            return new Angle4(num);
        }
        public static Angle4 Negate(Angle4 a)
        {
            var num = a._value;
            double? num2;
            if (num == null)
            {
                num2 = null;
            }
            else
            {
                num2 = -num.GetValueOrDefault();
            }

            return new Angle4(num2);
        }
        /// <summary>
        /// The trigonometric methods read the value in the Severity2.Error unit, the same one
        /// Radians uses; an invalid angle gives NaN.
        /// </summary>
        public double Cos()
        {
            return Math.Cos(ValueIn(Severity2.Error));
        }
        public double Sin()
        {
            return Math.Sin(ValueIn(Severity2.Error));
        }
        public double Tan()
        {
            return Math.Tan(ValueIn(Severity2.Error));
        }
        /// <summary>
        /// An invalid angle comes back unchanged, keeping its null or NaN.
        /// </summary>
        public Angle4 Abs()
        {
            if (!IsValid)
            {
                return this;
            }

            return new Angle4(Math.Abs(_value.GetValueOrDefault()));
        }
        public static double DegreesToUnit(Severity2 unit, double value)
        {
            return UnitConversion2.ConvertFromDegrees(value, unit);
        }

        public static double UnitToDegrees(Severity2 unit, double value)
        {
            return UnitConversion2.ConvertToDegrees(value, unit);
        }
        /// <summary>
        /// Two valid angles compare by exact double equality, so values that differ only in the
        /// last bit are unequal. Any two invalid angles are equal, whether they hold null or NaN,
        /// and a valid angle never equals an invalid one.
        /// </summary>
        public bool Equals(Angle4 other)
        {
            if (IsValid && other.IsValid)
            {
                return _value.GetValueOrDefault() == other._value.GetValueOrDefault() && _value.HasValue == other._value.HasValue;
            }

            if (!IsValid)
            {
                return !other.IsValid;
            }

            return false;
        }

        public override bool Equals(object other)
        {
            if (other is Angle4 c)
            {
                return Equals(c);
            }

            return false;
        }
        public bool IsEqualTo(Angle4 other)
        {
            return Equals(other);
        }
        public static bool Equal(Angle4 a, Angle4 b)
        {
            return a.Equals(b);
        }

        public static bool NotEqual(Angle4 a, Angle4 b)
        {
            return !a.Equals(b);
        }
        /// <summary>
        /// Invalid angles tie with each other and sort below every valid angle, so a sort puts
        /// Unset and NaN angles first.
        /// </summary>
        public int CompareTo(Angle4 other)
        {
            if (!IsValid && !other.IsValid)
            {
                return 0;
            }

            if (!IsValid)
            {
                return -1;
            }

            if (!other.IsValid)
            {
                return 1;
            }

            return _value.GetValueOrDefault().CompareTo(other._value.GetValueOrDefault());
        }
        /// <summary>
        /// With an invalid tolerance, this returns whether the two angles differ. If both angles
        /// are invalid it returns false; if only one is invalid it returns true. Otherwise it
        /// returns true only when the absolute difference is strictly greater than the tolerance.
        /// For example, this = 10, other = 12, tolerance = 1 gives a difference of 2; 1 &lt; 2, so the result
        /// is true.
        /// </summary>
        public bool IsWithin(Angle4 other, Angle4 tolerance)
        {
            if (!tolerance.IsValid)
            {
                return !Equals(other);
            }

            if (!IsValid)
            {
                if (!other.IsValid)
                {
                    return false;
                }
            }

            if (IsValid && other.IsValid)
            {
                // The test stays strict because a difference equal to the tolerance makes
                // CompareTo return 0, not -1. For example, 10 against 11 with a tolerance of 1
                // returns false.
                return tolerance.CompareTo(new Angle4(Math.Abs(_value.GetValueOrDefault() - other._value.GetValueOrDefault()))) == -1;
            }

            return true;
        }
        /// <summary>
        /// These helpers go through CompareTo and inherit its ordering of invalid angles:
        /// LessThan(Unset, Zero) is true, and LessThanOrEqual(Unset, Unset) is true.
        /// </summary>
        public static bool GreaterThan(Angle4 a, Angle4 b)
        {
            return a.CompareTo(b) == 1;
        }

        public static bool GreaterThanOrEqual(Angle4 a, Angle4 b)
        {
            return a.CompareTo(b) != -1;
        }

        public static bool LessThan(Angle4 a, Angle4 b)
        {
            return a.CompareTo(b) == -1;
        }

        public static bool LessThanOrEqual(Angle4 a, Angle4 b)
        {
            return a.CompareTo(b) != 1;
        }

        public override string ToString()
        {
            return ToString("D", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The "N/A" check here only returns early, since ToString(format, provider) makes the same
        /// check itself.
        /// </summary>
        public string ToString3(string format)
        {
            if (!IsValid)
            {
                return "N/A";
            }

            return ToString(format, CultureInfo.CurrentCulture);

        }
        public string ToString(string format, IFormatProvider provider)
        {
            if (!IsValid)
            {
                return "N/A";
            }

            if (string.IsNullOrEmpty(format))
            {
                format = "D";
            }

            // Trimming and upper-casing make " dms " and "DMS" pick the same case; the upper-cased
            // text is also what reaches the default branch.
            format = format.Trim().ToUpper();

            var degrees = _value.GetValueOrDefault();

            switch (format)
            {
                case "D":
                    return string.Format(provider, ResourceStrings.GetString(382645), degrees);
                case "DM":
                    {
                        // Degrees are truncated toward zero and minutes are made positive. For
                        // example, 12.5 gives 750 % 60 = 30, which formats as 12 and 30. An input
                        // of -12.5 gives -12 and 30, so the sign appears only on the degrees, or on
                        // the minutes when the degrees are zero.
                        var minutes = Math.Abs(degrees * 60.0 % 60.0);

                        var wholeDegrees = (int)degrees;
                        if (wholeDegrees == 0 && degrees < 0.0)
                        {
                            minutes = -minutes;
                        }
                        return string.Format(provider, ResourceStrings.GetString(382666), wholeDegrees, minutes);
                    }
                case "DMS":
                    {
                        // Seconds are the remainder after the whole minutes, and minutes are
                        // truncated here, unlike in "DM". Example: 12.5125 gives 750.75 minutes,
                        // so minutes = 30 and seconds = 0.0125 × 3600 ≈ 45, formatted as 12, 30,
                        // 45. For -0.005 both degrees and minutes are zero, so the sign moves to
                        // the seconds as -18.
                        var seconds = Math.Abs(degrees - (int)(degrees * 60.0) / 60.0) * 3600.0;
                        double minutes = (int)Math.Abs(degrees * 60.0 % 60.0);

                        var wholeDegrees = (int)degrees;
                        if (wholeDegrees == 0 && degrees < 0.0)
                        {
                            if (minutes != 0.0)
                            {
                                minutes = -minutes;
                            }
                            else
                            {
                                seconds = -seconds;
                            }
                        }
                        return string.Format(provider, ResourceStrings.GetString(382703), wholeDegrees, minutes, seconds);
                    }
                case "D+":
                    // The absolute angle is passed as an Angle4, so the format item in the
                    // resource string formats it through this same method. The letter is S for
                    // negative degrees and N for zero or positive ones; for example, -33.5 formats
                    // as 33.5 with S.
                    return string.Format(provider, ResourceStrings.GetString(382756), Abs(), degrees < 0.0 ? "S" : "N");
                case "DM+":
                    return string.Format(provider, ResourceStrings.GetString(382775), Abs(), degrees < 0.0 ? "S" : "N");
                case "DMS+":
                    return string.Format(provider, ResourceStrings.GetString(382794), Abs(), degrees < 0.0 ? "S" : "N");
                case "DC":
                    // These three cases hand the same degree value to Angle and use its own D, DM
                    // and DMS formatting.
                    return ToDms().ToString("D", provider);
                case "DMC":
                    return ToDms().ToString("DM", provider);
                case "DMSC":
                    return ToDms().ToString("DMS", provider);
                default:
                    // Any other format acts as a composite format string with the degrees as item
                    // 0, so "{0:F2}" gives the value with two decimals; unbalanced braces make
                    // string.Format throw FormatException.
                    return string.Format(provider, format, degrees);
            }
        }
        /// <summary>
        /// Uses unit None, so it returns the stored value unchanged, or NaN when unset.
        /// </summary>
        public double Degrees => ValueIn(Severity2.None);

        public double Radians => ValueIn(Severity2.Error);

        // The value in degrees under the name XmlRouteParser reads, and wrapped into [-180, 180)
        // degrees for the coordinate writers.
        public double InDegrees => Degrees;

        /// <summary>
        /// Wraps the radian value with MathExtensions2.WrapCentered, then converts the result back
        /// to degrees by multiplying by 180/π; a wrapped result of π/2 gives 90.
        /// </summary>
        public double Normalized => MathExtensions2.WrapCentered(Radians) * 180.0 / System.Math.PI;
    }

    /// <summary>
    /// Converts values by knowing how many degrees one of each unit spans: it multiplies by that
    /// size going to degrees and divides by it coming back.
    /// </summary>
    internal static class UnitConversion2
    {
        private const double DegreesPerCircle = 360.0;

        private const double MilsPerCircle = 6400.0;

        private const double DegreesPerMil = DegreesPerCircle / MilsPerCircle;

        private const double ArcminutesPerCircle = 21600.0;

        private const double DegreesPerArcminute = 1.0 / 60.0;

        private const double RadiansPerCircle = 2.0 * Math.PI;

        private const double DegreesPerRadian = 180.0 / Math.PI;

        private const double ArcsecondsPerCircle = 1296000.0;

        private const double DegreesPerArcsecond = 1.0 / 3600.0;
        /// <summary>
        /// Holds the degrees in one unit of each kind, indexed by the integer value of Severity2,
        /// so the order of the entries must match the enum. Any integer value outside 0 to 4 makes
        /// GetFactor throw IndexOutOfRangeException. For example, one mil is 360 / 6400 = 0.05625
        /// degrees.
        /// </summary>
        private static readonly double[] Factors = new double[]
        {
        1.0,
        DegreesPerArcminute,
        DegreesPerArcsecond,
        DegreesPerRadian,
        DegreesPerMil
        };

        private static double GetFactor(Severity2 unit)
        {
            return Factors[(int)unit];
        }
        private static double GetReciprocalFactor(Severity2 unit)
        {
            return 1.0 / GetFactor(unit);
        }
        public static double ConvertFromDegrees(double value, Severity2 unit)
        {
            // Divides by the unit's size: 1 degree in arcminutes is 1 / (1/60) = 60, and the mil
            // entry gives 1 / 0.05625 ≈ 17.78. None skips the table entirely.
            return unit == Severity2.None ? value : value * GetReciprocalFactor(unit);
        }

        public static double ConvertToDegrees(double value, Severity2 unit)
        {
            // Multiplies by the unit's size: 2 with the radian entry gives 2 × 180/π ≈ 114.59
            // degrees, and None returns the value unchanged.
            return unit != Severity2.None ? value * GetFactor(unit) : value;
        }
    }
}
