namespace PRIRORIO.Lights
{
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// .NET events of the _IApplicationEvents source interface; the runtime routes each add and
    /// remove to _IApplicationEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_IApplicationEvents), typeof(_IApplicationEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _IApplicationEvents_Event
    {
        
        event _IApplicationEvents_ScrollToPositionEventHandler ScrollToPosition;
        
        event _IApplicationEvents_ScrollToExtentsEventHandler ScrollToExtents;
        
        event _IApplicationEvents_OnDataChangedEventHandler OnDataChanged;
        
        event _IApplicationEvents_OnViewFromChangedEventHandler OnViewFromChanged;
        
        event _IApplicationEvents_OnViewFromClosedEventHandler OnViewFromClosed;
    }
}
