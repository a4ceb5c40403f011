/*
 * Abstract base of every tree node: it holds the link to the parent branch and the node's bounding
 * envelope. Subclasses refresh the envelope through RecalculateEnvelope, and the tree widens it in
 * place through ExpandEnvelope.
 */
namespace Routing
{
  internal partial class RTree<TKey, T>
  {
    internal abstract partial class Node : IHasEnvelope
    {
      // Fields
      private BranchNode<Node> parentNode;

      // Constructors
      protected Node(BranchNode<Node> parent)
      {
        Parent = parent;
      }

      protected Node()
      {
      }

      // Properties
      public BranchNode<Node> Parent
      {
        get
        {
          return parentNode;
        }
        private set
        {
          parentNode = value;
        }
      }

      public BoundingBox2 Envelope
      {
        get
        {
          return envelope;
        }
        protected set
        {
          envelope = value;
        }
      }

      public abstract int EntryCount { get; }

      // Methods
      public abstract void RecalculateEnvelope();

      /// <summary>
      /// Parent has a private setter, so the tree's split, grow and remove steps relink nodes
      /// through this method.
      /// </summary>
      internal void SetParent(BranchNode<Node> parent)
      {
        Parent = parent;
      }

      public void ExpandEnvelope(in BoundingBox2 other)
      {
        Envelope = Envelope.Union(other);
      }
    }
  }
}
