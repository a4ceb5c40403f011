/*
 * Extends IFileImporter with a read-write switch that turns overlay export on or off.
 */
using System.Runtime.InteropServices;

namespace Routing
{
    [ComVisible(false)]
    public interface IOverlayExportOptions : IFileImporter
    {
        bool ExportOverlays { get; set; }

    }
}
