/*
 * View model for a support-archive dialog. The constructor takes a directory, the support email
 * address and the application name from the settings, and wires MakeSupportZipCommand to
 * MakeSupport, gated by CanMakeSupport. MakeSupport clears earlier results and sets the busy flag.
 * It builds the archive on a thread-pool thread from the four Include flags, then swaps the
 * options view for the completion view and opens the archive's folder and a mailto message. Any
 * exception is logged and its message shown through OuchZippingError, and the busy flag is cleared
 * at the end. ResetSupportZipView brings back the options view, but only when no archive is being
 * built.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace Routing
{
    internal class SupportZipViewModel : NotifyPropertyChangedBase
    {
        private string _applicationName;
        private bool _showOptions;
        private bool _busyMakingZip;
        private bool _showCompletion;
        private string _email;
        private string _ouchMessage;
        private bool _includeAENP;
        private bool _includeChart;
        private bool _includeChartDetail;
        private bool _includeWeather;
        private RelayCommand2 _sendCommand;
        /// <summary>
        /// Set once in the constructor from settings.Senc and exposed read-only through SencPath.
        /// </summary>
        private readonly string _sencDirectory;
        private bool _darkMode;
        private WindowMessenger _messenger;
        private string _filename = string.Empty;

        public string ApplicationName
        {
            get => _applicationName;
            private set => _applicationName = value;
        }

        public bool ShowSupportZipOptions
        {
            get => _showOptions;
            // The & evaluates both operands, so SetProperty always runs. A messenger notice is
            // queued only when SetProperty returns true and the new value is true.
            set { if (SetProperty(ref _showOptions, value, "ShowSupportZipOptions") & value) { NotifySupportZipChanged(); } }
        }

        public bool BusyMakingSupportZip
        {
            get => _busyMakingZip;
            set => SetProperty(ref _busyMakingZip, value, "BusyMakingSupportZip");
        }

        public bool ShowSupportZipCompletion
        {
            get => _showCompletion;
            set => SetProperty(ref _showCompletion, value, "ShowSupportZipCompletion");
        }

        public string SupportZipFilename
        {
            get => _filename;
            set => SetProperty(ref _filename, value, "SupportZipFilename");
        }

        public string SupportEmailAddress
        {
            get => _email;
            set => SetProperty(ref _email, value, "SupportEmailAddress");
        }

        public string OuchZippingError
        {
            get => _ouchMessage;
            set => SetProperty(ref _ouchMessage, value, "OuchZippingError");
        }

        public bool IncludeAENP
        {
            get => _includeAENP;
            set => SetProperty(ref _includeAENP, value, "IncludeAENP");
        }

        public bool IncludeChart
        {
            get => _includeChart;
            set => SetProperty(ref _includeChart, value, "IncludeChart");
        }

        public bool IncludeChartDetail
        {
            get => _includeChartDetail;
            set => SetProperty(ref _includeChartDetail, value, "IncludeChartDetail");
        }

        public bool IncludeWeather
        {
            get => _includeWeather;
            set => SetProperty(ref _includeWeather, value, "IncludeWeather");
        }

        public RelayCommand2 MakeSupportZipCommand
        {
            get => _sendCommand;
            set => _sendCommand = value;
        }

        public string SencPath { get => _sencDirectory; }

        public bool DarkMode
        {
            get => _darkMode;
            private set => _darkMode = value;
        }

        internal WindowMessenger Messenger
        {
            get => _messenger;
            private set => _messenger = value;
        }

        /// <summary>
        /// Dark mode uses the LightText resource and light mode uses DarkText. Because of the as
        /// cast, the result is null when that resource is not a SolidColorBrush.
        /// </summary>
        public SolidColorBrush TextBrush
        {
            get
            {
                var resDictionary = ResourceLoader.Resources;
                if (DarkMode)
                {
                    return resDictionary["LightText"] as SolidColorBrush;
                }
                return resDictionary["DarkText"] as SolidColorBrush;
            }

        }
        /// <summary>
        /// Both arguments are checked before any state is assigned, so a null argument throws
        /// before the command or any property is set up.
        /// </summary>
        public SupportZipViewModel(LicenseManager settings, WindowMessenger messenger, bool darkMode)
        {
            if (settings == null)
            {
                throw new NullReferenceException("SendSupportZipVM expects non-null SENCSettingsForTask parameter");
            }

            if (messenger == null)
            {
                throw new NullReferenceException("SendSupportZipVM expects non-null Messenger parameter");
            }

            _sencDirectory = settings.Senc;
            DarkMode = darkMode;
            Messenger = messenger;
            SupportEmailAddress = settings.ActivationEmailAddress;
            ApplicationName = settings.ApplicationName;
            MakeSupportZipCommand = new RelayCommand2(MakeSupport, CanMakeSupport);
        }

        /// <summary>
        /// Returning early while busy keeps a running archive's progress view in place. Otherwise
        /// the completion view is hidden and the options view shown, which also queues a notice
        /// through the ShowSupportZipOptions setter.
        /// </summary>
        internal void ResetSupportZipView()
        {
            if (BusyMakingSupportZip)
            {
                return;
            }
            ShowSupportZipCompletion = false;
            ShowSupportZipOptions = true;
        }

        /// <summary>
        /// Task.Run keeps archive creation off the calling thread. The Include flags are read on
        /// the worker when it runs, and the returned string is treated as the archive's full path.
        /// </summary>
        private async Task<string> MakeSupportZip()
        {
            return await Task.Run(() =>
                {
                    return UpdatePathExtensions.CreateArchive(AppPaths2.HelpDeskDirectory, SencPath, IncludeAENP, IncludeChart, IncludeChartDetail, IncludeWeather);
                    }
            );
        }

        public void NotifySupportZipChanged()
        {
            Messenger.QueueAndNotify(new XmlMessage("Trying to open help desk email."));
        }
        /// <summary>
        /// As an async void method it cannot be awaited by the command. Every exception is caught
        /// inside it, so none escapes to the caller.
        /// </summary>
        private async void MakeSupport()
        {
            // Clearing the previous error and file name first means a second run never shows stale
            // results from the last one.
            OuchZippingError = String.Empty;
            SupportZipFilename = String.Empty;
            ShowSupportZipCompletion = false;
            // While this is true, CanMakeSupport returns false and ResetSupportZipView does
            // nothing.
            BusyMakingSupportZip = true;

            try
            {
                var result = await MakeSupportZip();
                ShowSupportZipOptions = false;
                // For a result of dir\a.zip, SupportZipFilename becomes a.zip, and
                // Path.GetDirectoryName gives dir, which is the folder opened next.
                SupportZipFilename = Path.GetFileName(result);
                ShowSupportZipCompletion = true;

                ShowSupportZipOptions = false;
                // open the directory with the zip file
                var _directoryName = Path.GetDirectoryName(result);
                // With UseShellExecute and the "open" verb, the shell opens the directory in a
                // window. The mailto launch below then uses SupportZipFilename in the body text.
                Process.Start(new ProcessStartInfo()
                              {
                                  FileName = _directoryName,
                                  UseShellExecute = true,
                                  Verb = "open"
                              });

                // open an email addressed to Support
                Process pb = Process.Start(new ProcessStartInfo(

                              "mailto:" + SupportEmailAddress
                              + "?subject=" + ApplicationName
                              + "&body="
                              + "Attention: zip file "
                                      + SupportZipFilename
                                      +" is in the directory that opened.  Drag it to this email."
                ) { UseShellExecute = true });

            }
            catch (Win32Exception e)
            {
                // A failed shell launch can raise this after the archive already exists. In that
                // case the completion view stays visible and the error message is shown alongside
                // it.
                CrashLogger.WriteToFile(@"SupportZipVM.MakeSupport", e);
                OuchZippingError = e.Message;
            }
            catch (Exception e)
            {
                CrashLogger.WriteToFile(@"SupportZipVM.MakeSupport", e);
                OuchZippingError = e.Message;
            }
            finally
            {
                // Runs on success and on failure alike, so the command becomes available again and
                // ResetSupportZipView works once more.
                BusyMakingSupportZip = false;
            }
        }

        private bool CanMakeSupport()
        {
            // The only condition is that no archive is currently being built.
            return !BusyMakingSupportZip;
        }

    }
}
