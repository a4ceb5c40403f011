/*
 * Returns the first archive entry whose file name, ignoring case and any folder path, equals the
 * given name, or null if none does.
 */
using System;
using System.IO.Compression;
using System.Linq;

namespace Routing
{
    static class ZipArchiveExtensions
    {
        public static ZipArchiveEntry FindEntry(this ZipArchive archive, string entryName)
        {
            return archive.Entries.Where(o => o.Name.Equals(entryName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        }
    }
}
