/*
 * Creates a user control, assigning the shared resources before loading its XAML.
 */
using System.Windows.Controls;

namespace Routing
{
  public partial class SettingsPanelView : UserControl
  {
    public SettingsPanelView()
    {
      this.Resources = ResourceLoader.SharedResources;
      this.InitializeComponent();
    }
  }
}
