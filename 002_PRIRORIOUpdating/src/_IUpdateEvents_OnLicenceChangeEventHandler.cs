/*
 * Parameterless delegate matching the OnLicenceChange event member, hidden from COM.
 */
using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    [ComVisible(false)]
    public delegate void _IUpdateEvents_OnLicenceChangeEventHandler();
}
