using System.Windows.Controls;

namespace Routing
{
    public partial class ExportView : UserControl
    {
        public ExportView()
        {
            Resources = ResourceLoader.Resources;
            InitializeComponent();
        }
    }
}
