namespace Routing
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UpdateCheckControl.xaml
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class LatestVersionView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LatestVersionView"/> class.
        /// </summary>
        public LatestVersionView()
        {
            Resources = ResourceLoader.SharedResources;
            InitializeComponent();
        }

        /// <summary>
        /// async void is needed because event handlers must return void. Handled is set before the
        /// await so the hyperlink does not also navigate by default.
        /// </summary>
        private async void HyperlinkDownloadLatestVersion(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // When the DataContext is not an UpdateChecker2, the event is left unhandled.
            if (this.DataContext is UpdateChecker2 va)
            {
                e.Handled = true;
                await va.OpenDownloadLinkAsync();
            }
        }
    }
}
