/*
 * Code-behind for a purchase grid (BuysGrid) of ChartLicenceOption rows, where each handler
 * forwards its event to the ChartPurchaseViewModel held in DataContext. Row buttons, a bubbled
 * period-selector change and grid deletion all act on every selected row. Clear-order takes two
 * clicks within five seconds, tracked by a DispatcherTimer field. Mouse hover is passed to an
 * optional Highlighter. Most handlers catch any exception and send it to CrashLogger, so a failed
 * action is logged and the view stays usable.
 */
#pragma warning disable 1591

using System.Linq;
using Telerik.Windows.Controls;

namespace Routing {
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public partial class PurchaseView : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector, global::System.Windows.Markup.IStyleConnector {
        
        public PurchaseView() {
            // Resources are assigned before InitializeComponent so the markup loaded there can
            // find them.
            this.Resources = ResourceLoader.Dictionary;
            this.InitializeComponent();
            GeneralExtensions.SetPanningMode(this.BuysGrid, global::System.Windows.Controls.PanningMode.Both);
            // SelectionChangedEvent bubbles, so this also catches selection changes from selectors
            // inside the grid's cells, not just the grid's own row selection.
            this.BuysGrid.AddHandler(global::System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new global::System.Windows.Controls.SelectionChangedEventHandler(this.OnLicenceDurationChanged));
        }

        private void OnLicenceDurationChanged(object sender, global::System.Windows.Controls.SelectionChangedEventArgs e) {
            // Requiring a removed item skips the first value a selector gets when it is bound. Row
            // selections fail the EnumMemberViewModel cast below and return, so only a period
            // change from one value to another goes on.
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0) {
                var item = e.AddedItems[0] as global::Telerik.Windows.Data.EnumMemberViewModel;
                if (item == null) {
                    return;
                }
                var period = (global::OBBEBEX.Model.LicencePeriodOption)item.Value;
                // Applies the new period to every selected row that offers it. For example, with
                // three rows selected and period P chosen in one, rows whose AvailablePeriods
                // contain P switch to P and the others keep their period.
                foreach (ChartLicenceOption buy in this.BuysGrid.SelectedItems.Select(a => a as ChartLicenceOption)) {
                    if (buy.AvailablePeriods.Select(a => a.Value).ToList().Contains(period)) {
                        buy.SelectedPeriod = period;
                    }
                }
            }
        }

