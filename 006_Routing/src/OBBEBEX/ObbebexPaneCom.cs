/*
 * Hosts a WPF page as a child of a native window handle supplied by a COM caller. The constructor
 * chooses a resource region from the first true distributor-key check on the host's Knowledge
 * object, applies the theme locale, creates a child HwndSource at the given rectangle and makes a
 * Routing.MainPage2 its root visual. A window hook answers WM_GETDLGCODE so the native dialog
 * passes keyboard input through to the WPF content. The caller is expected to call Initialise
 * after construction to bind the page's sub-views. TearDown releases the window and view, so the
 * view-based methods are meant for use between construction and TearDown.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;

namespace OBBEBEX
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("65D82E03-E22A-4E4B-82DC-94A1A77EF09D")]
    public class ObbebexPaneCom : IObbebexPaneCom
    {
        /// <summary>
        /// Owns the child window; created in the constructor and disposed and cleared in TearDown.
        /// </summary>
        HwndSource _source;
        Routing.MainPage2 _view;
        internal ObbebexCom ComHost;

        /// <summary>
        /// Win32 WM_GETDLGCODE result flags, combined in WndProc.
        /// </summary>
        internal const int DLGC_WANTALLKEYS = 4;
        internal const int DLGC_WANTARROWS = 1;
        internal const int DLGC_WANTCHARS = 128;
        internal const int DLGC_WANTTAB = 2;

        /// <summary>
        /// x, y, w and h place the child window in the parent's client area.
        /// </summary>
        internal ObbebexPaneCom(ObbebexCom obbebexCom, IntPtr parenthWnd,
            int x, int y, int w, int h, uint sGroupFlags, int themeId)
        {
            // The checks run in order and the first true one picks the region, so if both the
            // second and third key checks were true, Day1 would be set. With none true the region
            // falls back to Day0.
            if (obbebexCom.Knowledge.IsSecondDistributorKey()) { Routing.ResourceLoader.SetRegion(Routing.Weekday.Day1); }
            else if (obbebexCom.Knowledge.IsThirdDistributorKey()) { Routing.ResourceLoader.SetRegion(Routing.Weekday.Day2); }
            else if (obbebexCom.Knowledge.IsFourthDistributorKey()) { Routing.ResourceLoader.SetRegion(Routing.Weekday.Day3); }
            else if (obbebexCom.Knowledge.IsFifthDistributorKey()) { Routing.ResourceLoader.SetRegion(Routing.Weekday.Day4); }
            else if (obbebexCom.Knowledge.IsSixthDistributorKey()) { Routing.ResourceLoader.SetRegion(Routing.Weekday.Day5); }
            else if (obbebexCom.Knowledge.IsSeventhDistributorKey()) { Routing.ResourceLoader.SetRegion(Routing.Weekday.Day6); }
            else if (obbebexCom.Knowledge.IsEighthDistributorKey()) { Routing.ResourceLoader.SetRegion(Routing.Weekday.Day7); }
            else if (obbebexCom.Knowledge.IsNinthDistributorKey()) { Routing.ResourceLoader.SetRegion(Routing.Weekday.Day8); }
            else if (obbebexCom.Knowledge.IsTenthDistributorKey()) { Routing.ResourceLoader.SetRegion(Routing.Weekday.Day9); }
            else { Routing.ResourceLoader.SetRegion(Routing.Weekday.Day0); }
            // Region and locale are set before the page is created; the page copies
            // ResourceLoader.Resources in its constructor.
            Routing.ResourceLoader.SetLocale(themeId);

            // Must be assigned before the page is built, because MainPage2's constructor reads
            // MercuryMessenger, which goes through ComHost.
            this.ComHost = obbebexCom;
            // Class style 0 and extended style 0; WS_CHILD | WS_VISIBLE makes a visible child of
            // parenthWnd.
            this._source = new HwndSource(0, WS_CHILD | WS_VISIBLE, 0, x, y, w, h,
                "PaneSharp1", parenthWnd);

            // The hook is in place before any content is attached, so dialog-code queries are
            // answered from the start.
            _source.AddHook(WndProc);
            _view = new Routing.MainPage2(this, ComHost.Knowledge, ComHost.BusynessSharer);

            _source.RootVisual = _view;
        }

        internal Routing.WindowMessenger MercuryMessenger
        {
            get
            {
                return this.ComHost.MercuryMessenger;
            }
        }

        public IntPtr HWnd
        {
            get
            {
                return this._source.Handle;
            }
        }

        internal Routing.EventDispatcher EventHub
        {
            get
            {
                return this.ComHost.EventHub;
            }
        }

        const int WM_GETDLGCODE = 0x0087;

        const int WS_CHILD = 0x40000000;
        const int WS_VISIBLE = 0x10000000;

        /// <summary>
        /// Every message other than WM_GETDLGCODE returns zero with handled left false, so
        /// HwndSource's normal processing continues.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETDLGCODE)
            {
                handled = true;
                // The combined value is 1 | 2 | 4 | 128 = 135.
                return new IntPtr(DLGC_WANTARROWS | DLGC_WANTTAB | DLGC_WANTALLKEYS | DLGC_WANTCHARS);
            }
            return IntPtr.Zero;
        }

        public void Initialise()
        {
            // After TearDown _view is null, and the null-conditional call makes this do nothing.
            _view?.BindViews();
        }

        public void TearDown()
        {
            // The host is notified first, while the window still exists; then the window is
            // disposed and both references are dropped.
            ComHost.RefreshRegisteredPane();

            _source.Dispose();
            _source = null;
            _view = null;
        }

        public void UpdateValueFormats()
        {
            // Needs the view, so it is only valid before TearDown.
            _view.UpdateUnits();
        }

        public void SetTheme(int themeId)
        {
            // Only the locale changes here; the region chosen in the constructor stays as it was.
            Routing.ResourceLoader.SetLocale(themeId);
        }

        /// <summary>
        /// Public in C# but hidden from COM clients.
        /// </summary>
        [ComVisible(false)]
        public void SendMessengerRequest()
        {
            // Any exception from queuing is logged and not passed back to the caller.
            try
            {
                MercuryMessenger.QueueAndNotify(new Routing.XmlMessage(OBBEBEX.Constants.IntegrationTabName));
            }
            catch (System.Exception ex)
            {
                Routing.CrashLogger.LogCritical("ObbebexPaneCom::SetPClipboardListener", ex);
            }
        }
    }
}
