using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Routing
{
    /// <summary>
    /// Help and support: the link to the user's order status, shown once the link is known. Its
    /// data context is the pane's OrderStatusViewModel.
    /// </summary>
    public partial class HelpPage : UserControl
    {
        public HelpPage()
        {
            InitializeComponent();
        }

        private void OrderStatusLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
