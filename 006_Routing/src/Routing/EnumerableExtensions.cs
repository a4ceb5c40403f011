namespace Routing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Sequence helpers the chart and vessel lists use.
    /// </summary>
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// The first item of each key is kept, in source order.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            return Enumerable.DistinctBy(source, keySelector);
        }

        /// <summary>
        /// Items of first that match no item of second under the given equality.
        /// </summary>
        public static IEnumerable<T> ExceptUsing<T>(IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> equals)
        {
            List<T> others = second.ToList();
            return first.Where(item => !others.Any(other => equals(item, other)));
        }
    }
}
