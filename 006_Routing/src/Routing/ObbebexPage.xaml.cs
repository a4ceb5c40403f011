/*
 * Code-behind for a route planning page that connects its controls to a RoutePlanningViewModel
 * held in DataContext. The constructor builds the view models and hooks up the chart, the notes
 * editor and the error reporting. The other methods pass calls from the host and from UI events to
 * that view model, and some of them select a tab depending on the result. Route files are imported
 * through RouteFileLoader and exported through a save dialog whose chosen filter picks the format
 * name. Notes hold waypoint links written as "link:" plus the URL-encoded waypoint name, which the
 * hyperlink click handler decodes back into a waypoint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.RichTextBoxUI.Menus;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Documents.RichTextBoxCommands;
using OBBEBEX;
using OBBEBEX.Charts;
using ContextMenuEventArgs = Telerik.Windows.Controls.RichTextBoxUI.Menus.ContextMenuEventArgs;

namespace Routing
{
  [ComVisible(false)]
  public partial class PlanningPage
  {
    private PlanningPaneCom obbebexPrirorioCom;

    /// <summary>
    /// Indexed by the save dialog's FilterIndex minus one in Export_OnClick, so the order of these
    /// entries must match the order of the filters in RouteExportFilter.
    /// </summary>
    private readonly List<string> ListFileFormatFileExtensions = new List<string>
    {
      ResourceStrings.GetString(23996),
      ResourceStrings.GetString(24015),
      ResourceStrings.GetString(24022),
      ResourceStrings.GetString(24029),
      ResourceStrings.GetString(24052),
      ResourceStrings.GetString(24091),
      ResourceStrings.GetString(24104),
      ResourceStrings.GetString(24117),
      ResourceStrings.GetString(24142),
      ResourceStrings.GetString(24167),
      ResourceStrings.GetString(24184),
      ResourceStrings.GetString(24201),
      ResourceStrings.GetString(24224),
      ResourceStrings.GetString(24257),
      ResourceStrings.GetString(24264),
      ResourceStrings.GetString(24271),
      ResourceStrings.GetString(24278),
      ResourceStrings.GetString(24285),
      ResourceStrings.GetString(24294),
      ResourceStrings.GetString(24301),
      ResourceStrings.GetString(24334),
      ResourceStrings.GetString(24367),
      ResourceStrings.GetString(24414),
      ResourceStrings.GetString(24431),
      ResourceStrings.GetString(24486),
      ResourceStrings.GetString(24513),
      ResourceStrings.GetString(24522)
    };

    private readonly string RouteExportFilter = ResourceStrings.GetString(24559);

    /// <summary>
    /// InitializeComponent must run before any named control is touched. DataContext is assigned
    /// last, so VM and ViewModel return null until the constructor has finished.
    /// </summary>
    internal PlanningPage(PlanningPaneCom obbebexPrirorioCom, LicenseManager notFiltered, BusyTracker sharesBusyness, WindowMessenger routeSelection, Func<DownloadPlan, Task<bool>> exportVm, EventDispatcher eventHub)
    {
      this.obbebexPrirorioCom = obbebexPrirorioCom;
      Resources = ResourceLoader.Resources;
      InitializeComponent();

      planningPanel.ViewModel = new ValidatingViewModel(ErrorReport.Default, notFiltered, routeSelection);

      chartControl.EventHub = eventHub;
      chartControl.BusynessSharer = sharesBusyness;
      chartControl.ChartOrdering = notFiltered.ChartOrdering;
      // The selector gives a one-element array holding the cell name for an InstalledChartEntry,
      // and null for any other item.
      chartControl.Highlighter = new ChartListController(routeSelection, chartControl.RootGrid, chartControl.ChartList, s => (s as InstalledChartEntry) == null ? null : new []{((InstalledChartEntry) s).CellName});

      // This is a static event, so errors reported anywhere through CrashLogger reach this page's
      // planning panel for as long as the handler stays subscribed.
      CrashLogger.ErrorReported += OnErrorReported;
      notesEditor.Commands.ToggleBoldCommand.ToggleStateChanged += ToggleBoldCommand_ToggleStateChanged;
      notesEditor.Commands.ToggleItalicCommand.ToggleStateChanged += ToggleItalicCommand_ToggleStateChanged;
      // Clearing first and then re-adding leaves the editor with exactly these six application
      // commands.
      notesEditor.RegisteredApplicationCommands.Clear();
      notesEditor.RegisteredApplicationCommands.Add( ApplicationCommands.Cut);
      notesEditor.RegisteredApplicationCommands.Add( ApplicationCommands.Copy );
      notesEditor.RegisteredApplicationCommands.Add( ApplicationCommands.Paste );
      notesEditor.RegisteredApplicationCommands.Add( ApplicationCommands.SelectAll );
      notesEditor.RegisteredApplicationCommands.Add( ApplicationCommands.Undo );
      notesEditor.RegisteredApplicationCommands.Add( ApplicationCommands.Redo );
      notesEditor.GotMouseCapture += RadRichTextBox_GotMouseCapture;
      ((Telerik.Windows.Controls.RichTextBoxUI.ContextMenu) notesEditor.ContextMenu).Showing += ContextMenu_Showing;

      DataContext = new RoutePlanningViewModel(obbebexPrirorioCom, notFiltered, sharesBusyness, (IDataSource) this.obbebexPrirorioCom.Registry.Resolve<DataUpdater>(), exportVm);
      chartLayout.ResetLicensedFilter();
     }

    internal void ReloadPlan()
    {
      VM.RequestAutoRoute();
    }

    internal void ShowMessage(string message)
    {
      VM.LoadVoyageRoutes(message);
    }

    #region Window
    /// <summary>
    /// When the editable editor gets mouse capture without keyboard focus, UI Automation focuses
    /// the host window found by its handle, so that keyboard input can reach the editor.
    /// </summary>
    private void RadRichTextBox_GotMouseCapture(object sender, MouseEventArgs e)
    {
      if ( !notesEditor.IsKeyboardFocusWithin && !notesEditor.IsReadOnly && !notesEditor.IsFocused )
      {
        AutomationElement automationElement = AutomationElement.FromHandle( obbebexPrirorioCom.HWnd );
        if (automationElement != null)
        {
          automationElement.SetFocus();
        }
      }
    }
    /// <summary>
    /// Hides the last entry of the first menu group when it opens the spell-check dialog, and
    /// empties every other group, so only the first group's remaining items are shown.
    /// </summary>
    private void ContextMenu_Showing( object sender, ContextMenuEventArgs e )
    {
      ContextMenuGroupCollection contextMenuGroupCollection = e.ContextMenuGroupCollection;
      if (contextMenuGroupCollection[0].Last().Command is ShowSpellCheckingDialogCommand)
      {
        contextMenuGroupCollection[0].Last().Visibility = Visibility.Collapsed;
      }
      for ( int i = 1; i < e.ContextMenuGroupCollection.Count; i++ )
      {
        contextMenuGroupCollection[ i ].Clear();
      }
    }
    internal void SelectPlanTab()
    {
      if (VM.StartNewAutoRoute())
      {
          planTab.IsSelected = true;
      }
    }
    internal void RunUndoableEdit( string tabName )
    {
      using (new BusyCursor())
      {
        VM.OpenPublication( tabName );
      }
    }
    /// <summary>
    /// Keeps the italic toolbar button in step with the formatting at the editor's caret or
    /// selection.
    /// </summary>
    private void ToggleItalicCommand_ToggleStateChanged(object sender, StylePropertyChangedEventArgs<bool> e)
    {
      ToggleButton item = italicToggle;
      bool? isChecked = e.NewValue;
      item.IsChecked = isChecked;
    }
    /// <summary>
    /// Same as the italic handler, for the bold toggle.
    /// </summary>
    private void ToggleBoldCommand_ToggleStateChanged(object sender, StylePropertyChangedEventArgs<bool> e)
    {
      ToggleButton item = boldToggle;
      bool? isChecked = e.NewValue;
      item.IsChecked = isChecked;
    }
    #endregion
    #region Communication

    /// <summary>
    /// A NewRoute result opens the route tab and a ChangedRoute result opens the summary tab. Any
    /// other result leaves the current tab selected.
    /// </summary>
    internal void SelectTabByOutcome(string path)
    {
      var planningTab = VM.LoadRoute(path);
      if (planningTab== RoutePlanningViewModel.RouteLoadResult.NewRoute)
      {
        routeTab.IsSelected = true;
      }
      else if (planningTab== RoutePlanningViewModel.RouteLoadResult.ChangedRoute)
      {
        summaryTab.IsSelected = true;
      }
    }

    internal void SetWaypointAndReveal(string waypointId)
    {
      if (VM.HasPlan)
      {
        VM.ApplySelectedWaypoints(waypointId);
        BringSelectedWaypointIntoView();
      }
    }

    /// <summary>
    /// Takes the first selected row view model in the waypoint list. ContainerFromItem returns null
    /// when no container has been generated for that item, and in that case nothing is scrolled.
    /// </summary>
    private void BringSelectedWaypointIntoView()
    {
      if (VM.HasPlan)
      {
        var datagridRow = waypointList.ItemsHost.Items.OfType<EtaRowViewModel>()
          .FirstOrDefault(c => c.Selected);
        if (datagridRow != null)
        {
          var row = waypointList.ItemsHost.ItemContainerGenerator.ContainerFromItem(datagridRow) as ContentPresenter;
          if (row != null)
          {
            row.BringIntoView();
          }
        }
      }
    }

    private RoutePlanningViewModel VM => DataContext as RoutePlanningViewModel;

    public void SelectTabAtPoint(double draught, double airDraft)
    {
      if (VM.AddStartPosition(draught, airDraft))
      {
        planTab.IsSelected = true;
      }
    }
    
    public void AddPortAndSelectTab(string waypointId)
    {
      VM.AddPort(waypointId);
      planTab.IsSelected = true;
    }
    /// <summary>
    /// The error names only the extension, for example ".xyz" for "plan.xyz", and an empty string
    /// when the file name has none.
    /// </summary>
    public void ImportFileIfSupported(string fileName, int routeSelectionMode)
    {
      if ( RouteFileLoader.CanLoad( fileName ) )
      {
        ImportRoutes( fileName, routeSelectionMode );
      }
      else
      {
        VM.ErrorMessage = "File format not recognized for file with extension: " + Path.GetExtension( fileName );
      }
    }
    /// <summary>
    /// Unnamed routes get the file name without its extension. When there are several routes, a
    /// suffix is added from a counter that advances for every route, named or not. For "voyage.rtz"
    /// holding three routes where only the second has a name, the others become "voyage-1" and
    /// "voyage-3". A single route becomes "voyage".
    /// </summary>
    public void ImportRoutes( string fileName, int createMode)
    {
      
      try
      {
        var importRoute = RouteFileLoader.LoadRoutes( fileName );
        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension( fileName );
        var number = 1;
        foreach ( var route in importRoute )
        {
          if (string.IsNullOrWhiteSpace(route.Name))
          {
            route.Name = importRoute.Count > 1 ? $"{fileNameWithoutExtension}-{number}" : fileNameWithoutExtension;
          }
          VM.PublishRoute( route );
          number++;
        }
      }
      catch ( Exception e )
      {
        VM.ErrorMessage = $"Failed to import route: {e.Message}. See detailed log.";
        CrashLogger.WriteToFile( ErrorReport.FromException( "Import route failed", e ) );
      }
    }



    #endregion
 

    #region Service

    public void ExportRouteFromName(string path, string routeXml, string formatName)
    {
      // The XML is parsed before the busy cursor is shown, and parse exceptions are not caught
      // here but reach the caller.
      var route = RouteXmlReader.ParseRoute( routeXml );
      using (new BusyCursor())
      {
        VM.ExportRoute( path, route, formatName );
      }
    }
    public void RenameRoute(string path)
    {
      if (VM.HasPlan)
      {
        VM.LoadRouteData(path);
      }
    }
    #endregion
    private void ReportButton_OnClick(object sender, RoutedEventArgs e)
    {
      if (VM.HasPlan)
      {
        VM.ExportRouteReport();
      }
    }
    /// <summary>
    /// The distance, speed and depth units are read again from ModeProvider, then the draft and
    /// trim view model is refreshed so it shows values in the new units.
    /// </summary>
    internal void ApplyUnitSettings()
    {
      if (VM.HasPlan)
      {
        VM.SelectedDistanceUnit = ModeProvider.GetMode();
        VM.SelectedSpeedUnit = ModeProvider.GetStyle();
        VM.SelectedDepthUnit = ModeProvider.GetDefaultMode();
        VM.PlannedDraftAndTrimVM.Refresh();
      }
    }
    private void Export_OnClick( object sender, RoutedEventArgs e )
    {
      var dlg = new System.Windows.Forms.SaveFileDialog
      {
        Filter = RouteExportFilter
      };
      var routeName = VM.RouteName;
      // Each character that is not allowed in a file name is replaced with '-', so a route named
      // "A/B:C" is offered as "A-B-C".
      var invalidFileNameChars = Path.GetInvalidFileNameChars();
      var replace1 = routeName;
      Func<string, char, string> func = (pathchar, replace) => pathchar.Replace(replace, '-');
      routeName = invalidFileNameChars.Aggregate(replace1, func);
      dlg.FileName = routeName;
      var result = dlg.ShowDialog();
      // FilterIndex counts from 1, which is why one is subtracted before indexing the format list.
      if (dlg.FileName != "" && result == System.Windows.Forms.DialogResult.OK)
      {
        var formatname = ListFileFormatFileExtensions[dlg.FilterIndex - 1];
        using (new BusyCursor())
        {
          VM.ExportRoute(dlg.FileName, VM.CurrentRoute, formatname);
        }
      }
    }

    private void InsertWaypoint_Click(object sender, RoutedEventArgs e)
    {
      // The name is URL-encoded so that spaces and symbols survive inside the link.
      // Hyperlink_OnClick reverses this encoding.
      notesEditor.InsertHyperlink(new HyperlinkInfo { NavigateUri = "link:" + HttpUtility.UrlEncode(VM.SelectedWaypoint.Name) }, VM.SelectedWaypoint.Name);
    }

    private void Hyperlink_OnClick(object sender, HyperlinkClickedEventArgs e)
    {
      // Only links with this prefix are handled. Any other URL is left unhandled for the editor's
      // default behaviour.
      if (e.URL.StartsWith("link:"))
      {
        // Substring(5) removes the five characters of "link:". The comparison is exact and
        // case-sensitive, and with duplicate names the first waypoint wins. A link whose waypoint
        // no longer exists is still marked handled.
        var name = HttpUtility.UrlDecode(e.URL.Substring(5));
        var existingWaypoint = VM.Waypoints.FirstOrDefault(w => w.Name.Equals(name));
        if (existingWaypoint != null)
        {
          VM.SendVoyageSwitch(existingWaypoint.Id);
        }
        e.Handled = true;
      }
    }
    private void RefreshTemplate_OnClick(object sender, RoutedEventArgs e)
    {
      ViewModel.RefreshRouteTemplate();
    }
    /// <summary>
    /// Reads the same DataContext as VM.
    /// </summary>
    private RoutePlanningViewModel ViewModel { get { return DataContext as RoutePlanningViewModel; } }

    private void RadComboBox_KeyDown(object sender, KeyEventArgs e)
    {
      // Enter adds a port only while the plan tab is selected, and only when the command's
      // CanExecute allows it.
      if (!planTab.IsSelected) return;
      if (e.Key == Key.Return)
      {
        if (ViewModel.AddPortFromComboCommand.CanExecute(null))
        {
          ViewModel.AddPortFromComboCommand.Execute(null);    
        }
      }
    }

    private void SelectedWaypointToOptimizeFromChanged(object sender, SelectionChangedEventArgs e)
    {
      // A change with no removed items, such as the first selection, is ignored, and so is a
      // cleared selection. Only a switch from an earlier waypoint sends a voyage switch.
      if (e.RemovedItems.Count==0 || ViewModel.SelectedWaypointToOptimizeFrom == null) return;
      ViewModel.SendVoyageSwitch(ViewModel.SelectedWaypointToOptimizeFrom.Id);
    }

    private void OnErrorReported(ErrorReport report, string message)
    {
      planningPanel.ViewModel.ApplyError(report, message);
    }
  }
}
