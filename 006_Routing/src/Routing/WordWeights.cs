/*
 * Builds a shared Huffman tree over 21 resource-string words, each weighted by the count at the
 * same index in WordCounts. The words include every key used by LocaleLabels and ScoreTable.
 */
namespace Routing
{
    #pragma warning disable
    using System;
    using System.Collections.Generic;

    #pragma warning restore

    internal static class WordWeights
    {
        /// <summary>
        /// Ordered from most to least frequent to match WordCounts; the sixteenth word, from
        /// 366016, is the only one missing from LocaleLabels.
        /// </summary>
        public static List<String> Words = new List<String>(){ 

            ResourceStrings.GetString(98770), 
            ResourceStrings.GetString(98579), 
            ResourceStrings.GetString(155442), 
            ResourceStrings.GetString(98570), 
            ResourceStrings.GetString(151980), 
            ResourceStrings.GetString(151998), 
            ResourceStrings.GetString(151962), 
            ResourceStrings.GetString(155364), 
            ResourceStrings.GetString(155451), 
            ResourceStrings.GetString(151971), 
            ResourceStrings.GetString(155355), 
            ResourceStrings.GetString(151989), 
            ResourceStrings.GetString(98588), 
            ResourceStrings.GetString(150191), 
            ResourceStrings.GetString(150056), 
            ResourceStrings.GetString(366016), 
            ResourceStrings.GetString(358471), 
            ResourceStrings.GetString(358507), 
            ResourceStrings.GetString(361134), 
            ResourceStrings.GetString(361143), 
            ResourceStrings.GetString(149939), 
        };
        /// <summary>
        /// Holds 21 non-increasing counts from 1683326 down to 1, with ties such as two words at
        /// 610320 and four at 46. Adding a word needs a count in the same position.
        /// </summary>
        public static List<int> WordCounts = new List<int>(){ 
            1683326, 1072609, 896017, 610320, 610320, 609444, 536601, 481929, 55688, 17002, 15729, 14184, 794, 794, 794, 397, 46, 46, 46, 46, 1, 
        };
        /// <summary>
        /// Static fields initialize in textual order, so Words and WordCounts are filled before
        /// this tree is built; moving this field above them would pass it null lists.
        /// </summary>
        public static HuffmanTree<String> WordTable = new HuffmanTree<String>(
            Words,
            WordCounts
        );

    }
}
