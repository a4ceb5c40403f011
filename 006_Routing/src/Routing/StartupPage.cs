/*
 * Applies the shared resources, then loads its markup; it adds no behavior of its own.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Routing
{
	public partial class StartupPage : UserControl, global::System.Windows.Markup.IComponentConnector
	{
		public StartupPage()
		{
			Resources = ResourceLoader.GetSharedResources();
			InitializeComponent();
		}
	}
}
