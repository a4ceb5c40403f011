using System;

namespace Routing
{
    // The span forms that the other HexConverter members hand on to.
    internal static partial class HexConverter
    {
        public static string ToHexString(this ReadOnlySpan<byte> m)
        {
            var o = new char[m.Length * 2];
            m.WriteHex(o);
            return new string(o);
        }

        public static void WriteHex(this ReadOnlySpan<byte> z, Span<char> m)
        {
            for (int i = 0; i < z.Length; i++)
            {
                m[2 * i] = (char)ToHexDigit(z[i] >> 4);
                m[2 * i + 1] = (char)ToHexDigit(z[i] & 0xF);
            }
        }

        public static void WriteHex(this ReadOnlySpan<byte> z, Span<byte> m)
        {
            for (int i = 0; i < z.Length; i++)
            {
                m[2 * i] = ToHexDigit(z[i] >> 4);
                m[2 * i + 1] = ToHexDigit(z[i] & 0xF);
            }
        }

        /// <summary>
        /// Writes the bytes of the hex text into o from index u on and returns how many it wrote.
        /// </summary>
        public static int ToBytesInto(this ReadOnlySpan<char> m, Span<byte> o, int u = 0)
        {
            int n = m.Length / 2;
            for (int i = 0; i < n; i++)
                o[u + i] = (byte)((HexDigitValue((byte)m[2 * i]) << 4) | HexDigitValue((byte)m[2 * i + 1]));
            return n;
        }
    }
}
