/*
 * Decodes integers in two steps: the Huffman tree picks one of several ranges laid end to end,
 * then the range's Length bits are read as an offset into it. A range of length L covers 2^L
 * values, starting right after the previous range.
 */
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>Huffman木で区間を選び、区間内の値を固定ビット長で読み取ってデコードを行う</summary>
    internal class HuffmanCode
    {
        internal class CodeEntry : System.IEquatable<CodeEntry>
        {
            internal int Start;
            internal int Length;
            public bool Equals(CodeEntry other)
            {
                return Start == other.Start
                    && Length == other.Length;
            }
        }

        List<CodeEntry> entries;
        HuffmanTree<CodeEntry> tree;

        /// <summary>
        /// Default weights favour short ranges and early indices, so those get shorter codes; for
        /// lengths {1,3}: 4096/(2*2)-0=1024 and 4096/(2*4)-1=511.
        /// </summary>
        public HuffmanCode(IList<int> lengths) : this(lengths, lengths.Select((length, index) => 4096 / (2 * (length + 1)) - index)) { }

        public HuffmanCode(IEnumerable<int> lengths, IEnumerable<int> weights)
        {
            var list = new List<CodeEntry>();
            var start = 0;
            foreach (var length in lengths)
            {
                list.Add(new CodeEntry { Start = start, Length = length });
                // For lengths {1,3,6} the starts are 0, 2 and 10.
                start += (1 << length);
            }

            entries = list;
            tree = new HuffmanTree<CodeEntry>(list, weights);
        }

        internal int Decode(BitReader reader)
        {
            var entry = tree.Decode(reader);
            var offset = reader.ReadIntBits(entry.Length);
            // With Start 2 and Length 3, read bits 101 give offset 5 and the result 7.
            return entry.Start + offset;
        }
    }
}
