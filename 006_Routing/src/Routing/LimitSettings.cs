/*
 * Holds a shared Huffman tree over three byte values weighted 1000, 500 and 200, and a factory
 * that builds limit decoding parameters.
 */
namespace Routing
{
    #pragma warning disable
    using System;

    #pragma warning restore
    internal class LimitSettings
    {
        internal static HuffmanTree<Byte> LimitTable = new HuffmanTree<Byte>(
            new Byte[] {110,120,130}, 			
            new int[] {1000,500,200}
        );
        internal static SequenceDecoder CreateLimitParameters()
        {
            // Each call returns a new SequenceDecoder, so no two callers share one.
            return new SequenceDecoder(0, 32,
                new int[] { 6, 14, 22 },
                SequenceDecoder.SequenceKind.Small);
        }

    }
}
