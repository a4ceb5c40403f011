using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
namespace Routing {
    /// <summary>
    /// A class for holding a Length and supporting some basic unit conversions.
    /// 
    /// Do not instantiate a Length directly. Instead, simply multiply a
    /// number by one of the static constants in this class.
    /// 
    /// </summary>
    public struct Length2: IComparable<Length2>, IEquatable<Length2>, IFormattable{
        /// <summary>One meter.</summary>
        public static readonly Length2 Meter;
        /// <summary>One kilometer.</summary>
        public static readonly Length2 Kilometer;
        /// <summary>One nautical mile.</summary>
        public static readonly Length2 NauticalMile;
        /// <summary>One millimeter.</summary>
        public static readonly Length2 Millimeter;
        /// <summary>One inch.</summary>
        public static readonly Length2 Inch;
        /// <summary>A length of zero.</summary>
        public static readonly Length2 Zero;
        /// <summary>A length without a value.</summary>
        public static readonly Length2 Empty;

        private const double CableInMeters = 185.20000000000002;
        private const double RodInMeters = 1828.8;
        private const double FathomInMeters = 1.8288;
        private const double FootInMeters = 0.30479999999999996;
        private const double InchInMeters = 0.0254;
        private const double NauticalMileInMeters = 1852.0;
        private const double StatuteMileInMeters = 1609.344;
        private const double YardInMeters = 0.9144;

