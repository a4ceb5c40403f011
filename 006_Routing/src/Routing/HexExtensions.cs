/*
 * Converts between hex text and byte arrays. ToHexBytes reads the string two characters at a time
 * as base-16 bytes, and ToHexString formats each byte with a resource-supplied format under the
 * invariant culture.
 */
using System;
using System.Globalization;
using System.Text;

namespace Routing
{
    internal static class HexExtensions
    {
        public static byte[] ToHexBytes(this string hex)
        {
            var length = hex.Length;
            var bytes = new byte[length / 2];
            for (var i = 0; i < length; i += 2)
            {
                // Each pair fills the byte at half its index, so "1F" at index 0 becomes 31 in
                // bytes[0].
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }

        public static string ToHexString(this byte[] bytes)
        {
            var builder = new StringBuilder(bytes.Length * 2);

            foreach (var value in bytes)
            {
                builder.AppendFormat(CultureInfo.InvariantCulture, ResourceStrings.GetString(79432), value);
            }

            return builder.ToString();
        }
    }
}
