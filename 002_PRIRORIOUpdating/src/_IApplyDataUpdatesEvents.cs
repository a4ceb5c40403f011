/*
 * Declares a dispatch-only COM event interface, matched by its GUID, that a COM source calls
 * through the DispIds below.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    [ComImport]
    [Guid("C01DF4EB-B401-46C6-9117-3FC87C114560")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _IApplyDataUpdatesEvents
    {
        /// <summary>
        /// bCancel and, in OnErrorQueryContinue, bContinue are passed by reference, so a value the
        /// handler sets goes back to the caller.
        /// </summary>
        [DispId(1)]
        void OnProgress(int nProgress, int nOverall, [MarshalAs(UnmanagedType.BStr)] string sDescription, ref bool bCancel);

        [DispId(2)]
        void OnError([MarshalAs(UnmanagedType.BStr)] string sUserMsg, [MarshalAs(UnmanagedType.BStr)] string sTechnicalMsg);

        [DispId(3)]
        void OnErrorQueryContinue([In][MarshalAs(UnmanagedType.BStr)] string sUserMsg, [In][MarshalAs(UnmanagedType.BStr)] string sTechnicalMsg, ref bool bContinue);
    }
}
