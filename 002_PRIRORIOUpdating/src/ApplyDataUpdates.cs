using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    /// <summary>
    /// Coclass interface: shares the IID of IApplyDataUpdates, and "new ApplyDataUpdates()" creates
    /// an ApplyDataUpdatesClass.
    /// </summary>
    [ComImport]
    [Guid("CB5D50D0-38BA-4122-A58E-3592DB02EE5B")]
    [CoClass(typeof(ApplyDataUpdatesClass))]
    public interface ApplyDataUpdates : IApplyDataUpdates, _IApplyDataUpdatesEvents_Event
    {
    }
}
