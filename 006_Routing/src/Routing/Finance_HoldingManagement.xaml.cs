/*
 * Builds the list of charts shown for holdings management by merging the charts installed on disk
 * with the permit registry, then marks each entry with its update status from the catalog's
 * publications. RefreshAsync loads that list, and a PDF holding report can be saved from it. The
 * WorkingHard flag is shared by both paths: while it is true the report command is disabled and
 * update events are ignored. The interface methods do not change the list; they only send messages
 * through the messenger.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using OBBEBEX.Charts;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class HoldingsViewModel : NotifyPropertyChangedBase, IChartInstallManager
    {
        readonly PublicationCatalog _catalog;
        readonly PathResolver _jetcdPath;
        readonly WindowMessenger _messenger;
        readonly LicenseManager _obbebex;
        /// <summary>
        /// Busy flag. Its setter also re-evaluates the report command, so it must be changed
        /// through WorkingHard and not by writing this field.
        /// </summary>
        bool _workingHard;
        /// <summary>
        /// Set to true once InstalledChanges is attached, so later refreshes do not subscribe the
        /// handler again.
        /// </summary>
        bool suppressAvcsHoldingManagement = false;
        /// <summary>
        /// Starts empty, so List is never null before the first refresh.
        /// </summary>
        IEnumerable<InstalledChartEntry> _list = new List<InstalledChartEntry>();

        public HoldingsViewModel(WindowMessenger messenger, LicenseManager licenseManager, PublicationCatalog catalog)
        {
            CreateHoldingReportCommand = new RelayCommand2(SaveHoldingReport, CanCreateHoldingReportCommand_DoWork);
            _catalog = catalog;
            _jetcdPath = new PathResolver(licenseManager.Senc);
            _messenger = messenger;
            _obbebex = licenseManager;
            // Starts busy, so the report command stays disabled until RefreshAsync has loaded a
            // list.
            WorkingHard = true;
        }

        public bool AllowDelete { get { return true; } }

        internal async Task RefreshAsync()
        {
            try
            {
                InstalledChartEntry.RefreshExpiryThreshold();
                var registry = _catalog.Permits;

                if (System.IO.File.Exists(_jetcdPath.MscdPath))
                {
                    var holdingsFile = new System.IO.FileInfo(_jetcdPath.HoldingsPath);
                    // A holdings file that is missing or has zero length is rebuilt first, because
                    // ChartCatalog reads it on the next line.
                    if ((holdingsFile.Exists == false || (holdingsFile.Exists == true && holdingsFile.Length == 0)))
                    {
                        await ChartDownloadService.RefreshCellDirectoryAsync(_jetcdPath.Root);
                    }

                    ChartCatalog chartCatalog = new ChartCatalog(_jetcdPath.HoldingsPath);
                    this.List = LoadInstalledCharts(registry, chartCatalog);
                    SetUpdateStatus();
                    WorkingHard = false;
                    // The update handler is attached only after the first successful load.
                    if (suppressAvcsHoldingManagement == false)
                    {
                        UpdateChecker.UpdateStatusChanged += InstalledChanges;
                        suppressAvcsHoldingManagement = true;
                    }
                }
                else
                {
                    // When the file at MscdPath is absent, every permit appears as a permit-only
                    // entry and no update status is computed.
                    WorkingHard = false;
                    List = registry.Permits.Select(p => InstalledChartEntry.OnlyHavePermit(p.Key, (DateTimeOffset)p.Expiry)).ToList();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown.
                CrashLogger.LogException(ResourceStrings.GetString(460094), ex);
            }
        }

        void InstalledChanges(IAsyncItem item, UpdateChecker.UpdateEventKind kind)
        {
            // Events are dropped while a load or status pass is running. This also covers the pass
            // this handler starts itself.
            if (WorkingHard) { return; }
            if (item is ChartSyncItem)
            {
                using (new BusyCursor())
                {
                    WorkingHard = true;
                    SetUpdateStatus();
                    WorkingHard = false;
                }
            }
        }

        /// <summary>
        /// Merges permits into installed charts by cell name. For example, with permits A and B and
        /// installed charts B and C, the result is A (permit only), B (installed, with the permit's
        /// expiry) and C (installed, no permit expiry), in that order. Dictionary.Add throws if two
        /// permits share a key.
        /// </summary>
        private static List<InstalledChartEntry> LoadInstalledCharts(PermitRegistry registry, ChartCatalog catalog)
        {
            var permits = new Dictionary<string, InstalledChartEntry>();
            registry.Permits.ForEach(p => permits.Add(p.Key, InstalledChartEntry.OnlyHavePermit(p.Key, (DateTimeOffset)p.Expiry)));

            var datalist = new List<InstalledChartEntry>();

            foreach (var chart in catalog.Charts)
            {
                var entry = InstalledChartEntry.Installed(chart);
                if (permits.ContainsKey(chart.CellName))
                {
                    var permitEntry = permits[chart.CellName];
                    entry.Expiry = permitEntry.Expiry;
                    // The permit is removed so it is not added again as a permit-only entry below.
                    permits.Remove(chart.CellName);
                }
                datalist.Add(entry);
            }

            foreach (var item in permits.Values)
            {
                datalist.Add(item);
            }

            return datalist.OrderBy(f => f.CellName).ToList();
        }

        
        void SetUpdateStatus()
        {

            var publications = _catalog.GetPublications();
            // Select is deferred, so List becomes a query over the previous List. The lookup runs
            // each time List is enumerated, not here. The first publication that has a page for
            // the cell wins.
            List = List.Select(f => {

                foreach(var publication in publications)
                {
                    var series = publication.FindPage(f.CellName);
                    if(series != null)
                    {
                        UpdateChartEntry(ref f, series, publication);
                        break;
                    }
                }

                return f;
            });
        }

        /// <summary>
        /// entry is passed by ref because a not-held entry is replaced by a new Available entry,
        /// and the caller's lambda returns that replacement.
        /// </summary>
        private void UpdateChartEntry(ref InstalledChartEntry entry, IDataSeries series, Catalog catalog)
        {
            if(series == null) { return; }
            if (entry.NotHeld)
            {
                var expiry = entry.Expiry;
                // Fields come from the series' last item. BaseIssued comes from its last base
                // item, and Last with a predicate throws if the series has no base item.
                entry = InstalledChartEntry.Available(new CellRecord()
                {
                    CellName = series.Name,
                    Description = series.Title,
                    Scale = (int)(series.Scale ?? 0),
                    Edition = series.Items.Last().VersionNumber.Major,
                    Update = series.Items.Last().VersionNumber.Minor,
                    Issued = series.Items.Last().IssueDate,
                    BaseIssued = series.Items.Last(p => p.IsBase).IssueDate,
                    Withdrawn = SeriesExtensions.IsLatestWithdrawn(series),
                }
                );
                // The permit expiry carries over, because the new entry would otherwise lose it.
                entry.Expiry = expiry;
            }
            else
            {
                entry.Description = series.Title;
                entry.IsUpdated = entry.IsUpToDate(series.Items.Last());
                entry.Latest = series.Items.Last().VersionNumber.ToString();
                // This is a string comparison of the held version with the latest one. The week is
                // shown only when they match and is cleared otherwise.
                if (entry.Held == entry.Latest)
                {
                    entry.UpdatedToWeek = catalog.WeekNumber.ToString();
                }
                else
                {
                    entry.UpdatedToWeek = string.Empty;
                }
            }

            // Replacements are set for both held and not-held entries.
            entry.Replacements = catalog.Replacements.GetValues(series.Name);
        }

        public void SaveHoldingReport()
        {
            try
            {
                var s = new SaveFileDialog()
                {
                    DefaultExt = ResourceStrings.GetString(27314),
                    AddExtension = true,
                    Filter = ResourceStrings.GetString(27321),
                    FileName = ResourceStrings.GetString(53340),
                };

                // If the dialog is cancelled, nothing is written.
                if (s.ShowDialog().Value)
                {
                    using (new BusyCursor())
                    {
                        // The PDF is built from the current List, which runs any deferred status
                        // lookup. The saved file is then opened with its shell-associated program.
                        var unlocked = new InstalledChartPdfBuilder(_catalog, List);
                        unlocked.SaveToFile(s.FileName);
                        var p = Process.Start(new ProcessStartInfo(s.FileName) { UseShellExecute = true });
                    }
                }
            }
            catch (Exception ex)
            {
                CrashLogger.LogReport(ErrorReport.FromException(ResourceStrings.GetString(53363), ex));
            }
        }
        private bool CanCreateHoldingReportCommand_DoWork() { return this.WorkingHard == false; }

        public IEnumerable<InstalledChartEntry> List
        {
            get { return _list; }
            set { this.SetProperty(ref _list, value, ResourceStrings.GetString(31174)); }
        }

        public bool WorkingHard
        {
            get { return _workingHard; }
            set
            {
                // When SetProperty returns true, the command's CanExecute is raised so that bound
                // controls re-query it.
                if (this.SetProperty(ref _workingHard, value, ResourceStrings.GetString(31183)))
                {
                    CreateHoldingReportCommand.RaiseCanExecuteChanged();
                }
            }
        }

        #region Interface

        public void Refresh()
        {
            _messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(31206)));
        }

        public void Reset()
        {
            _messenger.SendText(ResourceStrings.GetString(31245));
        }

        public void Install(string[] cellNames)
        {
            // All cell names are sent as one field, joined with a separator taken from resources.
            string joined = string.Join(ResourceStrings.GetString(2283), cellNames);
            _messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(31286)).AddField(ResourceStrings.GetString(31335), joined));
        }

        public void Uninstall(string[] cellNames)
        {
            try
            {
                // An empty array does nothing.
                if (!cellNames.Any())
                {
                    return;
                }
                // The cell names themselves are not sent. The view is marked busy, and only a
                // later RefreshAsync clears that flag.
                WorkingHard = true;
                Reset();
            }
            catch (Exception ex)
            {
                CrashLogger.LogException(ResourceStrings.GetString(31354), ex);
            }
        }
        #endregion Interface

        #region ICommand

        public RelayCommand2 CreateHoldingReportCommand { get; set; }

        /// <summary>
        /// Read from the current licence on every get.
        /// </summary>
        public bool SuppressAvcsHoldingManagement { get { return _obbebex.CurrentLicence.SuppressAvcsHoldings; } }
        #endregion ICommand
    }
}
