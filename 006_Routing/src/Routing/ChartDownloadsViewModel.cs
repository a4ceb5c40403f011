/*
 * Builds and holds the child view models behind a chart-downloads screen, wiring them to one
 * shared licence manager, busy tracker, messenger and status view model. The full constructor
 * creates catalogue tiles through a registry, a permits summary, import, export, holdings,
 * catalogue, ordering and update view models, and collects each tile's updater into one list
 * shared by the update view models. Several members are built only when the current licence
 * doesn't suppress AVCS holdings, so they can stay null. StartUpdates runs a fixed refresh
 * sequence and ends by sending a summary of holdings and permits through the messenger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class ChartDownloadsViewModel : NotifyPropertyChangedBase
    {
        private StatusViewModel _status;
        private LicenseManager _objectsKnowledge;

        /// <summary>
        /// Parameterless constructor for the designer; outside design mode it sets nothing, so
        /// every view model property stays null.
        /// </summary>
        public ChartDownloadsViewModel()
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                // Placeholder instances give design-time bindings something to show.
                MainCatalogueTileVM = new DesignTimeCatalogueEntry();
                AioCatalogueTileVM = new DesignTimeCatalogueEntry();
                NoaaCatalogueTileVM = new DesignTimeCatalogueEntry();
                PermitsTileVM = new ReconciliationSummary();
                GetChartsForVM = new ChartUpdateViewModel();
                OrderVM = new ChartPurchaseViewModel();
                MakeExchangeSetVM = new ExportViewModel();
                EncCatalogueVM = new CatalogueReconciliationViewModel();
            }
        }

        public ChartDownloadsViewModel(WindowMessenger messenger, BusyTracker busySharer, LicenseManager knowledge, UpdateStatus2.DownloadRequestHandler downloadRequestHandler, StatusViewModel status, EventDispatcher chartSource, ClassRegistry registry, Action launchPermits, Action<bool> toggleNaviNight)
        {
            // The handler captures this view model, so the licence manager keeps it reachable
            // while subscribed; each licence change re-raises three property notifications so
            // bound display flags are re-read.
            knowledge.LicenceChanged += licence => RaiseDisplayOptionsChanged();

            _status = status;
            BusySharer = busySharer;
            Knowledge = knowledge;
            Mercury = messenger;

            // One list instance collects the updaters in order main, Aio, optional Noaa, then
            // permits, and is handed to both UpdateStatus2 and ChartUpdateViewModel.
            var tiles = new List<IAsyncItem>();

            // The factory is passed to the registry instead of constructing directly, so the
            // registry decides whether a new entry is built.
            MainCatalogueTileVM = registry.GetOrAdd(() => new PrimaryCatalogueEntry(knowledge, chartSource));
            tiles.Add(MainCatalogueTileVM.Updater);
            AioCatalogueTileVM = registry.GetOrAdd(() => new DefaultCatalogueEntry(knowledge, chartSource));
            tiles.Add(AioCatalogueTileVM.Updater);
            // When this setting is off NoaaCatalogueTileVM stays null, which is why
            // LetMainUpdaterKnowProductsHaveChanged uses null-conditional calls.
            if (AppSettings2.ShowNoaaChartImportOption)
            {
                NoaaCatalogueTileVM = registry.GetOrAdd(() => new SecondaryCatalogueEntry(knowledge, chartSource));
                tiles.Add(NoaaCatalogueTileVM.Updater);
            }

            PermitsTileVM = new ReconciliationSummary(knowledge);
            tiles.Add(PermitsTileVM.Updater);
            // The licence is read only here, at construction; with holdings suppressed,
            // MakeExchangeSetVM, UpdateAllChartsTileVM and GetChartsForVM remain null.
            if (!Knowledge.CurrentLicence.SuppressAvcsHoldings)
            {
                MakeExchangeSetVM = new ExportViewModel(Knowledge, BusySharer);
            }
            // NotifyUpdated is passed as the callback the import view model can use to announce
            // installed changes.
            InstallFromDiskVM = new ImportViewModel(Knowledge, BusySharer, NotifyUpdated);
            UpdateChecker.RegisterUpdater(new InstallTabViewModel(launchPermits, InstallFromDiskVM));

            ChartsListVM = new HoldingsViewModel(messenger, Knowledge, Knowledge.ChartReconciliation);
            EncCatalogueVM = new CatalogueReconciliationViewModel(Knowledge, messenger);

            if (!Knowledge.CurrentLicence.SuppressAvcsHoldings)
            {
                // Must be built before GetChartsForVM, which receives it in its constructor.
                UpdateAllChartsTileVM = new UpdateStatus2(Knowledge, tiles, downloadRequestHandler, BusySharer, _status, AppSettings2.InteruptAvcsDownloadOnError);
            }
            // OrderVM is created regardless of licence and also stored on the licence manager, and
            // it must exist before GetChartsForVM takes it.
            OrderVM = new ChartPurchaseViewModel(Knowledge, Mercury, BusySharer, _status, toggleNaviNight);
            knowledge.ChartOrdering = OrderVM;

            if (!Knowledge.CurrentLicence.SuppressAvcsHoldings)
            {
                GetChartsForVM = new ChartUpdateViewModel(Knowledge, Mercury, NotifyUpdated, tiles, BusySharer, _status, OrderVM, UpdateAllChartsTileVM);
            }
        }

        private void RaiseDisplayOptionsChanged()
        {
            OnPropertyChanged(ResourceStrings.GetString(52122));
            OnPropertyChanged(ResourceStrings.GetString(52183));
            OnPropertyChanged(ResourceStrings.GetString(52240));
        }

        /// <summary>
        /// Pushes the current reconciliation store into each catalogue tile that exists;
        /// StartUpdates runs this through Task.Run.
        /// </summary>
        private void LetMainUpdaterKnowProductsHaveChanged()
        {
            var store = Knowledge.ChartReconciliation.Store;
            MainCatalogueTileVM?.ApplyCatalogue(store);
            AioCatalogueTileVM?.ApplyCatalogue(store);
            NoaaCatalogueTileVM?.ApplyCatalogue(store);
        }

        /// <summary>
        /// Being async void, callers can't await it; any exception from the awaited steps is caught
        /// and logged under "RefreshCharts".
        /// </summary>
        internal async void StartUpdates()
        {
            try
            {
                Knowledge.Completed += InformAnythingOfUpdates;
                // The repository is reinitialized first so the holdings list and later steps read
                // fresh data.
                Knowledge.ChartReconciliation.ReinitializeRepository();

                ChartsListVM.WorkingHard = true;
                // Task.Run with a Task-returning lambda unwraps it, so this await waits for
                // RefreshAsync itself to finish.
                await Task.Run(() => ConvertInstalledChartDataIntoList());

                await Task.Run(() => CheckENCsProcessedAndGenerateWreckMarker());
                // A summary refresh is skipped while the permits tile is already busy.
                if (!PermitsTileVM.Busy)
                {
                    PermitsTileVM.RefreshSummary();
                }

                await Task.Run(() => LetMainUpdaterKnowProductsHaveChanged());

                // Called without await, so the status refresh may still be running when
                // LogChartState starts.
                UpdateAllChartsTileVM?.RefreshStatusAsync(true);

                await LogChartState();

            }
            catch (Exception ex)
            {
                CrashLogger.LogException("RefreshCharts", ex);
            }
        }

        /// <summary>
        /// Builds and queues the chart-state message off the calling thread.
        /// </summary>
        private async Task LogChartState()
        {
            await Task.Run(() => HandleEvaluatedOventParameters());
        }

        /// <summary>
        /// True when the chart update view model is updating or checking, or the disk import is
        /// busy; a null view model counts as not busy.
        /// </summary>
        internal bool BusyUpdating
        {
            get
            {
                if (null != GetChartsForVM && (GetChartsForVM.UpdateBusy || GetChartsForVM.CheckBusy)) return true;
                if (null != InstallFromDiskVM && InstallFromDiskVM.Busy) return true;
                return false;
            }
        }

        /// <summary>
        /// Hooked to the licence manager's Completed event in StartUpdates.
        /// </summary>
        private void InformAnythingOfUpdates()
        {
            Mercury.SendText("ChartManager.InformAnythingOfUpdates()");
        }

        private Task ConvertInstalledChartDataIntoList()
        {
            return ChartsListVM.RefreshAsync();
        }

        private void CheckENCsProcessedAndGenerateWreckMarker()
        {
            EncCatalogueVM.LoadCatalogue();
        }

        private void HandleEvaluatedOventParameters()
        {
            // Collects cell names of holdings entries whose IsUpdated is false; an empty list
            // joins to an empty string.
            var installed = ChartsListVM.List.Where(a => !a.IsUpdated).Select(a => a.CellName);
            var available = string.Join(",",installed);
            var time = DateTimeOffset.UtcNow;
            // AddMonths clamps the day, so from the 31st of a month the limit lands on the last
            // day of a shorter following month.
            var limit = time.AddMonths(1);
            var notRenewed =
                string.Join(",",
                            Knowledge.ChartReconciliation.Permits.PermitsExpiredBefore(limit).Select(permit => permit.Key));

            var shortText = string.Join(",",
                                        Knowledge.ChartReconciliation.Permits.PermitsExpiringOnOrAfter(DateTimeOffset.UtcNow).Select(permit => permit.Key));

            // Three comma-joined fields follow the message: keys from
            // PermitsExpiringOnOrAfter(now), keys from PermitsExpiredBefore(one month ahead), and
            // the not-updated cell names.
            Mercury.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(52619))
                                  .AddField(ResourceStrings.GetString(30411), shortText)
                                  .AddField(ResourceStrings.GetString(52668), notRenewed)
                                  .AddField(ResourceStrings.GetString(52685), available)
                );
        }

        #region Interface for ViewModel

        public BusyTracker BusySharer { get; }

        /// <summary>
        /// Settable, unlike the other services, and read directly by every display flag below.
        /// </summary>
        public LicenseManager Knowledge
        {
            get { return _objectsKnowledge; }
            set { _objectsKnowledge = value; }
        }

        public WindowMessenger Mercury { get; }

        /// <summary>
        /// Mirrors the exchange-set flag, so both panes show and hide together.
        /// </summary>
        public bool ShouldDisplayChartDownloadPane
        {
            get { return ShouldDisplayMakeExchangeSet; }
        }
        
        /// <summary>
        /// True only when the AVCS data source is enabled and the licence doesn't suppress
        /// holdings.
        /// </summary>
        public bool ShouldDisplayMakeExchangeSet
        {
            get
            {
                if (!Knowledge.AvcsDataSourceEnabled) return false;
                if (Knowledge.CurrentLicence.SuppressAvcsHoldings) return false;
                return true;
            }
        }

        /// <summary>
        /// Same two conditions as ShouldDisplayMakeExchangeSet, evaluated separately.
        /// </summary>
        public bool ShouldDisplayCatalogueTab
        {
            get {
                if (!Knowledge.AvcsDataSourceEnabled) return false;
                if (Knowledge.CurrentLicence.SuppressAvcsHoldings) return false;
                return true;
            }
        }

        /// <summary>
        /// Each view model property is set through SetProperty on the base class rather than by
        /// direct field assignment.
        /// </summary>
        public CatalogueEntryBase MainCatalogueTileVM
        {
            get { return _mainCatalogueTileVM; }
            set { this.SetProperty(ref _mainCatalogueTileVM, value); }
        }

        public CatalogueEntryBase AioCatalogueTileVM
        {
            get { return _aioCatalogueTileVM; }
            set { this.SetProperty(ref _aioCatalogueTileVM, value); }
        }

        public CatalogueEntryBase NoaaCatalogueTileVM
        {
            get { return _NoaaCatalogueTileVM; }
            set { this.SetProperty(ref _NoaaCatalogueTileVM, value); }
        }

        public UpdateStatus2 UpdateAllChartsTileVM
        {
            get { return _updateAllChartsTileVM; }
            set { this.SetProperty(ref _updateAllChartsTileVM, value); }
        }

        public ChartUpdateViewModel GetChartsForVM
        {
            get { return _getChartsForVM; }
            set { this.SetProperty(ref _getChartsForVM, value); }
        }

        public ChartPurchaseViewModel OrderVM
        {
            get
            {
                return _orderVM;
            }
            set { this.SetProperty(ref _orderVM, value); }
        }

        public ReconciliationSummary PermitsTileVM
        {
            get { return _permitsTileVM; }
            set { this.SetProperty(ref _permitsTileVM, value); }
        }

        public ExportViewModel MakeExchangeSetVM
        {
            get { return _makeExchangeSetVM; }
            set { this.SetProperty(ref _makeExchangeSetVM, value); }
        }

        public ImportViewModel InstallFromDiskVM
        {
            get { return _installFromDiskVM; }
            set { this.SetProperty(ref _installFromDiskVM, value); }
        }

        public HoldingsViewModel ChartsListVM
        {
            get { return _chartsListVM; }
            set { this.SetProperty(ref _chartsListVM, value); }
        }

        public CatalogueReconciliationViewModel EncCatalogueVM
        {
            get { return _encCatalogueVM; }
            set { this.SetProperty(ref _encCatalogueVM, value); }
        }

        /// <summary>
        /// Failures are written to the crash log as "UpdateCharts" instead of propagating, so the
        /// view models calling this callback aren't interrupted.
        /// </summary>
        public void NotifyUpdated()
        {
            try
            {
                Mercury.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(52486)));
            }
            catch (Exception ex)
            {
                CrashLogger.WriteToFile(ErrorReport.FromException("UpdateCharts", ex));
            }
        }

        #endregion

        #region Private Stuff
        /// <summary>
        /// Backing fields for the properties above; any left unset by the constructor stays null.
        /// </summary>
        CatalogueEntryBase _mainCatalogueTileVM;
        CatalogueEntryBase _aioCatalogueTileVM;
        CatalogueEntryBase _NoaaCatalogueTileVM;
        UpdateStatus2 _updateAllChartsTileVM;
        ChartUpdateViewModel _getChartsForVM;
        ChartPurchaseViewModel _orderVM;
        ReconciliationSummary _permitsTileVM;
        ExportViewModel _makeExchangeSetVM;
        ImportViewModel _installFromDiskVM;
        HoldingsViewModel _chartsListVM;
        CatalogueReconciliationViewModel _encCatalogueVM;
        #endregion
    }
}
