/*
 * Shows licence areas in a grid. A double-clicked row is opened under a busy cursor, and any
 * failure is reported through the view model's ErrorMessage and the crash log.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Routing {
    public partial class LicenceAreaView : UserControl {
        public LicenceAreaView() {
            Resources = ResourceLoader.SharedResources;
            InitializeComponent();
            GeneralExtensions.SetPanningMode(AreaGrid, PanningMode.VerticalOnly);
        }

        internal VesselListViewModel ViewModel {
            get { return DataContext as VesselListViewModel; }
            set { DataContext = value; }
        }

        private void RadGridView_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            try {
                LicenceAreaRow item = GetRowItem(e);

                if (item == null) {
                    return;
                }

                using (new BusyCursor()) {
                    item.Open();
                }
            } catch (Exception ex) {
                ViewModel.ErrorMessage = ex.Message;
                CrashLogger.WriteToFile(ResourceStrings.GetString(43188), ex);
            }
        }

        private LicenceAreaRow GetRowItem(RoutedEventArgs e) {
            return GetCell(e)?.DataContext as LicenceAreaRow;
        }

        /// <summary>
        /// Walks up from the element actually clicked to its enclosing grid cell. Clicks on headers
        /// or empty space find no cell, so GetRowItem returns null and the double-click is ignored.
        /// </summary>
        private GridViewCell GetCell(RoutedEventArgs e) {
            return (e.OriginalSource as FrameworkElement)?.ParentOfType<GridViewCell>();
        }
    }
}
