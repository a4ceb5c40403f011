using System;
using System.Collections.Generic;
using System.Text;

namespace Routing
{
  // Members the other RTree parts call and no file declared, written from their callers.
  internal partial class RTree<TKey, T>
  {
    // Envelopes
    private static BoundingBox2 GetItemEnvelope<TItem>(TItem item)
    {
      // Items and nodes both carry their bounds through IHasEnvelope.
      return ((IHasEnvelope)item).Envelope;
    }

    private static BoundingBox2 GetEnclosingEnvelope<TItem>(List<TItem> items, int start, int end)
    {
      // An empty range gives the empty bounds, the same value a node starts with.
      if (start >= end)
      {
        return BoundingBox2.EmptyBounds;
      }
      BoundingBox2 result = GetItemEnvelope(items[start]);
      for (int i = start + 1; i < end; i++)
      {
        result = result.Union(GetItemEnvelope(items[i]));
      }
      return result;
    }

    private static BoundingBox2 GetEnclosingEnvelope<TItem>(List<TItem> items)
    {
      return GetEnclosingEnvelope(items, 0, items.Count);
    }

    /// <summary>
    /// Envelopes of the two groups a split at index gives: the children before it and the rest.
    /// </summary>
    private static ValueTuple<BoundingBox2, BoundingBox2> GetSplitEnvelopes<TChild>(List<TChild> children, int index)
    {
      return new ValueTuple<BoundingBox2, BoundingBox2>(
        GetEnclosingEnvelope(children, 0, index),
        GetEnclosingEnvelope(children, index, children.Count));
    }

    // Diagnostics
    private static void Dump(Node node, int depth, StringBuilder builder)
    {
      // One line per node and per leaf item, indented by depth.
      AppendEnvelope(new string(' ', depth * 2), node.Envelope, builder);
      BranchNode<Node> branch = node as BranchNode<Node>;
      if (branch != null)
      {
        foreach (Node child in branch.Children)
        {
          Dump(child, depth + 1, builder);
        }
        return;
      }
      BranchNode<T> leaf = node as BranchNode<T>;
      if (leaf != null)
      {
        foreach (T item in leaf.Children)
        {
          AppendEnvelope(new string(' ', (depth + 1) * 2), GetItemEnvelope(item), builder);
        }
      }
    }

    // Bulk loading
    private Node CreateLeaf(BranchNode<Node> parent, T[] items, int start, int itemCount)
    {
      // The items of a leaf are counted here, which is what BulkLoad checks Count against.
      List<T> children = new List<T>(maxEntries + 1);
      children.AddRange(new ArraySegment<T>(items, start, itemCount));
      Count += itemCount;
      return new BranchNode<T>(parent, children);
    }

    // Insertion
    private void InsertAtLevel<TChild>(in TChild item, int level, bool allowReinsert)
    {
      BoundingBox2 envelope = GetItemEnvelope(item);
      BranchNode<TChild> node = (BranchNode<TChild>)FindInsertionNode(Root, level, envelope);
      AddToNode(node, item, allowReinsert);
    }

    /// <summary>
    /// Takes the children lying farthest from the node's centre out of an overflowing node and
    /// inserts them again at the node's level, without a further reinsert.
    /// </summary>
    private void Reinsert<TChild>(BranchNode<TChild> node)
    {
      BoundingBox2 envelope = node.Envelope;
      List<TChild> children = node.Children;
      children.Sort(delegate(TChild a, TChild b)
      {
        return GetItemEnvelope(b).GetCenterDistanceSquared(envelope).CompareTo(GetItemEnvelope(a).GetCenterDistanceSquared(envelope));
      });
      int reinsertCount = Math.Max(1, maxEntries * 3 / 10);
      List<TChild> removed = children.GetRange(0, reinsertCount);
      children.RemoveRange(0, reinsertCount);
      UpdateEnvelopes(node);
      int level = node.Level;
      foreach (TChild child in removed)
      {
        InsertAtLevel(child, level, false);
      }
    }

    // Removal
    private ValueTuple<BranchNode<T>, int> FindLeaf(Node node, in T item)
    {
      // Only subtrees whose envelope holds the item's envelope are searched; an entry matches
      // when its key equals the item's key and its envelope is the item's envelope.
      BoundingBox2 envelope = GetItemEnvelope(item);
      if (!node.Envelope.Contains(envelope))
      {
        return new ValueTuple<BranchNode<T>, int>(null, -1);
      }
      BranchNode<T> leaf = node as BranchNode<T>;
      if (leaf != null)
      {
        TKey key = ((IKeyedItem<TKey>)item).Key;
        for (int i = 0; i < leaf.Children.Count; i++)
        {
          T child = leaf.Children[i];
          if (comparer.Equals(((IKeyedItem<TKey>)child).Key, key) && GetItemEnvelope(child).IsEqualTo(envelope))
          {
            return new ValueTuple<BranchNode<T>, int>(leaf, i);
          }
        }
        return new ValueTuple<BranchNode<T>, int>(null, -1);
      }
      BranchNode<Node> branch = node as BranchNode<Node>;
      if (branch != null)
      {
        foreach (Node child in branch.Children)
        {
          ValueTuple<BranchNode<T>, int> found = FindLeaf(child, item);
          if (found.Item1 != null)
          {
            return found;
          }
        }
      }
      return new ValueTuple<BranchNode<T>, int>(null, -1);
    }

    // Comparers
    private static partial class SortComparers<TItem>
    {
      // Methods
      private static ValueTuple<double, double> GetXPair(TItem item)
      {
        // The centre's X, then its Y to break ties.
        BoundingBox2 envelope = GetItemEnvelope(item);
        return new ValueTuple<double, double>((envelope.X1 + envelope.X2) / 2, (envelope.Y1 + envelope.Y2) / 2);
      }

      private static ValueTuple<double, double> GetYPair(TItem item)
      {
        BoundingBox2 envelope = GetItemEnvelope(item);
        return new ValueTuple<double, double>((envelope.Y1 + envelope.Y2) / 2, (envelope.X1 + envelope.X2) / 2);
      }
    }

    internal partial class BranchNode<TChild>
    {
      /// <summary>
      /// Appends a child and grows the envelope to cover it; a node child's parent link is left
      /// to the caller.
      /// </summary>
      public void AddChild(TChild child)
      {
        Children.Add(child);
        ExpandEnvelope(GetItemEnvelope(child));
      }
    }
  }
}
