namespace Routing{using System;using System.Windows;using System.Windows.Controls;using OBBEBEX;using OBBEBEX.Charts;/// <summary>
/// Page hosting the chart, catalogue and route tabs.
/// </summary>
[System.Runtime.InteropServices.ComVisibleAttribute(false)]
public class ChartsPage:Page,System.Windows.Markup.IComponentConnector{
internal SupportMessageView SettingsView;
internal ReasonsView CatalogueView;
internal Telerik.Windows.Controls.RadTabItem ChartsTab;
internal RetryView TaskView;
internal Telerik.Windows.Controls.RadTabItem CataloguesTab;
internal ChartCatalogView CatalogueChart;
internal Telerik.Windows.Controls.RadTabItem RoutesTab;
internal ImportView2 FilterPanel;
internal ExportView RouteFilter;
internal ChartListPanel ChartHost;
internal ChartListView ChartPanel;
private bool _contentLoaded;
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
handlers=new ChartPageHandlers();
handlers.session=theMercury;
handlers.context=theLicenseManager;
handlers.page=this;
this.SettingsView.ViewModel=new ValidatingViewModel(ErrorReport.Current,handlers.context,handlers.session);this.CatalogueView.ViewModel=new StatusViewModel();
CrashLogger.ReportLogged+=new CrashLogger.ReportHandler(handlers.OnChartQueryRequested);
SelectDefaultTab(handlers.context);
ViewModel=
new ChartDownloadsViewModel(
handlers.session,
theBusyness,
handlers.context,
new UpdateStatus2.DownloadRequestHandler(this.OnChartTaskRequested),
this.CatalogueView.ViewModel,
theEventHub,
theRegistry,
new Action(handlers.OnFallbackRequested),
new Action<bool>(handlers.OnVisibilityChanged));this.ChartHost.ChartOrdering=ViewModel.OrderVM;
this.ChartHost.EventHub=theEventHub;
this.ChartHost.BusynessSharer=theBusyness;
this.ChartHost.Highlighter=new ChartListController(handlers.session,
this.ChartHost.RootGrid,this.ChartHost.ChartList,ChartsPage.
CellSelectors.EntryCellSelector??(ChartsPage.CellSelectors.EntryCellSelector=new Func<object,string[]>(ChartsPage.CellSelectors.Instance.InstalledChartCellNames)));this.ChartPanel.ChartOrdering=ViewModel.OrderVM;
ChartListView chartPanel
=this.ChartPanel;
WindowMessenger messenger=handlers.session;
Grid grid=this.ChartPanel.rootGrid;
Telerik.Windows.Controls.RadGridView gridView=
this.ChartPanel.chartList;
Func<object,string[]>cellSelector;
cellSelector=ChartsPage.CellSelectors.EncCellSelector;
if(cellSelector==null){cellSelector=
new Func<object,string[]>(ChartsPage.CellSelectors.Instance.EncCatalogueCellNames);
ChartsPage.CellSelectors.EncCellSelector=cellSelector;}
chartPanel.Highlighter=new ChartListController(messenger,grid,
gridView,cellSelector);
this.CatalogueChart.entryPanel.Highlighter=new ChartListController(handlers.session,this.CatalogueChart.rootGrid,this.CatalogueChart.entryPanel.BuysGrid,ChartsPage.
CellSelectors.RelevantCellSelector??(ChartsPage.CellSelectors.RelevantCellSelector=new Func<object,string[]>(ChartsPage.CellSelectors.Instance.RelevantCellNames)));theEventHub.RegisterChartTaskHandler(new Action<ChartTask>(this.OnChartTaskRequested));}
private void SelectDefaultTab(LicenseManager theLicenseManager){if(theLicenseManager.CurrentLicence.SuppressAvcsHoldings)
{this.RoutesTab.IsSelected=true;
return;
}
this.ChartsTab.IsSelected=true;}
internal void OnChartTaskRequested(ChartTask edit)
{
ViewModel.Mercury.SendText(ResourceStrings.GetString(37373));
this.ChartsTab.IsSelected=true;this.TaskView.ViewModel.StartChartUpdate(edit);}
internal void RefreshViewModel(){try{ViewModel?.StartUpdates();}catch(Exception error){CrashLogger.
LogException(ResourceStrings.GetString(37402),error);}}
internal ChartDownloadsViewModel ViewModel{get{return this.DataContext as ChartDownloadsViewModel;}set{this.DataContext=value;}}internal void SetBusyMessage(string name)
{this.ChartHost.SelectCellByName(name);}
internal bool BusyUpdating{get{if(!(this.DataContext is ChartDownloadsViewModel model)){return false;}return model.BusyUpdating;}}

internal void ReloadDetails()
{this.TaskView.ViewModel?.CancelUpdate();}private void OnDrop(object sender,DragEventArgs e){UpdateChecker.OnFileDrop(sender,e);}private void OnDragEnter(object sender,DragEventArgs e){UpdateChecker.OnDragOver(sender,e);}[System.CodeDom.Compiler.
GeneratedCodeAttribute("PresentationBuildTasks","4.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
public void InitializeComponent(){if(_contentLoaded){return;
}_contentLoaded=true;
System.Uri resourceLocater=new System.Uri(ResourceStrings.GetString(37451),System.UriKind.Relative);
Application.LoadComponent(this,resourceLocater);}
private class ChartPageHandlers{public ChartsPage page;public WindowMessenger session;public LicenseManager context;internal void OnChartQueryRequested(ErrorReport o,string name){page.SettingsView.ViewModel.ApplyError(o,name);
}

internal void OnFallbackRequested()
{session.SendText(ResourceStrings.GetString(37373));
page.RoutesTab.IsSelected=true;}

internal void OnVisibilityChanged(bool visibility)
{
if(visibility)
{session.SendText(ResourceStrings.GetString(37373));
page.CataloguesTab.Visibility=Visibility.Visible;
page.CataloguesTab.IsSelected=true;}else{
page.SelectDefaultTab(context);
page.CataloguesTab.Visibility=Visibility.Collapsed;}}}
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks","4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
void System.Windows.Markup.IComponentConnector.Connect(int connectionId,object target){switch(connectionId)
{case 1:((ChartsPage)(target)).Drop+=
new System.Windows.DragEventHandler(this.OnDrop);



((ChartsPage)(target)).DragEnter+=
new System.Windows.DragEventHandler(this.OnDragEnter);



return;case 2:this.SettingsView=((SupportMessageView)(target));
return;case 3:this.CatalogueView=((ReasonsView)(target));
return;case 4:this.ChartsTab=((Telerik.Windows.Controls.RadTabItem)(target));
return;case 5:this.TaskView=((RetryView)(target));
return;case 6:this.CataloguesTab=((Telerik.Windows.Controls.RadTabItem)(target));
return;case 7:this.CatalogueChart=((ChartCatalogView)(target));
return;case 8:this.RoutesTab=((Telerik.Windows.Controls.RadTabItem)(target));
return;case 9:this.FilterPanel=((ImportView2)(target));
return;case 10:this.RouteFilter=((ExportView)(target));
return;case 11:this.ChartHost=((ChartListPanel)(target));
return;case 12:this.ChartPanel=((ChartListView)(target));
return;}

this._contentLoaded=true;}



[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks","4.0.0.0")]
[System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal Delegate CreateEventHandler(Type delegateType,string handler){return System.Delegate.CreateDelegate(delegateType,this,handler);}

[System.Serializable]
private sealed class CellSelectors{public static Func<object,string[]>EntryCellSelector;
public static Func<object,string[]>EncCellSelector;
public static Func<object,string[]>RelevantCellSelector;

public static readonly ChartsPage.CellSelectors Instance=new ChartsPage.CellSelectors();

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

internal string[]RelevantCellNames(object comboBoxSelectedItem)
{
ChartLicenceOption vm=comboBoxSelectedItem as ChartLicenceOption;
if(vm==null){
return new string[]{};}
return vm.RelevantCellNames;}

}

}}
