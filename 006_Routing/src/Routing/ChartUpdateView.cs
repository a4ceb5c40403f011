/*
 * User control that takes the shared ResourceLoader instance as its resources before
 * InitializeComponent loads its markup.
 */
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace Routing
{
    [ComVisible(false)]
    public partial class ChartUpdateView : UserControl
    {
        public ChartUpdateView()
        {
            Resources = ResourceLoader.Instance;

            InitializeComponent();
        }
    }
}
