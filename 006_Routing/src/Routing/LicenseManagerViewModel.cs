/*
 * A WPF view model that drives licence activation, installation of content from an import path,
 * and online syncing of holdings, exposing each step's state as bindable properties with change
 * notification. The internal constructor ties it to a LicenseManager: licence changes re-evaluate
 * feature availability and registration state, refresh requests rebuild the "updated to" text and
 * reload publications, and one shared Progress<UpdateProgress> carries reports from the
 * publications view model and the package updater into the progress properties. The long
 * operations (SyncAenpHoldingsAsync, InstallAsync, Activate) raise Busy, ShowSpinner or
 * ProgressMarquee on entry and reset them in finally blocks. While they run, a
 * CancellationTokenSource field is what the Cancel command acts on. ActuallyUpdating is mirrored
 * into the shared BusyTracker, and failures in these operations go to Error and the crash log
 * rather than propagating.
 */
namespace Routing
{
    using OBBEBEX.Enums;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    [ComVisible(false)]
    public class LicenseManagerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Used only by NotifyAenpChanged to queue a message after holdings or installs change.
        /// </summary>
        private readonly WindowMessenger messenger;
        /// <summary>
        /// Its CheckAccessAsync is awaited before any network work in both the sync and the
        /// activation paths.
        /// </summary>
        private StatusViewModel statusViewModel;
        /// <summary>
        /// Created during field initialisation, so it captures the synchronization context current
        /// when the view model is built, and its ProgressChanged handlers run there. The same
        /// instance is handed to PublicationsViewModel and to PackageUpdater, so both report
        /// through OnProgressChanged.
        /// </summary>
        private Progress<UpdateProgress> progress = new Progress<UpdateProgress>();
        private bool featureAvailable;
        private bool busy;
        private bool showSpinner;
        private int currentProgress;
        private int maximumProgress;
        private bool progressMarquee;
        private bool installLicensed;
        private bool viewerRegistered;
        private string activityDescription = string.Empty;
        private string error = string.Empty;
        private string updatedToText;
        private string activationResultText;
        private string updateResultText = string.Empty;
        private string activationFileLink;
        private PublicationsViewModel aenpPublications;
        /// <summary>
        /// Assigned only by the internal constructor. Under the parameterless constructor it stays
        /// null, so members that read it need the internal constructor to have run.
        /// </summary>
        private LicenseManager knowledge;
        /// <summary>
        /// Null under the parameterless constructor, and the ActuallyUpdating setter dereferences
        /// it.
        /// </summary>
        private readonly BusyTracker busynessSharer;
        private bool actuallyUpdating;
        /// <summary>
        /// Set by InstallAsync and SyncAenpHoldingsAsync, or adopted from AENPPublications, and set
        /// back to null in their finally blocks. Cancel and CanCancel treat null as "nothing to
        /// cancel".
        /// </summary>
        private CancellationTokenSource cancelTokenSource;
        private RelayCommand2 cancelCommand;
        private RelayCommand2 importCommand;
        private RelayCommand2 activateCommand;
        private string importPath;
        private ContentPaths folders;
        /// <summary>
        /// This flag and the next are set only by RefreshRegistrationState, which never leaves both
        /// true.
        /// </summary>
        private bool pleaseContactSupportToReRegister;
        private bool pleaseReRegister;
        /// <summary>
        /// Read once when the type initialises and used as the key both for loading and for saving
        /// the InstallLicensed user setting.
        /// </summary>
        private static readonly string InstallLicensedSettingKey = ResourceStrings.GetString(6668);

