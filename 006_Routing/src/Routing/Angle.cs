/*
 * Represents a direction as an optional number of degrees, wrapped with period 360 when built,
 * with an undefined state for null, NaN or infinite input. Each method that builds a new Angle
 * sends its result through the private constructor, so wrapping and the undefined check happen in
 * one place. Arithmetic works on the stored degrees, and an undefined operand makes the result
 * undefined. Equality, hashing and ordering treat undefined as a value of its own that sorts
 * first. Unit conversion goes through Angle4 with Severity2 values, and text output picks a layout
 * by matching a format name against ResourceStrings entries.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Routing
{
    public partial struct Angle : IComparable<Angle>, IEquatable<Angle>, IFormattable
    {
        /// <summary>
        /// Null marks an undefined angle; because the field is nullable, default(Angle) is
        /// undefined too, the same state as Undefined. A defined value is always the result of
        /// WrapPeriod with period 360.
        /// </summary>
        private readonly double? degreesValue;
        /// <summary>
        /// Null, NaN and either infinity all give an undefined angle. The check runs before
        /// wrapping, so an infinite sum or product never reaches WrapPeriod.
        /// </summary>
        private Angle(double? degrees)
        {
            if (!degrees.HasValue || (double.IsNaN(degrees.Value) || double.IsInfinity(degrees.Value)))
            {
                degreesValue = null;
            }
            else
            {
                double wrapped = MathExtensions2.WrapPeriod(degrees.GetValueOrDefault(), 360);
                degreesValue = wrapped;
            }
        }

        /// <summary>
        /// Converts value from unit to degrees with Angle4.UnitToDegrees and wraps it; the private
        /// constructor then wraps again and applies the undefined check.
        /// </summary>
        public Angle(double value, Severity2 unit)
            : this(MathExtensions2.WrapPeriod(Angle4.UnitToDegrees(unit, value), 360))
        {

        }

        public static readonly Angle OneDegree = new Angle(1, Severity2.None);

        public static readonly Angle OneRadian = new Angle(1, Severity2.Error);

        public static readonly Angle Zero = new Angle(0);

        public static readonly Angle Undefined = new Angle(null);

        public static Angle FromDegrees(double? degrees)
        {
            return new Angle(degrees);
        }

        /// <summary>
        /// A null argument becomes NaN before conversion. The unit passed is Severity2.Error, the
        /// same unit the Radians property reads back.
        /// </summary>
        public static Angle FromRadians(double? radians)
        {
            return new Angle(radians.GetValueOrDefault(double.NaN), Severity2.Error);
        }

        /// <summary>
        /// Math.Atan2 gives radians, so the result is built with the same Severity2.Error unit that
        /// FromRadians uses.
        /// </summary>
        public static Angle FromAtan2(double y, double x)
        {
            return new Angle(Math.Atan2(y, x), Severity2.Error);
        }

        /// <summary>
        /// Uses Severity2.None, the unit the Degrees property reads, so an undefined angle passes
        /// NaN to Angle4.
        /// </summary>
        public static Angle4 ConvertToUnitValue(Angle angle)
        {
            return new Angle4(angle.Degrees, Severity2.None);
        }

        public Angle4 ToUnitValue()
        {
            return ConvertToUnitValue(this);
        }

        /// <summary>
        /// Returns NaN for an undefined angle instead of throwing; GetSine, GetCosine, GetTangent
        /// and the Degrees and Radians properties pass that NaN on.
        /// </summary>
        public double GetValueIn(Severity2 unit)
        {
            {
                double? degrees = degreesValue;
                if (degrees.HasValue)
                {
                    Severity2 targetUnit = unit;
                    {
                        degrees = degreesValue;
                        return Angle4.DegreesToUnit(targetUnit, degrees.Value);
                    }
                }
                else
                {
                    return double.NaN;
                }
            }
        }

        public bool IsDefined
        {
            get
            {
                double? degrees = degreesValue;
                return degrees.HasValue;
            }
        }

        public void OnDeserialized()
        {

        }

        /// <summary>
        /// Hashes the nullable field, so every undefined angle shares one hash code, which agrees
        /// with Equals treating all undefined angles as equal.
        /// </summary>
        public override int GetHashCode()
        {
            return degreesValue.GetHashCode();
        }

        /// <summary>
        /// True only for stored degrees strictly between 0 and 180; 0, 180 and undefined give
        /// false.
        /// </summary>
        public bool IsInUpperHalf()
        {
            {
                double? degrees = degreesValue;
                if (!degrees.HasValue)
                {
                    return false;
                }
                else
                {
                    {
                        degrees = degreesValue;
                        double limit = 0;
                        if (degrees.GetValueOrDefault() > limit & degrees.HasValue)
                        {
                            {
                                degrees = degreesValue;
                                return degrees.Value < 180;
                            }
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// True for stored degrees above 180, with no upper bound test since the value is only ever
        /// a WrapPeriod result. Exactly 180 and undefined give false.
        /// </summary>
        public bool IsInLowerHalf()
        {
            {
                double? degrees = degreesValue;
                if (!degrees.HasValue)
                {
                    return false;
                }
                else
                {
                    {
                        degrees = degreesValue;
                        double limit = 180;
                        return degrees.GetValueOrDefault() > limit & degrees.HasValue;
                    }
                }
            }
        }

        /// <summary>
        /// True below 90 or above 270. Exactly 90, exactly 270 and undefined give false.
        /// </summary>
        public bool IsCosinePositive()
        {
            {
                double? degrees = degreesValue;
                if (!degrees.HasValue)
                {
                    return false;
                }
                else
                {
                    {
                        degrees = degreesValue;
                        double limit = 90;
                        if (!(degrees.GetValueOrDefault() < limit & degrees.HasValue))
                        {
                            {
                                degrees = degreesValue;
                                limit = 270;
                                return degrees.GetValueOrDefault() > limit & degrees.HasValue;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only strictly between 90 and 270, so 90 and 270 fall under neither this method nor
        /// IsCosinePositive.
        /// </summary>
        public bool IsCosineNegative()
        {
            {
                double? degrees = degreesValue;
                if (!degrees.HasValue)
                {
                    return false;
                }
                else
                {
                    {
                        degrees = degreesValue;
                        double limit = 90;
                        if (degrees.GetValueOrDefault() > limit & degrees.HasValue)
                        {
                            {
                                degrees = degreesValue;
                                limit = 270;
                                return degrees.GetValueOrDefault() < limit & degrees.HasValue;
                            }
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Computes 360 minus the stored degrees, so 30 gives 330 before wrapping; an undefined
        /// angle feeds NaN into the subtraction rather than null.
        /// </summary>
        public static Angle Negate(Angle angle)
        {
            return new Angle(MathExtensions2.WrapPeriod(360d - angle.degreesValue.GetValueOrDefault(double.NaN), 360));
        }

        /// <summary>
        /// Undefined on either side makes the sum undefined. Otherwise the raw sum, for example 200
        /// + 250 = 450, goes to the private constructor to be wrapped.
        /// </summary>
        public static Angle Add(Angle left, Angle right)
        {
            {
                double? leftDegrees = left.degreesValue;
                double? rightDegrees = right.degreesValue;
                double? sum;
                if (!(leftDegrees.HasValue & rightDegrees.HasValue))
                {
                    double? none;
                    none = null;
                    sum = none;
                }
                else
                {
                    sum = leftDegrees.GetValueOrDefault() + rightDegrees.GetValueOrDefault();
                }

                return new Angle(sum);
            }
        }

        /// <summary>
        /// When the left degrees are smaller, 360 is added to them first so the raw difference is
        /// not negative. For example, 30 minus 350 becomes 390 - 350 = 40.
        /// </summary>
        public static Angle Subtract(Angle left, Angle right)
        {
            {
                double? leftDegrees = left.degreesValue;

                double? first = leftDegrees;
                double? second = right.degreesValue;
                // The non-short-circuit & evaluates both HasValue checks, and the shift happens
                // only when both sides are defined.
                if (first.GetValueOrDefault() < second.GetValueOrDefault() & (first.HasValue & second.HasValue))
                {
                    {
                        second = leftDegrees;
                        double fullCircle = 360;
                        double? shifted;
                        if (!second.HasValue)
                        {
                            first = null;
                            shifted = first;
                        }
                        else
                        {
                            shifted = second.GetValueOrDefault() + fullCircle;
                        }
                        leftDegrees = shifted;
                    }
                }
                {
                    second = leftDegrees;
                    first = right.degreesValue;
                    double? difference;
                    // Either side undefined gives an undefined result, whatever the shift step
                    // did.
                    if (!(second.HasValue & first.HasValue))
                    {
                        double? none;
                        none = null;
                        difference = none;
                    }
                    else
                    {
                        difference = second.GetValueOrDefault() - first.GetValueOrDefault();
                    }

                    return new Angle(difference);
                }
            }
        }

        /// <summary>
        /// Multiplies the stored degrees. A product that is infinite, such as scaling by
        /// double.PositiveInfinity, or NaN becomes undefined in the private constructor.
        /// </summary>
        public static Angle Scale(Angle angle, double factor)
        {
            double? degrees = angle.degreesValue;
            double multiplier = factor;
            double? product;
            if (!degrees.HasValue)
            {
                double? none;
                none = null;
                product = none;
            }
            else
            {
                product = degrees.GetValueOrDefault() * multiplier;
            }

            return new Angle(product);
        }

        /// <summary>
        /// Same result as the other Scale overload, with the arguments in the other order.
        /// </summary>
        public static Angle Scale(double factor, Angle angle)
        {
            double? degrees = angle.degreesValue;
            double multiplier = factor;
            double? product;
            if (!degrees.HasValue)
            {
                double? none;
                none = null;
                product = none;
            }
            else
            {
                product = degrees.GetValueOrDefault() * multiplier;
            }

            return new Angle(product);
        }

        /// <summary>
        /// Computes other minus this, the reverse operand order from Subtract(this, other).
        /// </summary>
        public Angle SubtractFrom(Angle other)
        {
            return Subtract(other, this);
        }

        /// <summary>
        /// Calls Add with this as the right operand; the sum is the same in either order.
        /// </summary>
        public Angle AddTo(Angle other)
        {
            return Add(other, this);
        }

        /// <summary>
        /// Reads radians through GetValueIn, so an undefined angle gives Math.Sin(NaN), which is
        /// NaN; the cosine and tangent methods behave the same way.
        /// </summary>
        public double GetSine()
        {
            return Math.Sin(GetValueIn(Severity2.Error));
        }

        public double GetCosine()
        {
            return Math.Cos(GetValueIn(Severity2.Error));
        }

        public double GetTangent()
        {
            return Math.Tan(GetValueIn(Severity2.Error));
        }

        /// <summary>
        /// Folds the angle to its distance from 0: stored degrees above 180 become 360 minus them,
        /// so 300 gives 60, while 120 stays 120. An undefined angle is returned unchanged.
        /// </summary>
        public Angle GetAcuteAngle()
        {
            if (!IsDefined)
            {
                return this;
            }
            else
            {
                double? degrees = degreesValue;
                double value = degrees.GetValueOrDefault();
                return new Angle(value > 180 ? 360 - value : value);
            }
        }

        /// <summary>
        /// Adds 180 and lets the constructor wrap the result, so 270 becomes 450 before wrapping;
        /// undefined stays undefined.
        /// </summary>
        public Angle Opposite()
        {
            double? degrees = degreesValue;

            double halfCircle = 180;
            double? result;
            if (!degrees.HasValue)
            {
                double? none;
                none = null;
                result = none;
            }
            else
            {
                result = degrees.GetValueOrDefault() + halfCircle;
            }

            return new Angle(result);
        }

        /// <summary>
        /// Two undefined angles are equal, an undefined and a defined one never are, and two
        /// defined ones compare their stored doubles exactly, with no tolerance.
        /// </summary>
        public bool Equals(Angle other)
        {
            if (!IsDefined || !other.IsDefined)
            {
                if (!IsDefined)
                {
                    return !other.IsDefined;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                double? mine = degreesValue;
                double? theirs = other.degreesValue;
                return mine.GetValueOrDefault() == theirs.GetValueOrDefault() & mine.HasValue == theirs.HasValue;
            }
        }

        /// <summary>
        /// Any object that is not an Angle, including null, gives false before the unboxing cast.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is Angle))
            {
                return false;
            }
            else
            {
                return this.Equals((Angle)other);
            }
        }

        public static bool AreEqual(Angle left, Angle right)
        {
            return left.Equals(right);
        }

        public static bool AreNotEqual(Angle left, Angle right)
        {
            return !(left.Equals(right));
        }

        public bool IsEqualTo(Angle other)
        {
            return Equals(other);
        }

        /// <summary>
        /// Undefined sorts before every defined angle and equals another undefined one. Defined
        /// angles compare by stored degrees using double.CompareTo.
        /// </summary>
        public int CompareTo(Angle other)
        {
            if (!IsDefined)
            {
                if (!other.IsDefined)
                {
                    return 0;
                }
            }
            if (!IsDefined)
            {
                return -1;
            }
            if (!other.IsDefined)
            {
                return 1;
            }
            double mine = degreesValue.GetValueOrDefault();
            {
                double? theirs = other.degreesValue;
                return mine.CompareTo(theirs.GetValueOrDefault());
            }
        }

        /// <summary>
        /// Both sides are folded with GetAcuteAngle before comparing, so 300 (folded to 60) is not
        /// greater than 90.
        /// </summary>
        public bool IsGreaterThan(Angle other)
        {
            if (!other.IsDefined || !IsDefined)
            {
                return GreaterThan(GetAcuteAngle(), other.GetAcuteAngle());
            }
            else
            {
                return GreaterThan(GetAcuteAngle(), other.GetAcuteAngle());
            }
        }

        public bool IsWithin(Angle other, Angle tolerance)
        {
            if (!tolerance.IsDefined)
            {
                return !this.Equals(other);
            }
            else
            {
                if (!IsDefined && !other.IsDefined)
                {
                    return false;
                }
                else
                {
                    if (!IsDefined || !other.IsDefined)
                    {
                        return true;
                    }
                    else
                    {
                        Angle difference = Subtract(this, other);
                        return LessThan(tolerance, difference.GetAcuteAngle());
                    }
                }
            }
        }

        /// <summary>
        /// These comparison helpers test CompareTo against exactly 1 or -1 rather than the sign of
        /// the result.
        /// </summary>
        public static bool GreaterThan(Angle left, Angle right)
        {
            return left.CompareTo(right) == 1;
        }

        public static bool GreaterThanOrEqual(Angle left, Angle right)
        {
            return !(left.CompareTo(right) == -1);
        }

        public static bool LessThan(Angle left, Angle right)
        {
            return left.CompareTo(right) == -1;
        }

        public static bool LessThanOrEqual(Angle left, Angle right)
        {
            return !(left.CompareTo(right) == 1);
        }

        /// <summary>
        /// Both the undefined text and the layout applied to the nullable degrees come from
        /// ResourceStrings.
        /// </summary>
        public override string ToString()
        {
            if (!IsDefined)
            {
                return ResourceStrings.GetString(382612);
            }
            else
            {
                return string.Format(ResourceStrings.GetString(382813), degreesValue);
            }
        }

        /// <summary>
        /// Delegates to ToString with the current culture; the undefined check here yields the same
        /// text that ToString would.
        /// </summary>
        public string Format(string format)
        {
            if (!IsDefined)
            {
                return ResourceStrings.GetString(382612);
            }
            else
            {
                return ToString(format, System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// An undefined angle skips formatting entirely. A null or empty format falls back to a
        /// default resource name, and the format is then normalised and compared with resource-held
        /// names to pick a layout.
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            if (!IsDefined)
            {
                return ResourceStrings.GetString(382612);
            }
            else
            {
                if (string.IsNullOrEmpty(format))
                {
                    format = ResourceStrings.GetString(103289);
                }
                // Every comparison below is an exact match of this trimmed, upper-cased text
                // against a resource value.
                format = format.Trim().ToUpper();
                double degrees = degreesValue.GetValueOrDefault();
                if (format == ResourceStrings.GetString(103289))
                {
                    return string.Format(provider, ResourceStrings.GetString(382645), degreesValue);
                }
                else
                {
                    if (format == ResourceStrings.GetString(382627))
                    {
                        // This gives whole degrees and decimal minutes. For example, 12.5 gives 12
                        // and 30.0. The minutes carry the sign when the degrees are zero.
                        double minutes = Math.Abs(degrees * 60 % 60);
                        int wholeDegrees = (int)degrees;
                        if (wholeDegrees == 0 && degrees < 0)
                        {
                            minutes = -minutes;
                        }
                        return string.Format(provider, ResourceStrings.GetString(382666), wholeDegrees, minutes);
                    }
                    else
                    {
                        if (format == ResourceStrings.GetString(2789))
                        {
                            // Seconds are what is left after removing the whole minutes, times
                            // 3600, and minutes are truncated here. Tracing 12.5125: degrees times
                            // 60 is 750.75, which truncates to 750, and 750 / 60 is 12.5. That
                            // leaves 0.0125, or 45 seconds, with 30 minutes and 12 whole degrees.
                            double seconds = Math.Abs(degrees - (int)(degrees * 60d) / 60d) * 3600;
                            double minutes = (int)Math.Abs(degrees * 60 % 60);
                            int wholeDegrees = (int)degrees;
                            // With zero whole degrees the sign cannot show on them, so it goes on
                            // the minutes, or on the seconds when the minutes are zero.
                            if (wholeDegrees == 0 && degrees < 0)
                            {
                                if (minutes != 0)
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
                        else
                        {
                            if (format == ResourceStrings.GetString(382630))
                            {
                                // The suffix is chosen from the half the stored degrees lie in,
                                // above 180 taking the alternate one. The value passed in is the
                                // angle folded by GetAcuteAngle.
                                return string.Format(provider, ResourceStrings.GetString(382756), GetAcuteAngle(), degrees > 180 ? ResourceStrings.GetString(109621) : ResourceStrings.GetString(2797));
                            }
                            else
                            {
                                // Same suffix rule as the branch above, with a different layout
                                // resource; the next branch follows the same pattern.
                                if (format == ResourceStrings.GetString(382635))
                                {
                                    return string.Format(provider, ResourceStrings.GetString(382775), GetAcuteAngle(), degrees > 180 ? ResourceStrings.GetString(109621) : ResourceStrings.GetString(2797));
                                }
                                else
                                {
                                    if (format == ResourceStrings.GetString(382640))
                                    {
                                        return string.Format(provider, ResourceStrings.GetString(382794), GetAcuteAngle(), degrees > 180 ? ResourceStrings.GetString(109621) : ResourceStrings.GetString(2797));
                                    }
                                    else
                                    {
                                        // Any other name is used as a composite format string with
                                        // the degrees as argument 0, after the trimming and
                                        // upper-casing above.
                                        return string.Format(provider, format, degrees);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NaN for an undefined angle, as GetValueIn returns.
        /// </summary>
        public double Degrees
        {
            get
            {
                return GetValueIn(Severity2.None);
            }
        }

        /// <summary>
        /// Reads in Severity2.Error, the unit FromRadians and FromAtan2 build with; NaN when
        /// undefined.
        /// </summary>
        public double Radians
        {
            get
            {
                return GetValueIn(Severity2.Error);
            }
        }
    }
}
