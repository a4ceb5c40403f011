using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Routing
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Converts a hex string to a byte array. See also <see cref="BytesToHex"/>
        /// </summary>
        /// <param name="hexString">Hex string e.g "FF43D3"</param>
        /// <returns>byte array e.g. [0xFF,0x43,0xD3]</returns>
        public static byte[] HexToBytes(this string hexString)
        {
            int n = hexString.Length;
            // An odd-length string drops its trailing character, since n / 2 rounds down and the
            // loop still reads that final pair, which makes Substring throw. Non-hex characters
            // make Convert.ToByte throw.
            byte[] bytes = new byte[n / 2];
            for (int i = 0; i < n; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }

            return bytes;
        }

        /// <summary>
        /// Strips whitespace and non-printable characters from a string
        /// </summary>
        public static string ReplacePatterns(this string value)
        {
            // double-regex as non printable doesn't handle newline \n \r characters
            return Regex.Replace(Regex.Replace(value, @"[^ -~\r\n]", ""), @"\s+", "");
        }

        /// <summary>
        /// Converts a byte array to a hex string. See also <see cref="HexToBytes"/>
        /// </summary>
        /// <param name="ba">byte array e.g. [0xFF,0x43,0xD3]</param>
        /// <returns>Hex string e.g "FF43D3"</returns>
        public static string BytesToHex(this byte[] ba)
        {
            // Each byte becomes exactly two uppercase hex digits, so the output length is known up
            // front; [0x0A] gives "0A", not "A".
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                // Invariant culture keeps the digits free of any regional formatting, so
                // HexToBytes can always read the result back.
                hex.AppendFormat(CultureInfo.InvariantCulture, "{0:X2}", b);
            }

            return hex.ToString();
        }

        /// <summary>
        /// Returns the first string if it's not null or empty.
        /// Returns the second string if the first string is null or empty
        /// </summary>
        /// <param name="value">First string</param>
        /// <param name="fallback">Second string</param>
        public static string OrDefault(this string value, string fallback)
        {
            return string.IsNullOrEmpty(value)
                ? fallback
                : value;
        }

        /// <summary>
        /// Encodes a string into a base64 string
        /// </summary>
        public static string ToBase64(this string text)
        {
            // ASCII encoding turns any character above 0x7F into '?', so non-ASCII text will not
            // survive a round trip through FromBase64.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>
        /// Decodes a base64 string
        /// </summary>
        /// <param name="b64">Base64 Encoded String</param>
        public static string FromBase64(this string b64)
        {
            // Throws FormatException on input that is not valid base64; null throws as well.
            byte[] rawBytes = Convert.FromBase64String(b64);
            return Encoding.ASCII.GetString(rawBytes);
        }

        /// <summary>
        /// Splits a comma seperated string into an IEnumerable of ints
        /// </summary>
        /// <param name="csv">Comma seperated string e.g. "1,2,3"</param>
        public static IEnumerable<int> ParseIntList(this string csv)
        {
            if (!string.IsNullOrEmpty(csv))
            {
                string[] array = csv.Split(',');
                foreach (string item in array)
                {
                    // Entries that fail to parse are skipped silently rather than failing, so
                    // "1,x,3" yields 1 and 3. int.TryParse allows surrounding whitespace, so "1,
                    // 2" yields 1 and 2.
                    if (int.TryParse(item, out int val))
                    {
                        yield return val;
                    }
                }
            }
        }

        /// <summary>
        /// Checks if a string is null or empty
        /// </summary>
        public static bool IsEmptyText(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Checks if a string is null, an empty string, or contains only white space
        /// </summary>
        public static bool IsBlank(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Compares if A contains B, with selectable comparison rules
        /// </summary>
        public static bool ContainsText(this string text, string value, StringComparison comparisonType)
        {
            // A null text gives false rather than throwing; a null value still makes IndexOf throw.
            return text !=null && text.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// A case-specific .Replace() method that allows Environment.NewLine as the input to replace
        /// This method replaces all instances of one newline type with another to normalise newlines.
        /// </summary>
        /// <param name="input">The string to run the replacement on</param>
        /// <param name="replacementNewlineCharacters">The new line characters to replace *with*</param>
        public static string NormalizeLineEndings(this string input, string replacementNewlineCharacters = null)
        {
            if (replacementNewlineCharacters.IsEmptyText())
                replacementNewlineCharacters = Environment.NewLine;

            // The platform newline has to be collapsed first. On Windows, replacing '\r' alone
            // would turn each "\r\n" into two line breaks.
            input = input.Replace(Environment.NewLine, "\n");

            // replace \r newlines as well
            input = input.Replace('\r', '\n');
            // Every line break is now a single '\n', so "a\r\nb\rc" gives "a" + R + "b" + R + "c",
            // where R is the replacement text.
            return input.Replace("\n", replacementNewlineCharacters);
        }
    }
}
