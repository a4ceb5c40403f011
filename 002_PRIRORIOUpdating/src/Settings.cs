using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    /// <summary>
    /// Coclass interface: shares the IID of ISettings, and "new Settings()" creates a SettingsClass.
    /// </summary>
    [ComImport]
    [Guid("B171BE8C-4C09-44C4-8954-7E42852C90F2")]
    [CoClass(typeof(SettingsClass))]
    public interface Settings : ISettings
    {
    }
}
