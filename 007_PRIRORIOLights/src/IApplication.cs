#pragma warning disable 1591

namespace PRIRORIO.Lights
{
    using System;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// ComImport with this GUID means the runtime supplies no implementation; calls are forwarded
    /// to the registered COM object, so the GUID must match the component's interface exactly.
    /// </summary>
    [ComImport()]
    [Guid("29C637A1-9B2F-4339-9E49-7916BA5D774A")]
    [TypeLibType((System.Int16)((TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)))]
    public interface IApplication
    {
        
        /// <summary>
        /// The DispId values are what late-bound callers use, so they must stay equal to the
        /// component's dispatch IDs even where the numbering skips values.
        /// </summary>
        [DispId(1)]
        void ShowProperties([In(), MarshalAs(UnmanagedType.BStr)] string address, [In()] int hWnd);
        
        /// <summary>
        /// String results are marshalled as BSTRs, so the component allocates them and the interop
        /// layer converts each one into a managed string.
        /// </summary>
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LightsByName([In(), MarshalAs(UnmanagedType.BStr)] string sSearch, [In()] bool respect_filter, [In()] bool bSearchFieldCountryArea, [In()] bool bSearchFieldNumber, [In()] bool bSearchFieldLocation, [In()] bool bSearchForeignLightNumber);
        
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LightsInExtent([In()] double dNorth, [In()] double dSouth, [In()] double dEast, double dWest, [In()] bool respect_filter);
        
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LightsDetails([In(), MarshalAs(UnmanagedType.BStr)] string xmlLightsAddresses);
        
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LightsOnRoute([In(), MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In()] double corridor_width_metres);
        
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LightsInArea([In(), MarshalAs(UnmanagedType.BStr)] string xmlGeoArea);
        
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LicenceAreasOnRoute([In(), MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In()] double corridor_width_metres);
        
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LicenceAreasInArea([In(), MarshalAs(UnmanagedType.BStr)] string xmlArea);
        
        [DispId(15)]
        void ZoomToExtent([In()] double dNorth, [In()] double dSouth, [In()] double dEast, double dWest);
        
        [DispId(16)]
        void SelectAndShow([In(), MarshalAs(UnmanagedType.BStr)] string address);

        /// <summary>
        /// The latitude and longitude are passed as plain doubles, and the window handle is passed
        /// as a 32-bit integer.
        /// </summary>
        [DispId(25)]
        void ShowViewFromHere([In()] double latitude, [In()] double longitude, [In()] int hWnd);

        [DispId(31)]
        void CloseViewFromHere();

        [DispId(32)]
        void ShowTablesAndDiagrams([In()] int hWnd);

        [DispId(33)]
        void ShowListOfLights([In()] int hWnd);
        
        [DispId(34)]
        void ScrollListOfLights([In(), MarshalAs(UnmanagedType.BStr)] string address);
    }
    
    /// <summary>
    /// The numeric values cross the COM boundary as integers, so renumbering or reordering members
    /// would change what the component receives.
    /// </summary>
    public enum UnitsOfHeight
    {
        
        H_Metres = 0,
        
        H_Feet = 1,
    }
    
    public enum UnitsOfRange
    {
        
        R_NauticalMiles = 0,
        
        R_Kilometres = 1,
    }
    
    /// <summary>
    /// Because this is an IDispatch-only interface, the component raises these events through
    /// Invoke using the DispIds below, and a sink must implement it with matching IDs.
    /// </summary>
    [ComImport()]
    [Guid("7ED8FEF8-7A2E-48F6-9881-B182307D5624")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IApplicationEvents
    {
        
        [DispId(1)]
        void ScrollToPosition([In()] double lat, [In()] double lon);
        
        [DispId(2)]
        void ScrollToExtents([In()] double north, [In()] double south, [In()] double east, [In()] double west);
        
        [DispId(3)]
        void OnDataChanged();
        
        [DispId(4)]
        void OnViewFromChanged([In()] int directionDegs, [In()] double visibilityMetres, [In()] double viewerHeightMetres);

        [DispId(5)]
        void OnViewFromClosed();
    }
    
    /// <summary>
    /// These delegates mirror the event signatures for managed subscribers, and ComVisible(false)
    /// keeps them out of anything exported to COM.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IApplicationEvents_ScrollToPositionEventHandler([In()] double lat, [In()] double lon);

    [ComVisible(false)]
    public delegate void _IApplicationEvents_ScrollToExtentsEventHandler([In()] double north, [In()] double south, [In()] double east, [In()] double west);

    [ComVisible(false)]
    public delegate void _IApplicationEvents_OnDataChangedEventHandler();

    [ComVisible(false)]
    public delegate void _IApplicationEvents_OnViewFromChangedEventHandler([In()] int directionDegs, [In()] double visibilityMetres, [In()] double viewerHeightMetres);

    [ComVisible(false)]
    public delegate void _IApplicationEvents_OnViewFromClosedEventHandler();
}
#pragma warning restore 1591
