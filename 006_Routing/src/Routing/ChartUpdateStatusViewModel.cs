/*
 * Turns licence state, the contents of the local chart store and the status of a group of updater
 * items into the text, confidence level and tick or refresh flags that a bound view shows. The
 * constructor copies the updater list, optionally keeps a second copy as the set that must finish,
 * and subscribes to the shared busy tracker and to the static UpdateChecker status event. Status
 * events shrink that set, and once it is empty and Busy is false the charts-on-route callback
 * runs. RefreshStatus rebuilds the display fields from an UpdateReport, and Apply hands a new
 * ChartTask to the download handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using OBBEBEX;
using OBBEBEX.Enums;

namespace Routing
{
    /// <summary>
    /// User-interface state representing the status of a group of updaters
    /// for the secure chart database.
    /// </summary>
    internal class ChartUpdateStatusViewModel : NotifyPropertyChangedBase, IUpdateItem
    {
        /// <summary>
        /// Shared busy tracker; IsEnabled reads it on every get, and its BusyChanged event is
        /// forwarded as a property change.
        /// </summary>
        private readonly BusyTracker busynessSharer;
        private readonly DownloadRequestHandler startDownload;
        /// <summary>
        /// Callback run by NotifyChartsIfReady once no required updater is pending and Busy is
        /// false.
        /// </summary>
        private Action updateChartsOnRoute;
        private string toolTip;
        private bool busy;
        private string smallText = string.Empty;
        private string downloadSize = string.Empty;
        private UpdateConfidence updateConfidence = UpdateConfidence.Warning;
        private bool showTick;
        private bool showRefresh;
        private readonly LicenseManager knowledge;
        /// <summary>
        /// Copy of the updaters given to the constructor; it filters status events and feeds
        /// FindUpdateState and UpdateTracker.
        /// </summary>
        private readonly List< IAsyncItem > relevantUpdaters;
        /// <summary>
        /// Updaters still to report Completed; it stays empty when the constructor was told not to
        /// require all to complete.
        /// </summary>
        private readonly List< IAsyncItem > updatersRequiredComplete;
        private StatusViewModel busyness;
        /// <summary>
        /// Replaced with a tracker over the current permits, updaters and store whenever
        /// RefreshStatus gets as far as building a plan.
        /// </summary>
        private UpdateTracker updateTracker = new UpdateTracker();

        /// <summary>
        /// Fills sample display values only while a designer is running; otherwise every field
        /// keeps its initializer or default, so the updater lists, tracker, licence manager and
        /// callback stay null.
        /// </summary>
        public ChartUpdateStatusViewModel()
        {
            if ( DesignerProperties.GetIsInDesignMode( new DependencyObject() ) )
            {
                Busy           = true;
                SmallText      = ResourceStrings.GetString(58120);
                DownloadSize   = ResourceStrings.GetString(58109);
                UpdateConfidence          = UpdateConfidence.Warning;
            }
        }

        /// <summary>
        /// Display the UI component for a given group of updaters.
        /// </summary>
        public ChartUpdateStatusViewModel( LicenseManager licenseManager, List< IAsyncItem > updaters, DownloadRequestHandler downloadHandler, BusyTracker busyTracker, StatusViewModel statusViewModel, Action chartsOnRouteUpdater, bool requireAllComplete )
        {
            UpdateChartsOnRoute = chartsOnRouteUpdater;

            this.busynessSharer = busyTracker;
            // Lets any busy change reach bindings even though IsEnabled has no backing field.
            this.BusynessSharer.BusyChanged += BusynessSharer_BusynessReconfigured;
            this.startDownload = downloadHandler;

            // Touches only display properties, so it can run before the licence manager is stored.
            SetDefaultFieldText();

            knowledge = licenseManager;
            busyness = statusViewModel;
            // A new list, so later changes to the caller's list do not change which updaters count
            // here.
            relevantUpdaters = new List< IAsyncItem >( updaters );
            // With true, the callback waits until every updater has reported Completed; with
            // false, any status event from a relevant updater can trigger it.
            if ( requireAllComplete )
                updatersRequiredComplete = new List< IAsyncItem >( updaters );
            else
                updatersRequiredComplete = new List< IAsyncItem >();
            // Static event, so events from every updater arrive here and updaterDone filters them.
            UpdateChecker.UpdateStatusChanged += updaterDone;
        }

        #region UI Context Properties

        public BusyTracker BusynessSharer
        {
            get
            {
                return busynessSharer;
            }
        }

        public DownloadRequestHandler StartDownload
        {
            get
            {
                return startDownload;
            }
        }

        private Action UpdateChartsOnRoute
        {
            get
            {
                return updateChartsOnRoute;
            }
            set
            {
                updateChartsOnRoute = value;
            }
        }

        private void SetDefaultFieldText()
        {
            SmallText      = ResourceStrings.GetString(58301);
            DownloadSize   = ResourceStrings.GetString(35462);
            ToolTip        = ResourceStrings.GetString(58322);
        }

        /// <summary>
        /// Starts a download by passing a freshly created ChartTask to the handler supplied at
        /// construction.
        /// </summary>
        public void Apply()
        {
            StartDownload.Invoke(ChartTask.Create());
        }

        /// <summary>
        /// While the required set is non-empty, only Completed events from its members count; for
        /// example, with A, B and C required, A's completion leaves two and returns, and C's
        /// completion after B empties the set and calls NotifyChartsIfReady. Once the set is empty,
        /// any event kind from a relevant updater calls it.
        /// </summary>
        private void updaterDone(IAsyncItem sender, UpdateChecker.UpdateEventKind results)
        {
            if (this.UpdatersRequiredComplete.Any())
            {
                if (results != UpdateChecker.UpdateEventKind.Completed)
                    return;

                if (!this.UpdatersRequiredComplete.Contains(sender))
                    return;

                // Removes one occurrence, so an updater listed twice must report Completed twice.
                this.UpdatersRequiredComplete.Remove(sender);

                if (this.UpdatersRequiredComplete.Any())
                    return;

                NotifyChartsIfReady();
                return;
            }

            if (this.RelevantUpdaters.Contains(sender))
            {
                NotifyChartsIfReady();
            }
        }

        /// <summary>
        /// Two guards: nothing runs while a required updater is outstanding or while Busy is true.
        /// </summary>
        internal void NotifyChartsIfReady()
        {
            if (this.UpdatersRequiredComplete.Any())
                return;

            if (Busy) return;

            UpdateChartsOnRoute.Invoke();
        }

        /// <summary>
        /// True when either the ThirdTypeId or the FifthTypeId document is in the store.
        /// </summary>
        private bool weHaveWhatWeShouldHave()
        {
            DocumentStore store = Knowledge.ChartReconciliation.Store;
            if (!store.Exists(ProductGuids.ThirdTypeId))
                return store.Exists(ProductGuids.FifthTypeId);
            return true;
        }

        private bool localDbIsRelevantToCheckFiles()
        {
            return Knowledge.ChartReconciliation.Store.Exists(ProductGuids.ThirdTypeId);
        }

        /// <summary>
        /// Error state shown when the primary data is missing or only a local outline exists; the
        /// refresh button is hidden when the licence suppresses holdings.
        /// </summary>
        private void initiateUpdateCheckResult()
        {
            if (Knowledge.CurrentLicence.SuppressAvcsHoldings)
            {
                this.ToolTip = ResourceStrings.GetString(59582);
                this.ShowRefresh = false;
            }
            else
            {
                this.ToolTip = ResourceStrings.GetString(58856);
                this.ShowRefresh = true;
            }
            this.SmallText = ResourceStrings.GetString(58996);
            this.DownloadSize = string.Empty;
            this.ShowTick = false;

            this.UpdateConfidence = UpdateConfidence.Error;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failing one sets the fields and returns: not
        /// activated gives default text, neither document gives the no-local-system state, a
        /// FifthTypeId document without a ThirdTypeId one gives the clearing-cache state, and a
        /// missing primary gives the update-check state. Only then is a plan built.
        /// </summary>
        internal void RefreshStatus(UpdateReport report)
        {
            if (!Knowledge.CurrentLicence.IsActivated)
            {
                SetDefaultFieldText();
                return;
            }

            PermitRegistry permits = this.knowledge.ChartReconciliation.Permits;
            if (!weHaveWhatWeShouldHave())
            {
                updateUINoLocalAvcsSystem();
                return;
            }

            if (!localDbIsRelevantToCheckFiles())
            {
                uiClearingCacheState();
                return;
            }

            if (this.knowledge.ChartReconciliation.IsPrimaryMissingOrLocalOutline())
            {
                initiateUpdateCheckResult();
                return;
            }

            // The decryption context from the user permit and permit registry is what lets the
            // report build its plan.
            PackageDecryptor decryptor = NavAreaUtilities.CreateEncryptionContext(Knowledge.CurrentLicence.UserPermit, permits);

            EntryList cellsRequiringUpdate = report.CreatePlan(decryptor, false);

            this.updateTracker = new UpdateTracker(permits, RelevantUpdaters, this.knowledge.ChartReconciliation.Store);

            // The pending-update branch shows the summed size of the plan entries and leaves both
            // tick and refresh hidden.
            if (report.CellsRequiringUpdate.Any())
            {
                SmallText = ResourceStrings.GetString(58513);

                long downloadBytes = GeneralExtensions2.SumSize(cellsRequiringUpdate);

                // The byte count is still computed but not shown when holdings are suppressed.
                if (Knowledge.CurrentLicence.SuppressAvcsHoldings)
                    DownloadSize = string.Empty;
                else
                    DownloadSize = NavAreaUtilities.FormatFileSize(downloadBytes);

                // Only an Error from the updaters keeps Error; Warning and UpToDate both show
                // Warning here, since downloads are outstanding.
                if(FindUpdateState() == UpdateConfidence.Error)
                {
                    ToolTip = ResourceStrings.GetString(58540);
                    UpdateConfidence = UpdateConfidence.Error;
                }
                else
                {
                    ToolTip = ResourceStrings.GetString(58672);
                    UpdateConfidence = UpdateConfidence.Warning;
                }

                ShowTick = false;
                ShowRefresh = false;
                return;
            }

            // No cells need updating, so the result depends on licence summaries and the updaters'
            // combined state.
            ToolTip = ResourceStrings.GetString(59705);

            Guid workWeNeedConcludingID = ProductGuids.ThirdTypeId;

            // Summaries cover the report, current permits and licence period, include missing
            // licences, and use the ThirdTypeId document; any summary means there is something to
            // prompt about.
            LicenceSummaryBuilder promptAbout = new LicenceSummaryBuilder(report,
                Knowledge.ChartReconciliation.Permits, PricingConfig.LicencePeriod, LicenceSummaryBuilder.MissingLicenceMode.Include, Knowledge.ChartReconciliation.Store.GetDocument(workWeNeedConcludingID));

            bool completedAndWeCareButCantHaveMoreToDownload = promptAbout.Summaries.Any();
            UpdateConfidence newStatus = this.FindUpdateState();

            SmallText = completedAndWeCareButCantHaveMoreToDownload ? ResourceStrings.GetString(59770) : ResourceStrings.GetString(58492);
            DownloadSize = string.Empty;
            // UpToDate with no summaries shows the tick and stays UpToDate; UpToDate with
            // summaries shows neither flag and becomes Warning; any other state keeps its value
            // and shows refresh only when there are no summaries.
            if (newStatus == UpdateConfidence.UpToDate)
            {
                ShowTick = !completedAndWeCareButCantHaveMoreToDownload;
                ShowRefresh = false;
                newStatus = completedAndWeCareButCantHaveMoreToDownload ? UpdateConfidence.Warning : UpdateConfidence.UpToDate;
            }
            else
            {
                ShowRefresh = !completedAndWeCareButCantHaveMoreToDownload;
                ShowTick = false;
            }

            UpdateConfidence = newStatus;
        }

        public string ToolTip
        {
            get
            {
                return toolTip;
            }

            set
            {
                // Each setter goes through SetProperty from the base class, with a name read from
                // ResourceStrings.
                bool didSet = SetProperty< string >(ref toolTip, value, ResourceStrings.GetString(22436));
            }
        }

        /// <summary>
        /// Combines the updaters' states with Error over Warning over UpToDate; for example
        /// {UpToDate, Warning} gives Warning, and an empty list gives UpToDate.
        /// </summary>
        private UpdateConfidence FindUpdateState()
        {
            // Any item that is not a ChartSyncItem is read as an UpdateCheckCommand, and the lazy
            // sequence is evaluated again for each Contains call.
            IEnumerable< UpdateConfidence > states = RelevantUpdaters.Select(updater => updater is ChartSyncItem
                ? (updater as ChartSyncItem).UpdateConfidence
                : (updater as UpdateCheckCommand).UpdateConfidence);

            if (states.Contains(UpdateConfidence.Error))
                return UpdateConfidence.Error;

            if (states.Contains(UpdateConfidence.Warning))
                return UpdateConfidence.Warning;

            return UpdateConfidence.UpToDate;
        }

        /// <summary>
        /// Error state for a store holding neither document; refresh is offered.
        /// </summary>
        private void updateUINoLocalAvcsSystem()
        {
            ToolTip = ResourceStrings.GetString(59281);
            SmallText = ResourceStrings.GetString(59390);
            DownloadSize = string.Empty;

            UpdateConfidence = UpdateConfidence.Error;

            ShowTick = false;
            ShowRefresh = true;
        }

        /// <summary>
        /// Error state for a store holding the FifthTypeId document without the ThirdTypeId one;
        /// refresh is offered.
        /// </summary>
        private void uiClearingCacheState()
        {
            ToolTip = ResourceStrings.GetString(59417);
            SmallText = ResourceStrings.GetString(59482);

            DownloadSize = string.Empty;

            UpdateConfidence = UpdateConfidence.Error;

            ShowTick = false;
            ShowRefresh = true;
        }

        public bool Busy
        {
            get
            {
                return busy;
            }

            set
            {
                bool didSet = SetProperty< bool >(ref busy, value, ResourceStrings.GetString(4655));
            }
        }

        public string SmallText
        {
            get
            {
                return smallText;
            }

            set
            {
                bool didSet = SetProperty< string >(ref smallText, value, ResourceStrings.GetString(51209));
            }
        }

        public string DownloadSize
        {
            get
            {
                return downloadSize;
            }

            set
            {
                SetProperty< string >(ref downloadSize, value, ResourceStrings.GetString(59517));
            }
        }

        public UpdateConfidence UpdateConfidence
        {
            get
            {
                return updateConfidence;
            }

            set
            {
                bool didSet = SetProperty< UpdateConfidence >(ref updateConfidence, value, ResourceStrings.GetString(51228));
            }
        }

        public bool ShowTick
        {
            get
            {
                return showTick;
            }

            set
            {
                SetProperty< bool >(ref showTick, value, ResourceStrings.GetString(59542));
            }
        }

        public bool ShowRefresh
        {
            get
            {
                return showRefresh;
            }

            set
            {
                bool didSet = SetProperty< bool >(ref showRefresh, value, ResourceStrings.GetString(59559));
            }
        }

        /// <summary>
        /// Disabled while the tracker reports either of the two component kinds busy; computed on
        /// each read.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return !this.BusynessSharer.IsBusy(ComponentKind.Option0, ComponentKind.Option3);
            }
        }

        public LicenseManager Knowledge
        {
            get
            {
                return knowledge;
            }
        }

        public List< IAsyncItem > RelevantUpdaters
        {
            get
            {
                return relevantUpdaters;
            }
        }

        public List< IAsyncItem > UpdatersRequiredComplete
        {
            get
            {
                return updatersRequiredComplete;
            }
        }

        /// <summary>
        /// Ignores the sender, kind and flag and raises one change notification for every busy
        /// change.
        /// </summary>
        private void BusynessSharer_BusynessReconfigured( object sender, ComponentKind e, bool r )
        {
            OnPropertyChanged(ResourceStrings.GetString(8484));
        }

        #endregion

        /// <summary>
        /// Receives the ChartTask that Apply creates.
        /// </summary>
        public delegate void DownloadRequestHandler(ChartTask chartTask);
    }
}
