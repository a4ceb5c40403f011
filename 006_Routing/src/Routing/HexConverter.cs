/*
 * Extension helpers that parse numbers and dates from spans and convert between bytes and
 * lowercase hex text. The parse helpers treat empty input as a default value rather than an error,
 * except the UTF-8 integer parser, which throws on any failure. The byte/hex methods on strings,
 * arrays and Span<byte> are thin wrappers that convert their input to a read-only span and hand it
 * to the span-based overloads. HexDigitValue and ToHexDigit map one hex digit to and from its 0–15
 * value.
 */
using System;
using System.Buffers.Text;
using System.Globalization;
using Routing;

namespace Routing
{
    internal static partial class HexConverter
    {
        public static int ParseUtf8Int(this ReadOnlySpan<byte> s)
        {
            // Only the success flag is checked and consumed is discarded, so trailing bytes after
            // the digits are not rejected: "12x" yields 12.
            if (!Utf8Parser.TryParse(s, out int value, out int consumed)) throw new System.FormatException();
            return value;
        }

        public static double ParseDouble(this ReadOnlySpan<char> s, double defaultValue = double.NaN)
        {
            // Parses with the current culture, so decimal separators depend on the machine. Empty
            // input returns defaultValue (NaN by default) instead of throwing.
            if (!s.IsEmpty) return double.Parse(s.ToString());

            return defaultValue;
        }

        public static int ParseInt(this ReadOnlySpan<char> s, int defaultValue = -1)
        {
            // Empty input yields defaultValue (-1 by default), so callers cannot tell it apart from a
            // real -1.
            if (!s.IsEmpty) return int.Parse(s.ToString());

            return defaultValue;
        }

        public static DateTime? ParseDateExact(this ReadOnlySpan<char> s, string format)
        {
            // Empty input gives null; a non-empty value that does not match format exactly throws.
            if (!s.IsEmpty) return DateTime.ParseExact(s.ToString(), format, CultureInfo.InvariantCulture);

            return null;
        }

        public static ReadOnlySpan<T> TakeFirst<T>(this ref ReadOnlySpan<T> instance, int count)
        {
            // Example: for a 5-item span and count 2, the first two items are returned and
            // instance keeps the last three.
            var taken = instance.Slice(0, count);
            // Advances the caller's span past the taken items. If count exceeds the length, Slice
            // throws and the span is left unchanged.
            instance = instance.Slice(count);

            return taken;
        }

        public static byte[] ToBytes(this string hex)
            => hex.AsSpan().ToBytes();

        public static byte[] ToBytes(this ReadOnlySpan<char> hex)
        {
            // Two hex characters make one byte, so four characters give a 2-byte array; the
            // span-based ToBytesInto fills it.
            var bytes = new byte[hex.Length / 2];
            hex.ToBytesInto(bytes);

            return bytes;
        }

        public static int ToBytesInto(this string hex, Span<byte> destination)
            => hex.AsSpan().ToBytesInto(destination);


        static byte HexDigitValue(byte digit)
        {
            // Maps an ASCII digit byte to its value, accepting both letter cases: 'c' and 'C' both
            // give 12. Any other byte throws ArgumentException.
            if (digit >= (byte)'0' && digit <= (byte)'9') return (byte)(digit - (byte)'0');
            if (digit >= (byte)'a' && digit <= (byte)'f') return (byte)(10 + (digit - (byte)'a'));
            if (digit >= (byte)'A' && digit <= (byte)'F') return (byte)(10 + (digit - (byte)'A'));

            throw new ArgumentException();
        }

        static byte ToHexDigit(int value)
        {
            // Output is always lowercase, so 10 becomes 'a'; values outside 0–15 throw
            // FormatException.
            switch (value)
            {
                case 0:
                    return (byte)'0';
                case 1:
                    return (byte)'1';
                case 2:
                    return (byte)'2';
                case 3:
                    return (byte)'3';
                case 4:
                    return (byte)'4';
                case 5:
                    return (byte)'5';
                case 6:
                    return (byte)'6';
                case 7:
                    return (byte)'7';
                case 8:
                    return (byte)'8';
                case 9:
                    return (byte)'9';
                case 10:
                    return (byte)'a';
                case 11:
                    return (byte)'b';
                case 12:
                    return (byte)'c';
                case 13:
                    return (byte)'d';
                case 14:
                    return (byte)'e';
                case 15:
                    return (byte)'f';
                default:
                    throw new FormatException(Messages2.cb22ceac5c821bd250bc58bcab3f10140(1));
            }
        }

        public static string ToHexString(this byte[] bytes)
            => bytes.AsSpan().ToHexString();

        /// <summary>
        /// The cast picks the ReadOnlySpan&lt;byte&gt; overload; without it the call would resolve
        /// back to this method.
        /// </summary>
        public static string ToHexString(this Span<byte> bytes)
            => ((ReadOnlySpan<byte>)bytes).ToHexString();

        public static void WriteHex(this Span<byte> bytes, Span<char> destination)
            => ((ReadOnlySpan<byte>)bytes).WriteHex(destination);

        public static void WriteHex(this Span<byte> bytes, Span<byte> destination)
            => ((ReadOnlySpan<byte>)bytes).WriteHex(destination);

        /// <summary>
        /// Offset defaults to 0 and is passed unchanged to the span-based overload.
        /// </summary>
        public static int ToBytesInto(this string hex, Span<byte> destination, int offset = 0)
            => hex.AsSpan().ToBytesInto(destination, offset);
    }
}
