namespace Routing
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UpdateAvailableControl.xaml
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class SpinnerView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpinnerView"/> class.
        /// </summary>
        public SpinnerView()
        {
            // Resources are assigned before InitializeComponent so that the XAML can resolve
            // shared keys.
            Resources = ResourceLoader.SharedResources;
            InitializeComponent();
        }
    }
}
