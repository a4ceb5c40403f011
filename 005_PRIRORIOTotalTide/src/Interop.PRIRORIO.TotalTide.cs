/*
 * Declares the .NET bindings for a COM application object: the IAppBase and IApplication2
 * interfaces, the Application2Class coclass that implements them, a units enum, and the outgoing
 * event interface with one delegate type per event. A .NET handler reaches the COM event source in
 * three steps. The event provider finds the source's connection point through the container,
 * advises one _IApplication2Events_SinkHelper per added handler, and keeps every advised sink in a
 * list. When the server fires an event, the sink's dispatch method calls the handler it holds.
 * Removing the last handler, or calling Dispose, unadvises the sinks and releases the connection
 * point.
 */
#pragma warning disable 1591

namespace PRIRORIO.TotalTide
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// COM sink object passed to IConnectionPoint.Advise. ClassInterfaceType.None means COM sees
    /// only _IApplication2Events, so the server reaches these methods through dispatch ids 1 to 3.
    /// Each instance is made for one handler, so at most one of its three delegate fields is ever
    /// set.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IApplication2Events_SinkHelper : PRIRORIO.TotalTide._IApplication2Events
    {
        
        /// <summary>
        /// Handler for ScrollToPosition, set only on sinks created by add_ScrollToPosition. It
        /// stays null on sinks made for the other two events, so those sinks ignore this call.
        /// </summary>
        public PRIRORIO.TotalTide._IApplication2Events_ScrollToPositionEventHandler m_ScrollToPositionDelegate;
        
        public PRIRORIO.TotalTide._IApplication2Events_OnDataChangedEventHandler m_OnDataChangedDelegate;
        
        public PRIRORIO.TotalTide._IApplication2Events_ScrollToExtentsEventHandler m_ScrollToExtentsDelegate;
        
        /// <summary>
        /// Cookie returned by Advise for this sink. remove_ and Dispose must pass it back to
        /// Unadvise to detach exactly this sink; 0 until Advise succeeds.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Invoked by the COM server. The null check lets a sink registered for a different event
        /// receive this call without throwing.
        /// </summary>
        public void ScrollToPosition(double lat, double lon)
        {
            if ((this.m_ScrollToPositionDelegate != null))
            {
                this.m_ScrollToPositionDelegate(lat, lon);
            }
            return;
        }

        /// <summary>
        /// Same pattern as ScrollToPosition: it does nothing unless this sink was created for
        /// OnDataChanged.
        /// </summary>
        public void OnDataChanged()
        {
            if ((this.m_OnDataChangedDelegate != null))
            {
                this.m_OnDataChangedDelegate();
            }
            return;
        }

        /// <summary>
        /// Forwards the four bounds in the order they arrive from the server, n, s, e, w, to the
        /// handler unchanged.
        /// </summary>
        public void ScrollToExtents(double n, double s, double e, double w)
        {
            if ((this.m_ScrollToExtentsDelegate != null))
            {
                this.m_ScrollToExtentsDelegate(n, s, e, w);
            }
            return;
        }

        /// <summary>
        /// Internal, so only the event provider creates sinks. Every field starts empty until add_
        /// fills in the cookie and one delegate.
        /// </summary>
        internal _IApplication2Events_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_ScrollToPositionDelegate = null;
            this.m_OnDataChangedDelegate = null;
            this.m_ScrollToExtentsDelegate = null;
        }
    }
    
    internal sealed partial class _IApplication2Events_EventProvider : PRIRORIO.TotalTide._IApplication2Events_Event, IDisposable
    {
        
        /// <summary>
        /// Weak, so the provider does not keep the COM container alive. Init reads Target, and the
        /// container must still be reachable when the first handler is added.
        /// </summary>
        private System.WeakReference m_wkConnectionPointContainer;
        
        /// <summary>
        /// One entry per currently added handler across all three events, in the order they were
        /// added. It is null before Init and after the last handler is removed, or after Dispose.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Lazily obtained by Init. A null value means no handler is connected, and every add_
        /// method tests it to decide whether to call Init first.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Called under the instance lock by an add_ method when no connection point is held. It
        /// resolves the event interface's connection point and starts an empty sink list, so the
        /// list and the connection point always become non-null together.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pConnectionPoint = null;
            // IID of the outgoing event interface, given as raw bytes. FindConnectionPoint looks
            // up the connection point by this value.
            System.Guid _IApplication2Events_Guid = new System.Guid(new byte[] {
                        208,
                        242,
                        8,
                        18,
                        194,
                        1,
                        18,
                        68,
                        155,
                        216,
                        205,
                        1,
                        94,
                        145,
                        5,
                        251});
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(this.m_wkConnectionPointContainer.Target)).FindConnectionPoint(ref _IApplication2Events_Guid, out pConnectionPoint);
            // Stored only after FindConnectionPoint returns. If the lookup throws, the field stays
            // null and the next add_ will try Init again.
            this.m_ConnectionPoint = pConnectionPoint;
            // A new list each time Init runs, so sinks from an earlier connection, already
            // unadvised, are never mixed in.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Each call creates and advises a new sink, even when the same delegate was already added.
        /// Adding a handler twice therefore produces two advised sinks, and the handler runs twice
        /// per event until it is removed twice.
        /// </summary>
        public void add_ScrollToPosition(PRIRORIO.TotalTide._IApplication2Events_ScrollToPositionEventHandler value)
        {
            PRIRORIO.TotalTide._IApplication2Events_SinkHelper pSinkHelper;
            int dwCookie;
            bool __lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref __lockTaken);
                // Lazy connect. The first handler for any of the three events triggers Init, and
                // later adds reuse the same connection point.
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                pSinkHelper = new PRIRORIO.TotalTide._IApplication2Events_SinkHelper();
                dwCookie = 0;
                // If Advise throws, the sink is never added to the list, so the list never holds a
                // sink without a valid cookie.
                this.m_ConnectionPoint.Advise(pSinkHelper, out dwCookie);
                pSinkHelper.m_dwCookie = dwCookie;
                pSinkHelper.m_ScrollToPositionDelegate = value;
                // The cookie and delegate are set before the sink is recorded, so remove_ and
                // Dispose find complete entries.
                this.m_aEventSinkHelpers.Add(pSinkHelper);
            }
            finally {
                if (__lockTaken) System.Threading.Monitor.Exit(this);
            }
            return;
        }

        /// <summary>
        /// Removes at most one registration: the first sink in list order whose ScrollToPosition
        /// delegate equals value. A value that was never added, or a call made before any add,
        /// leaves everything unchanged.
        /// </summary>
        public void remove_ScrollToPosition(PRIRORIO.TotalTide._IApplication2Events_ScrollToPositionEventHandler value)
        {
            int Count;
            int index;
            PRIRORIO.TotalTide._IApplication2Events_SinkHelper pSinkHelper;
            bool __lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref __lockTaken);
                // Null when no handler is registered, which makes a removal before any add, or
                // after the last removal, a no-op.
                if ((this.m_aEventSinkHelpers != null))
                {
                    // Count is read once before the loop. The break after RemoveAt keeps the loop
                    // from reading past the shortened list.
                    Count = this.m_aEventSinkHelpers.Count;
                    index = 0;
                    for (
                    ; (index < Count); 
                    index = (index + 1))
                    {
                        pSinkHelper = ((PRIRORIO.TotalTide._IApplication2Events_SinkHelper)(this.m_aEventSinkHelpers[index]));
                        // Delegate equality compares the target and method, so a new delegate for
                        // the same instance method matches. Sinks holding the other events'
                        // delegates are skipped by the null test.
                        if (((null != pSinkHelper.m_ScrollToPositionDelegate) 
                                    && pSinkHelper.m_ScrollToPositionDelegate.Equals(value)))
                        {
                            // The sink is taken out of the list before Unadvise. If Unadvise
                            // throws, the sink is already gone from the list and the lock is still
                            // released by finally.
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(pSinkHelper.m_dwCookie);
                            // Count is the size before removal. For example, with two sinks Count
                            // is 2 and the connection is kept. A later removal sees Count 1 and
                            // releases the connection point, resetting both fields to null so the
                            // next add_ calls Init again.
                            if ((Count == 1))
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            // Stops after the first match, so a delegate added twice needs two
                            // removals.
                            break;
                        }
                    }
                }
            }
            finally {
                if (__lockTaken) System.Threading.Monitor.Exit(this);
            }
            return;
        }

        /// <summary>
        /// Same lazy-connect and one-sink-per-call logic as add_ScrollToPosition, but it fills the
        /// OnDataChanged delegate slot.
        /// </summary>
        public void add_OnDataChanged(PRIRORIO.TotalTide._IApplication2Events_OnDataChangedEventHandler value)
        {
            PRIRORIO.TotalTide._IApplication2Events_SinkHelper pSinkHelper;
            int dwCookie;
            bool __lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref __lockTaken);
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                pSinkHelper = new PRIRORIO.TotalTide._IApplication2Events_SinkHelper();
                dwCookie = 0;
                this.m_ConnectionPoint.Advise(pSinkHelper, out dwCookie);
                pSinkHelper.m_dwCookie = dwCookie;
                pSinkHelper.m_OnDataChangedDelegate = value;
                this.m_aEventSinkHelpers.Add(pSinkHelper);
            }
            finally {
                if (__lockTaken) System.Threading.Monitor.Exit(this);
            }
            return;
        }

        /// <summary>
        /// Matches only sinks whose OnDataChanged delegate equals value. As in
        /// remove_ScrollToPosition, it disconnects fully when the removed sink was the last one,
        /// whatever event the other sinks served.
        /// </summary>
        public void remove_OnDataChanged(PRIRORIO.TotalTide._IApplication2Events_OnDataChangedEventHandler value)
        {
            int Count;
            int index;
            PRIRORIO.TotalTide._IApplication2Events_SinkHelper pSinkHelper;
            bool __lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref __lockTaken);
                if ((this.m_aEventSinkHelpers != null))
                {
                    Count = this.m_aEventSinkHelpers.Count;
                    index = 0;
                    for (
                    ; (index < Count); 
                    index = (index + 1))
                    {
                        pSinkHelper = ((PRIRORIO.TotalTide._IApplication2Events_SinkHelper)(this.m_aEventSinkHelpers[index]));
                        if (((null != pSinkHelper.m_OnDataChangedDelegate) 
                                    && pSinkHelper.m_OnDataChangedDelegate.Equals(value)))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(pSinkHelper.m_dwCookie);
                            if ((Count == 1))
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally {
                if (__lockTaken) System.Threading.Monitor.Exit(this);
            }
            return;
        }

        /// <summary>
        /// Same as the other add_ methods, but it stores the handler in the ScrollToExtents slot of
        /// a new sink.
        /// </summary>
        public void add_ScrollToExtents(PRIRORIO.TotalTide._IApplication2Events_ScrollToExtentsEventHandler value)
        {
            PRIRORIO.TotalTide._IApplication2Events_SinkHelper pSinkHelper;
            int dwCookie;
            bool __lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref __lockTaken);
                if ((this.m_ConnectionPoint == null))
                {
                    this.Init();
                }
                pSinkHelper = new PRIRORIO.TotalTide._IApplication2Events_SinkHelper();
                dwCookie = 0;
                this.m_ConnectionPoint.Advise(pSinkHelper, out dwCookie);
                pSinkHelper.m_dwCookie = dwCookie;
                pSinkHelper.m_ScrollToExtentsDelegate = value;
                this.m_aEventSinkHelpers.Add(pSinkHelper);
            }
            finally {
                if (__lockTaken) System.Threading.Monitor.Exit(this);
            }
            return;
        }

        /// <summary>
        /// Same removal rules as remove_ScrollToPosition, but it compares the ScrollToExtents slot.
        /// </summary>
        public void remove_ScrollToExtents(PRIRORIO.TotalTide._IApplication2Events_ScrollToExtentsEventHandler value)
        {
            int Count;
            int index;
            PRIRORIO.TotalTide._IApplication2Events_SinkHelper pSinkHelper;
            bool __lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this, ref __lockTaken);
                if ((this.m_aEventSinkHelpers != null))
                {
                    Count = this.m_aEventSinkHelpers.Count;
                    index = 0;
                    for (
                    ; (index < Count); 
                    index = (index + 1))
                    {
                        pSinkHelper = ((PRIRORIO.TotalTide._IApplication2Events_SinkHelper)(this.m_aEventSinkHelpers[index]));
                        if (((null != pSinkHelper.m_ScrollToExtentsDelegate) 
                                    && pSinkHelper.m_ScrollToExtentsDelegate.Equals(value)))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            this.m_ConnectionPoint.Unadvise(pSinkHelper.m_dwCookie);
                            if ((Count == 1))
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally {
                if (__lockTaken) System.Threading.Monitor.Exit(this);
            }
            return;
        }

        // _IApplication2Events_Event: each event forwards to its add_ and remove_ method above.

        event PRIRORIO.TotalTide._IApplication2Events_ScrollToPositionEventHandler PRIRORIO.TotalTide._IApplication2Events_Event.ScrollToPosition
        {
            // Explicit interface implementations, so C# `+=` and `-=` on the interface route to
            // the locked add_ and remove_ methods above.
            add { this.add_ScrollToPosition(value); }
            remove { this.remove_ScrollToPosition(value); }
        }

        event PRIRORIO.TotalTide._IApplication2Events_OnDataChangedEventHandler PRIRORIO.TotalTide._IApplication2Events_Event.OnDataChanged
        {
            add { this.add_OnDataChanged(value); }
            remove { this.remove_OnDataChanged(value); }
        }

        event PRIRORIO.TotalTide._IApplication2Events_ScrollToExtentsEventHandler PRIRORIO.TotalTide._IApplication2Events_Event.ScrollToExtents
        {
            add { this.add_ScrollToExtents(value); }
            remove { this.remove_ScrollToExtents(value); }
        }

        /// <summary>
        /// The argument must be castable to IConnectionPointContainer, or the cast throws here,
        /// before any handler is added.
        /// </summary>
        public _IApplication2Events_EventProvider(object pContainer)
        {
            // The false argument gives a short weak reference, which does not track the object
            // through finalization.
            this.m_wkConnectionPointContainer = new System.WeakReference(((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(pContainer)), false);
        }

        /// <summary>
        /// Takes the same lock as add_ and remove_, so the event plumbing cannot be disposed while
        /// a handler is being added or removed.
        /// </summary>
        public void Dispose()
        {
            // Every sink still advised is unadvised and the connection point released first. Then
            // object.Finalize is invoked on this instance and SuppressFinalize stops the GC from
            // running it a second time.
            lock (this)
            {
                // Skipped when nothing was ever added or the last handler is already removed,
                // because the sink list is null in those states.
                if (this.m_ConnectionPoint != null)
                {
                    // Every sink is unadvised by its own cookie, whatever event it was created
                    // for.
                    foreach (_IApplication2Events_SinkHelper sink in this.m_aEventSinkHelpers)
                        this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
    
    
    /// <summary>
    /// Dual interface with descriptive read-only properties. Each one is a COM getter whose
    /// dispatch id has to match the server's, and BSTR return values are marshaled to .NET strings.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [Guid("60A80AE7-163C-4E20-BA19-1265AB45DB7D")]
    public interface IAppBase
    {
        
        [DispId(1)]
        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            get;
        }
        
        [DispId(2)]
        string FullName
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            get;
        }
        
        [DispId(3)]
        string Path
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(3)]
            get;
        }
        
        [DispId(4)]
        string Version
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            get;
        }
        
        /// <summary>
        /// Not marked as BSTR; a System.DateTime on a COM interface is marshaled as an OLE DATE
        /// value by default.
        /// </summary>
        [DispId(5)]
        System.DateTime BuildDate
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
        }
        
        [DispId(6)]
        string OperatingSystem
        {
            // FHidden only hides the member from type library browsers; callers can still read it.
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            get;
        }
        
        [DispId(7)]
        string Copyright
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            get;
        }
    }
    
    /// <summary>
    /// Dispatch-only outgoing interface that the server calls on each sink. The sink helper
    /// implements it, and the dispatch ids here decide which sink method each server event reaches.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [Guid("1208F2D0-01C2-4412-9BD8-CD015E9105FB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IApplication2Events
    {
        
        /// <summary>
        /// Position given as two doubles, lat and lon, passed on unchanged to the ScrollToPosition
        /// handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void ScrollToPosition([In()] double lat, [In()] double lon);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void OnDataChanged();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void ScrollToExtents([In()] double n, [In()] double s, [In()] double e, [In()] double w);
    }
    
    /// <summary>
    /// Marked ComVisible(false) because these delegates are used only on the .NET side, held by
    /// sink helpers and passed to the event provider.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IApplication2Events_OnDataChangedEventHandler();
    
    [ComVisible(false)]
    public delegate void _IApplication2Events_ScrollToExtentsEventHandler([In()] double n, [In()] double s, [In()] double e, [In()] double w);
    
    [ComVisible(false)]
    public delegate void _IApplication2Events_ScrollToPositionEventHandler([In()] double lat, [In()] double lon);
    
    
    /// <summary>
    /// ComImport coclass. Creating it with new activates the COM object registered under this
    /// CLSID, and every extern member forwards to that object. The ComSourceInterfaces string names
    /// the outgoing event interface; the names in that string are separated and terminated by null
    /// characters.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("C7CE24A7-2344-4761-9ED4-343AAC6CF8D7")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("PRIRORIO.TotalTide._IApplication2Events\0\0")]
    [ComImport()]
    public class Application2Class : IApplication2, Application2, _IApplication2Events_Event, IAppBase
    {
        
        /// <summary>
        /// hWnd is passed as a 32-bit int window handle, and address as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void ShowProperties([In()] [MarshalAs(UnmanagedType.BStr)] string address, [In()] int hWnd);
        
        /// <summary>
        /// Results come back as a BSTR string. The class only passes the search text, the
        /// station-type filter and respect_filter to the server and returns what it sends back.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern string StationsByName([In()] [MarshalAs(UnmanagedType.BStr)] string sSearch, [In()] tagSearchType stationTypes, [In()] bool respect_filter);
        
        /// <summary>
        /// The bounds go in north, south, east, west order, the same order as ZoomToExtent and the
        /// ScrollToExtents event.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern string StationsInExtent([In()] double dNorth, [In()] double dSouth, [In()] double dEast, double dWest, [In()] tagSearchType stationTypes, [In()] bool respect_filter);
        
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern string StationsDetails([In()] [MarshalAs(UnmanagedType.BStr)] string xmlStationAddresses);
        
        /// <summary>
        /// Station addresses go in as one string. start and end are DateTime values marshaled as
        /// OLE DATE, and nIntervalPredictionsMinutes is sent as an int.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern string StationsPredictions([In()] [MarshalAs(UnmanagedType.BStr)] string xmlStationAddresses, [In()] System.DateTime start, [In()] System.DateTime end, int nIntervalPredictionsMinutes);
        
        /// <summary>
        /// corridor_width_metres is a double passed as given. The route is a string and the server
        /// interprets it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern string StationsOnRoute([In()] [MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In()] double corridor_width_metres, [In()] tagSearchType stationTypes);
        
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern string StationsInArea([In()] [MarshalAs(UnmanagedType.BStr)] string xmlGeoArea, [In()] tagSearchType stationTypes);

        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern string LicenceAreasOnRoute([In()] [MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In()] double corridor_width_metres);

        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern string LicenceAreasInArea([In()] [MarshalAs(UnmanagedType.BStr)] string xmlArea);
        
        /// <summary>
        /// Takes its bounds in the same north, south, east, west order as StationsInExtent.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        public virtual extern void ZoomToExtent([In()] double dNorth, [In()] double dSouth, [In()] double dEast, double dWest);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        public virtual extern void SelectAndShow([In()] [MarshalAs(UnmanagedType.BStr)] string address);
        
        /// <summary>
        /// LoadCustomFile, CustomFileAsXML and UnloadCustomFile each take the same file name
        /// string. The server works with the file; this class only passes the name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(36)]
        public virtual extern void LoadCustomFile([In()] [MarshalAs(UnmanagedType.BStr)] string fileName);
        
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(37)]
        public virtual extern string CustomFileAsXML([In()] [MarshalAs(UnmanagedType.BStr)] string fileName);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(38)]
        public virtual extern void UnloadCustomFile([In()] [MarshalAs(UnmanagedType.BStr)] string fileName);

        /// <summary>
        /// Explicit IAppBase implementations. Callers get these values only through an IAppBase
        /// reference, never through the class directly.
        /// </summary>
        extern string IAppBase.Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        extern string IAppBase.FullName
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        extern string IAppBase.Path
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        extern string IAppBase.Version
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        extern System.DateTime IAppBase.BuildDate
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        extern string IAppBase.OperatingSystem
        {
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        extern string IAppBase.Copyright
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// These extern events are the same three events the event provider exposes, one for each
        /// delegate type declared above.
        /// </summary>
        public virtual extern event _IApplication2Events_ScrollToPositionEventHandler ScrollToPosition;
        
        public virtual extern event _IApplication2Events_OnDataChangedEventHandler OnDataChanged;
        
        public virtual extern event _IApplication2Events_ScrollToExtentsEventHandler ScrollToExtents;
    }
    
    /// <summary>
    /// Dual interface implemented by Application2Class. Its dispatch ids match the class members
    /// one for one, and the gaps in the numbering come straight from the server's declarations.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [Guid("86B0E0B6-799E-4195-A0AF-39133CCCE87F")]
    public interface IApplication2
    {
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void ShowProperties([In()] [MarshalAs(UnmanagedType.BStr)] string address, [In()] int hWnd);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsByName([In()] [MarshalAs(UnmanagedType.BStr)] string sSearch, [In()] tagSearchType stationTypes, [In()] bool respect_filter);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsInExtent([In()] double dNorth, [In()] double dSouth, [In()] double dEast, double dWest, [In()] tagSearchType stationTypes, [In()] bool respect_filter);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsDetails([In()] [MarshalAs(UnmanagedType.BStr)] string xmlStationAddresses);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsPredictions([In()] [MarshalAs(UnmanagedType.BStr)] string xmlStationAddresses, [In()] System.DateTime start, [In()] System.DateTime end, int nIntervalPredictionsMinutes);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsOnRoute([In()] [MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In()] double corridor_width_metres, [In()] tagSearchType stationTypes);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string StationsInArea([In()] [MarshalAs(UnmanagedType.BStr)] string xmlGeoArea, [In()] tagSearchType stationTypes);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LicenceAreasOnRoute([In()] [MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In()] double corridor_width_metres);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string LicenceAreasInArea([In()] [MarshalAs(UnmanagedType.BStr)] string xmlArea);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        void ZoomToExtent([In()] double dNorth, [In()] double dSouth, [In()] double dEast, double dWest);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        void SelectAndShow([In()] [MarshalAs(UnmanagedType.BStr)] string address);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(36)]
        void LoadCustomFile([In()] [MarshalAs(UnmanagedType.BStr)] string fileName);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(37)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string CustomFileAsXML([In()] [MarshalAs(UnmanagedType.BStr)] string fileName);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(38)]
        void UnloadCustomFile([In()] [MarshalAs(UnmanagedType.BStr)] string fileName);
    }
    
    /// <summary>
    /// Explicit values 0, 1 and 2 are fixed because they cross the COM boundary as integers.
    /// Renumbering them would change what the server receives.
    /// </summary>
    public enum tagHeightUnits
    {
        
        HeightUnit_Metres = 0,
        
        HeightUnit_Feet = 1,
        
        HeightUnit_Metres2DP = 2,
    }
}
