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
	public class FileGridPage : UserControl, global::System.Windows.Markup.IComponentConnector
	{
		internal global::System.Windows.Shapes.Path IconPath;

		internal global::Telerik.Windows.Controls.RadGridView FileGrid;

		internal NavAreaViewModel ViewModel
		{
			get
			{
				return (NavAreaViewModel)DataContext;
			}
		}

		public FileGridPage()
		{
			Resources = ResourceLoader.GetSharedResources();
			GeneralExtensions.SetPanningMode(FileGrid, System.Windows.Controls.PanningMode.Both);
			InitializeComponent();
		}

		[System.Diagnostics.DebuggerNonUserCode]
		[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			System.Windows.Application.LoadComponent(this, new System.Uri(ResourceStrings.GetString(18356), UriKind.Relative));
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			default:
				_contentLoaded = true;
				break;
			case 1:
				IconPath = (global::System.Windows.Shapes.Path)target;
				break;
			case 2:
				FileGrid = (global::Telerik.Windows.Controls.RadGridView)target;
				((global::System.Windows.Controls.Control)FileGrid).MouseDoubleClick += RadGridView_MouseDoubleClick;
				break;
			}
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
			catch (Exception obj)
			{
				ViewModel.Error = obj.Message;
				CrashLogger.WriteToFile(ResourceStrings.GetString(17653), obj);
			}
		}

		private global::Telerik.Windows.Controls.GridView.GridViewRow GetClickedRow(RoutedEventArgs e)
		{
			FrameworkElement source = e.OriginalSource as FrameworkElement;
			if (source != null)
			{
				return source.ParentOfType<global::Telerik.Windows.Controls.GridView.GridViewRow>();
			}
			return null;
		}

		private bool _contentLoaded;
	}
}
