/*
 * Code-behind for the licence window, which forwards button clicks to an UpdateViewModel held in
 * DataContext. Clicks do nothing when DataContext holds anything else.
 */
using System.Windows;

namespace Routing
{
    public partial class LicenceView
    {
        public LicenceView()
        {
            // Resources are assigned before InitializeComponent so that resource references in the
            // markup can resolve while it loads.
            Resources = ResourceLoader.Instance;
            InitializeComponent();
        }

        /// <summary>
        /// Wraps DataContext; if DataContext holds another type, the getter returns null.
        /// </summary>
        internal UpdateViewModel ViewModel
        {
            get { return DataContext as UpdateViewModel; }
            set { DataContext = value; }
        }

        private async void ViewCertificate_OnClick(object sender, RoutedEventArgs e)
        {
            if (null != (DataContext as UpdateViewModel))
            {
                await ((UpdateViewModel)DataContext).ShowSummaryAsync();
            }
        }

        private async void CheckNow_OnClick(object sender, RoutedEventArgs e)
        {
            if (null != (DataContext as UpdateViewModel))
            {
                await ((UpdateViewModel)DataContext).CheckForUpdatesAsync();
            }
        }

        private async void Update_OnClick(object sender, RoutedEventArgs e)
        {
            if (null != (DataContext as UpdateViewModel))
            {
                await ((UpdateViewModel)DataContext).PerformUpdateAsync();
            }
        }

        /// <summary>
        /// Cancelling is synchronous and is not awaited, so it can run while an awaited check or
        /// update is still pending.
        /// </summary>
        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            if (null != (DataContext as UpdateViewModel))
            {
                ((UpdateViewModel)DataContext).CancelUpdate();
            }
        }
    }
}
