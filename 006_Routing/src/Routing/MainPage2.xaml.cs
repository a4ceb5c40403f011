/*
 * Code-behind for the page shown inside the COM pane. The constructor installs shared resources,
 * builds a validating view model and a main view model that both use the pane's messenger, gives
 * them and a status view model to named child views, and subscribes to CrashLogger error reports.
 * BindViews, reached through the pane's Initialise, runs the main view model's Initialize and then
 * hands its sub-models to each section view. Drag-and-drop events go to UpdateChecker.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace Routing
{
    [ComVisible(false)]
    public partial class MainPage2 : Page
    {
        private MainViewModel2 _viewModel;
        private OBBEBEX.ObbebexPaneCom _paneCom;
        private ValidatingViewModel _validatingViewModel;
        private StatusViewModel _statusViewModel = new StatusViewModel();

        internal MainPage2(OBBEBEX.ObbebexPaneCom paneCom, LicenseManager licenseManager, BusyTracker busyTracker)
        {
            // Set before InitializeComponent so resource lookups made while loading the markup can
            // find these resources.
            this.Resources = ResourceLoader.Resources;
            _paneCom = paneCom;
            // Created before InitializeComponent; it is handed to ConnectionView only after the
            // markup has created that view.
            _validatingViewModel = new ValidatingViewModel(ErrorReport.Default, licenseManager, _paneCom.MercuryMessenger);
            _viewModel = new MainViewModel2(paneCom, licenseManager, busyTracker, _paneCom.MercuryMessenger, _statusViewModel);
            InitializeComponent();
            CrashLogger.Attach();
            this.DataContext = _viewModel;
            ConnectionView.ViewModel = _validatingViewModel;
            MessageBrokerView.ViewModel = _statusViewModel;
            // Every report raised through CrashLogger reaches the validating view model via
            // OnErrorReported.
            CrashLogger.ErrorReported += new CrashLogger.ReportHandler(OnErrorReported);
        }

        internal void BindViews()
        {
            // Initialize runs first; the sub-models are read from the view model only after it
            // returns.
            _viewModel.Initialize();
            ApplicationVersionView.DataContext = _viewModel.ApplicationVersion;
            LicensingView.DataContext = _viewModel.Licensing;
            AdeptActivateView.DataContext = _viewModel.AdeptActivate;
            VesselInformationView.DataContext = _viewModel.VesselInformation;
            BackupRestoreView.DataContext = _viewModel.BackupRestore;
            HelpAndSupportView.DataContext = _viewModel.HelpAndSupportVM;
            EmailUpdateView.DataContext = _viewModel.EmailUpdateSequenceVM;
            InternetCheckingView.DataContext = _viewModel.InternetChecking;
        }

        internal void UpdateUnits()
        {
            // Skips the unit update when no vessel model is present.
            if (_viewModel.VesselInformation != null)
            {
                _viewModel.VesselInformation.DistanceUnits = ModeProvider.GetDefaultMode();
                _viewModel.VesselInformation.SpeedUnits = ModeProvider.GetStyle();
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            UpdateChecker.OnFileDrop(sender, e);
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            UpdateChecker.OnDragOver(sender, e);
        }

        private void OnErrorReported(ErrorReport report, string message)
        {
            _validatingViewModel.ApplyError(report, message);
        }
    }
}
