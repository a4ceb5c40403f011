/*
 * Delegate matching OnProgress, except the handler must assign bCancel as an out parameter.
 */
using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    [ComVisible(false)]
    public delegate void _IApplyDataUpdatesEvents_OnProgressEventHandler(int nProgress, int nOverall, [MarshalAs(UnmanagedType.BStr)] string sDescription, out bool bCancel);
}
