using System;
using System.Runtime.InteropServices;

namespace OBBEBEX
{
    /// <summary>
    /// This is the COM entry point through which the host creates every pane. The Guid and member
    /// order must stay fixed.
    /// </summary>
    [Guid("5AF6350A-690C-4FA2-9A4D-0ABCF1F976C7"), ComVisible(true)]
    public interface IObbebexCom
    {
        string GetNextMessage();
        /// <summary>
        /// Pass wmid together with hwndParent, since the host supplies both for message exchange.
        /// </summary>
        void Initialise(IntPtr hwndParent, uint wmid, string installedProductKey, string regKey, 
            string nunoVersion, DateTime buildDate, string sencDirectory, string copyright);
        /// <summary>
        /// Each pane factory takes the parent window, its bounds in pixels and the message id.
        /// </summary>
        IPlanningPaneCom MakePlanningPane(IntPtr hwndParent, int x, int y, int width, int height, uint wmid);
        /// <summary>
        /// Only the OBBEBEX pane also takes a themeId at creation.
        /// </summary>
        IObbebexPaneCom MakeOBBEBEXPane(IntPtr hwndParent, int x, int y, int width, int height, uint wmid, int themeId);
        IOtherInformationPaneCom MakeOtherInformationPane(IntPtr hwndParent, int x, int y, int width, int height, uint wmid);
        IChartsPaneCom MakeChartsPane(IntPtr hwndParent, int x, int y, int width, int height, uint wmid);
        void StartScheduler();
        /// <summary>
        /// Dropped files arrive as one comma-separated string.
        /// </summary>
        void OnDropFiles(string csvFiles);
    }
}