        /// <summary>
        /// Null means "no value yet". NaN is kept as a value, so HasValue is true for NaN while
        /// IsValid is false.
        /// </summary>
        private Length2(double? length){
            
            this._meters = length;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Length2"/> struct.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="unit">The unit the value is given in.</param>
        public Length2(double value, LengthUnit unit) {
            // Converts to meters once at construction. For example, 2 nautical miles becomes 2 *
            // 1852.0 = 3704 m. The cast means every LengthUnit value must index both conversion
            // arrays and the abbreviation array.
            this._meters = value * _conversions[(int)unit];
        }

        static Length2() {
            // Static field initializers, including the abbreviation and conversion tables declared
            // further down, run before this constructor body, so _conversions is already filled
            // when these instances are built.
            Meter = new Length2(1.0, LengthUnit.Meters);
            Kilometer = new Length2(1.0, LengthUnit.Kilometers);
            NauticalMile = new Length2(1.0, LengthUnit.NauticalMiles);
            Inch = new Length2(1.0, LengthUnit.Inches);
            Millimeter = new Length2(1.0, LengthUnit.Millimeters);
            // Zero has a value and Empty does not. Zero compares greater than Empty and is not
            // equal to it.
            Zero = new Length2(0.0);
            Empty = new Length2(default(double?));
        }

        /// <summary>
        /// Array of unit abbreviations.
        /// </summary>
        /// <remarks>
        /// These need to be in the same order as the
        /// enumerated type that is defined below.
        /// </remarks>
        private static readonly string[] _abbreviations = {
            ResourceStrings.GetString(383311),
            ResourceStrings.GetString(382627),
            ResourceStrings.GetString(383316),
            ResourceStrings.GetString(383321),
            ResourceStrings.GetString(383326),
            ResourceStrings.GetString(148378),
            ResourceStrings.GetString(383331),
            ResourceStrings.GetString(383336),
            ResourceStrings.GetString(65037),
            ResourceStrings.GetString(71175),
            ResourceStrings.GetString(383341),
            ResourceStrings.GetString(383346)
        };

        /// <summary>
        /// The length is stored in the class in meters, which is not a user customizable value:
        /// this is for internal calculations. and it is in a nullable double because we may not know
        /// the value yet.
        /// </summary>
        private readonly double? _meters;

        /// <summary>
        /// Creates a length from a nullable number of meters.
        /// </summary>
        /// <param name="meters">The length in meters, or null.</param>
        /// <returns>A new Length</returns>
        public static Length2 FromNullable(double? meters) {
            // Builds the length from a nullable number already in meters, with no conversion.
            // Passing null gives the same state as Empty.
            return new Length2(meters);
        }

        /// <summary>
        /// Gets the value in the given unit.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <returns>The value, or NaN if this length has no value.</returns>
        public double ValueIn(LengthUnit unit) {
            // Lifted nullable multiplication: an empty length gives null here, which becomes NaN
            // below. For example, 3704 m in kilometers is 3704 * 0.001 = 3.704.
            double? value = _meters * _dbconversions[(int)unit];
            if (!value.HasValue) {
                return double.NaN;
            }
            return value.GetValueOrDefault();
        }

        /// <summary>
        /// The current value in meters. 
        /// </summary>
        /// <remarks>
        /// Note that if the length is invalid (did not parse or was created wrongly) we may return NaN for a value
        /// </remarks>
        public double Meters {
            get {
                return ValueIn(LengthUnit.Meters);
            }
        }
 
        /// <summary>
        /// Gets a value indicating whether this instance has value.
        /// </summary>
        /// <remarks>
        /// Note that if the length is invalid (did not parse or was created wrongly) we may return NaN for a value
        /// even if HasValue is true.
        /// </remarks>
        public bool HasValue {
            get {
                return _meters.HasValue;
            }
        }

        /// <summary>
        /// Returns true if this instance is valid
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid {
            get {
                return
                    _meters.HasValue && !double.IsNaN(_meters.Value);
                    
            }
        }

        // The same readings under the names other callers use: Value is the value in meters,
        // NauticalMiles the value in nautical miles, IsSet and IsDefined say whether it is valid.
        public double Value => Meters;

        public double NauticalMiles => ValueIn(LengthUnit.NauticalMiles);

        public bool IsSet => IsValid;

        public bool IsDefined => IsValid;

        /// <summary>
        /// Throws an error if this length is not a number. Note that we don't return the value
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown if this length is not a number.</exception>
        public void ThrowIfNotANumber() {
            // An empty length passes without throwing; only a stored NaN triggers the exception.
            if (_meters.HasValue &&
                    double.IsNaN(_meters.Value)) {
                throw new ArgumentNullException(ResourceStrings.GetString(382996));
            }
        }

        /// <summary>
        /// Adds the specified length
        /// </summary>
        /// <param name="a">The value to add.</param>
        /// <param name="b">The value to add.</param>
        /// <returns>A new Length</returns>
        public static Length2 Add(Length2 a,
                                           Length2 b) {
            // Lifted nullable arithmetic. If either operand has no value, the result is Empty
            // rather than an exception.
            return new Length2(a._meters + b._meters);
        }

        /// <summary>
        /// Divides the specified length
        /// </summary>
        /// <param name="a">The length</param>
        /// <param name="b">The value to divide by.</param>
        /// <returns>A new Length</returns>
        public static Length2 Divide(Length2 a, double b) {
            // Division by zero follows double rules: positive lengths give infinity, and 0/0 gives
            // NaN, which HasValue still reports as a value.
            return new Length2(a._meters / b);
        }

        /// <summary>
        /// Divides the specified length by another data value
        /// to get the unitless ratio
        /// </summary>
        /// <param name="a">The a (this value).</param>
        /// <param name="b">The dividing value.</param>
        /// <returns>A ratio.</returns>
        public static double Divide(Length2 a,
                                            Length2 b) {
            // Both lengths are already in meters, so the ratio is unitless. For example, 3704 m /
            // 1852 m = 2.
            if (a._meters == null || (b._meters == null)) return Double.NaN;
            return (a._meters.Value / b._meters.Value); 
        }

        /// <summary>
        /// Multiplies the specified length
        /// </summary>
        /// <param name="a">The length</param>
        /// <param name="b">The value to multiply by.</param>
        /// <returns>A new Length</returns>
        public static Length2 Multiply(Length2 a, double b) {
            return new Length2(a._meters * b);
        }

        /// <summary>
        /// Multiplies the specified length
        /// </summary>
        /// <param name="a">The value to multiply by.</param>
        /// <param name="b">The length</param>
        /// <returns>A new Length</returns>
        public static Length2 Multiply(double a, Length2 b) {
            return new Length2(a * b._meters);
        }

        /// <summary>
        /// Subtracts the specified length
        /// </summary>
        /// <param name="a">The first Length (minuend).</param>
        /// <param name="b">The second Length (subtrahend).</param>
        /// <returns>A new Length (the difference).</returns>
        public static Length2 Subtract(Length2 a, Length2 b) {
            return new Length2(a._meters - b._meters);
        }

        /// <summary>
        /// Unary version of negate.
        /// </summary>
        /// <param name="a">The length</param>
        /// <returns>A new Length whose measurement is the opposite of the incoming one </returns>
        public static Length2 Negate(Length2 a) {
            return new Length2(-a._meters);
        }

        /// <summary>
        /// Gets a new length equal to this at the absolute value.
        /// </summary>
        /// <returns>A new absolute length.</returns>
        public Length2 Abs() {
            // Keeps an empty length empty instead of turning it into zero.
            if (!HasValue) {
                return this;
            }
            return new Length2(Math.Abs(_meters.GetValueOrDefault()));
        }

        #region Standard Overrides
        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode() {
            unchecked {
                int hash = 17;
                // Meters is NaN for every empty length, so all empties hash alike, which matches
                // Equals treating two empties as equal.
                hash = hash * 23 + Meters.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="other">Another object to compare to.</param>
        /// <returns>
        /// true if <paramref name="other"/> and this instance are the same type and represent the same value; otherwise, false. 
        /// </returns>
        public bool Equals(Length2 other) {
            // Two empty lengths are equal. An empty and a non-empty length are never equal.
            if (!this.HasValue || !other.HasValue) {
                return !this.HasValue && !other.HasValue;
            }

            // Compares exact doubles with no tolerance. Use IsWithin for approximate checks.
            return (this._meters.GetValueOrDefault() == other._meters.GetValueOrDefault()
                        && this._meters.HasValue == other._meters.HasValue);
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="other">Another object to compare to.</param>
        /// <returns>
        /// true if <paramref name="other"/> and this instance are the same type and represent the same value; otherwise, false. 
        /// </returns>
        public override bool Equals(object other) {
            return (other is Length2) && Equals((Length2)other);
        }

        /// <summary>
        /// Determines whether two lengths are equal.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the comparison.</returns>
        public static bool IsEqual(Length2 a, Length2 b) {
            return a.Equals(b);
        }

        /// <summary>
        /// Determines whether two lengths are not equal.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the comparison.</returns>
        public static bool IsNotEqual(Length2 a, Length2 b) {
            return !(a.Equals(b));
        }


        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        public bool IsEqualTo(Length2 other) {
            return Equals(other);
        }

        /// <summary>
        /// Returns <code>1</code> if this instance is greater than <paramref name="other"/>, 
        /// <code>0</code> if it is equal, and <code>-1</code> otherwise.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared. The return value has these meanings:
        /// Value Meaning Less than zero This instance precedes <paramref name="other"/> in the sort order. 
        /// Zero This instance occurs in the same position in the sort order as <paramref name="other"/>. 
        /// Greater than zero This instance follows <paramref name="other"/> in the sort order.
        /// </returns>
        /// <remarks>
        /// Lengths without a value place before those that have one
        /// </remarks>
        public int CompareTo(Length2 other) {
            // Ordering rule: empty < any value, and two empties compare as 0. This gives a total
            // order over empty and non-empty lengths.
            if (!HasValue) {
                if (!other.HasValue) {
                    return 0;
                }
            }
            if (!HasValue)
                return -1;
            if (!other.HasValue)
                return 1;
            // Returns the sign of double.CompareTo. The relational helpers below compare against
            // exactly 1 and -1.
            return _meters.GetValueOrDefault().CompareTo(other._meters.GetValueOrDefault());
        }

        /// <summary>
        /// Determines whether the variation of items is equal within the minimum threshold.
        /// </summary>
        /// <param name="other">The other value</param>
        /// <param name="minimumThreshold">The minimum threshold to test against.</param>
        /// <returns><c>true</c> If the minimum threshold between the two values has been met.</returns>
        /// <remarks>
        /// This is used in cases where we want to identify if we have reached a certain threshold.
        /// </remarks>
        public bool IsWithin(Length2 other, Length2 minimumThreshold) {
            // With no threshold, any inequality counts as past the threshold.
            if (minimumThreshold.HasValue == false) {
                return Equals(other) == false;
            }
            // Two empty lengths never pass. An empty paired with a value always passes.
            if (HasValue == false) {
                if (other.HasValue == false) {
                    return false;
                }
            }
            if ((HasValue == false || other.HasValue == false)) {
                return true;
            }

            // True only when the gap is strictly greater than the threshold. For example, with 10
            // m and 15 m, a 5 m threshold gives false and a 4 m threshold gives true.
            double difference = Math.Abs(_meters.GetValueOrDefault() - other._meters.GetValueOrDefault());
            return minimumThreshold.CompareTo(new Length2(difference)) == -1;
        }

       /// <summary>
        /// Determines whether a is greater than b.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the comparison.</returns>
        public static bool IsGreaterThan(Length2 a, Length2 b) {
            return a.CompareTo(b) == 1;
        }

        /// <summary>
        /// Determines whether a is greater than or equal to b.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the comparison.</returns>
        public static bool IsGreaterThanOrEqual(Length2 a, Length2 b) {
            return a.CompareTo(b) != -1;
        }

        /// <summary>
        /// Determines whether a is less than b.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the comparison.</returns>
        public static bool IsLessThan(Length2 a, Length2 b) {
            return a.CompareTo(b) == -1;
        }

        /// <summary>
        /// Determines whether a is less than or equal to b.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the comparison.</returns>
        public static bool IsLessThanOrEqual(Length2 a, Length2 b) {
            return a.CompareTo(b) != 1;
        }

        /// <summary>
        /// Gets the smallest length from the parameter list of lengths
        /// </summary>
        /// <param name="lengths">The lengths.</param>
        /// <returns>The smallest length in the list.</returns>
        public static Length2 Min(params Length2[] lengths) {
            // Callers must pass at least one length; an empty argument list throws.
            if (lengths.Length == 0) {
                throw new Exception(ResourceStrings.GetString(383063));
            }
            Length2 smallest = lengths.First();
            foreach (Length2 v in lengths.Skip(1)) {
                // Strict comparison, so on ties the earliest element is kept. Because empty sorts
                // lowest, any empty argument is returned.
                if (IsLessThan(v, smallest)) {
                    smallest = v;
                }
            }
            return smallest;
        }

        /// <summary>
        /// Gets the largest length from the parameter list of lengths.
        /// </summary>
        /// <param name="lengths">The lengths.</param>
        /// <returns>The largest length in the list.</returns>
        public static Length2 Max(params Length2[] lengths) {
            if (lengths.Length == 0) {
                throw new Exception(ResourceStrings.GetString(383126));
            }
            Length2 largest = lengths.First();
            foreach (Length2 v in lengths.Skip(1)) {
                // Empty sorts lowest, so an empty result comes back only when every argument is
                // empty.
                if (IsGreaterThan(v, largest)) {
                    largest = v;
                }
            }
            return largest;
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance in nautical miles.
        /// Uses the current Culture during conversion. 
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            // Always formats in nautical miles using the current culture, since a null provider is
            // replaced in Format.
            return Format(LengthUnit.NauticalMiles, ResourceStrings.GetString(110273), null);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// Uses the current Culture during conversion. 
        /// </summary>
        /// <param name="format">
        /// The Format requested.
        /// </param>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public string Format(string format) {
            // The current culture is captured at call time, so output can change between threads
            // with different cultures.
            return ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <param name="format">
        /// The Format requested.
        /// </param>
        /// <param name="provider">The culture</param>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public string ToString(string format, IFormatProvider provider) {
            // Empty lengths format as a fixed resource text regardless of format or culture.
            if(!HasValue) {
                return ResourceStrings.GetString(382612);
            }
            
            // A blank format falls back to a default resource format before parsing.
            if (format == null || string.IsNullOrWhiteSpace(format)) {
                format = ResourceStrings.GetString(382627);
            }

            // Builds an alternation of all unit symbols into the pattern, so the named groups can
            // pick out a number format and a unit suffix.
            string abs = String.Join(ResourceStrings.GetString(383189), _abbreviations);
            var match = Regex.Match(format, ResourceStrings.GetString(383192) + abs + ResourceStrings.GetString(383211));

            string fullness = ResourceStrings.GetString(110273);
            string abbrev = "";
            if (match.Success) {
                if (match.Groups[ResourceStrings.GetString(383286)].Success) {
                    fullness = match.Groups[ResourceStrings.GetString(383286)].Value;
                }
                if(match.Groups[ResourceStrings.GetString(375335)].Success) {
                    abbrev = match.Groups[ResourceStrings.GetString(375335)].Value;
                }
            }
            
            // An unrecognized or missing suffix leaves abbrev empty, index -1, and the unit
            // defaults to nautical miles.
            int index = Array.FindIndex(_abbreviations,  s => s.Equals(abbrev));

            LengthUnit unit = LengthUnit.NauticalMiles;
            if (index != -1) {
                unit = (LengthUnit)index;
            }

            
            return Format(unit, fullness, provider);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// Uses the current Culture when no provider is given.
        /// Note that the format is the format string used with ToString for a double.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public string Format(LengthUnit Measurement, string format = "F", IFormatProvider provider = null) {
            if (!HasValue) {
                return ResourceStrings.GetString(382612);
            }
            if (provider == null) {
                provider = CultureInfo.CurrentCulture;
            }
            // HasValue was checked above, so val is NaN only when a NaN was stored.
            double val = ValueIn(Measurement);
         
            // The number is formatted with the double format string and culture, then a separator
            // resource and the unit symbol are appended.
            return  val.ToString(format ?? "", provider) + ResourceStrings.GetString(21530) + UnitSymbol(Measurement);
        }

        /// <summary>
        /// Gets the abbreviation for this unit.
        /// </summary>
        /// <returns></returns>
        public static string UnitSymbol(LengthUnit Measurement) {
            // Throws IndexOutOfRangeException for a LengthUnit value outside 0 to 11.
            return _abbreviations[(int)Measurement];
        }

        #endregion Standard Overrides

        #region Unit Conversions

        /// <summary>
        /// The unit conversions from meters to each unit.
        /// </summary>
        /// <remarks>
        /// The unit conversions need to be in the same order as the
        /// LengthUnit enumerated type that is defined below.
        /// </remarks>
        private static readonly double[] _dbconversions = {
                                                          0.001,        //Meters to kilometers
                                                          0.0005399568034557236,//Meters to nautical miles
                                                          0.0006213711922373339, // meters to miles (international statute mile)
                                                          0.0005468066491688539,//Meters to rods
                                                          0.005399568034557235, // meters to cables
                                                          1.0, //Meters
                                                          1.0936132983377078,//Meters to yards
                                                          3.280839895013124,//Meters to feet
                                                          39.37007874015748, //Meters to inches,
                                                          0.5468066491688539, //Meters to fathoms
                                                          1000.0, //meters to mm
                                                          100.0//meters to cm 
                                                      };

        /// <summary>
        /// Key for _conversions array from LengthUnit to meters.
        /// </summary>
        private static readonly double[] _conversions = {
                1000.0,                     // Kilometers to meters
                NauticalMileInMeters,       // International Nautical miles to meters
                StatuteMileInMeters,        // Statute miles to meters
                RodInMeters,                // Rods to meters
                CableInMeters,              // cable length to meters
                1.0,                        // meters to meters
                YardInMeters,               // Yards to meters
                FootInMeters,               // Feet to meters
                InchInMeters,               //Inches to meters
                FathomInMeters,             // Fathoms to meters
                1.0 / 1000.0,               // millimeters to meters
                1.0/100.0                   // cm to meters
            };

        /// <summary>
        /// Provides key for Unit Abbreviation array
        /// </summary>
        public enum LengthUnit {
            Kilometers = 0,
            NauticalMiles = 1,
            Miles = 2,
            Rods = 3,
            Cables = 4,
            Meters = 5,
            Yards = 6,
            Feet = 7,
            Inches = 8,
            Fathoms = 9,
            Millimeters = 10,
            Centimeters = 11
        }
        #endregion Unit Conversions
    }
}
