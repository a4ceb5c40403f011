/*
 * Code-behind for a licence status view: a button click asks the LicenceStatusViewModel in
 * DataContext to refresh with false, and a left double-click asks it to refresh with true.
 */
namespace Routing
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class SubscriptionView : UserControl
    {
        public SubscriptionView()
        {
            Resources = ResourceLoader.SharedResources;
            InitializeComponent();
        }

        private void OnClickCheckButton(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LicenceStatusViewModel).RefreshLicence(false);
            e.Handled = true;
        }

        private LicenceStatusViewModel VM => this.DataContext as LicenceStatusViewModel;

        private void Subscription_Refresh(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click triggers the refresh; single clicks and other
            // buttons do nothing here.
            if (e.ClickCount == 2 && e.ChangedButton == MouseButton.Left)
            {
                VM.RefreshLicence(true);
            }
        }
    }
}
