/*
 * Downloads a batch of publications one at a time, moves each into the publications folder and
 * marks it downloaded in a status store, reporting progress in megabytes. The constructor loads
 * the status store and the catalogue index. The index supplies each item's file name and size, and
 * the status store is saved once at the end of the batch, whether it succeeded, failed or was
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    internal class PublicationDownloader
    {
        private ContentPaths contentPaths;
        private FileStore fileStore;
        private PublicationIndex publicationIndex;

        public PublicationDownloader(ContentPaths paths)
        {
            contentPaths = paths;
            fileStore = new FileStore(paths.StatusFile);
            fileStore.Load();
            fileStore.SetStatusMessage(ResourceStrings.GetString(64086));
            publicationIndex = new PublicationIndex(contentPaths.CatalogueFile);
        }
        public async Task DownloadPublicationsAsync(IEnumerable<PublicationItem> items, TextResult session, Uri sourceUri, IProgress<UpdateProgress> progress, CancellationToken cancellationToken)
        {
            int totalSize;
            // The maximum is the sum of each item's catalogue size in whole megabytes, so the
            // items are enumerated here and again in the loop.
            totalSize = items.Sum(item => GetItemSizeMB(item));
            UpdateProgress progressState = new UpdateProgress
            {
                ActivityDescription = ResourceStrings.GetString(463623),
                CurrentProgress = 0,
                MaximumProgress = totalSize,
                ProgressMarquee = false,
                ActualUpdate = true
            };
            try
            {
                progress.Report(progressState);
                fileStore.SetStatusMessage(ResourceStrings.GetString(463646));
                foreach (PublicationItem item in items)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    PublicationEntry entry = publicationIndex.GetEntryByCatalogNumber(item.Number);
                    progressState.ActivityDescription = ResourceStrings.GetString(463723) + entry.PublicationFileName;
                    progress.Report(progressState);
                    int startProgress = progressState.CurrentProgress;
                    int baseProgress = startProgress;
                    Progress<TransferProgress2> byteProgress = new Progress<TransferProgress2>(delegate (TransferProgress2 transfer)
                    {
                        // A zero running total starts a new base from the current progress. Later
                        // reports add the running total in megabytes to that base.
                        if (transfer.TotalBytesRead == 0L)
                        {
                            baseProgress = progressState.CurrentProgress + (int)(transfer.BytesRead / (1024L * 1024L));
                        }
                        // With a base of 10 and 3.5 MB read so far, progress shows 13.
                        int megabytesRead = (int)(transfer.TotalBytesRead / (1024L * 1024L));
                        progressState.CurrentProgress = baseProgress + megabytesRead;
                        progress.Report(progressState);
                    });
                    await UpdateClient.DownloadFileWithProgressAsync(entry.PublicationFileName, session, contentPaths.DownloadFolder, sourceUri, cancellationToken, byteProgress);
                    string path = Path.Combine(contentPaths.DownloadFolder, entry.PublicationFileName);
                    MoveToLibrary(path);
                    // The status is recorded against the file's path in the publications folder,
                    // where MoveToLibrary has just put it.
                    fileStore.SetFileStatus(Path.Combine(contentPaths.PublicationsPath, entry.PublicationFileName), FileStore.ProgressStatus.Downloaded);
                    item.CanDownload = false;
                    // Resetting to the item's start plus its catalogue size discards the megabytes
                    // the callback reported, so rounding differences cannot build up across items.
                    progressState.CurrentProgress = startProgress + GetItemSizeMB(item);
                    progress.Report(progressState);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including cancellation, is logged and rethrown, and items already
                // finished keep their Downloaded status.
                fileStore.LogError(ex);
                throw;
            }
            finally
            {
                // The final report fills the bar and clears ActualUpdate to signal the end.
                fileStore.Save();
                progressState.ActivityDescription = string.Empty;
                progressState.CurrentProgress = progressState.MaximumProgress;
                progressState.ActualUpdate = false;
                progress.Report(progressState);
            }
        }

        private int GetItemSizeMB(PublicationItem item)
        {
            // Integer division truncates, so 2560 KB gives 2 MB and anything under 1024 KB gives
            // 0.
            return publicationIndex.GetEntryByCatalogNumber(item.Number).ProductDownloadSizeKB / 1024;
        }

        private void MoveToLibrary(string sourcePath)
        {
            string text = Path.Combine(contentPaths.PublicationsPath, Path.GetFileName(sourcePath));
            // The destination directory is created first so File.Copy cannot fail on a missing
            // folder, and copying with overwrite replaces any earlier copy before the download is
            // deleted.
            Directory.CreateDirectory(Path.GetDirectoryName(text));
            File.Copy(sourcePath, text, true);
            File.Delete(sourcePath);
        }
    }
}
