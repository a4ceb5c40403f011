using System.Collections.Generic;

namespace Routing
{
    internal partial class HuffmanTree<T>
    {
        internal partial class HuffmanNode
        {
            /// <summary>
            /// Returns the bits that lead from this node to the leaf holding symbol (false for the
            /// left child, true for the right), or null when no leaf below holds it.
            /// </summary>
            public List<bool> FindPath(T symbol, List<bool> path)
            {
                if (IsLeaf)
                {
                    return EqualityComparer<T>.Default.Equals(Symbol, symbol) ? path : null;
                }
                if (LeftChild != null)
                {
                    var left = LeftChild.FindPath(symbol, new List<bool>(path) { false });
                    if (left != null)
                    {
                        return left;
                    }
                }
                if (RightChild != null)
                {
                    return RightChild.FindPath(symbol, new List<bool>(path) { true });
                }
                return null;
            }
        }
    }
}
