/*
 * Declares managed bindings for a COM licence key manager and the plumbing that turns its
 * licence-change notifications into a .NET event. Calls on KeyManagerClass are carried out by the
 * COM runtime through its extern members. Subscribing through the event provider finds the source
 * object's connection point on first use, creates one sink helper per handler and advises the
 * connection point with it; the COM object then calls the sink's OnLicenceChange, which invokes
 * the stored delegate. The provider's sink list and connection point are shared state guarded by
 * locking on the provider, and removing the last handler or disposing releases the connection
 * point.
 */
namespace PRIRORIO.Licensing {
    
    
    /// <summary>
    /// Receives callbacks from the COM source object for one subscribed handler; with no class
    /// interface, COM sees only the _IKeyManagerEvents methods it implements.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class _IKeyManagerEvents_SinkHelper : _IKeyManagerEvents {
        
        /// <summary>
        /// Handler this sink forwards to; it is also the key remove_OnLicenceChange matches on,
        /// using delegate equality.
        /// </summary>
        public _IKeyManagerEvents_OnLicenceChangeEventHandler m_OnLicenceChangeDelegate;
        
        /// <summary>
        /// Cookie returned by Advise for this sink, which Unadvise needs to detach exactly this
        /// sink later.
        /// </summary>
        public int m_dwCookie;
        
        public void OnLicenceChange() {
            // Advise runs before the delegate is assigned, so a callback reaching the sink in that
            // gap finds null and does nothing.
            if ((this.m_OnLicenceChangeDelegate != null)) {
                this.m_OnLicenceChangeDelegate();
            }
        }
        
