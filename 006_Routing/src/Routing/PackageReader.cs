/*
 * Reads XML document packages, either downloaded through a storage client or opened from a local
 * file or zip archive, and writes them into a DocumentStore. TrySaveAsync and GetDocumentIdAsync
 * both end in SaveDocumentAsync while holding one static semaphore, so only one save runs at a
 * time in the process. ParseMetadata checks the root element's attributes, reads the package date,
 * compares it with the store's update date, and then either merges an update package into the
 * stored file or saves a full document. Streams are rewound to position zero between reads so the
 * same stream can be parsed more than once.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Routing
{
    class PackageReader
    {
        /// <summary>
        /// Null when built with the parameterless constructor, in which case TrySaveAsync throws
        /// before any request is made.
        /// </summary>
        private readonly StorageClient storageClient;

        public PackageReader(StorageClient storageClient)
        {
            this.storageClient = storageClient;
        }

        public PackageReader()
        {
            storageClient = null;
        }

        /// <summary>
        /// Static with a count of one, so saves are serialized across every PackageReader instance,
        /// not per object.
        /// </summary>
        private static readonly SemaphoreSlim saveLock = new SemaphoreSlim(1);

        /// <summary>
        /// Returns false when the server answers NotModified for the store's current date and true
        /// once the downloaded package is saved; validation failures surface as exceptions.
        /// </summary>
        public async Task<bool> TrySaveAsync(DocumentStore store, Guid documentId)
        {
            if (storageClient == null)
            {
                throw new NullReferenceException(ResourceStrings.GetString(468490));
            }
            // Read once before the request and passed on, so ParseMetadata can reject the save if
            // the store's date changes while the download runs.
            DateTime? storedDate = store.GetUpdateDate(documentId);
            using (ITransferSession session = await storageClient.Loader.LoadAsync(BlobRequests.GetBlobIfModified(documentId, storedDate), CancellationToken.None).ConfigureAwait(false))
            {
                session.Cancel();
                if (session.StatusCode == HttpStatusCode.NotModified)
                {
                    return false;
                }
                await session.FetchAsync(CancellationToken.None, new Progress<TransferProgress>()).ConfigureAwait(false);
                // Taken only after the fetch completes, so a slow download does not hold up other
                // saves.
                await saveLock.WaitAsync();
                try
                {
                    await SaveDocumentAsync(store, documentId, await session.OpenWriteAsync(), storedDate).ConfigureAwait(false);
                }
                finally
                {
                    saveLock.Release();
                }
                return true;
            }
        }

        private async Task SaveDocumentAsync(DocumentStore store, Guid documentId, Stream stream, DateTime? storedDate)
        {
            // Parsing and storing are synchronous, so they run on a thread pool thread.
            await Task.Run(() => ParseMetadata(store, documentId, stream, storedDate)).ConfigureAwait(false);
        }

        private static void ParseMetadata(DocumentStore store, Guid documentId, Stream stream, DateTime? storedDate)
        {
            bool isUpdate = false;
            DateTime? packageDate = default(DateTime?);
            using (XmlReader reader = XmlReader.Create(stream))
            {
                reader.MoveToContent();
                string kind = reader.GetAttribute(ResourceStrings.GetString(381813));
                // Only an exact match marks an update package; a missing attribute or any other
                // value treats the stream as a full document.
                isUpdate = kind != null && kind == ResourceStrings.GetString(381832);
                // The id check runs for every package, the base date check only for updates.
                ValidateId(documentId, reader);
                if (isUpdate)
                {
                    ValidateDate(store, documentId, reader);
                }
                // Stops at the first element with the date-holding name, so later matches are
                // ignored; if none exists, packageDate stays null.
                while (!reader.EOF)
                {
                    if (reader.IsStartElement(ResourceStrings.GetString(51295)))
                    {
                        XElement element = (XElement)XNode.ReadFrom(reader);
                        // AssumeUniversal followed by ToUniversalTime keeps a time without offset
                        // as UTC, e.g. 10:00 in the text stays 10:00 UTC whatever the machine's
                        // time zone.
                        DateTime date = DateTime.ParseExact(element.Element(ResourceStrings.GetString(379024)).Value, ResourceStrings.GetString(2829), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                        packageDate = date.ToUniversalTime();
                        break;
                    }
                    reader.Read();
                }
            }

            // Re-read after parsing: if it differs from storedDate, the package was checked
            // against stale state and is rejected.
            DateTime? currentDate = store.GetUpdateDate(documentId);
            if (storedDate != currentDate)
            {
                throw new InvalidDataException(string.Format(ResourceStrings.GetString(468533), storedDate, packageDate, currentDate));
            }
            // Equal dates mean the package carries the same date the store already has.
            if (currentDate == packageDate)
            {
                throw new InvalidDataException(string.Format(ResourceStrings.GetString(468733), storedDate, packageDate, currentDate));
            }
            // Lifted comparisons are false when either side is null, so an undated package passes
            // when the store has a date; when both are null the equality check above has already
            // thrown. Example: store 10:00, package 09:00 throws here.
            if (currentDate >= packageDate)
            {
                throw new InvalidDataException(string.Format(ResourceStrings.GetString(468917), storedDate, packageDate, currentDate));
            }
            // The XmlReader above consumed the stream, and both save paths must read it from the
            // start.
            stream.Position = 0L;
            if (isUpdate)
            {
                XmlDocument merged = null;
                using (FileStream current = store.OpenFile(documentId))
                {
                    // The stored file and the update package are passed to DocumentTree.Transform;
                    // a null result aborts without saving anything.
                    merged = DocumentTree.Transform(current, stream);
                }
                if (merged == null)
                {
                    throw new InvalidOperationException(ResourceStrings.GetString(469115));
                }
                store.Save(documentId, merged);
                return;
            }
            store.Save(documentId, stream);
        }

        /// <summary>
        /// Archive paths are unzipped: the first entry whose name ends with the fixed suffix is
        /// copied into a MemoryStream and rewound, so the result stays readable after the archive
        /// and file are disposed. Other paths open the file directly; the caller disposes the
        /// returned stream.
        /// </summary>
        private static Stream OpenDocumentStream(string path)
        {
            if (Path.GetExtension(path).Equals(ResourceStrings.GetString(3098), StringComparison.InvariantCultureIgnoreCase))
            {
                using (FileStream file = File.OpenRead(path))
                using (ZipArchive archive = new ZipArchive(file))
                {
                    ZipArchiveEntry entry = archive.Entries.Where(e => e.Name.EndsWith(ResourceStrings.GetString(45213), StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                    // ZipArchiveEntry.Length is the uncompressed size, so the buffer is allocated
                    // once at full size.
                    MemoryStream buffer = new MemoryStream((int)entry.Length);
                    using (Stream entryStream = entry.Open())
                    {
                        entryStream.CopyTo(buffer);
                        buffer.Seek(0L, SeekOrigin.Begin);
                        return buffer;
                    }
                }
            }
            return File.OpenRead(path);
        }

        /// <summary>
        /// Update packages take the id from the root's id attribute and throw FormatException if it
        /// is blank; full documents are rewound and loaded as a Catalog to take the provider Guid.
        /// The finally rewinds on every path so the caller can parse the stream again.
        /// </summary>
        private static Guid ReadDocumentId(Stream stream)
        {
            try
            {
                bool isUpdate = false;
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    reader.MoveToContent();
                    string kind = reader.GetAttribute(ResourceStrings.GetString(381813));
                    isUpdate = kind != null && kind == ResourceStrings.GetString(381832);
                    if (isUpdate)
                    {
                        string id = reader.GetAttribute(ResourceStrings.GetString(381935));
                        if (!string.IsNullOrWhiteSpace(id))
                        {
                            // The Guid constructor throws FormatException on a malformed value.
                            return new Guid(id);
                        }
                    }
                }
                if (!isUpdate)
                {
                    stream.Position = 0L;
                    return Catalog.Load(stream).Provider.Guid;
                }
                throw new FormatException(ResourceStrings.GetString(381956));
            }
            finally
            {
                stream.Position = 0L;
            }
        }

        /// <summary>
        /// Besides returning the id, saves the file into the store under the shared lock.
        /// </summary>
        public async Task<Guid> GetDocumentIdAsync(DocumentStore store, string path)
        {
            return await Task.Run(async () =>
            {
                using (Stream stream = OpenDocumentStream(path))
                {
                    Guid documentId = ReadDocumentId(stream);
                    await saveLock.WaitAsync();
                    try
                    {
                        // The date is read right before saving, so ParseMetadata only catches
                        // store changes made between this read and its own re-check.
                        await SaveDocumentAsync(store, documentId, stream, store.GetUpdateDate(documentId)).ConfigureAwait(false);
                    }
                    finally
                    {
                        saveLock.Release();
                    }
                    return documentId;
                }
            });
        }

        /// <summary>
        /// A missing or blank id attribute passes; only a present id that differs from documentId
        /// throws.
        /// </summary>
        private static void ValidateId(Guid documentId, XmlReader reader)
        {
            string id = reader.GetAttribute(ResourceStrings.GetString(381935));
            if (!string.IsNullOrWhiteSpace(id))
            {
                if (new Guid(id) != documentId)
                {
                    throw new FormatException(ResourceStrings.GetString(382039));
                }
            }
        }

        /// <summary>
        /// Without a base date attribute the check is skipped. With one, the store must already
        /// hold a date equal to the parsed base date, so an update is accepted only against that
        /// stored version.
        /// </summary>
        private static void ValidateDate(DocumentStore store, Guid documentId, XmlReader reader)
        {
            string value = reader.GetAttribute(ResourceStrings.GetString(382106));
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }
            DateTime? currentDate = store.GetUpdateDate(documentId);
            if (!currentDate.HasValue)
            {
                throw new InvalidDataException(ResourceStrings.GetString(382123));
            }
            DateTime baseDate = DateTime.ParseExact(value, ResourceStrings.GetString(2829), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
            if (baseDate != currentDate)
            {
                throw new InvalidDataException(string.Format(ResourceStrings.GetString(382246), baseDate.ToString(ResourceStrings.GetString(71499), CultureInfo.InvariantCulture), currentDate));
            }
        }

        /// <summary>
        /// Only names with the archive or document extension yield an id. Names ending in the
        /// marker use the Guid before it, if ProductGuids knows that type; names parsing as a date
        /// have the id read from the file's content; anything else returns null.
        /// </summary>
        public static Guid? GetIdFromFileName(string path)
        {
            string extension = Path.GetExtension(path);
            if (extension.Equals(ResourceStrings.GetString(3098), StringComparison.InvariantCultureIgnoreCase) || extension.Equals(ResourceStrings.GetString(45213), StringComparison.InvariantCultureIgnoreCase))
            {
                string name = Path.GetFileNameWithoutExtension(path);
                if (name.EndsWith(ResourceStrings.GetString(382448)))
                {
                    // IndexOf takes the first occurrence, so a marker appearing earlier shortens
                    // the prefix below 36 and the method falls through to null.
                    string prefix = name.Substring(0, name.IndexOf(ResourceStrings.GetString(382448)));
                    // 36 is the length of the hyphenated Guid form, 8-4-4-4-12 digits plus four
                    // hyphens; non-hex characters still make the constructor throw.
                    if (prefix.Length == 36)
                    {
                        Guid id = new Guid(prefix);
                        if (ProductGuids.IsKnownType(id))
                        {
                            return id;
                        }
                        return default(Guid?);
                    }
                }
                else
                {
                    DateTime date;
                    // Only whether the name parses in the package date format matters; the parsed
                    // value is unused.
                    if (!DateTime.TryParseExact(name, ResourceStrings.GetString(2829), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
                    {
                        return default(Guid?);
                    }
                    using (Stream stream = OpenDocumentStream(path))
                    {
                        return ReadDocumentId(stream);
                    }
                }
            }
            return default(Guid?);
        }

        /// <summary>
        /// Outcome codes for a sync: nothing changed, an existing document updated, or a new one
        /// created.
        /// </summary>
        public enum SyncStatus
        {
            Unchanged = 0,
            Updated = 1,
            Created = 2
        }
    }
}
