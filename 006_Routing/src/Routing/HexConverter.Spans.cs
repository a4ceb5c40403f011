using System;

namespace Routing
{
    // The span forms that the other HexConverter members hand on to.
    internal static partial class HexConverter
    {
        public static string ToHexString(this ReadOnlySpan<byte> bytes)
        {
            var chars = new char[bytes.Length * 2];
            bytes.WriteHex(chars);
            return new string(chars);
        }

        public static void WriteHex(this ReadOnlySpan<byte> bytes, Span<char> destination)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                destination[2 * i] = (char)ToHexDigit(bytes[i] >> 4);
                destination[2 * i + 1] = (char)ToHexDigit(bytes[i] & 0xF);
            }
        }

        public static void WriteHex(this ReadOnlySpan<byte> bytes, Span<byte> destination)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                destination[2 * i] = ToHexDigit(bytes[i] >> 4);
                destination[2 * i + 1] = ToHexDigit(bytes[i] & 0xF);
            }
        }

        /// <summary>
        /// Writes the bytes of the hex text into destination from index offset on and returns how
        /// many it wrote.
        /// </summary>
        public static int ToBytesInto(this ReadOnlySpan<char> hex, Span<byte> destination, int offset = 0)
        {
            int count = hex.Length / 2;
            for (int i = 0; i < count; i++)
                destination[offset + i] = (byte)((HexDigitValue((byte)hex[2 * i]) << 4) | HexDigitValue((byte)hex[2 * i + 1]));
            return count;
        }
    }
}
