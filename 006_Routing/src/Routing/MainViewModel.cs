/*
 * Sets the main window's panel visibility from the current licence and builds each panel's view
 * model on demand. The service constructor applies the current licence and then listens for
 * LicenceChanged. Each licence change resets the Show flags, and a background task then reloads
 * galdania data and applies the last stored selection again. Each panel getter creates its view
 * model the first time it is read while its flag is set, and all but the galdania getter also
 * register an updater with UpdateChecker at that moment. Turning galdania off discards its view
 * model, while the other panels keep theirs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GaldaNia.Web.APIData;
using Newtonsoft.Json;
using Telerik.Windows.Controls;

namespace Routing
{
    class MainViewModel : NotifyPropertyChangedBase
    {
        private LicenseManager _licenseManager;
        private WindowMessenger _messenger;
        private StatusViewModel _statusViewModel;
        private IDataSource _dataSource;
        private readonly BusyTracker _busynessSharer;

        /// <summary>
        /// _wasFetrackLoaded and _lastRefresh keep the arguments of the last RefreshGaldaNia call,
        /// so PostActivation can apply them again after a licence change. Before any call they hold
        /// false and the construction time in UTC.
        /// </summary>
        private bool _wasFetrackLoaded;
        private bool _isActivated;
        private bool _showWeather;
        private bool _showPrirorioUpdate;
        private bool _showAenp;
        private bool _showNavAreas;
        private bool _showGaldaNia;

        private VesselListViewModel _galdaNiaViewModel;
        private LicenseManagerViewModel _aenpViewModel;
        private NavAreaViewModel _navAreasViewModel;
        private UpdateViewModel _prirorioUpdateViewModel;
        private ForecastViewModel _weatherViewModel;

        DateTime _lastRefresh = DateTime.UtcNow;

        /// <summary>
        /// Parameterless constructor for the designer. In design mode it turns every panel flag on
        /// so that all panels show. Outside design mode it leaves every flag false and every
        /// service field null.
        /// </summary>
        public MainViewModel()
        {
            if (System.ComponentModel.DesignerProperties
                .GetIsInDesignMode(new DependencyObject()))
            {
                IsActivated = false;
                ShowPrirorioUpdate = true;
                ShowAENP = true;
                ShowGaldaNia = true;
                ShowWeather = true;
                ShowNavAreas = true;


            }
        }
        public MainViewModel(LicenseManager licenseManager, BusyTracker x, WindowMessenger messenger, StatusViewModel statusViewModel, IDataSource dataSource)
        {
            _dataSource = dataSource;
            _messenger = messenger;
            _licenseManager = licenseManager;
            _statusViewModel = statusViewModel;
            _busynessSharer = x;

            // The current licence is applied before subscribing, so the flags are correct from the
            // start and the first event seen is the next licence change.
            CorrectIsActivated(_licenseManager.CurrentLicence);
            _licenseManager.LicenceChanged += PCCallBack;
        }

        public BusyTracker BusynessSharer => _busynessSharer;
        private void PCCallBack(Licence newCreds)
        {
            CorrectIsActivated(newCreds);
            // The reload runs on a thread-pool task that is not awaited, so this callback returns
            // as soon as the flags are updated.
            Task.Run(async () => await PostActivation());
        }

        /// <summary>
        /// Correct the states of the visibility flags.
        /// </summary>
        private void CorrectIsActivated(Licence newCreds)
        {
            // IsActivated is assigned first because the following lines read its getter. For
            // example, an activated licence with AENP false gives ShowWeather true and ShowAENP
            // false.
            IsActivated = newCreds.IsActivated;
            ShowPrirorioUpdate = IsActivated;
            ShowWeather = IsActivated;
            ShowAENP = IsActivated && newCreds.AENP;
            ShowGaldaNia = IsActivated && newCreds.GaldaNia;
            ShowNavAreas = IsActivated && newCreds.NavAreas;

            // The warning is queued whenever the licence lacks galdania, whether or not it is
            // activated. It is queued again on every call, including the one from the constructor.
            if (!newCreds.GaldaNia)
            {
                var ntw = new XmlMessage(API_Example.DEMO_ComposeWarningNotVisibleInGaldaNia());
                this._messenger.QueueAndNotify(ntw);
            }

        }

        internal void RefreshGaldaNia(DateTime lastChanged, bool isVerbose)
        {
            // The arguments are stored even when no galdania view model exists, so a later
            // PostActivation can apply them to one created at that point.
            this._lastRefresh = lastChanged;
            this._wasFetrackLoaded = isVerbose;
            // Reading the GaldaNiaViewModel getter here can create the view model when fleet
            // tracking is shown.
            if (!(this.GaldaNiaViewModel is null))
            {
                this.GaldaNiaViewModel.ApplySelection(lastChanged, isVerbose);
            }
        }

        public bool IsActivated
        {
            get => _isActivated;
            set => SetProperty(ref _isActivated, value, "IsActivated");
        }

        public bool ShowWeather
        {
            get => _showWeather;
            set
            {
                // Because of this check, an unchanged value raises nothing, not even
                // MeteorologicalPanelVisibility. The same check guards every other flag setter
                // except ShowGaldaNia.
                if (ShowWeather == value)
                {
                    return;
                }
                SetProperty(ref _showWeather, value, "ShowWeather");
                OnPropertyChanged("MeteorologicalPanelVisibility");
            }
        }

        public bool ShowPrirorioUpdate
        {
            get => _showPrirorioUpdate;
            set
            {
                if (_showPrirorioUpdate == value)
                {
                    return;
                }
                // The raised name "ShowPrirorioUpdate" matches the property name ShowPrirorioUpdate,
                // so bindings to the property path are refreshed by it.
                SetProperty(ref _showPrirorioUpdate, value, "ShowPrirorioUpdate");
                OnPropertyChanged("MeteorologicalPanelVisibility");
            }
        }

        public bool ShowAENP
        {
            get => _showAenp;
            set
            {
                if (ShowAENP == value)
                {
                    return;
                }
                SetProperty(ref _showAenp, value, "ShowAENP");
                OnPropertyChanged("MeteorologicalPanelVisibility");
            }
        }

        public bool ShowNavAreas
        {
            get => _showNavAreas;
            set
            {
                if (ShowNavAreas == value)
                {
                    return;
                }
                SetProperty(ref _showNavAreas, value, "ShowNavAreas");
                OnPropertyChanged("MeteorologicalPanelVisibility");
            }
        }

        public bool ShowGaldaNia
        {
            get => _showGaldaNia;
            set
            {
                // With no early return here, every assignment raises
                // MeteorologicalPanelVisibility, and any assignment of false drops the view model,
                // even if the flag was already false.
                SetProperty(ref _showGaldaNia, value, "ShowGaldaNia");
                if (!_showGaldaNia)
                {
                    // Dropping the instance means re-enabling galdania builds a fresh view
                    // model with no earlier state.
                    _galdaNiaViewModel = null;
                }
                OnPropertyChanged("MeteorologicalPanelVisibility");
            }
        }

        public VesselListViewModel GaldaNiaViewModel
        {
            get
            {
                // It returns null while galdania is hidden, and callers must allow for that.
                if (ShowGaldaNia
                    && this._galdaNiaViewModel is null)
                {
                    this._galdaNiaViewModel = new VesselListViewModel(this._licenseManager, this._messenger, this._statusViewModel);
                }
                return _galdaNiaViewModel;
            }
        }

        public LicenseManagerViewModel AENPViewModel
        {
            get
            {
                // When ShowAENP is false, this returns whatever instance already exists. Once
                // created, that instance stays non-null, because hiding the panel does not clear
                // it.
                if (ShowAENP)
                {
                    if (_aenpViewModel == null)
                    {
                        _aenpViewModel = new LicenseManagerViewModel(_licenseManager, BusynessSharer, _messenger, _statusViewModel);
                        // Registration happens only here, when the instance is created, so each
                        // view model is registered with UpdateChecker once.
                        UpdateChecker.RegisterUpdater(new InstallCommand(_aenpViewModel));
                    }
                }

                return _aenpViewModel;
            }
        }

        public NavAreaViewModel NavAreasViewModel
        {
            get
            {
                if (ShowNavAreas
                    && _navAreasViewModel == null)
                {
                    _navAreasViewModel = new NavAreaViewModel(_licenseManager, BusynessSharer, _statusViewModel);
                    UpdateChecker.RegisterUpdater(new CleanupCommand(_navAreasViewModel));
                }
                return _navAreasViewModel;
            }
        }

        public UpdateViewModel PrirorioUpdateViewModel
        {
            get
            {
                if (ShowPrirorioUpdate
                    && _prirorioUpdateViewModel == null)
                {
                    _prirorioUpdateViewModel = new UpdateViewModel(_licenseManager, _messenger, _statusViewModel,
                        _dataSource);
                    UpdateChecker.RegisterUpdater(new UpdateItem(_prirorioUpdateViewModel));
                }
                return _prirorioUpdateViewModel;
            }
        }

        public ForecastViewModel WeatherViewModel
        {
            get
            {
                if (ShowWeather)
                {
                    if (_weatherViewModel == null)
                    {
                        _weatherViewModel = new ForecastViewModel(_licenseManager, BusynessSharer, _messenger, _statusViewModel);
                        UpdateChecker.RegisterUpdater(new DownloadItem(_weatherViewModel));
                    }
                }
                return _weatherViewModel;
            }
        }

        /// <summary>
        /// This runs on a thread-pool thread started from PCCallBack, so a galdania view model
        /// created by the getter here is built on that thread.
        /// </summary>
        private async Task PostActivation()
        {
            // The getter may create the view model here when galdania has just been enabled.
            // The reload then runs on the new instance.
            if (GaldaNiaViewModel != null)
            {
                await GaldaNiaViewModel.ReloadDataAsync();
            }
            // After the reload, the selection stored by the last RefreshGaldaNia call is applied
            // again. That method reads the getter itself and skips the step while galdania is
            // hidden.
            RefreshGaldaNia(_lastRefresh, _wasFetrackLoaded);
        }
    }
}
