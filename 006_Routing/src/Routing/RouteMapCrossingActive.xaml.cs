/*
 * Creates a user control, assigning the route-map resources before loading its XAML.
 */
using System.Windows.Controls;

namespace Routing
{
  public partial class SummaryPanelView : UserControl
  {
    public SummaryPanelView()
    {
      this.Resources = ResourceLoader.RouteMapResources;
      this.InitializeComponent();
    }
  }
}
