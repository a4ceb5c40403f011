/*
 * Supplies cached X and Y orderings, as Comparer objects for Array.Sort and as Comparison
 * delegates for List.Sort. Each ordering takes a value pair from GetXPair or GetYPair and compares
 * the pairs lexicographically. The X comparer and the X comparison therefore order items
 * identically, and likewise for Y.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
  internal partial class RTree<TKey, T>
  {
    // Comparers
    private static partial class SortComparers<TItem>
    {
      // Fields
      private static readonly Comparer<TItem> MidXComparerField = Comparer<TItem>.Create(delegate(TItem a, TItem b)
      {
        return CompareTuples(GetXPair(a), GetXPair(b));
      });

      private static readonly Comparer<TItem> MidYComparerField = Comparer<TItem>.Create(delegate(TItem a, TItem b)
      {
        return CompareTuples(GetYPair(a), GetYPair(b));
      });

      private static readonly Comparison<TItem> XField = delegate(TItem a, TItem b)
      {
        return CompareTuples(GetXPair(a), GetXPair(b));
      };

      private static readonly Comparison<TItem> YField = delegate(TItem a, TItem b)
      {
        return CompareTuples(GetYPair(a), GetYPair(b));
      };

      // Methods
      private static int CompareTuples(ValueTuple<double, double> a, ValueTuple<double, double> b)
      {
        int result = a.Item1.CompareTo(b.Item1);
        if (result == 0)
        {
          return a.Item2.CompareTo(b.Item2);
        }
        return result;
      }

      // Properties
      public static Comparer<TItem> MidXComparer
      {
        get
        {
          return MidXComparerField;
        }
      }

      public static Comparer<TItem> MidYComparer
      {
        get
        {
          return MidYComparerField;
        }
      }

      public static Comparison<TItem> XComparison
      {
        get
        {
          return XField;
        }
      }

      public static Comparison<TItem> YComparison
      {
        get
        {
          return YField;
        }
      }
    }
  }
}
