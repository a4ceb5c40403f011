/*
 * Connects .NET code to a COM application object and forwards that object's callbacks to .NET
 * delegates. ApplicationClass and IAppBase declare the COM methods and read-only properties by
 * dispatch id, and their calls go straight to the COM object. For events,
 * _IApplicationEvents_EventProvider looks up the object's connection point the first time a
 * handler is added. Each added handler gets its own _IApplicationEvents_SinkHelper, which is
 * advised on that point and forwards callbacks to the one delegate it holds. Removing a handler
 * unadvises its sink. Removing the last handler, or calling Dispose, releases the connection
 * point, and a later add looks it up again.
 */
namespace PRIRORIO.Lights {
    using System.Runtime.InteropServices;
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices.ComTypes;


    /// <summary>
    /// Receives the COM callbacks for one subscription. The provider advises each instance
    /// separately and sets only one of its delegate fields, so for any callback every other method
    /// of that sink does nothing.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IApplicationEvents_SinkHelper : _IApplicationEvents
    {
        /// <summary>
        /// At most one of these five fields is non-null on a sink made by the provider, and that
        /// field decides which event the sink answers.
        /// </summary>
        public _IApplicationEvents_ScrollToPositionEventHandler m_ScrollToPositionDelegate;
        public _IApplicationEvents_ScrollToExtentsEventHandler m_ScrollToExtentsDelegate;
        public _IApplicationEvents_OnDataChangedEventHandler m_OnDataChangedDelegate;
        public _IApplicationEvents_OnViewFromChangedEventHandler m_OnViewFromChangedDelegate;
        public _IApplicationEvents_OnViewFromClosedEventHandler m_OnViewFromClosedDelegate;
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this sink; the provider passes it back to
        /// Unadvise when the handler is removed or the provider is disposed.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// The connection point calls every advised sink for every event, so the null check is what
        /// lets sinks built for other events ignore this call.
        /// </summary>
        public void ScrollToPosition(double latitude, double longitude)
        {
            if (this.m_ScrollToPositionDelegate != null)
            {
                this.m_ScrollToPositionDelegate(latitude, longitude);
                return;
            }
        }

        /// <summary>
        /// Bounds arrive in the order north, south, east, west, the same order LightsInExtent and
        /// ZoomToExtent take them.
        /// </summary>
        public void ScrollToExtents(double north, double south, double east, double west)
        {
            if (this.m_ScrollToExtentsDelegate != null)
            {
                this.m_ScrollToExtentsDelegate(north, south, east, west);
                return;
            }
        }

        public void OnDataChanged()
        {
            if (this.m_OnDataChangedDelegate != null)
            {
                this.m_OnDataChangedDelegate();
                return;
            }
        }

        /// <summary>
        /// Forwards the id and coordinates unchanged; nothing is checked or converted here.
        /// </summary>
        public void OnViewFromChanged(int id, double latitude, double longitude)
        {
            if (this.m_OnViewFromChangedDelegate != null)
            {
                this.m_OnViewFromChangedDelegate(id, latitude, longitude);
                return;
            }
        }

        public void OnViewFromClosed()
        {
            if (this.m_OnViewFromClosedDelegate != null)
            {
                this.m_OnViewFromClosedDelegate();
                return;
            }
        }

        /// <summary>
        /// Internal, so only the provider in this assembly creates sinks. It starts with cookie 0
        /// and no delegate until add_* fills them in.
        /// </summary>
        internal _IApplicationEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_ScrollToPositionDelegate = null;
            this.m_ScrollToExtentsDelegate = null;
            this.m_OnDataChangedDelegate = null;
            this.m_OnViewFromChangedDelegate = null;
            this.m_OnViewFromClosedDelegate = null;
        }
    }

    /// <summary>
    /// Turns .NET event subscriptions into COM Advise/Unadvise calls on one connection point. All
    /// add, remove and Dispose work runs under lock(this), so the sink list and the connection
    /// point always change together.
    /// </summary>
    internal sealed class _IApplicationEvents_EventProvider : _IApplicationEvents_Event, IDisposable
    {
        /// <summary>
        /// Weak, so the provider does not keep the COM object alive. Init needs the target to still
        /// exist, because a collected target makes the cast yield null and the FindConnectionPoint
        /// call fail.
        /// </summary>
        private WeakReference m_wkConnectionPointContainer;
        /// <summary>
        /// Sinks in the order they were added. It is null before the first add and after the last
        /// removal or Dispose, and every remove_* checks for that null first.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means not connected. Each add_* uses that as its signal to call Init first.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Asks the container for the connection point of the source interface and starts an empty
        /// sink list. Callers hold the lock and call it only when m_ConnectionPoint is null.
        /// </summary>
        private void Init()
        {
            IConnectionPoint connPoint = null;
            // Interface id handed to FindConnectionPoint; it has to name the source interface that
            // the COM object exposes.
            Guid guid = new System.Guid("{7ED8FEF8-7A2E-48F6-9881-B182307D5624}");

            ((IConnectionPointContainer)this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref guid, out connPoint);
            this.m_ConnectionPoint = connPoint;
            this.m_aEventSinkHelpers = new ArrayList();
        }
        
        /// <summary>
        /// Each call advises a new sink, even for a delegate already added. Adding the same handler
        /// twice gives two sinks and two cookies, and the handler then runs twice per callback.
        /// </summary>
        public void add_ScrollToPosition(_IApplicationEvents_ScrollToPositionEventHandler handler)
        {
            _IApplicationEvents_SinkHelper eventSink;
            int cookie;
            
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                    Init();

                eventSink = new _IApplicationEvents_SinkHelper();
                cookie = 0;
                // Advise comes before the list add, so if Advise throws, no sink is recorded for a
                // subscription that never took place.
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                
                // The delegate is set after Advise. A callback that arrives in between finds the
                // field null and is dropped.
                eventSink.m_ScrollToPositionDelegate = handler;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }

        /// <summary>
        /// Finds the first sink whose ScrollToPosition delegate equals the handler, unadvises it
        /// and drops it from the list. A handler that was never added, or a call after Dispose,
        /// changes nothing.
        /// </summary>
        public void remove_ScrollToPosition(_IApplicationEvents_ScrollToPositionEventHandler handler)
        {
            int index;
            int count;
            _IApplicationEvents_SinkHelper eventSinkHelper;
            
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    count = this.m_aEventSinkHelpers.Count;
                    for (index = 0; index < count; index++)
                    {
                        eventSinkHelper = (_IApplicationEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        // Only sinks built for this event can match, because the delegate field
                        // for any other event is null on them.
                        if ((eventSinkHelper.m_ScrollToPositionDelegate != null) &&
                            (eventSinkHelper.m_ScrollToPositionDelegate.Equals(handler)))
                        {
                            // RemoveAt is safe inside the loop only because the loop breaks right
                            // after it.
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            // count was taken before RemoveAt, so 1 means the list is now empty.
                            // For example, with two sinks, removing one leaves count at 2, and the
                            // connection point stays until the second one goes.
                            if (count == 1)
                            {
                                // With no sinks left, the connection point is released and both
                                // fields are cleared, so the next add_* runs Init again.
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as add_ScrollToPosition, except the new sink carries a ScrollToExtents
        /// delegate.
        /// </summary>
        public void add_ScrollToExtents(_IApplicationEvents_ScrollToExtentsEventHandler handler)
        {
            _IApplicationEvents_SinkHelper eventSink;
            int cookie;
            
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                    Init();

                eventSink = new _IApplicationEvents_SinkHelper();
                cookie = 0;
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                
                eventSink.m_ScrollToExtentsDelegate = handler;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }

        /// <summary>
        /// Same search and release rule as remove_ScrollToPosition, matching on
        /// m_ScrollToExtentsDelegate. Sinks for other events still count toward the count == 1
        /// test.
        /// </summary>
        public void remove_ScrollToExtents(_IApplicationEvents_ScrollToExtentsEventHandler handler)
        {
            int index;
            int count;
            _IApplicationEvents_SinkHelper eventSinkHelper;
            
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    count = this.m_aEventSinkHelpers.Count;
                    for (index = 0; index < count; index++)
                    {
                        eventSinkHelper = (_IApplicationEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        if ((eventSinkHelper.m_ScrollToExtentsDelegate != null) &&
                            (eventSinkHelper.m_ScrollToExtentsDelegate.Equals(handler)))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the add_ScrollToPosition pattern, so each OnDataChanged handler gets its own
        /// advised sink.
        /// </summary>
        public void add_OnDataChanged(_IApplicationEvents_OnDataChangedEventHandler handler)
        {
            _IApplicationEvents_SinkHelper eventSink;
            int cookie;
            
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                    Init();

                eventSink = new _IApplicationEvents_SinkHelper();
                cookie = 0;
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                
                eventSink.m_OnDataChangedDelegate = handler;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }

        /// <summary>
        /// Matches on m_OnDataChangedDelegate and removes only the first equal sink.
        /// </summary>
        public void remove_OnDataChanged(_IApplicationEvents_OnDataChangedEventHandler handler)
        {
            int index;
            int count;
            _IApplicationEvents_SinkHelper eventSinkHelper;
            
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    count = this.m_aEventSinkHelpers.Count;
                    for (index = 0; index < count; index++)
                    {
                        eventSinkHelper = (_IApplicationEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        if ((eventSinkHelper.m_OnDataChangedDelegate != null) &&
                            (eventSinkHelper.m_OnDataChangedDelegate.Equals(handler)))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the add_ScrollToPosition pattern for the three-argument OnViewFromChanged
        /// delegate.
        /// </summary>
        public void add_OnViewFromChanged(_IApplicationEvents_OnViewFromChangedEventHandler handler)
        {
            _IApplicationEvents_SinkHelper eventSink;
            int cookie;
            
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                    Init();

                eventSink = new _IApplicationEvents_SinkHelper();
                cookie = 0;
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                
                eventSink.m_OnViewFromChangedDelegate = handler;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }

        /// <summary>
        /// Matches on m_OnViewFromChangedDelegate; the connection point is released only when this
        /// was the last sink of any event.
        /// </summary>
        public void remove_OnViewFromChanged(_IApplicationEvents_OnViewFromChangedEventHandler handler)
        {
            int index;
            int count;
            _IApplicationEvents_SinkHelper eventSinkHelper;
            
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    count = this.m_aEventSinkHelpers.Count;
                    for (index = 0; index < count; index++)
                    {
                        eventSinkHelper = (_IApplicationEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        if ((eventSinkHelper.m_OnViewFromChangedDelegate != null) &&
                            (eventSinkHelper.m_OnViewFromChangedDelegate.Equals(handler)))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the add_ScrollToPosition pattern for OnViewFromClosed.
        /// </summary>
        public void add_OnViewFromClosed(_IApplicationEvents_OnViewFromClosedEventHandler handler)
        {
            _IApplicationEvents_SinkHelper eventSink;
            int cookie;
            
            lock (this)
            {
                if (this.m_ConnectionPoint == null)
                    Init();

                eventSink = new _IApplicationEvents_SinkHelper();
                cookie = 0;
                m_ConnectionPoint.Advise(eventSink, out cookie);
                eventSink.m_dwCookie = cookie;
                
                eventSink.m_OnViewFromClosedDelegate = handler;
                this.m_aEventSinkHelpers.Add(eventSink);
            }
        }

        /// <summary>
        /// Matches on m_OnViewFromClosedDelegate, using the same removal and release steps as the
        /// other remove_* methods.
        /// </summary>
        public void remove_OnViewFromClosed(_IApplicationEvents_OnViewFromClosedEventHandler handler)
        {
            int index;
            int count;
            _IApplicationEvents_SinkHelper eventSinkHelper;
            
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    count = this.m_aEventSinkHelpers.Count;
                    for (index = 0; index < count; index++)
                    {
                        eventSinkHelper = (_IApplicationEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        if ((eventSinkHelper.m_OnViewFromClosedDelegate != null) &&
                            (eventSinkHelper.m_OnViewFromClosedDelegate.Equals(handler)))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        // _IApplicationEvents_Event: each event forwards to its add_ and remove_ method above.

        event _IApplicationEvents_ScrollToPositionEventHandler _IApplicationEvents_Event.ScrollToPosition
        {
            // Explicit interface events, so the += and -= operators reach add_* and remove_* only
            // through an _IApplicationEvents_Event reference.
            add { this.add_ScrollToPosition(value); }
            remove { this.remove_ScrollToPosition(value); }
        }

        event _IApplicationEvents_ScrollToExtentsEventHandler _IApplicationEvents_Event.ScrollToExtents
        {
            add { this.add_ScrollToExtents(value); }
            remove { this.remove_ScrollToExtents(value); }
        }

        event _IApplicationEvents_OnDataChangedEventHandler _IApplicationEvents_Event.OnDataChanged
        {
            add { this.add_OnDataChanged(value); }
            remove { this.remove_OnDataChanged(value); }
        }

        event _IApplicationEvents_OnViewFromChangedEventHandler _IApplicationEvents_Event.OnViewFromChanged
        {
            add { this.add_OnViewFromChanged(value); }
            remove { this.remove_OnViewFromChanged(value); }
        }

        event _IApplicationEvents_OnViewFromClosedEventHandler _IApplicationEvents_Event.OnViewFromClosed
        {
            add { this.add_OnViewFromClosed(value); }
            remove { this.remove_OnViewFromClosed(value); }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the object is not an IConnectionPointContainer.
        /// No connection is made here; that waits for the first add.
        /// </summary>
        public _IApplicationEvents_EventProvider(Object container)
        {
            this.m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer)container, false);
        }

        /// <summary>
        /// Unadvises every remaining sink and releases the connection point. When nothing was
        /// added, or everything was already removed, only SuppressFinalize runs, so calling it
        /// twice is harmless.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (this.m_ConnectionPoint != null)
                {
                    // The sink list is non-null whenever m_ConnectionPoint is, because Init and
                    // the release paths set and clear both together.
                    foreach (_IApplicationEvents_SinkHelper sink in this.m_aEventSinkHelpers)
                        this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            // Runs outside the lock because it touches no provider state.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// COM class whose members have no managed body. The runtime sends each call to the COM object,
    /// and ComSourceInterfaces names _IApplicationEvents as its event source in the runtime's
    /// null-delimited list format.
    /// </summary>
    [ComImport]
    [Guid("3F3DF56D-A39C-4B91-B307-04687F031F51")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("PRIRORIO.Lights._IApplicationEvents\0\0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ApplicationClass : IApplication, Application, _IApplicationEvents_Event, IAppBase
    {
        /// <summary>
        /// hWnd is passed as a 32-bit int, not IntPtr.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public extern virtual void ShowProperties([In][MarshalAs(UnmanagedType.BStr)] string address, [In] int hWnd);
        /// <summary>
        /// The search string and the result both cross as BSTR. The five booleans are passed
        /// through as given, and the code here does not check the returned text.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string LightsByName([In][MarshalAs(UnmanagedType.BStr)] string sSearch, [In] bool respect_filter, [In] bool bSearchFieldCountryArea, [In] bool bSearchFieldNumber, [In] bool bSearchFieldLocation, [In] bool bSearchForeignLightNumber);
        /// <summary>
        /// Bounds go in north, south, east, west order, the order ScrollToExtents delivers them.
        /// dWest has no [In] attribute, unlike the other parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string LightsInExtent([In] double dNorth, [In] double dSouth, [In] double dEast, double dWest, [In] bool respect_filter);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string LightsDetails([In][MarshalAs(UnmanagedType.BStr)] string xmlLightsAddresses);
        /// <summary>
        /// corridor_width_metres is passed as a double with no range check on this side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string LightsOnRoute([In][MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In] double corridor_width_metres);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string LightsInArea([In][MarshalAs(UnmanagedType.BStr)] string xmlGeoArea);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string LicenceAreasOnRoute([In][MarshalAs(UnmanagedType.BStr)] string xmlRoute, [In] double corridor_width_metres);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern virtual string LicenceAreasInArea([In][MarshalAs(UnmanagedType.BStr)] string xmlArea);
        /// <summary>
        /// Takes the same bounds order as LightsInExtent but returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        public extern virtual void ZoomToExtent([In] double dNorth, [In] double dSouth, [In] double dEast, double dWest);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        public extern virtual void SelectAndShow([In][MarshalAs(UnmanagedType.BStr)] string address);
        /// <summary>
        /// Coordinates are doubles and hWnd is an int, the same as in the other Show* calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(25)]
        public extern virtual void ShowViewFromHere([In] double latitude, [In] double longitude, [In] int hWnd);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(31)]
        public extern virtual void CloseViewFromHere();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(32)]
        public extern virtual void ShowTablesAndDiagrams([In] int hWnd);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(33)]
        public extern virtual void ShowListOfLights([In] int hWnd);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(34)]
        public extern virtual void ScrollListOfLights([In][MarshalAs(UnmanagedType.BStr)] string address);

        extern string IAppBase.Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern string IAppBase.FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern string IAppBase.Path
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern string IAppBase.Version
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// No MarshalAs is given, so the default DateTime marshalling for COM applies, which is the
        /// OLE Automation DATE type.
        /// </summary>
        extern System.DateTime IAppBase.BuildDate
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// TypeLibFunc FHidden hides this getter from type library browsers, but it can still be
        /// called.
        /// </summary>
        extern string IAppBase.OperatingSystem
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern string IAppBase.Copyright
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// These five events have the same delegate types the sink helper forwards and the provider
        /// connects.
        /// </summary>
        public extern virtual event _IApplicationEvents_ScrollToPositionEventHandler ScrollToPosition;

        public extern virtual event _IApplicationEvents_ScrollToExtentsEventHandler ScrollToExtents;

        public extern virtual event _IApplicationEvents_OnDataChangedEventHandler OnDataChanged;

        public extern virtual event _IApplicationEvents_OnViewFromChangedEventHandler OnViewFromChanged;

        public extern virtual event _IApplicationEvents_OnViewFromClosedEventHandler OnViewFromClosed;
    }

    /// <summary>
    /// Dual interface, so callers can bind through the vtable or through IDispatch using ids 1 to
    /// 7. Each property is read-only, and its getter repeats the property's DispId.
    /// </summary>
    [ComImport]
    [Guid("60A80AE7-163C-4E20-BA19-1265AB45DB7D")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IAppBase
    {
        [DispId(1)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(2)]
        string FullName
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(3)]
        string Path
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(4)]
        string Version
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// DispId 5 here belongs to IAppBase and is separate from LightsByName's DispId 5 on
        /// ApplicationClass.
        /// </summary>
        [DispId(5)]
        DateTime BuildDate
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
        }

        /// <summary>
        /// Hidden in the type library like its ApplicationClass counterpart, and still readable.
        /// </summary>
        [DispId(6)]
        string OperatingSystem
        {
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(7)]
        string Copyright
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
