    /*
     * Holds the state of a status panel that reports license check outcomes, and exposes it to
     * bindings through INotifyPropertyChanged. A caller passes a reason to CheckAccessAsync, which
     * runs CheckReasonAsync on the dispatcher captured at construction. That method records the
     * reason, calls LicenseCheck.CheckLicenseAsync with the shared HttpClient, and maps the
     * returned status onto Visible, Portal and RedirectUrl. Each property setter raises
     * PropertyChanged only when the value differs, so bindings refresh just on real changes.
     */
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using Newtonsoft.Json;
    
    namespace Routing
    {
        [System.Runtime.InteropServices.ComVisible(false)]
        public class StatusViewModel : INotifyPropertyChanged
        {
            Dispatcher _dispatcher;
            private readonly HttpClient _httpClient;
            public event PropertyChangedEventHandler PropertyChanged;
            private bool _visible;
            private bool _portal;
            private ObservableCollection<string> _reasons = new ObservableCollection<string>();
            private string _redirectUrl = string.Empty;
            /// <summary>
            /// In design mode the mock values go through the normal setters, and the HttpClient and
            /// dispatcher are still created afterwards.
            /// </summary>
            public StatusViewModel()
            {
                // Check if the application is in design mode
                if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                {
                    // Mock data for design-time
                    Visible = true;
                    Portal = true;
                    Reasons = new ObservableCollection<string> { "Mock Reason 1" };
                    RedirectUrl = "https://mockportal.com";
                }
    
                _httpClient = new HttpClient();
                // Captures the dispatcher of the constructing thread, so the view model should be
                // created on the UI thread for later updates to reach bound controls.
                _dispatcher = Dispatcher.CurrentDispatcher;
            }
    
            /// <summary>
            /// Marshals the check onto the captured dispatcher so the collection and property
            /// changes in CheckReasonAsync run on that thread, whichever thread calls this.
            /// </summary>
            public async Task CheckAccessAsync(string reason)
            {
                // Run the check on the dispatcher the view model was created on
                await _dispatcher.InvokeAsync(async () =>
                {
                    await CheckReasonAsync(reason);
                });
            }
    
            private async Task CheckReasonAsync(string reason)
            {
                try
                {
                    // Duplicates are skipped, so each reason appears once; it is added before the
                    // license call and stays even if that call throws.
                    if (!Reasons.Contains(reason))
                    {
                        Reasons.Add(reason);
                    }
                    var response = await LicenseCheck.CheckLicenseAsync(_httpClient);
                    // Any status other than the three handled cases leaves all properties
                    // unchanged.
                    switch (response.Result)
                    {
                        case LicenseCheck.LicenseStatus.Valid:
                            Visible = false;
                            break;
                        case LicenseCheck.LicenseStatus.Redirected:
                            // The URL is set before Visible, so bound views already hold it when
                            // the panel appears.
                            RedirectUrl = response.Redirect;
                            Portal = true;
                            Visible = true;
                            break;
                        case LicenseCheck.LicenseStatus.Unknown:
                            // RedirectUrl is not cleared here and keeps the value from any earlier
                            // redirect.
                            Portal = false;
                            Visible = true;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown, so properties keep whatever values
                    // were set before the failure.
                    CrashLogger.WriteToFile(ErrorReport.FromException("StatusViewModel.CheckReasonAsync", ex));
                }
            }
    
            public ObservableCollection<string> Reasons
            {
                get { return _reasons; }
                set
                {
                    // Compares by reference: assigning a new collection notifies even with equal
                    // items, while adding to the current one raises only its own
                    // CollectionChanged.
                    if (value != _reasons)
                    {
                        _reasons = value;
                        NotifyPropertyChanged(nameof(Reasons));
                    }
                }
            }
    
            public bool Visible
            {
                get { return _visible; }
                set
                {
                    if (value != _visible)
                    {
                        _visible = value;
                        NotifyPropertyChanged(nameof(Visible));
                    }
                }
            }
    
            public bool Portal
            {
                get { return _portal; }
                set
                {
                    if (_portal != value)
                    {
                        _portal = value;
                        NotifyPropertyChanged(nameof(Portal));
                    }
                }
            }
    
            public string RedirectUrl
            {
                get { return _redirectUrl; }
                set
                {
                    if (value != _redirectUrl)
                    {
                        _redirectUrl = value;
                        NotifyPropertyChanged(nameof(RedirectUrl));
                    }
                }
            }
    
            private void NotifyPropertyChanged(string propertyName)
            {
                // With no subscribers the null-conditional call does nothing.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
