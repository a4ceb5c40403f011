/*
 * Drives a chart update from a view model bound to the UI. StartChartUpdate resets the display
 * state and calls RunFullUpdateLoop, which refreshes the updaters, plans downloads on a background
 * thread and then hands off to DownloadUpdatesAsync. The download step holds a file lock and a
 * cancellation source while it fetches, installs and indexes cells. On success it re-enters the
 * loop, which stops when a pass finds nothing to download, an error or cancel occurs, or the retry
 * cap is reached. CheckBusy and UpdateBusy block re-entry and feed CanCancel and the four
 * commands' can-execute checks, and planning also builds the suggested licence order used by the
 * order and merge commands.
 */
using OBBEBEX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class ChartUpdateViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Sets only display values and wires no dependencies, events or commands, so members that
        /// touch Context, UpdateStatus, Busyness or the commands need the other constructor.
        /// </summary>
        public ChartUpdateViewModel()
        {
            this.Name = "A work choice";
            this.SubTitle = "A secondary reason to do something... hmm... maybe not...";
            DownloadSizeInBytes = 13335;
        }

        #region Private Fields

        /// <summary>
        /// Invoked by DownloadUpdatesAsync after the import and directory refresh steps have run
        /// without a cancel or a download error.
        /// </summary>
        private CompletionCallback UpdatesCompleted;
        /// <summary>
        /// Must contain at least one UpdateCheckCommand, because SetPermitsText calls First() on
        /// that type and First() throws on an empty sequence.
        /// </summary>
        private List<IAsyncItem> UpdateItems;
        private UpdateStatus2 UpdateStatus;
        private ChartTask ChartTask;
        /// <summary>
        /// Receives the suggested licences when the order or merge command runs.
        /// </summary>
        private readonly IOrderedNode _chartOrdering;
        private readonly BusyTracker _busyness;
        private LicenseManager Context;
        private WindowMessenger Messenger;
        private StatusViewModel StatusViewModel;
        /// <summary>
        /// Set only inside DownloadUpdatesAsync so CancelUpdate can reach the live source, and
        /// cleared to null in that method's finally block.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource;
        /// <summary>
        /// Created on first use by GetEncryptionContext and reused after that, with its vector
        /// refreshed on each call.
        /// </summary>
        private PackageDecryptor _packageDecryptor;
        /// <summary>
        /// Backing field for CheckBusy.
        /// </summary>
        private bool _canDoBuyCommand;
        private string _error;
        private long _downloadSizeInBytes = 0;
        private bool _buysSuggested;
        private string _addToOrderDescription;
        /// <summary>
        /// Set from a pending Cancelling request by CheckCancelButtonState and reset at the start
        /// of each RefreshChartsAsync, so it reflects the current pass only.
        /// </summary>
        private bool _cancelled;
        private bool _cancelling;
        private bool _showProgressAndCancel;
        private int _fullLoopRetryCount;
        private bool _noLicensedChartsToUpdate;
        private bool _updatesComplete;
        private bool _showProgressAndOutcome;
        /// <summary>
        /// Download plan built by GetCacheStatusOfAllCharts; it stays null until a planning pass
        /// has completed.
        /// </summary>
        private EntryList UsablePermits;
        private bool _updateBusy;
        private long _maximumProgress = 100;
        private long _currentProgress;
        private string _updateAllSizeString = "Find updates for all your charts";
        private string _permitsLastCheckedString = string.Empty;
        private string _name = String.Empty;
        private string _subTitle = String.Empty;
        /// <summary>
        /// Progress&lt;T&gt; raises ProgressChanged through the SynchronizationContext captured
        /// when the instance is constructed, which here is the one current when the view model is
        /// created.
        /// </summary>
        private Progress<DownloadProgress2> DownloadTransferProgress = new Progress<DownloadProgress2>();
        /// <summary>
        /// Reports installed permit-file counts rather than bytes, so the second
        /// DownloadProgressChangedHandler overload is attached to it.
        /// </summary>
        private Progress<ProgressCounter> PermitTransferProgress = new Progress<ProgressCounter>();
        private string _currentProgressMessage = String.Empty;
        private List<ChartLicenceOption> _suggestedOrder = new List<ChartLicenceOption>();

        #endregion Private Fields

        #region Constructors

        public ChartUpdateViewModel(LicenseManager licenseManager, WindowMessenger messenger, CompletionCallback updatesCompleted, List<IAsyncItem> updateItems, BusyTracker busy, StatusViewModel statusViewModel, IOrderedNode chartOrdering, UpdateStatus2 updateStatus)
        {
            // _busyness must be assigned before the next line, because Busyness reads it to attach
            // the handler.
            this._chartOrdering = chartOrdering;
            this._busyness = busy;
            Busyness.BusyChanged += new BusyTracker.BusyChangedHandler(BusyChanged);
            // Any update-status event refreshes the permit text and re-evaluates the Update All
            // command.
            UpdateChecker.UpdateStatusChanged += new UpdateChecker.UpdateStatusHandler(ApplyToOrderCommand_CanExecuteChanged);
            Context = licenseManager;
            Messenger = messenger;
            StatusViewModel = statusViewModel;
            UpdatesCompleted = updatesCompleted;
            UpdateItems = updateItems;
            UpdateStatus = updateStatus;
            // A refresh of the update status recomputes the size label and the Update All
            // command's enabled state.
            UpdateStatus.Refreshed += new UpdateStatus2.RefreshedHandler(UpdateAllCommand_CanExecuteChanged);
            // Called before the commands are created, and it throws if UpdateItems holds no
            // UpdateCheckCommand.
            SetPermitsText();

            UpdateCatsAndPermitsCommand = new RelayCommand2(() => DoUpdateCatsAndPermitsCommand(), () => AmIAllowedToDoTheThing());
            UpdateAllCommand = new RelayCommand2(() => DoUpdateAllCommand(), () => AmIAllowedToDoTheUpdateAllThing());
            OrderCommand = new RelayCommand2(() => orderButton_Click(), () => AmIAllowedToDoTheOrderThing());
            MergeIntoOrderCommand = new RelayCommand2(() => mergeIntoOrder_Click(), () => AmIAllowedToDoTheMergeIntoOrderThing());
        }

        /// <summary>
        /// Rebuilds the label from UpdateStatus.DownloadSize: a null or empty size restores the
        /// default prompt, and a size such as "40 MB" yields "(About 40 MB)".
        /// </summary>
        private void UpdateAllCommand_CanExecuteChanged()
        {
            var size = UpdateStatus.DownloadSize;
            if (string.IsNullOrEmpty(size))
            {
                UpdateAllSizeString = "Find updates for all your charts";
            }
            else
            {
                UpdateAllSizeString = "(About " + size + ")";
            }
            UpdateAllCommand.RaiseCanExecuteChanged();
        }

        private void ApplyToOrderCommand_CanExecuteChanged(IAsyncItem item, UpdateChecker.UpdateEventKind kind)
        {
            SetPermitsText();
            UpdateAllCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Takes the first UpdateCheckCommand in UpdateItems and shows its LastChecked time
        /// converted to local time and formatted with the current culture, or an empty string when
        /// it has never been checked.
        /// </summary>
        private void SetPermitsText()
        {
            var s = UpdateItems.OfType<UpdateCheckCommand>().First();
            if (s.LastChecked != null)
            {
                PermitsLastCheckedString = "Permit key checked: " + s.LastChecked.Value.ToLocalTime().ToString("dd-MMM-yy H:mm", System.Globalization.CultureInfo.CurrentCulture);
            }
            else
            {
                PermitsLastCheckedString = string.Empty;
            }
        }

        /// <summary>
        /// Any busy-state change in the tracker re-evaluates both update commands, since their
        /// can-execute checks read Busyness.
        /// </summary>
        private void BusyChanged(object sender, ComponentKind kind, bool isBusy)
        {
            UpdateCatsAndPermitsCommand.RaiseCanExecuteChanged();
            UpdateAllCommand.RaiseCanExecuteChanged();
            SetPermitsText();
        }

        #endregion Constructors

        #region Item Operation Execution and State

        public IOrderedNode ChartOrdering
        {
            get { return _chartOrdering; }
        }

        public BusyTracker Busyness
        {
            get { return _busyness; }
        }

        /// <summary>
        /// Resets the outcome flags, progress text, suggested order and retry counter for a new
        /// task, then starts the loop without awaiting it.
        /// </summary>
        internal void StartChartUpdate(ChartTask noaaOperation)
        {
            FullLoopRetryCount = 0;
            ShowProgressAndOutcome = true;
            ShowProgressAndCancel = true;
            UpdatesComplete = false;
            NoLicensedChartsToUpdate = false;
            Name = noaaOperation.Name;
            SubTitle = GetSubTitle(noaaOperation);
            // The subtitle is cleared when it matches the name, ignoring case, for example a task
            // named "Harbour" whose polygons are all named "harbour".
            if (Name.Equals(SubTitle, StringComparison.InvariantCultureIgnoreCase))
                SubTitle = string.Empty;
            DownloadSizeInBytes = 0;
            SuggestedOrder = new List<ChartLicenceOption>();
            BuysSuggested = false;
            CurrentProgressMessage = string.Empty;
            ChartTask = noaaOperation;
            RunFullUpdateLoop();
        }

        /// <summary>
        /// Collects the distinct polygon names in a HashSet and joins them with ", ", so polygons
        /// named A, B, A give the two names A and B, in the set's enumeration order.
        /// </summary>
        private string GetSubTitle(ChartTask noaa)
        {
            var places = new HashSet<string>();
            foreach (var placeCode in noaa.Polygons)
            {
                if (!places.Contains(placeCode.Name))
                {
                    places.Add(placeCode.Name);
                }
            }
            
            var nameBuilder = new System.Text.StringBuilder();

            foreach (var place in places)
            {
                if (nameBuilder.Length > 0)
                    nameBuilder.Append(", ");
                nameBuilder.Append(place);
            }
            return nameBuilder.ToString();
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        public string SubTitle
        {
            get { return _subTitle; }
            set { SetProperty(ref _subTitle, value, "SubTitle"); }
        }

        /// <summary>
        /// Planning needs the store document under ProductGuids.ThirdTypeId; when it is absent,
        /// this records an error and RunFullUpdateLoop skips planning.
        /// </summary>
        private bool AreTodaysUserCellKeysInCache()
        {
            if (!Context.ChartReconciliation.Store.Exists(ProductGuids.ThirdTypeId))
            {
                Error = "We have not done the prep work to check which new cells we can use today! Please contact VelnoTor support, we've messed up here";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns a pending cancel request into _cancelled at the end of a step and clears
        /// Cancelling, so CanCancel becomes available again.
        /// </summary>
        private void CheckCancelButtonState()
        {
            if (Cancelling)
            {
                CurrentProgressMessage = "Cancellation requested, please be patient";
                _cancelled = true;
                Cancelling = false;
            }
        }

        private Catalog NewExistingUserKeyOrderSummaries()
        {
            return Context.ChartReconciliation.Store.GetDocument(ProductGuids.ThirdTypeId);
        }

        /// <summary>
        /// Runs only the refresh step, without planning or downloading; it is used by
        /// UpdateCatsAndPermitsCommand.
        /// </summary>
        private async void StartRegardlessDownloadProcessAsync()
        {
            try
            {
                await RefreshChartsAsync();
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
        }

        /// <summary>
        /// Each pass refreshes, plans and then downloads, and a successful download calls back
        /// here. FullLoopRetryCount starts at 0 in StartChartUpdate and the check uses "greater
        /// than" MaxFullLoopRetries (5), so six passes run and the seventh call only sets Error.
        /// </summary>
        public async void RunFullUpdateLoop()
        {
            // Stops a second loop from starting while a check or download is running;
            // DownloadUpdatesAsync clears UpdateBusy before it calls back here, so its own
            // re-entry passes this check.
            if (CheckBusy || UpdateBusy)
            {
                return;
            }
            if (FullLoopRetryCount > MaxFullLoopRetries)
            {
                Error = ResourceStrings.GetString(460734);
                return;
            }
            FullLoopRetryCount++;
            // Refresh failures are caught inside RefreshChartsAsync and left in Error, so
            // execution still continues to the planning step.
            await RefreshChartsAsync();

            bool planned = false;
            try
            {
                // CheckBusy is set again here because RefreshChartsAsync clears it in its finally
                // block.
                CheckBusy = true;
                CurrentProgressMessage = "Looking for any new versions of the charts you have. This could take a few seconds.";
                if (AreTodaysUserCellKeysInCache())
                {
                    await PlanUpdatesAsync();
                    planned = true;
                }
            }
            catch (Exception e)
            {
                Error = ResourceStrings.GetString(460910) + e.Message;
                CrashLogger.LogException(ErrorReport.FromException(Name, e));
            }
            finally
            {
                CheckCancelButtonState();
                CheckBusy = false;
            }

            // Because of short-circuit evaluation, UsablePermits is read only when planning
            // succeeded, which is the only case in which it is known to be set.
            if (!planned || _cancelled || !UsablePermits.Any())
            {
                return;
            }
            CurrentProgressMessage = string.Empty;
            await DownloadUpdatesAsync();
        }

        /// <summary>
        /// Clears the cancel flag, progress and error, then runs the access check and the updater
        /// checks with CheckBusy set. An exception is shown in Error and logged only when
        /// ErrorReport marks it as not already handled.
        /// </summary>
        private async Task RefreshChartsAsync()
        {
            try
            {
                _cancelled = false;
                CurrentProgress = 0;
                CheckBusy = true;
                CurrentProgressMessage = ResourceStrings.GetString(460957);
                Error = "";
                await StatusViewModel.CheckAccessAsync(ResourceStrings.GetString(461020) + Name);
                await UpdateChecker.CheckUpdatersAsync(UpdateItems, true);
            }
            catch (Exception e)
            {
                ErrorReport e2 = ErrorReport.FromException(Name, e);
                Error = String.Format("{0} {1}", ResourceStrings.GetString(461150), e2.Message);
                if (!e2.BeenThroughGeneralEx)
                {
                    CrashLogger.LogException(e2);
                }
            }
            finally
            {
                CheckCancelButtonState();
                CheckBusy = false;
            }
        }

        /// <summary>
        /// Runs planning on a thread-pool thread, so the property setters in
        /// GetCacheStatusOfAllCharts raise their notifications from that thread.
        /// </summary>
        private async Task PlanUpdatesAsync()
        {
            await Task.Run(() => GetCacheStatusOfAllCharts());
        }

        /// <summary>
        /// Holds the file lock for the whole download, install and directory refresh. The import
        /// runs only if the download step neither saw a cancel nor set Error, because that step
        /// swallows cancel exceptions and leaves Error empty.
        /// </summary>
        public async Task DownloadUpdatesAsync()
        {
            try
            {
                if (UpdateBusy)
                {
                    return;
                }
                CurrentProgress = 0;
                UpdateBusy = true;
                Error = string.Empty;
                var pathResolver = new PathResolver(Context.Senc);
                string lockPath = pathResolver.LockFilePath;
                using (var fileLock = new FileLock(lockPath))
                {
                    // The source is kept in both the local and the field: the using block disposes
                    // it on exit, while the field keeps pointing to it until the finally block
                    // sets it to null.
                    using (var tokenSource = CancellationTokenSource = new CancellationTokenSource())
                    {
                        await CheckForUpdatesAndPermitChangesAsync();
                        if (!CancellationTokenSource.IsCancellationRequested && string.IsNullOrEmpty(Error))
                        {
                            await ImportChartAsync();
                            // A failure in the directory refresh is recorded in Error without
                            // being thrown, so the lock invalidation and the completion callback
                            // below still run.
                            await ValidateSencFileAsync();
                            fileLock.Invalidate();
                            UpdatesCompleted();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // e.ToString() includes the exception type and stack trace in the message shown to
                // the user, not just the message text.
                Error = ResourceStrings.GetString(461213) + e.ToString();
                CrashLogger.LogException(ErrorReport.FromException(ResourceStrings.GetString(461268), e));
            }
            finally
            {
                UpdateBusy = false;
                CheckCancelButtonState();
                CancellationTokenSource = null;
            }
            // Starts another full pass after a clean, uncancelled download; the loop then ends
            // when planning finds nothing left to download.
            if (string.IsNullOrEmpty(Error) && !_cancelled)
            {
                RunFullUpdateLoop();
            }
        }

        private async Task ValidateSencFileAsync()
        {
            try
            {
                await ChartDownloadService.RefreshCellDirectoryAsync(Context.Senc);
            }
            catch (Exception e)
            {
                Error = ResourceStrings.GetString(461313) + e.ToString();
                CrashLogger.LogException(ErrorReport.FromException(ResourceStrings.GetString(461392), e));
            }
        }

        /// <summary>
        /// The progress maximum is set to the plan's total size, so the byte-based handler fills
        /// the bar in bytes. The handler is removed in finally so repeated runs do not stack
        /// duplicate subscriptions.
        /// </summary>
        private async Task CheckForUpdatesAndPermitChangesAsync()
        {
            try
            {
                DownloadTransferProgress.ProgressChanged += DownloadProgressChangedHandler;
                MaximumProgress = UsablePermits.SumSize;
                await DownloadPlanAsync(DownloadTransferProgress);
            }
            catch (TaskCanceledException)
            {
                Error = string.Empty;
            }
            catch (OperationCanceledException)
            {
                Error = string.Empty;
            }
            catch (WebException e)
            {
                Error = "Someone messed up checking for chart updates! " + ExceptionHelper.GetErrorMessage(e);
            }
            catch (HttpRequestException e0)
            {
                Error = "Someone messed up checking for chart updates! " + ExtractInfoLessMessage(e0);
            }
            catch (Exception e)
            {
                Error = ResourceStrings.GetString(461213) + e.ToString();
                CrashLogger.LogException(ErrorReport.FromException(ResourceStrings.GetString(461392), e));
            }
            finally
            {
                DownloadTransferProgress.ProgressChanged -= DownloadProgressChangedHandler;
            }
        }

        /// <summary>
        /// Installs the downloaded cells using the current licence and reports file counts, which
        /// switches MaximumProgress from bytes to a count. It then cleans folders against the
        /// permit registry.
        /// </summary>
        private async Task ImportChartAsync()
        {
            try
            {
                PermitTransferProgress.ProgressChanged += DownloadProgressChangedHandler;
                CurrentProgressMessage = ResourceStrings.GetString(57508);
                await ChartDownloadService.InstallDownloadedCellsAsync(Context.Senc, Context.CurrentLicence.AKY, PermitTransferProgress, CancellationTokenSource.Token);
                CurrentProgressMessage = ResourceStrings.GetString(461476);
                FolderCleaner.CleanFolders(Context.ChartReconciliation.Store, Context.Senc, LicenceProvider);
                CurrentProgressMessage = string.Empty;
            }
            catch (TaskCanceledException)
            {
                Error = string.Empty;
            }
            catch (OperationCanceledException)
            {
                Error = string.Empty;
            }
            catch (Exception e)
            {
                Error = ResourceStrings.GetString(461539) + e.ToString();
                CrashLogger.LogException(ErrorReport.FromException(ResourceStrings.GetString(461392), e));
            }
            finally
            {
                PermitTransferProgress.ProgressChanged -= DownloadProgressChangedHandler;
            }
        }

        /// <summary>
        /// Builds a new installer and downloader on every call, using the configured timeout and
        /// concurrency. It reads CancellationTokenSource.Token, so it must run only while
        /// DownloadUpdatesAsync has the source set.
        /// </summary>
        private async Task DownloadPlanAsync(IProgress<DownloadProgress2> progressIndicator)
        {
            var pathResolver = new PathResolver(Context.Senc);
            var installer = new DirectoryInstaller(pathResolver);
            var downloader = new UpdateDownloader(Context.UcsClient, installer, pathResolver.TempDownloadFolder, AppSettings2.DownloadTimeout, AppSettings2.MaxConcurrentDownloads);
            PackageDecryptor decryptor = GetEncryptionContext();
            if (decryptor != null)
            {
                // The decryptor is registered under a key taken from resource strings and only
                // when GetEncryptionContext returns one.
                downloader.RegisterHandler(ResourceStrings.GetString(461584), decryptor);
            }
            await downloader.DownloadAllAsync(UsablePermits, CancellationTokenSource.Token, null, progressIndicator);
        }

        /// <summary>
        /// Overload chosen for DownloadTransferProgress by its DownloadProgress2 event type. It
        /// shows bytes received against the byte maximum and rounds the rate to whole kB/s, so 2560
        /// B/s becomes 2.5 and then 2 under the default round-half-to-even.
        /// </summary>
        private void DownloadProgressChangedHandler(object sender, DownloadProgress2 e)
        {
            CurrentProgress = e.BytesDownloaded;

            int currentRateInKBs = (int) Math.Round((double)((e.BytesDownloadedPerSecond / 1024d)));

            // Forces a collection when the managed heap estimate exceeds 300 × 1024 × 1024 =
            // 314,572,800 bytes.
            if (GC.GetTotalMemory(false) > (300 * 1024 * 1024)) GC.Collect();

            // The first value is the formatted DownloadSizeInBytes from planning, and the second
            // is the phrase built by FormatTimeRemaining.
            CurrentProgressMessage = String.Format("Downloading {0} of {1}. Speed : {2} (kB/s)", DownloadBytesDone(), FormatTimeRemaining(e.EstimatedTimeRemaining), currentRateInKBs);
        }

        /// <summary>
        /// Overload chosen for PermitTransferProgress by its ProgressCounter event type, so the
        /// progress bar tracks permit files rather than bytes.
        /// </summary>
        private void DownloadProgressChangedHandler(object sender, ProgressCounter e)
        {
            CurrentProgressMessage = string.Format("Progress {0:N0} of {1:N0} permit files", e.CurrentProgress, e.MaximumProgress);
            MaximumProgress = e.MaximumProgress;
            CurrentProgress = e.CurrentProgress;
        }

        #endregion

        #region Progress Indicators

        public String CurrentProgressMessage
        {
            get { return _currentProgressMessage; }
            set { SetProperty(ref _currentProgressMessage, value, "CurrentProgressMessage"); }
        }

        /// <summary>
        /// Zero gives an empty string. Above 110 minutes it shows rounded hours, so 111 minutes
        /// gives 1.85 and then "about 2 hours"; otherwise it shows rounded minutes, so 0.4 gives
        /// "less than a minute", 1.4 gives "about 1 minute" and 110 gives "about 110 minutes".
        /// </summary>
        private String FormatTimeRemaining(TimeSpan estimatedDownloadDuration)
        {
            if (estimatedDownloadDuration == TimeSpan.Zero)
            {
                return string.Empty;
            }
            double minutesRemainingAsDouble = estimatedDownloadDuration.TotalMinutes;
            if (minutesRemainingAsDouble > 110.0d)
            {
                int hoursRemainingAsInt = (int)Math.Round(minutesRemainingAsDouble / 60.0d);
                return string.Format("in about {0} hours", hoursRemainingAsInt);
            }
            else
            {
                int minutesRemainingAsInt = (int)(Math.Round(minutesRemainingAsDouble));
                if (minutesRemainingAsInt < 1)
                {
                    return "in less than a minute";
                }
                else
                    if (minutesRemainingAsInt == 1)
                    {
                        return "in about 1 minute";
                    }
                    else
                    {
                        return string.Format("in about {0} minutes", minutesRemainingAsInt);
                    }
            }
        }
        #endregion

        #region Update Cat and Permits Button

        /// <summary>
        /// False once a cancel is pending, so the button cannot be pressed twice; otherwise true
        /// only while a check or download is running.
        /// </summary>
        public Boolean CanCancel
        {
            get
            {
                if(Cancelling)
                {
                    return false;
                }
                if (UpdateBusy || CheckBusy)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Marks the request so the current step ends by setting _cancelled, and signals the token
        /// when a download holds one. The token source may already be disposed by the using block
        /// while the field still refers to it, which raises ObjectDisposedException here.
        /// </summary>
        internal void CancelUpdate()
        {
            if (UpdateBusy || CheckBusy)
            {
                    Cancelling = true;
            }
            if (this.CancellationTokenSource != null)
            { 
                if (UpdateBusy || CheckBusy)
                {
                    try
                    {
                        CancellationTokenSource.Cancel();
                    }
                    catch (ObjectDisposedException)
                    {
                        //No harm done
                    }
                }
            }
        }


        /// <summary>
        /// Setting this raises CanCancel and both update commands' can-execute only when the value
        /// actually changes.
        /// </summary>
        public bool CheckBusy
        {
            get
            {
                return _canDoBuyCommand;
            }
            set
            {
                if (SetProperty(ref _canDoBuyCommand, value, "CheckBusy"))
                {
                    OnPropertyChanged("CanCancel");
                    UpdateAllCommand.RaiseCanExecuteChanged();
                    UpdateCatsAndPermitsCommand.RaiseCanExecuteChanged();
                }
            }
        }
        public string Error
        {
            get { return _error; }
            set
            {
                SetProperty<string>(ref _error, value, "Error");
            }
        }

        private string DownloadBytesDone()
        {
            return NavAreaUtilities.FormatFileSize(DownloadSizeInBytes);
        }

        /// <summary>
        /// A plain field with no change notification; it is read by DownloadBytesDone for the
        /// progress message.
        /// </summary>
        public long DownloadSizeInBytes
        {
            get { return _downloadSizeInBytes; }
            set { _downloadSizeInBytes = value; }
        }

        /// <summary>
        /// A change re-evaluates the order and merge commands, which both require this flag and a
        /// non-empty SuggestedOrder.
        /// </summary>
        public Boolean BuysSuggested
        {
            get
            {
                return _buysSuggested;
            }
            set
            {
                if (SetProperty(ref _buysSuggested, value, "BuysSuggested"))
                {
                    OrderCommand.RaiseCanExecuteChanged();
                    MergeIntoOrderCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Assigning this raises no notification, so callers set BuysSuggested afterwards to
        /// trigger the command re-evaluation.
        /// </summary>
        public List<ChartLicenceOption> SuggestedOrder
        {
            get
            {
                return _suggestedOrder;
            }
            private set
            {
                _suggestedOrder = value;
            }
        }

        public string AddToOrderDescription
        {
            get
            {
                return _addToOrderDescription;
            }
            set { SetProperty(ref _addToOrderDescription, value, "AddToOrderDescription"); }
        }

        public bool Cancelling
        {
            get { return _cancelling; }
            set { if (SetProperty(ref _cancelling, value, "Cancelling")) OnPropertyChanged("CanCancel"); }
        }

        public bool ShowProgressAndCancel
        {
            get { return _showProgressAndCancel; }
            set {
                SetProperty(ref _showProgressAndCancel, value, "ShowProgressAndCancel");
            }
        }


        internal int FullLoopRetryCount
        {
            get { return _fullLoopRetryCount; }
            set { _fullLoopRetryCount = value; }
        }

        /// <summary>
        /// Together with the "greater than" check in RunFullUpdateLoop, this allows six passes per
        /// StartChartUpdate.
        /// </summary>
        public int MaxFullLoopRetries
        {
            get { return 5; }
        }

        public bool NoLicensedChartsToUpdate
        {
            get { return _noLicensedChartsToUpdate; }
            set { SetProperty(ref _noLicensedChartsToUpdate, value, "NoLicensedChartsToUpdate"); }
        }

        public bool UpdatesComplete
        {
            get { return _updatesComplete; }
            set { SetProperty(ref _updatesComplete, value, "UpdatesComplete"); }
        }

        public bool ShowProgressAndOutcome
        {
            get { return _showProgressAndOutcome; }
            set { SetProperty(ref _showProgressAndOutcome, value, "ShowProgressAndOutcome"); }
        }

        /// <summary>
        /// A change also raises CanCancel and reports this view model's busy state to the shared
        /// BusyTracker under ComponentKind.Option0.
        /// </summary>
        public bool UpdateBusy
        {
            get { return _updateBusy; }
            set {
                if (SetProperty(ref _updateBusy, value, "UpdateBusy"))
                {
                    OnPropertyChanged("CanCancel");
                    Busyness.UpdateEntry(ComponentKind.Option0, ResourceStrings.GetString(56920), this, value);
                }
            }
        }

        public long MaximumProgress
        {
            get { return _maximumProgress; }
            set { SetProperty(ref _maximumProgress, value, "MaximumProgress"); }
        }

        public long CurrentProgress
        {
            get { return _currentProgress; }
            set { SetProperty(ref _currentProgress, value, "CurrentProgress"); }
        }

        #endregion Update Cat and Permits Button

        #region Update All Buttons

        PermitRegistry LicenceProvider
        {
            get { return Context.ChartReconciliation.Permits; }
        }

        public string UpdateAllSizeString
        {
            get { return _updateAllSizeString; }
            set { SetProperty(ref _updateAllSizeString, value, "UpdateAllSizeString"); }
        }

        public string PermitsLastCheckedString
        {
            get { return _permitsLastCheckedString; }
            set { SetProperty(ref _permitsLastCheckedString, value, "PermitsLastCheckedString"); }
        }

        public RelayCommand2 UpdateAllCommand
        {
            get;
            private set;
        }

        public RelayCommand2 UpdateCatsAndPermitsCommand
        {
            get;
            private set;
        }

        public RelayCommand2 OrderCommand
        {
            get;
            private set;
        }

        public RelayCommand2 MergeIntoOrderCommand
        {
            get;
            private set;
        }

        private void DoUpdateCatsAndPermitsCommand()
        {
            StartRegardlessDownloadProcessAsync();
        }

        /// <summary>
        /// Disabled while this view model is checking or downloading, or while the tracker reports
        /// Option0 or Option3 busy.
        /// </summary>
        private bool AmIAllowedToDoTheThing()
        {
            if (UpdateBusy || CheckBusy)
            {
                return false;
            }
            if (Busyness.IsBusy(ComponentKind.Option0, ComponentKind.Option3))
            {
                return false;
            }
            return true;
        }

        private void DoUpdateAllCommand()
        {
            StartChartUpdate(ChartTask.CreateUpdateAll());
        }

        /// <summary>
        /// Adds one condition to the Update All check: the command is also disabled while
        /// UpdateStatus.ShowTick is true.
        /// </summary>
        private bool AmIAllowedToDoTheUpdateAllThing()
        {
            if (UpdateStatus.ShowTick)
            {
                return false;
            }
            if (UpdateBusy || CheckBusy)
            {
                return false;
            }
            if (Busyness.IsBusy(ComponentKind.Option0, ComponentKind.Option3))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the order for the task's purpose with the suggestions, then clears them. The
        /// list is cleared before the flag, so the command re-evaluation triggered by BuysSuggested
        /// sees an empty list.
        /// </summary>
        private void orderButton_Click()
        {
            ChartOrdering.ReplaceOrder(ChartTask.Purpose, SuggestedOrder);
            SuggestedOrder = new List<ChartLicenceOption>();
            BuysSuggested = false;
        }

        private bool AmIAllowedToDoTheOrderThing()

        {
            if(BuysSuggested)
            {
                if(SuggestedOrder.Any())
                {
                    return true;
                }
            }
            return false;
        }

        private void mergeIntoOrder_Click()
        {
            ChartOrdering.MergeIntoOrder(ChartTask.Purpose, SuggestedOrder);
            SuggestedOrder = new List<ChartLicenceOption>();
            BuysSuggested = false;
        }

        /// <summary>
        /// Merging also needs an existing order in ChartOrdering, which the replace command does
        /// not require.
        /// </summary>
        private bool AmIAllowedToDoTheMergeIntoOrderThing()
        {
            if (BuysSuggested)
            {
                if (SuggestedOrder.Any())
                {
                    if(ChartOrdering.HasOrder)
                    { 
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The flags follow from two facts. With no updated versions and some up-to-date cells,
        /// UpdatesComplete is set; with no updated versions and no up-to-date cells,
        /// NoLicensedChartsToUpdate is set; any updated version clears both.
        /// </summary>
        private void GetCacheStatusOfAllCharts()
        {
            var ReEvaluate = Context.ChartReconciliation.SelectPublications(ChartTask.GetRegion());
            UsablePermits = ReEvaluate.CreatePlan(GetEncryptionContext(), false);
            DownloadSizeInBytes = UsablePermits.SumSize;
            bool anyUpdatedVersions = ReEvaluate.UpdatedVersions.Any();
            bool anyDownloads = UsablePermits.Any();
            UpdatesComplete = (anyUpdatedVersions == false && ReEvaluate.UpToDateCells.Any());
            NoLicensedChartsToUpdate = (anyUpdatedVersions == false && ReEvaluate.UpToDateCells.Any() == false);
            var sugg = new LicenceSummaryBuilder(ReEvaluate, LicenceProvider, PricingConfig.LicencePeriod, ChartTask.GetMissingLicenceMode(), Context.ChartReconciliation.Store.GetDocument(ProductGuids.ThirdTypeId));
            if (!sugg.Summaries.Any())
            {
                // The progress and cancel area stays visible only if there is something to
                // download or an error to show.
                ShowProgressAndCancel = anyDownloads || string.IsNullOrEmpty(Error) == false;
                BuysSuggested = false;
                return;
            }

            var summaries = sugg.Summaries;
            // Route suggestions are applied only for route tasks, when the setting is on and no
            // local outlines exist. A summary is marked suggested and included when its name is
            // among the suggested units, and names containing the excluded resource text are left
            // unchanged.
            if (ChartTask.ForRoute)
            { 
                if (AppSettings2.SuggestRouteCells)
                {
                    if (!Context.ChartReconciliation.HasLocalOutlines())
                    {

                        var algo = new CellSuggester(ChartTask.GetRegion(),
                                NewExistingUserKeyOrderSummaries(), Length2.FromNullable(500d));

                        if (algo.SuggestionMade)
                        {
                            var names = algo.Suggested.Select(x => x.Unit).Distinct();
                            foreach (var item in summaries
                               .Where(x => x.Name.Contains(ResourceStrings.GetString(18806)) == false))
                            {
                                item.Suggested = names.Contains(item.Name);
                                item.Included = item.Suggested;
                            }
                        }
                    }
                }
            }
            // The description text depends on the missing-licence mode, and the summary count is
            // substituted into the chosen format.
            if (ChartTask.GetMissingLicenceMode() == LicenceSummaryBuilder.MissingLicenceMode.Exclude)
            {
                AddToOrderDescription = string.Format(ResourceStrings.GetString(57069), summaries.Count);
            }
            else
            {
                AddToOrderDescription = string.Format(ResourceStrings.GetString(57227), summaries.Count);
            }

            SuggestedOrder = summaries;
            BuysSuggested = true;
            ShowProgressAndCancel = anyDownloads || string.IsNullOrEmpty(Error) == false;
        }

        #endregion Update All Buttons

        #region Weird Lamba's

        /// <summary>
        /// Creates the decryptor once, and on later calls resets its vector from the current user
        /// permit and registry, so a licence change between runs is picked up.
        /// </summary>
        private PackageDecryptor GetEncryptionContext()
        {
            if (_packageDecryptor == null)
            {
                _packageDecryptor = NavAreaUtilities.CreateEncryptionContext(Context.CurrentLicence.UserPermit, LicenceProvider);
            }
            else
            {
                NavAreaUtilities.SetEncryptionVector(_packageDecryptor, Context.CurrentLicence.UserPermit, LicenceProvider);
            }
            return _packageDecryptor;
        }

        /// <summary>
        /// Removes every occurrence of the literal prefix, so "Exception occured: timeout" becomes
        /// "timeout".
        /// </summary>
        private string ExtractInfoLessMessage(HttpRequestException exception)
        {
            return exception.Message.Replace("Exception occured: ", "");
        }

        #endregion

        [System.Runtime.InteropServices.ComVisible(false)]
        public delegate void CompletionCallback();
    }
}
