/*
 * Refreshes a FileBackedStore's text, either from a remote request or from local text.
 * UpdateFileAsync sends the store's saved time with the request, stops with false on NotModified
 * or NoContent, and otherwise reads the response text and saves it stamped with the current UTC
 * time. StoreFile and StoreContent save local text with a timestamp the caller supplies. A private
 * helper parses a two-line hash-and-length manifest, and another compares its hash with a file's
 * computed MD5.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    class FileSyncer
    {
        private readonly StorageClient storageClient;

        public FileSyncer(StorageClient storageClient)
        {
            this.storageClient = storageClient;
        }

        public static FileSyncer CreateDefault()
        {
            return new FileSyncer(null);
        }

        /// <summary>
        /// Returns true only when new text was read and saved into the store.
        /// </summary>
        public async Task<bool> UpdateFileAsync(FileBackedStore store, string path)
        {
            DateTime? savedAt = store.GetSavedAt();
            using (ITransferSession session = await storageClient.Loader.LoadAsync(BlobRequests.ListContainers(savedAt, path), CancellationToken.None).ConfigureAwait(false))
            {
                session.Cancel();
                if (session.StatusCode == HttpStatusCode.NotModified || session.StatusCode == HttpStatusCode.NoContent)
                {
                    return false;
                }
                await session.FetchAsync(CancellationToken.None, new Progress<TransferProgress>()).ConfigureAwait(false);
                FileBackedStore target = store;
                Stream stream = await session.OpenWriteAsync();
                // The stamp comes from the local UTC clock, not from the server, and the next call
                // sends it back.
                await WriteTextAsync(target, stream, DateTime.UtcNow).ConfigureAwait(false);
                return true;
            }
        }

        private bool MatchesManifest(FileInfo file, FileManifest manifest)
        {
            // This is an exact, case-sensitive string match, so the manifest hash must be written
            // in the same form that ComputeMd5 produces.
            return ComputeMd5(file) == manifest.Md5;
        }

        public void StoreFile(FileBackedStore store, DateTime savedAt, string path)
        {
            string text = File.ReadAllText(path);
            StoreContent(store, savedAt, text);
        }

        public void StoreContent(FileBackedStore store, DateTime savedAt, string content)
        {
            store.SaveContent(content, savedAt);
        }

        private string ComputeMd5(FileInfo file)
        {
            string result = "";
            using (FileStream fileStream = file.OpenRead())
            {
                // BitConverter.ToString gives uppercase hex pairs joined by hyphens, and every
                // occurrence of the looked-up resource string is then removed.
                result = BitConverter.ToString(MD5.Create().ComputeHash(fileStream)).Replace(ResourceStrings.GetString(3107), "");
            }
            return result;
        }

        private FileManifest ReadManifest(string path)
        {
            string[] lines = File.ReadAllLines(path);
            if (lines.Length != 2)
            {
                return null;
            }
            return new FileManifest
            {
                Md5 = lines[0],
                Length = Convert.ToInt64(lines[1])
            };
        }

        private async Task WriteTextAsync(FileBackedStore store, Stream source, DateTime timestamp)
        {
            using (TextReader reader = new StreamReader(source))
            {
                string content = await reader.ReadToEndAsync();
                store.SaveContent(content, timestamp);
            }
        }

        private class FileManifest
        {
            public string Md5 { get; set; }

            public long Length { get; set; }
        }
    }
}
