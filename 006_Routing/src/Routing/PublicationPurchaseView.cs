/*
 * Code-behind for a WPF control holding two Telerik grids, one of publications and one of pending
 * purchases, whose handlers read the PublicationsViewModel from DataContext and forward selections
 * and row actions to it. Row buttons first make the clicked row the only selected one and then act
 * on that item. Sending purchases submits a copy of the purchase list and builds an order status
 * link through a callback. A licensed-only filter on FilterColumn is driven by a checkbox whose
 * state persists in LicensedOnlySettings. Failures set ViewModel.Error and are written to
 * CrashLogger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Routing
{
    public partial class PublicationPurchaseView : UserControl
    {
        public PublicationPurchaseView()
        {
            // Set before InitializeComponent so that static resource lookups made while the markup
            // loads can find these resources.
            this.Resources = ResourceLoader.Resources;
            InitializeComponent();
            GeneralExtensions.SetPanningMode(PublicationGrid, System.Windows.Controls.PanningMode.Both);
            GeneralExtensions.SetPanningMode(PurchaseGrid, System.Windows.Controls.PanningMode.Both);
            // The saved setting drives both the checkbox and the grid filter, so they start out in
            // agreement.
            bool state = LicensedOnlySettings.Enabled;
            ShowLicensedCheckBox.IsChecked = state;
            ApplyLicensedFilter(state);
        }

        public void ResetLicensedFilter()
        {
            // Clears the filter without touching the checkbox or the saved setting.
            ApplyLicensedFilter(false);
        }

        private PublicationsViewModel ViewModel
        {
            // Null when DataContext is not a PublicationsViewModel; the handlers dereference it
            // unchecked, so they rely on the data context being set.
            get { return this.DataContext as PublicationsViewModel; }
        }

        private void SelectionChanged_PubList(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            try
            {
                // Copies the grid's selection into a new collection, so the view model gets a
                // snapshot; OfType drops anything that is not a PublicationItem.
                var pubList = new ObservableCollection<PublicationItem>(PublicationGrid.SelectedItems.OfType<PublicationItem>());
                this.ViewModel.SelectedPublications = pubList;
            }
            catch (Exception ex)
            {
                ViewModel.Error = ex.Message;
                CrashLogger.WriteToFile(ResourceStrings.GetString(17604), ex);
            }
        }

        private void SelectionChanged_PurchaseList(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            this.ViewModel.SelectedPurchases = new ObservableCollection<PublicationItem>(PurchaseGrid.SelectedItems.OfType<PublicationItem>());
        }

        private void PurchaseClick(object sender, RoutedEventArgs e)
        {
            // Selects the clicked row first, then adds it by Number only when CanPurchase allows.
            if(SelectPublicationRow(e) is PublicationItem selectedPublication)
            {
                if(selectedPublication.CanPurchase)
                {
                    ViewModel.AddPublicationToPurchases(selectedPublication.Number);
                }
            }
        }

        private object SelectPublicationRow(RoutedEventArgs e)
        {
            // Clearing first leaves the clicked row as the only selection, so SelectedItem returns
            // it; the event must come from inside a cell, because FindCell yields null otherwise.
            this.PublicationGrid.SelectedItems.Clear();
            FindCell(e).ParentRow.IsSelected = true;
            return PublicationGrid.SelectedItem;
        }

        private object SelectPurchaseRow(RoutedEventArgs e)
        {
            this.PurchaseGrid.SelectedItems.Clear();
            FindCell(e).ParentRow.IsSelected = true;
            return PurchaseGrid.SelectedItem;
        }

        private async void PurchaseSendClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Earlier results are cleared and Busy is set before the await; the finally block
                // resets Busy whether the submit succeeds or fails.
                ViewModel.PurchaseResultText = string.Empty;
                ViewModel.Error = string.Empty;
                ViewModel.Busy = true;
                ViewModel.OrderStatusLink = string.Empty;
                // ToList sends a snapshot, so edits to PublicationPurchases during the await do
                // not change what is submitted.
                var purchases = this.ViewModel.PublicationPurchases.ToList();
                await LicenseReportService.SubmitReportAsync(this.ViewModel.ClientRef.Ref, purchases, this.ViewModel.Knowledge, ShowOrderStatus);
                ViewModel.AprFileLink = string.Empty;
                ViewModel.PurchaseResultText = ResourceStrings.GetString(456431) + ViewModel.Knowledge.Distributor.Name + ResourceStrings.GetString(456490);
                // Sending stays disabled until something sets it again, as the delete handlers do.
                ViewModel.EnablePurchaseSend = false;
            }
            catch (Exception ex)
            {
                ViewModel.Error = ex.Message;
                CrashLogger.WriteToFile(ResourceStrings.GetString(456577), ex);
            }
            finally
            {
                ViewModel.Busy = false;
            }
        }

        private async void ShowOrderStatus(OrderRequest request)
        {
            // A link is built only for exactly one order id; with zero or several it stays empty,
            // as PurchaseSendClick left it.
            if (request == null || request.OrderIds.Length != 1)
            {
                return;
            }
            string serviceUrl = LicenceService.ServiceUrl;
            Uri baseUri = new Uri(serviceUrl);
            string orderId = request.OrderIds[0];
            string token = string.Empty;
            try
            {
                // A failed token fetch is only logged; the empty token is still passed as the last
                // segment below.
                token = await ViewModel.Knowledge.GetOrderTokenAsync();
            }
            catch (Exception ex)
            {
                CrashLogger.WriteToFile(ResourceStrings.GetString(456691), ex);
            }
            // Segments are appended to the service URL in order: two fixed path parts, the order
            // id, then the token.
            ViewModel.OrderStatusLink = UriExtensions.CombineSegments(baseUri, new string[] { ResourceStrings.GetString(39397), ResourceStrings.GetString(37740), orderId, token }).AbsoluteUri;
        }

        private void SaveAprClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ExportAprFile();
        }

        private void CopyButtonClick(object sender, RoutedEventArgs e)
        {
            ViewModel.CopyPurchasesToClipboard();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ViewModel.OpenAprFile();
        }

        private async void DownloadClick(object sender, RoutedEventArgs e)
        {
            // Returns early while this view model is busy or while the shared busyness reports
            // either component kind busy, so a download does not overlap that work.
            if (ViewModel.Busy)
            {
                return;
            }
            if (ViewModel.BusynessSharer.IsBusy(ComponentKind.Option1, ComponentKind.Option3))
            {
                return;
            }
            try
            {
                ViewModel.Error = string.Empty;
                object obj = SelectPublicationRow(e);
                // A single row's download is wrapped in a one-element list.
                if (obj is PublicationItem publication) await ViewModel.DownloadPublicationsAsync(new List<PublicationItem>() { publication });
            }
            catch (Exception ex)
            {
                ViewModel.Error = ex.Message;
                CrashLogger.WriteToFile(ResourceStrings.GetString(456652), ex);
            }
            finally
            {
                // Knowledge is refreshed even when the download fails or the row is not a
                // publication.
                ViewModel.Knowledge.Refresh();
            }
        }

        private PublicationItem GetPublicationFromEvent(RoutedEventArgs e)
        {
            // Unlike the row-selecting helpers, this reads the cell's DataContext and leaves
            // selection unchanged; null when the click is outside a cell.
            return (FindCell(e) as FrameworkElement)?.DataContext as PublicationItem;
        }

        private Telerik.Windows.Controls.GridView.GridViewCell FindCell(RoutedEventArgs e)
        {
            var element = (e.OriginalSource as FrameworkElement);
            // Walks up from the element that raised the event to the nearest enclosing grid cell.
            return element?.ParentOfType<Telerik.Windows.Controls.GridView.GridViewCell>();
        }

        private void RadGridView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var currentPublication = GetPublicationFromEvent(e);
                if(currentPublication != null)
                {
                    // Returns when IsLicensed is false or CanDownload is true; a licensed item
                    // with CanDownload false is opened, one still offering a download is not.
                    if(currentPublication.IsLicensed == false || currentPublication.CanDownload == true)
                    {
                        return;
                    }
                    // The busy cursor is disposed when the block ends, even if launching throws.
                    using(new BusyCursor())
                    {
                        OpenPublication(currentPublication.Number);
                    }
                }
            }
            catch(Exception ex)
            {
                ViewModel.Error = ex.Message;
                CrashLogger.WriteToFile(ResourceStrings.GetString(17653), ex);
            }
        }

        private void OpenPublication(string number)
        {
            // When the licence has no AENPPermits, null is passed as the permit.
            var result = ViewerLauncher.LaunchViewer(ViewModel.Knowledge.AENPFolders, ViewModel.Knowledge.CurrentLicence.AENPPermits?.GetPermit(number), number);
            // A non-zero exit code counts as failure; the report's message carries the code, and
            // its detail carries the launcher details, code and publication number.
            if (result.ExitCode != 0)
            {
                string detail = string.Format(ResourceStrings.GetString(17704), result.Details, result.ExitCode, number);
                var ex = new ErrorReport()
                {
                    Message = string.Format(ResourceStrings.GetString(17785), result.ExitCode),
                    Detail = detail,
                    Origin = ResourceStrings.GetString(17882)
                };
                ViewModel.Error = ex.Message;
                CrashLogger.WriteToFile(ex);
            }
        }

        private void DeleteManyClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selection is copied to a list first, so removals do not disturb the
                // enumeration.
                var purchasesToRemove = PurchaseGrid.SelectedItems.Where(x => x is PublicationItem).Select(x => x as PublicationItem).ToList();
                foreach (var purchase in purchasesToRemove)
                {
                    var result = ViewModel.PublicationPurchases.Remove(purchase);
                    // Recomputed after each removal, so the final value reflects whether any
                    // purchase remains.
                    ViewModel.EnablePurchaseSend = ViewModel.PublicationPurchases.Any();
                }
                // Runs once after all removals, also when nothing was selected.
                ViewModel.RefreshPurchaseState();
            }
            catch (Exception ex)
            {
                ViewModel.Error = ex.Message;
                CrashLogger.WriteToFile(ResourceStrings.GetString(17913), ex);
            }
        }

        private void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var purchaseToRemove = GetPublicationFromEvent(e);
                if (purchaseToRemove != null)
                {
                    var result = ViewModel.PublicationPurchases.Remove(purchaseToRemove);
                    ViewModel.EnablePurchaseSend = ViewModel.PublicationPurchases.Any();
                }
                // Runs even when the click was not inside a cell and nothing was removed.
                ViewModel.RefreshPurchaseState();
            }
            catch (Exception ex)
            {
                ViewModel.Error = ex.Message;
                CrashLogger.WriteToFile(ResourceStrings.GetString(18000), ex);
            }
        }

        private void ShowOnlyLicensedPublicationsChecked(object sender, RoutedEventArgs e)
        {
            CheckBox element = (CheckBox)sender;
            if(element != null)
            {
                // An indeterminate checkbox changes neither the filter nor the saved setting.
                if (element.IsChecked.HasValue)
                {
                    ApplyLicensedFilter(element.IsChecked.Value);
                    // The saved value is what the constructor reads back on the next load.
                    LicensedOnlySettings.Enabled = element.IsChecked.Value;
                }
            }
        }

        private void ApplyLicensedFilter(bool licensedOnly)
        {
            Telerik.Windows.Controls.GridView.IColumnFilterDescriptor descriptor = FilterColumn.ColumnFilterDescriptor;
            // With no descriptor available the filter is left as it is.
            if (descriptor == null)
                return;
            if (licensedOnly)
            {
                // Adding true as a distinct value keeps only rows whose column value is true;
                // turning it off clears the whole descriptor, including any other filter set on
                // that column.
                descriptor.DistinctFilter.AddDistinctValue(true);
            }
            else
            {
                descriptor.Clear();
            }
        }

        private void OrderStatusLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the shell open the URL with its default handler rather than
            // trying to run it as a program.
            Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true });
        }
    }
}
