/*
 * Delegate matching the OnError event member's two BStr-marshalled string parameters.
 */
using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    [ComVisible(false)]
    public delegate void _IApplyDataUpdatesEvents_OnErrorEventHandler([MarshalAs(UnmanagedType.BStr)] string sUserMsg, [MarshalAs(UnmanagedType.BStr)] string sTechnicalMsg);
}
