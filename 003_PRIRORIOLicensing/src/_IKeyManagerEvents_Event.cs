namespace PRIRORIO.Licensing {
    
    
    /// <summary>
    /// The .NET event of the _IKeyManagerEvents source interface. The runtime routes its add and
    /// remove to _IKeyManagerEvents_EventProvider.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(_IKeyManagerEvents), typeof(_IKeyManagerEvents_EventProvider))]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface _IKeyManagerEvents_Event {
        
        event _IKeyManagerEvents_OnLicenceChangeEventHandler OnLicenceChange;
    }
}
