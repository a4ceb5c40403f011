/*
 * Hosts a page whose markup is loaded at most once, after the shared resource dictionary is
 * applied. Handler names found in that markup are turned into delegates bound to this instance.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Routing
{
	public class DelegateBindingPage : UserControl, global::System.Windows.Markup.IComponentConnector
	{
		public DelegateBindingPage()
		{
			// Assigned before loading so that resources referenced by the markup can resolve.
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
			System.Windows.Application.LoadComponent(this, new System.Uri(ResourceStrings.GetString(18257), UriKind.Relative));
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal global::System.Delegate CreateHandler(global::System.Type delegateType, string handler)
		{
			// Looks the handler up by name on this page; a name with no matching method throws.
			return global::System.Delegate.CreateDelegate(delegateType, this, handler);
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			_contentLoaded = true;
		}

		/// <summary>
		/// Set on the first load and by Connect, so later InitializeComponent calls return without
		/// loading again.
		/// </summary>
		private bool _contentLoaded;
	}
}
