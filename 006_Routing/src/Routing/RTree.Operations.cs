/*
 * Maintains an R-tree of items together with its root, the root's height and an item count, and
 * offers insertion, bulk loading, removal, envelope search and consistency checks. When a node
 * gains a child beyond maxEntries, HandleOverflow either reinserts its entries or splits it,
 * choosing axis and index by margin, overlap and area. The new sibling is passed up to the parent,
 * or a new root is grown over it. Removal finds the item's leaf, condenses underfull nodes up to
 * the root and reinserts what they held, and may replace a branch root by one of its children.
 * Search returns a lazy iterator that gathers matching leaf items on its first MoveNext.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Routing
{
  [System.Runtime.InteropServices.ComVisible(false)]
  internal partial class RTree<TKey, T>
  {
    // Fields
    private Node root;
    /// <summary>
    /// Height of the root as the tree tracks it. Add inserts at this level, GrowRoot raises it,
    /// Remove lowers it, and ValidateNode checks the real depth against it.
    /// </summary>
    private int rootHeight;
    private int count;
    private IEqualityComparer<TKey> comparer;
    /// <summary>
    /// HandleOverflow runs once a node holds more than maxEntries children, and ValidateBranch
    /// requires every non-root node to lie between minEntries and maxEntries.
    /// </summary>
    private int maxEntries;
    private int minEntries;

    // Constructors
    public RTree() : this(DefaultMaxEntries)
    {
    }

    public RTree(IEqualityComparer<TKey> comparer) : this(DefaultMaxEntries, comparer)
    {
    }

    public RTree(int maxEntries) : this(maxEntries, EqualityComparer<TKey>.Default)
    {
    }

    /// <summary>
    /// The minimum fill is derived from maxEntries by a multiply-then-divide in integer arithmetic,
    /// so any fraction is truncated.
    /// </summary>
    public RTree(int maxEntries, IEqualityComparer<TKey> comparer)
      : this(maxEntries * EmbeddedData.ReadInt32(1176) / EmbeddedData.ReadInt32(1180), maxEntries, comparer)
    {
    }

    /// <summary>
    /// Rejects a minEntries larger than maxEntries divided by a stored divisor. The fields must be
    /// assigned before Clear, because Clear sizes the new root's list from maxEntries.
    /// </summary>
    public RTree(int minEntries, int maxEntries, IEqualityComparer<TKey> comparer)
    {
      this.maxEntries = maxEntries;
      this.minEntries = minEntries;
      if (this.minEntries > this.maxEntries / EmbeddedData.ReadInt32(1184))
      {
        throw new ArgumentException(StringPool.ReadInternedString(1566));
      }
      this.comparer = comparer;
      Clear();
    }

    public static int DefaultMaxEntries = EmbeddedData.ReadInt32(1188);

    /// <summary>
    /// Static field initialisers in one file run in textual order, so DefaultMaxEntries must stay
    /// declared above this line. Reassigning DefaultMaxEntries later does not update this value.
    /// </summary>
    public static int DefaultMinEntries = DefaultMaxEntries * EmbeddedData.ReadInt32(1192) / EmbeddedData.ReadInt32(1196);

    // Properties
    private Node Root
    {
      get
      {
        return root;
      }
      set
      {
        root = value;
      }
    }

    public int RootHeight
    {
      get
      {
        return rootHeight;
      }
      private set
      {
        rootHeight = value;
      }
    }

    public int Count
    {
      get
      {
        return count;
      }
      private set
      {
        count = value;
      }
    }

    // Diagnostics
    internal string Dump()
    {
      return Dump(Root);
    }

    /// <summary>
    /// Writes a header line and the node's four envelope coordinates. It then hands the nested
    /// listing to the three-argument overload, starting from a stored value, and adds a closing
    /// line.
    /// </summary>
    internal static string Dump(Node node)
    {
      StringBuilder builder = new StringBuilder();
      builder.AppendLine(StringPool.ReadInternedString(98));
      object[] args = new object[EmbeddedData.ReadInt32(740)];
      args[EmbeddedData.ReadInt32(744)] = node.Envelope.X1;
      args[EmbeddedData.ReadInt32(748)] = node.Envelope.Y1;
      args[EmbeddedData.ReadInt32(752)] = node.Envelope.X2;
      args[EmbeddedData.ReadInt32(756)] = node.Envelope.Y2;
      builder.AppendLine(string.Format(StringPool.ReadInternedString(484), args));
      builder.AppendLine(StringPool.ReadInternedString(618));
      Dump(node, EmbeddedData.ReadInt32(760), builder);
      builder.AppendLine(StringPool.ReadInternedString(655));
      return builder.ToString();
    }

    /// <summary>
    /// Uses a short two-coordinate form when the envelope's second corner matches a stored pair of
    /// values, and the full four-coordinate form otherwise.
    /// </summary>
    private static void AppendEnvelope(string label, BoundingBox2 envelope, StringBuilder builder)
    {
      if (envelope.X2 == EmbeddedData.ReadDouble(772)
        && envelope.Y2 == EmbeddedData.ReadDouble(780))
      {
        builder.AppendLine(string.Format(StringPool.ReadInternedString(727), label, envelope.X1, envelope.Y1));
        return;
      }

      object[] args = new object[EmbeddedData.ReadInt32(788)];
      args[EmbeddedData.ReadInt32(792)] = label;
      args[EmbeddedData.ReadInt32(796)] = envelope.X1;
      args[EmbeddedData.ReadInt32(800)] = envelope.Y1;
      args[EmbeddedData.ReadInt32(804)] = envelope.X2;
      args[EmbeddedData.ReadInt32(808)] = envelope.Y2;
      builder.AppendLine(string.Format(StringPool.ReadInternedString(820), args));
    }

    internal void ValidateTree()
    {
      ValidateNode(Root, RootHeight);
    }

    /// <summary>
    /// Branches must sit at or above a stored minimum height, and each child must name that branch
    /// as its Parent. Leaves must sit below a stored height limit. The height passed down drops by
    /// a fixed step per level, so a RootHeight that disagrees with the real depth fails here.
    /// </summary>
    private void ValidateNode(Node node, int height)
    {
      BranchNode<Node> branch = node as BranchNode<Node>;
      if (branch != null)
      {
        if (height < EmbeddedData.ReadInt32(812))
        {
          throw new InvalidOperationException(string.Format(StringPool.ReadInternedString(943), height));
        }
        foreach (Node child in branch.Children)
        {
          if (child.Parent != branch)
          {
            throw new InvalidOperationException(StringPool.ReadInternedString(1006));
          }
          ValidateNode(child, height - EmbeddedData.ReadInt32(816));
        }
        ValidateBranch(branch);
        return;
      }

      BranchNode<T> leaf = node as BranchNode<T>;
      // A node that is neither BranchNode form passes without checks.
      if (leaf == null)
      {
        return;
      }
      if (height >= EmbeddedData.ReadInt32(820))
      {
        throw new InvalidOperationException(string.Format(StringPool.ReadInternedString(1051), height));
      }
      ValidateBranch(leaf);
    }

    /// <summary>
    /// The root is exempt from the fill bounds because it may hold fewer than minEntries; after
    /// Clear it holds none. The stored envelope must equal a fresh union of the children, which
    /// catches a change made without a following RecalculateEnvelope.
    /// </summary>
    private void ValidateBranch<TChild>(BranchNode<TChild> node)
    {
      if (node != Root && (node.EntryCount < minEntries || node.EntryCount > maxEntries))
      {
        throw new InvalidOperationException(string.Format(StringPool.ReadInternedString(1114), node.EntryCount, minEntries, maxEntries));
      }
      BoundingBox2 expected = GetEnclosingEnvelope<TChild>(node.Children);
      BoundingBox2 actual = node.Envelope;
      if (!actual.IsEqualTo(expected))
      {
        throw new InvalidOperationException(StringPool.ReadInternedString(1213));
      }
    }

    // Search
    public IEnumerable<T> Search(BoundingBox2 envelope)
    {
      return SearchNodes(Root, envelope);
    }

    /// <summary>
    /// Nothing is read from the tree here. The walk happens on the first MoveNext and gathers every
    /// match at once, so later changes to the tree do not show up in an enumeration already
    /// started.
    /// </summary>
    private IEnumerable<T> SearchNodes(Node start, BoundingBox2 envelope)
    {
      return new SearchIterator(EmbeddedData.ReadInt32(824)) { owner = this, node = start, envelope = envelope };
    }

    // Insertion
    public void Add(in T item)
    {
      // Count rises only after Insert returns, so an exception thrown during insertion leaves
      // Count unchanged.
      Insert(item, RootHeight);
      Count += EmbeddedData.ReadInt32(828);
    }

    public void BulkLoad(T[] items)
    {
      // Refuses to run when Count exceeds a stored limit.
      if (Count > EmbeddedData.ReadInt32(832))
      {
        throw new InvalidOperationException(StringPool.ReadInternedString(1254));
      }
      int itemCount = items.Length;
      if (itemCount == 0)
      {
        return;
      }
      // Inputs that fit in one node become a single leaf root, with no sorting.
      if (itemCount <= maxEntries)
      {
        RootHeight = EmbeddedData.ReadInt32(836);
        Root = CreateLeaf(null, items, EmbeddedData.ReadInt32(840), itemCount);
        if (Count != items.Length)
        {
          throw new InvalidOperationException(StringPool.ReadInternedString(1349));
        }
        return;
      }

      // The height is the number of levels needed at full fanout. For example, 100 items with
      // maxEntries 9 give log9(100) ≈ 2.1, which rounds up to 3.
      int height = (int)Math.Ceiling(Math.Log(itemCount, maxEntries));
      int subtreeCapacity = (int)Math.Pow(maxEntries, height - EmbeddedData.ReadInt32(844));
      int nodeCount = (int)Math.Ceiling((double)itemCount / subtreeCapacity);
      // The number of vertical strips is the floor of the square root of the top-level node count;
      // 10 nodes give 3 strips.
      int slices = (int)Math.Floor(Math.Sqrt(nodeCount));
      // Sorting the whole array by X first makes each strip that BuildTree cuts a contiguous run
      // of X-ordered items.
      Array.Sort(items, SortComparers<T>.MidXComparer);
      RootHeight = height - EmbeddedData.ReadInt32(848);
      Root = BuildTree(null, items, EmbeddedData.ReadInt32(852), itemCount, height, slices, nodeCount);
      if (Count != items.Length)
      {
        throw new InvalidOperationException(StringPool.ReadInternedString(1349));
      }
    }

    private static void ThrowArgumentException(string paramName)
    {
      throw new ArgumentException(StringPool.ReadInternedString(1390), paramName);
    }

    /// <summary>
    /// Packs items[start, start + itemCount) into a subtree by reordering the shared array in
    /// place. A run that fits in nodeCapacity becomes a leaf, or, while height is above a stored
    /// threshold, a single-child branch wrapping a deeper build. A larger run is cut into slices of
    /// sliceSize, each slice is sorted on this level's axis, and each slice is cut into runs of
    /// nodeSize that are built recursively.
    /// </summary>
    private Node BuildTree(BranchNode<Node> parent, T[] items, int start, int itemCount, int height, int slices, int nodeCapacity)
    {
      // Each argument is checked against a stored lower bound before any node is created.
      if (itemCount <= EmbeddedData.ReadInt32(856))
      {
        ThrowArgumentException(StringPool.ReadInternedString(1423));
      }
      if (slices <= EmbeddedData.ReadInt32(860))
      {
        ThrowArgumentException(StringPool.ReadInternedString(1444));
      }
      if (nodeCapacity <= EmbeddedData.ReadInt32(864))
      {
        ThrowArgumentException(StringPool.ReadInternedString(1459));
      }

      if (itemCount <= nodeCapacity)
      {
        if (height > EmbeddedData.ReadInt32(868))
        {
          BranchNode<Node> branch = new BranchNode<Node>(parent, new List<Node>(maxEntries + EmbeddedData.ReadInt32(872)));
          Node child = BuildTree(branch, items, start, itemCount, height - EmbeddedData.ReadInt32(876), slices, nodeCapacity);
          branch.AddChild(child);
          return branch;
        }
        return CreateLeaf(parent, items, start, itemCount);
      }

      int nodeSize = (itemCount + nodeCapacity - EmbeddedData.ReadInt32(880)) / nodeCapacity;
      // When slices equals a stored value, the whole run forms one slice; otherwise a slice spans
      // slices × nodeSize items.
      int sliceSize = slices == EmbeddedData.ReadInt32(884) ? itemCount : slices * nodeSize;
      BranchNode<Node> node = new BranchNode<Node>(parent, new List<Node>(maxEntries + EmbeddedData.ReadInt32(888)));

      RangeEnumerator sliceRanges = new RangeEnumerator(start, start + itemCount, sliceSize).GetEnumerator2();
      try
      {
        while (sliceRanges.MoveNext())
        {
          ValueTuple<int, int> slice = sliceRanges.Current;
          int sliceStart = slice.Item1;
          int sliceCount = slice.Item2;
          // The axis comes from masking RootHeight - height, so which midpoint comparer is used
          // depends on the depth of the level being built.
          Comparer<T> sortComparer = ((RootHeight - height + EmbeddedData.ReadInt32(892)) & EmbeddedData.ReadInt32(896)) == 0
            ? SortComparers<T>.MidXComparer
            : SortComparers<T>.MidYComparer;
          Array.Sort(items, sliceStart, sliceCount, sortComparer);

          RangeEnumerator nodeRanges = new RangeEnumerator(sliceStart, sliceStart + sliceCount, nodeSize).GetEnumerator2();
          try
          {
            while (nodeRanges.MoveNext())
            {
              ValueTuple<int, int> range = nodeRanges.Current;
              // Recursive calls receive a stored slice count and maxEntries as their capacity.
              // Only the top call uses the slices and nodeCount computed in BulkLoad.
              Node child = BuildTree(node, items, range.Item1, range.Item2, height - EmbeddedData.ReadInt32(900), EmbeddedData.ReadInt32(904), maxEntries);
              node.AddChild(child);
            }
          }
          finally
          {
            nodeRanges.Dispose();
          }
        }
      }
      finally
      {
        sliceRanges.Dispose();
      }
      return node;
    }

    /// <summary>
    /// Serves both items, inserted at RootHeight, and orphaned subtrees, inserted at their saved
    /// level. It forwards to InsertAtLevel with a stored reinsertion flag.
    /// </summary>
    internal void Insert<TChild>(in TChild item, int level)
    {
      InsertAtLevel<TChild>(item, level, EmbeddedData.ReadInt32(916) != 0);
    }

    /// <summary>
    /// Appends the child and relinks its Parent when a node goes under a branch. It then either
    /// refreshes envelopes up to the root or handles overflow. A split sibling is added to the
    /// parent through this same method, which can overflow the parent in turn; at the root, a new
    /// level is grown instead.
    /// </summary>
    private void AddToNode<TChild>(BranchNode<TChild> node, in TChild item, bool allowReinsert)
    {
      node.AddChild(item);
      Node childNode = (object)item as Node;
      if (childNode != null)
      {
        BranchNode<Node> branch = (object)node as BranchNode<Node>;
        if (branch != null)
        {
          childNode.SetParent(branch);
        }
      }

      // Overflow is tested after the add, so a node briefly holds one child more than maxEntries.
      if (node.Children.Count > maxEntries)
      {
        Node sibling = HandleOverflow(node, allowReinsert);
        // A null sibling means the overflow was resolved by reinsertion, and no envelope update
        // happens here.
        if (sibling != null)
        {
          if (node.Parent != null)
          {
            AddToNode<Node>(node.Parent, sibling, allowReinsert);
            return;
          }
          GrowRoot(sibling);
          return;
        }
      }
      else
      {
        UpdateEnvelopes(node);
      }
    }

    /// <summary>
    /// The old root and its sibling become the two children of a fresh root. The branch constructor
    /// computes the new root's envelope from that pre-filled list, and RootHeight rises to match
    /// the added level.
    /// </summary>
    private void GrowRoot(Node sibling)
    {
      Node oldRoot = Root;
      BranchNode<Node> newRoot = new BranchNode<Node>(null, new List<Node>(maxEntries + EmbeddedData.ReadInt32(920)) { oldRoot, sibling });
      oldRoot.SetParent(newRoot);
      sibling.SetParent(newRoot);
      Root = newRoot;
      RootHeight += EmbeddedData.ReadInt32(924);
    }

    /// <summary>
    /// Reinserts instead of splitting when the node's root status matches a stored flag and
    /// reinsertion is allowed. Otherwise it splits the branch or leaf into a fresh sibling under
    /// the same parent and returns that sibling for the caller to attach. The single &amp;
    /// evaluates both operands.
    /// </summary>
    private Node HandleOverflow<TChild>(BranchNode<TChild> node, bool allowReinsert)
    {
      if ((node == Root ? 1 : 0) == EmbeddedData.ReadInt32(928) & allowReinsert)
      {
        Reinsert<TChild>(node);
        return null;
      }

      BranchNode<Node> branch = (object)node as BranchNode<Node>;
      if (branch != null)
      {
        BranchNode<Node> newBranch = new BranchNode<Node>(node.Parent, new List<Node>(maxEntries + EmbeddedData.ReadInt32(932)));
        Split(branch, newBranch);
        return newBranch;
      }

      BranchNode<T> leaf = (object)node as BranchNode<T>;
      if (leaf != null)
      {
        BranchNode<T> newLeaf = new BranchNode<T>(node.Parent, new List<T>(maxEntries + EmbeddedData.ReadInt32(936)));
        Split(leaf, newLeaf);
        return newLeaf;
      }

      // Reached only for a node of a type other than the two BranchNode forms.
      throw new InvalidOperationException();
    }

    /// <summary>
    /// An added child can widen every ancestor, so each envelope up the parent chain is recomputed.
    /// Every recompute is a full union over that node's children.
    /// </summary>
    private void UpdateEnvelopes<TChild>(BranchNode<TChild> node)
    {
      for (Node current = node; current != null; current = current.Parent)
      {
        current.RecalculateEnvelope();
      }
    }

    /// <summary>
    /// first and last bound the split positions that are tried. ChooseSplitAxis leaves the list
    /// sorted by Y, so the list is re-sorted by X only when that method returns true.
    /// </summary>
    private void Split<TChild>(BranchNode<TChild> node, BranchNode<TChild> sibling)
    {
      int min = minEntries;
      int max = maxEntries;
      int first = min;
      int last = first + (max - EmbeddedData.ReadInt32(976) * min + EmbeddedData.ReadInt32(980)) - EmbeddedData.ReadInt32(984);
      if (ChooseSplitAxis(node.Children, first, last))
      {
        node.Children.Sort(SortComparers<TChild>.XComparison);
      }

      // Children from splitIndex onward move to the sibling and are cut from this node. For
      // branches, the moved children then have their Parent relinked to the sibling.
      int splitIndex = ChooseSplitIndex(node.Children, first, last);
      for (int i = splitIndex; i < node.Children.Count; i += EmbeddedData.ReadInt32(988))
      {
        TChild child = node.Children[i];
        sibling.AddChild(child);
      }
      node.Children.RemoveRange(splitIndex, node.Children.Count - splitIndex);
      node.RecalculateEnvelope();

      BranchNode<Node> siblingBranch = (object)sibling as BranchNode<Node>;
      if (siblingBranch != null)
      {
        foreach (Node child in siblingBranch.Children)
        {
          child.SetParent(siblingBranch);
        }
      }
    }

    /// <summary>
    /// Sums the margins of the two halves for each candidate split: first over X order, keeping the
    /// smallest sum, then over Y order. It returns early at the first Y split whose sum beats that
    /// X minimum, and the list is left in Y order on every path.
    /// </summary>
    private bool ChooseSplitAxis<TChild>(List<TChild> children, int first, int last)
    {
      double minMargin = EmbeddedData.ReadDouble(1004);
      children.Sort(SortComparers<TChild>.XComparison);
      for (int i = first; i <= last; i += EmbeddedData.ReadInt32(1012))
      {
        var (left, right) = GetSplitEnvelopes(children, i);
        double margin = left.Margin + right.Margin;
        if (margin < minMargin)
        {
          minMargin = margin;
        }
      }

      children.Sort(SortComparers<TChild>.YComparison);
      for (int i = first; i <= last; i += EmbeddedData.ReadInt32(1020))
      {
        var (left, right) = GetSplitEnvelopes(children, i);
        if (left.Margin + right.Margin < minMargin)
        {
          return EmbeddedData.ReadInt32(1016) != 0;
        }
      }
      return EmbeddedData.ReadInt32(1024) != 0;
    }

    /// <summary>
    /// Picks the split with the least intersection area between the halves, breaking ties by
    /// smaller total area; strict comparisons keep the earliest exact tie. With starting bounds
    /// above these values, overlaps 0, 0, 3 with areas 50, 40, 30 pick the second index.
    /// </summary>
    private int ChooseSplitIndex<TChild>(List<TChild> children, int first, int last)
    {
      double minOverlap = EmbeddedData.ReadDouble(1028);
      double minArea = EmbeddedData.ReadDouble(1036);
      int bestIndex = first;
      for (int i = first; i <= last; i += EmbeddedData.ReadInt32(1044))
      {
        var (left, right) = GetSplitEnvelopes(children, i);
        double overlap = left.GetIntersectionArea(right);
        double area = left.Area + right.Area;
        if (overlap < minOverlap || overlap == minOverlap && area < minArea)
        {
          minOverlap = overlap;
          minArea = area;
          bestIndex = i;
        }
      }
      return bestIndex;
    }

    // Removal
    public void Remove(in T item)
    {
      var (leaf, index) = FindLeaf(Root, item);
      if (leaf == null)
      {
        throw new InvalidOperationException();
      }
      leaf.Children.RemoveAt(index);
      CondenseTree(leaf);

      // A branch root whose entry count equals a stored value is replaced by one of its children.
      // That child's Parent is cleared and RootHeight is lowered.
      if (Root.EntryCount == EmbeddedData.ReadInt32(1048))
      {
        BranchNode<Node> rootBranch = Root as BranchNode<Node>;
        if (rootBranch != null)
        {
          Node newRoot = rootBranch.Children[EmbeddedData.ReadInt32(1052)];
          newRoot.SetParent(null);
          Root = newRoot;
          RootHeight -= EmbeddedData.ReadInt32(1056);
        }
      }
      // Count drops last, once the structure has been rebuilt.
      Count -= EmbeddedData.ReadInt32(1060);
    }

    /// <summary>
    /// Walks from the leaf to the root. Each underfull node is detached from its parent and queued
    /// with its level if it still holds more entries than a stored count; other nodes only get
    /// their envelopes recomputed. Queued branches are reinserted afterwards as whole subtrees at
    /// their saved level, once the root's envelope has been refreshed.
    /// </summary>
    private void CondenseTree(BranchNode<T> leaf)
    {
      Node node = leaf;
      int level = leaf.Level;
      List<ValueTuple<Node, int>> orphans = new List<ValueTuple<Node, int>>();
      while (node.Parent != null)
      {
        BranchNode<Node> parent = node.Parent;
        if (node.EntryCount < minEntries)
        {
          if (!parent.Children.Remove(node))
          {
            throw new InvalidOperationException(StringPool.ReadInternedString(1482));
          }
          if (node.EntryCount > EmbeddedData.ReadInt32(1064))
          {
            orphans.Add(new ValueTuple<Node, int>(node, level - EmbeddedData.ReadInt32(1068)));
          }
        }
        else
        {
          node.RecalculateEnvelope();
        }
        node = parent;
        level -= EmbeddedData.ReadInt32(1072);
      }

      // Ending at a parentless node other than Root means the leaf was no longer attached to this
      // tree.
      if (node != Root)
      {
        throw new InvalidOperationException(StringPool.ReadInternedString(1539));
      }
      node.RecalculateEnvelope();

      foreach (ValueTuple<Node, int> orphan in orphans)
      {
        if (orphan.Item1 is BranchNode<T>)
        {
          foreach (T item in leaf.Children)
          {
            Insert(item, RootHeight);
          }
          continue;
        }
        Insert(orphan.Item1, orphan.Item2);
      }
    }

    /// <summary>
    /// Resets to an empty leaf root and drops the old nodes with no per-node cleanup.
    /// </summary>
    public void Clear()
    {
      Root = new BranchNode<T>(null, new List<T>(maxEntries + EmbeddedData.ReadInt32(1084)));
      RootHeight = EmbeddedData.ReadInt32(1088);
      Count = 0;
    }

    // Subtree selection
    private Node FindInsertionNode(Node node, int level, in BoundingBox2 envelope)
    {
      while (level > EmbeddedData.ReadInt32(1096))
      {
        BranchNode<T> leaf = node as BranchNode<T>;
        if (leaf != null)
        {
          return leaf;
        }
        BranchNode<Node> branch = node as BranchNode<Node>;
        if (branch != null)
        {
          node = ChooseSubtree(branch.Children, envelope);
        }
        level -= EmbeddedData.ReadInt32(1092);
      }
      return node;
    }

    /// <summary>
    /// The leaf-versus-branch decision is based only on the first child. For leaf children it uses
    /// the overlap-aware choice; for higher levels it uses the cheaper least-enlargement choice.
    /// </summary>
    private Node ChooseSubtree(List<Node> nodes, in BoundingBox2 envelope)
    {
      if (nodes[EmbeddedData.ReadInt32(1100)] is BranchNode<T>)
      {
        return ChooseLeastOverlap(nodes, envelope);
      }
      return ChooseLeastEnlargement(nodes, envelope);
    }

    /// <summary>
    /// Adds up, over every other sibling, how much that sibling's intersection with this node grows
    /// if the node is widened to take envelope. For example, a sibling overlapping the original by
    /// 2 and the enlarged box by 5 adds 3.
    /// </summary>
    private double OverlapEnlargement(List<Node> nodes, int index, in BoundingBox2 envelope)
    {
      double overlap = EmbeddedData.ReadDouble(1104);
      BoundingBox2 original = nodes[index].Envelope;
      BoundingBox2 enlarged = original.Union(envelope);
      for (int i = EmbeddedData.ReadInt32(1112); i < nodes.Count; i += EmbeddedData.ReadInt32(1116))
      {
        if (i != index)
        {
          overlap += nodes[i].Envelope.GetIntersectionArea(enlarged) - nodes[i].Envelope.GetIntersectionArea(original);
        }
      }
      return overlap;
    }

    /// <summary>
    /// Keeps the child with the smallest overlap growth, breaking ties by smaller area enlargement.
    /// Because the tests are negated, a later candidate equal on both replaces the earlier one, and
    /// a NaN overlap always replaces the current best. Each candidate scans all siblings, so the
    /// cost grows with the square of the fanout.
    /// </summary>
    private Node ChooseLeastOverlap(List<Node> nodes, in BoundingBox2 envelope)
    {
      double minEnlargement = EmbeddedData.ReadDouble(1120);
      double minOverlap = EmbeddedData.ReadDouble(1128);
      int bestIndex = EmbeddedData.ReadInt32(1136);
      for (int i = EmbeddedData.ReadInt32(1140); i < nodes.Count; i += EmbeddedData.ReadInt32(1144))
      {
        Node node = nodes[i];
        double area = node.Envelope.Area;
        double enlargement = node.Envelope.Union(envelope).Area - area;
        double overlap = OverlapEnlargement(nodes, i, envelope);
        if (!(overlap > minOverlap) && (overlap != minOverlap || !(enlargement > minEnlargement)))
        {
          bestIndex = i;
          minOverlap = overlap;
          minEnlargement = enlargement;
        }
      }
      return nodes[bestIndex];
    }

    /// <summary>
    /// Keeps the child whose envelope grows least, breaking ties by smaller existing area. Strict
    /// comparisons keep the earliest exact tie, the opposite of ChooseLeastOverlap. i tracks the
    /// foreach position.
    /// </summary>
    private Node ChooseLeastEnlargement(List<Node> nodes, in BoundingBox2 envelope)
    {
      double minEnlargement = EmbeddedData.ReadDouble(1148);
      double minArea = EmbeddedData.ReadDouble(1156);
      int bestIndex = EmbeddedData.ReadInt32(1164);
      int i = EmbeddedData.ReadInt32(1168);
      foreach (Node node in nodes)
      {
        double area = node.Envelope.Area;
        double enlargement = node.Envelope.Union(envelope).Area - area;
        if (enlargement < minEnlargement || enlargement == minEnlargement && area < minArea)
        {
          bestIndex = i;
          minEnlargement = enlargement;
          minArea = area;
        }
        i += EmbeddedData.ReadInt32(1172);
      }
      return nodes[bestIndex];
    }

    #region TreeStructure

    internal abstract partial class Node
    {
      /// <summary>
      /// Every node starts with EmptyBounds until a constructor or RecalculateEnvelope sets its
      /// envelope.
      /// </summary>
      private BoundingBox2 envelope = BoundingBox2.EmptyBounds;
    }

    internal partial class BranchNode<TChild> : Node
    {
      // Fields
      private List<TChild> children;

      // Constructors
      public BranchNode(BranchNode<Node> parent, List<TChild> children, BoundingBox2 envelope) :
        base(parent)
      {
        Children = children;
        Envelope = envelope;
      }

      /// <summary>
      /// Derives the envelope from the list it is given, so a pre-filled list gets a matching
      /// envelope at once.
      /// </summary>
      public BranchNode(BranchNode<Node> parent, List<TChild> children) :
        base(parent)
      {
        Children = children;
        this.RecalculateEnvelope();
      }

      // Properties
      public List<TChild> Children
      {
        get
        {
          return this.children;
        }
        private set
        {
          this.children = value;
        }
      }

      public static bool IsLeaf
      {
        get
        {
          return typeof(TChild) == typeof(T);
        }
      }

      // Methods
      public override void RecalculateEnvelope()
      {
        List<TChild> children = this.Children;
        // A null children list yields EmptyBounds instead of throwing.
        this.Envelope = ((children == null) ?
          BoundingBox2.EmptyBounds :
          GetEnclosingEnvelope<TChild>(children));
      }

      // Properties
      public int Level
      {
        get
        {
          Node current = this;
          int result = EmbeddedData.ReadInt32(1528);
          while ((current = current.Parent) != null)
          {
            result += EmbeddedData.ReadInt32(1532);
          }
          return result;
        }
      }

      // Override methods
      public override int EntryCount
      {
        get
        {
          return this.Children.Count;
        }
      }

      public override string ToString()
      {
        string format = StringPool.ReadInternedString(1659);
        string kind = IsLeaf ? StringPool.ReadInternedString(1723) : StringPool.ReadInternedString(1704);

        return string.Format(format, kind, this.EntryCount, this.Envelope);
      }
    }
    #endregion

    private sealed partial class SearchIterator : IEnumerable<T>, IEnumerator<T>
    {
      private int state;
      private T current;
      private int initialThreadId;
      public RTree<TKey, T> owner;
      private Node searchNode;
      public Node node;
      private BoundingBox2 searchEnvelope;
      public BoundingBox2 envelope;
      private PooledStack<ValueTuple<Node, int>> stack;
      private List<T>.Enumerator childEnumerator;

      public SearchIterator(int state)
      {
        this.state = state;
        initialThreadId = Environment.CurrentManagedThreadId;
      }

      /// <summary>
      /// Releases the child enumerator and the stack only in the states that own them. The finally
      /// block releases the stack even if the enumerator's Dispose throws.
      /// </summary>
      void IDisposable.Dispose()
      {
        int currentState = state;
        if ((uint)(currentState - EmbeddedData.ReadInt32(1572)) <= (uint)(int)EmbeddedData.ReadInt32(1576)
          || currentState == EmbeddedData.ReadInt32(1580))
        {
          try
          {
            if (currentState == EmbeddedData.ReadInt32(1584) || currentState == EmbeddedData.ReadInt32(1588))
            {
              DisposeChildEnumerator();
            }
          }
          finally
          {
            DisposeStack();
          }
        }
      }

      private void DisposeStack()
      {
        state = EmbeddedData.ReadInt32(1656);
        stack.Dispose();
      }

      private void DisposeChildEnumerator()
      {
        state = EmbeddedData.ReadInt32(1660);
        childEnumerator.Dispose();
      }

      private List<T> found;
      private int position;

      /// <summary>
      /// The first call walks the tree from the search node and collects every item whose
      /// envelope meets the search envelope; each call then hands out the next of them.
      /// </summary>
      bool System.Collections.IEnumerator.MoveNext()
      {
        if (found == null)
        {
          found = new List<T>();
          position = 0;
          Collect(searchNode);
        }
        if (position >= found.Count)
        {
          return false;
        }
        current = found[position++];
        return true;
      }

      /// <summary>
      /// Skips any subtree whose envelope misses the search envelope. At a leaf, an item that does
      /// not implement IHasEnvelope is included whenever its leaf intersects; any other item is
      /// included only when its own envelope intersects. Recursion depth equals the tree height.
      /// </summary>
      private void Collect(Node start)
      {
        if (start == null || !start.Envelope.Intersects(in searchEnvelope))
        {
          return;
        }
        if (start is BranchNode<T> leaf)
        {
          foreach (T item in leaf.Children)
          {
            if (!(item is IHasEnvelope bounded) || bounded.Envelope.Intersects(in searchEnvelope))
            {
              found.Add(item);
            }
          }
        }
        else if (start is BranchNode<Node> branch)
        {
          foreach (Node child in branch.Children)
          {
            Collect(child);
          }
        }
      }

      T IEnumerator<T>.Current
      {
        get
        {
          return current;
        }
      }

      void System.Collections.IEnumerator.Reset()
      {
        throw new NotSupportedException();
      }

      object System.Collections.IEnumerator.Current
      {
        get
        {
          return current;
        }
      }

      IEnumerator<T> IEnumerable<T>.GetEnumerator()
      {
        SearchIterator iterator;
        if (state == EmbeddedData.ReadInt32(1664) && initialThreadId == Environment.CurrentManagedThreadId)
        {
          state = EmbeddedData.ReadInt32(1668);
          iterator = this;
        }
        else
        {
          iterator = new SearchIterator(EmbeddedData.ReadInt32(1672));
          iterator.owner = owner;
        }
        iterator.searchNode = node;
        iterator.searchEnvelope = envelope;
        return iterator;
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return ((IEnumerable<T>)this).GetEnumerator();
      }
    }
  }
}
