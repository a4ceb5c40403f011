/*
 * Holds a shared Huffman tree over ten resource-string tokens, and splits text into distinct
 * four-character chunks. The tree and SplitIntoTokens do not call each other here.
 */
namespace Routing
{
    #pragma warning disable
    using System;
    using System.Collections.Generic;
    using System.Linq;

    #pragma warning restore
    internal static class TokenSplitter
    {
        static String[] Tokens = new String[]{
            ResourceStrings.GetString(366025),
            ResourceStrings.GetString(366251),
            ResourceStrings.GetString(366541),
            ResourceStrings.GetString(366767),
            ResourceStrings.GetString(367073),
            ResourceStrings.GetString(367363),
            ResourceStrings.GetString(367573),
            ResourceStrings.GetString(367847),
            ResourceStrings.GetString(368057),
            ResourceStrings.GetString(368331)
        };

        /// <summary>
        /// Holds ten weights, one per entry in Tokens by index; the first three weights repeat for
        /// the sixth to eighth tokens.
        /// </summary>
        static int[] Weights = new int[]{10289, 2429, 6701, 75, 6, 10289, 2429, 6701, 6, 1};

        /// <summary>
        /// Static initializers run in textual order, so Tokens and Weights must stay above this
        /// field.
        /// </summary>
        public static HuffmanTree<String> TokenTable = new HuffmanTree<String>(
            Tokens,
            Weights
        );

        // splits the text into four-character chunks and keeps each chunk once, in order of first appearance
        public static List<String> SplitIntoTokens(String source)
        {
            // Integer division drops a tail of one to three characters. For example, "abcdabcdxy"
            // has length 10, gives the two chunks "abcd" and "abcd", and ends as ["abcd"]. A
            // source shorter than four characters yields an empty list, and a null source throws.
            List<String> chunks = Enumerable.Range(0, source.Length / 4).Select(i => source.Substring(i * 4, 4)).ToList();
            List<String> tokens = new List<String>();
            foreach (String chunk in chunks)
            {
                // List.Contains scans the whole list, so the cost grows with the square of the
                // number of distinct chunks; strings compare ordinally.
                if (!tokens.Contains(chunk))
                {
                    tokens.Add(chunk);
                }
            }
            return tokens;
        }
    }
}
