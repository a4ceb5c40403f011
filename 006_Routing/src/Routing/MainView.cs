using System;
using System.ComponentModel;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace Routing
{
	public class MainView : UserControl, IComponentConnector
	{
		/// <summary>
		/// Keeps InitializeComponent from loading the markup twice.
		/// </summary>
		bool contentLoaded;

    /// <summary>Instantiates a new instance of the MainView class.</summary>
    public MainView()
    {
      // Shared resources are set before the markup loads so references to them resolve during
      // loading.
      Resources = ResourceLoader.SharedResources;
      InitializeComponent();
    }
    [DebuggerNonUserCode, GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (contentLoaded) return;
      contentLoaded = true;
      Uri resourceLocator = new Uri(ResourceStrings.GetString(60807), UriKind.Relative);

      System.Windows.Application.LoadComponent(this, resourceLocator);
    }

    [DebuggerNonUserCode, GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0"), EditorBrowsableAttribute(EditorBrowsableState.Never)]
    void IComponentConnector.Connect(int connectionId, object target)
    {
      // No named elements or events are wired here; it only marks the content as loaded.
      contentLoaded = true;
    }
  }
}
