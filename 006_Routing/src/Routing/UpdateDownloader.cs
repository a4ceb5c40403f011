/*
 * Downloads a set of package items and installs each one through a two-stage dataflow pipeline.
 * The download method feeds items into a buffer, which hands them to parallel downloads
 * (processDownload) and then to parallel installs (prepareDb); completion flows down the chain, so
 * awaiting the last block waits for every stage. The installer for each item is picked by its
 * format from a dictionary, which the constructor seeds with a zip extractor for "skmap", and each
 * installed result goes to the shared entry processor. A progress tracker counts bytes, downloaded
 * cells and installed cells. DownloadAllAsync creates that tracker, and DownloadCellsAsync reuses
 * the one from the last DownloadAllAsync call, so that call must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Zalvedor.Ucsx.Download;

namespace Routing
{
    class UpdateDownloader
    {
        private readonly StorageClient sourceManager;
        private readonly string parentFolder;
        private readonly IEntryProcessor dataExtractor;
        private readonly int concurrentDownloads;
        private readonly int concurrentInstallations;
        /// <summary>
        /// This cache root under parentFolder is both the download target and the base for each
        /// item's install directory.
        /// </summary>
        private readonly string folder;
        /// <summary>
        /// Each DownloadAllAsync call replaces this tracker, and later DownloadCellsAsync calls
        /// keep reporting into it.
        /// </summary>
        private DownloadProgressTracker progress;
        /// <summary>
        /// The keys are package formats, and registering the same format twice keeps only the later
        /// installer.
        /// </summary>
        private readonly Dictionary<string, IReferenceResolver> installers = new Dictionary<string, IReferenceResolver>();

        /// <summary>
        /// Both stages default to 10 parallel operations. configure runs last, after every field is
        /// set.
        /// </summary>
        public UpdateDownloader(StorageClient sourceManager, IEntryProcessor dataExtractor, string parentFolder,
            int concurrentDownloads = 10, int concurrentInstallations = 10)
        {
            this.concurrentInstallations = concurrentInstallations;
            this.concurrentDownloads = concurrentDownloads;
            this.sourceManager = sourceManager;
            this.dataExtractor = dataExtractor;
            this.parentFolder = parentFolder;
            this.folder = Path.Combine(parentFolder, @"SkyScan\HydroSweepDb");

            configure();
        }

        private void configure()
        {
            RegisterHandler(@"skmap", new ZipPackageExtractor());
        }

        // -------- Methods -----------

        public void RegisterHandler(string format, IReferenceResolver installer)
        {
            // Because this is an indexer assignment, a caller can replace the default "skmap"
            // installer by registering that key again.
            installers[format] = installer;
        }

        /// <summary>
        /// Lazily splits a sequence into lists. Each item's selected value is folded into a running
        /// total with agg, and a batch closes when limit(count, total) is true. current is not
        /// reset after a batch, so limit sees the total from the start of the sequence. For
        /// example, with limit (n, t) =&gt; n == 3, items 1..7 give [1,2,3], [4,5,6], [7].
        /// </summary>
        private IEnumerable<IEnumerable<T>> Batches<T, T1>(IEnumerable<T> enumerable,
            Func<T, T1> selector, Func<T1, T1, T1> agg, Func<int, T1, bool> limit, T1 current = default(T1))
        {
            var result = new List<T>();

            foreach (var item in enumerable)
            {
                result.Add(item);
                current = agg(current, selector(item));

                if (limit(result.Count, current))
                {
                    yield return result;
                    result = new List<T>();
                }
            }

            // This yields the trailing partial batch, so empty input yields no batches at all.
            if (result.Any())
                yield return result;
        }

        public async Task DownloadAllAsync(IEnumerable<PackageItem> updates, CancellationToken token, FileLogger logger, IProgress<DownloadProgress2> progress)
        {
            // This check runs before the tracker is built, so a call that is already cancelled
            // reports nothing.
            token.ThrowIfCancellationRequested();

            var availableCells = updates.ToList();

            // The tracker's constructor reports at once, so the caller gets totals with zero
            // progress before any download starts.
            this.progress = new DownloadProgressTracker(availableCells, progress);

            await download(updates, token, logger, this.progress);
        }

        public async Task DownloadCellsAsync(IEnumerable<PackageItem> updates, CancellationToken token, FileLogger logger)
        {
            token.ThrowIfCancellationRequested();

            // The totals seen here are still those of the list given to the last DownloadAllAsync
            // call.
            await download(updates, token, logger, progress);
        }

        private async Task download(IEnumerable<PackageItem> updates, CancellationToken token, FileLogger logger, DownloadProgressTracker progress)
        {
            var downloadBlock = new BufferBlock<PackageItem>(new DataflowBlockOptions
            {
                CancellationToken = token
            });

            // At most concurrentDownloads downloads run at once, and each resulting
            // IPackageDownload passes on to the install stage.
            var processor = new TransformBlock<PackageItem, IPackageDownload>(cell => processDownload(cell, token, progress),
            new ExecutionDataflowBlockOptions
            {
                MaxDegreeOfParallelism = concurrentDownloads,
                CancellationToken = token
            });

            // At most concurrentInstallations installs run at once, independently of the download
            // limit.
            var completionBlock = new ActionBlock<IPackageDownload>(cell => prepareDb(cell, token, progress),
            new ExecutionDataflowBlockOptions
            {
                MaxDegreeOfParallelism = concurrentInstallations,
                CancellationToken = token
            });

            // With PropagateCompletion, completing or faulting the buffer reaches the processor
            // and then the completion block once queued items drain.
            downloadBlock.LinkTo(processor, new DataflowLinkOptions { PropagateCompletion = true });
            processor.LinkTo(completionBlock, new DataflowLinkOptions { PropagateCompletion = true });

            //send downloads to process
            foreach (var cell in updates)
            {
                // SendAsync returns false when the buffer declines the item, for example after
                // cancellation. The source check then decides whether to stop sending; any other
                // result moves on to the next item.
                if (await downloadBlock.SendAsync(cell, token).ConfigureAwait(false) == false)
                {
                    if (await sourceManager.FetchBlobAsync() == LayerKind.Annotation)
                        break;
                }

                // logger may be null, and each item is logged after its send attempt, whether or
                // not the buffer accepted it.
                logger?.LogItem(cell);
            }

            // The pipeline only finishes after this call. Without it, the await below would wait
            // forever.
            downloadBlock.Complete();
            await completionBlock.Completion;

            // Throw AggregateException if there were any errors
            if (completionBlock.Completion.IsFaulted)
            {
                // A faulted dataflow block exposes an AggregateException that collects the errors
                // raised inside it.
                if (completionBlock.Completion.Exception != null)
                    throw completionBlock.Completion.Exception;
                else
                    throw new InvalidOperationException();
            }
        }

        //process and download
        private async Task<IPackageDownload> processDownload(PackageItem download, CancellationToken token, DownloadProgressTracker processProgress)
        {
            // The item is logged before the transfer, so a failure still leaves a record of what
            // was being fetched.
            GeneralExtensions2.LogMessage("Getting {0}", new object[] { download });

            try
            {
                // Bytes read are reported through the tracker's byteProgress, which adds them to
                // the shared byte count.
                var downloaded = await sourceManager.DownloadToCacheAsync(download, this.folder, token, processProgress.byteProgress).ConfigureAwait(false);

                // A cell is counted only after its download fully finishes.
                processProgress.OnCellDownloaded(download);

                GeneralExtensions2.LogMessage(ResourceStrings.GetString(466538), new object[] { download });

                return downloaded;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed on unchanged, skipping the source check below.
                throw;
            }
            catch (Exception ex)
            {
                // A failed download is only reported as an unreachable source when the source
                // check gives LayerKind.Annotation; any other failure is rethrown unchanged so callers
                // can tell the two apart.
                var test = await sourceManager.FetchBlobAsync();

                if (test == LayerKind.Annotation)
                    throw new DownloadException(download, "Cant get to source", ex);
                else
                    throw;
            }
        }

        //process the db
        private async Task prepareDb(IPackageDownload download, CancellationToken token, DownloadProgressTracker processProgress)
        {
            GeneralExtensions2.LogMessage("Installing {0}", new object[] { download.Download });

            IReferenceResolver installer = null;

            // A missing installer for the format throws, which faults the install block and,
            // through it, the whole pipeline.
            if (!installers.TryGetValue(download.Download.Format, out installer))
                throw new InvalidOperationException(string.Format(ResourceStrings.GetString(466651), download.Download.Format));

            // Each item gets its own directory named by its cache key. Directory.CreateDirectory
            // does not fail if the directory already exists.
            var installedOutput = Path.Combine(folder, download.Download.GetCacheKey());

            var dir = Directory.CreateDirectory(installedOutput);

            // Cancellation is checked before and after the resolve step, so a cancelled run stops
            // between stages instead of processing further.
            token.ThrowIfCancellationRequested();

            var installed = installer.Resolve(download, installedOutput);

            token.ThrowIfCancellationRequested();

            dataExtractor.Process(installed);

            // The installed result is disposed here only when it says so; otherwise it is left
            // alive.
            if (installed.DisposeAfterInstallation)
                installed.Dispose();

            GeneralExtensions2.LogMessage(ResourceStrings.GetString(466706), new object[] { download.Download });

            // This reports immediately, because OnCellInstalled forces a report.
            processProgress.OnCellInstalled(download.Download);

            // The download is discarded only after the cell is processed and counted, and is
            // disposed last, so its resources stay alive for the installer and extractor.
            download.Discard();

            //release any resources created on download
            download.Dispose();
        }

        // class which allows us to track batched progress
        internal class DownloadProgressTracker
        {
            private readonly IProgress<DownloadProgress2> statusProgress;
            private readonly int totalCells;
            private readonly long totalBytes;
            private readonly DateTime startTime;
            private int cellsDownloaded;
            private long bytesDownloaded;
            private int cellsInstalled;
            private int baseCellsInstalled;
            private int updateCellsInstalled;
            private long averageBytes;
            private DateTime lastUpdateTime;
            /// <summary>
            /// The Progress&lt;T&gt; created in configure runs OnBytesRead on the synchronization
            /// context captured at construction, or on the thread pool if there is none.
            /// </summary>
            internal IProgress<TransferProgress> byteProgress;

            public DownloadProgressTracker(IEnumerable<PackageItem> allCells, IProgress<DownloadProgress2> statusProgress)
            {
                var list = allCells.ToList();
                totalCells = list.Count;
                totalBytes = list.SumSize();

                startTime = DateTime.UtcNow;
                // MinValue lets the first throttled report go out immediately.
                lastUpdateTime = DateTime.MinValue;

                this.statusProgress = statusProgress;
                configure();
                Report(true);
            }

            /// <summary>
            /// Gives the average rate since the tracker was created, not the current rate. For
            /// example, 50,000,000 bytes after 20 s gives 2,500,000. If no time has passed it
            /// returns 0 instead of dividing by zero.
            /// </summary>
            private long bytesPerSecond()
            {
                var timespan = (DateTime.UtcNow - startTime);
                var seconds = Math.Max(timespan.TotalSeconds, 0);

                if (seconds == 0)
                    return 0;

                return (long)(bytesDownloaded / seconds);
            }

            private void updateAverageBytes()
            {
                var newSpeed = bytesPerSecond();

                // A zero average counts as unset, so the next reading is taken as it is.
                if (averageBytes == 0)
                {
                    averageBytes = newSpeed;
                }
                else
                {
                    // Exponential smoothing gives each new reading a 5% weight. For example, an
                    // average of 2,000,000 and a new reading of 3,000,000 give 1,900,000 + 150,000
                    // = 2,050,000.
                    averageBytes = (long)((averageBytes * 0.95) + (newSpeed * 0.05));
                }
            }

            #region event handlers

            private void configure()
            {
                byteProgress = new Progress<TransferProgress>(OnBytesRead);
            }

            internal void OnBytesRead(TransferProgress v)
            {
                // Interlocked is used because parallel downloads can update this count at the same
                // time.
                Interlocked.Add(ref bytesDownloaded, v.BytesRead);
                Report();
            }

            internal void OnCellDownloaded(PackageItem download)
            {
                Interlocked.Increment(ref cellsDownloaded);
                Report();
            }

            private void Report(bool always = false)
            {
                if (statusProgress != null)
                {
                    // Reports are throttled to one per second unless forced. The average is
                    // updated only when a report goes out, so smoothing happens per report, not
                    // per byte event.
                    if (always || (DateTime.UtcNow - lastUpdateTime).TotalSeconds > 1)
                    {
                        lastUpdateTime = DateTime.UtcNow;

                        updateAverageBytes();

                        DownloadProgress2 progress = new DownloadProgress2()
                        {
                            TotalCells = totalCells,
                            TotalBytes = totalBytes,
                            CellsDownloaded = cellsDownloaded,
                            BytesDownloaded = bytesDownloaded,
                            CellsInstalled = cellsInstalled,
                            BaseCellsInstalled = baseCellsInstalled,
                            UpdateCellsInstalled = updateCellsInstalled,
                            BytesDownloadedPerSecond = averageBytes
                        };

                        statusProgress.Report(progress);
                    }
                }
            }

            internal void OnCellInstalled(PackageItem download)
            {
                Interlocked.Increment(ref cellsInstalled);

                // Every installed cell is counted as either base or update, so those two counts
                // add up to cellsInstalled.
                if (download.Version.IsBase)
                {
                    Interlocked.Increment(ref baseCellsInstalled);
                }
                else
                {
                    Interlocked.Increment(ref updateCellsInstalled);
                }

                Report(true);
            }

            #endregion
        }
    }
}
