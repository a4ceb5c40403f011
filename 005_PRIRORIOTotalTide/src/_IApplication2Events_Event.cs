namespace PRIRORIO.TotalTide
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// These are the .NET events of the _IApplication2Events source interface. The runtime routes
    /// each add and remove to _IApplication2Events_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_IApplication2Events), typeof(_IApplication2Events_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _IApplication2Events_Event
    {
        
        event _IApplication2Events_ScrollToPositionEventHandler ScrollToPosition;
        
        event _IApplication2Events_OnDataChangedEventHandler OnDataChanged;
        
        event _IApplication2Events_ScrollToExtentsEventHandler ScrollToExtents;
    }
}
