/*
 * Builds the charts page by handing view models and list highlighters to its child views, then
 * switches tabs in response to licence, chart-task, fallback and visibility callbacks. The
 * parameterised constructor first runs the parameterless one, so the named child elements exist
 * before any wiring starts. A private handler object holds the messenger, licence manager and
 * page, so callbacks given to the crash logger and the view model can reach them. The
 * ChartDownloadsViewModel is kept as the page's DataContext, and its sub view models are handed
 * out to the tab views.
 */
namespace Routing{using System;using System.Windows;using System.Windows.Controls;using OBBEBEX;using OBBEBEX.Charts;/// <summary>
/// Page hosting the chart, catalogue and route tabs.
/// </summary>
[System.Runtime.InteropServices.ComVisibleAttribute(false)]
public partial class ChartsPage:Page,System.Windows.Markup.IComponentConnector{
/// <summary>
/// Resources are replaced before InitializeComponent so resource references in the markup resolve
/// against the shared set while it loads.
/// </summary>
internal ChartsPage(){this.Resources=ResourceLoader.SharedResources;
InitializeComponent();}
/// <summary>
/// Instantiate the chart page.
/// </summary>
/// <param name="theMercury">Sends status messages.</param>
/// <param name="theBusyness">Allows tabs to report that they are busy.</param>
/// <param name="theLicenseManager">Provides the licence details.</param>
/// <param name="theEventHub">Dispatches chart events.</param>
/// <param name="theRegistry">Passed on to the view model.</param>
	internal ChartsPage(WindowMessenger theMercury,BusyTracker theBusyness,LicenseManager theLicenseManager,EventDispatcher theEventHub,ClassRegistry theRegistry)
		: this(){ChartPageHandlers handlers;
// Every field of the handler object is filled in before any delegate built from it can be called.
handlers=new ChartPageHandlers();
handlers.messenger=theMercury;
handlers.licenseManager=theLicenseManager;
handlers.page=this;
// The settings view model exists before the crash-report subscription below, because that handler
// calls ApplyError on it. The catalogue view model must also exist before it is passed into
// ChartDownloadsViewModel.
this.SettingsView.ViewModel=new ValidatingViewModel(ErrorReport.Current,handlers.licenseManager,handlers.messenger);this.CatalogueView.ViewModel=new StatusViewModel();
CrashLogger.ReportLogged+=new CrashLogger.ReportHandler(handlers.OnChartQueryRequested);
// Picks the starting tab before the view model exists, using only the licence.
SelectDefaultTab(handlers.licenseManager);
// The setter stores the view model in DataContext, so each later read of ViewModel in this
// constructor returns this instance.
ViewModel=
new ChartDownloadsViewModel(
handlers.messenger,
theBusyness,
handlers.licenseManager,
new UpdateStatus2.DownloadRequestHandler(this.OnChartTaskRequested),
this.CatalogueView.ViewModel,
theEventHub,
theRegistry,
new Action(handlers.OnFallbackRequested),
new Action<bool>(handlers.OnVisibilityChanged));this.TaskView.ViewModel=ViewModel.GetChartsForVM;
this.FilterPanel.ViewModel=ViewModel.InstallFromDiskVM;
this.CatalogueChart.entryPanel.ViewModel=ViewModel.OrderVM;
this.ChartPanel.DataContext=ViewModel.EncCatalogueVM;
this.ChartHost.ViewModel=ViewModel.ChartsListVM;this.ChartHost.ChartOrdering=ViewModel.OrderVM;
this.ChartHost.EventHub=theEventHub;
this.ChartHost.BusynessSharer=theBusyness;
// The selector is created on first use and cached in a static field, so every later page reuses
// the same delegate.
this.ChartHost.Highlighter=new ChartListController(handlers.messenger,
this.ChartHost.RootGrid,this.ChartHost.ChartList,ChartsPage.
CellSelectors.EntryCellSelector??(ChartsPage.CellSelectors.EntryCellSelector=new Func<object,string[]>(ChartsPage.CellSelectors.Instance.InstalledChartCellNames)));this.ChartPanel.ChartOrdering=ViewModel.OrderVM;
ChartListView chartPanel
=this.ChartPanel;
WindowMessenger messenger=handlers.messenger;
Grid grid=this.ChartPanel.rootGrid;
Telerik.Windows.Controls.RadGridView gridView=
this.ChartPanel.chartList;
Func<object,string[]>cellSelector;
// This is the same lazy caching as the ?? form above, written as an explicit null check.
cellSelector=ChartsPage.CellSelectors.EncCellSelector;
if(cellSelector==null){cellSelector=
new Func<object,string[]>(ChartsPage.CellSelectors.Instance.EncCatalogueCellNames);
ChartsPage.CellSelectors.EncCellSelector=cellSelector;}
chartPanel.Highlighter=new ChartListController(messenger,grid,
gridView,cellSelector);
// The catalogue highlighter maps the combo box's selected item to cell names. The event-hub
// registration comes last, after TaskView has its view model, because OnChartTaskRequested uses
// it.
this.CatalogueChart.entryPanel.Highlighter=new ChartListController(handlers.messenger,this.CatalogueChart.rootGrid,this.CatalogueChart.entryPanel.BuysGrid,ChartsPage.
CellSelectors.RelevantCellSelector??(ChartsPage.CellSelectors.RelevantCellSelector=new Func<object,string[]>(ChartsPage.CellSelectors.Instance.RelevantCellNames)));theEventHub.RegisterChartTaskHandler(new Action<ChartTask>(this.OnChartTaskRequested));}
/// <summary>
/// Opens the routes tab when the licence suppresses holdings, otherwise the charts tab. Used at
/// construction and when the catalogues tab is hidden.
/// </summary>
private void SelectDefaultTab(LicenseManager theLicenseManager){if(theLicenseManager.CurrentLicence.SuppressAvcsHoldings)
{this.RoutesTab.IsSelected=true;
return;
}
this.ChartsTab.IsSelected=true;}
/// <summary>
/// Switches to the charts tab before starting, so the task view running the update is the one on
/// screen.
/// </summary>
internal void OnChartTaskRequested(ChartTask edit)
{
ViewModel.Mercury.SendText(ResourceStrings.GetString(37373));
this.ChartsTab.IsSelected=true;this.TaskView.ViewModel.StartChartUpdate(edit);}
/// <summary>
/// Does nothing when DataContext is not a ChartDownloadsViewModel, and logs any exception from
/// StartUpdates instead of letting it propagate.
/// </summary>
internal void RefreshViewModel(){try{ViewModel?.StartUpdates();}catch(Exception error){CrashLogger.
LogException(ResourceStrings.GetString(37402),error);}}
/// <summary>
/// Returns null when DataContext holds any other type. SetBusyMessage selects the chart host cell
/// whose name it is given.
/// </summary>
internal ChartDownloadsViewModel ViewModel{get{return this.DataContext as ChartDownloadsViewModel;}set{this.DataContext=value;}}internal void SetBusyMessage(string name)
{this.ChartHost.SelectCellByName(name);}
/// <summary>
/// Reports false when no ChartDownloadsViewModel is attached.
/// </summary>
internal bool BusyUpdating{get{if(!(this.DataContext is ChartDownloadsViewModel model)){return false;}return model.BusyUpdating;}}

internal void ReloadDetails()
{this.TaskView.ViewModel?.CancelUpdate();}private void OnDrop(object sender,DragEventArgs e){UpdateChecker.OnFileDrop(sender,e);}private void OnDragEnter(object sender,DragEventArgs e){UpdateChecker.OnDragOver(sender,e);}
private class ChartPageHandlers{public ChartsPage page;public WindowMessenger messenger;public LicenseManager licenseManager;internal void OnChartQueryRequested(ErrorReport report,string name){page.SettingsView.ViewModel.ApplyError(report,name);
}

internal void OnFallbackRequested()
{messenger.SendText(ResourceStrings.GetString(37373));
page.RoutesTab.IsSelected=true;}

internal void OnVisibilityChanged(bool visibility)
{
if(visibility)
{messenger.SendText(ResourceStrings.GetString(37373));
page.CataloguesTab.Visibility=Visibility.Visible;
page.CataloguesTab.IsSelected=true;}else{
// Selection moves to another tab before the catalogues tab is collapsed, so a hidden tab is not
// left selected.
page.SelectDefaultTab(licenseManager);
page.CataloguesTab.Visibility=Visibility.Collapsed;}}}
[System.Serializable]
private sealed class CellSelectors{public static Func<object,string[]>EntryCellSelector;
public static Func<object,string[]>EncCellSelector;
public static Func<object,string[]>RelevantCellSelector;

/// <summary>
/// Its instance methods back the cached delegates.
/// </summary>
public static readonly ChartsPage.CellSelectors Instance=new ChartsPage.CellSelectors();

/// <summary>
/// Returns an empty array for null or for rows of another type. For an installed chart entry it
/// returns a one-element array holding its cell name.
/// </summary>
internal string[]InstalledChartCellNames(object rowObj)
{InstalledChartEntry chart=rowObj as InstalledChartEntry;
if(chart==null){
return new string[]{};}
return new string[]{chart.CellName};}

internal string[]EncCatalogueCellNames(object rowObj)
{EncCatalogueEntryVM chart=rowObj as EncCatalogueEntryVM;
if(chart==null){
return new string[]{};}
return new string[]{chart.CellName};}

/// <summary>
/// Returns the option's own RelevantCellNames array, or an empty array when the item is not a
/// ChartLicenceOption.
/// </summary>
internal string[]RelevantCellNames(object comboBoxSelectedItem)
{
ChartLicenceOption vm=comboBoxSelectedItem as ChartLicenceOption;
if(vm==null){
return new string[]{};}
return vm.RelevantCellNames;}

}

}}
