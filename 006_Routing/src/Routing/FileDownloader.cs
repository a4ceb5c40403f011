/*
 * Downloads a URL to a local file with retry and resume. It keeps a partial file and a digest file
 * beside it that records the expected MD5 and length. The public entry points go through a retry
 * loop that repeats a single attempt. Each attempt checks any leftover partial and digest files,
 * sends a HEAD to learn the MD5 and length, and saves a fresh digest. It then sends a GET, asking
 * for a range when resuming, and streams the body into the partial file. Once the partial file's
 * MD5 matches the digest, it is copied to the final name and both sidecar files are deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    internal class FileDownloader
    {
        /// <summary>
        /// When not null, this is set as the Authorization header on both the HEAD and the GET
        /// request of every attempt.
        /// </summary>
        private AuthenticationHeaderValue auth;

        /// <summary>
        /// This counts attempts, not extra retries. With the default 5, attempts 0 to 4 run and the
        /// fifth failure is rethrown. At zero or below no attempt runs at all.
        /// </summary>
        private int retries = 5;

        /// <summary>
        /// Scales every backoff wait in GetRetryDelay, so TimeSpan.Zero removes all pauses between
        /// attempts.
        /// </summary>
        private TimeSpan retryDelayFactor = TimeSpan.FromSeconds(0.5);

        /// <summary>
        /// Extra headers copied onto every HEAD and GET by AddHeaders. The setter replaces the
        /// whole dictionary, which must not be null because AddHeaders enumerates it.
        /// </summary>
        private Dictionary<string, string> headers = new Dictionary<string, string>();

        public int Retries
        {
            get
            {
                return retries;
            }
            set
            {
                retries = value;
            }
        }

        public TimeSpan RetryDelayFactor
        {
            get
            {
                return retryDelayFactor;
            }
            set
            {
                retryDelayFactor = value;
            }
        }

        public AuthenticationHeaderValue Auth
        {
            get
            {
                return auth;
            }
            set
            {
                auth = value;
            }
        }

        public Dictionary<string, string> Headers
        {
            get
            {
                return headers;
            }
            set
            {
                headers = value;
            }
        }

        public async Task<HttpResponseMessage> DownloadFileAsync(Uri url, string filePath, CancellationToken cancellationToken, IProgress<TransferProgress2> progress = null)
        {
            // Only the last path segment is checked for invalid file-name characters. Directory
            // and name are then passed separately so the partial and digest paths can be built
            // before any request is sent.
            if (Path.GetFileName(filePath).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException(ResourceStrings.GetString(464670), ResourceStrings.GetString(464713));
            }
            return await DownloadWithRetryAsync(url, Path.GetDirectoryName(filePath), Path.GetFileName(filePath), cancellationToken, progress);
        }

        public async Task<HttpResponseMessage> DownloadToDirectoryAsync(Uri url, string directory, CancellationToken cancellationToken, IProgress<TransferProgress2> progress = null)
        {
            // An empty file name makes DownloadIfChangedAsync take the name from the HEAD
            // response's Content-Disposition header instead.
            return await DownloadWithRetryAsync(url, directory, string.Empty, cancellationToken, progress);
        }

        private async Task<HttpResponseMessage> DownloadWithRetryAsync(Uri url, string directory, string fileName, CancellationToken cancellationToken, IProgress<TransferProgress2> progress)
        {
            // This is returned only when Retries is zero or less, because every loop pass either
            // returns or rethrows on its last attempt. A new HttpResponseMessage carries status
            // OK.
            HttpResponseMessage response = new HttpResponseMessage();
            for (int attempt = 0; attempt < Retries; attempt++)
            {
                if (attempt > 0)
                {
                    // Attempt 0 runs at once and attempt 1 waits zero. Later attempts back off
                    // exponentially.
                    await Task.Delay(GetRetryDelay(attempt)).ConfigureAwait(continueOnCapturedContext: false);
                }
                // The check sits outside the try, so a cancellation seen here escapes instead of
                // being caught and retried.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    response = await DownloadIfChangedAsync(url, directory, fileName, progress, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    // A 304 is returned before EnsureSuccessStatusCode, which would otherwise
                    // throw on it and trigger a retry.
                    if (response.StatusCode == HttpStatusCode.NotModified)
                    {
                        return response;
                    }
                    response.EnsureSuccessStatusCode();
                    return response;
                }
                catch (Exception)
                {
                    // Any exception is retried, including HTTP errors from
                    // EnsureSuccessStatusCode. Only the exception from the last attempt
                    // propagates.
                    if (attempt == Retries - 1)
                    {
                        throw;
                    }
                }
            }
            return response;
        }

        private async Task<HttpResponseMessage> DownloadIfChangedAsync(Uri url, string directory, string fileName, IProgress<TransferProgress2> progress, CancellationToken cancellationToken)
        {
            // Both stay null when no name is known yet. They are built after the HEAD response
            // supplies one.
            FileInfo partialFile = null;
            FileInfo digestFile = null;
            if (!StringExtensions.IsEmptyText(fileName))
            {
                string partialPath = Path.Combine(directory, fileName + ResourceStrings.GetString(464752));
                partialFile = new FileInfo(partialPath);
                // The digest path swaps the partial file's extension, so the digest file sits in
                // the same directory as the partial.
                string digestPath = Path.ChangeExtension(partialFile.FullName, ResourceStrings.GetString(464771));
                digestFile = new FileInfo(digestPath);
            }
            FileDigest digest = null;
            long existingLength = 0L;
            // Resume is considered only when both sidecar files exist and the digest loads. A
            // digest that loads as null leaves both files untouched.
            if (digestFile != null && digestFile.Exists && partialFile != null && partialFile.Exists)
            {
                digest = FileDigest.Load(digestFile.FullName);
                if (digest != null)
                {
                    existingLength = partialFile.Length;
                    // A partial whose MD5 already matches is promoted without any network call,
                    // and an OK response is made up locally.
                    if (IsFileComplete(partialFile, digest))
                    {
                        CompleteDownload(partialFile.FullName, digestFile.FullName);
                        return new HttpResponseMessage(HttpStatusCode.OK);
                    }
                    // A partial longer than the recorded length cannot be a prefix of that
                    // content. Both files are discarded and the download restarts from byte 0.
                    if (digest.Length > 0 && existingLength > digest.Length)
                    {
                        partialFile.Delete();
                        digestFile.Delete();
                        digest = null;
                        existingLength = 0L;
                    }
                    // Equal length with a wrong hash means the bytes are corrupt and a range
                    // request would add nothing. For example, 5000 of 5000 bytes with a mismatched
                    // MD5 restarts from 0.
                    if (digest != null && existingLength == digest.Length)
                    {
                        partialFile.Delete();
                        digestFile.Delete();
                        digest = null;
                        existingLength = 0L;
                    }
                }
            }
            else if (partialFile != null && partialFile.Exists)
            {
                // A partial file with no digest beside it cannot be checked or resumed, so it is
                // removed.
                FileSystemHelper.DeleteFileWithRetry(partialFile.FullName, int.MaxValue);
            }
            // One client serves both the HEAD and the GET and is disposed after this attempt. The
            // 2-minute timeout applies to each SendAsync call.
            using (HttpClient client = new HttpClient
            {
                Timeout = TimeSpan.FromMinutes(2.0)
            })
            {
                HttpResponseMessage response = null;
                // The HEAD request supplies the MD5 and length for the digest without transferring
                // the body.
                HttpRequestMessage headRequest = new HttpRequestMessage(HttpMethod.Head, url);
                headRequest.Headers.Add(ResourceStrings.GetString(381557), ResourceStrings.GetString(381586));
                if (Auth != null)
                {
                    headRequest.Headers.Authorization = Auth;
                }
                AddHeaders(headRequest);
                response = await client.SendAsync(headRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (response.StatusCode == HttpStatusCode.NotModified)
                {
                    return response;
                }
                response.EnsureSuccessStatusCode();
                if (StringExtensions.IsEmptyText(fileName))
                {
                    // The name is known only now, so the resume checks above were skipped. Any
                    // stale partial under this name is deleted and the download starts from 0.
                    fileName = GetFileName(response);
                    string partialPath = Path.Combine(directory, fileName + ResourceStrings.GetString(464752));
                    partialFile = new FileInfo(partialPath);
                    string digestPath = Path.ChangeExtension(partialFile.FullName, ResourceStrings.GetString(464771));
                    digestFile = new FileInfo(digestPath);
                    if (partialFile.Exists)
                    {
                        FileSystemHelper.DeleteFileWithRetry(partialFile.FullName, int.MaxValue);
                    }
                }
                string md5 = HttpResponseExtensions.GetResponseMd5(response);
                // A different MD5 means the server content changed since the partial was written,
                // so the partial is dropped. The digest file is overwritten just below.
                if (digest != null && digest.Md5 != md5)
                {
                    FileSystemHelper.DeleteFileWithRetry(partialFile.FullName, int.MaxValue);
                    existingLength = 0L;
                }
                Directory.CreateDirectory(partialFile.DirectoryName);
                // A missing Content-Length is stored as 0, which turns off the
                // longer-than-recorded check on a later run.
                digest = new FileDigest(md5, response.Content.Headers.ContentLength ?? 0);
                // The digest is written before the body, so an interrupted GET leaves a resumable
                // pair on disk.
                digest.Save(digestFile.FullName);
                HttpRequestMessage getRequest = new HttpRequestMessage
                {
                    RequestUri = url
                };
                getRequest.Headers.Add(ResourceStrings.GetString(381557), ResourceStrings.GetString(381586));
                if (Auth != null)
                {
                    getRequest.Headers.Authorization = Auth;
                }
                // A range is requested only when a partial survived the checks above. Here
                // existingLength is the offset of the first missing byte.
                if (existingLength > 0)
                {
                    AddRangeHeader(getRequest, existingLength);
                }
                AddHeaders(getRequest);
                response = await client.SendAsync(getRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (response.StatusCode == HttpStatusCode.NotModified)
                {
                    return response;
                }
                response.EnsureSuccessStatusCode();
                // OpenWrite does not truncate; together with the seek to the end in
                // CopyContentAsync, new bytes are appended after any resumed part. A full body
                // replaces the file.
                using (FileStream output = (response.StatusCode == HttpStatusCode.PartialContent) ? File.OpenWrite(partialFile.FullName) : File.Create(partialFile.FullName))
                {
                    await CopyContentAsync(response, output, cancellationToken, progress).ConfigureAwait(continueOnCapturedContext: false);
                }
                // The file is promoted only when its whole content hashes to the digest MD5.
                // Otherwise the partial and digest stay for a later attempt or run, and the
                // response is still returned.
                if (IsFileComplete(partialFile, digest))
                {
                    CompleteDownload(partialFile.FullName, digestFile.FullName);
                }
                return response;
            }
        }

        private string GetFileName(HttpResponseMessage response)
        {
            // The header name comes from a resource string, and only the first value is used.
            if (response.Content.Headers.TryGetValues(ResourceStrings.GetString(4495), out IEnumerable<string> values))
            {
                string text = values.First();
                if (ContentDispositionHeaderValue.TryParse(text, out ContentDispositionHeaderValue disposition) && !string.IsNullOrEmpty(disposition.FileName))
                {
                    // Surrounding quotes are trimmed, and Path.GetFileName drops any directory
                    // part, so "dir/report.pdf" yields report.pdf.
                    return Path.GetFileName(disposition.FileName.Trim('"'));
                }
                // If parsing fails, everything after the first '=' is taken. With no '=' present,
                // IndexOf returns -1 and the whole value is used.
                return Path.GetFileName(text.Substring(text.IndexOf('=') + 1));
            }
            return string.Empty;
        }

        private void AddHeaders(HttpRequestMessage request)
        {
            // Custom headers are added first and one fixed pair after them, on every request this
            // class sends.
            using (Dictionary<string, string>.Enumerator enumerator = Headers.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, string> current = enumerator.Current;
                    request.Headers.Add(current.Key, current.Value);
                }
            }
            request.Headers.Add(ResourceStrings.GetString(79445), ResourceStrings.GetString(79470));
        }

        private static void AddRangeHeader(HttpRequestMessage request, long from, long? to = null)
        {
            // The resource format string receives the start offset. The callers here pass no end,
            // so the value holds only the start.
            string text = string.Format(ResourceStrings.GetString(79491), from);
            if (to.HasValue)
            {
                text = text + to;
            }
            request.Headers.Add(ResourceStrings.GetString(79512), text);
            // The same range value is sent under two header names, both taken from resource
            // strings.
            request.Headers.Add(ResourceStrings.GetString(79523), text);
        }

        private TimeSpan GetRetryDelay(int attempt)
        {
            // The first retry runs at once. From attempt 2 the wait is factor × 2^attempt, for
            // example 0.5 s × 4 = 2 s for attempt 2 and 0.5 s × 8 = 4 s for attempt 3.
            if (attempt == 1)
            {
                return TimeSpan.Zero;
            }
            return TimeSpan.FromSeconds(RetryDelayFactor.TotalSeconds * (double)(1 << attempt));
        }

        private async Task CopyContentAsync(HttpResponseMessage response, Stream destination, CancellationToken cancellationToken, IProgress<TransferProgress2> progress)
        {
            // This is a 128 KiB buffer reused for every chunk.
            byte[] buffer = new byte[131072];
            if (destination.CanSeek)
            {
                // For a file just created by File.Create, the end is position 0, so the seek
                // changes nothing.
                destination.Seek(0L, SeekOrigin.End);
            }
            long totalSize = response.Content.Headers.ContentLength ?? 0;
            long offset = 0L;
            // For a 206 reply, Content-Range gives the resume point. For example, bytes
            // 1000-4999/5000 sets offset 1000 and totalSize 5000 - 1000 = 4000.
            ContentRangeHeaderValue contentRange = response.Content.Headers.ContentRange;
            if (contentRange != null)
            {
                if (contentRange.HasRange)
                {
                    offset = contentRange.From ?? 0;
                }
                if (contentRange.HasLength)
                {
                    long length = contentRange.Length ?? 0;
                    totalSize = length - offset;
                }
            }
            // A first report goes out before any bytes arrive, carrying the resume offset and zero
            // bytes transferred.
            progress?.Report(new TransferProgress2(offset, 0L, totalSize));
            Stream content = await response.Content.ReadAsStreamAsync().ConfigureAwait(continueOnCapturedContext: false);
            int bytesRead = 0;
            while (true)
            {
                int read = await content.ReadAsync(buffer, 0, 131072, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                if (read == 0)
                {
                    break;
                }
                destination.Write(buffer, 0, read);
                bytesRead += read;
                progress?.Report(new TransferProgress2(offset + read, bytesRead, totalSize));
                // Cancellation is checked after each chunk is written, as well as through the
                // token given to ReadAsync.
                cancellationToken.ThrowIfCancellationRequested();
            }
            destination.Position = 0L;
        }

        private void CompleteDownload(string partialPath, string digestPath)
        {
            // The final path is the partial path without its last extension, in the same
            // directory.
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(partialPath);
            string destFileName = Path.Combine(Path.GetDirectoryName(partialPath), fileNameWithoutExtension);
            // Overwrite replaces any earlier final file. The partial and digest are deleted only
            // after the copy succeeds, so a failed copy leaves them for the next attempt.
            File.Copy(partialPath, destFileName, overwrite: true);
            FileSystemHelper.DeleteFileWithRetry(partialPath, int.MaxValue);
            FileSystemHelper.DeleteFileWithRetry(digestPath, int.MaxValue);
        }

        private bool IsFileComplete(FileInfo file, FileDigest digest)
        {
            // The whole file is hashed on each call. The result is compared with the stored MD5 by
            // exact, case-sensitive string equality.
            return ComputeMd5(file) == digest.Md5;
        }

        private string ComputeMd5(FileInfo file)
        {
            string result = "";
            using (FileStream stream = file.OpenRead())
            {
                // BitConverter.ToString yields uppercase hex pairs with separators. The Replace
                // then removes a resource-defined substring before the hash is compared.
                result = BitConverter.ToString(MD5.Create().ComputeHash(stream)).Replace(ResourceStrings.GetString(3107), "");
            }
            return result;
        }
    }
}
