/*
 * Code-behind for a panel listing reasons, which creates its own StatusViewModel as DataContext.
 * Hide sets Visible to false and empties Reasons, and hyperlinks open their target URI through the
 * shell.
 */
namespace Routing
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for VersionMismatchMessage.xaml
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class ReasonsView : UserControl
    {
        internal StatusViewModel ViewModel
        {
            get { return DataContext as StatusViewModel; }
            set { DataContext = value; }
        }

        public ReasonsView()
        {
            Resources = ResourceLoader.SharedResources;
            this.InitializeComponent();
            // This is set after InitializeComponent; a DataContext that a parent assigns later
            // replaces this instance.
            this.DataContext = new StatusViewModel();
        }

        private void ClickHide(object sender, RoutedEventArgs e)
        {
            var thisVM = this.DataContext as StatusViewModel;
            thisVM.Visible = false;
            thisVM.Reasons.Clear();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute is set explicitly because it defaults to false on .NET Core and
            // later, and the shell is needed to open a URI in its default handler.
            var proc = Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
