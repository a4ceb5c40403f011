/*
 * Posts login form fields to a web API and wraps its JSON reply, and downloads zip files over HTTP
 * with a bearer token, optionally extracting one archive into a folder. Each download method
 * builds its own FileDownloader with the token and a URI relative to the given base address, then
 * lets FileDownloader fetch the file. HTTP failures are rethrown with the file name in the
 * message. The methods are static and keep no shared state, so they can be called in any order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    internal class UpdateClient
    {
        public class ApiResponse
        {
            public bool Success
            {
                get;
                private set;
            }
            
            public string Status
            {
                get;
                private set;
            }
            public string StatusMessage
            {
                get;
                private set;
            }

            /// <summary>
            /// Reads the JSON fields success, status and status_message; a missing or non-boolean
            /// success field makes the bool cast throw.
            /// </summary>
            public ApiResponse(string responseBody)
            {
                var content= JsonConvert.DeserializeObject<dynamic>(responseBody);
                this.Success = (bool)content.success;
                this.Status = content.status;
                this.StatusMessage = content.status_message;

            }
        }

        /// <summary>
        /// Sends username, clientcode and token as a URL-encoded form to the
        /// api/submitblobfilelisttoprocess path under baseurl.
        /// </summary>
        public static async Task<ApiResponse> LoginAsync(string baseurl, string username, string clientCode, string token)
        {
            var Uri = new Uri (new Uri(baseurl), "api/submitblobfilelisttoprocess");
            using (var client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromMinutes(3);

                var formData = new Dictionary<string, string>();
                // The username is sent as Base64 of its UTF-8 bytes, while clientcode and token
                // are sent as given.
                var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                formData.Add("username", auth);

                formData.Add("clientcode", clientCode);
                formData.Add("token", token);
                var form = new FormUrlEncodedContent(formData);

                var responses = await client.PostAsync(Uri, form);
                // A non-success status code throws here, so ApiResponse is only built from a
                // successful reply.
                var response = responses.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();

                return new ApiResponse(content);
            }
        }

        /// <summary>
        /// Creates destPath if needed, then downloads api/download/{fileName}.zip and reports
        /// progress through the given callback.
        /// </summary>
        public static async Task DownloadFileWithProgressAsync(string fileName, TextResult authHeader, string destPath, Uri baseurl, CancellationToken ct, IProgress<TransferProgress2> progress)
        {
            var di = Directory.CreateDirectory(destPath);
            {
                var client = new FileDownloader() { Auth = new AuthenticationHeaderValue("Bearer", authHeader.ToString()) };
                try
                {
                    var uri = new Uri(baseurl, "api/download/" + fileName + ".zip");
                    // The local file is named fileName alone, without the .zip suffix used in the
                    // URI.
                    var tempFilePath = Path.Combine(destPath, fileName);
                    await client.DownloadFileAsync(uri, tempFilePath, ct, progress);
                }
                catch (HttpRequestException ex)
                {
                    throw new HttpRequestException("Failed to download file " + fileName, ex);
                }
            }
        }

        /// <summary>
        /// Same flow as the progress variant, but it reads from api/process/ and passes no progress
        /// callback.
        /// </summary>
        internal static async Task DownloadFileAsync(string fileName, TextResult authHeader, string destPath, Uri baseurl, CancellationToken ct)
        {
            var client = new FileDownloader() { Auth = new AuthenticationHeaderValue("Bearer", authHeader.ToString()) };
            try
            {
                var filePath = Path.Combine(destPath, fileName);
                var uri = new Uri(baseurl, "api/process/" + fileName + ".zip");
                await client.DownloadFileAsync(uri, filePath, ct, null);
            }
            catch (HttpRequestException ex)
            {
                throw new HttpRequestException("Failed to download file " + fileName, ex);
            }
        }

        /// <summary>
        /// Returns false when the server answers 304 Not Modified; otherwise it extracts every file
        /// entry into destPath and returns true.
        /// </summary>
        internal static async Task<bool> DownloadArchiveAsync(string requestIdentifier, TextResult authHeader, string destPath, Uri baseurl, CancellationToken ct)
        {
            var client = new FileDownloader() { Auth = new AuthenticationHeaderValue("Bearer", authHeader.ToString()) };
            try
            {
                var filePath = Path.Combine(destPath, requestIdentifier + ".zip");
                var uri = new Uri(baseurl, "api/process/" + requestIdentifier + ".zip");
                var response = await client.DownloadFileAsync(uri, filePath, ct, null);

                if (response.StatusCode == HttpStatusCode.NotModified)
                {
                    return false;
                }

                // Forces a trailing separator so the prefix check below cannot match a sibling
                // folder; for example, "out" becomes "/work/out/", which "/work/outside/x" does
                // not start with.
                var destRoot = Path.GetFullPath(string.IsNullOrEmpty(destPath) ? "." : destPath);
                if (!destRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    destRoot += Path.DirectorySeparatorChar;
                }

                using (var fileStream = File.OpenRead(filePath))
                {
                    using (var zipArchive = new ZipArchive(fileStream))
                    {
                        foreach (var entry in zipArchive.Entries)
                        {
                            // Entries with an empty Name are directory entries and are skipped.
                            if (string.IsNullOrEmpty(entry.Name))
                            {
                                continue;
                            }
                            // Only entry.Name is used, so folder structure inside the archive is
                            // flattened into destRoot; a Name of ".." resolves above destRoot and
                            // is rejected.
                            var entryPath = Path.GetFullPath(Path.Combine(destRoot, entry.Name));
                            if (!entryPath.StartsWith(destRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new IOException("Archive entry " + entry.FullName + " lies outside the destination folder.");
                            }

                            // File.Create replaces any existing file of the same name, so a later
                            // entry with a duplicate Name overwrites an earlier one.
                            using (var fs = File.Create(entryPath))
                            {
                                await entry.Open().CopyToAsync(fs);
                                fs.Flush();
                            }
                        }
                    }
                }

                return true;
            }
            catch (HttpRequestException ex)
            {
                // The original HttpRequestException is kept as the inner exception.
                throw new HttpRequestException("Failed to download file " + requestIdentifier, ex);
            }
        }
    }
}
