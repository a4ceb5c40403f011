/*
 * The COM interface of the planning pane. Routes, voyages and route features arrive as strings,
 * and a route can be generated between named ports or imported and exported by file name.
 * Selection takes ids as one string, and a publication opens by catalogue number.
 */
using System;
using System.Runtime.InteropServices;

namespace OBBEBEX
{
    [Guid("6F7A6F47-B508-4E31-BCE1-4D17922CD551")]
    [ComVisible(true)]
    public interface IPlanningPaneCom
    {
        IntPtr HWnd { get; }
        void SetRoute(string nunoxml);
        void SetVoyage(string voyagexml);
        void SetRouteFeatures(string nunoxml);
        void SetRouteStartLatLon(double latGeodetic, double longitude);
        void AddAutoRoutePort(string portName);
        void GenerateAutoRoute(string fromPortName, string toPortName);
        void SetNewAutoRoute();
        void SetSelection(string selectionIdsCsv);
        void TearDown();
        void UpdateValueFormats();
        void ImportRoute(string filename, int folderId);
        void ExportRoute(string filename, string nunoxml, string fileType);
        void OpenPublication(string catalogueNumber);
    }
}
