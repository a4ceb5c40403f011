/*
 * Tracks software update state for a bound view and drives update checks and installs through an
 * UpdateService built from the supplied data source. CheckForUpdatesAsync and PerformUpdateAsync
 * first await an access check on the status view model, then raise a busy flag, call the service,
 * and copy the service's availability, coverage label and install state back into properties in
 * their finally blocks. The busy setters raise notifications for dependent names and post a
 * message through the messenger. Changing AutoUpdatesOn starts a full update or a plain check on a
 * thread-pool task whenever nothing is busy. Data-source and licence events refresh state or
 * re-raise notifications.
 */
namespace Routing
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using System.Threading.Tasks;
    using System.IO;
    using System.Windows;

    internal class UpdateViewModel : NotifyPropertyChangedBase
    {
        #region Private Members

        /// <summary>
        /// Holds the update state that the properties mirror. The view model copies values out of
        /// it after each operation rather than reading it live.
        /// </summary>
        private readonly UpdateService updateService;

        private bool updatesAvailable;

        private bool autoUpdatesOn;

        private bool updateBusy;

        private bool checkBusy;

        private bool cancelling;

        private string error;

        private string updateStatusDescription;

        private string progressDescription;

        private double currentProgressPercentage;

        private string lastUpdateDescription;

        private IDataSource dataSource;
        private LicenseManager licenseManager;
        private readonly WindowMessenger messenger;
        private StatusViewModel statusViewModel;

        /// <summary>
        /// Replaced with a new source at the start of each download run, so CancelUpdate acts on
        /// the most recently started run.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private bool prirorioInstalled;

        #endregion

        #region Constructor

        /// <summary>
        /// Outside the WPF designer this constructor leaves every field at its default, including
        /// the service, messenger and licence manager. Inside the designer it only fills sample
        /// text for the layout.
        /// </summary>
        public UpdateViewModel()
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                this.Error = ResourceStrings.GetString(9258);
                this.LastUpdateDescription =
                    ResourceStrings.GetString(9299);
                this.UpdateStatusDescription =
                    ResourceStrings.GetString(9332);
                this.Cancelling = false;
                this.PrirorioInstalled = true;
            }
        }

        /// <summary>
        /// updateService must exist before GetCoverageLabel is called below, and messenger must be
        /// assigned before AutoUpdatesOn is set, because that setter can reach the CheckBusy
        /// setter, which posts to the messenger.
        /// </summary>
        public UpdateViewModel(LicenseManager licenseManager, WindowMessenger messenger,
            StatusViewModel statusViewModel, IDataSource dataSource)
        {
            this.licenseManager = licenseManager;
            this.messenger = messenger;
            this.statusViewModel = statusViewModel;
            this.updateService = new UpdateService(dataSource);

            this.Cancelling = false;

            this.LastUpdateDescription = this.updateService.GetCoverageLabel();
            this.Error = string.Empty;
            this.ProgressDescription = string.Empty;
            this.UpdateStatusDescription = string.Empty;
            this.CurrentProgressPercentage = 0.0;
            this.cancellationTokenSource = new CancellationTokenSource();

            // This goes through the setter, and Busy is still false at this point, so constructing
            // the object always starts a background task: a full update when auto updates are
            // enabled, otherwise a check.
            this.AutoUpdatesOn = AutoUpdateSettings.Enabled;

            this.licenseManager.LicenceChanged +=
                new LicenseManager.LicenceChangedHandler(
                    this.OnLicenceChanged);

            dataSource = dataSource;
            this.dataSource = dataSource;
            // Every DataChanged event reloads products and recomputes the status and coverage text
            // through RefreshUpdateState.
            this.dataSource.DataChanged += new Action(this.OnDataChanged);
        }

        #endregion

        #region Properties

        public bool UpdatesAvailable
        {
            get => this.updatesAvailable;

            set
            {
                // SetProperty returns true only when the value changed. In that case, extra
                // property names are raised so bindings re-read derived properties such as
                // UpdateReady and CheckReady.
                if (base.SetProperty(ref this.updatesAvailable, value,
                    ResourceStrings.GetString(8626)))
                {
                    this.OnPropertyChanged(
                        ResourceStrings.GetString(8659));
                    this.OnPropertyChanged(
                        ResourceStrings.GetString(8706));
                    this.OnPropertyChanged(
                        ResourceStrings.GetString(8729));
                }
            }
        }

        public bool AutoUpdatesOn
        {
            get => this.autoUpdatesOn;
            set
            {
                if (base.SetProperty(ref this.autoUpdatesOn, value,
                    ResourceStrings.GetString(8750)))
                {
                    AutoUpdateSettings.Enabled = value;
                    this.OnPropertyChanged(
                        ResourceStrings.GetString(8706));
                }

                // This sits outside the change test, so assigning the same value again still
                // starts a new update or check whenever neither operation is running.
                if (!this.Busy)
                {
                    if (this.AutoUpdatesOn)
                    {
                        // The task is not awaited. Failures inside the try blocks of the started
                        // methods surface through Error rather than here.
                        Task.Run(new Func<Task>(this.StartAutoUpdate));
                    }
                    else
                    {
                        Task task = Task.Run(new Func<Task>(this.StartCheck));
                    }
                }
            }
        }

        /// <summary>
        /// Busy is computed, not stored, so each busy setter raises an extra name to keep bindings
        /// on Busy current.
        /// </summary>
        public bool Busy => this.CheckBusy || this.UpdateBusy;

        public bool CheckBusy
        {
            get => checkBusy;
            set
            {
                if (base.SetProperty(ref checkBusy, value,
                    ResourceStrings.GetString(8301)))
                {
                    OnPropertyChanged(ResourceStrings.GetString(4655));
                    OnPropertyChanged(
                        ResourceStrings.GetString(8729));
                    // Posted only when the value actually changes. The UpdateBusy setter posts the
                    // same message shape with a different value in the second field, which lets
                    // receivers tell the two operations apart.
                    this.messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(8777))
                        .AddField(ResourceStrings.GetString(8792), value)
                        .AddField(ResourceStrings.GetString(8801), ResourceStrings.GetString(8824))
                        .AddField(ResourceStrings.GetString(8849), ResourceStrings.GetString(8862)));
                }
            }
        }

        public bool UpdateBusy
        {
            get => this.updateBusy;
            set
            {
                if (base.SetProperty(ref this.updateBusy, value,
                    ResourceStrings.GetString(8895)))
                {
                    this.OnPropertyChanged(ResourceStrings.GetString(4655));
                    this.OnPropertyChanged(
                        ResourceStrings.GetString(8706));
                    this.OnPropertyChanged(
                        ResourceStrings.GetString(8729));
                    this.messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(8777))
                        .AddField(ResourceStrings.GetString(8792), value)
                        .AddField(ResourceStrings.GetString(8801), ResourceStrings.GetString(8916))
                        .AddField(ResourceStrings.GetString(8849), ResourceStrings.GetString(8862)));
                }
            }
        }

        /// <summary>
        /// Enables the manual install action. For example, with AutoUpdatesOn false, UpdateBusy
        /// false and UpdatesAvailable true, the result is true; turning auto updates on makes it
        /// false.
        /// </summary>
        public bool UpdateReady
        {
            get
            {
                if(this.AutoUpdatesOn) return false;
                if(this.UpdateBusy) return false;
                return this.UpdatesAvailable;
            }
        }

        /// <summary>
        /// Returns false while a manual update is offered; otherwise it is true only when neither a
        /// check nor an update is running.
        /// </summary>
        public bool CheckReady
        {
            get
            {
                if (this.UpdateReady) return false;
                return !this.CheckBusy && !this.UpdateBusy;
            }
        }

        public bool Cancelling
        {
            get => this.cancelling;
            set
            {
                base.SetProperty(ref this.cancelling, value,
                    ResourceStrings.GetString(8941));
            }
        }

        public string Error
        {
            get => this.error;
            set
            {
                // DisplayError is derived from Error, so its name is raised whenever Error
                // changes.
                if (base.SetProperty(ref this.error, value,
                    ResourceStrings.GetString(4699)))
                {
                    this.OnPropertyChanged(
                        ResourceStrings.GetString(8962));
                }
            }
        }

        public bool DisplayError => !string.IsNullOrWhiteSpace(this.Error);

        public string ProgressDescription
        {
            get => this.progressDescription;
            set
            {
                base.SetProperty(ref this.progressDescription, value,
                    ResourceStrings.GetString(8987));
            }
        }

        public string UpdateStatusDescription
        {
            get => this.updateStatusDescription;
            set
            {
                // The extra notification keeps DisplayUpdateStatus in step with this text.
                if (base.SetProperty(ref this.updateStatusDescription, value,
                    ResourceStrings.GetString(8659)))
                {
                    this.OnPropertyChanged(
                        ResourceStrings.GetString(9026));
                }
            }
        }

        public bool DisplayUpdateStatus => !string.IsNullOrWhiteSpace(this.UpdateStatusDescription);

        public bool PrirorioInstalled
        {
            get => prirorioInstalled;
            set
            {
                if (base.SetProperty(ref this.prirorioInstalled, value,
                    ResourceStrings.GetString(9065)))
                {
                    this.OnPropertyChanged(
                        ResourceStrings.GetString(9090));
                }
            }
        }

        public string LastUpdateDescription
        {
            get => this.lastUpdateDescription;
            set
            {
                base.SetProperty(ref this.lastUpdateDescription, value,
                    ResourceStrings.GetString(9105));
            }
        }

        public double CurrentProgressPercentage
        {
            get => this.currentProgressPercentage;
            set
            {
                base.SetProperty(ref this.currentProgressPercentage, value,
                    ResourceStrings.GetString(9148)); 
            }
        }

        #endregion

        #region Public Methods

        public bool Visible
        {
            get
            {
                // Visible requires an activated licence that is not out of date and the PRIRORIO
                // product installed; licence changes raise this name so the binding re-reads it.
                if (this.licenseManager.CurrentLicence.IsActivated)
                {
                    if (this.licenseManager.CurrentLicence.LicenceExpiry !=
                        OBBEBEX.Enums.Expiry.OutOfDate && this.PrirorioInstalled)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Errors, including a failed fetch or save, are reported through Error instead of being
        /// thrown to the caller.
        /// </summary>
        public async Task ShowSummaryAsync()
        {
            try
            {
                this.Error = string.Empty;
                string filename = ResourceStrings.GetString(453491);
                string filepath = Path.Combine(Path.GetTempPath(), filename);

                Bitmap picture = await this.updateService.GetCertificateAsync();

                try
                {
                    // The temp file name is fixed, so an earlier copy is removed before saving a
                    // new one.
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }

                    picture.Save(filepath);
                }
                finally
                {
                    // The bitmap is released whether or not the save succeeded.
                    picture?.Dispose();
                }

                // UseShellExecute lets a data file, rather than an executable, open in the
                // application the shell associates with it.
                Process process = Process.Start(new ProcessStartInfo(filepath) { UseShellExecute = true });

                filepath = null;
            }
            catch (Exception e)
            {
                this.Error = e.Message;
            }
        }

        public async Task CheckForUpdatesAsync()
        {
            // This call sits outside the try block, so an exception from it reaches the caller and
            // leaves CheckBusy untouched.
            await this.statusViewModel.CheckAccessAsync(
                ResourceStrings.GetString(453540));

            try
            {
                this.Error = string.Empty;

                this.CheckBusy = true;
                await this.updateService.CheckForUpdatesAsync();
            }
            catch (Exception e)
            {
                this.Error = e.Message;
                CrashLogger.WriteToFile(ResourceStrings.GetString(453645), e);
            }
            finally
            {
                // UpdatesAvailable is set before GetUpdateStatusDescription because that method
                // reads it. CheckBusy is cleared last, so listeners see the check as running until
                // all state is copied.
                this.UpdatesAvailable = this.updateService.UpdatesAvailable;
                this.UpdateStatusDescription = this.GetUpdateStatusDescription();
                this.LastUpdateDescription = this.updateService.GetCoverageLabel();
                this.PrirorioInstalled = this.updateService.PrirorioInstalled;
                this.CheckBusy = false;
            }
        }

        public async Task PerformUpdateAsync()
        {
            await this.statusViewModel.CheckAccessAsync(
                ResourceStrings.GetString(453694));

            try
            {
                // The nested check does its own access test and toggles CheckBusy. UpdateBusy is
                // raised only after that check finishes.
                await this.CheckForUpdatesAsync();

                this.UpdateBusy = true;
                this.Cancelling = false;
                this.Error = string.Empty;
                this.UpdateStatusDescription = string.Empty;
                
                // When the check finds nothing, only the finally block runs.
                if (this.updateService.UpdatesAvailable)
                {
                    // A fresh source is needed because a source cancelled during an earlier run
                    // would cancel this one immediately.
                    this.cancellationTokenSource = new CancellationTokenSource();
                    // Progress<T> posts reports to the synchronization context current at
                    // creation. When this method runs from Task.Run there is none, so reports
                    // arrive on thread-pool threads.
                    IProgress<double> progress = new Progress<double>(this.OnProgressChanged);
                    this.ProgressDescription = ResourceStrings.GetString(453799);

                    await this.updateService.DownloadUpdatesAsync(this.cancellationTokenSource.Token, progress);

                    this.ProgressDescription = ResourceStrings.GetString(64736);
                    await this.updateService.ApplyUpdatesAsync(this.cancellationTokenSource.Token, progress);
                    // Forces the bar to full whatever the last reported value was.
                    progress.Report(100.0);
                    this.ProgressDescription = ResourceStrings.GetString(453838);
                    progress = null;
                }
            }
            catch (OperationCanceledException)
            {
                this.Cancelling = false;
                this.Error = ResourceStrings.GetString(453873);
            }
            catch (Exception e)
            {
                this.Error = e.Message;
                CrashLogger.LogError(ResourceStrings.GetString(453645), e);
            }
            finally
            {
                // Busy is cleared first, then service state is copied back, whether the run
                // succeeded, failed or was cancelled.
                this.UpdateBusy = false;
                this.UpdatesAvailable = this.updateService.UpdatesAvailable;
                this.LastUpdateDescription = this.updateService.GetCoverageLabel();
                this.UpdateStatusDescription = this.GetUpdateStatusDescription();
            }
        }

        /// <summary>
        /// Cancelling stays true until the running download or apply observes the token and throws.
        /// If nothing is running, the cancelled source is simply replaced by the next
        /// PerformUpdateAsync.
        /// </summary>
        internal void CancelUpdate()
        {
            if (this.cancellationTokenSource != null)
            {
                this.Cancelling = true;
                this.cancellationTokenSource.Cancel();
            }
        }

        #endregion

        #region Private Methods

        private void OnDataChanged()
        {
            this.RefreshUpdateState();
        }

        /// <summary>
        /// This path can only clear UpdatesAvailable, when the service reports its list as current.
        /// Setting it to true happens only after a check or an update.
        /// </summary>
        private void RefreshUpdateState()
        {
            this.updateService.LoadProducts();
            if (this.updateService.IsUpdateListCurrent())
            {
                this.UpdatesAvailable = false;
            }

            this.UpdateStatusDescription = this.GetUpdateStatusDescription();
            this.LastUpdateDescription = this.updateService.GetCoverageLabel();
        }

        /// <summary>
        /// Raises a single name so the binding re-reads Visible, which depends on the current
        /// licence.
        /// </summary>
        private void OnLicenceChanged(Licence licence)
        {
            this.OnPropertyChanged(
                ResourceStrings.GetString(9090));
        }

        /// <summary>
        /// Returning an empty string makes DisplayUpdateStatus false.
        /// </summary>
        private string GetUpdateStatusDescription()
        {
            if (this.UpdatesAvailable)
            {
                return ResourceStrings.GetString(9199);
            }

            return string.Empty;
        }
        /// <summary>
        /// Handing Task.Run a Func&lt;Task&gt; makes the returned task track the whole async
        /// operation, not just its start.
        /// </summary>
        private Task StartAutoUpdate()
        {
            return this.PerformUpdateAsync();
        }

        private Task StartCheck()
        {
            return this.CheckForUpdatesAsync();
        }

        /// <summary>
        /// Values pass through unchanged, so the scale is whatever the service reports, with 100
        /// set explicitly once the apply step finishes.
        /// </summary>
        private void OnProgressChanged(double value)
        {
            this.CurrentProgressPercentage = value;
        }

        #endregion
    }
}
