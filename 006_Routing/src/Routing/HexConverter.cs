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
            // Parsing stops at the first non-digit byte, so trailing bytes are ignored. Only input
            // with no leading number throws.
            if (!Utf8Parser.TryParse(s, out int m, out int consumed)) throw new System.FormatException();
            return m;
        }

        public static double ParseDouble(this ReadOnlySpan<char> s, double m = double.NaN)
        {
            // Parses with the current culture, so decimal separators depend on the machine. Empty
            // input returns m (NaN by default) instead of throwing.
            if (!s.IsEmpty) return double.Parse(s.ToString());

            return m;
        }

        public static int ParseInt(this ReadOnlySpan<char> s, int m = -1)
        {
            // Empty input yields m (-1 by default), so callers cannot tell it apart from a real
            // -1.
            if (!s.IsEmpty) return int.Parse(s.ToString());

            return m;
        }

        public static DateTime? ParseDateExact(this ReadOnlySpan<char> s, string m)
        {
            // Empty input gives null; a non-empty value that does not match m exactly throws.
            if (!s.IsEmpty) return DateTime.ParseExact(s.ToString(), m, CultureInfo.InvariantCulture);

            return null;
        }

        public static ReadOnlySpan<T> TakeFirst<T>(this ref ReadOnlySpan<T> instance, int m)
        {
            var s = instance.Slice(0, m);
            // Advances the caller's span past the taken items. If m exceeds the length, Slice
            // throws and the span is left unchanged.
            instance = instance.Slice(m);

            return s;
        }

        public static byte[] ToBytes(this string m)
            => m.AsSpan().ToBytes();

        public static byte[] ToBytes(this ReadOnlySpan<char> o)
        {
            // Integer division drops a trailing odd character: 5 hex chars give a 2-byte array,
            // and only 4 chars are converted.
            var b = new byte[o.Length / 2];
            var u = o.ToBytesInto(b);

            return b;
        }

        public static int ToBytesInto(this string m, Span<byte> o)
            => m.AsSpan().ToBytesInto(o);


        static byte HexDigitValue(byte m)
        {
            if (m >= (byte)'0' && m <= (byte)'9') return (byte)(m - (byte)'0');
            // Letters map to 10 to 15, e.g. 'c' gives 10 + 2 = 12; both cases are accepted.
            if (m >= (byte)'a' && m <= (byte)'f') return (byte)(10 + (m - (byte)'a'));
            if (m >= (byte)'A' && m <= (byte)'F') return (byte)(10 + (m - (byte)'A'));

            throw new ArgumentException();
        }

        /// <summary>
        /// Emits lowercase digits only; any value outside 0 to 15 throws.
        /// </summary>
        static byte ToHexDigit(int m)
        {
            switch (m)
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

        public static string ToHexString(this byte[] m)
            => m.AsSpan().ToHexString();

        public static string ToHexString(this Span<byte> o)
            => ((ReadOnlySpan<byte>)o).ToHexString();

        public static void WriteHex(this Span<byte> m, Span<char> o)
            => ((ReadOnlySpan<byte>)m).WriteHex(o);

        public static void WriteHex(this Span<byte> z, Span<byte> m)
            => ((ReadOnlySpan<byte>)z).WriteHex(m);

        public static int ToBytesInto(this string m, Span<byte> o, int u = 0)
            => m.AsSpan().ToBytesInto(o, u);
    }
}
