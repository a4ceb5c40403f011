/*
 * Returns a path's extension, dot included, lower-cased with invariant culture rules.
 */
namespace Routing
{
    internal static class PathExtensions
    {
        public static string
        GetLowerExtension(this string path)
        {
            return System.IO.Path.GetExtension(path).ToLowerInvariant();
        }
    }
}
