/*
 * Reads a route from a zip archive opened read-only. Exactly one entry whose lower-cased name ends
 * with the route extension must exist, and none or several both throw. That entry is parsed by
 * XmlRouteReader, and its first route is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Routing
{
    internal class ZipRouteReader : IDocumentReader
    {
        public bool CanRead(string filename)
        {
            return PathExtensions.GetLowerExtension(filename) == userStrings.S_FILEEXT_ROUTEIMPORT_ZIP;
        }

        public List<Route5> ParseRecords(Stream stream)
        {
            // Disposing the archive also disposes the caller's stream, because this constructor
            // does not leave it open.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                var zipEntries = archive.Entries.Where(f => f.Name.ToLowerInvariant().EndsWith(userStrings.S_FILEFILTER_ROUTEIMPORT_KNT)).ToArray();
                if (zipEntries.Length != 1)
                {
                    throw new InvalidDataException(userStrings.S_FILEFORMAT_ROUTEIMPORT_ZIP_NO_KNT);
                }
                using (var contents = zipEntries[0].Open())
                {
                    var knt = new XmlRouteReader();
                    var route = knt.ParseRecords(contents).First();
                    return new List<Route5>{route};
                }
            }
        }
    }
}
