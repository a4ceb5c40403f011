/*
 * Creates a user control, assigning the route-map resources before loading its XAML.
 */
using System.Windows.Controls;

namespace Routing
{
  public partial class RouteListView : UserControl
  {
    public RouteListView()
    {
      this.Resources = ResourceLoader.RouteMapResources;
      this.InitializeComponent();
    }
  }
}
