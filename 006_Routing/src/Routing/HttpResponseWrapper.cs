/*
 * Wraps an HttpResponseMessage so its body can be buffered in memory once, copied into a caller's
 * stream, or read back, and exposes metadata taken from its headers. FetchAsync reads the body in
 * 128 KiB chunks into bufferedContent. OpenReadAsync starts that fetch on first use, and
 * OpenWriteAsync builds on it, unpacking the first zip entry for two media types. Both transfer
 * methods take a starting offset and remaining length from Content-Range and report progress
 * through TransferProgress. Dispose releases the buffer and the response, which also closes any
 * buffered stream already handed out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    #region From_Routing_Async_Lib
    internal class HttpResponseWrapper : ITransferSession, IDisposable
    {
        /// <summary>
        /// Null until FetchAsync has read the whole body. Once set, FetchAsync returns early and
        /// OpenReadAsync hands out this same instance, so callers share its position.
        /// </summary>
        private MemoryStream bufferedContent;
        private System.Net.Http.HttpResponseMessage response;
        private object syncRoot = new object();

        internal HttpResponseWrapper(System.Net.Http.HttpResponseMessage response)
        {
            this.Response = response;
        }

        public System.Net.HttpStatusCode StatusCode => this.Response.StatusCode;

        public System.Net.Http.HttpResponseMessage Response { get => this.response; set => this.response = value; }

        /// <summary>
        /// The first call downloads the body with no cancellation token and no progress sink. Later
        /// calls return the already buffered stream without reading the response again.
        /// </summary>
        public async System.Threading.Tasks.Task<System.IO.Stream> OpenReadAsync()
        {
            if (this.bufferedContent is null) await this.FetchAsync(System.Threading.CancellationToken.None, null);
            if (this.bufferedContent is null) throw new System.InvalidOperationException(ResourceStrings.GetString(468335));

            return this.bufferedContent;
        }

        /// <summary>
        /// Only statuses of 400 and above reach EnsureSuccessStatusCode, which then throws. A 3xx
        /// status passes silently even though IsSuccess is false for it.
        /// </summary>
        public void ThrowOnErrorStatus()
        {
            if ((int)this.StatusCode >= 400)
            {
                var _ = this.Response.EnsureSuccessStatusCode();
            }
        }

        public async System.Threading.Tasks.Task<System.IO.Stream> OpenWriteAsync()
        {
            // When the content type equals either of two resource-defined media types, the body is
            // opened as a zip archive and only its first entry is copied into a fresh stream
            // rewound to 0. Any other type returns the buffered body itself.
            if (this.Response.Content.Headers.ContentType.MediaType == ResourceStrings.GetString(468402) || this.Response.Content.Headers.ContentType.MediaType == ResourceStrings.GetString(468433))
            {
                System.IO.Stream entryStream = new ZipArchive(await this.OpenReadAsync()).Entries.FirstOrDefault().Open();
                System.IO.MemoryStream extractedContent = new System.IO.MemoryStream();
                entryStream.CopyTo(extractedContent);
                extractedContent.Position = 0;

                return extractedContent;
            }
            else
            {
                return await this.OpenReadAsync();
            }
        }

        public System.Nullable<System.DateTime> LastModified
        {
            get
            {
                if (this.Response is null) return default;
                // The header's DateTimeOffset is converted to UTC, so 12:00 at +02:00 becomes
                // 10:00. A missing header or response gives null.
                var temp_headers = this.Response.Content.Headers.LastModified;

                return temp_headers.HasValue ? temp_headers.Value.UtcDateTime : default(System.Nullable<System.DateTime>);
            }
        }

        public YearWeek Version
        {
            get
            {
                if (this.Response is null) return null;
                // The header name comes from ResourceStrings. Only the first value is parsed, and
                // a header present with no values gives null, like a missing one.
                if (this.Response.Headers.Contains(ResourceStrings.GetString(381713)))
                {
                    var temp_headers = this.Response.Headers.GetValues(ResourceStrings.GetString(381713));

                    if (temp_headers.Any()) return YearWeek.Parse(temp_headers.First());
                }

                return null;
            }
        }

        public async System.Threading.Tasks.Task FetchAsync(System.Threading.CancellationToken cancellationToken, System.IProgress<TransferProgress> progress)
        {
            long contentOffset = default; // content offset 
            long totalLength = default; // total 

            var buffer = new byte[128 * 1024]; // download buffer
            System.IO.Stream sourceStream = default; // source content stream
            System.IO.MemoryStream content = default; // buffered content

            int bytesRead = default; // size of read 

            int bytesTransferred = default; // total bytes transfered
            // Content that is already buffered short-circuits the call, so repeated calls download
            // the body only once.
            if (this.bufferedContent is object) return;

            var temp_long = Response.Content.Headers.ContentLength;
            totalLength = temp_long.GetValueOrDefault();
            contentOffset = 0L;
            // Without Content-Range, the total is Content-Length, or 0 when that is absent. With
            // Content-Range bytes 100-199/1000, the offset becomes 100 and the total 1000 - 100 =
            // 900, the bytes remaining from the offset.
            var temp_range = this.Response.Content.Headers.ContentRange;

            if (temp_range is object)
            {
                if (temp_range.HasRange)
                {
                    temp_long = temp_range.From;
                    contentOffset = temp_long.GetValueOrDefault();
                }

                if (temp_range.HasLength)
                {
                    temp_long = temp_range.Length;
                    totalLength = temp_long.GetValueOrDefault() - contentOffset;
                }
            }

            content = new System.IO.MemoryStream();
            // An initial report with zero bytes transferred lets listeners show the starting
            // offset before any data arrives.
            progress?.Report(new TransferProgress(contentOffset, 0L, totalLength));
            sourceStream = await Response.Content.ReadAsStreamAsync().ConfigureAwait(false);

            while (true)
            {
                // Cancellation is observed only inside ReadAsync here. An exception leaves
                // bufferedContent null, so a later call starts the download again.
                bytesRead = await sourceStream.ReadAsync(buffer, 0, 128 * 1024, cancellationToken).ConfigureAwait(false);
                if (bytesRead == 0) break;

                content.Write(buffer, 0, bytesRead);
                bytesTransferred += bytesRead;
                progress?.Report(new TransferProgress(contentOffset + bytesRead, bytesTransferred, totalLength));
            }

            // Rewinding before the stream is published means OpenReadAsync callers read from the
            // first byte.
            content.Position = 0;
            this.bufferedContent = content;

            return;
        }

        public async System.Threading.Tasks.Task UploadAsync(System.IO.Stream destination, System.Threading.CancellationToken cancellationToken, System.IProgress<TransferProgress> progress)
        {
            long contentOffset = default; // content offset 
            long totalLength = default; // total 

            var buffer = new byte[128 * 1024]; // transfer buffer
            System.IO.Stream sourceStream = default; // source content stream

            int bytesRead = default; // size of read 

            int bytesTransferred = default; // total bytes transfered

            // A seekable destination is appended to rather than overwritten, so new bytes follow
            // any content it already holds.
            if (destination.CanSeek) destination.Seek(0, System.IO.SeekOrigin.End);

            var temp_long = Response.Content.Headers.ContentLength;
            totalLength = temp_long.GetValueOrDefault();
            contentOffset = 0L;
            var temp_range = this.Response.Content.Headers.ContentRange;

            if (temp_range is object)
            {
                if (temp_range.HasRange)
                {
                    temp_long = temp_range.From;
                    contentOffset = temp_long.GetValueOrDefault();
                }

                if (temp_range.HasLength)
                {
                    temp_long = temp_range.Length;
                    totalLength = temp_long.GetValueOrDefault() - contentOffset;
                }
            }

            progress?.Report(new TransferProgress(contentOffset, 0L, totalLength));
            sourceStream = await Response.Content.ReadAsStreamAsync().ConfigureAwait(false);

            while (true)
            {
                bytesRead = await sourceStream.ReadAsync(buffer, 0, 128 * 1024, cancellationToken).ConfigureAwait(false);
                if (bytesRead == 0) break;

                destination.Write(buffer, 0, bytesRead);
                bytesTransferred += bytesRead;
                progress?.Report(new TransferProgress(contentOffset + bytesRead, bytesTransferred, totalLength));
                // Besides the token passed to ReadAsync, cancellation is checked again after each
                // chunk is written, so a cancel stops the copy between chunks.
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Rewinding lets the caller read the destination from its start.
            if (destination.CanSeek) destination.Position = 0;
            // Setting an empty buffer stops FetchAsync and OpenReadAsync from reading the response
            // again, so OpenReadAsync then returns an empty stream.
            this.bufferedContent = new System.IO.MemoryStream();
        }

        public bool IsResumable
        {
            get
            {
                if (this.Response != null)
                {
                    // Response is non-null here, so the nullable comparison is true for any status
                    // below 400, including redirects.
                    var temp_statusCode = (int?)this.Response.StatusCode;
                    return temp_statusCode < 400;
                }

                return false;
            }
        }

        public System.Nullable<long> ContentLength => this.Response.Content.Headers.ContentLength;

        public bool IsSuccess => this.Response.IsSuccessStatusCode;

        /// <summary>
        /// The Content-MD5 header as hex digits (the form FilePackageSource.Md5 gives), or null when the server sent none.
        /// </summary>
        public string ContentMd5 => this.Response.Content.Headers.ContentMD5 == null ? null : System.BitConverter.ToString(this.Response.Content.Headers.ContentMD5).Replace("-", "");

        public string Url
        {
            get
            {
                string val;
                IEnumerable<string> values;
                
                // The header named by a resource string must start with a resource-defined prefix,
                // or an exception is thrown. The first four characters are skipped, and the rest
                // is Base64-decoded into hex text with every occurrence of another resource string
                // removed. A missing header gives an empty string.
                if (this.Response.Headers.TryGetValues(ResourceStrings.GetString(79223), out values))
                {
                    val = values.First();
                    if (!val.StartsWith(ResourceStrings.GetString(79236))) throw new System.Exception(ResourceStrings.GetString(79245));

                    return System.BitConverter.ToString(System.Convert.FromBase64String(val.Substring(4))).Replace(ResourceStrings.GetString(3107), "");
                }

                return string.Empty;
            }
        }

        public string ETag
        {
            get
            {
                string val;
                IEnumerable<string> values;
                // Read from the content headers rather than the response headers. The whole first
                // value is decoded as in Url but with no prefix check, so a value that is not
                // Base64 makes FromBase64String throw a FormatException.
                if (this.Response.Content.Headers.TryGetValues(ResourceStrings.GetString(79274), out values))
                {
                    val = values.First();
                    return System.BitConverter.ToString(System.Convert.FromBase64String(val)).Replace(ResourceStrings.GetString(3107), "");
                }

                return string.Empty;
            }
        }

        public void Cancel()
        {
            // If a response exists and is not resumable, its status is 400 or above, so
            // EnsureSuccessStatusCode throws HttpRequestException first. The
            // InvalidOperationException is reached only when Response is null. Resumable responses
            // return without doing anything.
            if (this.IsResumable == false)
            {
                var _ = Response?.EnsureSuccessStatusCode();
                throw new System.InvalidOperationException(ResourceStrings.GetString(381746));
            }
        }

        public void Dispose()
        {
            // Disposing the buffer also closes any stream previously returned by OpenReadAsync, or
            // by OpenWriteAsync for non-zip content, since they are the same object.
            this.bufferedContent?.Dispose();
            Response?.Dispose();
        }
    }
    #endregion
}
