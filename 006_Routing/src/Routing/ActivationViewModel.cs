/*
 * View model behind an activation screen, with two ways to activate. The online path sends Email
 * and Password through reportClient and stores the returned licence in
 * licenseManager.CurrentLicence. The offline path encodes the startup key and machine name into an
 * activation file under the data folder, then shows email instructions. Input checks come from the
 * DataAnnotations attributes, reached through the IDataErrorInfo indexer, and stay off until Email
 * or Password is first set. Busy wraps each async call and feeds CanLogin and CanForgetPassword;
 * failures go to ErrorMessage and most are also written through CrashLogger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;

namespace Routing
{
    /// <summary>
    /// Exposes bindable state through INotifyPropertyChanged, with an explicit event and a
    /// hand-held delegate. Change notifications use names looked up from ResourceStrings, not
    /// literal property names.
    /// </summary>
    [ComVisible(false)]
    internal class ActivationViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        private VesselReportClient reportClient;
        /// <summary>
        /// Starts false and is set true only by the Email and Password setters; until then
        /// ValidateProperty reports no errors and CanLogin and CanForgetPassword stay false.
        /// </summary>
        private bool validationEnabled;
        private LicenseManager licenseManager;
        private StatusViewModel statusViewModel;
        private bool alert;
        private RelayCommand2 toggleActivationMethod;
        private bool methodEmailActivation;
        private string activationEmailAddress;
        private string errorMessage;
        private bool busy;
        private bool displayEmailActivationInstructions;
        /// <summary>
        /// Holds the startup key the last activation file was written for, so the same key cannot
        /// be saved twice in a row.
        /// </summary>
        private string createFileSky = string.Empty;
        private string email = "";
        private string startUpKey = string.Empty;
        private string password = "";
        /// <summary>
        /// Backing delegate for the PropertyChanged accessors below; null while nothing is
        /// subscribed.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Fills sample values only when running inside the designer. At run time licenseManager
        /// stays null, so members that read it, such as IsActivated, throw NullReferenceException.
        /// </summary>
        public ActivationViewModel()
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                Alert = true;
                ErrorMessage = ResourceStrings.GetString(9847);
                DisplayEmailActivationInstructions = true;
                ActivationEmailAddress = ResourceStrings.GetString(1736);
                MethodEmailActivation = true;
            }
        }

        public ActivationViewModel(VesselReportClient client, LicenseManager manager, StatusViewModel status)
        {
            reportClient = client;
            licenseManager = manager;
            // Subscribes before any other setup so bindings hear about licence changes made later
            // by licenseManager.
            licenseManager.LicenceChanged += OnLicenceChanged;
            statusViewModel = status;
            ActivationEmailAddress = licenseManager.ActivationEmailAddress;
            // The command flips MethodEmailActivation through ToggleMethod each time it runs.
            ToggleActivationMethod = new RelayCommand2(ToggleMethod);
        }

        private void ToggleMethod()
        {
            MethodEmailActivation = !MethodEmailActivation;
        }

        public string ApplicationName
        {
            get
            {
                return licenseManager.ApplicationName;
            }

            set
            {
            }
        }

        internal void OpenActivationFolder()
        {
            try
            {
                if (File.Exists(ActivationFilename))
                {
                    // UseShellExecute lets the shell open the directory path instead of trying to
                    // run it as a program.
                    Process.Start(new ProcessStartInfo(Path.GetDirectoryName(ActivationFilename)) { UseShellExecute = true });
                }
                else
                {
                    // With no activation file yet, an error message is shown in place of opening
                    // the folder.
                    ErrorMessage = ResourceStrings.GetString(9381);
                }
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                LogError(e);
            }
        }

        public bool IsActivated
        {
            get
            {
                return licenseManager.IsActivated;
            }
        }

        public string CreateFileSky
        {
            get
            {
                return createFileSky;
            }

            set
            {
                if (value != createFileSky)
                {
                    createFileSky = value;
                    OnPropertyChanged(ResourceStrings.GetString(9432));
                }
            }
        }

        private string ActivationFilename
        {
            get
            {
                // Rebuilt on every read from AppPaths2.DataFolder plus two segments looked up from
                // ResourceStrings.
                return Path.Combine(AppPaths2.DataFolder, ResourceStrings.GetString(9475), ResourceStrings.GetString(9506));
            }
        }

        internal void SaveActivationFile()
        {
            try
            {
                // Returns quietly when the key is invalid or already saved; callers get no error
                // in that case.
                if (CanSaveActivationFile == false)
                {
                    return;
                }

                var x = DeactivationPayload.EncodeDeactivation(StartUpKey, Environment.MachineName, Licence.BuildActivationRequest(licenseManager.CyrotoBuildDate), licenseManager.CyrotoVersion);
                var af = ActivationFilename;
                // CreateDirectory does nothing if the folder already exists, so saving again just
                // overwrites the file below.
                DirectoryInfo folder = Directory.CreateDirectory(Path.GetDirectoryName(af));
                File.WriteAllText(af, x);
                // Set only after the write succeeds, so a failed write leaves saving enabled for
                // another try.
                CreateFileSky = StartUpKey;
                DisplayEmailActivationInstructions = true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                LogError(e);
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

        [Required(ErrorMessage = "Email address is required"), RegularExpression(@"[^@ \t]+@[^.@ \t]+\.[^@ \t]+", ErrorMessage = "Not a valid email address")]
        public string Email
        {
            get
            {
                return email;
            }

            set
            {
                if (email != value)
                {
                    email = value;
                    // The first edit switches validation on, so errors show only after the user
                    // has typed something.
                    validationEnabled = true;
                    OnPropertyChanged(ResourceStrings.GetString(9559));
                    OnPropertyChanged(ResourceStrings.GetString(9570));
                    OnPropertyChanged(ResourceStrings.GetString(9587));
                    OnPropertyChanged(ResourceStrings.GetString(9604));
                }
            }
        }

        /// <summary>
        /// Accepts hex digits only, and the setter trims before both comparing and storing. Setting
        /// " AB12 " when the key is "AB12" changes nothing, and a null value throws on Trim.
        /// </summary>
        [RegularExpression("[0-9a-fA-F]+", ErrorMessage = "Not a valid startup key"), Required(ErrorMessage = "Startup key is required")]
        public string StartUpKey
        {
            get
            {
                return startUpKey;
            }

            set
            {
                if (startUpKey != value.Trim())
                {
                    startUpKey = value.Trim();
                    OnPropertyChanged(ResourceStrings.GetString(9639));
                    // Any new key clears the saved-key marker and hides the instructions, which
                    // lets SaveActivationFile run again.
                    CreateFileSky = string.Empty;
                    DisplayEmailActivationInstructions = false;
                    OnPropertyChanged(ResourceStrings.GetString(9432));
                }
            }
        }

        public bool CanSaveActivationFile
        {
            get
            {
                // While validationEnabled is false IsValid returns true, so then only the length
                // and the CreateFileSky check decide.
                if (IsValid(ResourceStrings.GetString(9639)))
                {
                    // Exactly 28 characters are required; a valid 27-character hex key still
                    // returns false.
                    if (StartUpKey.Length == 28)
                    {
                        // Compares without regard to case, so "ab…" and "AB…" count as the same
                        // key already saved.
                        return StartUpKey.Equals(CreateFileSky, StringComparison.InvariantCultureIgnoreCase) == false;
                    }
                }

                return false;
            }
        }

        public RelayCommand2 ToggleActivationMethod
        {
            get
            {
                return toggleActivationMethod;
            }

            private set
            {
                toggleActivationMethod = value;
            }
        }

        public bool MethodEmailActivation
        {
            get
            {
                return methodEmailActivation;
            }

            set
            {
                if (methodEmailActivation != value)
                {
                    methodEmailActivation = value;
                    OnPropertyChanged(ResourceStrings.GetString(9660));
                }
            }
        }

        public string ActivationEmailAddress
        {
            get
            {
                return activationEmailAddress;
            }

            // Raises no change notification, so it is meant to be set before binding, as the
            // constructor does.
            set
            {
                activationEmailAddress = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }

            set
            {
                if (password != value)
                {
                    password = value;
                    // Editing the password also turns on validation, just as Email does.
                    validationEnabled = true;
                    OnPropertyChanged(ResourceStrings.GetString(9570));
                    OnPropertyChanged(ResourceStrings.GetString(9587));
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }

            set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    OnPropertyChanged(ResourceStrings.GetString(9703));
                }
            }
        }

        public bool Busy
        {
            get
            {
                return busy;
            }

            set
            {
                if (busy != value)
                {
                    busy = value;
                    // Busy also gates CanLogin and CanForgetPassword, so their bindings must be
                    // told to reread.
                    OnPropertyChanged(ResourceStrings.GetString(4655));
                    OnPropertyChanged(ResourceStrings.GetString(9587));
                    OnPropertyChanged(ResourceStrings.GetString(9604));
                }
            }
        }

        public bool DisplayEmailActivationInstructions
        {
            get
            {
                return displayEmailActivationInstructions;
            }

            set
            {
                // SetProperty notifies only when the value really changes.
                SetProperty(ref displayEmailActivationInstructions, value, ResourceStrings.GetString(9728));
            }
        }

        public bool CanLogin
        {
            get
            {
                // All checks must pass. With a valid email but an empty Password this returns
                // false, and with both filled it returns false while Busy is true.
                if (validationEnabled)
                {
                    if (IsValid(ResourceStrings.GetString(9559)))
                    {
                        if (Password.Length > 0)
                        {
                            return !Busy;
                        }
                    }
                }

                return false;
            }
        }

        public bool CanForgetPassword
        {
            get
            {
                // Same as CanLogin, except that no password is needed.
                if (validationEnabled)
                {
                    if (IsValid(ResourceStrings.GetString(9559)))
                    {
                        return !Busy;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// async void, so every exception must be caught in here; nothing can reach the caller.
        /// </summary>
        internal async void LoginAsync()
        {
            try
            {
                // Busy goes true before any await, which disables both commands while the request
                // runs.
                Busy = true;
                ErrorMessage = "";
                await statusViewModel.CheckAccessAsync(ResourceStrings.GetString(453906));
                var s = licenseManager;
                // Setting CurrentLicence is what activates; a thrown exception leaves the current
                // licence untouched.
                s.CurrentLicence = await reportClient.SendReportAsync(Email, Password);
            }
            catch (WebException e)
            {
                // The as cast yields null when the failure came without an HTTP response, for
                // example a connection error, which leads to the generic branch.
                HttpWebResponse l = e.Response as HttpWebResponse;
                if (l != null)
                {
                    if (l.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        ErrorMessage = ResourceStrings.GetString(454021);
                    }
                    else if (l.StatusCode != HttpStatusCode.OK)
                    {
                        ErrorMessage = ResourceStrings.GetString(454084) + l.StatusDescription;
                    }
                }
                else
                {
                    ErrorMessage = e.Message;
                    LogError(e);
                }
            }
            catch (Exception exception)
            {
                ErrorMessage = exception.Message;
                LogError(exception);
            }
            finally
            {
                // Runs on success and on every failure, so the commands are enabled again.
                Busy = false;
            }
        }

        internal async void ForgetPasswordAsync()
        {
            try
            {
                Busy = true;
                ErrorMessage = "";
                await statusViewModel.CheckAccessAsync(ResourceStrings.GetString(454121));
                await reportClient.PostFormAsync(Email);
                // On success the message field carries a confirmation text rather than an error.
                ErrorMessage = ResourceStrings.GetString(454261);
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
            }
            finally
            {
                Busy = false;
            }
        }

        internal void LogError(Exception exception)
        {
            // Wraps the exception in an ErrorReport tagged with a looked-up string and appends it
            // to the crash log file.
            CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(9797), exception));
        }

        /// <summary>
        /// Finds the public property by name through reflection and reads its value even when
        /// validation is off. An unknown name makes GetProperty return null and GetValue throw.
        /// When validation fails, only the first message is returned.
        /// </summary>
        private string ValidateProperty(string propertyName)
        {
            PropertyInfo property = GetType().GetProperty(propertyName);
            List<System.ComponentModel.DataAnnotations.ValidationResult> results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            var value = property.GetValue(this, null);
            if (validationEnabled)
            {
                if (Validator.TryValidateProperty(value, new ValidationContext(this, null, null) { MemberName = propertyName }, results) == false)
                {
                    return results.First().ErrorMessage;
                }
            }

            return string.Empty;
        }

        private bool IsValid(string propertyName)
        {
            // An empty message means valid, so with validation off every property counts as valid.
            return ValidateProperty(propertyName).Length == 0;
        }

        /// <summary>
        /// IDataErrorInfo lookup that WPF bindings call per property; an empty string means no
        /// error is shown.
        /// </summary>
        public string this[string property]
        {
            get
            {
                return ValidateProperty(property);
            }
        }

        public string Error
        {
            get
            {
                // Always empty: only per-property errors are reported, never one for the whole
                // object.
                return "";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks the instance, so concurrent subscribe and unsubscribe calls do
            // not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the notification is skipped instead of calling a null delegate.
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static Equals handles null on either side. The method returns whether the field
            // changed, and it notifies only then.
            if (!Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
                return true;
            }

            return false;
        }

        private void OnLicenceChanged(Licence licence)
        {
            // Raises one notification under a looked-up name whenever licenseManager reports a new
            // licence.
            OnPropertyChanged(ResourceStrings.GetString(9824));
        }
    }
}
