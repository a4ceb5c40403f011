/*
 * Code-behind for a list view control that loads the shared resources before its markup and reads
 * its data context as a routing view model.
 */
using System.Windows.Controls;
using System.Windows;

namespace Routing
{
    public partial class PortListView : UserControl
    {
        public PortListView()
        {
            Resources = ResourceLoader.Resources;
            InitializeComponent();
        }

        //Convenience function to get the right view model
        private RoutingViewModel VM
        {
            get { return (RoutingViewModel)DataContext; }
        }

    }
}
