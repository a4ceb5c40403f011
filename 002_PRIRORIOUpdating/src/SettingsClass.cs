using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    /// <summary>
    /// COM coclass wrapper for the updater's settings. The CLSID is new, as the type library is not
    /// at hand, so creating it finds no registered class and fails as "class not registered".
    /// </summary>
    [ComImport]
    [Guid("4234DA64-D09F-4D02-A660-BB444EF90728")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    public class SettingsClass : ISettings, Settings
    {
        [DispId(1)]
        public virtual extern string WebServiceURL_GetUpdateInfo { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1)] get; }

        [DispId(2)]
        public virtual extern string WebServiceURL_GetUpdateFile { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(2)] get; }
    }
}
