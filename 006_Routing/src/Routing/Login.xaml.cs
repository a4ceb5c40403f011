/*
 * Code-behind for an activation and login view that forwards user actions to the
 * ActivationViewModel held in DataContext. Buttons trigger login, the forgotten-password request
 * and saving the activation file. Pressing Return either saves the file or logs in, depending on
 * the view model's MethodEmailActivation flag. Each handler reads the view model through VM, so a
 * DataContext of another type leaves VM null.
 */
namespace Routing
{
    using System;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginView"/> class.
        /// </summary>
        public LoginView()
        {
            Resources = ResourceLoader.SharedResources;
            InitializeComponent();
        }

        private ActivationViewModel VM => this.DataContext as ActivationViewModel;

        private void DoOnClickForgotPassword(object sender, RoutedEventArgs e)
        {
            VM.ForgetPasswordAsync();
        }

        private void DoOnClickLogin(object sender, RoutedEventArgs e)
        {
            VM.LoginAsync();
        }

        private void Activate_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return acts; other keys pass through, and e.Handled is left unset.
            if (e.Key == Key.Return)
            {
                if (VM.MethodEmailActivation)
                {
                    VM.SaveActivationFile();
                }
                else
                {
                    VM.LoginAsync();
                }
            }
        }

        private void SaveActivationRequestClick(object sender, RoutedEventArgs e)
        {
            VM.SaveActivationFile();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            VM.OpenActivationFolder();
        }

        private void CopyEmailAddress(object sender, RoutedEventArgs e)
        {
            // Clipboard.SetText can throw when another process holds the clipboard open, so the
            // failure is logged through the view model instead of reaching the caller.
            try
            {
                Clipboard.SetText(VM.ActivationEmailAddress);
            }
            catch (Exception ex)
            {
                VM.LogError(ex);
            }
        }
    }
}
