/*
 * Builds one shared Huffman tree from four byte symbols, each paired by position with the weight
 * beside it.
 */
namespace Routing
{
    #pragma warning disable
    using System;

    #pragma warning restore
    internal class ByteWeights
    {
        internal static HuffmanTree<Byte> ByteTable = new HuffmanTree<Byte>(
            new Byte[] {1,2,3,255}, 			
            new int[] {1000,100,500,1}
        );
    }
}
