/*
 * Keeps an observable list of vessel rows in step with a vessel feed monitor, and reports vessel
 * changes and busy state through a window messenger. The runtime constructor builds the monitor,
 * subscribes to its two events and fills the list once from data the monitor already holds. Time
 * selections come in through ApplySelection. They run on a worker task and either load the latest
 * data or data around a chosen moment through FetchVesselsAsync. That method lets one fetch body
 * run at a time, using a one-slot semaphore and a shared cancellation source, so a new request
 * cancels the one in progress. In offline mode a timer reapplies the current selection after each
 * interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Routing
{
    /// <summary>
    /// Every property except RefreshCommand sets its field through the base SetProperty, which
    /// raises change notifications for bound views.
    /// </summary>
    internal class VesselListViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Supplies the vessel list, last fix times and bracketed fixes; created once in the
        /// runtime constructor and left null by the design-time one.
        /// </summary>
        private VesselFeedMonitor feedMonitor;
        private WindowMessenger messenger;
        private StatusViewModel statusViewModel;
        /// <summary>
        /// Non-null only while a fetch holds fetchGate; the finally block of FetchVesselsAsync
        /// clears it, and a waiting fetch polls for that.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationSource;
        /// <summary>
        /// One slot, so at most one fetch body runs at a time.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim fetchGate = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Created only on the first offline selection; stopped on each tick and restarted after
        /// the refresh, so ticks never overlap a running refresh.
        /// </summary>
        private System.Timers.Timer offlineTimer;
        
        private RelayCommand2 refreshCommand;
        
        private System.DateTime selectedDateTime;
        
        private bool followCurrentTime;
        
        private System.Collections.ObjectModel.ObservableCollection<LicenceAreaRow> vessels;
        
        private LicenceAreaRow selectedVessel;
        
        private bool offline;
        
        private bool busy;
        
        private bool alert = true;
        
        private string errorMessage = "";
        /// <summary>
        /// Design-time constructor: it fills sample data only inside the designer and otherwise
        /// leaves every field at its default.
        /// </summary>
        public VesselListViewModel()
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
            {
                GaldaNia.Web.APIData.VesselInfo firstVessel = new GaldaNia.Web.APIData.VesselInfo {Name = ResourceStrings.GetString(43728), IMONumber = ResourceStrings.GetString(43733), CompanyName = ResourceStrings.GetString(43746), VesselID = 1};
                GaldaNia.Web.APIData.VesselInfo secondVessel = new GaldaNia.Web.APIData.VesselInfo {Name = ResourceStrings.GetString(43751), IMONumber = ResourceStrings.GetString(43756), CompanyName = ResourceStrings.GetString(43769), VesselID = 2};
                GaldaNia.Web.APIData.VesselInfo thirdVessel = new GaldaNia.Web.APIData.VesselInfo {Name = ResourceStrings.GetString(43774), IMONumber = ResourceStrings.GetString(43779), CompanyName = ResourceStrings.GetString(43792), VesselID = 3};
                // The sample rows show three fix states: fixed now, no fix, and a fix three hours
                // old; the messenger is null because nothing is sent at design time.
                Vessels = new System.Collections.ObjectModel.ObservableCollection<LicenceAreaRow>
                {
                    new LicenceAreaRow (firstVessel, System.DateTime.UtcNow, null),
                    new LicenceAreaRow (secondVessel, null, null),
                    new LicenceAreaRow (thirdVessel, System.DateTime.UtcNow - System.TimeSpan.FromHours(3), null)
                };
                SelectedDateTime = System.DateTime.UtcNow;
                ErrorMessage = ResourceStrings.GetString(43797);
                Offline = true;
            }
        }
        public VesselListViewModel(LicenseManager licenseManager, WindowMessenger messenger, StatusViewModel statusViewModel)
        {
            this.alert = true;
            this.errorMessage = "";
            // Starts out following the current time, so the first update uses UtcNow.
            this.SelectedDateTime = System.DateTime.UtcNow;
            this.FollowCurrentTime = true;
            this.messenger = messenger;
            this.statusViewModel = statusViewModel;
            string licenceKey = licenseManager.CurrentLicence.LicenceKey;
            // Offline comes from configuration, defaulting to false, and is passed on to the
            // monitor.
            this.Offline = AppConfiguration.GetBool(AppConfiguration.Current, ResourceStrings.GetString(43830), false);
            // The activation request is built by a callback, so the monitor creates it only when
            // it needs one.
            this.feedMonitor = new VesselFeedMonitor (licenseManager.GaldaNiaFolder, this.Offline, new System.Uri(LicenceService.AdeptLicensingWebService), licenceKey, () =>
            {
                return Licence.BuildActivationRequest(licenseManager.CyrotoBuildDate);
            });
            this.feedMonitor.VesselUpdated += new System.EventHandler<GaldaNia.Web.APIData.VesselInfo> (this.OnVesselUpdated);
            this.feedMonitor.VesselsChanged += new System.EventHandler (this.OnVesselsChanged);
            this.RefreshCommand = new RelayCommand2 (async () =>
            {
                await this.LoadLatestAsync();
            });
            // ReloadVessels copies the current collection with ToList, which throws on null, so an
            // empty collection must exist first.
            this.Vessels = new System.Collections.ObjectModel.ObservableCollection<LicenceAreaRow> ();
            // The initial fill reads the monitor's stored data directly and runs no availability
            // check.
            System.Collections.Generic.IEnumerable<GaldaNia.Web.APIData.VesselInfo> loadedVessels = this.ReloadVessels();
        }
        public RelayCommand2 RefreshCommand
        {
            get
            {
                return this.refreshCommand;
            }
            set
            {
                this.refreshCommand = value;
            }
        }
        /// <summary>
        /// System.Timers.Timer raises this on a pool thread; stopping first keeps the timer from
        /// firing again while RunRefreshAsync runs, and that method restarts it.
        /// </summary>
        private void OnOfflineTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.offlineTimer.Stop();
            System.Threading.Tasks.Task refreshTask = System.Threading.Tasks.Task.Run(new System.Func<System.Threading.Tasks.Task>(this.RunRefreshAsync));
        }
        private void OnVesselsChanged(object sender, System.EventArgs e)
        {
            this.ReloadVessels();
        }
        /// <summary>
        /// Rebuilds the rows from the monitor and compares them with the old rows by VesselID. For
        /// each old row that ExceptUsing returns, it queues a message with that vessel's ID, name,
        /// IMO number and company. It returns the monitor's vessel enumeration.
        /// </summary>
        private System.Collections.Generic.IEnumerable<GaldaNia.Web.APIData.VesselInfo> ReloadVessels()
        {
            System.Collections.Generic.List<LicenceAreaRow> previousVessels = System.Linq.Enumerable.ToList<LicenceAreaRow> (this.Vessels);
            // A new collection is assigned rather than cleared, so the Vessels setter raises a
            // change for the whole list.
            this.Vessels = new System.Collections.ObjectModel.ObservableCollection<LicenceAreaRow> ();
            System.Collections.Generic.IEnumerable<GaldaNia.Web.APIData.VesselInfo> vesselInfos = this.feedMonitor.GetVessels();
            using (System.Collections.Generic.IEnumerator<GaldaNia.Web.APIData.VesselInfo> enumerator = vesselInfos.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GaldaNia.Web.APIData.VesselInfo vesselInfo = enumerator.Current;
                    // Each row gets the monitor's last fix time for that vessel and the messenger
                    // for its own messages.
                    this.Vessels.Add(new LicenceAreaRow (vesselInfo, this.feedMonitor.GetLastFixTime(vesselInfo), this.messenger));
                }
            }
            System.Collections.Generic.IEnumerable<LicenceAreaRow> removedVessels = EnumerableExtensions.ExceptUsing<LicenceAreaRow> (previousVessels, this.Vessels, (LicenceAreaRow a, LicenceAreaRow b) =>
            {
                return a.VesselID == b.VesselID;
            });
            using (System.Collections.Generic.IEnumerator<LicenceAreaRow> removedEnumerator = removedVessels.GetEnumerator())
            {
                while (removedEnumerator.MoveNext())
                {
                    LicenceAreaRow removedVessel = removedEnumerator.Current;
                    // Uses the same message name as SendVesselUpdate but carries no fix payload.
                    XmlMessage message = new XmlMessage(ResourceStrings.GetString(43374));
                    message.AddField(ResourceStrings.GetString(43411), removedVessel.VesselID);
                    message.AddField(ResourceStrings.GetString(43428), removedVessel.Name);
                    message.AddField(ResourceStrings.GetString(43449), removedVessel.IMONumber);
                    message.AddField(ResourceStrings.GetString(43468), removedVessel.CompanyName);
                    this.messenger.QueueAndNotify(message);
                }
            }
            return vesselInfos;
        }
        private void OnVesselUpdated(object sender, GaldaNia.Web.APIData.VesselInfo vessel)
        {
            this.SendVesselUpdate(vessel);
        }
        /// <summary>
        /// Reads the window in hours from configuration, default 12; a configured 6 gives
        /// TimeSpan.FromHours(6).
        /// </summary>
        private System.TimeSpan GetFixWindow()
        {
            return System.TimeSpan.FromHours(AppConfiguration.GetDouble(AppConfiguration.Current, ResourceStrings.GetString(43491), 12d));
        }
        /// <summary>
        /// Builds one vessel message whose payload is the XML for the fixes that bracket the chosen
        /// time, plus the vessel's identity fields and a historic flag.
        /// </summary>
        private void SendVesselUpdate(GaldaNia.Web.APIData.VesselInfo vessel)
        {
            System.DateTime fixTime = this.FollowCurrentTime ? System.DateTime.UtcNow : this.SelectedDateTime;
            // Historic means more than five seconds before now: with now at 10:00:03, a selected
            // 10:00:00 is not historic but 09:59:50 is. When following the current time, fixTime
            // is read just before this second UtcNow, so the flag is false.
            bool isHistoric = fixTime < System.DateTime.UtcNow.AddSeconds(-5);
            // The fixes are searched within the configured window around fixTime.
            FixBracket bracket = this.feedMonitor.GetBracketedFixes(vessel.VesselID, fixTime, this.GetFixWindow());
            XmlMessage message = new XmlMessage(ResourceStrings.GetString(43374));
            message.WithPayload(bracket.ToXml().ToString());
            message.AddField(ResourceStrings.GetString(43411), vessel.VesselID);
            message.AddField(ResourceStrings.GetString(43428), vessel.Name);
            message.AddField(ResourceStrings.GetString(43534), vessel.IMONumber);
            message.AddField(ResourceStrings.GetString(43468), vessel.CompanyName);
            message.AddField(ResourceStrings.GetString(43553), isHistoric);
            this.messenger.QueueAndNotify(message);
        }
        public System.DateTime SelectedDateTime
        {
            get
            {
                return this.selectedDateTime;
            }
            set
            {
                bool changed = base.SetProperty<System.DateTime>(ref this.selectedDateTime, value, ResourceStrings.GetString(43570));
            }
        }
        public bool FollowCurrentTime
        {
            get
            {
                return this.followCurrentTime;
            }
            set
            {
                bool changed = base.SetProperty<bool>(ref this.followCurrentTime, value, ResourceStrings.GetString(43603));
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<LicenceAreaRow> Vessels
        {
            get
            {
                return this.vessels;
            }
            set
            {
                bool changed = base.SetProperty<System.Collections.ObjectModel.ObservableCollection<LicenceAreaRow>>(ref this.vessels, value, ResourceStrings.GetString(43638));
            }
        }
        public LicenceAreaRow SelectedVessel
        {
            get
            {
                return this.selectedVessel;
            }
            set
            {
                base.SetProperty<LicenceAreaRow>(ref this.selectedVessel, value, ResourceStrings.GetString(43653));
            }
        }
        public bool Offline
        {
            get
            {
                return this.offline;
            }
            set
            {
                bool changed = base.SetProperty<bool>(ref this.offline, value, ResourceStrings.GetString(43682));
            }
        }
        /// <summary>
        /// Sets the field and queues a status message only when the value really changes, so
        /// setting the same value again sends nothing.
        /// </summary>
        public bool Busy
        {
            get
            {
                return this.busy;
            }
            set
            {
                if (value != this.busy)
                {
                    bool changed = base.SetProperty<bool>(ref this.busy, value, ResourceStrings.GetString(4655));
                    XmlMessage message = new XmlMessage(ResourceStrings.GetString(8777));
                    message.AddField(ResourceStrings.GetString(8792), value);
                    message.AddField(ResourceStrings.GetString(8801), ResourceStrings.GetString(43697));
                    message.AddField(ResourceStrings.GetString(8849), ResourceStrings.GetString(8862));
                    this.messenger.QueueAndNotify(message);
                }
            }
        }
        public bool Alert
        {
            get
            {
                return this.alert;
            }
            set
            {
                bool changed = base.SetProperty<bool>(ref this.alert, value, ResourceStrings.GetString(8437));
            }
        }
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                bool changed = base.SetProperty<string>(ref this.errorMessage, value, ResourceStrings.GetString(9703));
            }
        }
        /// <summary>
        /// Hands the work to the thread pool and returns at once.
        /// </summary>
        internal void ApplySelection(System.DateTime dateTime, bool followCurrentTime)
        {
            System.Threading.Tasks.Task.Run(() => this.ApplyTimeSelectionAsync(dateTime, followCurrentTime));
        }
        private async System.Threading.Tasks.Task ApplyTimeSelectionAsync(System.DateTime dateTime, bool followCurrentTime)
        {
            // Both properties are stored before fetching, so later vessel updates and timer
            // refreshes use this selection.
            this.SelectedDateTime = dateTime;
            this.FollowCurrentTime = followCurrentTime;
            if (this.FollowCurrentTime)
            {
                await this.LoadLatestAsync();
            }
            else
            {
                await this.FetchVesselsAsync(new System.Nullable<System.DateTime> (dateTime));
            }
            // The timer is created only once, on the first offline selection; later calls leave it
            // to the stop and restart cycle.
            if (this.Offline && this.offlineTimer == null)
            {
                // System.Timers.Timer takes milliseconds, so the default of 10000 is ten seconds.
                double interval = AppConfiguration.GetDouble(AppConfiguration.Current, ResourceStrings.GetString(458684), 10000d);
                this.offlineTimer = new System.Timers.Timer(interval);
                this.offlineTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnOfflineTimerElapsed);
                this.offlineTimer.Start();
            }
        }
        /// <summary>
        /// A null date asks FetchVesselsAsync for the latest data rather than a point in time.
        /// </summary>
        internal async System.Threading.Tasks.Task LoadLatestAsync()
        {
            await this.FetchVesselsAsync(default(System.Nullable<System.DateTime>));
        }
        /// <summary>
        /// Only asks the monitor to refresh; it does not touch Vessels itself.
        /// </summary>
        internal async System.Threading.Tasks.Task ReloadDataAsync()
        {
            await this.feedMonitor.RefreshAsync();
        }
        /// <summary>
        /// Cancels any fetch in progress, waits for the gate, checks availability for the latest
        /// data or for the given date, and rebuilds the rows only when that check returns true.
        /// </summary>
        private async System.Threading.Tasks.Task FetchVesselsAsync(System.Nullable<System.DateTime> dateTime = default (System.Nullable<System.DateTime>))
        {
            this.ErrorMessage = "";
            // The access check is awaited before an earlier fetch is cancelled.
            await this.statusViewModel.CheckAccessAsync(ResourceStrings.GetString(458725));
            // Cancels the running fetch, then polls every 100 ms until that fetch's finally block
            // clears the field, before taking the gate.
            if (this.cancellationSource != null)
            {
                this.cancellationSource.Cancel();
                while (this.cancellationSource != null)
                {
                    await System.Threading.Tasks.Task.Delay(100);
                }
            }
            await this.fetchGate.WaitAsync();
            try
            {
                this.Busy = true;
                this.cancellationSource = new System.Threading.CancellationTokenSource();
                // With no date the check is for current data; with a date it is for that moment
                // within the configured fix window.
                if (!dateTime.HasValue)
                {
                    if (await this.feedMonitor.CheckAvailableAsync(this.cancellationSource.Token))
                    {
                        System.Collections.Generic.IEnumerable<GaldaNia.Web.APIData.VesselInfo> loadedVessels = this.ReloadVessels();
                    }
                }
                else
                {
                    if (await this.feedMonitor.CheckAvailableAsync(dateTime.Value, this.cancellationSource.Token, this.GetFixWindow()))
                    {
                        this.ReloadVessels();
                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (System.Exception exception)
            {
                // Cancellation is ignored silently; any other failure is logged and shown through
                // ErrorMessage, which was cleared at the start of the fetch.
                CrashLogger.WriteToFile(ResourceStrings.GetString(458861), exception);
                this.ErrorMessage = ResourceStrings.GetString(458910);
            }
            finally
            {
                // The source is cleared first so a waiting fetch's poll loop can go on, then Busy
                // is reset and the gate is released.
                this.cancellationSource = null;
                this.Busy = false;
                this.fetchGate.Release();
            }
        }
        /// <summary>
        /// Reapplies the stored selection, then restarts the timer that OnOfflineTimerElapsed
        /// stopped, so the next tick comes one full interval after this refresh ends.
        /// </summary>
        private async System.Threading.Tasks.Task RunRefreshAsync()
        {
            await this.ApplyTimeSelectionAsync(this.SelectedDateTime, this.FollowCurrentTime);
            this.offlineTimer.Start();
        }
    }
}
