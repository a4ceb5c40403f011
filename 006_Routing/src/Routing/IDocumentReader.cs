using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Routing
{
    internal interface IDocumentReader
    {
        /// <summary>
        /// CanRead lets a caller check a path before it opens a stream for ParseRecords.
        /// </summary>
        bool CanRead(string path);
        /// <summary>
        /// Takes a stream that the caller has already opened and returns a new list of records.
        /// </summary>
        List<Route5> ParseRecords(Stream stream);
    }
}
