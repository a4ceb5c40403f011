/*
 * Exposes navigational area files and their status text to a bound view and gates refreshing them
 * on the current licence. Bindable properties are copied from a NavAreaUpdater after each import
 * or download through UpdateProperties, so the view only reflects the updater at those points.
 * Busy state is published to a shared BusyTracker, whose change events re-query whether
 * RefreshCommand can run. The internal constructor must be used for working instances, since it
 * creates the updater and wires the licence and busy events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Routing
{
    [ComVisible(false)]
    class NavAreaViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Holds the loaded items, revision and UpdatedTo text that UpdateProperties copies into
        /// the bindable properties.
        /// </summary>
        NavAreaUpdater _impl;

        StatusViewModel _statusViewModel;

        LicenseManager _knowledge;

        readonly BusyTracker _busySharer;

        bool _featureAvailable = false;

        bool _busy = false;

        string _error = string.Empty;
        string _state = string.Empty;
        string _updatedTo = string.Empty;

        /// <summary>
        /// Runs first for every instance through the internal constructor's this() call.
        /// </summary>
        public NavAreaViewModel() { if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) { } }

        internal NavAreaViewModel(LicenseManager knowledge, BusyTracker busySharer, StatusViewModel statusViewModel)
            : this()
        {
            _knowledge = knowledge;
            _busySharer = busySharer;
            _statusViewModel = statusViewModel;

            _impl = new NavAreaUpdater(knowledge);


            // Availability is computed now from the current licence and recomputed on every
            // LicenceChanged event.
            _knowledge.LicenceChanged += ProductActivationChanged;
            SetupFeatureAvailability(_knowledge.CurrentLicence);

            ClickNavAreaItemCommand = new Telerik.Windows.Controls.DelegateCommand(OnClickNavAreaItem);
            // CanExecute is CanUpdate, which SharedPropertyChanged re-queries whenever any shared
            // busy entry changes.
            RefreshCommand = new Telerik.Windows.Controls.DelegateCommand(OnRefresh, CanUpdate);

            UpdatedTo = _impl.UpdatedTo;

            NavAreaItems = _impl.NavAreaItems;

            _busySharer.SharedPropertyChanged += SharedPropertyChanged;
        }

        private bool CanUpdate(object obj)
        {
            if (FeatureAvailable)
            {
                // Refreshing needs an available feature and neither of these components busy; this
                // view model's own Busy entry is Option4, so a running refresh disables its own
                // command.
                return !_busySharer.IsBusy(ComponentKind.Option4, ComponentKind.Option3);
            }
            return false;
        }

        internal void Load(string lndLoaderPath)
        {
            try
            {
                // ImportNavArea reports failure as returned text; thrown exceptions also set Error
                // to their message before being rethrown to the caller.
                Error = _impl.ImportNavArea(lndLoaderPath);
                UpdateProperties();
            }
            catch (Exception x)
            {
                Error = x.Message;
                throw;
            }
        }

        /// <summary>
        /// NavAreaItems must be assigned before State, because UpdateStatus reads it.
        /// </summary>
        private void UpdateProperties()
        {
            UpdatedTo = _impl.UpdatedTo;
            NavAreaItems = _impl.NavAreaItems;
            State = UpdateStatus();
        }

        public LicenseManager Knowledge
        {
            get { return _knowledge; }
            private set { _knowledge = value; }
        }

        public BusyTracker BusySharer
        {
            get { return _busySharer; }
        }

        public bool FeatureAvailable
        {
            get { return _featureAvailable; }
            private set { _featureAvailable = value; }
        }

        public bool Busy
        {
            get { return _busy; }
            set
            {
                // SetProperty returns true only on an actual change, so setting the same value
                // twice does not touch the shared busy entry.
                if (SetProperty(ref _busy, value, nameof(Busy)))
                {
                    BusySharer.UpdateEntry(ComponentKind.Option4, nameof(Busy), this, _busy);
                }
            }
        }

        public string Error
        {
            get { return _error; }
            set
            {
                if (SetProperty(ref _error, value, nameof(Error)))
                {
                    OnPropertyChanged(nameof(ShowError));
                }
            }
        }


        public bool ShowError { get { return !StringExtensions.IsEmptyText(_error); } }


        public string State
        {
            get { return _state; }
            set
            {
                if (SetProperty(ref _state, value, nameof(State)))
                {
                    OnPropertyChanged(nameof(ShowState));
                }
            }
        }


        public bool ShowState { get { return !StringExtensions.IsEmptyText(_state); } }

        public string UpdatedTo
        {
            get { return _updatedTo; }
            set
            {
                if (SetProperty(ref _updatedTo, value, nameof(UpdatedTo)))
                {
                    OnPropertyChanged(nameof(ShowUpdatedTo));
                }
            }
        }
        public bool ShowUpdatedTo { get { return !StringExtensions.IsEmptyText(_updatedTo); } }

        IEnumerable<NavAreaFile> _navAreaItems;
        public IEnumerable<NavAreaFile> NavAreaItems
        {
            get { return _navAreaItems; }
            // The change result is discarded because no derived property depends on the items.
            set { var dummy = SetProperty(ref _navAreaItems, value, nameof(NavAreaItems)); }
        }

        public ICommand ClickNavAreaItemCommand { get; set; }
        public DelegateCommand RefreshCommand { get; set; }

        /// <summary>
        /// Exceptions are caught here because nothing awaits this command handler; finally always
        /// clears Busy so the command becomes available again.
        /// </summary>
        async void OnRefresh(object x)
        {
            Busy = true;
            try
            {
                await RefreshAsync();
            }
            catch (Exception ex)
            {
                CrashLogger.LogError("Refreshing navigational areas failed.", ex);
            }
            finally
            {
                Busy = false;
            }
        }

        internal async Task RefreshAsync()
        {
            // Old messages are cleared first, so an unlicensed refresh ends with empty Error and
            // State and no download.
            Error = "";
            State = "";

            SetupFeatureAvailability(_knowledge.CurrentLicence);

            if (FeatureAvailable)
            {
                await UpdateNavAreasAsync();
            }
        }

        private async Task UpdateNavAreasAsync()
        {
            // Failures from the access check are not caught here and propagate to OnRefresh.
            await _statusViewModel.CheckAccessAsync("NavAreas");
            try
            {
                // A failed download shows a short message and writes the details to file, then
                // still syncs the view from whatever the updater holds.
                await _impl.DownloadUpdateAsync();
            }
            catch (Exception x)
            {
                Error = "Error updating status, see log.";
                CrashLogger.WriteToFile(ErrorReport.FromException("Updating navigational areas failed.", x));
            }

            // Sync the view to the model
            UpdateProperties();
        }

        private void SetupFeatureAvailability(Licence pa)
        {
            // All three conditions must hold; an activated licence that is out of date leaves the
            // feature unavailable.
            FeatureAvailable = pa.IsActivated &&
                pa.LicenceExpiry != OBBEBEX.Enums.Expiry.OutOfDate && // No nav areas for out of date licences.
                pa.NavAreas;
        }

        private string UpdateStatus()
        {
            // An empty list takes precedence; with items and revision 0 the state is empty, hiding
            // it through ShowState. For 3 items at revision 12 the text ends "revision 12.".
            if (!NavAreaItems.Any())
            {
                return "No Navigational Areas loaded on device, please insert an SD card containing navigational area ('.lnd') files.";
            }
            else if (_impl.Revision != 0)
            {
                return string.Format("Navigational Area files up to date, revision {0}.", _impl.Revision);
            }

            return string.Empty;
        }

        private void ProductActivationChanged(Licence pa)
        {
            // The licence passed with the event is ignored; the manager's current licence is read
            // instead.
            SetupFeatureAvailability(_knowledge.CurrentLicence);
        }

        private void OnClickNavAreaItem(object item)
        {
            // The command parameter must be a string, otherwise the cast throws.
            _impl.RunInstaller((string)item);
        }

        private void SharedPropertyChanged(object sender, ComponentKind classification, bool busy)
        {
            // Any component's busy change re-queries CanUpdate, whichever sender or component
            // raised it.
            RefreshCommand.InvalidateCanExecute();
        }
    }

}
