/*
 * Code-behind for a user control that loads the shared resource dictionary and forwards a
 * hyperlink click to its route view model, which sends a waypoint message.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace Routing
{
    public partial class PortDetailsView : UserControl
    {
        public PortDetailsView()
        {
            Resources = ResourceLoader.Resources;
            InitializeComponent();
        }

        //Convenience function to get the right view model
        private RouteViewModel VM
        {
            get { return (RouteViewModel)DataContext; }
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // A null DataContext casts to null, so clicks before binding are ignored.
            if (VM != null)
                VM.SendWaypointMessage();
        }
    }
}
