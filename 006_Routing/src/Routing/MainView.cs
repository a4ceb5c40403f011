/*
 * Builds a WPF user control that swaps in a shared resource dictionary before loading its markup.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace Routing
{
	public partial class MainView : UserControl, IComponentConnector
	{
    /// <summary>Instantiates a new instance of the MainView class.</summary>
    public MainView()
    {
      // Set before InitializeComponent so resource lookups during markup loading resolve against
      // the shared dictionary.
      Resources = ResourceLoader.SharedResources;
      InitializeComponent();
    }
  }
}
