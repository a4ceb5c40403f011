/*
 * Declares two COM interfaces. A chart task has a name and takes named polygons by overlay id. A
 * charts pane exposes its window handle and handles theme, list rebuild and selection, chart
 * ordering, cancellation, a busy check and task installation.
 */
using System;
using System.Runtime.InteropServices;

namespace OBBEBEX
{
    [ComVisible(true), Guid("0E6954BC-D371-453C-85E4-4E654E8DABCE")]
    public interface IChartTask
    {
        string Name { get; set; }
        void AddPolygon(string polygonName, int overlayId, string polygonXml);
    }

    [ComVisible(true), Guid("B2CC3472-B0F6-4656-86F2-A7688354F123")]
    public interface IChartsPaneCom
    {
        IntPtr HWnd { get; }
        void TearDown();
        void SetTheme(int themeId);
        void CancelAsync();
        bool Busy();
        void RequestRebuildChartsList();
        void SelectChartsOnList(string selected);
        void StartChartInstallation(ChartTask task);
        void ChangeChartOrder(string name, bool include);
    }
}
