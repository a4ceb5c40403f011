/*
 * Code-behind for the route template settings view, which reads a RouteOptionsViewModel from
 * DataContext. A double-click in the points list toggles the Open flag of the selected
 * ItemViewModel. The browse button opens a Windows Forms file dialog and passes the chosen path to
 * the view model's RoutePlanTemplatesManager for import.
 */
namespace Routing
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;

    /// <summary>
    /// Interaction logic for RoutePlannerSettingsControl.xaml
    /// </summary>
    public partial class RouteTemplatesView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RouteTemplatesView"/> class.
        /// </summary>
        public RouteTemplatesView()
        {
            this.Resources = ResourceLoader.SharedResources;
            InitializeComponent();
            // This runs after InitializeComponent because RoutesGrid is only assigned there; it
            // enables touch panning on the grid in both directions.
            GeneralExtensions.SetPanningMode(this.RoutesGrid, PanningMode.Both);
        }

        private RouteOptionsViewModel ViewModel => this.DataContext as RouteOptionsViewModel;

        private void NonDefaultPoints_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var selectedItem = (ItemViewModel)((ListBox)sender).SelectedItem;
            // A double-click with nothing selected, for example on empty list space, changes
            // nothing.
            if (selectedItem == null) return;
            selectedItem.Open = !selectedItem.Open;
        }

        private void RadGridView_SearchPanelVisibilityChanged(object sender, VisibilityChangedEventArgs e)
        {
        }

        private void OnBrowseForRouteTemplate(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var openFile = new System.Windows.Forms.OpenFileDialog())
                {
                    openFile.Filter = ResourceStrings.GetString(19220);
                    // Cancelling the dialog imports nothing. An exception from the dialog or the
                    // import is caught below and logged as critical rather than propagated.
                    if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        var fileName = openFile.FileName;
                        ViewModel.RoutePlanTemplatesManager.ImportTemplate(fileName);
                    }
                }
            }
            catch (Exception ex)
            {
                CrashLogger.LogCritical(ResourceStrings.GetString(19289), ex);
            }
        }
    }
}
