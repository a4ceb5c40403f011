/*
 * Shares one HuffmanCode built from six range lengths, maps a few resource-string names to code
 * lengths, and defines a start and length pair.
 */
namespace Routing
{
    internal class SymbolTables
    {
        /// <summary>
        /// The range starts are 0, 2, 10, 74, 330 and 16714, and the last range covers 2^28 values.
        /// </summary>
        internal static HuffmanCode StandardCode = new HuffmanCode(new int[] { 1, 3, 6, 8, 14, 28 });

        /// <summary>
        /// Names are compared with resource strings fetched by id; any name that matches none
        /// returns 0.
        /// </summary>
        internal static int GetCodeLength(string name)
        {
            if (name == ResourceStrings.GetString(155442) || name == ResourceStrings.GetString(151998))
                return 8;
            if (name == ResourceStrings.GetString(155451))
                return 12;
            if (name == ResourceStrings.GetString(151989))
                return 10;
            if (name == ResourceStrings.GetString(155364))
                return 9;
            return 0;
        }

        internal struct BitRange : System.IEquatable<BitRange>
        {
            internal int Start;
            internal int Length;
            /// <summary>
            /// Two BitRange values are equal only when both Start and Length match.
            /// </summary>
            public bool Equals(BitRange other)
            {
                return Start == other.Start
                    && Length == other.Length;
            }
        }
    }
}
