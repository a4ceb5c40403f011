using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    /// <summary>
    /// this class fetches a page from the remote storage and writes it into the local store
    /// </summary>
    internal class RemoteFetcher
    {
        private readonly StorageClient _storageClient;
        public RemoteFetcher(StorageClient storageClient)
        {
            _storageClient = storageClient;
        }

        /// <summary>
        /// fetch the page for the key, but only if the remote version differs from the stored one
        /// </summary>
        /// <param name="store">the local store</param>
        /// <param name="key">the page key</param>
        /// <returns>true if a new page was written; false if nothing changed</returns>
        public async Task<bool> FetchPageAsync(VersionedFileStore store, string key)
        {
            // The stored version goes into both requests so the remote side can answer that
            // nothing changed.
            YearWeek storedVersion = store.GetInfo(key);
            YearWeek remoteVersion = null;

            using (ITransferSession infoSession = await _storageClient.Loader.LoadAsync(BlobRequests.GetBlobRequest(store.Provider, key, storedVersion), CancellationToken.None).ConfigureAwait(false))
            {
                infoSession.Cancel();
                // Not Modified or No Content both mean there is nothing newer to fetch, so the
                // local store is left as it is.
                if (infoSession.StatusCode == HttpStatusCode.NotModified || infoSession.StatusCode == HttpStatusCode.NoContent)
                {
                    return false;
                }
                // Kept from the first response so the page written below is labelled with the
                // version it was checked against.
                remoteVersion = infoSession.Version;
            }

            using (ITransferSession pageSession = await _storageClient.Loader.LoadAsync(BlobRequests.GetPageRequest(store.Provider, key, storedVersion), CancellationToken.None).ConfigureAwait(false))
            {
                pageSession.Cancel();
                using (MemoryStream pageStream = new MemoryStream())
                {
                    await pageSession.UploadAsync(pageStream, CancellationToken.None, new Progress<TransferProgress>()).ConfigureAwait(false);
                    // Rewound after the copy, otherwise Write would read from the end and get no
                    // bytes.
                    pageStream.Seek(0L, SeekOrigin.Begin);
                    // The store is only written after the whole page is in memory, so a failed
                    // transfer leaves the old page in place.
                    store.Write(key, remoteVersion, pageStream);
                }
                return true;
            }
        }
    }
}
