using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Routing;

namespace OBBEBEX
{
  /// <summary>
  /// COM-visible wrapper that hosts a ChartsPage in a child window of the native host, as the
  /// other panes host their pages.
  /// </summary>
  [Guid("84DD92DB-462E-443B-8DC6-BE73219CFD07")]
  [ClassInterface(ClassInterfaceType.None)]
  public class ChartsPaneCom : IChartsPaneCom
  {
    #region Private fields

    private HwndSource hwndSource;

    private ChartsPage chartsPage;

    private ObbebexCom obbebexCom;

    #endregion Private fields

    #region Internal constructors

    internal ChartsPaneCom(ObbebexCom obbebexCom, IntPtr hwndParent, int x, int y, int width, int height, uint wmid)
    {
      this.obbebexCom = obbebexCom;
      // WS_CHILD | WS_VISIBLE: a visible child of hwndParent.
      hwndSource = new HwndSource(0, 0x50000000, 0, x, y, width, height, typeof(ChartsPage).Assembly.GetName().Name, hwndParent);
      hwndSource.AddHook(HookProc);
      chartsPage = new ChartsPage(obbebexCom.MercuryMessenger, obbebexCom.BusynessSharer, obbebexCom.Knowledge, obbebexCom.EventHub, obbebexCom.ClassRegister);
      hwndSource.RootVisual = chartsPage;
    }

    #endregion Internal constructors

    #region Public properties

    public IntPtr HWnd => hwndSource.Handle;

    #endregion Public properties

    #region Public methods

    public void TearDown()
    {
      hwndSource.Dispose();
      hwndSource = null;
      chartsPage = null;
    }

    public void SetTheme(int themeId)
    {
      ResourceLoader.SetLocale(themeId);
    }

    public void CancelAsync()
    {
      chartsPage.ReloadDetails();
    }

    public bool Busy()
    {
      return chartsPage.BusyUpdating;
    }

    public void RequestRebuildChartsList()
    {
      chartsPage.RefreshViewModel();
    }

    public void SelectChartsOnList(string selected)
    {
      chartsPage.SetBusyMessage(selected);
    }

    public void StartChartInstallation(ChartTask task)
    {
      chartsPage.OnChartTaskRequested(task);
    }

    public void ChangeChartOrder(string name, bool include)
    {
      chartsPage.ViewModel.OrderVM.SetIncluded(name, include);
    }

    #endregion Public methods

    #region Private methods

    private IntPtr HookProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      // WM_GETDLGCODE: claim arrow keys, tab, all keys and characters for the hosted page.
      if (msg == 0x0087)
      {
        handled = true;
        return (IntPtr)(1 | 2 | 4 | 128);
      }
      return IntPtr.Zero;
    }

    #endregion Private methods
  } // end class ChartsPaneCom
} // end namespace OBBEBEX
