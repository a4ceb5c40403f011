/*
 * Builds a binary code tree from symbol and weight pairs by merging the two lightest nodes until
 * one remains, then turns bits into symbols and symbols into bit paths. A 0 bit moves to the left
 * child and a 1 bit to the right. Decode(BitReader) walks down from Root one bit at a time.
 * DecodeAll instead collects bits and looks up the whole prefix after each bit. GetBits caches
 * each symbol's path under a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    /// <summary>
    /// Huffman Tree
    /// </summary>
    internal partial class HuffmanTree<T>
    {
        #region Constructors
        public HuffmanTree(IEnumerable<T> symbols, IEnumerable<int> weights)
        {
            Build(symbols, weights);
        }
        #endregion

        #region Properties
        internal HuffmanNode Root { get; private set; }
        #endregion

        #region Methods
        void Build(IEnumerable<T> symbols, IEnumerable<int> weights)
        {
            // Zip stops at the shorter sequence, so extra symbols or weights are silently dropped.
            var pairs = symbols.Zip(weights, Tuple.Create);

            var nodes = pairs.Select(f => new HuffmanNode(f.Item1, f.Item2, null, null)).ToList();

            // 重さの軽いほうの2つのノードを結合して木とする
            while (nodes.Count > 1)
            {
                // OrderBy is stable, so among equal weights the node earlier in the list is taken
                // first and becomes the left (0) child.
                var sorted = nodes.OrderBy(_ => _.Weight).ToList();
                var c1 = sorted[0];
                var c2 = sorted[1];

                nodes.Remove(c1);
                nodes.Remove(c2);

                // Internal nodes carry default(T) as their symbol; only leaves hold real symbols.
                nodes.Add(new HuffmanNode(default(T), c1.Weight + c2.Weight, c1, c2));
            }

            // Single throws when no symbols were given; a single symbol leaves a leaf as Root with
            // an empty code.
            Root = nodes.Single();
        }

        internal void PrintCodes()
        {
            PrintNode("", Root);
        }

        void PrintNode(string prefix, HuffmanNode node)
        {
            if (node.IsLeaf)
                Console.WriteLine(prefix + "=" + node.Symbol);
            else
            {
                PrintNode(prefix + "0", node.LeftChild);
                PrintNode(prefix + "1", node.RightChild);
            }
        }

        /// <summary>
        /// Lookup and insert take the lock separately, so two threads may compute the same path;
        /// the ContainsKey check stops the second Add from throwing.
        /// </summary>
        Dictionary<T, BitArray> codeCache = new Dictionary<T, BitArray>();
        public BitArray GetBits(T symbol)
        {
            BitArray result = null;
            lock (codeCache)
                if (codeCache.TryGetValue(symbol, out result))
                    return result;

            var path = Root.FindPath(symbol, new List<bool>());

            // When no path is found, null is returned and nothing is cached.
            if (path != null)
            {
                result = new BitArray(path.ToArray());
                lock (codeCache)
                    if (!codeCache.ContainsKey(symbol))
                        codeCache.Add(symbol, result);
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the bits end exactly on a leaf; bits that stop at an internal
        /// node or run past a leaf (a null child) give false.
        /// </summary>
        Tuple<bool, T> Lookup(HuffmanNode node, bool[] bits)
        {
            if (bits.Length == 0)
            {
                if (node.IsLeaf)
                    return Tuple.Create(true, node.Symbol);
                else
                    return Tuple.Create(false, default(T));
            }
            else
            {
                var child = bits.First() ? node.RightChild : node.LeftChild;

                if (child == null)
                {
                    return Tuple.Create(false, default(T));
                }

                return Lookup(child, bits.Skip(1).ToArray());
            }
        }

        public T Decode(IEnumerable<bool> bits)
        {
            // Only Item2 is returned, so an incomplete or overlong bit sequence yields default(T)
            // rather than an error.
            return Lookup(Root, bits.ToArray()).Item2;
        }

        internal T Decode(BitReader reader)
        {
            // The loop leaves with null only if an internal node lacks a child; trees made by
            // Build always give internal nodes two children.
            for (var node = Root; node != null; )
            {
                if (node.IsLeaf)
                {
                    return node.Symbol;
                }
                else
                {
                    var bit = reader.ReadBit();
                    node = bit ? node.RightChild : node.LeftChild;
                }
            }
            throw new System.IO.InvalidDataException();
        }

        internal IEnumerable<T> DecodeAll(BitReader reader, T terminator)
        {
            var bits = new List<bool>();
            // The do-while reads at least one bit even when the reader has none left.
            do
            {
                bits.Add(reader.ReadBit());
                var match = Lookup(Root, bits.ToArray());
                // With codes A=0, B=10 and C=11, the bits 1,0 give no match after 1, then B after
                // 10, and the buffer is cleared for the next symbol.
                if (match.Item1)
                {
                    // The terminator ends the sequence and is not itself yielded.
                    if (match.Item2.Equals(terminator)) yield break;
                    yield return match.Item2;
                    bits.Clear();
                }
            }
            while (reader.HasMoreBits);
        }
        #endregion

        #region Internal class
        internal partial class HuffmanNode
        {
            #region Fields(Auto Property)
            T symbol;
            int weight;
            HuffmanNode leftChild, rightChild;
            #endregion
            #region Properties(Auto Property)
            public HuffmanNode(T symbol, int weight, HuffmanNode left, HuffmanNode right)
            {
                Symbol = symbol;
                Weight = weight;
                LeftChild = left;
                RightChild = right;
            }

            public T Symbol { get { return symbol; } private set { symbol = value; } }

            public int Weight { get { return weight; } private set { weight = value; } }

            public HuffmanNode LeftChild { get { return leftChild; } private set { leftChild = value; } }

            public HuffmanNode RightChild { get { return rightChild; } private set { rightChild = value; } }
            #endregion
            #region Methods
            public bool IsLeaf
            {
                get { return LeftChild == null && RightChild == null; }
            }
            #endregion
        }
        #endregion
    }
}
