using System.Runtime.InteropServices;

namespace PRIRORIO.Updating
{
    /// <summary>
    /// .NET events of the _IApplyDataUpdatesEvents source interface; the runtime routes each add and
    /// remove to _IApplyDataUpdatesEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_IApplyDataUpdatesEvents), typeof(_IApplyDataUpdatesEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _IApplyDataUpdatesEvents_Event
    {
        event _IApplyDataUpdatesEvents_OnProgressEventHandler OnProgress;

        event _IApplyDataUpdatesEvents_OnErrorEventHandler OnError;

        event _IApplyDataUpdatesEvents_OnErrorQueryContinueEventHandler OnErrorQueryContinue;
    }
}
