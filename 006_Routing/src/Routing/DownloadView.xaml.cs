/*
 * Code-behind for the download panel: it sets the shared resources before InitializeComponent so
 * the XAML can use them, exposes its DataContext as a ForecastViewModel, and forwards the cancel
 * click to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Routing
{
    public partial class DownloadView : UserControl
    {
        public DownloadView()
        {
            Resources = ResourceLoader.SharedResources;
            InitializeComponent();
        }
        internal ForecastViewModel ViewModel 
        { 
            get { return DataContext as ForecastViewModel; }
            set { DataContext = value; }
        }
        void DownloadCancelClick(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelDownload();
        }
    }
}
