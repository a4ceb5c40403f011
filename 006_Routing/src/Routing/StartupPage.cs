using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Routing
{
	/// <summary>
	/// Layout-only page; it names no elements and wires no events, so Connect has nothing to
	/// attach.
	/// </summary>
	public class StartupPage : UserControl, global::System.Windows.Markup.IComponentConnector
	{
		public StartupPage()
		{
			// Shared resources are assigned before InitializeComponent so the loaded markup can
			// resolve resource lookups against them.
			Resources = ResourceLoader.GetSharedResources();
			InitializeComponent();
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			System.Windows.Application.LoadComponent(this, new System.Uri(ResourceStrings.GetString(18158), UriKind.Relative));
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			_contentLoaded = true;
		}

		private bool _contentLoaded;
	}
}
