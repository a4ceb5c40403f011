using System.Runtime.InteropServices;

namespace PRIRORIO.ADRS1345
{
    /// <summary>
    /// Coclass interface. It shares the IID of IApplication, and "new Application()" creates an
    /// ApplicationClass.
    /// </summary>
    [ComImport, Guid("5757590F-AA9A-48E2-A4C2-0F50DF6F6E75"), CoClass(typeof(ApplicationClass))]
    public interface Application : IApplication, _IApplicationEvents_Event
    {
    }
}
