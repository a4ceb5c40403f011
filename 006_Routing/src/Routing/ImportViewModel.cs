/*
 * Drives the import of chart update packages and exposes its state to a WPF view through bound
 * properties: progress, activity text, an accumulated log and an error message. ImportPathsAsync
 * and StartBundleAsync are the two entry points. Both call PrepareForImport, hand the
 * SubmissionPackage to ImportPackageAsync, and reset the busy, marquee and cancellation state in
 * their finally blocks. ImportPackageAsync checks the manifest sequence against the stored latest
 * email update, then installs catalogs, permits and transmittals in that order. Busy is published
 * through the shared BusyTracker, which gates CanImport here and in other components. The
 * cancellation source exists only while transmittals are being processed.
 */
using OBBEBEX.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Routing
{
    /// <summary>
    /// The internal constructor is the working one. The public one leaves licence access, tracker
    /// and commands unset outside the designer, so only the design-mode sample values are usable
    /// from it.
    /// </summary>
    [ComVisible(false)]
    public class ImportViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Supplies the licence, the Senc and data folders and the chart reconciliation used by
        /// every import step. It is only assigned by the internal constructor.
        /// </summary>
        LicenseManager dataAccess;
        readonly BusyTracker busynessSharer;
        /// <summary>
        /// Invoked after each transmittal whose file lock was taken, and once more after all
        /// transmittals have been processed.
        /// </summary>
        ImportCompletedHandler completed;

        bool featureAvailable;
        bool busy;
        int currentProgress;
        int maximumProgress;
        bool hasLog;
        string logText;
        string activityDescription = string.Empty;
        string error = string.Empty;
        bool showShouldBeUpToDate;
        bool progressMarquee;
        /// <summary>
        /// Non-null only from the start of transmittal processing until the entry point's finally
        /// block. Cancel and CanCancel rely on this to decide whether cancelling is possible.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;
        RelayCommand2 cancelCommand;
        RelayCommand2 importCommand;
        /// <summary>
        /// Mirrors AppSettings2.ImportEncPath, so the chosen path survives restarts.
        /// </summary>
        string importPath;

        #endregion

        #region Constructor
        public ImportViewModel()
        {
            // The designer needs sample values to render the view. Outside design mode nothing is
            // set here, and the internal constructor does the real setup.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                FeatureAvailable = true;
                // Busy already defaults to false, so the setter makes no change and never touches
                // the tracker, which is null in design mode.
                Busy = false;
                ActivityDescription = "Activity";
                CurrentProgress = 55;
                MaximumProgress = 100;
                Error = "Error";
                HasLog = true;
                var sb = new System.Text.StringBuilder();
                for (int i = 0; i < 100; i++)
                {
                    sb.AppendLine("Sample Log");
                }
                LogText = sb.ToString();
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, which only affects design mode. The order
        /// matters: dataAccess must be set before UpdateFeatureAvailable reads the licence.
        /// ImportCommand must exist before ImportPath is assigned, because a changed ImportPath
        /// raises ImportCommand.RaiseCanExecuteChanged.
        /// </summary>
        internal ImportViewModel(LicenseManager dataAccess, BusyTracker busynessSharer, ImportCompletedHandler completed) : this()
        {
            this.busynessSharer = busynessSharer;
            this.dataAccess = dataAccess;
            this.completed = completed;
            UpdateFeatureAvailable();

            this.dataAccess.LicenceChanged += dataAccess_LicenceDetailsChanged;

            CancelCommand = new RelayCommand2(Cancel, CanCancel);
            ImportCommand = new RelayCommand2(Import, CanImport);
            // Assigning a non-null saved path changes importPath from null. That change persists
            // the path back to settings and refreshes the import command's enabled state.
            ImportPath = AppSettings2.ImportEncPath;
            BusynessSharer.BusyChanged += busynessSharer_BusyChanged;
        }

        private void UpdateFeatureAvailable()
        {
            // The import feature is available only when the licence is activated and its expiry is
            // not OutOfDate. The value is re-evaluated on every LicenceChanged event.
            FeatureAvailable = dataAccess.CurrentLicence.IsActivated && dataAccess.CurrentLicence.LicenceExpiry != Expiry.OutOfDate;
        }
        #endregion

        #region Event Handling

        public bool FeatureAvailable
        {
            get { return featureAvailable; }
            set
            {
                if (value != featureAvailable)
                {
                    featureAvailable = value;
                    OnPropertyChanged("FeatureAvailable");
                }
            }
        }

        public bool Busy
        {
            get { return busy; }
            set
            {
                if (busy != value)
                {
                    busy = value;
                    // Registers or clears this instance's busy entry under ComponentKind.Option0.
                    // That lets other components, and CanImport, see that an import is running.
                    BusynessSharer.UpdateEntry(ComponentKind.Option0, "EncImportTool", this, value);
                    OnPropertyChanged("Busy");
                }
            }
        }

        public string ActivityDescription
        {
            get { return activityDescription; }
            set
            {
                if (activityDescription != value)
                {
                    activityDescription = value;
                    OnPropertyChanged("ActivityDescription");
                    // HasActivityDescription is derived from this value, so bindings on it are
                    // notified as well.
                    OnPropertyChanged("HasActivityDescription");
                }
            }
        }
        /// <summary>
        /// Computed from ActivityDescription; the setter ignores any assigned value.
        /// </summary>
        public bool HasActivityDescription
        {
            get { return !string.IsNullOrEmpty(ActivityDescription); }
            set { }
        }

        public int CurrentProgress
        {
            get { return currentProgress; }
            set
            {
                if (currentProgress != value)
                {
                    currentProgress = value;
                    OnPropertyChanged("CurrentProgress");
                }
            }
        }

        public int MaximumProgress
        {
            get { return maximumProgress; }
            set
            {
                if (maximumProgress != value)
                {
                    maximumProgress = value;
                    OnPropertyChanged("MaximumProgress");
                }
            }
        }

        public string Error
        {
            get { return error; }
            set
            {
                if (error != value)
                {
                    error = value;
                    OnPropertyChanged("Error");
                    // HasError is derived from Error, so both change notifications are raised
                    // together.
                    OnPropertyChanged("HasError");
                }
            }
        }

        public bool HasError
        {
            get { return !string.IsNullOrEmpty(Error); }
            set { }
        }

        public bool HasLog
        {
            get { return hasLog; }
            set
            {
                if (this.hasLog != value)
                {
                    this.hasLog = value;
                    OnPropertyChanged("HasLog");
                }
            }
        }

        public string LogText
        {
            get { return logText; }
            set
            {
                if (logText != value)
                {
                    logText = value;
                    OnPropertyChanged("LogText");
                }
            }
        }

        /// <summary>
        /// Stored in AppSettings2 rather than a field, so it persists. The setter raises
        /// PropertyChanged even when the value is unchanged.
        /// </summary>
        public int LatestEmailUpdate
        {
            get
            {
                return AppSettings2.LatestEmailUpdate;
            }
            set
            {
                AppSettings2.LatestEmailUpdate = value;
                OnPropertyChanged("LatestEmailUpdate");
            }
        }

        public bool ShowShouldBeUpToDate
        {
            get { return showShouldBeUpToDate; }
            // CallerMemberName supplies "ShowShouldBeUpToDate" as the property name passed to
            // OnPropertyChanged.
            set { SetProperty(ref showShouldBeUpToDate, value); }
        }
        public bool ProgressMarquee
        {
            get { return progressMarquee; }
            set
            {
                if (progressMarquee != value)
                {
                    progressMarquee = value;
                    OnPropertyChanged("ProgressMarquee");
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Uses object.Equals, so null values compare without throwing. It returns true only when
        /// the stored value changed, which lets ImportPath skip persisting and refreshing when the
        /// value is the same.
        /// </summary>
        bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(storage, value))
            {
                storage = value;
                OnPropertyChanged(propertyName);
                return true;
            }
            return false;
        }
        #endregion

        internal BusyTracker BusynessSharer
        {
            get { return busynessSharer; }
        }

        /// <summary>
        /// The formatted text becomes the visible activity line and is also appended to the session
        /// log and LogText through LogEventToString.
        /// </summary>
        private void ReportActivity(SessionLogger log, string format, params object[] args)
        {
            ActivityDescription = string.Format(format, args);
            LogEventToString(log, ActivityDescription);
        }

        /// <summary>
        /// Each entry gets a trailing newline. For example, passing string.Empty writes an empty
        /// line, which the permit methods use as a separator. When additionalLogs are given, the
        /// newline-terminated text is used as the format string.
        /// </summary>
        private void LogEventToString(SessionLogger log, string text, params string[] additionalLogs)
        {
            string message = text + Environment.NewLine;
            string info = additionalLogs.Length > 0 ? string.Format(message, additionalLogs) : message;
            // The log can be null, for example when Cancel reports activity or when cancellation
            // happens before ImportPathsAsync has created its logger. In that case only the
            // in-memory LogText receives the entry.
            log?.Log(info);
            // LogText starts as null; appending to null yields just the new text.
            LogText += info;
            HasLog = true;
        }

        /// <summary>
        /// Entry point for an import started from a file or folder path. The session logger is
        /// created only after the scan, so every catch block treats it as possibly null.
        /// </summary>
        internal async Task ImportPathsAsync(string[] paths)
        {
            SessionLogger log = null;
            try
            {
                PrepareForImport(ResourceStrings.GetString(461591));

                using (SubmissionPackage files = new SubmissionPackage(paths))
                {
                    // A failed scan sets the error and returns. The return still passes through
                    // the finally block, which clears Busy and the marquee.
                    if (await files.ScanAsync() == false)
                    {
                        Error = ResourceStrings.GetString(461666);
                        return;
                    }

                    // The log file name is chosen by whether the scanned package contains a
                    // manifest.
                    if (files.HasManifest)
                    {
                        log = new SessionLogger(new PathResolver(dataAccess.Senc).LogFolder, ResourceStrings.GetString(461781));
                    }
                    else
                    {
                        log = new SessionLogger(new PathResolver(dataAccess.Senc).LogFolder, ResourceStrings.GetString(461818));
                    }

                    await ImportPackageAsync(files, log);
                }
            }
            catch (TaskCanceledException)
            {
                Error = "Cancelled";
                LogEventToString(log, "Cancelled");
            }
            catch (OperationCanceledException)
            {
                Error = "Cancelled";
                LogEventToString(log, "Cancelled");
            }
            catch (Exception ex)
            {
                // Any other failure is shown with its message, written to the session log if one
                // exists, and reported to the crash logger.
                Error = "Problem : " + ex.Message;
                log?.LogException(ex);
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(44496), ex));
            }
            finally
            {
                // Runs on success, failure, cancellation and the early return alike. Clearing Busy
                // releases the tracker entry, so imports become possible again here and in other
                // components.
                this.cancellationTokenSource = null;
                this.ActivityDescription = "";
                this.Busy = false;
                this.ProgressMarquee = false;
                log?.Flush();
            }
        }

        private void PrepareForImport(string description)
        {
            ProgressMarquee = true;
            this.Busy = true;
            this.ActivityDescription = description;
            this.Error = string.Empty;
            HasLog = false;
            LogText = string.Empty;
            ShowShouldBeUpToDate = false;
        }

        /// <summary>
        /// Entry point for a package built by the caller. The package is not disposed here. The
        /// logger is created before the try, so the handlers can use it without null checks.
        /// </summary>
        internal async Task StartBundleAsync(SubmissionPackage files)
        {
            SessionLogger log = new SessionLogger(new PathResolver(dataAccess.Senc).LogFolder, ResourceStrings.GetString(461890));
            try
            {
                PrepareForImport(ResourceStrings.GetString(461945));
                await ImportPackageAsync(files, log);
            }
            catch (TaskCanceledException)
            {
                Error = "Cancelled";
                LogEventToString(log, "Cancelled");
            }
            catch (OperationCanceledException)
            {
                Error = "Cancelled";
                LogEventToString(log, "Cancelled");
            }
            catch (Exception ex)
            {
                Error = "Problem : " + ex.Message;
                log.LogException(ex);
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(44496), ex));
            }
            finally
            {
                // Flushes before resetting the UI state, in contrast to ImportPathsAsync, which
                // flushes last.
                log.Flush();
                this.cancellationTokenSource = null;
                this.ActivityDescription = "";
                this.Busy = false;
                this.ProgressMarquee = false;
            }
        }

        /// <summary>
        /// Runs the import steps in a fixed order: manifest checks, catalogs, permits,
        /// transmittals, loose-file reporting, and finally recording the manifest sequence. A
        /// rejection returns early and leaves the stored sequence unchanged. Exceptions propagate
        /// to the entry point.
        /// </summary>
        private async Task ImportPackageAsync(SubmissionPackage files, SessionLogger log)
        {
            // A package carrying more than one email update is rejected before anything is
            // installed. The same message goes to the log and to Error.
            if (files.MultipleEmailUpdates)
            {
                log.Log(ResourceStrings.GetString(462004));
                Error = ResourceStrings.GetString(462004);
                return;
            }

            if (files.HasManifest)
            {
                log.Log(files.Manifest.ToString());

                // The last imported sequence, read once here and used for both checks below.
                int latestVersionImported = AppSettings2.LatestEmailUpdate;

                // When SequenceRules reports a newer sequence, only the sequence report is shown
                // and nothing from the package is installed.
                if (SequenceRules.HasNewerSequence(files, latestVersionImported))
                {
                    Error = SequenceRules.BuildSequenceReport(files, latestVersionImported);
                    return;
                }

                // Being up to date does not stop the import. A summary is reported and the
                // remaining steps still run.
                if (SequenceRules.IsUpToDate(files, latestVersionImported))
                {
                    ReportActivity(log, SequenceRules.BuildSequenceSummary(files, latestVersionImported));
                }

                ReportActivity(log, $"Manifest sequence {files.Manifest.Sequence}");
                if (files.Manifest.ExpectedToFullyUpdate)
                {
                    ReportActivity(log, "Final Import for week " + files.Manifest.DvdWeekNumber + ResourceStrings.GetString(376176));
                    ReportActivity(log, "No more email updates are required.");
                }

                // Catalogs are installed only for packages with a manifest.
                if (files.Catalogs.Any())
                {
                    await InstallCatalogsAsync(files, log);
                }
            }

            // Special permit files take precedence. Ordinary permit files are processed only when
            // the package has no special permit files.
            if (files.SpecialPermitFiles.Any())
            {
                await InstallSpecialPermitsAsync(files, log);
            }
            else if (files.PermitFiles.Any())
            {
                ActivityDescription = "Processing New Permits";
                log.Log("Installing Permits");
                // The permit installs run on a worker thread, since each one calls into a COM
                // component and reinitializes the reconciliation cache.
                await Task.Run(() => InstallPermits(log, files));
            }

            if (files.Transmittals.Any())
            {
                // A fresh source is created for each call that has transmittals. From here on,
                // Cancel and CanCancel treat the import as cancellable.
                this.cancellationTokenSource = new CancellationTokenSource();
                int transmittalCount = 1;
                foreach (string transmittal in files.Transmittals)
                {
                    // Cancellation is checked before each transmittal. The resulting
                    // OperationCanceledException skips the remaining transmittals, the completed
                    // call and the sequence update below.
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    // For example, with three transmittals the second reports "(2 of 3) Processing
                    // Transmittal" followed by its path.
                    ReportActivity(log, $"({transmittalCount} of {files.Transmittals.Count}) Processing Transmittal {transmittal}");
                    ProgressMarquee = false;
                    await ImportTransmittalAsync(transmittal);
                    ReportActivity(log, "All ENCs in transmittal are now up to date.");
                    transmittalCount += 1;
                }

                completed();
            }

            if (files.LooseFiles.Any())
            {
                // Loose files are only reported, not installed. Files are grouped by name without
                // extension, so "A.000" and "A.001" produce a single "Loose Folder : A" line.
                var folders = files.LooseFiles.GroupBy(f => Path.GetFileNameWithoutExtension(f));
                foreach (var folderName in folders)
                {
                    string msg = $"Loose Folder : {folderName.Key}";
                    ReportActivity(log, msg);
                }
            }

            // Reached only when every step above finished without throwing. The check is repeated
            // against the current setting rather than the value read at the start.
            if (files.HasManifest)
            {
                if (!SequenceRules.IsUpToDate(files, AppSettings2.LatestEmailUpdate))
                {
                    int latestVersion = files.Manifest.Sequence;
                    // Goes through the property, so the manifest sequence is persisted to
                    // AppSettings2 and bindings are notified.
                    this.LatestEmailUpdate = latestVersion;
                    log.Log($"All charts updated to manifest version {latestVersion}.");
                    if (files.Manifest.ExpectedToFullyUpdate)
                    {
                        // Flags the view to indicate the charts should now be fully up to date;
                        // PrepareForImport clears it at the next import.
                        this.ShowShouldBeUpToDate = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads each catalog's document id from the reconciliation store and notifies the licence
        /// manager with it. An InvalidDataException for one file is logged and the loop moves on;
        /// other exceptions abort the import.
        /// </summary>
        private async Task InstallCatalogsAsync(SubmissionPackage files, SessionLogger log)
        {
            ReportActivity(log, $"Installing {files.Catalogs.Count} catalogues");
            PackageReader reader = new PackageReader();
            DocumentStore store = dataAccess.ChartReconciliation.Store;

            foreach (string catalogFile in files.Catalogs)
            {
                try
                {
                    Guid documentId = await reader.GetDocumentIdAsync(store, catalogFile);
                    log.Log(ResourceStrings.GetString(462998) + Path.GetFileName(catalogFile));
                    dataAccess.NotifyCompletedIfMatch(documentId);
                }
                catch (InvalidDataException e)
                {
                    log.Log(ResourceStrings.GetString(463019) + Path.GetFileName(catalogFile));
                    log.LogException(e);
                }
            }
        }

        /// <summary>
        /// Imports each special permit zip into the permit store under the "ContactsDb" folder of
        /// the data folder, logging success or failure per file. It then installs the current
        /// user's permit from that store, if the file exists, on a worker thread.
        /// </summary>
        private async Task InstallSpecialPermitsAsync(SubmissionPackage files, SessionLogger log)
        {
            string corePath = Path.Combine(dataAccess.DataFolder, "ContactsDb");
            var permitStore = new PermitStore(corePath, true);
            var synchronizer = PermitSynchronizer.CreateDefault();
            foreach (string file in files.SpecialPermitFiles)
            {
                log.Log("Installing special permit");
                // A false result is only logged; the remaining files and the user permit install
                // still proceed.
                bool result = await synchronizer.ImportZipAsync(permitStore, file, ProductGuids.ThirdTypeId);
                if (result)
                {
                    LogEventToString(log, ResourceStrings.GetString(462846) + Path.GetFileName(file) + ResourceStrings.GetString(462877));
                }
                else
                {
                    LogEventToString(log, ResourceStrings.GetString(462846) + Path.GetFileName(file) + ResourceStrings.GetString(462908));
                }
            }

            // The user permit path is looked up after all zips are imported, so a permit delivered
            // in this package can be found.
            string userPermit = permitStore.GetPermitPath(ProductGuids.ThirdTypeId, dataAccess.CurrentLicence.UserPermit);
            await Task.Run(() =>
            {
                if (File.Exists(userPermit))
                {
                    InstallPermit(log, userPermit);
                    return;
                }
                LogEventToString(log, ResourceStrings.GetString(462688));
            });
        }

        /// <summary>
        /// Runs on a worker thread via Task.Run. An empty line is logged after every file. If no
        /// file installs successfully, for example three files that all fail, "No new permits
        /// found." is logged once at the end.
        /// </summary>
        private void InstallPermits(SessionLogger log, SubmissionPackage files)
        {
            List<string> permitFiles = files.PermitFiles;
            ReportActivity(log, $"Installing {permitFiles.Count} Permits");

            bool installed = false;
            foreach (string file in permitFiles)
            {
                if (InstallPermit(log, file))
                {
                    installed = true;
                    LogEventToString(log, ResourceStrings.GetString(57787));
                }
                LogEventToString(log, string.Empty);
            }

            if (!installed)
            {
                LogEventToString(log, "No new permits found.");
                LogEventToString(log, string.Empty);
            }
        }

        /// <summary>
        /// Installs one permit file through the COM component, passing the Senc folder, the licence
        /// AKY and "OTHER". It returns true on success, after reinitializing the reconciliation
        /// cache so the new permits are picked up. Any exception is logged and turned into false
        /// rather than rethrown.
        /// </summary>
        private bool InstallPermit(SessionLogger log, string file)
        {
            UcsCom.InstallTransmittal transmittal = new UcsCom.InstallTransmittalClass();
            try
            {
                var info = "Installing permit: " + file;
                LogEventToString(log, info);
                ((UcsCom.IInstallTransmittal)transmittal).InstallPermits(
                    file,
                    dataAccess.Senc,
                    dataAccess.CurrentLicence.AKY,
                    "OTHER"
                    );
                Marshal.ReleaseComObject(transmittal);
                // Nulling the reference after release keeps the finally block from releasing the
                // same COM object a second time.
                transmittal = null;
                dataAccess.ChartReconciliation.ReinitializeCache();
                LogEventToString(log, "Completed permit install for - " + file);
                LogEventToString(log, string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                LogEventToString(log, "Failed to install permit - " + file);
                LogEventToString(log, ex.Message);
                log.LogException(ex);
                LogEventToString(log, string.Empty);
                return false;
            }
            finally
            {
                // Releases the COM object only on the failure path, where it was not already
                // released.
                if (transmittal != null)
                    Marshal.ReleaseComObject(transmittal);
            }
        }

        public RelayCommand2 CancelCommand { get => cancelCommand; set => cancelCommand = value; }

        /// <summary>
        /// Does nothing unless a cancellation source exists and has not already been cancelled. The
        /// request is observed at the next check in the transmittal loop or through the token
        /// passed to the cell importer.
        /// </summary>
        void Cancel()
        {
            if (cancellationTokenSource == null)
                return;

            if (cancellationTokenSource.Token.CanBeCanceled)
            {
                if (cancellationTokenSource.Token.IsCancellationRequested)
                    return;

                cancellationTokenSource.Cancel();
                // A null log sends the message only to the activity line and LogText.
                ReportActivity(null, ResourceStrings.GetString(5849));
                // CanCancel now returns false, so the command is asked to re-query and disable
                // itself.
                CancelCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True only while a cancellation source exists and no cancellation has been requested yet.
        /// </summary>
        bool CanCancel()
        {
            if (cancellationTokenSource == null)
                return false;

            if (cancellationTokenSource.Token.CanBeCanceled)
                return !cancellationTokenSource.Token.IsCancellationRequested;

            return false;
        }


        public RelayCommand2 ImportCommand { get => importCommand; set => importCommand = value; }
        /// <summary>
        /// A changed value is persisted to AppSettings2.ImportEncPath, and the import command is
        /// refreshed because CanImport depends on the path.
        /// </summary>
        public string ImportPath
        {
            get => importPath;
            set
            {
                if (SetProperty(ref importPath, value))
                {
                    AppSettings2.ImportEncPath = importPath;
                    ImportCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Enabled only for a path of at least three characters, while no Option0 or Option3
        /// component is busy, that names an existing file, an existing directory or a ready drive.
        /// This instance's own Busy registers under Option0, so a running import disables the
        /// command.
        /// </summary>
        bool CanImport()
        {
            try
            {
                // "C:" has length 2 and is rejected. "C:\" reaches the existence checks and passes
                // through DriveInfo if the drive is ready. A null path throws here and ends up in
                // the catch as false.
                if (ImportPath.Length < 3)
                    return false;
                else if (BusynessSharer.IsBusy(ComponentKind.Option0, ComponentKind.Option3))
                    return false;
                else if (string.IsNullOrWhiteSpace(ImportPath))
                    return false;
                else if (File.Exists(ImportPath))
                    return true;
                else if (Directory.Exists(ImportPath))
                    return true;
                else if (new DriveInfo(ImportPath).IsReady)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                // Exceptions from the length check, the file system or DriveInfo with an invalid
                // path all disable the command rather than propagating.
                return false;
            }
        }

        /// <summary>
        /// Starts the import without awaiting it. Failures are handled inside ImportPathsAsync's
        /// own catch blocks.
        /// </summary>
        void Import()
        {
            string[] parameters = new string[] { ImportPath };
            var importTask = ImportPathsAsync(parameters);
        }

        /// <summary>
        /// ImportLogger writes to this file; it is the Log.txt referred to in the transmittal
        /// failure message.
        /// </summary>
        string SencLogPath => Path.Combine(this.dataAccess.Senc, "Log.txt");

        /// <summary>
        /// Imports a single transmittal. It reads its exchange set info and rejects format 3.1 sets
        /// that are not AIO. It loads the holding, permits and reconciliation document for the
        /// provider and takes the file lock. It then recalculates strikes when needed, stores the
        /// exchange set files and runs the cell import. Every exception is rethrown to
        /// ImportPackageAsync.
        /// </summary>
        private async Task ImportTransmittalAsync(string file)
        {
            ImportLogger log = new ImportLogger(SencLogPath);
            // The cancellation source was created just before this call, so the cancel command is
            // told to re-query and becomes enabled.
            CancelCommand.RaiseCanExecuteChanged();
            FileLock fileLock = null;

            try
            {
                ProgressMarquee = true;

                ExchangeSetInfo2 x = new ExchangeSetInfo2(file);
                log.WriteHeader(x);

                if (x.ExchangeSetCount > 0 && x.ExchangeSets.Any(es => es.FormatVersion.Equals("3.1", StringComparison.InvariantCultureIgnoreCase) && !es.IsAIO))
                {
                    throw new NotSupportedException("Please download the AIO package for the full set of charts.");
                }

                IPackageSource holding = new HoldingLoader(this.dataAccess.Senc).Holding;
                PermitRegistry registry = dataAccess.ChartReconciliation.Permits;
                DocumentStore store = dataAccess.ChartReconciliation.Store;
                // Null when the store has no document for this provider, which forces the strikes
                // to be calculated below.
                Catalog reconcilitation = store.Exists(x.Provider) ? store.GetDocument(x.Provider) : null;
                PathResolver paths = new PathResolver(this.dataAccess.Senc);
                // The lock is taken only after the document lookups. Failures before this point
                // leave fileLock null, so the finally block skips both the lock cleanup and the
                // completed callback.
                fileLock = new FileLock(paths.LockFilePath);

                // Strikes are recalculated when no reconciliation exists, or when it is a local
                // outline from an earlier week than this transmittal. The document is then re-read
                // so the new one is used.
                if (reconcilitation == null || (reconcilitation.IsLocalOutline && reconcilitation.WeekNumber.IsBefore(x.WeekNumber)))
                {
                    await CalculateStrikesAsync(store, x);
                    reconcilitation = store.GetDocument(x.Provider);
                }

                WriteExchangeSets(x);

                // Progress<T> posts reports to the synchronization context that is current at
                // construction. OnStrikeProgressChanged therefore runs there rather than on the
                // importer's worker thread.
                Progress<ImportProgress> realProgress = new Progress<ImportProgress>(OnStrikeProgressChanged);
                await ProcessStrikesAsync(log, x, realProgress, holding, registry, reconcilitation, paths);
            }
            catch (TaskCanceledException)
            {
                // Cancellation is rethrown unchanged so the transmittal loop stops and the entry
                // point reports "Cancelled".
                log.OnStarted();
                throw;
            }
            catch (OperationCanceledException)
            {
                log.OnStarted();
                throw;
            }
            catch (Exception ex)
            {
                // Other failures are logged and rethrown, so the caller reports the problem, skips
                // the remaining transmittals and leaves the stored email update sequence as it was.
                ReportActivity(null, "Unable to get strikes from 7.3 data - check Log.txt", ex.Message);
                log.OnError(ex);
                throw;
            }
            finally
            {
                // Runs on success and on every failure, after the log has recorded the outcome.
                log.OnCompleted();
                if (fileLock != null)
                {
                    // The lock is invalidated and disposed before completed is invoked.
                    fileLock.Invalidate();
                    fileLock.Dispose();
                    completed();
                }
            }
        }

        /// <summary>
        /// Copies two files into the provider's versioned chart file, both stored under this
        /// transmittal's week number. The first is taken from the newest exchange set, ordered by
        /// year and then week: a set with a higher Year wins even when its Week is lower. It is
        /// skipped when there are no exchange sets. The second comes from the info path.
        /// </summary>
        private void WriteExchangeSets(ExchangeSetInfo2 exchangeSet)
        {
            VersionedFileStore fileStore = dataAccess.ChartReconciliation.OpenChartFile(exchangeSet.Provider);
            if (exchangeSet.ExchangeSets.Any())
            {
                ExchangeSetInfo latest = exchangeSet.ExchangeSets
                    .OrderBy(es => es.WeekNumber.Year)
                    .ThenBy(es => es.WeekNumber.Week)
                    .Last();
                using (FileStream stream = File.OpenRead(Path.Combine(latest.EncRootPath, ResourceStrings.GetString(58026))))
                {
                    fileStore.Write(ResourceStrings.GetString(58026), exchangeSet.WeekNumber, stream);
                }
            }

            using (FileStream stream = File.OpenRead(Path.Combine(exchangeSet.InfoPath, ResourceStrings.GetString(58047))))
            {
                fileStore.Write(ResourceStrings.GetString(58047), exchangeSet.WeekNumber, stream);
            }
        }

        /// <summary>
        /// Both the info path and its locator file must exist, otherwise a FileNotFoundException
        /// aborts the transmittal. The report is built and saved on a worker thread, stored under
        /// the provider key, and the licence manager is notified for that provider.
        /// </summary>
        private async Task CalculateStrikesAsync(DocumentStore store, ExchangeSetInfo2 chartConnection)
        {
            if (string.IsNullOrWhiteSpace(chartConnection.InfoPath))
            {
                throw new FileNotFoundException("Source.Dir found but contents cant be understood");
            }
            string pathToLocatorFile = Path.Combine(chartConnection.InfoPath, "Locator.unique_file_number");
            if (!File.Exists(pathToLocatorFile))
            {
                throw new FileNotFoundException("Cant find Locator.unique_file_number");
            }
            await Task.Run(() =>
            {
                ReportDocument chartFromStrikes = new ReportDocument(chartConnection.Provider, pathToLocatorFile, chartConnection.WeekNumber);
                using (MemoryStream ms = new MemoryStream())
                {
                    chartFromStrikes.Save(ms);
                    store.Save(chartConnection.Provider, StreamExtensions.Rewind(ms, true));
                    dataAccess.NotifyCompletedIfMatch(chartConnection.Provider);
                }
            });
        }

        /// <summary>
        /// Requires a non-null cancellation source, which is guaranteed because this runs only
        /// inside the transmittal loop after the source is created. The exporter gets the licence
        /// AKY, the permits and the holding. The importer receives the token, the logger and the
        /// progress sink.
        /// </summary>
        private async Task ProcessStrikesAsync(ImportLogger log,
            ExchangeSetInfo2 exchangeSet,
            Progress<ImportProgress> progress,
            IPackageSource holding,
            PermitRegistry registry,
            Catalog reconcilitation,
            PathResolver parametersForFile)
        {
            CellExporter exporter = new CellExporter(parametersForFile, dataAccess.CurrentLicence.AKY, registry, holding);
            CellImporter importer = new CellImporter(exchangeSet, reconcilitation, progress, cancellationTokenSource.Token, log, exporter);
            try
            {
                await Task.Run(() => importer.ImportCells());
            }
            finally
            {
                // The cell directory is refreshed even when the import throws or is cancelled, so
                // it reflects whatever was already written.
                await ChartDownloadService.RefreshCellDirectoryAsync(dataAccess.Senc);
            }
        }

        /// <summary>
        /// Any licence change re-evaluates whether the import feature is available.
        /// </summary>
        private void dataAccess_LicenceDetailsChanged(Licence licence)
        {
            UpdateFeatureAvailable();
        }

        /// <summary>
        /// Events raised by this instance's own Busy changes are ignored. Changes in Option0 or
        /// Option3, the same kinds CanImport checks, make the import command re-query.
        /// </summary>
        private void busynessSharer_BusyChanged(object sender, ComponentKind change, bool workerStarted)
        {
            if (sender == this)
                return;

            if (change == ComponentKind.Option0 || change == ComponentKind.Option3)
            {
                ImportCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Reports that cannot be quantified switch the bar to marquee mode. Otherwise both values
        /// are shifted by one: TotalToDo 10 with NumberDone 0 shows 1 of 11, and NumberDone 10
        /// shows 11 of 11, a full bar.
        /// </summary>
        private void OnStrikeProgressChanged(ImportProgress report)
        {
            if (!report.IsCalculable)
            {
                ProgressMarquee = true;
                return;
            }

            MaximumProgress = report.TotalToDo + 1;
            CurrentProgress = report.NumberDone + 1;
            ProgressMarquee = false;
        }

        /// <summary>
        /// Parameterless callback supplied by the owner and stored in the completed field.
        /// </summary>
        [ComVisible(false)]
        public delegate void ImportCompletedHandler();
    }
}
