namespace Routing;

/// <summary>
/// Interaction logic for PrimaryChart.xaml
/// </summary>
public partial class LoaderView : System.Windows.Controls.UserControl
{
	public LoaderView()
	{
		// Shared resources are assigned before InitializeComponent so the XAML can resolve them
		// while it loads.
		this.Resources = ResourceLoader.SharedResources;
		InitializeComponent();
	}
}
