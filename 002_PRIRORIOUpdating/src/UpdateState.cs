using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    /// <summary>
    /// Coclass interface: shares the IID of IUpdateState, and "new UpdateState()" creates an
    /// UpdateStateClass.
    /// </summary>
    [ComImport]
    [Guid("56BA48A0-CF96-4341-B541-F9D3D56177C1")]
    [CoClass(typeof(UpdateStateClass))]
    public interface UpdateState : IUpdateState, _IUpdateEvents_Event
    {
    }
}
