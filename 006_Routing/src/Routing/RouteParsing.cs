/*
 * Small parsing helpers shared by route readers. Numbers use the invariant culture, so a decimal
 * point is expected whatever the machine's locale. The generic extensions wrap a parse function:
 * ParseValue passes the text through as is, while the TryParseValue overloads turn null, empty or
 * throwing input into a false result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    internal static class RouteParsing
    {
        public static double ParseDouble(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts any NumberStyles form, for example "1,250.5" with a thousands separator, and
        /// returns the number as a Length2 in nautical miles; failure raises a generic Exception
        /// naming propertyName.
        /// </summary>
        public static Length2 ParseCoordinate(string text, string propertyName)
        {
            double result;
            if (!double.TryParse(text, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                throw new Exception($"Unable to parse value to be double: {propertyName}");
            }
            return new Length2(result, Length2.LengthUnit.NauticalMiles);
        }

        public static int ParseHemisphere(string text)
        {
            // Only the first character counts, so "South" gives -1; an empty string throws before
            // the switch is reached.
            return ParseHemisphere(text[0]);
        }

        public static int ParseHemisphere(char text)
        {
            // Matching is case-sensitive: 'S' and 'W' give -1, 'N' and 'E' give 1, and anything
            // else, lower case included, throws InvalidDataException.
            switch (text)
            {
                case 'S':
                case 'W':
                    return -1;
                case 'E':
                case 'N':
                    return 1;
            }
            throw new InvalidDataException("Unable to parse DIR of RNG, does not start with S,W,E,N");
        }

        public static Coordinate3 ParseDirection(string text, string propertyName)
        {
            Coordinate3 lat;
            if (!Coordinate3.TryParse(text, out lat, new SymbolSubstituter(SymbolSubstituter.SubstitutionLevel.None)))
            {
                throw new Exception($"Unable to parse value to be lat long: {propertyName}");
            }
            return lat;
        }

        /// <summary>
        /// Binds the invariant culture, turning a two-argument parser into the one-argument form
        /// that ParseValue and TryParseValue take.
        /// </summary>
        public static Func<string, A> WithInvariantCulture<A>(this Func<string, CultureInfo, A> parse)
        {
            return s => parse(s, CultureInfo.InvariantCulture);
        }

        public static A ParseInvariant<A>(this string s, Func<string, CultureInfo, A> parse)
        {
            return parse(s, CultureInfo.InvariantCulture);
        }

        public static A ParseInvariantOr<A>(this string s, Func<string, CultureInfo, A> parse, A orElse)
        {
            // Only null or empty text falls back to orElse; whitespace is still handed to parse
            // and may throw.
            if (string.IsNullOrEmpty(s))
            {
                return orElse;
            }
            return parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing element is passed to parse as null text, so the parser decides what absence
        /// means.
        /// </summary>
        public static A ParseValue<A>(this XElement element, Func<string, A> parse) => ParseValue(element?.Value, parse);

        public static A ParseValue<A>(this XAttribute attribute, Func<string, A> parse) => ParseValue(attribute?.Value, parse);

        public static A ParseValue<A>(this string s, Func<string, A> parse) => parse(s);

        public static bool TryParseValue<A>(this XElement element, Func<string, A> parse, ref A value) => TryParseValue(element?.Value, parse, ref value);

        public static bool TryParseValue<A>(XAttribute attribute, Func<string, A> parse, ref A value) => TryParseValue(attribute?.Value, parse, ref value);

        /// <summary>
        /// Leaves value untouched and returns false on null, empty or any exception from parse;
        /// value is written only on success.
        /// </summary>
        public static bool TryParseValue<A>(string s, Func<string, A> parse, ref A value)
        {
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            try
            {
                value = parse(s);
                return true;
            }
            catch (Exception)
            { return false; }
        }

        /// <summary>
        /// Unlike the overload above, value is overwritten with orElse on failure.
        /// </summary>
        public static bool TryParseValue<A>(string s, Func<string, A> parse, ref A value, A orElse)
        {
            // Seeded with orElse, though the inner call overwrites it only on success.
            var parsed = orElse;
            if (!TryParseValue(s, parse, ref parsed))
            {
                value = orElse;
                return false;
            }
            else
            {
                value = parsed;
                return true;
            }
        }
    }
}