        /// <summary>
        /// In the designer it fills the properties with sample values for preview; at run time it
        /// does nothing. The internal constructor chains here through this(), so the design branch
        /// is skipped for real instances.
        /// </summary>
        public LicenseManagerViewModel()
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                FeatureAvailable = true;
                Busy = false;
                ActivityDescription = ResourceStrings.GetString(6375);
                CurrentProgress = 55;
                MaximumProgress = 100;
                Error = ResourceStrings.GetString(6416);
                UpdatedToText = ResourceStrings.GetString(6483);
                ViewerRegistered = true;
                PleaseReRegister = true;
                PleaseContactSupportToReRegister = true;
                ActivationResultText = ResourceStrings.GetString(6520);
                ActivationFileLink = ResourceStrings.GetString(6565);
            }
        }

        /// <summary>
        /// Order matters here. Knowledge must be assigned before UpdateFeatureAvailability and
        /// RefreshRegistrationState, which read it. ImportPath is assigned only after ImportCommand
        /// exists, because the ImportPath setter calls ImportCommand.RaiseCanExecuteChanged
        /// whenever the stored path changes from its initial null.
        /// </summary>
        internal LicenseManagerViewModel(LicenseManager licenseManager, BusyTracker busyTracker, WindowMessenger messenger, StatusViewModel statusViewModel) : this()
        {
            this.Knowledge = licenseManager;
            this.busynessSharer = busyTracker;
            // The field already starts false, so this setter call changes nothing and adds no
            // BusyTracker entry.
            this.ActuallyUpdating = false;
            // Subscribed before AENPPublications is created below with this same progress object,
            // so its reports are never missed.
            this.progress.ProgressChanged += new EventHandler<UpdateProgress>(this.OnProgressChanged);
            this.messenger = messenger;
            this.statusViewModel = statusViewModel;
            // Read once; later changes to the manager's folder object are not picked up here.
            this.Folders = licenseManager.AENPFolders;
            this.UpdateFeatureAvailability(this.Knowledge.CurrentLicence);
            this.Knowledge.LicenceChanged += new LicenseManager.LicenceChangedHandler(this.OnLicenceChanged);
            this.RefreshRegistrationState();
            this.ActivateCommand = new RelayCommand2(new Action(this.Activate), new Func<bool>(this.CanActivate));
            this.CancelCommand = new RelayCommand2(new Action(this.Cancel), new Func<bool>(this.CanCancel));
            this.ImportCommand = new RelayCommand2(new Action(this.Import), new Func<bool>(this.CanImport));
            this.ImportPath = AppSettings2.AenpImportPath;
            // Defaults to false when the user setting is absent; a loaded true goes through the
            // setter and is written straight back.
            this.InstallLicensed = AppConfiguration.ReadBool(AppConfiguration.UserSettingsReader, LicenseManagerViewModel.InstallLicensedSettingKey, false);
            this.AENPPublications = new PublicationsViewModel(licenseManager, busyTracker, this.progress);
            this.AENPPublications.PropertyChanged += new PropertyChangedEventHandler(this.OnPublicationsPropertyChanged);
            // Runs after RefreshRegistrationState because the text depends on ViewerRegistered.
            this.RefreshUpdatedToText();
            this.Knowledge.RefreshRequested += new LicenseManager.RefreshRequestedHandler(this.OnRefreshRequested);
        }

        /// <summary>
        /// Mirrors three properties of the publications view model by comparing names. The Busy and
        /// Error names are the same resource ids this class passes when raising its own Busy and
        /// Error notifications.
        /// </summary>
        private void OnPublicationsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ResourceStrings.GetString(4655))
            {
                this.Busy = this.AENPPublications.Busy;
            }
            if (e.PropertyName == ResourceStrings.GetString(4664))
            {
                // Adopting the publications' cancel source lets this view's Cancel command stop a
                // publications operation. Re-raising CanExecuteChanged updates the cancel button
                // at once.
                this.cancelTokenSource = this.AENPPublications.CancelTokenSource;
                this.CancelCommand.RaiseCanExecuteChanged();
            }
            if (e.PropertyName == ResourceStrings.GetString(4699))
            {
                this.Error = this.AENPPublications.Error;
            }
        }

        /// <summary>
        /// Copies every field of each report into the bound progress properties, on the context
        /// captured by the Progress object.
        /// </summary>
        private void OnProgressChanged(object sender, UpdateProgress e)
        {
            this.MaximumProgress = e.MaximumProgress;
            this.CurrentProgress = e.CurrentProgress;
            this.ProgressMarquee = e.ProgressMarquee;
            this.ActivityDescription = e.ActivityDescription;
            // Routed through the ActuallyUpdating setter, so a report can register or clear this
            // view model's BusyTracker entry.
            this.ActuallyUpdating = e.ActualUpdate;
        }

        /// <summary>
        /// Syncs holdings online. It returns without touching any state when the licence suppresses
        /// holdings or the tracker reports Option3 or Option1 busy; this class itself records an
        /// Option1 entry while ActuallyUpdating is true. Otherwise it refreshes permits, re-reads
        /// registration and, only if registered, runs the package updater with a fresh token and
        /// cancel source. The finally block reports what changed and resets the UI flags.
        /// </summary>
        public async Task SyncAenpHoldingsAsync()
        {
            if (this.Knowledge.CurrentLicence.SuppressAenpHoldings)
            {
                return;
            }
            if (this.BusynessSharer.IsBusy(ComponentKind.Option3, ComponentKind.Option1))
            {
                return;
            }
            ContentPaths paths = this.Folders;
            PackageUpdater updater = new PackageUpdater(paths);
            // Cleared up front so a message from an earlier run is not left showing.
            this.UpdateResultText = string.Empty;
            // Tracked separately from the updater so a permits change is still reported when a
            // later step throws or returns early.
            bool permitsChanged = false;
            try
            {
                try
                {
                    this.ShowSpinner = true;
                    this.ProgressMarquee = true;
                    this.Busy = true;
                    await this.statusViewModel.CheckAccessAsync(ResourceStrings.GetString(450960));
                    if (await this.Knowledge.RefreshPermitsAsync())
                    {
                        permitsChanged = true;
                    }
                    // Permits may have just changed, so registration is re-read. Returning here
                    // still runs the finally block, which clears the flags and reports a permits
                    // change.
                    this.RefreshRegistrationState();
                    if (!this.ViewerRegistered)
                    {
                        return;
                    }
                    TextResult token = await this.Knowledge.TokenMaker.RunAsync();
                    Uri serviceUri = new Uri(LicenceService.ServiceUrl);
                    // A new source for each run. Cancel finds it through the field.
                    this.cancelTokenSource = new CancellationTokenSource();
                    await updater.RunUpdateAsync(token, serviceUri, this.progress, this.cancelTokenSource.Token);
                }
                catch (TaskCanceledException)
                {
                    // TaskCanceledException derives from OperationCanceledException, so this
                    // handler and the next produce the same message.
                    this.Error = ResourceStrings.GetString(451079);
                }
                catch (OperationCanceledException)
                {
                    this.Error = ResourceStrings.GetString(451079);
                }
                catch (Exception exception)
                {
                    // Any other failure shows the exception's message chain and is logged.
                    this.Error = ExceptionFormatter.GetInnerMessages(exception);
                    CrashLogger.WriteToFile(ResourceStrings.GetString(451116), exception);
                }
            }
            finally
            {
                // Cleared first so CanCancel reports false from here on.
                this.cancelTokenSource = null;
                this.ActivityDescription = string.Empty;
                // Both operands are plain bools already computed, so the non-short-circuit | only
                // combines them. For example, no package change with a permits change calls
                // DescribeUpdateResult(false, true) and notifies.
                if (updater.Changed | permitsChanged)
                {
                    this.UpdateResultText = this.DescribeUpdateResult(updater.Changed, permitsChanged);
                    this.NotifyAenpChanged();
                }
                this.ShowSpinner = false;
                this.ProgressMarquee = false;
                this.Busy = false;
                // Going back to false clears this view model's BusyTracker entry.
                this.ActuallyUpdating = false;
            }
        }

        /// <summary>
        /// Chooses the result message by precedence: both changed gives the first text; only
        /// publications gives the second; only permits gives the third when not registered,
        /// otherwise the fourth; neither gives an empty string. It reads the current
        /// ViewerRegistered, so the result depends on RefreshRegistrationState having run.
        /// </summary>
        private string DescribeUpdateResult(bool publicationsChanged, bool permitsChanged)
        {
            if (publicationsChanged & permitsChanged)
            {
                return ResourceStrings.GetString(4710);
            }
            if (publicationsChanged)
            {
                return ResourceStrings.GetString(4791);
            }
            if (permitsChanged)
            {
                if (!this.ViewerRegistered)
                {
                    return ResourceStrings.GetString(4846);
                }
            }
            if (permitsChanged)
            {
                return ResourceStrings.GetString(4941);
            }
            return string.Empty;
        }

        /// <summary>
        /// The feature is on only for an activated licence whose expiry is not OutOfDate and whose
        /// AENP flag is set. For example, an activated licence with AENP true but expiry OutOfDate
        /// gives false.
        /// </summary>
        private void UpdateFeatureAvailability(Licence licence)
        {
            bool available;
            if (licence.IsActivated && licence.LicenceExpiry != Expiry.OutOfDate)
            {
                available = licence.AENP;
            }
            else
            {
                available = false;
            }
            this.FeatureAvailable = available;
        }

        public bool FeatureAvailable
        {
            get
            {
                return this.featureAvailable;
            }
            set
            {
                if (value != this.featureAvailable)
                {
                    this.featureAvailable = value;
                    // Raised only on an actual change, matching what SetProperty does for the
                    // other properties.
                    this.OnPropertyChanged(ResourceStrings.GetString(4998));
                }
            }
        }

        /// <summary>
        /// Computed from the current licence on every read. No PropertyChanged is raised for it in
        /// this class, so bound views see a new value only when they read it again.
        /// </summary>
        public bool AllowRefresh
        {
            get
            {
                return !this.Knowledge.CurrentLicence.SuppressAenpHoldings;
            }
        }

        public bool Busy
        {
            get
            {
                return this.busy;
            }
            set
            {
                this.SetProperty<bool>(ref this.busy, value, ResourceStrings.GetString(4655));
            }
        }

        /// <summary>
        /// Shell-executes ActivationFileLink, which Activate sets to Folders.Root. UseShellExecute
        /// must be true for a folder or document path to open through its associated handler. A
        /// failure shows a message and is logged; nothing is rethrown.
        /// </summary>
        internal void OpenActivationFile()
        {
            try
            {
                Process.Start(new ProcessStartInfo(this.ActivationFileLink) { UseShellExecute = true });
            }
            catch (Exception exception)
            {
                this.Error = ResourceStrings.GetString(5031) + exception.Message;
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(5144), exception));
            }
        }

        /// <summary>
        /// Renders the permit report to a PDF under a fixed file name in the user's temp folder and
        /// can open it. It returns the full path. Exceptions propagate to the caller; the instance
        /// overload catches them.
        /// </summary>
        internal static string ExportActivationFile(bool open, PermitReport2 report)
        {
            CertificateDocumentBuilder builder = new CertificateDocumentBuilder(report);
            PdfSaver saver = builder.CreateDocument();
            string fileName = ResourceStrings.GetString(5193);
            string path = Path.Combine(Path.GetTempPath(), fileName);
            // Any earlier export at the same path is removed before saving.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            saver.Save(path);
            if (open)
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            return path;
        }

        /// <summary>
        /// Returns the exported path, or an empty string when not registered or when export fails,
        /// so callers test for empty. Error is cleared only once the registered check passes.
        /// </summary>
        internal string ExportActivationFile(bool open)
        {
            try
            {
                if (!this.ViewerRegistered)
                {
                    return string.Empty;
                }
                this.Error = string.Empty;
                // The report combines the content folders, the licence's permits, the distributor
                // and the site name and mark from pricing configuration.
                PermitReport2 report = new PermitReport2(this.Folders, this.Knowledge.CurrentLicence.AENPPermits, this.Knowledge.Distributor, PricingConfig.SiteName, PricingConfig.SiteMark);
                return LicenseManagerViewModel.ExportActivationFile(open, report);
            }
            catch (Exception exception)
            {
                this.Error = ResourceStrings.GetString(5232) + exception.Message;
                CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(5289), exception));
            }
            return string.Empty;
        }

        public bool ShowSpinner
        {
            get
            {
                return this.showSpinner;
            }
            set
            {
                this.SetProperty<bool>(ref this.showSpinner, value, ResourceStrings.GetString(5332));
            }
        }

        public string ActivityDescription
        {
            get
            {
                return this.activityDescription;
            }
            set
            {
                this.SetProperty<string>(ref this.activityDescription, value, ResourceStrings.GetString(5355));
            }
        }

        public int CurrentProgress
        {
            get
            {
                return this.currentProgress;
            }
            set
            {
                this.SetProperty<int>(ref this.currentProgress, value, ResourceStrings.GetString(5394));
            }
        }

        public int MaximumProgress
        {
            get
            {
                return this.maximumProgress;
            }
            set
            {
                if (this.maximumProgress != value)
                {
                    this.maximumProgress = value;
                    this.OnPropertyChanged(ResourceStrings.GetString(5425));
                }
            }
        }

        public string Error
        {
            get
            {
                return this.error;
            }
            set
            {
                this.SetProperty<string>(ref this.error, value, ResourceStrings.GetString(4699));
            }
        }

        public string UpdateResultText
        {
            get
            {
                return this.updateResultText;
            }
            set
            {
                this.SetProperty<string>(ref this.updateResultText, value, ResourceStrings.GetString(5456));
            }
        }

        /// <summary>
        /// Marquee mode is for progress with no known total; InstallAsync keeps it on only until
        /// the step count is known.
        /// </summary>
        public bool ProgressMarquee
        {
            get
            {
                return this.progressMarquee;
            }
            set
            {
                if (this.progressMarquee != value)
                {
                    this.progressMarquee = value;
                    this.OnPropertyChanged(ResourceStrings.GetString(5489));
                }
            }
        }

        /// <summary>
        /// Each real change is saved to user settings before the notification is raised, so the
        /// setting always matches the last value set.
        /// </summary>
        public bool InstallLicensed
        {
            get
            {
                return this.installLicensed;
            }
            set
            {
                if (this.installLicensed != value)
                {
                    this.installLicensed = value;
                    AppConfiguration.WriteBool(AppConfiguration.UserSettingsWriter, LicenseManagerViewModel.InstallLicensedSettingKey, this.installLicensed);
                    this.OnPropertyChanged(ResourceStrings.GetString(5520));
                }
            }
        }

        /// <summary>
        /// Sets the two re-register prompts by precedence. A valid permits file for this machine
        /// turns both off. Otherwise a count of exactly three registration attempts asks for
        /// support. Otherwise an entry for the old-style machine id asks to re-register. Otherwise
        /// both stay off. A count of four falls through to the later checks.
        /// </summary>
        private void RefreshRegistrationState()
        {
            ManifestIndex permits = this.Knowledge.CurrentLicence.AENPPermits;
            this.ViewerRegistered = permits.FileValidForThisMachineExists;
            if (this.ViewerRegistered)
            {
                this.PleaseContactSupportToReRegister = false;
                this.PleaseReRegister = false;
            }
            else if (permits.RegistrationAttempts == 3)
            {
                this.PleaseContactSupportToReRegister = true;
                this.PleaseReRegister = false;
            }
            else if (permits.HasEntryFor(this.OldStyleMachineId))
            {
                this.PleaseContactSupportToReRegister = false;
                this.PleaseReRegister = true;
            }
            else
            {
                this.PleaseContactSupportToReRegister = false;
                this.PleaseReRegister = false;
            }
        }

        /// <summary>
        /// Derived on every read from the licence's user permit via PrefixWithMachine, and used
        /// only to look up an entry in the permits.
        /// </summary>
        private string OldStyleMachineId
        {
            get
            {
                return ClientIdentity.PrefixWithMachine(this.Knowledge.CurrentLicence.UserPermit);
            }
        }

        /// <summary>
        /// Read by CanActivate, ExportActivationFile, RefreshUpdatedToText, DescribeUpdateResult
        /// and SyncAenpHoldingsAsync to gate their work.
        /// </summary>
        public bool ViewerRegistered
        {
            get
            {
                return this.viewerRegistered;
            }
            set
            {
                this.SetProperty<bool>(ref this.viewerRegistered, value, ResourceStrings.GetString(5551));
            }
        }

        public string UpdatedToText
        {
            get
            {
                return this.updatedToText;
            }
            set
            {
                this.SetProperty<string>(ref this.updatedToText, value, ResourceStrings.GetString(5584));
            }
        }

        public string ActivationResultText
        {
            get
            {
                return this.activationResultText;
            }
            set
            {
                this.SetProperty<string>(ref this.activationResultText, value, ResourceStrings.GetString(5611));
            }
        }

        public string ActivationFileLink
        {
            get
            {
                return this.activationFileLink;
            }
            set
            {
                this.SetProperty<string>(ref this.activationFileLink, value, ResourceStrings.GetString(5652));
            }
        }

        public PublicationsViewModel AENPPublications
        {
            get
            {
                return this.aenpPublications;
            }
            set
            {
                this.SetProperty<PublicationsViewModel>(ref this.aenpPublications, value, ResourceStrings.GetString(5689));
            }
        }

        /// <summary>
        /// The setter is private and is called only from the internal constructor.
        /// </summary>
        public LicenseManager Knowledge
        {
            get
            {
                return this.knowledge;
            }
            private set
            {
                this.knowledge = value;
            }
        }

        internal BusyTracker BusynessSharer
        {
            get
            {
                return this.busynessSharer;
            }
        }

        /// <summary>
        /// Acts only on a real change. It then adds or clears this instance's entry in the shared
        /// tracker under Option1, which SyncAenpHoldingsAsync checks before starting.
        /// </summary>
        public bool ActuallyUpdating
        {
            get
            {
                return this.actuallyUpdating;
            }
            set
            {
                if (value != this.actuallyUpdating)
                {
                    this.actuallyUpdating = value;
                    this.BusynessSharer.UpdateEntry(ComponentKind.Option1, ResourceStrings.GetString(5722), this, this.actuallyUpdating);
                }
            }
        }

        /// <summary>
        /// Installs content chosen by an InstallationChecker. It resets the UI state, creates a
        /// cancel source, builds an UpdateInstaller that reports through SetActivityDescription and
        /// IncrementProgress, and switches from marquee to a counted bar once the pending steps are
        /// known. The finally block always re-applies permits, re-reads registration, sets a
        /// success or failure text and notifies listeners.
        /// </summary>
        internal async Task InstallAsync(InstallationChecker checker)
        {
            bool installed = false;
            try
            {
                try
                {
                    this.UpdateResultText = string.Empty;
                    this.ProgressMarquee = true;
                    this.Busy = true;
                    this.ActivityDescription = ResourceStrings.GetString(451167);
                    this.Error = string.Empty;
                    // Starts at zero so each IncrementProgress callback advances toward
                    // MaximumProgress, for example 0 of 4, then 1 of 4.
                    this.CurrentProgress = 0;
                    this.ActuallyUpdating = true;
                    this.cancelTokenSource = new CancellationTokenSource();
                    // The new source exists now, so re-raising lets the cancel button enable.
                    this.CancelCommand.RaiseCanExecuteChanged();
                    // The licence key is built from the user permit. The cancel source itself is
                    // passed, not just its token.
                    UpdateInstaller installer = new UpdateInstaller(checker, this.Folders, this.Knowledge.AenpStore, ClientIdentity.BuildLicenceKey(this.Knowledge.CurrentLicence.UserPermit), new Action<string>(this.SetActivityDescription), new Action(this.IncrementProgress), this.cancelTokenSource);
                    this.MaximumProgress = installer.CountPendingSteps();
                    this.ProgressMarquee = false;
                    await installer.InstallAsync(false);
                    installed = true;
                }
                catch (TaskCanceledException)
                {
                    this.Error = ResourceStrings.GetString(451232);
                }
                catch (OperationCanceledException)
                {
                    this.Error = ResourceStrings.GetString(451232);
                }
                catch (Exception exception)
                {
                    this.Error = ResourceStrings.GetString(451267) + exception.Message;
                    CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(451364), exception));
                }
            }
            finally
            {
                this.cancelTokenSource = null;
                this.ActivityDescription = "";
                this.Busy = false;
                this.ProgressMarquee = false;
                this.ActuallyUpdating = false;
                // Runs whether or not the install finished, so registration state is re-read after
                // every attempt.
                this.Knowledge.ApplyPermits();
                this.RefreshRegistrationState();
                if (installed)
                {
                    // Success text is a prefix, the list of installed components and a suffix.
                    this.UpdateResultText = ResourceStrings.GetString(451417) + this.DescribeInstalledComponents(checker) + ResourceStrings.GetString(15645);
                }
                else
                {
                    this.UpdateResultText = ResourceStrings.GetString(451486);
                }
                // Listeners are notified on failure as well as on success.
                this.NotifyAenpChanged();
            }
        }

        /// <summary>
        /// Lists the parts the checker found, in a fixed order, and joins them with a separator.
        /// For example, publications and catalogue only give those two names with one separator
        /// between them; none gives an empty string.
        /// </summary>
        private string DescribeInstalledComponents(InstallationChecker checker)
        {
            List<string> components = new List<string>();
            if (checker.HasPublications)
            {
                components.Add(ResourceStrings.GetString(5749));
            }
            if (checker.HasUpdatesFolder)
            {
                components.Add(ResourceStrings.GetString(5768));
            }
            if (checker.HasCatalogue)
            {
                components.Add(ResourceStrings.GetString(5783));
            }
            if (checker.HasPermitsFile)
            {
                components.Add(ResourceStrings.GetString(5808));
            }
            return string.Join(ResourceStrings.GetString(5823), components);
        }

        /// <summary>
        /// Asks the licence manager to notify refresh listeners, which include this view model
        /// through OnRefreshRequested, then queues an XmlMessage through the messenger.
        /// </summary>
        private void NotifyAenpChanged()
        {
            this.Knowledge.NotifyRefreshRequested();
            this.messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(5828)));
        }

        /// <summary>
        /// A method-group target passed to UpdateInstaller so it can set the activity text.
        /// </summary>
        private void SetActivityDescription(string description)
        {
            this.ActivityDescription = description;
        }

        public RelayCommand2 CancelCommand
        {
            get
            {
                return this.cancelCommand;
            }
            set
            {
                this.cancelCommand = value;
            }
        }

        public RelayCommand2 ImportCommand
        {
            get
            {
                return this.importCommand;
            }
            set
            {
                this.importCommand = value;
            }
        }

        public RelayCommand2 ActivateCommand
        {
            get
            {
                return this.activateCommand;
            }
            set
            {
                this.activateCommand = value;
            }
        }

        /// <summary>
        /// Does nothing when no operation is running or cancellation has already been requested, so
        /// repeated clicks cancel only once. Afterwards CanCancel returns false, and re-raising
        /// CanExecuteChanged disables the button.
        /// </summary>
        private void Cancel()
        {
            if (this.cancelTokenSource == null)
            {
                return;
            }
            if (this.cancelTokenSource.Token.CanBeCanceled)
            {
                if (!this.cancelTokenSource.Token.IsCancellationRequested)
                {
                    this.cancelTokenSource.Cancel();
                    this.ActivityDescription = ResourceStrings.GetString(5849);
                    this.CancelCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Uses the same guards as Cancel: true only while a source exists and has not yet been
        /// cancelled.
        /// </summary>
        private bool CanCancel()
        {
            if (this.cancelTokenSource == null)
            {
                return false;
            }
            if (this.cancelTokenSource.Token.CanBeCanceled)
            {
                return !this.cancelTokenSource.Token.IsCancellationRequested;
            }
            return false;
        }

        public string ImportPath
        {
            get
            {
                return this.importPath;
            }
            set
            {
                // SetProperty returns true only on a real change. Only then is the path persisted
                // and CanImport re-evaluated.
                if (this.SetProperty<string>(ref this.importPath, value, ResourceStrings.GetString(5876)))
                {
                    AppSettings2.AenpImportPath = this.importPath;
                    this.ImportCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public ContentPaths Folders
        {
            get
            {
                return this.folders;
            }
            internal set
            {
                this.folders = value;
            }
        }

        /// <summary>
        /// A null or whitespace path gives false. Otherwise the path's drive must report IsReady,
        /// for example false for a removable drive with no media. Any exception from DriveInfo
        /// counts as not importable.
        /// </summary>
        private bool CanImport()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(this.ImportPath))
                {
                    return false;
                }
                return new DriveInfo(this.ImportPath).IsReady;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An async void command handler. If the checker rejects the path, its message goes to
        /// Error and nothing is installed. The outer catch logs anything that escapes, since an
        /// exception leaving an async void method is raised on the synchronization context.
        /// </summary>
        private async void Import()
        {
            try
            {
                InstallationChecker checker = new InstallationChecker(this.ImportPath, this.Folders);
                if (checker.CanInstall)
                {
                    await this.InstallAsync(checker);
                }
                else
                {
                    this.Error = checker.Message;
                }
            }
            catch (Exception exception)
            {
                CrashLogger.LogError(ResourceStrings.GetString(451589), exception);
            }
        }

        /// <summary>
        /// Builds the "updated to" text only for a registered viewer and empties it otherwise. An
        /// up-to-date manifest gives a fixed text; an out-of-date one gives a prefix followed by
        /// the manifest's WeekNumber. Any exception sets Error and is logged.
        /// </summary>
        private void RefreshUpdatedToText()
        {
            try
            {
                if (this.ViewerRegistered)
                {
                    this.UpdatedToText = string.Empty;
                    UpdateManifest manifest = new UpdateManifest(this.Folders);
                    if (manifest.IsUpToDate)
                    {
                        // An up-to-date manifest can still list missing items. For example, two
                        // missing names are logged as a heading, a blank line and two lines, while
                        // the text still reports up to date.
                        if (manifest.Missing.Any())
                        {
                            StringBuilder b = new StringBuilder();
                            b.AppendLine(ResourceStrings.GetString(5897));
                            b.AppendLine();
                            foreach (string missing in manifest.Missing)
                            {
                                b.AppendLine(missing);
                            }
                            CrashLogger.WriteToFile(ResourceStrings.GetString(5986), new Exception(b.ToString()));
                        }
                        this.UpdatedToText = ResourceStrings.GetString(6039);
                    }
                    else
                    {
                        this.UpdatedToText = ResourceStrings.GetString(6098) + manifest.WeekNumber;
                    }
                }
                else
                {
                    this.UpdatedToText = string.Empty;
                }
            }
            catch (Exception exception)
            {
                this.Error = ResourceStrings.GetString(6121);
                CrashLogger.WriteToFile(ResourceStrings.GetString(6202), exception);
            }
        }

        /// <summary>
        /// Activates the viewer. It runs the updater check, writes a registration request XML into
        /// Folders.Root and links to that folder. Unless holdings are suppressed, it logs in to the
        /// licensing service, maps the response to texts, syncs holdings and sets the internet
        /// timer. The finally block always clears the spinner.
        /// </summary>
        private async void Activate()
        {
            try
            {
                try
                {
                    if (this.Busy)
                    {
                        // Returning here still runs the finally block, which leaves ShowSpinner
                        // false.
                        return;
                    }
                    this.ShowSpinner = true;
                    this.ActivationResultText = string.Empty;
                    this.ActivationFileLink = string.Empty;
                    this.UpdateResultText = string.Empty;
                    LaunchResult launch = ViewerLauncher.RunUpdaterCheck();
                    // Any non-zero exit code stops activation before a request file is written.
                    if (launch.ExitCode != 0)
                    {
                        this.Error = ResourceStrings.GetString(451612) + launch.Details;
                        this.ActivationResultText = ResourceStrings.GetString(451667);
                        CrashLogger.WriteToFile(ResourceStrings.GetString(451744), new Exception(this.Error));
                        return;
                    }
                    string details = launch.Details;
                    this.ActivationResultText = details;
                    string licenceKey = ClientIdentity.BuildLicenceKey(this.Knowledge.CurrentLicence.UserPermit);
                    RegistrationRequest request = new RegistrationRequest(licenceKey, details, DateTime.UtcNow);
                    string requestPath = Path.Combine(this.Folders.Root, ResourceStrings.GetString(451815));
                    // The request file is saved before any online step, so the folder link is
                    // already offered if the service cannot be reached.
                    request.Xml.Save(requestPath);
                    this.ActivationResultText = ResourceStrings.GetString(451870);
                    this.ActivationFileLink = this.Folders.Root;
                    string activationRequest = Licence.BuildActivationRequest(this.Knowledge.CyrotoBuildDate);
                    string storedKey = this.Knowledge.CurrentLicence.LicenceKey;
                    if (this.Knowledge.CurrentLicence.SuppressAenpHoldings)
                    {
                        // With holdings suppressed, activation ends here with the request file
                        // written but no login.
                        this.ActivationResultText = ResourceStrings.GetString(452492);
                    }
                    else
                    {
                        await this.statusViewModel.CheckAccessAsync(ResourceStrings.GetString(451947));
                        UpdateClient.ApiResponse response = await UpdateClient.LoginAsync(LicenceService.AdeptLicensingWebService, request.Xml.ToString(), activationRequest, storedKey);
                        // The spinner goes off once the service answers; the finally block repeats
                        // this for the other paths.
                        this.ShowSpinner = false;
                        if (response.Success)
                        {
                            this.ActivationResultText = ResourceStrings.GetString(452056);
                            this.Error = string.Empty;
                            this.ActivationFileLink = string.Empty;
                        }
                        else if (response.Status.Equals(ResourceStrings.GetString(452304), StringComparison.InvariantCultureIgnoreCase))
                        {
                            this.ActivationResultText = string.Empty;
                            this.Error = response.StatusMessage;
                            this.ActivationFileLink = string.Empty;
                        }
                        else
                        {
                            this.Error = ResourceStrings.GetString(452321);
                            CrashLogger.WriteToFile(ResourceStrings.GetString(452461), new Exception(this.Error));
                        }
                        // Runs after every login response, successful or not, subject to the sync
                        // method's own early returns.
                        await this.SyncAenpHoldingsAsync();
                        // 0.5 hours sets the interval to thirty minutes.
                        UpdateChecker.SetInternetTimerInterval(TimeSpan.FromHours(0.5));
                    }
                }
                catch (HttpRequestException exception)
                {
                    // Handlers are tried in order: HTTP failures, then TaskCanceledException, then
                    // anything else, including other OperationCanceledException types.
                    this.ActivationResultText = string.Empty;
                    this.Error = ResourceStrings.GetString(452565) + exception.Message;
                    CrashLogger.WriteToFile(ResourceStrings.GetString(452642), exception);
                }
                catch (TaskCanceledException exception)
                {
                    this.ActivationResultText = string.Empty;
                    this.Error = ResourceStrings.GetString(452721);
                    CrashLogger.WriteToFile(ResourceStrings.GetString(452794), exception);
                }
                catch (Exception exception)
                {
                    this.ActivationResultText = string.Empty;
                    this.Error = ResourceStrings.GetString(451612) + exception.Message;
                    CrashLogger.WriteToFile(ResourceStrings.GetString(452875), exception);
                }
            }
            finally
            {
                this.ShowSpinner = false;
            }
        }

        /// <summary>
        /// Activation is offered only while the viewer is not registered.
        /// </summary>
        private bool CanActivate()
        {
            return !this.ViewerRegistered;
        }

        public bool PleaseContactSupportToReRegister
        {
            get
            {
                return this.pleaseContactSupportToReRegister;
            }
            set
            {
                this.SetProperty<bool>(ref this.pleaseContactSupportToReRegister, value, ResourceStrings.GetString(6277));
            }
        }

        public bool PleaseReRegister
        {
            get
            {
                return this.pleaseReRegister;
            }
            set
            {
                this.SetProperty<bool>(ref this.pleaseReRegister, value, ResourceStrings.GetString(6342));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local so a concurrent unsubscribe between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// object.Equals handles nulls and boxed values, so the field is written and the event
        /// raised only on a real change. Every caller here passes a resource-string name, so the
        /// CallerMemberName default is not used.
        /// </summary>
        private bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!object.Equals(field, value))
            {
                field = value;
                this.OnPropertyChanged(propertyName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Contains no await, so it runs to completion during the event raise. Permits are applied
        /// before registration is re-read, so RefreshRegistrationState sees the new licence's
        /// permits. Failures are logged only.
        /// </summary>
        private async void OnLicenceChanged(Licence licence)
        {
            try
            {
                this.UpdateFeatureAvailability(licence);
                this.Knowledge.ApplyPermits();
                this.RefreshRegistrationState();
            }
            catch (Exception exception)
            {
                CrashLogger.WriteToFile(ResourceStrings.GetString(452908), exception);
            }
        }

        /// <summary>
        /// The text is refreshed first, then the publications list is reloaded.
        /// </summary>
        private void OnRefreshRequested()
        {
            this.RefreshUpdatedToText();
            this.AENPPublications.ReloadPublications();
        }

        private void IncrementProgress()
        {
            // The increment goes through the property setter, so each step raises a change
            // notification.
            this.CurrentProgress++;
        }
    }
}
