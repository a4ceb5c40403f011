/*
 * Shared resources are assigned before InitializeComponent so the XAML's resource lookups can
 * resolve.
 */
using System.Windows.Controls;

namespace Routing
{
    public partial class LayerSelectorView : UserControl
    {
        public LayerSelectorView()
        {
            Resources = ResourceLoader.Resources;
            InitializeComponent();
        }
    }
}
