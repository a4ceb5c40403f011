/*
 * Connects managed event handlers to the COM server's connection point, using one advised sink per
 * handler. Each add_ method takes the object's monitor and, if needed, calls Init to find the
 * connection point through a weakly held container. It then advises a fresh
 * _IApplicationEvents_SinkHelper that carries only that handler and records it in a list shared by
 * all three events. Each remove_ method finds the first helper holding an equal delegate and
 * unadvises its cookie. If that was the last helper, it releases the connection point so the next
 * add starts over with Init. Dispose unadvises every remaining sink under the same lock.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace PRIRORIO.ADRS1345
{
    internal sealed partial class _IApplicationEvents_EventProvider : _IApplicationEvents_Event, IDisposable
    {
        /// <summary>
        /// The cast throws InvalidCastException if the object is not an IConnectionPointContainer.
        /// Holding the container through a WeakReference means this provider does not keep the COM
        /// wrapper alive.
        /// </summary>
        public _IApplicationEvents_EventProvider(object RCWConnPtCont)
        {
            m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer)RCWConnPtCont, false);
        }

        public void add_ScrollToPosition(_IApplicationEvents_ScrollToPositionEventHandler pDelegate)
        {
            _IApplicationEvents_SinkHelper myHelper;
            int dwCookie;
            // locked records whether Monitor.Enter actually took the lock, so finally releases it
            // only in that case.
            bool locked = false;

            try
            {
                Monitor.Enter(this, ref locked);
                // m_ConnectionPoint is null before the first subscription and again after the last
                // removal or Dispose; in those states Init runs and a new list is created.
                if (m_ConnectionPoint == null)
                {
                    Init();
                }

                // Each handler gets its own sink and cookie, so removing one handler unadvises
                // just that connection.
                myHelper = new _IApplicationEvents_SinkHelper();

                // Register for the event.
                dwCookie = 0;
                // Advise gives the sink to the server and returns the cookie that Unadvise needs
                // later. If Advise throws, the helper is never added to the list.
                m_ConnectionPoint.Advise(myHelper, out dwCookie);
                myHelper.m_dwCookie = dwCookie;
                myHelper.m_ScrollToPositionDelegate = pDelegate;
                m_aEventSinkHelpers.Add(myHelper);
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(this);
                }
            }
        }

        public void remove_ScrollToPosition(_IApplicationEvents_ScrollToPositionEventHandler pDelegate)
        {
            bool locked = false;

            try
            {
                Monitor.Enter(this, ref locked);
                // The list is null when nothing is subscribed, so removing a handler that was
                // never added, or removing after the last one, does nothing.
                if (m_aEventSinkHelpers != null)
                {
                    // count is read before RemoveAt, so count <= 1 means the removed helper was
                    // the only one. Example: with [A], count is 1, A is removed and the connection
                    // point is released. With [A, B], count is 2 and it stays. Helpers for all
                    // three events are counted together.
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _IApplicationEvents_SinkHelper helper = (_IApplicationEvents_SinkHelper)m_aEventSinkHelpers[i];
                        // The null check skips helpers added for the other two events.
                        // Delegate.Equals matches the same target and method, so a handler added
                        // twice needs two removes; break stops after the first match.
                        if ((helper.m_ScrollToPositionDelegate != null) && helper.m_ScrollToPositionDelegate.Equals(pDelegate))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                // Releasing the wrapper and nulling both fields returns the
                                // provider to its initial state.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same steps as add_ScrollToPosition, storing the handler in the helper's ScrollToExtents
        /// slot.
        /// </summary>
        public void add_ScrollToExtents(_IApplicationEvents_ScrollToExtentsEventHandler pDelegate)
        {
            _IApplicationEvents_SinkHelper myHelper;
            int dwCookie;
            bool locked = false;

            try
            {
                Monitor.Enter(this, ref locked);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }

                myHelper = new _IApplicationEvents_SinkHelper();

                // Register for the event.
                dwCookie = 0;
                m_ConnectionPoint.Advise(myHelper, out dwCookie);
                myHelper.m_dwCookie = dwCookie;
                myHelper.m_ScrollToExtentsDelegate = pDelegate;
                m_aEventSinkHelpers.Add(myHelper);
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same search and teardown as remove_ScrollToPosition, matching on
        /// m_ScrollToExtentsDelegate.
        /// </summary>
        public void remove_ScrollToExtents(_IApplicationEvents_ScrollToExtentsEventHandler pDelegate)
        {
            bool locked = false;

            try
            {
                Monitor.Enter(this, ref locked);
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _IApplicationEvents_SinkHelper helper = (_IApplicationEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if ((helper.m_ScrollToExtentsDelegate != null) && helper.m_ScrollToExtentsDelegate.Equals(pDelegate))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same steps as add_ScrollToPosition, storing the handler in the helper's OnDataChanged
        /// slot.
        /// </summary>
        public void add_OnDataChanged(_IApplicationEvents_OnDataChangedEventHandler pDelegate)
        {
            _IApplicationEvents_SinkHelper myHelper;
            int dwCookie;
            bool locked = false;

            try
            {
                Monitor.Enter(this, ref locked);
                if (m_ConnectionPoint == null)
                {
                    Init();
                }

                myHelper = new _IApplicationEvents_SinkHelper();

                // Register for the event.
                dwCookie = 0;
                m_ConnectionPoint.Advise(myHelper, out dwCookie);
                myHelper.m_dwCookie = dwCookie;
                myHelper.m_OnDataChangedDelegate = pDelegate;
                m_aEventSinkHelpers.Add(myHelper);
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same search and teardown as remove_ScrollToPosition, matching on
        /// m_OnDataChangedDelegate.
        /// </summary>
        public void remove_OnDataChanged(_IApplicationEvents_OnDataChangedEventHandler pDelegate)
        {
            bool locked = false;

            try
            {
                Monitor.Enter(this, ref locked);
                if (m_aEventSinkHelpers != null)
                {
                    int count = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _IApplicationEvents_SinkHelper helper = (_IApplicationEvents_SinkHelper)m_aEventSinkHelpers[i];
                        if ((helper.m_OnDataChangedDelegate != null) && helper.m_OnDataChangedDelegate.Equals(pDelegate))
                        {
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Callers hold the monitor. It looks up the connection point for the interface id built
        /// from the byte table, then starts an empty helper list. A failing HRESULT from
        /// FindConnectionPoint surfaces as an exception before either field is set, so the next add
        /// tries Init again.
        /// </summary>
        private void Init()
        {
            IConnectionPoint pCP = null;
            Guid pCPGuid = new Guid(new byte[] { 0x47, 0xcb, 0xf9, 0xd7, 0xfe, 20, 0x11, 0x4d, 0x86, 60, 0x19, 0x43, 0xbc, 0x83, 0x99, 0xe2 });

            ((IConnectionPointContainer)m_wkConnectionPointContainer.Target).FindConnectionPoint(ref pCPGuid, out pCP);
            m_ConnectionPoint = pCP;
            m_aEventSinkHelpers = new ArrayList();
        }

        // _IApplicationEvents_Event: each event forwards to its add_ and remove_ method above.

        event _IApplicationEvents_ScrollToPositionEventHandler _IApplicationEvents_Event.ScrollToPosition
        {
            add { add_ScrollToPosition(value); }
            remove { remove_ScrollToPosition(value); }
        }

        event _IApplicationEvents_ScrollToExtentsEventHandler _IApplicationEvents_Event.ScrollToExtents
        {
            add { add_ScrollToExtents(value); }
            remove { remove_ScrollToExtents(value); }
        }

        event _IApplicationEvents_OnDataChangedEventHandler _IApplicationEvents_Event.OnDataChanged
        {
            add { add_OnDataChanged(value); }
            remove { remove_OnDataChanged(value); }
        }

        public void Dispose()
        {
            // lock(this) takes the same monitor as the add_ and remove_ methods, so subscriptions
            // cannot change during teardown.
            lock (this)
            {
                // With nothing subscribed the connection point is already null, and only the calls
                // after the lock run.
                if (this.m_ConnectionPoint != null)
                {
                    // Every remaining sink is unadvised by its cookie while the connection point
                    // is still held, then the connection point is released.
                    foreach (_IApplicationEvents_SinkHelper sink in this.m_aEventSinkHelpers)
                        this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            // Takes the object off the finalization queue once teardown is done.
            GC.SuppressFinalize(this);
        }

        // Fields
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means not connected. add_ methods test this field and remove_ methods test the
        /// list; both are set and cleared together.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Weak, so the provider does not extend the container's lifetime.
        /// </summary>
        private WeakReference m_wkConnectionPointContainer;
    }
}
