namespace PRIRORIO.Lights
{
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Coclass interface: shares the IID of IApplication, and "new Application()" creates an
    /// ApplicationClass.
    /// </summary>
    [ComImport()]
    [Guid("29C637A1-9B2F-4339-9E49-7916BA5D774A")]
    [CoClass(typeof(ApplicationClass))]
    public interface Application : IApplication, _IApplicationEvents_Event
    {
    }
}
