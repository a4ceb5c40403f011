/*
 * Declares the managed interop view of a COM automation server: its interfaces, a creatable
 * coclass, the outgoing event interface, delegate types for those events and two unit enums. Calls
 * on ApplicationClass have no managed body; extern InternalCall members pass them to the COM
 * object. Each method carries the same DispId as its IApplication counterpart, so vtable and
 * IDispatch callers reach the same server routine. Strings go both ways as BSTRs. Events flow the
 * other way: the server calls _IApplicationEvents on a sink, which hands the arguments to handlers
 * typed by the delegates here.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PRIRORIO.ADRS1345
{
    /// <summary>
    /// The two doubles mirror the lat and lon arguments of _IApplicationEvents.ScrollToPosition.
    /// ComVisible(false) keeps the delegate out of what COM sees.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IApplicationEvents_ScrollToPositionEventHandler([In] double lat, [In] double lon);

    /// <summary>
    /// The order north, south, east, west must stay aligned with
    /// _IApplicationEvents.ScrollToExtents, because the sink passes its four values straight
    /// through by position.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IApplicationEvents_ScrollToExtentsEventHandler([In] double north, [In] double south, [In] double east, [In] double west);

    /// <summary>
    /// Has no parameters, to match _IApplicationEvents.OnDataChanged.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IApplicationEvents_OnDataChangedEventHandler();

    /// <summary>
    /// Read-only descriptive properties. FDual lets clients bind either through the vtable or by
    /// DispId 1 to 7.
    /// </summary>
    [ComImport, Guid("60A80AE7-163C-4E20-BA19-1265AB45DB7D"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IAppBase
    {
        [DispId(1)]
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1)] get; }

        [DispId(2)]
        string FullName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(2)] get; }

        [DispId(3)]
        string Path { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(3)] get; }

        [DispId(4)]
        string Version { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(4)] get; }

        /// <summary>
        /// The interop marshaller turns the COM DATE value into a DateTime.
        /// </summary>
        [DispId(5)]
        DateTime BuildDate { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(5)] get; }

        /// <summary>
        /// FHidden only hides OperatingSystem in type library browsers; clients can still call it.
        /// </summary>
        [DispId(6)]
        string OperatingSystem { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(6)] get; }

        [DispId(7)]
        string Copyright { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(7)] get; }
    }

    /// <summary>
    /// ClassInterface None means no class interface is generated, so COM clients see only the
    /// listed interfaces. ComSourceInterfaces names _IApplicationEvents as the outgoing interface,
    /// with the double null ending the list.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("3022EE91-10E4-4BF7-A3CD-A643909C794D"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComSourceInterfaces("PRIRORIO.ADRS1345._IApplicationEvents\0\0")]
    public class ApplicationClass : IApplication, Application, _IApplicationEvents_Event, IAppBase
    {
        /// <summary>
        /// Every member here is extern with InternalCall, so there is no managed code to change;
        /// behaviour lives entirely in the server.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void ShowProperties([In, MarshalAs(UnmanagedType.BStr)] string address, [In] int hWnd);

        [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string StationsByName([In, MarshalAs(UnmanagedType.BStr)] string sSearch, [In] bool respect_filter);

        [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string StationsInExtent([In] double dNorth, [In] double dSouth, [In] double dEast, double dWest, [In] bool respect_filter, bool strict, [MarshalAs(UnmanagedType.BStr)] string types);

        [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string StationsWithoutExtent();

        [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string StationsDetails([In, MarshalAs(UnmanagedType.BStr)] string xmlRSStationAddresses);

        [DispId(9), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string StationsOnRoute([In, MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In] double corridor_width_metres);

        [DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string StationsInArea([In, MarshalAs(UnmanagedType.BStr)] string xmlGeoArea);

        [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string LicenceAreasOnRoute([In, MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In] double corridor_width_metres);

        [DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string LicenceAreasInArea([In, MarshalAs(UnmanagedType.BStr)] string xmlArea);

        [DispId(15), MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void ZoomToExtent([In] double dNorth, [In] double dSouth, [In] double dEast, double dWest);

        /// <summary>
        /// DispIds are written in hex from here on: 0x10 is 16 and 0x1c is 28, the same values
        /// IApplication uses for these methods.
        /// </summary>
        [DispId(0x10), MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void SelectAndShow([In, MarshalAs(UnmanagedType.BStr)] string address);

        [DispId(0x1c), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string GeographicSearch([In] double lat, [In] double lon, [In] double radius_in_metres);

        /// <summary>
        /// IAppBase members are implemented explicitly, so callers reach them only through an
        /// IAppBase reference, e.g. ((IAppBase)app).Version.
        /// </summary>
        extern string IAppBase.Name { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] get; }

        extern string IAppBase.FullName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] get; }

        extern string IAppBase.Path { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] get; }

        extern string IAppBase.Version { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] get; }

        extern DateTime IAppBase.BuildDate { [MethodImpl(MethodImplOptions.InternalCall)] get; }

        extern string IAppBase.OperatingSystem { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] [TypeLibFunc(TypeLibFuncFlags.FHidden)] get; }

        extern string IAppBase.Copyright { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// Handlers receive exactly the arguments the server passes to the matching
        /// _IApplicationEvents method, forwarded by a sink helper.
        /// </summary>
        public extern virtual event _IApplicationEvents_ScrollToPositionEventHandler ScrollToPosition;

        public extern virtual event _IApplicationEvents_ScrollToExtentsEventHandler ScrollToExtents;

        public extern virtual event _IApplicationEvents_OnDataChangedEventHandler OnDataChanged;
    }

    /// <summary>
    /// IDispatch-only outgoing interface. The server invokes sink methods by DispId 1, 2 and 3, so
    /// these ids, not the method names or their order, must match what the server fires.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("D7F9CB47-14FE-4D11-863C-1943BC8399E2")]
    public interface _IApplicationEvents
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        void ScrollToPosition([In] double lat, [In] double lon);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void ScrollToExtents([In] double north, [In] double south, [In] double east, [In] double west);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void OnDataChanged();
    }

    /// <summary>
    /// Values start at 0, so R_NauticalMiles is 0 and R_Kilometres is 1; reordering the members
    /// would change the numbers callers pass.
    /// </summary>
    public enum UnitsOfRange
    {
        R_NauticalMiles,
        R_Kilometres
    }

    /// <summary>
    /// Same numbering rule: H_Metres is 0 and H_Feet is 1.
    /// </summary>
    public enum UnitsOfHeight
    {
        H_Metres,
        H_Feet
    }

    /// <summary>
    /// FNonExtensible means the dispatch interface offers only the members declared here and cannot
    /// gain more at run time.
    /// </summary>
    [ComImport, Guid("5757590F-AA9A-48E2-A4C2-0F50DF6F6E75"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
    public interface IApplication
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void ShowProperties([In, MarshalAs(UnmanagedType.BStr)] string address, [In] int hWnd);

        [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsByName([In, MarshalAs(UnmanagedType.BStr)] string sSearch, [In] bool respect_filter);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsInExtent([In] double dNorth, [In] double dSouth, [In] double dEast, double dWest, [In] bool respect_filter, bool strict, [MarshalAs(UnmanagedType.BStr)] string types);

        [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsWithoutExtent();

        [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsDetails([In, MarshalAs(UnmanagedType.BStr)] string xmlRSStationAddresses);

        /// <summary>
        /// The route arrives as one string and the corridor width as a double whose name says
        /// metres; the server returns its matches as a string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsOnRoute([In, MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In] double corridor_width_metres);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsInArea([In, MarshalAs(UnmanagedType.BStr)] string xmlGeoArea);

        [DispId(11), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LicenceAreasOnRoute([In, MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In] double corridor_width_metres);

        [DispId(12), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LicenceAreasInArea([In, MarshalAs(UnmanagedType.BStr)] string xmlArea);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        void ZoomToExtent([In] double dNorth, [In] double dSouth, [In] double dEast, double dWest);

        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10)]
        void SelectAndShow([In, MarshalAs(UnmanagedType.BStr)] string address);

        /// <summary>
        /// Takes a centre point and a radius whose name says metres, and returns the server's
        /// result as a BSTR string.
        /// </summary>
        [DispId(0x1c), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GeographicSearch([In] double lat, [In] double lon, [In] double radius_in_metres);
    }
}
