/*
 * Hosts the WPF PlanningPage inside a native child window under the host's window handle, and
 * exposes page operations to COM callers. The constructor builds the HwndSource, hooks its
 * messages, then creates the page from the parent ObbebexCom's licence manager, busy tracker,
 * messenger and event hub, so that object must be initialised first. Most public methods forward
 * straight to the page, and none of them may be used after TearDown drops it.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Routing;

namespace OBBEBEX
{
  [Guid("EBBA3166-C600-47FE-9CC0-D3F4F18DF902")]
  [ClassInterface(ClassInterfaceType.None)]
  public class PlanningPaneCom : IPlanningPaneCom, IAutoRoutingCom
  {
    #region Private fields

    /// <summary>
    /// The four DLGC_ values are bit flags that HookProc combines into one reply.
    /// </summary>
    internal const int DLGC_WANTALLKEYS = 4;

    private HwndSource hwndSource;

    private PlanningPage planningPage;

    internal const int DLGC_WANTARROWS = 1;

    private ObbebexCom obbebexCom;

    internal const int DLGC_WANTCHARS = 128;

    internal const int DLGC_WANTTAB = 2;

    #endregion Private fields

    #region Internal constructors

    /// <summary>
    /// saveValidation arrives as ObbebexCom.HandleRequestAsync. Any failure while building the
    /// window or the page is written to the crash log and rethrown to the caller.
    /// </summary>
    internal PlanningPaneCom(ObbebexCom obbebexCom, IntPtr hwndParent, int x, int y, int width, int height, uint wmid, Func<DownloadPlan, Task<bool>> saveValidation)
    {
      try
      {
        this.obbebexCom = obbebexCom;
        hwndSource = new HwndSource(0, 1342177280, 0, x, y, width, height, ResourceStrings.GetString(2067), hwndParent);
        hwndSource.AddHook(HookProc);
        planningPage = new PlanningPage(this, this.obbebexCom.Knowledge, this.obbebexCom.BusynessSharer, this.obbebexCom.MercuryMessenger, saveValidation, Events);
        hwndSource.RootVisual = planningPage;
      }
      catch (Exception e)
      {
        CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(2072), e));
        throw e;
      }
    }

    #endregion Internal constructors

    #region Internal properties

    /// <summary>
    /// These read through obbebexCom on each access, so they return whatever services it holds at
    /// that moment.
    /// </summary>
    internal WindowMessenger Messenger => obbebexCom.MercuryMessenger;

    internal EventDispatcher Events => obbebexCom.EventHub;

    internal ClassRegistry Registry => obbebexCom.ClassRegister;

    #endregion Internal properties

    #region Public properties

    public IntPtr HWnd => hwndSource.Handle;

    #endregion Public properties

    #region Public methods

    /// <summary>
    /// Disposing the HwndSource destroys the child window, and the page reference is dropped as
    /// well, so no other member may be called afterwards.
    /// </summary>
    public void TearDown()
    {
      hwndSource.Dispose();
      hwndSource = null;
      planningPage = null;
    }

    #endregion Public methods

    #region Private methods

    /// <summary>
    /// For message 135 the hook marks the message handled and returns 1|2|4|128, the OR of the
    /// DLGC_ flags. Any other message returns zero and leaves handled false, so WPF processes it as
    /// usual.
    /// </summary>
    private IntPtr HookProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      if (msg == 135)
      {
        handled = true;
        return (IntPtr)(DLGC_WANTARROWS | DLGC_WANTTAB | DLGC_WANTALLKEYS | DLGC_WANTCHARS);
      }
      return (IntPtr)0;
    }

    #endregion Private methods

    #region Public   methods

    public void SetRoute(string xml)
    {
      planningPage.SelectTabByOutcome(xml);
    }

    public void SetVoyage(string voyagexml)
    {
      planningPage.ShowMessage(voyagexml);
    }

    public void SetRouteFeatures(string xml)
    {
      planningPage.RenameRoute(xml);
    }

    public void SetRouteStartLatLon(double latGeodetic, double longitude)
    {
      planningPage.SelectTabAtPoint(latGeodetic, longitude);
    }

    public void AddAutoRoutePort(string portName)
    {
      planningPage.AddPortAndSelectTab(portName);
    }

    public void GenerateAutoRoute(string fromPortName, string toPortName)
    {
      // Order matters: the plan tab is selected first, the start port is added before the
      // destination, and only then is the plan reloaded.
      planningPage.SelectPlanTab();
      planningPage.AddPortAndSelectTab(fromPortName);
      planningPage.AddPortAndSelectTab(toPortName);
      planningPage.ReloadPlan();
    }

    public void SetNewAutoRoute()
    {
      planningPage.SelectPlanTab();
    }

    public void SetSelection(string selection)
    {
      planningPage.SetWaypointAndReveal(selection);
    }

    public void UpdateValueFormats()
    {
      planningPage.ApplyUnitSettings();
    }

    public void ImportRoute(string filename, int folderId)
    {
      planningPage.ImportFileIfSupported(filename, folderId);
    }

    public void ExportRoute(string filename, string xml, string fileType)
    {
      planningPage.ExportRouteFromName(filename, xml, fileType);
    }

    public void OpenPublication(string catalogueNumber)
    {
      planningPage.RunUndoableEdit(catalogueNumber);
    }

    /// <summary>
    /// The ports that auto-routing knows, as the pane's port list has them: quoted names in one
    /// delimited line, in the form OnDropFiles reads, so the host can pass a name back to
    /// AddAutoRoutePort or GenerateAutoRoute.
    /// </summary>
    public string GetPorts()
    {
      // The cast throws if the page's DataContext is not a RoutePlanningViewModel.
      RoutePlanningViewModel viewModel = (RoutePlanningViewModel)planningPage.DataContext;
      // Each name is wrapped in quotes with inner quotes doubled: ports named Alpha and Bay "X"
      // give "Alpha" and "Bay ""X""", joined by the resource delimiter.
      return string.Join(ResourceStrings.GetString(2283), viewModel.RoutingManager.DistanceTables.Select(port => "\"" + port.Name.Replace("\"", "\"\"") + "\""));
    }

    #endregion Public   methods
  } // end class PlanningPaneCom
} // end namespace OBBEBEX
