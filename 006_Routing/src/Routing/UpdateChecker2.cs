/*
 * Decides whether the running build is current by comparing the licence manager's version with the
 * latest version a licensing web service reports, and exposes the result as change-notifying
 * properties for WPF binding. The constructor seeds state from the values an UpdateCheckStore
 * holds. CheckOnlineAsync drives a refresh: it calls FetchLatestVersionAsync, which queries the
 * service, parses the XML reply and sets DownloadLink and Message. CheckOnlineAsync then updates
 * the versions, the status flags and the store. Both constructors set AvailableVersion before
 * CurrentVersion, because CurrentVersion's setter recomputes UpToDate and Alert from the two.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Routing
{
    [ComVisible(false)]
    public class UpdateChecker2 : INotifyPropertyChanged, IAsyncItem
    {
        /// <summary>
        /// Used only to run the access check before an online query, and only when the licence is
        /// activated.
        /// </summary>
        private StatusViewModel statusViewModel;

        private string downloadLink;

        private bool checkBusy;

        private Version currentVersion;

        private string message;

        private Version availableVersion;

        private bool alert;

        private bool hasError;

        private DateTime lastCheck;

        /// <summary>
        /// Starts true, so a bare instance reports up to date until a comparison sets it otherwise.
        /// </summary>
        private bool upToDate = true;

        private string error = "";

        private bool isEnabled = true;

        private LicenseManager licenseManager;

        /// <summary>
        /// The parameterless constructor fills sample values only in design mode; at run time it
        /// leaves every field at its default and licenseManager null.
        /// </summary>
        public UpdateChecker2()
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                Error = ResourceStrings.GetString(8542);
                UpToDate = false;
                AvailableVersion = new Version(ResourceStrings.GetString(8573));
                CurrentVersion = new Version(ResourceStrings.GetString(8588));
                Alert = !UpToDate;
                Message = ResourceStrings.GetString(8607);
            }
        }

        public UpdateChecker2(LicenseManager manager, StatusViewModel viewModel)
        {
            licenseManager = manager;
            // Throws if the licence manager's version string cannot be parsed, so construction
            // fails rather than falling back.
            Version version = new Version(manager.CyrotoVersion);
            UpdateCheckStore store = new UpdateCheckStore();
            downloadLink = store.DownloadUrl;
            statusViewModel = viewModel;
            // A missing or unparsable cached version falls back to the current version, which
            // makes the instance start up to date.
            if (Version.TryParse(store.LatestVersion, out var result))
            {
                AvailableVersion = result;
            }
            else
            {
                AvailableVersion = version;
            }

            // Parsed with the invariant culture to match how CheckOnlineAsync writes LastChecked;
            // on failure the build date stands in as the last check time.
            if (DateTime.TryParse(store.LastChecked, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var result2))
            {
                LastCheck = result2;
            }
            else
            {
                LastCheck = licenseManager.CyrotoBuildDate;
            }

            Message = store.Message;
            CurrentVersion = version;
            // Example: current 2.1 and cached 2.3 give UpToDate false and Alert true; a cached 2.1
            // gives UpToDate true.
            UpToDate = CurrentVersion >= AvailableVersion;
            Alert = !UpToDate;
            Error = "";
        }

        public async Task<Version> FetchLatestVersionAsync()
        {
            // Without activation the access check is skipped and the method returns null further
            // down, which CheckOnlineAsync treats as up to date.
            if (licenseManager.IsActivated)
            {
                await statusViewModel.CheckAccessAsync(ResourceStrings.GetString(453187));
            }

            using (HttpClient httpClient = new HttpClient())
            {
                string adeptLicensingWebService = LicenceService.AdeptLicensingWebService;
                // Clearing the link and message stops a stale download offer from showing for an
                // unlicensed install.
                if (!licenseManager.IsActivated)
                {
                    DownloadLink = string.Empty;
                    Message = string.Empty;
                    return null;
                }

                string licenceKey = licenseManager.CurrentLicence.LicenceKey;
                string text = Licence.BuildActivationRequest(licenseManager.CyrotoBuildDate);
                // The request address comes from a format resource filled with the service
                // address, the activation request, the licence key and the current version.
                string text2 = string.Format(ResourceStrings.GetString(453357), adeptLicensingWebService, text, licenceKey, CurrentVersion);
                // A failed HTTP status or a network error throws here; CheckOnlineAsync catches it
                // and reports it through Error.
                string content = await httpClient.GetStringAsync(text2);
                XDocument xDocument = XDocument.Parse(content);
                XElement xElement = xDocument.Descendants(ResourceStrings.GetString(4699)).FirstOrDefault();
                if (xElement != null)
                {
                    // The service-reported error text becomes the exception message, which
                    // CheckOnlineAsync then shows through Error.
                    throw new Exception(xElement.Value);
                }

                XElement xElement2 = xDocument.Descendants(ResourceStrings.GetString(107901)).FirstOrDefault();
                if (xElement2 == null)
                {
                    return new Version(0, 0, 0, 0);
                }

                // A malformed version text throws here and ends the check as an error.
                Version result = new Version(xElement2.Value);
                UpdateCheckStore store = new UpdateCheckStore();
                if (xDocument.Descendants(ResourceStrings.GetString(42729)).FirstOrDefault() != null)
                {
                    // Single throws if the reply holds more than one matching element, which also
                    // ends the check as an error.
                    DownloadLink = xDocument.Descendants(ResourceStrings.GetString(42729)).Single().Value;
                    store.DownloadUrl = DownloadLink;
                }
                else
                {
                    DownloadLink = string.Empty;
                }

                if (xDocument.Descendants(ResourceStrings.GetString(8389)).FirstOrDefault() != null)
                {
                    Message = xDocument.Descendants(ResourceStrings.GetString(8389)).Single().Value;
                    store.Message = Message;
                }
                else
                {
                    Message = "";
                }

                // Raised even when Message did not change, since its setter only notifies on a
                // change; the key matches the one the Message setter raises first.
                OnPropertyChanged(ResourceStrings.GetString(8389));
                return result;
            }
        }

        public string DownloadLink
        {
            get
            {
                return downloadLink;
            }
            set
            {
                if (downloadLink != value)
                {
                    downloadLink = value;
                    OnPropertyChanged(ResourceStrings.GetString(8276));
                }
            }
        }

        internal async Task OpenDownloadLinkAsync()
        {
            // A blank link does nothing, so no browser opens when the service offered no download.
            if (!StringExtensions.IsBlank(DownloadLink))
            {
                string text = await licenseManager.FetchWebLoginTokenAsync();
                // The web login token is added to the download address as one extra path segment,
                // with an empty segment when the token is null; UseShellExecute hands the URL to
                // the system's default handler.
                Process.Start(new ProcessStartInfo(UriExtensions.CombineSegments(new Uri(DownloadLink), new string[] { text ?? string.Empty }).AbsoluteUri) { UseShellExecute = true });
            }
        }

        public bool CheckBusy
        {
            get
            {
                return checkBusy;
            }
            // Unlike the other setters, this one notifies even when the value is unchanged.
            set
            {
                checkBusy = value;
                OnPropertyChanged(ResourceStrings.GetString(8301));
            }
        }

        public bool UpToDate
        {
            get
            {
                return upToDate;
            }
            set
            {
                // A change raises two notifications; the second shares its key with Message's
                // second one, and ShowMessage reads both upToDate and Message.
                if (upToDate != value)
                {
                    upToDate = value;
                    OnPropertyChanged(ResourceStrings.GetString(8320));
                    OnPropertyChanged(ResourceStrings.GetString(8337));
                }
            }
        }

        public Version CurrentVersion
        {
            get
            {
                return currentVersion;
            }
            set
            {
                if (currentVersion != value)
                {
                    currentVersion = value;
                    // Changing the current version resets the comparison and clears any error
                    // text.
                    UpToDate = CurrentVersion >= AvailableVersion;
                    Alert = !UpToDate;
                    Error = "";
                    OnPropertyChanged(ResourceStrings.GetString(8360));
                }
            }
        }

        public bool ShowMessage
        {
            get
            {
                // Shows the service's message only while an update is pending and the message is
                // non-empty.
                if (!upToDate)
                {
                    return !string.IsNullOrEmpty(Message);
                }

                return false;
            }
        }

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                if (message != value)
                {
                    message = value;
                    OnPropertyChanged(ResourceStrings.GetString(8389));
                    OnPropertyChanged(ResourceStrings.GetString(8337));
                }
            }
        }

        public Version AvailableVersion
        {
            get
            {
                return availableVersion;
            }
            set
            {
                if (availableVersion != value)
                {
                    availableVersion = value;
                    OnPropertyChanged(ResourceStrings.GetString(8404));
                }
            }
        }

        public bool Alert
        {
            get
            {
                return alert;
            }
            set
            {
                if (alert != value)
                {
                    alert = value;
                    OnPropertyChanged(ResourceStrings.GetString(8437));
                }
            }
        }

        public bool HasError => hasError;

        public string Error
        {
            get
            {
                return error;
            }
            set
            {
                if (error != value)
                {
                    error = value;
                    OnPropertyChanged(ResourceStrings.GetString(4699));
                    // HasError has no setter; it is recomputed here, so whitespace-only error text
                    // counts as no error.
                    hasError = !string.IsNullOrWhiteSpace(error);
                    OnPropertyChanged(ResourceStrings.GetString(8448));
                }
            }
        }

        public DateTime LastCheck
        {
            get
            {
                return lastCheck;
            }
            set
            {
                if (lastCheck != value)
                {
                    lastCheck = value;
                    OnPropertyChanged(ResourceStrings.GetString(8465));
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnPropertyChanged(ResourceStrings.GetString(8484));
                }
            }
        }

        public string Name => ResourceStrings.GetString(8503);

        /// <summary>
        /// Busy and ErrorDisplayTarget, like Name, are exposed read-only; Busy mirrors CheckBusy.
        /// </summary>
        public string ErrorDisplayTarget => ErrorReport.DisplayTarget;

        public bool Busy => CheckBusy;

        public async Task CheckOnlineAsync()
        {
            // The store object is written only after a successful fetch; on failure it is left
            // untouched.
            UpdateCheckStore store = new UpdateCheckStore();
            CheckBusy = true;
            try
            {
                Version version = await FetchLatestVersionAsync();
                // A null result, which an unactivated licence returns, is replaced by the current
                // version, so the comparison gives up to date.
                AvailableVersion = version ?? CurrentVersion;
                UpToDate = CurrentVersion >= AvailableVersion;
                Error = "";
                // Stored in UTC with the invariant culture so the constructor can parse it back.
                LastCheck = DateTime.UtcNow;
                Alert = !UpToDate;
                store.LatestVersion = AvailableVersion.ToString();
                store.LastChecked = LastCheck.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // The message is a resource prefix followed by the exception's text;
                // AvailableVersion, UpToDate and LastCheck keep their previous values.
                Error = ResourceStrings.GetString(453434) + ExceptionHelper.GetErrorMessage(ex);
            }
            finally
            {
                // Runs on success and failure, so CheckBusy never stays set after a check ends.
                CheckBusy = false;
            }
        }

        public async Task CheckFolderAsync(string folder)
        {
        }

        public void HandleDroppedFiles(string[] files)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Skips raising when nothing is subscribed.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
