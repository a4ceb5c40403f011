/*
 * Stores a non-negative time span as a nullable count of seconds and converts, compares, combines
 * and formats it in six units from milliseconds to hours. A null count is the "empty" state and
 * NaN is the "full" state, and every comparison and arithmetic method handles both. Unit
 * conversion goes through ToSeconds and FromSeconds, which pass values through Length3 in meters
 * before scaling. Formatting looks up unit symbols by the position of each Unit value in Symbols,
 * so the enum and the array must stay in the same order.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Routing
{
    /// <summary>
    ///     A duration held in seconds, readable in milliseconds up to hours.
    /// </summary>
    readonly struct Duration : IComparable<Duration>, IEquatable<Duration>, IFormattable
    {
        /// <summary>
        /// Null means the duration has no value (Empty), and NaN is the Full marker. Any other
        /// value is a count of seconds.
        /// </summary>
        readonly double? secondsOrNull;
        private const double SecondsPerHour = 3600d;

        /// <summary>
        /// Full holds NaN, so HasValue and IsNaN are both true for it.
        /// </summary>
        public static readonly Duration Full = new Duration(double.NaN);
        /// <summary>
        /// Empty holds null, so HasValue is false and ValueIn returns NaN.
        /// </summary>
        public static readonly Duration Empty = new Duration(null);
        /// <summary>
        /// Entry i is the symbol for the Unit whose value is i. UnitName and the format parser
        /// index this array by that value.
        /// </summary>
        private static readonly string[] Symbols =
        {
            StringHeap.ReadString(1400),
            StringHeap.ReadString(1395),
            StringHeap.ReadString(1409),
            StringHeap.ReadString(1416),
            StringHeap.ReadString(1423),
            StringHeap.ReadString(1432)
        };

        private Duration(double? secondsOrNull)
        {
            this.secondsOrNull = secondsOrNull;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="Duration" /> structure.
        /// </summary>
        /// <param name="measure">The measure.</param>
        /// <param name="type">The unit of the measure.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">type</exception>
        public Duration(double measure, Unit type)
        {
            // The sign is dropped, so -1.5 in Hour stores 5400 seconds.
            secondsOrNull = ToSeconds(Math.Abs(measure), type);
        }

        /// <summary>
        /// Treats the measure as seconds with no unit conversion, taking its absolute value.
        /// </summary>
        public static Duration FromAbsolute(double measure)
        {
            return new Duration(Math.Abs(measure));
        }

        /// <summary>
        ///     Gets the measure in given <see cref="Unit" />.
        /// </summary>
        /// <param name="type">The unit.</param>
        public double ValueIn(Unit type)
        {
            // Empty yields NaN, the same value Full yields, so callers must check HasValue to tell
            // the two apart.
            if (!secondsOrNull.HasValue) { return double.NaN; }
            return FromSeconds(secondsOrNull.Value, type);
        }

        public double Seconds => ValueIn(Unit.Second);
        public bool HasValue => secondsOrNull.HasValue;
        public bool IsNaN => secondsOrNull.HasValue && double.IsNaN(secondsOrNull.Value);

        /// <summary>
        ///     Throws a <see cref="ArgumentNullException" /> if the value
        ///     is <see cref="double.NaN" />.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void ThrowIfNaN()
        {
            // Only Full throws. Empty and ordinary values pass.
            if (secondsOrNull.HasValue && double.IsNaN(secondsOrNull.Value))
            {
                throw new ArgumentNullException(StringHeap.ReadString(1328));
            }
        }

        /// <summary>
        /// Lifted nullable addition, so the sum is Empty if either side is Empty. NaN from Full
        /// spreads into the result.
        /// </summary>
        public static Duration Add(Duration a, Duration b)
        {
            var a1 = a.secondsOrNull;
            var b1 = b.secondsOrNull;
            return new Duration(a1 + b1);
        }

        /// <summary>
        /// No absolute value is taken here, so 10 s minus 30 s gives -20 s.
        /// </summary>
        public static Duration Subtract(Duration a, Duration b)
        {
            var a1 = a.secondsOrNull;
            var b1 = b.secondsOrNull;
            return new Duration(a1 - b1);
        }

        /// <summary>
        /// Divisor 0 gives infinity for a positive duration and NaN for a zero duration. Empty
        /// stays Empty.
        /// </summary>
        public static Duration Divide(Duration a, double b)
        {
            return new Duration(a.secondsOrNull / b);
        }

        public static Duration Multiply(Duration a, double b)
        {
            return new Duration(a.secondsOrNull * b);
        }

        public static Duration Multiply(double a, Duration b)
        {
            return new Duration(a * b.secondsOrNull);
        }

        /// <summary>
        /// Hashes Seconds, so Empty and Full, which both read as NaN, get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            double d = Seconds;
            int x = d.GetHashCode();
            return 17 * 23 + x;
        }

        /// <summary>
        /// double.Equals treats NaN as equal to NaN, so Full equals Full. Empty equals only Empty,
        /// and a valued duration never equals Empty.
        /// </summary>
        public bool Equals(Duration other)
        {
            if (HasValue && other.HasValue)
            {
                var a = secondsOrNull;
                var b = other.secondsOrNull;
                return a.GetValueOrDefault().Equals(b.GetValueOrDefault()) && a.HasValue == b.HasValue;
            }
            if (!HasValue)
            {
                return !other.HasValue;
            }

            return false;
        }

        public override bool Equals(object other)
        {
            if (other is Duration)
                return Equals((Duration)other);
            return false;
        }

        public bool IsEqualTo(Duration other)
        {
            return Equals(other);
        }

        public static bool EqualTo(Duration a, Duration b)
        {
            return a.Equals(b);
        }

        public static bool NotEqualTo(Duration a, Duration b)
        {
            return a.Equals(b) != true;
        }

        /// <summary>
        /// Empty sorts first. double.CompareTo then places NaN (Full) below every number, giving
        /// the order Empty &lt; Full &lt; 0 s &lt; 1 s.
        /// </summary>
        public int CompareTo(Duration other)
        {
            if (!HasValue && !other.HasValue)
                return 0;
            if (!HasValue)
                return -1;
            if (!other.HasValue)
                return 1;

            return secondsOrNull.GetValueOrDefault().CompareTo(other.secondsOrNull.GetValueOrDefault());
        }

        /// <summary>
        /// The difference must be strictly below the tolerance. For 10 s against 12 s, a tolerance
        /// of 3 s passes and 2 s fails. An Empty tolerance falls back to exact equality.
        /// </summary>
        public bool IsWithin(Duration other, Duration tolerance)
        {
            if (!tolerance.HasValue)
                return Equals(other);
            if (!HasValue && !other.HasValue)
                return true;
            if (!HasValue || !other.HasValue)
                return false;
            var difference = Math.Abs(secondsOrNull.GetValueOrDefault() - other.secondsOrNull.GetValueOrDefault());
            return tolerance.CompareTo(new Duration(difference)) > 0;
        }

        public static bool LessThan(Duration a, Duration b)
        {
            return a.CompareTo(b) < 0;
        }

        public static bool AtMost(Duration a, Duration b)
        {
            return a.CompareTo(b) <= 0;
        }

        public static bool GreaterThan(Duration a, Duration b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool AtLeast(Duration a, Duration b)
        {
            return a.CompareTo(b) >= 0;
        }

        public override string ToString()
        {
            return ToString(Unit.Second, StringHeap.ReadString(900), null);
        }

        public string ToString(string format)
        {
            return ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Reads the optional unit symbol and numeric format from named regex groups. An unmatched
        /// or unknown unit falls back to seconds.
        /// </summary>
        public string ToString(string format, IFormatProvider provider)
        {
            if (!HasValue)
                return StringHeap.ReadString(4);

            // A null or blank format is replaced by a default before matching.
            if (format == null || string.IsNullOrWhiteSpace(format))
            {
                format = StringHeap.ReadString(1395);
            }

            // The symbols are joined into one alternation inside the pattern, so only listed
            // symbols are recognized as units.
            string units = string.Join(StringHeap.ReadString(911), Symbols);
            var match = Regex.Match(format, StringHeap.ReadString(914) + units + StringHeap.ReadString(933));

            string unitName = "";
            string numberFormat = StringHeap.ReadString(900);
            if (match.Success)
            {
                if (match.Groups[StringHeap.ReadString(1008)].Success)
                    unitName = match.Groups[StringHeap.ReadString(1008)].Value;
                if (match.Groups[StringHeap.ReadString(1017)].Success)
                    numberFormat = match.Groups[StringHeap.ReadString(1017)].Value;
            }
            // The symbol's array position becomes the Unit value, which relies on Symbols matching
            // the enum order.
            int index = Array.FindIndex(Symbols, s => s.Equals(unitName));
            Unit type = Unit.Second;
            if (index != -1)
                type = (Unit)index;

            return ToString(type, numberFormat, provider);
        }

        /// <summary>
        /// The value is converted with ValueIn, formatted with the provider (current culture when
        /// null), and followed by the unit symbol.
        /// </summary>
        public string ToString(Unit type, string format = "F", IFormatProvider provider = null)
        {
            if (!HasValue)
                return StringHeap.ReadString(4);

            if (provider == null)
                provider = CultureInfo.CurrentCulture;

            double d = ValueIn(type);

            // A null format becomes empty, which double.ToString treats as general formatting.
            if (format == null)
                format = "";

            return d.ToString(format, provider) + StringHeap.ReadString(464) + UnitName(type);
        }

        /// <summary>
        /// Casts the enum to an array index, so a value outside 0 to 5 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string UnitName(Unit type)
        {
            return Symbols[(int)type];
        }

        /// <summary>
        /// For example, 2.5 Minute becomes 150 seconds. Sub-second units go through Length3 and are
        /// then divided, so 250 Millisecond becomes 0.25 when Length3 returns the meters unchanged.
        /// </summary>
        private static double ToSeconds(double value, Unit type)
        {
            switch (type)
            {
                case Unit.Millisecond:
                    return new Length3(value, Length3.LengthUnit.Meter).GetMeters() / 1000.0;
                case Unit.Centisecond:
                    return new Length3(value, Length3.LengthUnit.Meter).GetMeters() / 100.0;
                case Unit.Decisecond:
                    return new Length3(value, Length3.LengthUnit.Meter).GetMeters() / 10.0;
                case Unit.Second:
                    return value;
                case Unit.Minute:
                    return value * 60.0;
                case Unit.Hour:
                    return value * 3600.0;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// This is the inverse of ToSeconds. For example, 5400 seconds read in Hour gives 1.5, and
        /// in Millisecond gives 5,400,000.
        /// </summary>
        private static double FromSeconds(double value, Unit type)
        {
            Length3 length = Length3.FromMeters(value);
            switch (type)
            {
                case Unit.Millisecond:
                    return length.GetValueIn(Length3.LengthUnit.Meter) * 1000.0;
                case Unit.Centisecond:
                    return length.GetValueIn(Length3.LengthUnit.Meter) * 100.0;
                case Unit.Decisecond:
                    return length.GetValueIn(Length3.LengthUnit.Meter) * 10.0;
                case Unit.Second:
                    return length.GetValueIn(Length3.LengthUnit.Meter);
                case Unit.Minute:
                    return length.GetValueIn(Length3.LengthUnit.Meter) / 60.0;
                case Unit.Hour:
                    return length.GetValueIn(Length3.LengthUnit.Meter) / 3600.0;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        ///     Specifies the unit type.
        /// </summary>
        public enum Unit
        {
            /// <summary>
            /// These numeric values are the indexes into Symbols, so renumbering them changes which
            /// symbol is printed and parsed.
            /// </summary>
            Millisecond = 0,
            Centisecond = 1,
            Decisecond = 2,
            Second = 3,
            Minute = 4,
            Hour = 5
        }

        public enum Toggle
        {
            Off = 0,
            On = 1
        }
    }
}
