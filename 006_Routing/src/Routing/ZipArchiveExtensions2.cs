/*
 * Adds a lookup of a zip archive entry by its full path, ignoring case.
 */
using System;
using System.IO;
using System.IO.Compression;
namespace Routing;
internal static class ZipArchiveExtensions2
{
    public static ZipArchiveEntry FindEntry(this ZipArchive archive, string name)
    {
        // This linear scan returns the first match and throws rather than returning null when
        // nothing matches.
        foreach (ZipArchiveEntry item in archive.Entries)
        {
            if (name.Equals(item.FullName, StringComparison.InvariantCultureIgnoreCase))
            {
                return item;
            }
        }
        throw new FileNotFoundException("Could not find" + name);
    }
}
