using System.Runtime.InteropServices;

namespace PRIRORIO.ADRS1345
{
    /// <summary>
    /// .NET events of the _IApplicationEvents source interface. The runtime routes each add and
    /// remove to _IApplicationEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_IApplicationEvents), typeof(_IApplicationEvents_EventProvider)), TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(false)]
    public interface _IApplicationEvents_Event
    {
        event _IApplicationEvents_ScrollToPositionEventHandler ScrollToPosition;

        event _IApplicationEvents_ScrollToExtentsEventHandler ScrollToExtents;

        event _IApplicationEvents_OnDataChangedEventHandler OnDataChanged;
    }
}
