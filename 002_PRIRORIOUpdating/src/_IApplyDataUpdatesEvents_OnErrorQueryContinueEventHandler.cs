/*
 * Delegate matching OnErrorQueryContinue, except the handler must assign bContinue as an out
 * parameter.
 */
using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    [ComVisible(false)]
    public delegate void _IApplyDataUpdatesEvents_OnErrorQueryContinueEventHandler([In][MarshalAs(UnmanagedType.BStr)] string sUserMsg, [In][MarshalAs(UnmanagedType.BStr)] string sTechnicalMsg, out bool bContinue);
}
