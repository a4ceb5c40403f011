using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    /// <summary>
    /// Dual interface with the addresses of the update web service. Only the two members this code
    /// reads are declared; the IID and DispIds are new, as the type library is not at hand.
    /// </summary>
    [ComImport]
    [Guid("B171BE8C-4C09-44C4-8954-7E42852C90F2")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
    public interface ISettings
    {
        [DispId(1)]
        string WebServiceURL_GetUpdateInfo { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1)] get; }

        [DispId(2)]
        string WebServiceURL_GetUpdateFile { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(2)] get; }
    }
}
