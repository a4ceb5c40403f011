/*
 * Runs a forecast download for the view and reports it through bindable properties.
 * RefreshPredictionsAsync fetches the three prediction times and a user message, then writes the
 * times to an XML file. DownloadForViewAsync checks access and licence expiry, takes an
 * InstanceLock, refreshes the times, and then downloads each weather entry from a DownloadPlan
 * with one shared token while counting progress. CancelDownload cancels a run through the shared
 * cancelSource field. The Busy, CheckBusy and DownloadBusy flags feed the view, the
 * WindowMessenger and the BusyTracker, and CanDownloadForView depends on both the tracker and the
 * current licence.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using System.Linq;

namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class ForecastViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies CurrentLicence, TokenMaker and the LicenceChanged event that every
        /// licence-dependent property here reads.
        /// </summary>
        private LicenseManager model;
        private WindowMessenger writer;
        private StatusViewModel statusViewModel;

        /// <summary>
        /// The constructor sets DownloadSeaIce and RemoveWeekOld to true, so by default sea-ice
        /// files are fetched and week-old files are cleaned up. Alert and HaveAvailableInformation
        /// already default to false, so setting them raises no notification.
        /// </summary>
        public ForecastViewModel(LicenseManager model, BusyTracker sharer, WindowMessenger writer, StatusViewModel statusViewModel)
        {
            this.model = model;
            this.writer = writer;
            this.statusViewModel = statusViewModel;
            this.BusynessSharer = sharer;

            DownloadSeaIce = true;
            RemoveWeekOld = true;
            this.Alert = false;
            this.HaveAvailableInformation = false;

            // Display strings and CanDownloadForView depend on licence flags, so a licence change
            // has to re-notify them even though the stored times are unchanged.
            this.model.LicenceChanged += CheckForMessages;
            // The command is built without a can-execute delegate, so it does not itself gate on
            // CanDownloadForView.
            this.DownloadForViewCommand = new RelayCommand2(DownloadFromViewButton);

            BusynessSharer.BusyChanged += BusynessSharer_BusyChanged;
        }

        /// <summary>
        /// Fills sample values only when the designer is running. Outside design mode this
        /// constructor assigns nothing.
        /// </summary>
        public ForecastViewModel()
        {
            if (DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
            {
                Busy = true;
                CheckBusy = true;
                DownloadBusy = true;
                DownloadMessage = Strings.DesignDownloadMessage;
                Alert = true;
                HaveAvailableInformation = true;
                GeneralPredTime = DateTime.UtcNow;
                IceAndLowPredTime = DateTime.UtcNow;
                SeaIceSurveyTime = DateTime.UtcNow;
                NumberOfDownloadSteps = 720;
                CurrentProgressSteps = 312;
                DownloadSeaIce = true;
                RemoveWeekOld = true;
                HasError = true;
                DownloadForViewCommand = new RelayCommand2(() => { }, () => false);
            }
        }

        /// <summary>
        /// Any busy change on any component re-evaluates CanDownloadForView, not only changes to
        /// Option2 or Option3.
        /// </summary>
        private void BusynessSharer_BusyChanged(object sender, ComponentKind part, bool busy)
        {
            Notify(nameof(CanDownloadForView));
        }

        public BusyTracker BusynessSharer { get; }

        /// <summary>
        /// This is false while either Option2 or Option3 is busy, or while the licence has no
        /// weather component (IsWeatherAvailable). BusyChanged and LicenceChanged both re-notify it, so the button state
        /// follows either change.
        /// </summary>
        public bool CanDownloadForView =>
            !BusynessSharer.IsBusy(ComponentKind.Option2, ComponentKind.Option3) &&
            this.model.CurrentLicence.IsWeatherAvailable;

        /// <summary>
        /// Raises notifications only. Each time string reads the licence's expiry and weather
        /// flags, so the bound text can change without any change to the DateTime values.
        /// </summary>
        private void CheckForMessages(Licence licence)
        {
            Notify(nameof(GeneralPredTime));
            Notify(nameof(GeneralPredTimeString));

            Notify(nameof(IceAndLowPredTime));
            Notify(nameof(IceAndLowPredTimeString));

            Notify(nameof(SeaIceSurveyTime));
            Notify(nameof(SeaIceSurveyTimeString));

            Notify(nameof(CanDownloadForView));
        }

        private void ResetErrorInformation()
        {
            ErrorContext = string.Empty;
            ErrorDetail = string.Empty;
        }

        /// <summary>
        /// CheckAccessAsync is awaited outside the try, so any exception from it propagates to the
        /// caller instead of becoming ErrorDetail.
        /// </summary>
        public async Task RefreshPredictionsAsync(CancellationToken ct) 
        {
            await this.statusViewModel.CheckAccessAsync(Strings.CheckBreakAccess);

            try
            {
                ResetErrorInformation();

                Busy = true;
                CheckBusy = true;

                // HaveAvailableInformation is cleared first so that any exception below leaves it
                // false. DownloadForViewAsync relies on that to stop before downloading.
                HaveAvailableInformation = false;

                // Without a weather component nothing is fetched, yet HaveAvailableInformation still ends
                // up true and the previous times stay in place.
                if (this.model.CurrentLicence.IsWeatherAvailable)
                {
                    // If ct is cancelled here, the OperationCanceledException is caught by the
                    // general catch below and shown as an error; it does not reach the caller.
                    UpdateStatus brk = await StatusFetcher.FetchStatusAsync(LicenceService.StatusResponseLocation, ct);

                    // Each setter also notifies its matching string property. The file is written
                    // after all three are assigned so it holds the new set.
                    this.GeneralPredTime = brk.General;
                    this.IceAndLowPredTime = brk.IceAndLow;
                    this.SeaIceSurveyTime = brk.SeaIce;
                    this.UserMessage = brk.UserMessage;

                    WriteForJavaScript();
                }
                // If WriteForJavaScript throws, this line is skipped. The times stay updated but
                // HaveAvailableInformation stays false.
                HaveAvailableInformation = true;
            }

            catch (Exception e)
            {
                ErrorDetail = e.Message;
                ErrorContext = Strings.CheckBreakErrContext;
            }

            finally
            {
                Busy = false;
                CheckBusy = false;
                // Alert becomes true after every refresh, whether it succeeded or failed.
                Alert = true;
            }
        }


        private bool alert;
        /// <summary>
        /// Like the other flags, this raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool Alert { get { return alert; } set { if (value != alert) { alert = value; Notify(nameof(Alert)); } } }


        private bool busy;
        public bool Busy
        {
            get
            {
                return busy;
            }
            set
            {
                if (value != busy)
                {
                    busy = value;
                    Notify(nameof(Busy));
                }
            }
        }


        private bool haveAvailableInformation;
        public bool HaveAvailableInformation
        {
            get
            {
                return haveAvailableInformation;
            }
            set
            {
                if (value != haveAvailableInformation)
                {
                    haveAvailableInformation = value;
                    Notify(nameof(HaveAvailableInformation));
                }
            }
        }
        /// <summary>
        /// The three time fields start at construction time in UTC, so before the first refresh the
        /// strings show roughly the current local time.
        /// </summary>
        private DateTime generalPredTime = DateTime.UtcNow;

        public DateTime GeneralPredTime
        {
            get
            {
                return generalPredTime;
            }
            set
            {
                if (value != generalPredTime)
                {
                    generalPredTime = value;
                    Notify(nameof(GeneralPredTime));
                    Notify(nameof(GeneralPredTimeString));
                }
            }
        }

        private DateTime iceAndLowPredTime = DateTime.UtcNow;
        public DateTime IceAndLowPredTime
        {
            get
            {
                return iceAndLowPredTime;
            }
            set
            {
                if (value != iceAndLowPredTime)
                {
                    iceAndLowPredTime = value;
                    Notify(nameof(IceAndLowPredTime));
                    Notify(nameof(IceAndLowPredTimeString));
                }
            }
        }

        private DateTime seaIceSurveyTime = DateTime.UtcNow;

        public DateTime SeaIceSurveyTime
        {
            get
            {
                return seaIceSurveyTime;
            }
            set
            {
                if (value != seaIceSurveyTime)
                {
                    seaIceSurveyTime = value;
                    Notify(nameof(SeaIceSurveyTime));
                    Notify(nameof(SeaIceSurveyTimeString));
                }
            }
        }

        private string userMessage;

        public string UserMessage
        {
            get
            {
                return userMessage;
            }
            set
            {
                if (userMessage != value)
                {
                    userMessage = value;
                    Notify(nameof(UserMessage));
                    Notify(nameof(HasUserMessage));
                }
            }
        }

        /// <summary>
        /// Reads the field directly, which is why the UserMessage setter must also notify this
        /// property. Null, empty and whitespace-only messages all count as no message.
        /// </summary>
        public bool HasUserMessage => !(string.IsNullOrWhiteSpace(this.userMessage));

        private string errorDetail;
        public string ErrorDetail
        {
            get
            {
                return errorDetail;
            }
            set
            {
                if (errorDetail != value)
                {
                    errorDetail = value;
                    // HasError is derived from errorDetail, so it has to be notified whenever
                    // ErrorDetail changes.
                    Notify(nameof(HasError));
                    Notify(nameof(ErrorDetail));
                }
            }
        }

        private string errorContext;
        public string ErrorContext
        {
            get
            {
                return errorContext;
            }
            set
            {
                if (errorContext != value)
                {
                    errorContext = value;
                    Notify(nameof(ErrorContext));
                }
            }
        }


        /// <summary>
        /// True when errorDetail holds any non-whitespace text. The setter discards writes, so a
        /// two-way binding cannot change it.
        /// </summary>
        public bool HasError
        {
            get
            {
                return !(string.IsNullOrWhiteSpace(this.errorDetail));
            }
            set { }
        }
        
        private bool checkBusy;
        public bool CheckBusy
        {
            get
            {
                return checkBusy;
            }

            set
            {
                if (checkBusy != value)
                {
                    checkBusy = value;
                    Notify(nameof(CheckBusy));
                    // Each real change of CheckBusy posts an XmlMessage carrying the new value
                    // through the WindowMessenger. The message is queued both when a check starts
                    // and when it ends.
                    XmlMessage galdaNiaEvent = new XmlMessage(Strings.Messages);
                    galdaNiaEvent.AddField(Strings.MessagesCall, value);
                    galdaNiaEvent.AddField(Strings.CodePlace, Strings.MessageViewModel447);
                    galdaNiaEvent.AddField(Strings.Source, Strings.SourceName);
                    writer.QueueAndNotify(galdaNiaEvent);
                }
            }
        }

        private bool cancellingDownload;
        /// <summary>
        /// Backed by cancellingDownload and bound to the cancel button's availability. The tidy-up
        /// helpers turn it off before their work because they cannot be cancelled.
        /// </summary>
        public bool DownloadCancelButton { get { return cancellingDownload; }
            set
            {
                if (cancellingDownload != value)
                {
                    cancellingDownload = value;
                    Notify(nameof(DownloadCancelButton));
                }
            }
        }

        /// <summary>
        /// Returns true only when at least one file downloaded. Expiry, a lock failure, a failed
        /// refresh, cancellation or an exception all return false.
        /// </summary>
        internal async Task<bool> DownloadForViewAsync(DownloadPlan download)
        {
            await this.statusViewModel.CheckAccessAsync(Strings.DownloadAccess);

            this.ResetErrorInformation();
            // An out-of-date licence stops the download before the InstanceLock is taken, so
            // nothing needs disposing.
            if (this.model.CurrentLicence.LicenceExpiry == OBBEBEX.Enums.Expiry.OutOfDate)
            {
                this.ErrorDetail = Strings.DownloadExpired;
                this.ErrorContext = Strings.MessageViewModel562;
                return false;
            }

            InstanceLock fil;
            try
            {
                // Only an IOException from taking the lock becomes ErrorDetail; any other
                // exception propagates. The using block below releases the lock on every path
                // after this point.
                fil = new InstanceLock();
            }

            catch (IOException i)
            {
                ErrorDetail = i.Message;
                ErrorContext = Strings.DownloadPickPlace;
                return false;
            }

            using (fil)
            {
                bool isGood = false;
                try
                {
                    // A new source is made for each run and replaces the old one, so
                    // CancelDownload always cancels the most recent download.
                    this.cancelSource = new CancellationTokenSource();

                    this.DownloadCancelButton = true;


                    // The refresh also controls Busy and CheckBusy, so Busy goes false when it
                    // finishes and is set true again below. A failed refresh keeps its own
                    // ErrorDetail, and this method returns false; the finally block still resets
                    // the flags.
                    await this.RefreshPredictionsAsync(this.cancelSource.Token);
                    if (!this.HaveAvailableInformation)
                    {
                        this.DownloadCancelButton = false;
                        return false;
                    }

                    // The required-size text is appended to this message later with +=, so the two
                    // lines must stay in this order.
                    this.DownloadMessage = string.Format(Strings.DownloadStarting, download.Name);

                    DownloadBusy = true;
                    Busy = true;
                    CurrentProgressSteps = 0;

                    string[] Web = download.Downloads.ToArray();

                    if (!this.DownloadSeaIce)
                    {
                        // Removes every entry whose text contains Strings.SeaIce anywhere, not
                        // only at a fixed position.
                        Web = Web.Where(a => !(a.Contains(Strings.SeaIce))).ToArray();
                    }

                    // The times just refreshed are copied into locals so the cache is built from
                    // one consistent set of values.
                    DateTime gen = this.GeneralPredTime;
                    DateTime icelow = this.IceAndLowPredTime;
                    DateTime ice = this.SeaIceSurveyTime;

                    WeatherFileCache con = new WeatherFileCache(gen, icelow, ice);

                    List<string> weatherEntries = con.BuildWeatherEntries(Web, this.model.CurrentLicence);

                    this.DownloadMessage += string.Format(Strings.DownloadRequired,WeatherFileCache.FormatByteSize(con.EstimateDownloadCost(weatherEntries)));

                    // If the plan yields no entries, the loop runs zero times, isGood stays false,
                    // and the nothing-written message is shown.
                    this.NumberOfDownloadSteps = weatherEntries.Count;

                    // One token is fetched before the loop and reused for every request.
                    TextResult token = await this.model.TokenMaker.RunAsync();

                    string TokenString = token.ToString(); //Cache so it's not remade for every download.

                    for (int i = 0; i < NumberOfDownloadSteps; i++)
                    {
                        // The check comes before each request, so a cancel between files stops the
                        // run before the next download starts. A cancel during a request depends
                        // on DownloadFileAsync honouring the token.
                        this.cancelSource.Token.ThrowIfCancellationRequested(); //Do this first.

                        string RequestString = weatherEntries[i];

                        bool res = await con.DownloadFileAsync(RequestString, this.cancelSource.Token, TokenString);
                        // A false result is not an error; the loop moves on. One success anywhere
                        // makes the whole run count as good. For example, with 10 entries and 3
                        // failures, isGood is true and progress still reaches 10.
                        if (res)
                        {
                            isGood = true;

                            if (RequestString.Contains(Strings.Json))
                            {
                                // The lock is marked alive only after a successful entry whose
                                // text contains Strings.Json.
                                fil.MarkAlive();
                            }
                        }

                        // Progress advances on every attempt, whether it succeeded or failed, so
                        // CurrentProgressSteps ends equal to NumberOfDownloadSteps.
                        this.CurrentProgressSteps++;

                        RequestString = null;
                    }


                    if (isGood == true)
                    {
                        // Pruning always runs after any success; cleaning old files runs only when
                        // RemoveWeekOld is set. Both helpers log their own failures, so tidying
                        // cannot turn a good run into a failure.
                        PruneOldCacheFiles(con);
                        if(this.RemoveWeekOld == true)
                        {
                            CleanOldFiles(con);
                        }

                        this.DownloadMessage = Strings.DownloadSuccess + SaveTheTime();
                    }

                    else
                    {
                        this.DownloadMessage = Strings.DownloadNothingWritten + SaveTheTime();
                    }

                    return isGood;
                }

                catch (OperationCanceledException)
                {
                    this.DownloadMessage = Strings.DownloadCancel + SaveTheTime();
                    // Setting both values to 1 shows a full progress bar after a cancel. Execution
                    // then falls through to return false at the end.
                    this.NumberOfDownloadSteps = 1;
                    this.CurrentProgressSteps = 1;

                }

                catch (Exception e)
                {
                    this.DownloadMessage = Strings.DownloadFailed + SaveTheTime();
                    this.ErrorDetail = e.Message;
                    this.ErrorContext = Strings.DownloadPickPlace;
                }


                finally
                {

                    // The finally block also runs after the returns inside the try. A run
                    // cancelled after some files succeeded still has isGood true, so it marks the
                    // lock alive and queues the menu message even though the method returns false.
                    if (isGood == true)
                    {
                        fil.MarkAlive();
                        this.writer.QueueAndNotify(new XmlMessage(Strings.MessagesMenu));
                    }

                    Busy = false;
                    // Clearing DownloadBusy also clears this view model's Option2 entry in the
                    // BusyTracker.
                    DownloadBusy = false;
                    DownloadCancelButton = false;
                }
                return false;
            }
        }

        /// <summary>
        /// Uses local time in the current culture. The result is appended directly after each
        /// status message with no separator added here.
        /// </summary>
        private static string SaveTheTime()
        {
            DateTime now = DateTime.Now;
            return now.ToString(Strings.TimeFormat, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Exceptions go to the crash log instead of propagating, so DownloadForViewAsync still
        /// reports success.
        /// </summary>
        private void PruneOldCacheFiles(WeatherFileCache cache)
        {
            DownloadMessage = Strings.DownloadTidying;
            DownloadCancelButton = false;
            try
            {
                cache.PruneOldCacheFiles();
            }
            catch (Exception e)
            {
                CrashLogger.WriteToFile(ErrorReport.FromException(Strings.DownloadTidyFailed, e));
            }
        }

        /// <summary>
        /// Same pattern as PruneOldCacheFiles, with a different status message. It is called only
        /// when RemoveWeekOld is true.
        /// </summary>
        private void CleanOldFiles(WeatherFileCache cache)
        {
            DownloadMessage = Strings.DownloadClearing;
            DownloadCancelButton = false;
            try
            {
                cache.CleanOldFiles();
            }
            catch (Exception e)
            {
                CrashLogger.WriteToFile(ErrorReport.FromException(Strings.DownloadTidyFailed, e));
            }
        }

        /// <summary>
        /// Writes the stored times without local conversion, using InvariantCulture, so the output
        /// does not depend on the user's culture. Any IO exception propagates to
        /// RefreshPredictionsAsync's catch.
        /// </summary>
        private void WriteForJavaScript()
        {
            XElement times = new XElement(Strings.PredictionTimes);
            times.Add(new XElement(Strings.GeneralElement, GeneralPredTime.ToString(Strings.XmlTimeFormat, CultureInfo.InvariantCulture)));
            times.Add(new XElement(Strings.IceAndLowElement, IceAndLowPredTime.ToString(Strings.XmlTimeFormat, CultureInfo.InvariantCulture)));
            times.Add(new XElement(Strings.SeaIceElement, SeaIceSurveyTime.ToString(Strings.XmlTimeFormat, CultureInfo.InvariantCulture)));
            XElement root = new XElement(Strings.PredictionRoot, times);

            // This StreamWriter constructor overwrites the file, so each refresh replaces the
            // previous content.
            using (StreamWriter sw = new StreamWriter(AppPaths.PredictionTimesFile))
            {
                sw.Write(root.ToString());
            }
        }


        private bool downloadBusy;
        public bool DownloadBusy
        {
            get
            {
                return downloadBusy;
            }
            set
            {
                if (downloadBusy != value)
                {
                    downloadBusy = value;
                    Notify(nameof(DownloadBusy));
                    // Registers this instance under Option2, which is one of the kinds
                    // CanDownloadForView checks, so downloading marks that component busy in the
                    // shared tracker.
                    this.BusynessSharer.UpdateEntry(ComponentKind.Option2, Strings.MessageViewModel562, this, downloadBusy);
                }
            }
        }

        
        private bool downloadSeaIce;
        public bool DownloadSeaIce
        {
            get
            {
                return downloadSeaIce;
            }
            set
            {
                if (downloadSeaIce != value)
                {
                    downloadSeaIce = value;
                    Notify(nameof(DownloadSeaIce));
                }
            }
        }

        
        private bool removeWeekOld;
        public bool RemoveWeekOld
        {
            get
            {
                return removeWeekOld;
            }
            set
            {
                if (removeWeekOld != value)
                {
                    removeWeekOld = value;
                    Notify(nameof(RemoveWeekOld));
                }
            }
        }

        
        private int numberOfDownloadSteps;
        public int NumberOfDownloadSteps
        {
            get
            {
                return numberOfDownloadSteps;
            }

            set
            {
                if (numberOfDownloadSteps != value)
                {
                    numberOfDownloadSteps = value;
                    Notify(nameof(NumberOfDownloadSteps));
                }
            }
        }

        
        private int currentProgressSteps;
        public int CurrentProgressSteps
        {
            get
            {
                return currentProgressSteps;
            }

            set
            {
                if (currentProgressSteps != value)
                {
                    currentProgressSteps = value;
                    Notify(nameof(CurrentProgressSteps));
                }
            }
        }

        
        private string downloadMessage;
        public string DownloadMessage
        {
            get
            {
                return downloadMessage;
            }

            set
            {
                // Every set notifies, so repeating the same status text still updates the view.
                downloadMessage = value; //Don't care if the message is the same.
                Notify(nameof(DownloadMessage));
            }
        }


        /// <summary>
        /// The expiry check wins over the licence flag: an out-of-date licence returns
        /// MessagesExpired even when WeatherGeneral is false. Otherwise, if WeatherGeneral is false
        /// the text is DoNotUse; if it is true the text is the local time.
        /// </summary>
        public string GeneralPredTimeString
        {

            get {
                DateTime d = this.GeneralPredTime;
                // ToLocalTime converts a Utc or Unspecified Kind as if it were UTC and leaves a
                // Local Kind unchanged.
                d = d.ToLocalTime();
                string s = d.ToString(Strings.TimeFormat, CultureInfo.CurrentCulture);
                if (this.model.CurrentLicence.LicenceExpiry == OBBEBEX.Enums.Expiry.OutOfDate)
                {
                    return Strings.MessagesExpired;
                }
                else if (!(this.model.CurrentLicence.WeatherGeneral))
                {
                    s = Strings.DoNotUse;
                }

                return s;
            }

            // The empty setter exists only for the XAML binding; writes are ignored.
            set { }
        }

        /// <summary>
        /// Follows the same order as GeneralPredTimeString, but uses the WeatherIceAndLow flag.
        /// </summary>
        public string IceAndLowPredTimeString
        {

            get {
                DateTime d = this.IceAndLowPredTime;
                d = d.ToLocalTime();
                string s = d.ToString(Strings.TimeFormat, CultureInfo.CurrentCulture);
                if (this.model.CurrentLicence.LicenceExpiry == OBBEBEX.Enums.Expiry.OutOfDate)
                {
                    return Strings.MessagesExpired;
                }
                else if (!(this.model.CurrentLicence.WeatherIceAndLow))
                {
                    s = Strings.DoNotUse;
                }

                return s;
            }

            set { }
        }

        /// <summary>
        /// Follows the same order as GeneralPredTimeString, but uses the WeatherSeaIce flag.
        /// </summary>
        public string SeaIceSurveyTimeString
        {

            get {
                DateTime d = this.SeaIceSurveyTime;
                d = d.ToLocalTime();
                string s = d.ToString(Strings.TimeFormat, CultureInfo.CurrentCulture);
                if (this.model.CurrentLicence.LicenceExpiry == OBBEBEX.Enums.Expiry.OutOfDate)
                {
                    return Strings.MessagesExpired;
                }
                else if (!(this.model.CurrentLicence.WeatherSeaIce))
                {
                    s = Strings.DoNotUse;
                }

                return s;
            }

            set {
                //Not used but XAML can't stand by itself.
            }
        }

        
        private ICommand downloadForViewCommand;
        public ICommand DownloadForViewCommand
        {
            get
            {
                return downloadForViewCommand;
            }

            set
            {
                downloadForViewCommand = value;
            }
        }

        /// <summary>
        /// Checks for subscribers first, because raising an event with no handlers would throw a
        /// NullReferenceException.
        /// </summary>
        private void Notify(string whichProperty)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(whichProperty));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;



        private CancellationTokenSource cancelSource;
        /// <summary>
        /// Does nothing until a download has created cancelSource. The source is never cleared
        /// afterwards, so later calls act on the most recent one.
        /// </summary>
        internal void CancelDownload()
        {
            if (this.cancelSource != null)
            {
                DownloadMessage = Strings.Cancelling;
                //Do not set DownloadCancelButton to false - the button becomes greyed out at the moment
                this.cancelSource.Cancel();
            }
        }

        /// <summary>
        /// The button does not start a download here; it only posts a DownloadForView message
        /// through the WindowMessenger.
        /// </summary>
        private void DownloadFromViewButton()
        {
            this.writer.QueueAndNotify(new XmlMessage(Strings.DownloadForView));
        }
    }
}
