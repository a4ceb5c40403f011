/*
 * Provides asynchronous access to a remote blob store through an IAsyncLoader that turns requests
 * built by BlobRequests into ITransferSession responses. Simple queries map status codes or
 * headers to results. Existence and metadata checks are handed to helper objects built around this
 * client. Downloads either stream one record into memory, unpack a batch from a zip archive, or
 * resume into a local cache file and then check it against the server's MD5 or ETag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Threading;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
namespace Routing
{
	class StorageClient
	{
		/// <summary>
		/// Every request in this class goes through this loader, which is set once at construction.
		/// </summary>
		IAsyncLoader loader;

		/// <summary>
		/// The public constructor wraps the address and text source in an HttpApiClient; the
		/// internal one accepts any loader.
		/// </summary>
		public StorageClient(string address, TextSource textSource)
		:
		this(new HttpApiClient(address, textSource))
		{
		}

		internal StorageClient(IAsyncLoader loader)
		{
			this.loader = loader;
		}

		internal IAsyncLoader Loader
		{
			get { return loader; }
		}

		/// <summary>
		/// Set from the settings when the plug-in starts.
		/// </summary>
		internal static int LogLevel { get; set; }

		/// <summary>
		/// Forwards to a static on BlobRequests, so the setting applies to every StorageClient at
		/// once.
		/// </summary>
		public static bool DisableBlobCDN
		{
			get { return BlobRequests.DisableBlobCDN; }
			set { BlobRequests.DisableBlobCDN = value; }
		}

		public async Task<LayerKind> FetchBlobAsync()
		{
			using (ITransferSession response = await Loader.LoadAsync(BlobRequests.CreateDefaultRequest (), CancellationToken.None))
			{
				// 204 NoContent maps to Base, 504 GatewayTimeout maps to Annotation, and any other
				// status, including errors, maps to Overlay.
				switch (response.StatusCode)
				{
					case System.Net.HttpStatusCode.NoContent:
					{
						return LayerKind.Base;
					}
					case System.Net.HttpStatusCode.GatewayTimeout:
					{
						return LayerKind.Annotation;
					}
					default:
					{
						return LayerKind.Overlay;
					}
				}
			}
		}

		public async Task<List<IPackageInfo2>> ListBlobsAsync()
		{
			using (ITransferSession response = await Loader.LoadAsync(BlobRequests.GetAll (), CancellationToken.None))
			{
				response.Cancel ();	
				Stream stream = await response.OpenWriteAsync ();
				// Each matching XML element becomes one package info, in document order.
				return XDocument.Load (stream).Descendants (ResourceStrings.GetString (39363))
					.Select<XElement, IPackageInfo2> (IdentifiedProvider.FromXml)
					.ToList ();
			}
		}

		/// <summary>
		/// This method and the next two checks each build a fresh helper around this client, so no
		/// helper state carries over between calls.
		/// </summary>
		public async Task<bool> CheckExistsAsync(Guid id, DocumentStore context)
		{
			PackageReader reader =  new PackageReader(this);

			return await reader.TrySaveAsync(context, id);
		}

		public async Task<DateTime> GetLastModifiedAsync(Guid id)
		{
			return await GetLastModifiedSinceAsync(id, null);
		}

		public async Task<DateTime> GetLastModifiedSinceAsync(Guid id, DateTime? since)
		{
			using (ITransferSession response = await Loader.LoadAsync(BlobRequests.GetBlobIfModifiedSecure (id, since), CancellationToken.None))
			{
				response.Cancel ();
				// On NotModified the caller's own timestamp comes back unchanged.
				if (response.StatusCode == HttpStatusCode.NotModified)
				{
					return since.Value;
				}

				if (since.HasValue)
				{
					// Returns the later of the two times. For example, since 10:00 and server
					// 09:00 gives 10:00.
					return response.LastModified.Value > since.Value ? response.LastModified.Value : since.Value;
				}

				return response.LastModified.Value;
			}
		}

		public async Task<bool> CheckMetadataAsync(Guid id, PermitStore request)
		{
			PermitSynchronizer synchronizer = new PermitSynchronizer(this);
			return await synchronizer.SyncVesselAsync(request, id);
		}

		public async Task<bool> ContainerHasAsync(VersionedFileStore container, string fileName)
		{
			RemoteFetcher fetcher = new RemoteFetcher(this);
			return await fetcher.FetchPageAsync(container, fileName);
		}

		/// <param name="descriptor">Operation<see cref="PackageItem"></see> to fetch</param>
		/// <param name="cancellationToken">Allows cancelling of HTTP request</param>
		/// <param name="progress">Amount of bytes read</param>
		internal async Task<StreamPackageSource> DownloadFileAsync(PackageItem descriptor, CancellationToken cancellationToken, IProgress<TransferProgress> progress)
		{
			// Logs a start message, and after the body has been fetched in full an end message,
			// each with the descriptor and UTC time.
			GeneralExtensions2.LogMessage (ResourceStrings.GetString (466737), new object[] { descriptor, DateTime.UtcNow });

			cancellationToken.ThrowIfCancellationRequested ();

			using (ITransferSession response = await Loader.LoadAsync (BlobRequests.CreateRecordRequest (descriptor, null), cancellationToken).ConfigureAwait (false))
			{
				response.Cancel ();

				// The whole body is read here, reporting progress, before the stream is handed
				// out, so a cancel during transfer throws instead of returning a partial source.
				await response.FetchAsync (cancellationToken, progress).ConfigureAwait (false);
				cancellationToken.ThrowIfCancellationRequested ();

				GeneralExtensions2.LogMessage (ResourceStrings.GetString (466796), new object[] { descriptor, DateTime.UtcNow });
				return new StreamPackageSource (descriptor, await response.OpenReadAsync ());
			}
		}

		/// <param name="descriptor">Operation<see cref="PackageItem"></see> to fetch</param>
		/// <param name="cacheDirectory">Directory holding the local cache</param>
		/// <param name="cancellationToken">Allows cancelling of HTTP request</param>
		/// <param name="progress">Amount of bytes read</param>
		internal async Task<FilePackageSource> DownloadToCacheAsync(PackageItem descriptor, string cacheDirectory, CancellationToken cancellationToken, IProgress<TransferProgress> progress)
		{
			GeneralExtensions2.LogMessage (ResourceStrings.GetString (466737), new object[] { descriptor, DateTime.UtcNow });
			
			cancellationToken.ThrowIfCancellationRequested ();

			// Checked against path traversal before any file is touched.
			string filePath = GetCacheFilePath (cacheDirectory, descriptor.FileName);

			string hashFile;
			// A body-only request is used here just to read the expected hash from its headers.
			// Content-MD5 is preferred, and the ETag is the fallback.
			using (ITransferSession response = await Loader.LoadAsync(BlobRequests.CreateRecordBody (descriptor), cancellationToken).ConfigureAwait(false))
			{
				response.Cancel ();

				hashFile = response.ContentMd5;
				if(string.IsNullOrEmpty(hashFile))
					hashFile = response.ETag;
			}

			// existingSize is how many bytes are already cached, and the next request resumes from
			// it.
			long existingSize = 0;
			if(File.Exists(filePath)) // Found what we have now
			{
				FileInfo currentCache = new FileInfo (filePath);
				if (currentCache.Exists) {

					long length = currentCache.Length;
					existingSize = length;
				}

				if (existingSize > descriptor.StreamSize) // More bytes than server? Something is wrong with local cache
				{
					currentCache.Delete ();
					existingSize = 0;
				}
			}

			ITransferSession response2;
			// A cache of exactly the expected size is reused without a request, and progress
			// reports it as complete. For a 1000-byte item with 400 bytes cached, a request
			// starting at 400 follows instead.
			if (existingSize == descriptor.StreamSize) {
				
				if (progress != null) {
					progress.Report (new TransferProgress (existingSize, existingSize, existingSize));
				}
			} else {
				response2 = await Loader.LoadAsync (BlobRequests.CreateRecordRequest (descriptor, existingSize), cancellationToken).ConfigureAwait (false);
				using (response2)
				{
					response2.Cancel ();

					cancellationToken.ThrowIfCancellationRequested ();

					if (existingSize < descriptor.StreamSize) {
						Directory.CreateDirectory (cacheDirectory);

						// File.OpenWrite does not truncate and UploadAsync writes from the end, so the
						// requested tail follows the bytes already held; a full body (the server
						// ignored the range) replaces them.
						using (FileStream blobCacheFile = (response2.StatusCode == HttpStatusCode.PartialContent) ? File.OpenWrite (filePath) : File.Create (filePath)) {
							await response2.UploadAsync (blobCacheFile, cancellationToken, progress).ConfigureAwait (false);
						}
					}
				}
			}
		
			// Md5 is computed from the file on disk, whether it was downloaded or reused.
			FilePackageSource result = new FilePackageSource (descriptor, filePath);
			string calculatedHashFile = result.Md5;
			// If the server sent neither header, the file is returned unchecked and the completion
			// message is not logged.
			if (!string.IsNullOrEmpty (hashFile)) {
				// For a mismatch, Discard runs on the file before the exception is thrown, so the
				// failing file is not simply returned as a cached copy.
				if (calculatedHashFile != hashFile) {
					result.Discard();
					throw new Exception (string.Format (ResourceStrings.GetString (466857), filePath, hashFile, calculatedHashFile));
				}
				GeneralExtensions2.LogMessage (ResourceStrings.GetString (466796), new object[] { descriptor, DateTime.UtcNow });
			}
			return result;
		}

		private static string GetCacheFilePath(string cacheDirectory, string fileName)
		{
			string baseDirectory = Path.GetFullPath (string.IsNullOrEmpty (cacheDirectory) ? "." : cacheDirectory);
			// The root gets a trailing separator so a sibling such as "cache2" cannot pass the
			// prefix test for "cache".
			string root = baseDirectory.TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// A name like "../x" resolves above the base directory and is rejected.
			string fullPath = Path.GetFullPath (Path.Combine (baseDirectory, fileName));
			if (!fullPath.StartsWith (root, StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException ("File name resolves outside the cache directory: " + fileName, "fileName");
			// Returns the combined path, not the resolved full one. An empty cacheDirectory yields
			// the bare file name, relative to the current directory, which is the same "." used
			// for validation.
			return Path.Combine (cacheDirectory, fileName);
		}

		/// <summary>
		/// Download a bunch of files simultaneously
		/// </summary>
		/// <param name="descriptors">Operations <see cref="PackageItem"></see> to fetch</param>
		/// <param name="cancellationToken">Allows cancelling of HTTP request</param>
		/// <param name="onDownloaded">Action to be called when something ends downloading. Allows UI/Cache update.</param>
		/// <param name="progress">Amount of total bytes downloaded</param>
		internal async Task DownloadManyAsync(IEnumerable<PackageItem> descriptors, CancellationToken cancellationToken, Action<StreamPackageSource> onDownloaded, IProgress<TransferProgress> progress)
		{
			// descriptors is enumerated several times (for logging, the batch request and
			// pairing), so it should yield the same items in the same order each time.
			GeneralExtensions2.LogMessage (ResourceStrings.GetString (466964), new object[] { string.Join (ResourceStrings.GetString (5823), descriptors), DateTime.UtcNow });
			
			cancellationToken.ThrowIfCancellationRequested ();
			// All descriptors go in one request, and the reply is read as a single zip archive.
			using (ITransferSession response = await Loader.LoadAsync (BlobRequests.BuildBatchRequest (descriptors), cancellationToken).ConfigureAwait (false))
			{
				response.Cancel ();
				
				await response.FetchAsync (cancellationToken, progress).ConfigureAwait (false);
				cancellationToken.ThrowIfCancellationRequested ();
				
				using (ZipArchive zip = new ZipArchive (await response.OpenReadAsync ()))
				{
					// Entries are paired with descriptors by position. If the counts differ, the
					// extra items on the longer side are silently skipped.
					foreach (var reply in descriptors.Zip (zip.Entries, Tuple.Create))
					{
						// Each entry is copied into memory so its data outlives the archive, which
						// is disposed when this method finishes. The stream is not disposed here;
						// it goes to the callback inside the source.
						var immutableOutput = new MemoryStream ();
						using (var input = reply.Item2.Open ())
						{
							await input.CopyToAsync (immutableOutput).ConfigureAwait (false);
						}

						// Rewinds the stream so readers of the source start at the first byte.
						immutableOutput.Position = 0;
						var dbr = new StreamPackageSource (reply.Item1, immutableOutput);
						// Called once per entry, as that entry finishes unpacking, not after the
						// whole batch.
						onDownloaded (dbr);
					}
				}
			}
		}
	}
}
