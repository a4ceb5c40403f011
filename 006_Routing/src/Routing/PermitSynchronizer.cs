/*
 * Keeps a vessel's stored permits in line with a permit list that comes either from blob storage
 * or from a zip archive. On the storage path, SyncVesselAsync asks for the list changed since the
 * stored list's last update. ExtractPermitsAsync then fetches each new or newer permit through
 * DownloadPermitAsync, which resumes partial files using a side checksum file that holds the
 * expected MD5 and length. Verified reports go to the store through AddPermit, and their local
 * files are deleted. Permits missing from the new list are deleted from the store, and the list
 * itself is saved last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    internal class PermitSynchronizer
    {
        /// <summary>
        /// May be null when the instance comes from CreateDefault. Only the storage path uses it,
        /// so ImportZipAsync still works without it.
        /// </summary>
        private readonly StorageClient storageClient;

        public PermitSynchronizer(StorageClient storageClient)
        {
            this.storageClient = storageClient;
        }

        /// <summary>
        /// Returns true only when some permit was added or removed. In that case the downloaded
        /// list replaces the stored one, once every needed permit has arrived.
        /// </summary>
        public async Task<bool> SyncVesselAsync(PermitStore store, Guid vesselId)
        {
            if (storageClient == null)
            {
                // Only SyncVesselAsync needs a storage client, so this check happens here rather
                // than in the constructor.
                throw new InvalidOperationException(ResourceStrings.GetString(467096));
            }

            PermitDocument current = store.LoadPermitList(vesselId);
            // This is null when no list is stored yet, so the endpoint asks for the full list
            // instead of changes since a date.
            DateTime? lastUpdate = current?.LastUpdate;
            using (ITransferSession session = await storageClient.Loader.LoadAsync(BlobRequests.GetBlobEndpoint(vesselId, lastUpdate, store.AllVesselPermits), CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false))
            {
                session.Cancel();
                // Either status means the server has no newer list for this vessel, so nothing is
                // parsed and no permit is touched.
                if (session.StatusCode == HttpStatusCode.NotModified || session.StatusCode == HttpStatusCode.NoContent)
                {
                    return false;
                }

                await session.FetchAsync(CancellationToken.None, new Progress<TransferProgress>()).ConfigureAwait(continueOnCapturedContext: false);
                Stream entryStream = await session.OpenWriteAsync();
                return await ExtractPermitsAsync(store, vesselId, entryStream).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        private bool IsChecksumMatch(FileInfo file, PermitChecksum checksum)
        {
            // Plain string equality, so the stored value must use exactly the casing and format
            // that ComputeMd5 produces.
            return ComputeMd5(file) == checksum.Md5;
        }

        private async Task<bool> DownloadPermitAsync(PermitStore store, Guid vesselId, Permit2 permit)
        {
            string folder = Path.Combine(store.RootPath, ResourceStrings.GetString(67085), vesselId.ToString());
            Directory.CreateDirectory(folder);
            long offset = 0L;
            string permitPath = Path.Combine(folder, permit.UserPermit);
            // A UserPermit such as "..\other" would resolve outside the vessel folder. That permit
            // is rejected and reported as not arrived.
            if (!IsInsideFolder(folder, permitPath))
            {
                return false;
            }

            string checksumPath = Path.ChangeExtension(permitPath, ResourceStrings.GetString(464771));
            FileInfo permitFile = new FileInfo(permitPath);
            FileInfo checksumFile = new FileInfo(checksumPath);
            PermitChecksum checksum = null;
            // Without a checksum file a partial permit cannot be checked, so it is discarded and
            // the download restarts from zero.
            if (!checksumFile.Exists)
            {
                if (permitFile.Exists)
                {
                    permitFile.Delete();
                }
            }
            else if (permitFile.Exists)
            {
                // By default the existing bytes are kept and the download resumes after them.
                offset = permitFile.Length;
                checksum = ReadChecksum(checksumPath);
                if (checksum != null)
                {
                    if (IsChecksumMatch(permitFile, checksum))
                    {
                        ImportReport(store, vesselId, permit, permitPath, checksumPath);
                        return true;
                    }

                    // Example with stored length 1000: a 400-byte file resumes at 400, while a
                    // 1200-byte file cannot be a prefix, so both files are deleted and offset
                    // returns to 0.
                    if (checksum.Length > 0 && offset > checksum.Length)
                    {
                        permitFile.Delete();
                        checksumFile.Delete();
                        offset = 0L;
                    }

                    // A file at full length whose hash did not match is corrupt, so it is deleted
                    // and downloaded again. If ReadChecksum returned null, none of this runs and
                    // the file length stays as the offset.
                    if (offset == checksum.Length)
                    {
                        permitFile.Delete();
                        checksumFile.Delete();
                        offset = 0L;
                    }
                }
            }

            using (ITransferSession metadata = await storageClient.Loader.LoadAsync(BlobRequests.GetMetadata(vesselId, permit.UserPermit), CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false))
            {
                metadata.Cancel();
                if (metadata.StatusCode == HttpStatusCode.NotModified)
                {
                    return false;
                }

                // When the blob has no Content-MD5 header, the ETag is stored in its place. The
                // final match then only succeeds if that value equals the file's hex MD5.
                string md5 = metadata.ContentMd5;
                if (string.IsNullOrEmpty(md5))
                {
                    md5 = metadata.ETag;
                }

                // A stored hash that differs from the server's means the remote blob changed, so
                // the partial bytes belong to old content and the download starts over.
                if (checksum != null && checksum.Md5 != md5)
                {
                    File.Delete(permitPath);
                    offset = 0L;
                }

                // The file is rewritten on each run in the format ReadChecksum expects: the hash
                // on the first line and the length on the second, with 0 when the length header is
                // absent.
                File.WriteAllLines(checksumPath, new string[2]
                {
                    md5,
                    metadata.ContentLength.GetValueOrDefault(0L).ToString()
                }, Encoding.ASCII);
            }

            // Re-read so that the final comparison uses the hash just written, not the one loaded
            // before the metadata request.
            checksum = ReadChecksum(checksumPath);
            using (ITransferSession download = await storageClient.Loader.LoadAsync(BlobRequests.GetRange(vesselId, permit.UserPermit, offset), CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false))
            {
                download.Cancel();
                if (download.StatusCode == HttpStatusCode.NotModified)
                {
                    return false;
                }

                Directory.CreateDirectory(folder);
                Directory.CreateDirectory(permitFile.DirectoryName);
                // UploadAsync writes from the end of the file, so the remaining bytes follow the
                // partial ones; a full body (the server ignored the range) replaces them.
                using (FileStream fileStream = (download.StatusCode == HttpStatusCode.PartialContent) ? File.OpenWrite(permitPath) : File.Create(permitPath))
                {
                    await download.UploadAsync(fileStream, CancellationToken.None, new Progress<TransferProgress>()).ConfigureAwait(continueOnCapturedContext: false);
                }

                // Only a file whose hash matches counts as arrived. Otherwise the partial file and
                // checksum stay on disk for the next run to resume.
                if (IsChecksumMatch(permitFile, checksum))
                {
                    ImportReport(store, vesselId, permit, permitPath, checksumPath);
                    return true;
                }

                return false;
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // The trailing separator stops a sibling folder from matching. For example, "…\id2\a"
            // does not start with "…\id\". The comparison ignores case.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deleting both files after AddPermit means a later run finds neither and does not treat
        /// them as a partial download.
        /// </summary>
        private PermitDocument ImportReport(PermitStore store, Guid vesselId, Permit2 permit, string reportPath, string checksumPath)
        {
            PermitReport report = PermitReport.FromFile(reportPath);
            PermitDocument result = store.AddPermit(vesselId, permit, report);
            File.Delete(reportPath);
            File.Delete(checksumPath);
            return result;
        }

        private string ComputeMd5(FileInfo file)
        {
            string result = "";
            using (FileStream inputStream = file.OpenRead())
            {
                // BitConverter.ToString gives uppercase hex pairs. The resource string is removed
                // from that text before it is returned.
                result = BitConverter.ToString(MD5.Create().ComputeHash(inputStream)).Replace(ResourceStrings.GetString(3107), "");
            }

            return result;
        }

        private PermitChecksum ReadChecksum(string path)
        {
            // Any file that does not have exactly two lines yields null. A non-numeric second line
            // makes Convert.ToInt64 throw.
            string[] array = File.ReadAllLines(path);
            if (array.Length != 2)
            {
                return null;
            }

            return new PermitChecksum
            {
                Md5 = array[0],
                Length = Convert.ToInt64(array[1])
            };
        }

        /// <summary>
        /// A permit is downloaded only when it is unknown or its UpdateDate is newer. Equal dates
        /// are skipped. The incoming list is saved only if something changed and every needed
        /// permit arrived, so a list is never recorded for permits that failed to arrive.
        /// </summary>
        private async Task<bool> ExtractPermitsAsync(PermitStore store, Guid vesselId, Stream entryStream)
        {
            PermitDocument incoming = PermitDocument.Load(entryStream);
            PermitDocument existing = store.LoadPermitList(vesselId);
            if (existing == null)
            {
                existing = new PermitDocument();
            }

            bool changed = false;
            bool missing = false;
            foreach (Permit2 permit in incoming.Permits)
            {
                // Incoming and stored permits are matched by case-sensitive UserPermit equality.
                // Removal, by contrast, compares names ignoring case.
                Permit2 known = existing.Permits.FirstOrDefault((Permit2 x) => x.UserPermit.Equals(permit.UserPermit));
                if (known != null && !(known.UpdateDate < permit.UpdateDate))
                {
                    continue;
                }

                // Downloads run one after another, and a single failure sets missing for the whole
                // list.
                bool arrived = await DownloadPermitAsync(store, vesselId, permit);
                changed |= arrived;
                missing |= !arrived;
            }

            // A removal counts as a change even when a download failed. In that case the list is
            // still not saved.
            changed |= await RemoveDroppedPermitsAsync(store, vesselId, incoming, existing);
            if (changed && !missing)
            {
                store.SavePermitList(vesselId, incoming);
            }

            return changed;
        }

        /// <summary>
        /// Deletes every stored permit whose UserPermit, ignoring case, is absent from the incoming
        /// list. It returns true if at least one was deleted and false when there is no stored
        /// list.
        /// </summary>
        private static async Task<bool> RemoveDroppedPermitsAsync(PermitStore store, Guid vesselId, PermitDocument incomingVessel, PermitDocument existingVessel)
        {
            if (existingVessel == null)
            {
                return false;
            }

            IEnumerable<Permit2> dropped = EnumerableExtensions.ExceptUsing<Permit2>(existingVessel.Permits, incomingVessel.Permits, (Permit2 x, Permit2 y) => x.UserPermit.Equals(y.UserPermit, StringComparison.InvariantCultureIgnoreCase));
            bool result = false;
            foreach (Permit2 permit in dropped)
            {
                await store.DeletePermitAsync(vesselId, permit.UserPermit);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Builds an instance without a storage client, which suits zip imports. Calling
        /// SyncVesselAsync on it throws InvalidOperationException.
        /// </summary>
        public static PermitSynchronizer CreateDefault()
        {
            return new PermitSynchronizer(null);
        }

        /// <summary>
        /// Works like the storage path but reads each report straight from the archive entry named
        /// after its permit. There is no missing flag, so the list is saved whenever any permit was
        /// added or removed.
        /// </summary>
        public async Task<bool> ImportZipAsync(PermitStore store, string zipPath, Guid vesselId)
        {
            // May be null. Both IsNewerPermit and RemoveDroppedPermitsAsync accept a null list and
            // treat every permit as new and none as dropped.
            PermitDocument existing = store.LoadPermitList(vesselId);
            bool changed = false;
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                ZipArchiveEntry listEntry = ZipArchiveExtensions2.FindEntry(archive, ResourceStrings.GetString(374748));
                using (Stream listStream = listEntry.Open())
                {
                    PermitDocument incoming = PermitDocument.Load(listStream);
                    foreach (Permit2 permit in incoming.Permits)
                    {
                        if (!IsNewerPermit(existing, permit))
                        {
                            continue;
                        }

                        using (Stream reportStream = ZipArchiveExtensions2.FindEntry(archive, permit.UserPermit + ResourceStrings.GetString(39047)).Open())
                        {
                            PermitReport report = PermitReport.FromStream(reportStream);
                            store.AddPermit(vesselId, permit, report);
                            changed = true;
                        }
                    }

                    changed |= await RemoveDroppedPermitsAsync(store, vesselId, incoming, existing);
                    if (changed)
                    {
                        store.SavePermitList(vesselId, incoming);
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Applies the same rule as the storage path: a permit is new when it is unknown or its
        /// UpdateDate is strictly later. Equal dates are skipped, and names are compared with
        /// case-sensitive ==.
        /// </summary>
        private bool IsNewerPermit(PermitDocument existing, Permit2 permit)
        {
            if (existing == null)
            {
                return true;
            }

            Permit2 known = existing.Permits.Where((Permit2 x) => x.UserPermit == permit.UserPermit).FirstOrDefault();
            if (known == null)
            {
                return true;
            }

            return known.UpdateDate < permit.UpdateDate;
        }

        /// <summary>
        /// Holds the two lines of a checksum file: the expected hash and the full byte length of
        /// the blob.
        /// </summary>
        private class PermitChecksum
        {
            private string md5;

            private long length;

            public string Md5
            {
                get
                {
                    return md5;
                }
                set
                {
                    md5 = value;
                }
            }

            public long Length
            {
                get
                {
                    return length;
                }
                set
                {
                    length = value;
                }
            }
        }
    }
}
