/*
 * Holds a shared Huffman tree over four Int32 values, in which 402 carries almost all the weight:
 * 1000 out of 1011.
 */
namespace Routing
{
    #pragma warning disable
    using System;

    #pragma warning restore
    internal class RetryRules
    {
        public RetryRules()
        {

        }
        public static HuffmanTree<Int32> RetryDelays = new HuffmanTree<Int32>(
            new Int32[] {400,401,402,-1}, 			
            new int[] {5,5,1000,1}
        );
    }
}
