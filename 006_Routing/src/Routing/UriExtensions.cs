/*
 * Appends path segments to a base Uri, trimming slashes so each join has exactly one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    internal static class UriExtensions
    {
        /// <summary>
        /// Simple concatenation of multiple url paths.
        /// </summary>
        public static Uri CombineSegments(this Uri uri, params string[] paths)
        {
            IEnumerable<string> enumerable = paths;
            return new Uri(enumerable.Aggregate(uri.AbsoluteUri, (string x, string y) => x?.TrimEnd('/') + "/" + y?.TrimStart('/')));
        }
    }
}
