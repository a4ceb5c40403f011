using System;
using System.Globalization;
using System.Text;

namespace Routing
{
    internal static class HexExtensions
    {
        /// <summary>
        /// Reads two characters per byte; an odd-length string throws, since the last Substring
        /// runs past the end.
        /// </summary>
        public static byte[] ToHexBytes(this string a)
        {
            var b = a.Length;
            var c = new byte[b / 2];
            for (var d = 0; d < b; d += 2)
            {
                c[d / 2] = Convert.ToByte(a.Substring(d, 2), 16);
            }

            return c;
        }

        public static string ToHexString(this byte[] a)
        {
            var b = new StringBuilder(a.Length * 2);

            // Each byte is formatted separately, so the output is twice the input length when the
            // format yields two digits.
            foreach (var c in a)
            {
                b.AppendFormat(CultureInfo.InvariantCulture, ResourceStrings.GetString(79432), c);
            }

            return b.ToString();
        }
    }
}
