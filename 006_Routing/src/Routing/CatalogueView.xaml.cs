/*
 * Loads the shared style dictionary into Resources before InitializeComponent, so the markup can
 * use those styles.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Routing
{
	/// <summary>
	/// Interaction logic for CatalogueView.xaml
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public partial class ReconciliationView : UserControl
	{
		public ReconciliationView()
		{
			Resources = ResourceLoader.StyleDictionary;
			InitializeComponent();
		}
	}
}