        internal _IKeyManagerEvents_SinkHelper() {
            this.m_dwCookie = 0;
            this.m_OnLicenceChangeDelegate = null;
        }
    }
    
    internal sealed partial class _IKeyManagerEvents_EventProvider : _IKeyManagerEvents_Event, System.IDisposable {
        
        /// <summary>
        /// Source object given to the constructor; only queried for a connection point, on the
        /// first subscription after the provider is created or emptied.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// One sink per subscription, in subscription order; null until the first add and again
        /// after the last handler is removed or Dispose runs.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null doubles as the "not initialised" flag: add_OnLicenceChange calls Init whenever it
        /// is null.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
            // The GUID built from these bytes selects which connection point the container
            // returns.
            System.Guid tempGuid = new System.Guid(new byte[] { 105, 30, 16, 47, 31, 116, 242, 77, 171, 153, 65, 158, 93, 222, 178, 160 });
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tempGuid, out tempConnectionPoint);
            this.m_ConnectionPoint = tempConnectionPoint;
            // Replaces any existing list, which is safe only because Init runs when the connection
            // point is null, and the list is then either unused or already cleared.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Every added handler gets its own sink and Advise call, so adding the same handler twice
        /// creates two sinks and it runs twice per notification.
        /// </summary>
        public void add_OnLicenceChange(_IKeyManagerEvents_OnLicenceChangeEventHandler handler) {
            // Locks on the provider itself, the same lock Dispose takes, so setup, list changes
            // and teardown cannot interleave.
            System.Threading.Monitor.Enter(this);
            try {
                if ((this.m_ConnectionPoint == null)) {
                    this.Init();
                }
                _IKeyManagerEvents_SinkHelper tempSinkHelper = new _IKeyManagerEvents_SinkHelper();
                int tempCookie = 0;
                this.m_ConnectionPoint.Advise(tempSinkHelper, out tempCookie);
                tempSinkHelper.m_dwCookie = tempCookie;
                tempSinkHelper.m_OnLicenceChangeDelegate = handler;
                this.m_aEventSinkHelpers.Add(tempSinkHelper);
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Removes only the first sink whose delegate equals the handler; an unknown handler, or a
        /// call after everything is released, changes nothing.
        /// </summary>
        public void remove_OnLicenceChange(_IKeyManagerEvents_OnLicenceChangeEventHandler handler) {
            System.Threading.Monitor.Enter(this);
            try {
                if ((this.m_aEventSinkHelpers != null)) {
                    int tempCount = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if ((0 < tempCount)) {
                        for (
                         ; (i < tempCount); 
                         i = (i + 1)) {
                            _IKeyManagerEvents_SinkHelper tempSinkHelper = ((_IKeyManagerEvents_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if (((tempSinkHelper.m_OnLicenceChangeDelegate != null) 
                                        && tempSinkHelper.m_OnLicenceChangeDelegate.Equals(handler))) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(tempSinkHelper.m_dwCookie);
                                // tempCount is the count before RemoveAt, so 1 means the list is
                                // now empty: the connection point is released and both fields
                                // reset, and the next add runs Init again.
                                if ((tempCount <= 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                // The loop must stop here, since RemoveAt shifted later entries
                                // and tempCount is stale.
                                break;
                            }
                        }
                    }
                }
            }
            finally {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Subscribing through the event interface routes into the locked add and remove methods
        /// above.
        /// </summary>
        event _IKeyManagerEvents_OnLicenceChangeEventHandler _IKeyManagerEvents_Event.OnLicenceChange {
            add {
                this.add_OnLicenceChange(value);
            }
            remove {
                this.remove_OnLicenceChange(value);
            }
        }
        
        /// <summary>
        /// The cast fails at construction if the object is not a connection point container; the
        /// connection point itself is looked up later, on the first subscription.
        /// </summary>
        public _IKeyManagerEvents_EventProvider(object connectionPointContainer) {
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(connectionPointContainer));
        }
        
        /// <summary>
        /// With no active subscription the connection point is null and only the finalisation steps
        /// run; otherwise every remaining sink is unadvised before the connection point is
        /// released.
        /// </summary>
        public void Dispose() {
            lock (this) {
                if (this.m_ConnectionPoint != null) {
                    foreach (_IKeyManagerEvents_SinkHelper sink in this.m_aEventSinkHelpers)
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
    /// COM interface of the key manager; callers going through IDispatch rely on the DispIds 1, 5,
    /// 7 and 8, which KeyManagerClass repeats so both views agree.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4288)))]
    [System.Runtime.InteropServices.GuidAttribute("7FCFDDE5-6F72-4B0C-9002-E6DDAFBCA5D3")]
    public interface IKeyManager {
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        bool RunWizard([System.Runtime.InteropServices.InAttribute()] int hWnd);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        void AddKey([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string key);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string ActivationRequest([System.Runtime.InteropServices.InAttribute()] bool bIsMain);
        
        /// <summary>
        /// XML of the licence state and its licensed areas. Added last, with a new DispId, as the
        /// type library is not at hand.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        string LicenceStatus {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }
    
    /// <summary>
    /// Coclass wrapper: its extern members have no managed body and are carried out by the COM
    /// interop runtime, and the source-interface attribute names _IKeyManagerEvents as the
    /// interface whose calls back the OnLicenceChange event.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("86C23757-8899-4CF8-8C85-FBC41D87D27D")]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute("PRIRORIO.Licensing._IKeyManagerEvents\0\0")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(((short)(0)))]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(2)))]
    public class KeyManagerClass : IKeyManager, KeyManager, _IKeyManagerEvents_Event {
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        public virtual extern bool RunWizard([System.Runtime.InteropServices.InAttribute()] int hWnd);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        public virtual extern void AddKey([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string key);
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string ActivationRequest([System.Runtime.InteropServices.InAttribute()] bool bIsMain);
        
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        public virtual extern string LicenceStatus {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(8)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        public virtual extern event _IKeyManagerEvents_OnLicenceChangeEventHandler OnLicenceChange;
    }
    
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(((short)(4096)))]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(((short)(2)))]
    [System.Runtime.InteropServices.GuidAttribute("2F101E69-741F-4DF2-AB99-419E5DDEB2A0")]
    public interface _IKeyManagerEvents {
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        void OnLicenceChange();
    }
    
    /// <summary>
    /// Handler type for licence changes; it takes no arguments, so a handler must query
    /// LicenceStatus to learn the new state, and it is not exposed to COM.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void _IKeyManagerEvents_OnLicenceChangeEventHandler();
}
