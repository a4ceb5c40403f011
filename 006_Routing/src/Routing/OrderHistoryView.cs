#pragma warning disable 1591

namespace Routing {
    /// <summary>
    /// Vessel model for weather routing (VesselViewModel) with its speed-limit rows; the code-behind
    /// only loads the XAML and exposes the data context.
    /// </summary>
    public partial class OrderHistoryView : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector {
        
        public OrderHistoryView() {
            // Shared resources are assigned before the XAML loads, so resource lookups during
            // loading can resolve against them.
            this.Resources = ResourceLoader.Dictionary;
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns null when the data context is not a VesselViewModel.
        /// </summary>
        private VesselViewModel ViewModel {
            get { return this.DataContext as VesselViewModel; }
        }
    }
}

#pragma warning restore 1591
