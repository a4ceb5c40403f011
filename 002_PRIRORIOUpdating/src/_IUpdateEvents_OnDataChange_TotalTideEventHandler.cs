/*
 * Parameterless delegate matching the OnDataChange_TotalTide event member, hidden from COM.
 */
using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    [ComVisible(false)]
    public delegate void _IUpdateEvents_OnDataChange_TotalTideEventHandler();
}
