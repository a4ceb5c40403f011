/*
 * Builds a shared Huffman tree over the ten digits and twenty-six uppercase letters, weighting
 * each symbol by the count at the same index.
 */
namespace Routing
{
    #pragma warning disable
    using System;

    #pragma warning restore

    internal static class CharSymbolTable
    {
        static Char[] Symbols = new Char[]{
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
            'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'
        };

        /// <summary>
        /// Holds 36 counts in Symbols order, so '0' gets 97270, and the two arrays must stay the
        /// same length.
        /// </summary>
        static int[] Weights = 
			new int[]{97270,13373,11950,10721,13266,10682,7204,6728,4632,4260,7988,5200,4902,2490,4692,2966,5148,1410,4033,2912,5187,5868,9264,6246,3780,3828,748,6430,4966,2020,6312,836,730,706,570,830};

        /// <summary>
        /// Static fields initialize in textual order, so Symbols and Weights must stay above this
        /// field.
        /// </summary>
        public static HuffmanTree<Char> SymbolTable = new HuffmanTree<Char>(
            Symbols,
            Weights
        );

    }
}
