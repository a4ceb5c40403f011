/*
 * Keeps one catalogue entry's chart data in step with a provider identified by a Guid, and reports
 * progress through the entry's Busy, UpdateConfidence and ToolTip values. Work arrives by three
 * paths: an online check through the license manager's client, files dropped onto the entry, and a
 * scan of a folder. The two file paths keep only names whose embedded id equals Provider before
 * reading them into the shared document store. Every path that sets Busy clears it again in a
 * finally block and reapplies the catalogue from the store.
 */
namespace Routing {
    internal class ChartSyncItem : IAsyncItem {
        private CatalogueEntryBase associatedVM;
        private LicenseManager knowledge;
        /// <summary>
        /// Compared with ids parsed from file names and passed to the client and the stale-file
        /// cleanup.
        /// </summary>
        private System.Guid provider;
        private EventDispatcher eventDispatcher;
        public ChartSyncItem(CatalogueEntryBase entry, LicenseManager licenseManager, System.Guid providerId, EventDispatcher dispatcher) {
            AssociatedVM = entry;
            Knowledge = licenseManager;
            Provider = providerId;
            eventDispatcher = dispatcher;
        }
        public CatalogueEntryBase AssociatedVM {
            get {
                return associatedVM;
            }
            private set {
                associatedVM = value;
            }
        }
        private LicenseManager Knowledge {
            get {
                return knowledge;
            }
            set {
                knowledge = value;
            }
        }
        internal System.Guid Provider {
            get {
                return provider;
            }
            set {
                provider = value;
            }
        }
        /// <summary>
        /// Read straight from the entry, so the values the methods below assign to AssociatedVM are
        /// what callers see here.
        /// </summary>
        public OBBEBEX.Enums.UpdateConfidence UpdateConfidence {
            get {
                return AssociatedVM.UpdateConfidence;
            }
        }
        public string Name {
            get {
                return ResourceStrings.GetString(45182);
            }
        }
        public string ErrorDisplayTarget {
            get {
                return ErrorReport.DisplayTarget;
            }
        }
        public bool Busy {
            get {
                return AssociatedVM.Busy;
            }
        }
        /// <summary>
        /// An unactivated licence only marks the entry as errored; it returns before Busy is set or
        /// the client is contacted.
        /// </summary>
        public async System.Threading.Tasks.Task CheckOnlineAsync() {
            try {
                if (!Knowledge.CurrentLicence.IsActivated) {
                    AssociatedVM.SetErrorState();
                    return;
                }
                AssociatedVM.Busy = true;
                DocumentStore store = Knowledge.ChartReconciliation.Store;
                // The stale file is removed and completion is announced only when the client
                // reports that the provider exists; the catalogue is applied in either case.
                if (await Knowledge.UcsClient.CheckExistsAsync(Provider, store)) {
                    RemoveStaleFile(Provider);
                    Knowledge.NotifyCompletedIfMatch(Provider);
                }
                AssociatedVM.ApplyCatalogue(store);
                AssociatedVM.UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.UpToDate;
                // The tooltip records the local time of this successful check, formatted with a
                // pattern taken from the resources.
                AssociatedVM.ToolTip = ResourceStrings.GetString(459099) + System.DateTime.Now.ToString(ResourceStrings.GetString(28834));
                VersionedFileStore fileStore = Knowledge.ChartReconciliation.OpenChartFile(Provider);
                // Any exception thrown by these two queries lands in the catch below and turns the
                // UpToDate set above into Error.
                await Knowledge.UcsClient.ContainerHasAsync(fileStore, ResourceStrings.GetString(58026));
                await Knowledge.UcsClient.ContainerHasAsync(fileStore, ResourceStrings.GetString(58047));
            } catch (System.Exception e) {
                // The exception is logged and swallowed, so callers always see the task complete
                // normally.
                CrashLogger.WriteToFile(ResourceStrings.GetString(459217), e);
                AssociatedVM.UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
            } finally {
                AssociatedVM.Busy = false;
            }
        }
        /// <summary>
        /// Deletes the first file only when the second file also exists in the same data subfolder;
        /// if only the first exists, it is kept.
        /// </summary>
        private void RemoveStaleFile(System.Guid providerId) {
            string stalePath = System.IO.Path.Combine(Knowledge.DataFolder, ResourceStrings.GetString(37856), providerId.ToString() + ResourceStrings.GetString(45213));
            string supersedingPath = System.IO.Path.Combine(Knowledge.DataFolder, ResourceStrings.GetString(37856), providerId.ToString() + ResourceStrings.GetString(45222));
            if (System.IO.File.Exists(stalePath)) {
                if (System.IO.File.Exists(supersedingPath)) {
                    System.IO.File.Delete(stalePath);
                }
            }
        }
        private bool MatchesProvider(string fileName) {
            // Names with no parsable id return false rather than throwing, so unrelated files are
            // skipped.
            System.Nullable<System.Guid> id = PackageReader.GetIdFromFileName(fileName);
            if (id.HasValue) {
                return id.Value == Provider;
            }
            return false;
        }
        public void HandleDroppedFiles(string[] files) {
            // The query is lazy, so Any and the foreach below each run MatchesProvider again over
            // the files.
            System.Collections.Generic.IEnumerable<string> matching = System.Linq.Enumerable.Where<string>(files, f => MatchesProvider(f));
            if (!System.Linq.Enumerable.Any<string>(matching)) {
                return;
            }
            DocumentStore store = Knowledge.ChartReconciliation.Store;
            PathResolver pathResolver = new PathResolver(Knowledge.Senc);
            // The log goes to the folder that PathResolver derives from the session settings; it
            // is flushed in finally, so it is written even on failure.
            SessionLogger logger = new SessionLogger(pathResolver.LogFolder, ResourceStrings.GetString(45247));
            logger.Log(ResourceStrings.GetString(45278));
            bool failed = false;
            try {
                AssociatedVM.Busy = true;
                PackageReader reader = new PackageReader();
                using (new BusyCursor()) {
                    foreach (string current in matching) {
                        logger.Log(ResourceStrings.GetString(45339) + current);
                        // Blocks until the read finishes; the id read from the package, not
                        // Provider, is what gets passed to the completion notice.
                        System.Guid guid = reader.GetDocumentIdAsync(store, current).Result;
                        Knowledge.NotifyCompletedIfMatch(guid);
                        UpdateChecker.RaiseStatusChanged(this, UpdateChecker.UpdateEventKind.Completed);
                    }
                }
            } catch (System.Exception ex) {
                // The flag tells finally whether to leave Error in place; the exception is then
                // rethrown to the caller.
                failed = true;
                AssociatedVM.UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
                logger.LogException(ex);
                throw;
            } finally {
                // Applied on both outcomes, so the entry shows whatever reached the store before
                // any failure.
                AssociatedVM.ApplyCatalogue(store);
                AssociatedVM.Busy = false;
                if (!failed) {
                    // A successful import ends at Warning, not UpToDate.
                    AssociatedVM.UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Warning;
                }
                logger.Flush();
            }
        }
        public async System.Threading.Tasks.Task CheckFolderAsync(string folder) {
            // Only top-level files matching the resource pattern are checked, then filtered by
            // provider id.
            System.Collections.Generic.IEnumerable<string> matching = System.Linq.Enumerable.Where<string>(System.IO.Directory.EnumerateFiles(folder, ResourceStrings.GetString(459276), System.IO.SearchOption.TopDirectoryOnly), f => MatchesProvider(f));
            if (!System.Linq.Enumerable.Any<string>(matching)) {
                return;
            }
            DocumentStore store = Knowledge.ChartReconciliation.Store;
            bool failed = false;
            try {
                AssociatedVM.Busy = true;
                PackageReader reader = new PackageReader();
                foreach (string current in matching) {
                    await reader.GetDocumentIdAsync(store, current);
                    // A file is renamed only after its read completes, so a failure stops the loop
                    // and leaves the remaining files with their names unchanged.
                    System.IO.File.Move(current, System.IO.Path.ChangeExtension(current, ResourceStrings.GetString(459299)));
                }
            } catch (System.Exception) {
                failed = true;
                AssociatedVM.UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
                // Unlike the drop path, nothing is logged here; the exception is rethrown once
                // finally has run.
                throw;
            } finally {
                AssociatedVM.ApplyCatalogue(store);
                if (!failed) {
                    AssociatedVM.UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Warning;
                }
                AssociatedVM.Busy = false;
            }
        }
    }
}
