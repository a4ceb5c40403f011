/*
 * Hosts a WPF page as a visible child window inside a native parent window, behind a COM-visible
 * class. The constructor creates the child window at the given position and size, hooks its
 * message stream, then builds the page from the owner's shared services and makes it the window's
 * content. Later calls forward weather downloads and display-time changes to that page. TearDown
 * nulls both the window and the page, so the other members depend on being called before it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Routing;

namespace OBBEBEX
{
  /// <summary>
  /// Summary description for OtherInformationPaneCom.
  /// </summary>
  [System.Runtime.InteropServices.Guid("1413EA07-DE99-46EC-9C34-1A927B136941")]
  [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
  public class OtherInformationPaneCom : IOtherInformationPaneCom
  {
    #region Fields

    private System.Windows.Interop.HwndSource _hwndSource;

    private Routing.MainPage _page;

    internal ObbebexCom obbebexCom;

    /// <summary>
    /// Nested constants
    /// </summary>

    internal const int DLGC_WANTALLKEYS = 4;
    internal const int DLGC_WANTARROWS = 1;
    internal const int DLGC_WANTCHARS = 128;
    internal const int DLGC_WANTTAB = 2;

    #endregion // Fields

    #region Constructors

    internal OtherInformationPaneCom
      (
      ObbebexCom ownerObbebexCom,
      IntPtr hwnd,
      int x,
      int y,
      int width,
      int height,
      uint themeColor
      )
    {
      obbebexCom = ownerObbebexCom;

      // Passing hwnd as the parent makes this a child of the host window; the window name is the
      // WPF resource assembly's name.
      _hwndSource = new System.Windows.Interop.HwndSource(0, 0x50000000 /* WS_CHILD | WS_VISIBLE */, 0, x, y, width, height, System.Windows.Application.ResourceAssembly.GetName().Name, hwnd);
      // The hook is added before the page exists, so keyboard negotiation with the host works from
      // the first message.
      _hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(MYHOOKPROC));

      // The cast throws InvalidCastException if the registered DataUpdater singleton does not
      // implement IDataSource.
      _page = new Routing.MainPage(Mercury, obbebexCom.BusynessSharer, obbebexCom.Knowledge, (Routing.IDataSource) obbebexCom.ClassRegister.Singleton<DataUpdater>());
      _hwndSource.RootVisual = _page;
    }

    internal Routing.WindowMessenger Mercury
    {
      get { return obbebexCom.MercuryMessenger; }
    }

    #endregion //Constructors

    #region IOtherInformationPaneCom Members

    /// <summary>
    /// return our window's handle
    /// </summary>
    public IntPtr HWnd
    {
      get
      {
        return _hwndSource.Handle;
      }
    }

    /// <summary>
    /// Destroy the InfoPane window immediately
    /// </summary>
    public void TearDown()
    {
      _hwndSource.Dispose();
      _hwndSource = null;
      _page = null;
    }

    #endregion

    #region Not part of any interface

    // Hook procedure
    private IntPtr MYHOOKPROC(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      // Answering 1|2|4|128 = 135 tells the host's dialog manager to leave arrows, Tab and typed
      // characters to this window instead of using them for navigation.
      if (msg == 0x0087) // WM_GETDLGCODE
      {
        handled = true;
        return new IntPtr(DLGC_WANTARROWS | DLGC_WANTTAB | DLGC_WANTALLKEYS | DLGC_WANTCHARS);
      }
      // Handled stays false here, so HwndSource runs default processing for every other message.
      return System.IntPtr.Zero;
    }

    /// <summary>
    /// Async void lets a COM caller start the download without waiting; the bool result is dropped,
    /// and the caller cannot observe exceptions.
    /// </summary>
    public async void DownloadWeatherForView(double north, double south, double east, double west)
    {
      await _page.FetchWeatherAsync(new Routing.DownloadPlan(new Routing.GeoBox(north, south, east, west, Routing.Severity2.None), "Weather"));
    }

    internal async Task<bool> DownloadWeather(Routing.DownloadPlan request)
    {
      return await _page.FetchWeatherAsync(request);
    }

    #endregion // Not part of any interface

    #region IOtherInformationPaneCom Members

    public void UpdateValueFormats()
    {
    }

    public void UpdateGaldaNiaDisplayTime(DateTime displayTime, bool usingCurrentTime)
    {
      _page.QueueTimeUpdate(displayTime, usingCurrentTime);
    }

    #endregion
  }
}
