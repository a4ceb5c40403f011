/*
 * Shows the installed charts in a grid and turns the user's selection and context-menu choices
 * into calls on the chart install manager that serves as the DataContext. Changing the selection
 * installs the selected cells. Double-clicking a cell or choosing go-to calls Refresh. Delete asks
 * for confirmation and then uninstalls the held cells. Update publishes a ChartTask through the
 * event dispatcher, and Order marks cells as included in the ordering node. Each time the context
 * menu opens, it aligns the selection with the clicked row and decides which menu items to show
 * from the selected entries.
 */
namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class ChartListPanel :
        System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Optional: both mouse handlers skip the forwarding when it is null, unlike the other
        /// injected collaborators, which are dereferenced without a check.
        /// </summary>
        private ChartListController highlighter;
        private BusyTracker busynessSharer;
        private EventDispatcher eventHub;
        private IOrderedNode chartOrdering;

        public ChartListPanel()
        {
            // The resources are assigned before InitializeComponent so that resource lookups made
            // while the markup tree is built can find the shared dictionary.
            this.Resources = ResourceLoader.SharedResources;
            this.InitializeComponent();
            GeneralExtensions.SetPanningMode(this.ChartList, System.Windows.Controls.PanningMode.Both);
        }

        internal ChartListController Highlighter
        {
            get
            {
                return this.highlighter;
            }
            set
            {
                this.highlighter = value;
            }
        }
        internal IOrderedNode ChartOrdering
        {
            get
            {
                return this.chartOrdering;
            }
            set
            {
                this.chartOrdering = value;
            }
        }
        private void GridViewCell_MouseEnter(
            object sender,
            System.Windows.Input.MouseEventArgs e)
        {
            ChartListController currentHighlighter = this.Highlighter;
            // Entering a cell is forwarded as HandleChartClick, and leaving one is forwarded as
            // HandleChartClickToggle, so the controller sees hover as a pair of calls.
            currentHighlighter?.HandleChartClick(sender, e);
        }
        private void GridViewCell_MouseLeave(
            object sender,
            System.Windows.Input.MouseEventArgs e)
        {
            ChartListController currentHighlighter = this.Highlighter;
            if (currentHighlighter != null)
                currentHighlighter.HandleChartClickToggle(sender, e);
        }
        /// <summary>
        /// Each selected item is cast directly to InstalledChartEntry, so an item of any other type
        /// throws. Names come back in the order of SelectedItems.
        /// </summary>
        private string[] GetSelectedCellNames()
        {
            System.Collections.ObjectModel.ObservableCollection<object> selected
                = ((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems;
            return System.Linq.Enumerable.ToArray<string>(
                System.Linq.Enumerable.Select<object, string>(
                    selected,
                    x => ((OBBEBEX.Charts.InstalledChartEntry)x).CellName));
        }
        /// <summary>
        /// Keeps only entries whose NotHeld is false. The delete confirmation, Uninstall and the
        /// go-to visibility check all use this held subset.
        /// </summary>
        private string[] GetSelectedHeldCellNames()
        {
            System.Collections.ObjectModel.ObservableCollection<object> selected
                = ((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems;
            System.Collections.Generic.IEnumerable<object> held
                = System.Linq.Enumerable.Where<object>(
                    selected,
                    x => !((OBBEBEX.Charts.InstalledChartEntry)x).NotHeld);
            return System.Linq.Enumerable.ToArray<string>(
                System.Linq.Enumerable.Select<object, string>(
                    held,
                    x => ((OBBEBEX.Charts.InstalledChartEntry)x).CellName));
        }
        /// <summary>
        /// True when at least one selected entry has no Expiry value. This picks which closing
        /// sentence the delete confirmation uses.
        /// </summary>
        private bool AnySelectedWithoutExpiry()
        {
            System.Collections.ObjectModel.ObservableCollection<object> selected
                = ((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems;
            return System.Linq.Enumerable.Any<object>(
                System.Linq.Enumerable.Where<object>(
                    selected,
                    x => !((OBBEBEX.Charts.InstalledChartEntry)x).Expiry.HasValue));
        }
        /// <summary>
        /// True only if at least one held entry is selected and every held one is withdrawn. For
        /// example, held A withdrawn plus held B not withdrawn gives false. A alone gives true. No
        /// held selection gives false because of the first Any.
        /// </summary>
        private bool AreAllHeldSelectionsWithdrawn()
        {
            System.Collections.ObjectModel.ObservableCollection<object> selected
                = ((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems;
            System.Collections.Generic.IEnumerable<OBBEBEX.Charts.InstalledChartEntry> held
                = System.Linq.Enumerable.Select<object, OBBEBEX.Charts.InstalledChartEntry>(
                    System.Linq.Enumerable.Where<object>(
                        selected,
                        x => !((OBBEBEX.Charts.InstalledChartEntry)x).NotHeld),
                    x => (OBBEBEX.Charts.InstalledChartEntry)x);
            System.Collections.Generic.IEnumerable<OBBEBEX.Charts.InstalledChartEntry> notWithdrawn
                = System.Linq.Enumerable.Where<OBBEBEX.Charts.InstalledChartEntry>(
                    held,
                    x => !x.Withdrawn);
            return System.Linq.Enumerable.Any<OBBEBEX.Charts.InstalledChartEntry>(held) &&
                !System.Linq.Enumerable.Any<OBBEBEX.Charts.InstalledChartEntry>(notWithdrawn);
        }
        /// <summary>
        /// Updating is offered only when holding management is not suppressed and at least one
        /// selected entry qualifies under GetUpdatableCellNames.
        /// </summary>
        private bool CanUpdateSelection()
        {
            return !this.ViewModel.SuppressAvcsHoldingManagement && System.Linq.Enumerable.Any<string>(GetUpdatableCellNames());
        }
        /// <summary>
        /// Returns a lazy sequence, so it is re-evaluated against the current selection each time
        /// it is enumerated.
        /// </summary>
        private System.Collections.Generic.IEnumerable<string> GetUpdatableCellNames()
        {
            System.Collections.ObjectModel.ObservableCollection<object> selected
                = ((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems;
            System.Collections.Generic.IEnumerable<OBBEBEX.Charts.InstalledChartEntry> entries
                = System.Linq.Enumerable.Select<object, OBBEBEX.Charts.InstalledChartEntry>(
                    selected,
                    x => x as OBBEBEX.Charts.InstalledChartEntry);
            System.Collections.Generic.IEnumerable<OBBEBEX.Charts.InstalledChartEntry> updatable
                = System.Linq.Enumerable.Where<OBBEBEX.Charts.InstalledChartEntry>(
                    entries,
                    delegate(OBBEBEX.Charts.InstalledChartEntry x)
                    {
                        // An entry qualifies only when UpdatedToWeek is null or whitespace and it
                        // has an Expiry. Any non-blank UpdatedToWeek excludes the entry whatever
                        // its expiry.
                        if (string.IsNullOrWhiteSpace(x.UpdatedToWeek))
                            return x.Expiry.HasValue;
                        return false;
                    });
            return System.Linq.Enumerable.Select<OBBEBEX.Charts.InstalledChartEntry, string>(
                updatable,
                x => x.CellName);
        }
        /// <summary>
        /// When holding management is suppressed, returns an empty array without consulting
        /// ChartOrdering, which hides the Order item.
        /// </summary>
        private string[] GetOrderableCellNames()
        {
            if (this.ViewModel.SuppressAvcsHoldingManagement)
                return new string[0];
            System.Collections.ObjectModel.ObservableCollection<object> selected
                = ((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems;
            System.Collections.Generic.IEnumerable<OBBEBEX.Charts.InstalledChartEntry> entries
                = System.Linq.Enumerable.Select<object, OBBEBEX.Charts.InstalledChartEntry>(
                    selected,
                    x => x as OBBEBEX.Charts.InstalledChartEntry);
            // Example: A has no expiry; B has an expiry and is not expiring; C is expiring but
            // already included. A passes both filters. B fails this one, and C fails the
            // ChartOrdering check that follows, so only A is returned.
            System.Collections.Generic.IEnumerable<OBBEBEX.Charts.InstalledChartEntry> orderable
                = System.Linq.Enumerable.Where<OBBEBEX.Charts.InstalledChartEntry>(
                    entries,
                    x => !x.Expiry.HasValue || x.IsExpiring);
            System.Collections.Generic.IEnumerable<string> cellNames
                = System.Linq.Enumerable.Select<OBBEBEX.Charts.InstalledChartEntry, string>(
                    orderable,
                    x => x.CellName);
            System.Collections.Generic.IEnumerable<string> notOrdered
                = System.Linq.Enumerable.Where<string>(
                    cellNames,
                    x => !this.ChartOrdering.IsIncluded(x));
            return System.Linq.Enumerable.ToArray<string>(notOrdered);
        }
        private void SelectionChanged_ChartList(
            object sender,
            Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            // Every selection change passes the full current selection to Install. A cleared
            // selection passes an empty array.
            string[] cellNames = GetSelectedCellNames();
            this.ViewModel.Install(cellNames);
        }
        internal EventDispatcher EventHub
        {
            get
            {
                return this.eventHub;
            }
            set
            {
                this.eventHub = value;
            }
        }
        private void ChartList_MouseDoubleClick(
            object sender,
            System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-clicks on the header or empty grid area resolve to no cell and do not trigger
            // Refresh.
            if (this.GetClickedCell(e) == null)
                return;
            this.ViewModel.Refresh();
        }
        internal BusyTracker BusynessSharer
        {
            get
            {
                return this.busynessSharer;
            }
            set
            {
                this.busynessSharer = value;
            }
        }
        private Telerik.Windows.Controls.GridView.GridViewCell GetClickedCell(
            System.Windows.RoutedEventArgs e)
        {
            // An OriginalSource that is not a FrameworkElement cannot be walked here and counts as
            // no cell.
            System.Windows.FrameworkElement source = e.OriginalSource as System.Windows.FrameworkElement;
            if (source == null)
                return null;
            // Walks up the visual parents to the nearest GridViewCell. It yields null when the
            // clicked element is not inside a cell.
            return Telerik.Windows.Controls.ParentOfTypeExtensions.ParentOfType<
                Telerik.Windows.Controls.GridView.GridViewCell>(
                    source);
        }
        /// <summary>
        /// Backed directly by DataContext. The getter returns null if the DataContext is of another
        /// type, so handlers that call ViewModel members would then throw.
        /// </summary>
        internal IChartInstallManager ViewModel
        {
            get
            {
                return this.DataContext as IChartInstallManager;
            }
            set
            {
                this.DataContext = value;
            }
        }
        internal void SelectCellByName(string cellName)
        {
            // A null or whitespace name clears the whole selection instead of searching.
            if (string.IsNullOrWhiteSpace(cellName))
            {
                ((System.Collections.ObjectModel.ObservableCollection<object>)((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems).Clear();
                return;
            }
            // Rows are InstalledChartEntry, as in the other methods. Matching ignores case, and
            // only the first matching row is selected, which replaces any existing selection.
            foreach (OBBEBEX.Charts.InstalledChartEntry cell in ((Telerik.Windows.Controls.DataControl)this.ChartList).Items)
            {
                // If no row matches, the existing selection is left as it is.
                if (cell.CellName.Equals(cellName, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    ((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItem = cell;
                    return;
                }
            }
        }
        private void GridContextMenu_Opened(
            object sender,
            System.Windows.RoutedEventArgs e)
        {
            Telerik.Windows.Controls.RadContextMenu menu = (Telerik.Windows.Controls.RadContextMenu)sender;
            // A right-click that did not land on a row, such as one on the header, closes the menu
            // at once.
            Telerik.Windows.Controls.GridView.GridViewRow clickedRow = menu.GetClickedElement<Telerik.Windows.Controls.GridView.GridViewRow>();
            if (clickedRow == null)
            {
                menu.IsOpen = false;
                return;
            }
            // Right-clicking a row that is already selected keeps a multi-row selection, so the
            // menu acts on all of it. Right-clicking an unselected row replaces the selection with
            // that row. With nothing selected, the clicked row is added.
            if (System.Linq.Enumerable.Any<object>(((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems))
            {
                if (!((Telerik.Windows.Controls.RadRowItem)clickedRow).IsSelected)
                {
                    ((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItem
                        = ((Telerik.Windows.Controls.RadRowItem)clickedRow).Item;
                }
            }
            else
            {
                ((System.Collections.ObjectModel.ObservableCollection<object>)((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems).Add(((Telerik.Windows.Controls.RadRowItem)clickedRow).Item);
            }
            ((System.Windows.UIElement)this.GoToMenuItem).Visibility = this.AreAllHeldSelectionsWithdrawn() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            // AreAllHeldSelectionsWithdrawn returns false when nothing held is selected, so this
            // second check is what hides go-to in that case.
            if (!System.Linq.Enumerable.Any<string>(this.GetSelectedHeldCellNames()))
                ((System.Windows.UIElement)this.GoToMenuItem).Visibility = System.Windows.Visibility.Collapsed;
            ((System.Windows.UIElement)this.OrderMenuItem).Visibility = System.Linq.Enumerable.Any<string>(this.GetOrderableCellNames()) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            ((System.Windows.UIElement)this.UpdateMenuItem).Visibility = this.CanUpdateSelection() ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // Enabled state and header are set only while Update is visible. When it is hidden,
            // the values from the last opening remain.
            if (((System.Windows.UIElement)this.UpdateMenuItem).Visibility == System.Windows.Visibility.Visible)
            {
                // If either of the two component kinds reports busy, Update is shown disabled with
                // an alternate header. Otherwise it is enabled with its normal header.
                if (this.BusynessSharer.IsBusy(ComponentKind.Option0, ComponentKind.Option3))
                {
                    ((System.Windows.UIElement)this.UpdateMenuItem).IsEnabled = false;
                    ((System.Windows.Controls.HeaderedItemsControl)this.UpdateMenuItem).Header = ResourceStrings.GetString(
                        51268);
                }
                else
                {
                    ((System.Windows.UIElement)this.UpdateMenuItem).IsEnabled = true;
                    ((System.Windows.Controls.HeaderedItemsControl)this.UpdateMenuItem).Header = ResourceStrings.GetString(
                        51295);
                }
            }
            // Delete's visibility is read but never set in this handler. The menu closes only when
            // all four items are collapsed, so an empty menu is never shown.
            if (((System.Windows.UIElement)this.GoToMenuItem).Visibility == System.Windows.Visibility.Collapsed
                && ((System.Windows.UIElement)this.UpdateMenuItem).Visibility == System.Windows.Visibility.Collapsed
                && ((System.Windows.UIElement)this.OrderMenuItem).Visibility == System.Windows.Visibility.Collapsed
                && ((System.Windows.UIElement)this.DeleteMenuItem).Visibility == System.Windows.Visibility.Collapsed)
            {
                menu.IsOpen = false;
            }
        }
        private void GoTo_Click(
            object sender,
            Telerik.Windows.RadRoutedEventArgs e)
        {
            this.ViewModel.Refresh();
        }
        private void Delete_Click(
            object sender,
            Telerik.Windows.RadRoutedEventArgs e)
        {
            // With nothing selected, no dialog appears and nothing is uninstalled.
            if (!System.Linq.Enumerable.Any<object>(((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems))
                return;
            // Only held cells are listed and uninstalled, while the singular or plural wording
            // below counts every selected item.
            string[] cellNames = GetSelectedHeldCellNames();
            string s = "";
            // With more than ten names, the first ten are each followed by a separator and then a
            // trailing string is appended. For example, twelve names list ten plus the trailing
            // text. With ten or fewer, a separator goes only between names, so three names give A,
            // separator, B, separator, C.
            if (cellNames.Length > 10)
            {
                foreach (string cellName in System.Linq.Enumerable.Take<string>(cellNames, 10))
                {
                    s = s + cellName + ResourceStrings.GetString(
                        2283);
                }
                s += ResourceStrings.GetString(
                    51308);
            }
            else
            {
                bool first = true;
                foreach (string cellName in cellNames)
                {
                    if (first)
                        first = false;
                    else
                        s += ResourceStrings.GetString(
                            5823);
                    s += cellName;
                }
            }
            try
            {
                bool single = System.Linq.Enumerable.Count<object>(((Telerik.Windows.Controls.DataControl)this.ChartList).SelectedItems) == 1;
                string msg = single ? (ResourceStrings.GetString(51344))
                    : (ResourceStrings.GetString(51317));
                string text = (single ? (ResourceStrings.GetString(51414) + cellNames[0] + ResourceStrings.GetString(
                    35462)) : (ResourceStrings.GetString(51369) + s));
                if (this.AnySelectedWithoutExpiry())
                    text += ResourceStrings.GetString(
                        51441);
                else
                    text += ResourceStrings.GetString(
                        51685);
                // The default button is No, so anything but an explicit Yes returns without
                // uninstalling.
                System.Windows.MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show(text, msg, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.No);
                if (messageBoxResult != System.Windows.MessageBoxResult.Yes)
                    return;
                this.ViewModel.Uninstall(cellNames);
            }
            catch (System.Exception ex)
            {
                // Failures from the dialog or from Uninstall are logged and swallowed, so the
                // handler never throws into the UI.
                CrashLogger.LogException(
                    ResourceStrings.GetString(
                        31354),
                    ex);
            }
        }
        private void UpdateMenuItem_Click(
            object sender,
            Telerik.Windows.RadRoutedEventArgs e)
        {
            try
            {
                // Materialized once so that the filter and the description see the same names,
                // even though the underlying query is lazy.
                string[] cellNames = System.Linq.Enumerable.ToArray<string>(GetUpdatableCellNames());
                EntryFilter baseFilter = EntryFilter.ByProviderNames(
                    cellNames,
                    ProductGuids.ThirdTypeId);
                EntryFilter filter = baseFilter;
                // When the names include a particular resource string, compared without regard to
                // case, the task filter becomes the intersection of the base filter and a second
                // filter built from the same names with the other type id.
                if (System.Linq.Enumerable.Contains<string>(cellNames, ResourceStrings.GetString(
                    51804), System.StringComparer.InvariantCultureIgnoreCase))
                {
                    EntryFilter extraFilter = EntryFilter.ByProviderNames(
                        cellNames,
                        ProductGuids.FifthTypeId);
                    filter = EntryFilter.Intersection(
                        new[] { baseFilter, extraFilter });
                }
                string description = ResourceStrings.GetString(
                    51821);
                // With more than four names, a fixed suffix replaces the list. For example, five
                // names give only the suffix, and three are joined with the separator.
                if (cellNames.Length > 4)
                    description += ResourceStrings.GetString(
                        51836);
                else
                    description += string.Join(ResourceStrings.GetString(
                        5823), cellNames);
                OBBEBEX.ChartTask task = new OBBEBEX.ChartTask(filter, description);
                // The click recomputes the names, so the task reflects the selection at click
                // time, not at the time the menu opened.
                this.EventHub.Publish(task);
            }
            catch (System.Exception ex)
            {
                CrashLogger.LogException(ResourceStrings.GetString(
                    50679), ex);
            }
        }
        private void OrderMenuItem_Click(
            object sender,
            Telerik.Windows.RadRoutedEventArgs e)
        {
            try
            {
                // GetOrderableCellNames already leaves out included cells and returns nothing when
                // suppressed, so only new cells are marked. An exception partway through leaves
                // the earlier cells included.
                foreach (string cellName in GetOrderableCellNames())
                {
                    this.ChartOrdering.SetIncluded(cellName, true);
                }
            }
            catch (System.Exception ex)
            {
                // Logged under the same resource key as the update failure, then swallowed.
                CrashLogger.LogException(ResourceStrings.GetString(
                    50679), ex);
            }
        }
    }
}
