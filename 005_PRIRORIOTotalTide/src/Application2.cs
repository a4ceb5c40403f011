namespace PRIRORIO.TotalTide
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// This is the coclass interface. It shares the IID of IApplication2, and "new Application2()"
    /// creates an Application2Class.
    /// </summary>
    [ComImport()]
    [Guid("86B0E0B6-799E-4195-A0AF-39133CCCE87F")]
    [CoClass(typeof(Application2Class))]
    public interface Application2 : IApplication2, _IApplication2Events_Event
    {
    }
}
