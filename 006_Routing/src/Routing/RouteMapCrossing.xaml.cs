/*
 * Creates a user control, assigning the route-map resources before loading its XAML.
 */
using System.Windows.Controls;

namespace Routing
{
  public partial class DetailsPanelView : UserControl
  {
    public DetailsPanelView()
    {
      this.Resources = ResourceLoader.RouteMapResources;
      this.InitializeComponent();
    }
  }
}
