/*
 * List<T> versions of First, Last, Any and FindIndex that work directly by index and Count. First
 * and Last index the list, so on an empty list they throw rather than return a default.
 */
using System;
using System.Collections.Generic;

namespace Routing
{
    /// <summary>
    /// Extensions for lists
    /// </summary>
    static class ListExtensions2
    {
        /// <summary>
        /// Returns the first element of the list
        /// </summary>
        public static T First<T>(this List<T> lst)
        {
            return lst[0];
        }

        public static int FindIndex<T>(this List<T> list, Func<T,bool> fun)
        {
            for (int t = 0; t < list.Count; t++)
                if (fun(list[t]))
                    return t;
            // Returns -1 when no element matches or the list is empty.
            return -1;
        }

        public static T Last<T>(this List<T> lst)
        {
            return lst[lst.Count - 1];
        }

        public static bool Any<T>(this List<T>lst)
        {
            return lst.Count > 0;
        }
    }
}
