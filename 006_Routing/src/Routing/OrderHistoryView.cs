#pragma warning disable 1591

namespace Routing {
    /// <summary>
    /// Read-only grid of past orders; the code-behind only loads the XAML and exposes the data
    /// context.
    /// </summary>
    public class OrderHistoryView : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector {
        
        internal global::Telerik.Windows.Controls.RadGridView OrdersGrid;
        
        private bool _contentLoaded;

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

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/OBBEBEX;component/commerce/calculator/views/fulladvancedcalculatorcollectionview.xaml", global::System.UriKind.Relative);

            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.OrdersGrid = ((global::Telerik.Windows.Controls.RadGridView)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
