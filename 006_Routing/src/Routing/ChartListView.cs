/*
 * Shows catalogue entries in a grid. Hovering over a cell is passed to Highlighter.
 * Double-clicking a row, or choosing Go To, publishes an extent report through the
 * CatalogueReconciliationViewModel in DataContext. The context menu first adjusts the selection to
 * the clicked row. It then shows the Order item only when some selected entries are eligible, and
 * clicking that item marks them included in ChartOrdering. Highlighter and ChartOrdering are
 * assigned from outside after construction.
 */
#nullable enable
namespace Routing;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

public partial class ChartListView : System.Windows.Controls.UserControl
{
    public ChartListView()
    {
        // Resources are set before InitializeComponent so that resource references in the XAML can
        // resolve while it loads.
        this.Resources = ResourceLoader.SharedResources;
        InitializeComponent();

        GeneralExtensions.SetPanningMode(chartList, System.Windows.Controls.PanningMode.Both);
    }

    internal ChartListController? Highlighter { get; set; }
    internal IOrderedNode? ChartOrdering { get; set; }

    // Row highlight methods
    private void GridViewCell_MouseEnter(object sender, MouseEventArgs e)
    {
        if(Highlighter == null) return;
        Highlighter.HandleChartClick(sender, e);
    }

    private void GridViewCell_MouseLeave(object sender, MouseEventArgs e)
    {
        Highlighter?.HandleChartClickToggle(sender, e);
    }

    // Double click row opens GoTo view
    CatalogueReconciliationViewModel? ViewModel => DataContext as CatalogueReconciliationViewModel;

    private void ChartList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        var theRow = MouseEventCell(e);
        if (theRow is null) return;

        var enc = theRow.DataContext as OBBEBEX.Charts.EncCatalogueEntryVM;
        if( enc is null ) return;

        // DataContext must be a CatalogueReconciliationViewModel here. A double-click publishes
        // only the clicked row's cell.
        ViewModel!.PublishExtentReport(new[] { enc.CellName });
    }

    private GridViewCell? MouseEventCell(RoutedEventArgs e)
    {
        var fe = e.OriginalSource as FrameworkElement;
        // Walks up from the element actually hit to its containing cell, and gives null when the
        // click was outside any cell.
        return fe?.ParentOfType<GridViewCell>();
    }

    /// <summary>
    /// Every selected item is assumed to be an EncCatalogueEntryVM, or the cast throws.
    /// </summary>
    private string[] SelectedEncLibNames() => chartList.SelectedItems.Select(item => ((OBBEBEX.Charts.EncCatalogueEntryVM)item).CellName).ToArray();

    /// <summary>
    /// An entry is eligible when it has no expiry or is flagged expiring, and is not yet included
    /// in ChartOrdering. An entry with an expiry and IsExpiring false is skipped.
    /// </summary>
    private string[] ApplicableInSelected() => chartList.SelectedItems
        .Select(item => item as OBBEBEX.Charts.EncCatalogueEntryVM)
        .Where(evm => !evm!.Expiry.HasValue || evm.IsExpiring)
        .Select(evm => evm!.CellName)
        .Where(chartname => !ChartOrdering!.IsIncluded(chartname))
        .ToArray();

    private void GotoMenuItem_Click(object sender, RadRoutedEventArgs e)
    {
        if (chartList.SelectedItems.Any())
            ViewModel!.PublishExtentReport(SelectedEncLibNames());
    }

    private void GridContextMenu_Opened(object sender, RoutedEventArgs e)
    {
        var gridMenu = (RadContextMenu)sender;
        // A right-click that is not on a row closes the menu without changing the selection.
        var menuItem = gridMenu.GetClickedElement<GridViewRow>();
        if (menuItem is null)
        {
            gridMenu.IsOpen = false;
            return;
        }

        // Right-clicking an unselected row replaces the selection with it. Right-clicking a
        // selected row keeps the multi-selection. With nothing selected, the row is added.
        if (chartList.SelectedItems.Any())
        {
            if (!menuItem.IsSelected)
                chartList.SelectedItem = menuItem.Item;
        }
        else
            chartList.SelectedItems.Add(menuItem.Item);

        // Evaluated after the selection change above, so the Order item reflects the rows the menu
        // will act on.
        orderMenuItem.Visibility = ApplicableInSelected().Any() ? Visibility.Visible : Visibility.Collapsed;
        gridMenu.IsOpen = true;
    }

    private void OrderMenuItem_Click(object sender, RadRoutedEventArgs e)
    {
        try
        {
            // A failure is logged, not rethrown, and charts included before it stay included.
            foreach(var chartName in ApplicableInSelected())
            {
                ChartOrdering!.SetIncluded(chartName, true);
            }

        }
        catch (Exception ex)
        {
            CrashLogger.LogException(@"Command Error: User attempted to order a selected chart.", ex);
        }
    }
}
