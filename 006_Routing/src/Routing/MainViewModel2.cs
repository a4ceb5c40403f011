/*
 * Builds and holds the child view models of a main window around one LicenseManager, exposing them
 * as properties for binding and raising PropertyChanged when licence-dependent values change. The
 * constructor stores shared services and creates the route settings page and checking options.
 * Initialize must then run once to subscribe to licence changes, create the remaining view models,
 * register several with UpdateChecker, send support data once in the background and start a timer
 * that repeats that send. Licence changes flow through OnLicenceChanged, which refreshes enabled
 * states and notifies bindings.
 */
using OBBEBEX;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Routing
{
    [ComVisible(false)]
    public class MainViewModel2 : INotifyPropertyChanged
    {
        private string copyright;
        private OBBEBEX.ObbebexPaneCom paneCom;
        private readonly BusyTracker busyTracker;
        private WindowMessenger windowMessenger;
        private RouteSettingsPage routeSettingsPage;
        private StatusViewModel statusViewModel;
        private LicenseManager knowledge;
        private UpdateChecker2 applicationVersion;
        private LicenceStatusViewModel licensing;
        private ActivationViewModel adeptActivate;
        private RouteOptionsViewModel vesselInformation;
        private BackupRestoreViewModel backupRestore;
        private OrderStatusViewModel helpAndSupport;
        private CheckingOptionsViewModel internetChecking;
        private SequenceResetPrompt emailUpdateSequence;
        private System.Windows.Threading.DispatcherTimer refreshTimer;

        /// <summary>
        /// Knowledge is assigned first because the RouteSettingsPage built below reads it through
        /// that property. Every view model other than the route settings page and the checking
        /// options stays null until Initialize runs.
        /// </summary>
        internal MainViewModel2(OBBEBEX.ObbebexPaneCom paneCom, LicenseManager licenseManager, BusyTracker busyTracker, WindowMessenger messenger, StatusViewModel status)
        {
            this.Knowledge = licenseManager;
            this.paneCom = paneCom;
            this.busyTracker = busyTracker;
            this.windowMessenger = messenger;
            this.routeSettingsPage = new RouteSettingsPage(Knowledge, this.paneCom.MercuryMessenger, this.paneCom.EventHub);
            this.statusViewModel = status;
            this.internetChecking = new CheckingOptionsViewModel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal BusyTracker BusynessSharer
        {
            get
            {
                return this.busyTracker;
            }
        }

        /// <summary>
        /// Must be called once after construction; a second call would subscribe OnLicenceChanged
        /// again and start another timer.
        /// </summary>
        internal void Initialize()
        {
            // Subscribed before the view models below exist, which is why UpdateEnabledStates
            // checks its fields for null.
            this.Knowledge.LicenceChanged += new LicenseManager.LicenceChangedHandler(this.OnLicenceChanged);
            this.licensing = new LicenceStatusViewModel(this.Knowledge, this.statusViewModel);
            UpdateChecker.RegisterUpdater(
                new LicenseImportViewModel(this.licensing, this.Knowledge)
            );
            // Activation uses a web service client built from the licence manager's build date and
            // version string; new Version throws if that string is not a valid version.
            this.adeptActivate = new ActivationViewModel(new VesselReportClient(this.Knowledge.CyrotoBuildDate, new Version(this.Knowledge.CyrotoVersion), LicenceService.AdeptLicensingWebService), this.Knowledge, this.statusViewModel);
            this.vesselInformation = new RouteOptionsViewModel(this.Knowledge, routeSettingsPage);
            UpdateChecker.RegisterUpdater(
                new TemplateCleanupCommand(this.vesselInformation)
            );

            this.applicationVersion = new UpdateChecker2(Knowledge, statusViewModel);
            UpdateChecker.RegisterUpdater(applicationVersion);
            ArchiveExporter dd = new ArchiveExporter(Knowledge);
            ArchiveImporter bdm = new ArchiveImporter(Knowledge);
            this.backupRestore = new BackupRestoreViewModel(dd, bdm, new PathPicker(), new AppSettings(), this.BusynessSharer);
            this.helpAndSupport = new OrderStatusViewModel(this.windowMessenger, Knowledge);
            // Started only after helpAndSupport is assigned, since SendSupportOnStartup calls into
            // it. The task is not awaited, so Initialize carries on while the send runs on the
            // thread pool.
            System.Threading.Tasks.Task dp = System.Threading.Tasks.Task.Run(new Func<System.Threading.Tasks.Task>(this.SendSupportOnStartup));
            PathResolver pathResolver = new PathResolver(Knowledge.Senc);
            this.emailUpdateSequence = new SequenceResetPrompt(BusynessSharer, pathResolver.LogFolder);
            // Run once now so the enabled flags match the licence state at start-up; later changes
            // arrive through OnLicenceChanged.
            UpdateEnabledStates();
            Copyright = Knowledge.Copyright;
            // At ApplicationIdle priority the tick fires only once the dispatcher has no
            // higher-priority work. 11.9 hours is 42,840 seconds, so the support send repeats a
            // little under twice a day.
            this.refreshTimer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.ApplicationIdle) { Interval = TimeSpan.FromHours(11.9) };
            this.refreshTimer.Tick += new EventHandler(this.RefreshTimer_Tick);
            this.refreshTimer.Start();
        }

        /// <summary>
        /// Hands the send to the thread pool so the UI thread that raises the tick is not held up
        /// by the synchronous part of SendSupportAsync.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            System.Threading.Tasks.Task task = System.Threading.Tasks.Task.Run(
                    new Func<System.Threading.Tasks.Task>(this.SendSupportOnTimer)
                );
        }

        public LicenseManager Knowledge
        {
            get
            {
                return knowledge;
            }
            set
            {
                knowledge = value;
            }
        }

        public UpdateChecker2 ApplicationVersion
        {
            get
            {
                return applicationVersion;
            }
        }

        public LicenceStatusViewModel Licensing
        {
            get
            {
                return licensing;
            }
        }

        internal ActivationViewModel AdeptActivate
        {
            get
            {
                return adeptActivate;
            }
        }

        internal RouteOptionsViewModel VesselInformation
        {
            get
            {
                return this.vesselInformation;
            }
        }

        internal BackupRestoreViewModel BackupRestore
        {
            get
            {
                return this.backupRestore;
            }
        }

        internal OrderStatusViewModel HelpAndSupportVM
        {
            get
            {
                return this.helpAndSupport;
            }
        }

        internal SequenceResetPrompt EmailUpdateSequenceVM
        {
            get
            {
                return this.emailUpdateSequence;
            }
        }

        internal CheckingOptionsViewModel InternetChecking
        {
            get
            {
                return this.internetChecking;
            }
        }

        /// <summary>
        /// Licence status is usable only when activated, while the update checker is enabled
        /// whatever the licence state.
        /// </summary>
        private void UpdateEnabledStates()
        {
            if (licensing != null)
            {
                licensing.IsEnabled = this.Knowledge.IsActivated;
            }

            if (this.applicationVersion != null)
            {
                this.applicationVersion.IsEnabled = true;
            }
        }

        public bool IsActivated
        {
            get
            {
                return this.Knowledge.IsActivated;
            }
        }

        /// <summary>
        /// Hidden when not activated, or when the current licence suppresses both kinds of
        /// holdings; if either kind is not suppressed, the checking options are shown.
        /// CurrentLicence is read only after the activation check passes.
        /// </summary>
        public bool ShowInternetChecking
        {
            get
            {
                if (!this.IsActivated)
                {
                    return false;
                }

                if (
                    this.Knowledge.CurrentLicence.SuppressAvcsHoldings &&
                    this.Knowledge.CurrentLicence.SuppressAenpHoldings
                )
                {
                    return false;
                }

                return true;
            }
        }

        public string Copyright
        {
            get
            {
                return this.copyright;
            }

            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                copyright = value;
                this.OnPropertyChanged(ResourceStrings.GetString(13973));
            }
        }

        /// <summary>
        /// Yields an empty string for a null or blank permit, otherwise the permit inserted into a
        /// format string from the resources; assignments are discarded.
        /// </summary>
        public string EncUserPermit
        {
            get
            {
                string permit = this.Knowledge.CurrentLicence.UserPermit;

                if (string.IsNullOrWhiteSpace(permit))
                {
                    return string.Empty;
                }

                return string.Format(ResourceStrings.GetString(13992), permit);
            }

            set
            {
            }
        }

        /// <summary>
        /// The null check skips raising when nothing is subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// For a non-null licence, refreshes one binding, the enabled states and the pane
        /// messenger. Any failure there is logged as critical and the enabled states are refreshed
        /// again, so a throw part way through still leaves them current. The last two notifications
        /// are raised whether or not a licence was given.
        /// </summary>
        private async void OnLicenceChanged(Licence licence)
        {
            if (licence != null)
            {
                try
                {
                    this.OnPropertyChanged(ResourceStrings.GetString(455555));
                    this.UpdateEnabledStates();
                    this.paneCom.SendMessengerRequest();
                }
                catch (Exception e)
                {
                    CrashLogger.LogCritical(ResourceStrings.GetString(455582), e);
                }

                this.UpdateEnabledStates();
            }

            this.OnPropertyChanged(ResourceStrings.GetString(9824));
            this.OnPropertyChanged(ResourceStrings.GetString(455615));
        }

        /// <summary>
        /// Startup and timer sends both forward the licence manager to the same help-and-support
        /// call.
        /// </summary>
        private System.Threading.Tasks.Task SendSupportOnStartup()
        {
            return this.helpAndSupport.SendSupportAsync(Knowledge);
        }

        private System.Threading.Tasks.Task SendSupportOnTimer()
        {
            return this.helpAndSupport.SendSupportAsync(Knowledge);
        }
    }
}
