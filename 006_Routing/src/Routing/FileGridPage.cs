/*
 * Shows files in a grid and turns a double-click on a row into the view model's item-click
 * command, passing that row's file name. Clicks that land outside any row are ignored. Any
 * exception raised while handling the click is shown through the view model's Error and written to
 * the crash log.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Routing
{
	public partial class FileGridPage : UserControl, global::System.Windows.Markup.IComponentConnector
	{
		internal NavAreaViewModel ViewModel
		{
			get
			{
				// Read from DataContext on every access, so the context must hold this view model
				// before any clicks arrive.
				return (NavAreaViewModel)DataContext;
			}
		}

		public FileGridPage()
		{
			Resources = ResourceLoader.GetSharedResources();
			InitializeComponent();
			GeneralExtensions.SetPanningMode(FileGrid, System.Windows.Controls.PanningMode.Both);
		}

		private void RadGridView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			try
			{
				global::Telerik.Windows.Controls.GridView.GridViewRow gridViewRow = GetClickedRow(e);
				if (gridViewRow == null)
				{
					return;
				}
				NavAreaFile navAreaFile = (NavAreaFile)gridViewRow.DataContext;
				ViewModel.ClickNavAreaItemCommand.Execute(navAreaFile.FileName);
			}
			catch (Exception ex)
			{
				ViewModel.Error = ex.Message;
				CrashLogger.WriteToFile(ResourceStrings.GetString(17653), ex);
			}
		}

		private global::Telerik.Windows.Controls.GridView.GridViewRow GetClickedRow(RoutedEventArgs e)
		{
			FrameworkElement source = e.OriginalSource as FrameworkElement;
			if (source != null)
			{
				// Walks up from the element actually hit to its enclosing row, or null if there is
				// none.
				return source.ParentOfType<global::Telerik.Windows.Controls.GridView.GridViewRow>();
			}
			return null;
		}
	}
}
