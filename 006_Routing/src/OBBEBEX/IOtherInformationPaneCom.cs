/*
 * A COM pane interface with a window handle. It downloads weather for a view bounded by four edges
 * and updates value formats and the displayed time.
 */
using System;
using System.Runtime.InteropServices;

namespace OBBEBEX
{
    [Guid("A85F4427-4594-40E7-981C-DDFC36783837")]
    [ComVisible(true)]
    public interface IOtherInformationPaneCom
    {
        IntPtr HWnd { get; }
        void DownloadWeatherForView(double north, double south, double east, double west);
        void UpdateValueFormats();
        void UpdateGaldaNiaDisplayTime(DateTime dt, bool usingCurrentTime);
        void TearDown();
    }
}
