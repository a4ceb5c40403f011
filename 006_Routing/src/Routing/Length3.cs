/*
 * Holds a length as a single double of meters and converts to and from the units of the nested
 * enum through two parallel lookup tables indexed by the enum value. A NaN meter value means "no
 * value": equality treats two NaNs as equal, and ordering puts NaN after every number, which in
 * turn shapes Min, Max and the comparison operators. Formatting with a format string uses a
 * regular expression to pick a unit symbol and number format, then hands both to Format(unit,
 * ...), which converts the meters and appends the symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Routing {
    internal readonly struct Length3 : IComparable<Length3>, IEquatable<Length3>, IFormattable {
        /// <summary>
        /// Each value doubles as an index into MetersPerUnit, UnitsPerMeter and UnitSymbols, so the
        /// numbering here and the order of those arrays must stay aligned.
        /// </summary>
        public enum LengthUnit {
            Meter = 0,
            Kilometer = 1,
            Mile = 2,
            NauticalMile = 3,
            Yard = 4,
            Foot = 5,
            Inch = 6,
            Centimeter = 7,
            Millimeter = 8,
            Furlong = 9,
            Chain = 10,
            Rod = 11,
        }
        /// <summary>
        /// These are assigned in the static constructor, which runs after the array initializers
        /// below.
        /// </summary>
        public static readonly Length3 Minimum;
        public static readonly Length3 Maximum;
        public static readonly Length3 Zero;
        public static readonly Length3 One;
        public static readonly Length3 Ten;
        public static readonly Length3 NaN;
        public static readonly Length3 Infinity;
        /// <summary>
        /// The position of each entry is the LengthUnit it is shown for, and ToString(format,
        /// provider) maps a matched entry back to a unit by its position.
        /// </summary>
        private static readonly string[] UnitSymbols = new string[] { "Edge", ",", "*", "/", "F", "not", "Feet", "Nauticalmiles_Are_Bigger_Than_Statutemiles", "Statutemiles", "Decimeters_Are_10x_Larger_Than_Centimeters", "Meters", "Yards_Not_Metric", };
        /// <summary>
        /// The only state; every operator, comparison and conversion works on this meter value.
        /// </summary>
        private readonly double meters;
        /// <summary>
        /// These are the reciprocals of MetersPerUnit, used by GetValueIn; for example index 8
        /// (Millimeter) is 1000, so 0.5 m reads as 500.
        /// </summary>
        private static readonly double[] UnitsPerMeter = new double[] { 1, 1 / ((double) 1000), 1 / MetersPerMile, 1 / MetersPerNauticalMile, 1 / MetersPerYard, 1 / MetersPerFoot, 1 / MetersPerInch, 100, 1000, 1 / ((double) 201.168), 1 / ((double) 20.1168), 1 / ((double) 5.0292), };
        /// <summary>
        /// These are the meters in one unit, used by the public constructor; for example index 1
        /// (Kilometer) is 1000, so new Length3(2.5, Kilometer) stores 2500 m.
        /// </summary>
        private static readonly double[] MetersPerUnit = new double[] { 1, 1000, MetersPerMile, MetersPerNauticalMile, MetersPerYard, MetersPerFoot, MetersPerInch, 0.01, 0.001, 201.168, 20.1168, 5.0292, };
        private const double MetersPerCable = 185.20000000000002;
        private const double MetersPerDataMile = 1828.8;
        private const double MetersPerFathom = 1.8288;
        private const double MetersPerFoot = 0.30479999999999996;
        private const double MetersPerInch = 0.0254;
        private const double MetersPerNauticalMile = 1852d;
        private const double MetersPerMile = 1609.344;
        private const double MetersPerYard = 0.9144;
        /// <summary>
        /// Takes raw meters with no conversion; operators and FromMeters build results through it.
        /// </summary>
        private Length3(double meters) {
            this.meters = meters;
        }
        /// <summary>
        /// A unit outside 0..11 makes the array index throw IndexOutOfRangeException.
        /// </summary>
        public Length3(double value, LengthUnit unit) {
            meters = value * MetersPerUnit[(int) unit];
        }
        static Length3() {
            Minimum = new Length3(double.MinValue, LengthUnit.Meter);
            Maximum = new Length3(double.MaxValue, LengthUnit.Meter);
            Zero = new Length3(0, LengthUnit.Meter);
            Ten = new Length3(10, LengthUnit.Meter);
            One = new Length3(1, LengthUnit.Meter);
            NaN = new Length3(double.NaN);
            Infinity = new Length3(double.PositiveInfinity);
        }
        public static Length3 FromMeters(double meters) {
            return new Length3(meters);
        }
        public Length3 Coalesce() {
            return Coalesce(NaN);
        }
        public Length3 Coalesce(Length3 fallback) {
            if(!HasValue) {
                return fallback;
            }
            return this;
        }
        /// <summary>
        /// For example, 1609.344 m times UnitsPerMeter[2] (1 / MetersPerMile) gives 1 for Mile.
        /// </summary>
        public double GetValueIn(LengthUnit unit) {
            return meters * UnitsPerMeter[(int) unit];
        }
        public double GetMeters() {
            return meters;
        }
        /// <summary>
        /// A finite length; NaN and the infinities are not valid.
        /// </summary>
        public bool IsValid => double.IsFinite(meters);

        /// <summary>
        /// Only NaN counts as missing, so the infinities have a value here although IsValid rejects
        /// them.
        /// </summary>
        public bool HasValue {
            get {
                return double.IsNaN(meters) == false;
            }
        }
        public static Length3 operator +(Length3 left, Length3 right) {
            return new Length3(left.meters + right.meters);
        }
        public static Length3 operator /(Length3 left, double right) {
            return new Length3(left.meters / right);
        }
        public static Length3 operator /(double left, Length3 right) {
            return new Length3(left / right.meters);
        }
        
        /// <summary>
        /// Useful for dimensionless calculations.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static double operator /(Length3 left, Length3 right) {
            return left.meters / right.meters;
        }
        public static Length3 operator *(Length3 left, double right) {
            return new Length3(left.meters * right);
        }
        public static Length3 operator *(double left, Length3 right) {
            return new Length3(left * right.meters);
        }
        public static Length3 operator -(Length3 left, Length3 right) {
            return new Length3(left.meters - right.meters);
        }
        public static Length3 operator -(Length3 value) {
            return new Length3(-value.meters);
        }
        public Length3 Abs() {
            return new Length3(Math.Abs(meters));
        }
        /// <summary>
        /// Equal non-NaN values share a meter value and so share this hash.
        /// </summary>
        public override int GetHashCode() {
            var value = GetMeters();
            var hash = value.GetHashCode();
            return 1 * 397 + hash;
        }
        
        /// <summary>
        /// Compares two values for equality (NaN, NaN counts as equal).
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public bool Equals(Length3 other) {
            // Two numbers are equal only on exact ==; two NaNs are equal; a NaN and a number are
            // not.
            if(HasValue && other.HasValue) {
                if(meters == other.meters) {
                    return true;
                }
            } else {
                if(!HasValue) {
                    return other.HasValue == false;
                }
                return false;
            }
            return false;
        }
        public override bool Equals(object other) {
            if(other is Length3) {
                return Equals((Length3) other);
            }
            return false;
        }
        public static bool operator ==(Length3 left, Length3 right) {
            return left.Equals(right);
        }
        public static bool operator !=(Length3 left, Length3 right) {
            return left.Equals(right) == false;
        }
        public bool IsEqualTo(Length3 other) {
            return Equals(other);
        }
        /// <summary>
        /// NaN against NaN gives 0, NaN against a number gives 1 and a number against NaN gives -1,
        /// so NaN sorts after every number, Maximum and Infinity included.
        /// </summary>
        public int CompareTo(Length3 other) {
            if(!HasValue) {
                if(!other.HasValue) {
                    return 0;
                }
            }
            if(!HasValue) {
                return 1;
            }
            if(!other.HasValue) {
                return -1;
            }
            return meters.CompareTo(other.meters);
        }

        /// <summary>
        /// Determines whether the specified value lies within the tolerance of this one.
        /// A NaN tolerance falls back to exact equality.
        /// </summary>
        /// <param name="other">The value to compare with.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns><c>true</c> if the specified value is near; otherwise, <c>false</c>.</returns>
        public bool IsApproximatelyEqual(Length3 other, Length3 tolerance) {
            // A NaN tolerance falls back to Equals, the only path on which two NaNs count as near.
            if(!tolerance.HasValue) {
                return Equals(other) == true;
            }
            if(!HasValue) {
                if(!other.HasValue) {
                    return false;
                }
            }
            // With a usable tolerance, any NaN operand, two NaNs included, gives false.
            if(!HasValue || !other.HasValue) {
                return false;
            }
            var difference = Math.Abs(meters - other.meters);
            // The tolerance must be strictly greater than the difference: 10 m against 10.25 m is
            // near with tolerance 0.5 m but not with 0.25 m, where CompareTo gives 0.
            return tolerance.CompareTo(new Length3(difference)) == 1;
        }
        /// <summary>
        /// These operators check CompareTo for exactly -1 or 1, the values its NaN branches return
        /// and double.CompareTo gives; because NaN sorts last, NaN &gt; Maximum is true and NaN
        /// &lt; Zero is false.
        /// </summary>
        public static bool operator <(Length3 left, Length3 right) {
            return left.CompareTo(right) == -1;
        }
        public static bool operator <=(Length3 left, Length3 right) {
            return (left.CompareTo(right) <= 0) == true;
        }
        public static bool operator >(Length3 left, Length3 right) {
            return left.CompareTo(right) == 1;
        }
        public static bool operator >=(Length3 left, Length3 right) {
            return (left.CompareTo(right) >= 0) == true;
        }
        /// <summary>
        /// Throws on an empty array; ties keep the earlier element, and since every number is less
        /// than NaN, NaN is returned only when all inputs are NaN, e.g. Min(NaN, 3 m, 2 m) gives 2
        /// m.
        /// </summary>
        public static Length3 Min(params Length3[] values) {
            if(values.Length == 0) {
                throw new Exception("Other "+nameof(Length3)+".Min overload needed for multiple elements.");
            }
            Length3 result = values.First();
            using(IEnumerator<Length3> enumerator = values.Skip(1).GetEnumerator()) {
                while(enumerator.MoveNext()) {
                    Length3 current = enumerator.Current;
                    if(current < result) {
                        result = current;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Because NaN is greater than every number, one NaN anywhere makes the result NaN, e.g.
        /// Max(2 m, NaN, 5 m) gives NaN; ties keep the earlier element.
        /// </summary>
        public static Length3 Max(params Length3[] values) {
            if(values.Length == 0) {
                throw new Exception("Other "+nameof(Length3)+".Max overload needed for multiple elements.");
            }
            Length3 result = values.First();
            using(IEnumerator<Length3> enumerator = values.Skip(1).GetEnumerator()) {
                while(enumerator.MoveNext()) {
                    Length3 current = enumerator.Current;
                    if(current > result) {
                        result = current;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Always uses the N4 number format; the unit is chosen by comparing the absolute value
        /// with Zero and Minimum.
        /// </summary>
        public override string ToString() {
            var absolute = Abs();
            if(absolute < Zero) {
                return Format(LengthUnit.Centimeter, "N4");
            }
            if(absolute < Minimum) {
                return Format(LengthUnit.Mile, "N4");
            }
            return Format(LengthUnit.Meter, "N4");
        }

        public string Format(string format) {
            return ToString(format, System.Globalization.CultureInfo.CurrentCulture);
        }
        /// <summary>
        /// NaN returns "NaN" before the format string is looked at; otherwise a blank or null
        /// format is replaced by one of the UnitSymbols entries, chosen by comparing the value with
        /// Zero and Minimum.
        /// </summary>
        public string ToString(string format, IFormatProvider provider) {
            if(!HasValue) {
                return "NaN";
            }
            if(format == null || string.IsNullOrWhiteSpace(format)) {
                if(this < Zero) {
                    format = UnitSymbols[1];
                } else if(this < Minimum) {
                    format = UnitSymbols[5];
                } else {
                    format = UnitSymbols[11];
                }
            }
            // Each entry is escaped so that regex metacharacters in it match literally inside the
            // alternation.
            string symbols = string.Join("|", UnitSymbols.Select(s => System.Text.RegularExpressions.Regex.Escape(s)));
            // The optional prefix is a unit symbol, an optional N, G or F code with one digit,
            // then "*" or "/"; the closing N, G or F code and its digit must be present for a
            // match but are not read afterwards.
            var match = System.Text.RegularExpressions.Regex.Match(format, "^((?<unit>"+symbols+")(?<format>[NGF](?<digits>\\d)?)?[*/])?[NGF](?<digits>\\d)?$");
            var symbol = "";
            var numberFormat = "N4";
            // If the string does not match, or a group is absent, the defaults stay: no symbol and
            // N4.
            if(match.Success) {
                if(match.Groups["unit"].Success) {
                    symbol = match.Groups["unit"].Value;
                }
                if(match.Groups["format"].Success) {
                    numberFormat = match.Groups["format"].Value;
                }
            }
            // An empty or unknown symbol gives -1 and so meters; otherwise the symbol's position
            // becomes the unit, e.g. position 4 selects Yard.
            var index = Array.FindIndex(UnitSymbols, (s)=>s.Equals(symbol));
            var unit = LengthUnit.Meter;
            if(index != -1) {
                unit = (LengthUnit) index;
            }
            return Format(unit, numberFormat, provider);
        }

        /// <summary>
        /// Provides formatted display of the distance.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="format">The number format.</param>
        /// <param name="provider">The format provider.</param>
        /// <returns>System.String.</returns>
        public string Format(LengthUnit unit, string format = "F", System.IFormatProvider provider = null) {
            // A NaN value prints as "NaN" whatever the unit.
            if(HasValue == false) {
                return "NaN";
            }
            if(provider == null) {
                provider = System.Globalization.CultureInfo.CurrentCulture;
            }
            // For example, 2500 m with Kilometer and "F" gives 2.5 formatted with the culture's
            // default decimals, such as "2.50", followed by a space and UnitSymbol(Kilometer).
            var value = GetValueIn(unit);
            return value.ToString(format, provider) + " " + UnitSymbol(unit);
        }
        /// <summary>
        /// Indexes UnitSymbols by the enum value, so a unit outside 0..11 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string UnitSymbol(LengthUnit unit) {
            return UnitSymbols[(int) unit];
        }
    }
}