        internal ChartPurchaseViewModel ViewModel {
            get {
                return this.DataContext as ChartPurchaseViewModel;
            }

            set {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// GetSelectedBuy selects the clicked row first, so the row whose button was pressed is
        /// always among the rows excluded, along with any already selected.
        /// </summary>
        private void OnClickRemove(object sender, global::System.Windows.RoutedEventArgs e) {
            try {
                object selectedBuy = this.GetSelectedBuy(e);
                // BusyCursor is disposed when the using block ends, even if SetChartsIncluded
                // throws.
                using (new BusyCursor()) {
                    this.ViewModel.SetChartsIncluded(this.BuysGrid.SelectedItems.Select(a => a as ChartLicenceOption), false);
                }
            }
            catch (global::System.Exception ex) {
                CrashLogger.LogReport(ErrorReport.FromException("Remove buy operation has failed.", ex));
            }
        }

        private void OnClickAdd(object sender, global::System.Windows.RoutedEventArgs e) {
            try {
                using (new BusyCursor()) {
                    object selectedBuy = this.GetSelectedBuy(e);
                    this.ViewModel.SetChartsIncluded(this.BuysGrid.SelectedItems.Select(a => a as ChartLicenceOption), true);
                }
            }
            catch (global::System.Exception ex) {
                CrashLogger.LogReport(ErrorReport.FromException("Add buy operation has failed.", ex));
            }
        }

        /// <summary>
        /// Set from outside the view; while it is null, the hover handlers do nothing.
        /// </summary>
        private ChartListController _highlighter;

        /// <summary>
        /// Highlighter
        /// </summary>
        internal ChartListController Highlighter {
            get {
                return this._highlighter;
            }

            set {
                this._highlighter = value;
            }
        }

        /// <summary>
        /// GridViewCell_MouseEnter
        /// </summary>
        private void GridViewCell_MouseEnter(object sender, global::System.Windows.Input.MouseEventArgs e) {
            this.Highlighter?.HandleChartClick(sender, e);
        }

        /// <summary>
        /// GridViewCell_MouseLeave
        /// </summary>
        private void GridViewCell_MouseLeave(object sender, global::System.Windows.Input.MouseEventArgs e) {
            this.Highlighter?.HandleChartClickToggle(sender, e);
        }

        /// <summary>
        /// Throws if the click was not inside a grid cell, because GetCell then returns null;
        /// callers catch and log this.
        /// </summary>
        private object GetSelectedBuy(global::System.Windows.RoutedEventArgs e) {
            this.GetCell(e).ParentRow.IsSelected = true;
            return this.BuysGrid.SelectedItem;
        }

        private global::Telerik.Windows.Controls.GridView.GridViewCell GetCell(global::System.Windows.RoutedEventArgs e) {
            // Walks up the visual tree from the element actually clicked to its enclosing
            // GridViewCell.
            return (e.OriginalSource as global::System.Windows.FrameworkElement)?.ParentOfType<global::Telerik.Windows.Controls.GridView.GridViewCell>();
        }

        private global::System.Windows.Threading.DispatcherTimer _clearOrderResetTimer;
        private void ClickClearOrder(object sender, global::System.Windows.RoutedEventArgs e) {
            // The first click, or any click after the timer has stopped, only arms a confirmation.
            // A second click within 5 seconds clears the purchase. Each arming creates a new
            // timer.
            if (this._clearOrderResetTimer is null || this._clearOrderResetTimer.IsEnabled == false) {
                this.ClearOrderButton.Content = "Are you really sure? click again to verify";
                this._clearOrderResetTimer = new global::System.Windows.Threading.DispatcherTimer();
                this._clearOrderResetTimer.Interval = global::System.TimeSpan.FromSeconds(5);
                this._clearOrderResetTimer.Tick += OnNotSureAboutClearing;
                this._clearOrderResetTimer.Start();
            }
            else {
                this._clearOrderResetTimer.Stop();
                this.ClearOrderButton.Content = "Clear order";
                this.ViewModel.ClearPurchase();
            }
        }

        /// <summary>
        /// Runs once after 5 seconds without a second click: it stops the timer and restores the
        /// label, so the next click must confirm again.
        /// </summary>
        private void OnNotSureAboutClearing(object sender, global::System.EventArgs e) {
            this._clearOrderResetTimer.Stop();
            this.ClearOrderButton.Content = "Clear order";
        }

        private void CopyListClick(object sender, global::System.Windows.RoutedEventArgs e) {
            this.CopyButtonClick(sender, e);
        }

        /// <summary>
        /// CopyButtonClick
        /// </summary>
        private void CopyButtonClick(object sender, global::System.Windows.RoutedEventArgs e) {
            try {
                this.ViewModel.CopyToClipboard();
            }
            catch (global::System.Exception ex) {
                CrashLogger.LogReport(ErrorReport.FromException("Copy button operation has failed.", ex));
            }
        }

        /// <summary>
        /// SaveAprClick
        /// </summary>
        private void SaveAprClick(object sender, global::System.Windows.RoutedEventArgs e) {
            try {
                this.ViewModel.ExportAprFile();
            }
            catch (global::System.Exception ex) {
                CrashLogger.LogReport(ErrorReport.FromException("Save rate operation has failed.", ex));
            }
        }

        /// <summary>
        /// ExportAdcBasket
        /// </summary>
        private void ExportAdcBasket(object sender, global::System.Windows.RoutedEventArgs e) {
            try {
                this.ViewModel.ExportChartFile();
            }
            catch (global::System.Exception ex) {
                CrashLogger.LogReport(ErrorReport.FromException("Export Adc operation has failed.", ex));
            }
        }

        /// <summary>
        /// The await sits inside the try, so a failed SendPurchaseAsync is logged instead of
        /// escaping this async void handler.
        /// </summary>
        private async void PurchaseRequestButtonClick(object sender, global::System.Windows.RoutedEventArgs e) {
            try {
                await this.ViewModel.SendPurchaseAsync();
            }
            catch (global::System.Exception ex) {
                CrashLogger.LogReport(ErrorReport.FromException("Purchase request operation has failed.", ex));
            }
        }

        private void Hyperlink_RequestNavigate(object sender, global::System.Windows.Navigation.RequestNavigateEventArgs e) {
            // Ignores the link's Uri and opens the file through the view model.
            this.ViewModel.OpenAprFile();
        }

        private void OrderStatusLink_RequestNavigate(object sender, global::System.Windows.Navigation.RequestNavigateEventArgs e) {
            // UseShellExecute hands the URI to the shell, which opens it with the system's default
            // handler.
            var process  = global::System.Diagnostics.Process.Start(new global::System.Diagnostics.ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }

        /// <summary>
        /// ListOfBuys_MouseDoubleClick
        /// </summary>
        private void ListOfBuys_MouseDoubleClick(object sender, global::System.Windows.Input.MouseButtonEventArgs e) {
            try {
                var cell = this.GetCell(e);
                if (cell is null) {
                    return;
                }
                else {
                    cell.ParentRow.IsSelected = true;
                    if (cell.DataContext is ChartLicenceOption buy) {
                        this.BuysGrid.SelectedItem = sender;
                        // Rows whose Name starts with "empty_spot" are selected but not sent on.
                        if (buy.Name.StartsWith("empty_spot")) {
                            return;
                        }
                        this.ViewModel.SendOrderToBus(buy.BoundingRect);
                    }
                }
            }
            catch (global::System.Exception ex) {
                CrashLogger.LogReport(ErrorReport.FromException("Include buy to calculation has failed.", ex));
            }
        }

        private void ListOfBuys_Deleting(object sender, global::Telerik.Windows.Controls.GridViewDeletingEventArgs e) {
            try {
                // Cancelling stops the grid from removing the items from its bound collection.
                // Instead the rows are marked not included and the view model rebuilds the
                // purchase.
                e.Cancel = true;
                foreach (var item in e.Items) {
                    if (item is ChartLicenceOption ibuy) {
                        ibuy.Included = false;
                    }
                }
                this.ViewModel.RefreshPurchase();
            }
            catch (global::System.Exception ex) {
                CrashLogger.LogReport(ErrorReport.FromException("Remove grid items has failed.", ex));
            }
        }
    }
}

#pragma warning restore 1591
