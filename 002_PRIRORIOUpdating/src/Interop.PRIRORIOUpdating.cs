/*
 * Connects managed event handlers to the COM connection-point events of two outgoing interfaces,
 * and declares the COM classes and interfaces that raise those events. Each event provider keeps
 * the source object as an IConnectionPointContainer and finds its connection point on the first
 * subscription. It then creates one sink helper per subscribed handler, advises that sink, and
 * keeps it with its cookie in a list. The COM source calls every advised sink for every event.
 * Each sink forwards the call only to the one delegate slot the provider filled in. Removing a
 * handler unadvises the first sink that holds it, and the connection point is released when the
 * list has no sinks left.
 */
namespace PRIRORIO.Updating
{
	/// <summary>
	/// Only the provider creates instances, one per subscription, and it fills exactly one delegate
	/// field. When an event fires, every advised sink is called, but only the sinks whose field for
	/// that event is set do anything. ClassInterfaceType.None stops a class interface from being
	/// exposed, so COM sees only the _IUpdateEvents implementation.
	/// </summary>
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None), System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed class _IUpdateEvents_SinkHelper : _IUpdateEvents
	{
		/// <summary>
		/// The delegate fields are public so the provider can fill the slot after Advise. A field
		/// left null makes the matching event method do nothing.
		/// </summary>
		public _IUpdateEvents_OnDataChange_LightsEventHandler m_OnDataChange_LightsDelegate;

		public _IUpdateEvents_OnDataChange_ADRS6EventHandler m_OnDataChange_ADRS6Delegate;

		public _IUpdateEvents_OnLicenceChangeEventHandler m_OnLicenceChangeDelegate;

		public _IUpdateEvents_OnNewsChangeEventHandler m_OnNewsChangeDelegate;

		public _IUpdateEvents_OnDataChange_ADRS2EventHandler m_OnDataChange_ADRS2Delegate;

		public _IUpdateEvents_OnDataChange_ADRS1345EventHandler m_OnDataChange_ADRS1345Delegate;

		public _IUpdateEvents_OnDataChange_TotalTideEventHandler m_OnDataChange_TotalTideDelegate;

		/// <summary>
		/// Cookie returned by IConnectionPoint.Advise for this sink. Unadvise needs the same value,
		/// so it must be kept as long as the sink is advised. It is 0 until the provider assigns
		/// it.
		/// </summary>
		public int m_dwCookie;

		/// <summary>
		/// Called by the COM source on every advised sink. Only a sink subscribed to this event has
		/// the field set, so the others return without effect.
		/// </summary>
		public void OnDataChange_Lights()
		{
			if ((m_OnDataChange_LightsDelegate != null)) {
				m_OnDataChange_LightsDelegate();
				return;
			}
		}

		public void OnDataChange_ADRS6()
		{
			if ((m_OnDataChange_ADRS6Delegate != null)) {
				m_OnDataChange_ADRS6Delegate();
				return;
			}
		}

		/// <summary>
		/// Same forwarding rule as the other event methods: a call reaches a handler only through
		/// the sink created for it by add_OnLicenceChange.
		/// </summary>
		public void OnLicenceChange()
		{
			if ((m_OnLicenceChangeDelegate != null)) {
				m_OnLicenceChangeDelegate();
				return;
			}
		}

		public void OnNewsChange()
		{
			if ((m_OnNewsChangeDelegate != null)) {
				m_OnNewsChangeDelegate();
				return;
			}
		}

		/// <summary>
		/// The constructor is internal, so sinks are built only inside this assembly. All slots
		/// start null and the cookie starts at 0, so a fresh sink forwards nothing until the
		/// provider fills one slot.
		/// </summary>
		internal _IUpdateEvents_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_OnDataChange_LightsDelegate = null;
			this.m_OnDataChange_ADRS6Delegate = null;
			this.m_OnLicenceChangeDelegate = null;
			this.m_OnNewsChangeDelegate = null;
			this.m_OnDataChange_ADRS2Delegate = null;
			this.m_OnDataChange_ADRS1345Delegate = null;
			this.m_OnDataChange_TotalTideDelegate = null;
		}

		public void OnDataChange_ADRS2()
		{
			if ((m_OnDataChange_ADRS2Delegate != null)) {
				m_OnDataChange_ADRS2Delegate();
				return;
			}
		}

		public void OnDataChange_ADRS1345()
		{
			if ((m_OnDataChange_ADRS1345Delegate != null)) {
				m_OnDataChange_ADRS1345Delegate();
				return;
			}
		}

		public void OnDataChange_TotalTide()
		{
			if ((m_OnDataChange_TotalTideDelegate != null)) {
				m_OnDataChange_TotalTideDelegate();
				return;
			}
		}
	}

	internal sealed partial class _IUpdateEvents_EventProvider : _IUpdateEvents_Event, System.IDisposable
	{
		/// <summary>
		/// Set once by the constructor. Init uses it to look up the connection point again after
		/// each full release.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// The sinks that are currently advised, in subscription order, shared by all seven events.
		/// It is null before the first add and after the last removal or Dispose. The remove
		/// methods test for that null.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;

		/// <summary>
		/// Null means there is no live subscription. The add methods use that to decide whether to
		/// call Init. It is set and cleared together with m_aEventSinkHelpers.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Asks the container for the connection point whose IID is built from the byte array, then
		/// starts an empty sink list. If FindConnectionPoint fails, the failing HRESULT surfaces as
		/// an exception before the assignment. m_ConnectionPoint then stays null, so the next add
		/// tries Init again.
		/// </summary>
		private void Init()
		{
			System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint = null;
			// Guid(byte[]) needs exactly 16 bytes. Advise queries each sink for this interface, so
			// the IID must match the interface _IUpdateEvents_SinkHelper implements.
			System.Guid tmp_uuid = new System.Guid(new byte[] { 97, 38, 172, 32, 170, 119, 103, 64, 130, 188, 186, 131, 147, 160, 7, 212 });
			m_ConnectionPointContainer.FindConnectionPoint(ref tmp_uuid, out tmp_ConnectionPoint);
			m_ConnectionPoint = tmp_ConnectionPoint;
			// A new list on every Init means sinks from before a release are never reused.
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Every call advises a new sink, even for a handler that is already subscribed. Adding the
		/// same handler twice gives two sinks, so it runs twice per event and needs two removes. If
		/// Advise throws, the sink is not added to the list, but the connection point from Init
		/// stays held.
		/// </summary>
		public void add_OnDataChange_Lights(_IUpdateEvents_OnDataChange_LightsEventHandler handler)
		{
			// Locking on this serialises all add, remove and Dispose calls, because they share the
			// list and the connection point.
			lock (this) {
				if ((m_ConnectionPoint == null)) {
					Init();
				}
				_IUpdateEvents_SinkHelper SinkHelper = new _IUpdateEvents_SinkHelper();
				int tmp_dwCookie = 0;
				// The source keeps a reference to the sink from here on. The delegate is assigned
				// on the next lines, so an event arriving in between finds a null slot and is
				// ignored.
				m_ConnectionPoint.Advise(SinkHelper, out tmp_dwCookie);
				SinkHelper.m_dwCookie = tmp_dwCookie;
				SinkHelper.m_OnDataChange_LightsDelegate = handler;
				m_aEventSinkHelpers.Add(SinkHelper);
			}
		}

		/// <summary>
		/// Finds the first sink whose Lights slot equals handler. Delegate Equals compares target
		/// and method. Sinks made for other events have null in this slot and are skipped. If there
		/// is no match, or the list is null, nothing changes.
		/// </summary>
		public void remove_OnDataChange_Lights(_IUpdateEvents_OnDataChange_LightsEventHandler handler)
		{
			lock (this) {
				if ((m_aEventSinkHelpers != null)) {
					// The count is taken before RemoveAt. A value of 1 therefore means the list is
					// now empty.
					int tmp_Count = m_aEventSinkHelpers.Count;

					for (int tmp_Index = 0; (tmp_Index < tmp_Count); tmp_Index++) {
						_IUpdateEvents_SinkHelper SinkHelper = ((_IUpdateEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
						if (((SinkHelper.m_OnDataChange_LightsDelegate != null)
									&& System.Convert.ToBoolean(SinkHelper.m_OnDataChange_LightsDelegate.Equals(handler)))) {
							// The sink is removed from the list first, then unadvised with the
							// cookie saved when it was added.
							m_aEventSinkHelpers.RemoveAt(tmp_Index);
							m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
							// The test counts sinks for all seven events, not only Lights.
							// Example: with one Lights sink and one News sink, tmp_Count is 2 and
							// the connection point stays. Once the News sink is removed too,
							// tmp_Count is 1, the point is released, both fields become null, and
							// the next add calls Init again.
							if ((tmp_Count <= 1)) {
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							// One call removes one subscription. Stopping here also avoids reading
							// indices that RemoveAt has shifted.
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Works like add_OnDataChange_Lights but fills the ADRS6 slot, which is the field
		/// remove_OnDataChange_ADRS6 compares against.
		/// </summary>
		public void add_OnDataChange_ADRS6(_IUpdateEvents_OnDataChange_ADRS6EventHandler handler)
		{
			lock (this) {
				if ((m_ConnectionPoint == null)) {
					Init();
				}
				_IUpdateEvents_SinkHelper SinkHelper = new _IUpdateEvents_SinkHelper();
				int tmp_dwCookie = 0;
				m_ConnectionPoint.Advise(SinkHelper, out tmp_dwCookie);
				SinkHelper.m_dwCookie = tmp_dwCookie;
				SinkHelper.m_OnDataChange_ADRS6Delegate = handler;
				m_aEventSinkHelpers.Add(SinkHelper);
			}
		}

		/// <summary>
		/// Matches only on the ADRS6 slot. The last-sink test still counts the sinks of every event
		/// in the shared list.
		/// </summary>
		public void remove_OnDataChange_ADRS6(_IUpdateEvents_OnDataChange_ADRS6EventHandler handler)
		{
			lock (this) {
				if ((m_aEventSinkHelpers != null)) {
					int tmp_Count = m_aEventSinkHelpers.Count;

					for (int tmp_Index = 0; (tmp_Index < tmp_Count); tmp_Index++) {
						_IUpdateEvents_SinkHelper SinkHelper = ((_IUpdateEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
						if (((SinkHelper.m_OnDataChange_ADRS6Delegate != null)
									&& System.Convert.ToBoolean(SinkHelper.m_OnDataChange_ADRS6Delegate.Equals(handler)))) {
							m_aEventSinkHelpers.RemoveAt(tmp_Index);
							m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
							if ((tmp_Count <= 1)) {
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same lazy Init, Advise, then fill-slot order as the other add methods, storing the
		/// handler in the OnLicenceChange slot.
		/// </summary>
		public void add_OnLicenceChange(_IUpdateEvents_OnLicenceChangeEventHandler handler)
		{
			lock (this) {
				if ((m_ConnectionPoint == null)) {
					Init();
				}
				_IUpdateEvents_SinkHelper SinkHelper = new _IUpdateEvents_SinkHelper();
				int tmp_dwCookie = 0;
				m_ConnectionPoint.Advise(SinkHelper, out tmp_dwCookie);
				SinkHelper.m_dwCookie = tmp_dwCookie;
				SinkHelper.m_OnLicenceChangeDelegate = handler;
				m_aEventSinkHelpers.Add(SinkHelper);
			}
		}

		/// <summary>
		/// Removes the earliest sink whose OnLicenceChange slot equals handler, and releases the
		/// connection point when it was the only sink of any event.
		/// </summary>
		public void remove_OnLicenceChange(_IUpdateEvents_OnLicenceChangeEventHandler handler)
		{
			lock (this) {
				if ((m_aEventSinkHelpers != null)) {
					int tmp_Count = m_aEventSinkHelpers.Count;

					for (int tmp_Index = 0; (tmp_Index < tmp_Count); tmp_Index++) {
						_IUpdateEvents_SinkHelper SinkHelper = ((_IUpdateEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
						if (((SinkHelper.m_OnLicenceChangeDelegate != null)
									&& System.Convert.ToBoolean(SinkHelper.m_OnLicenceChangeDelegate.Equals(handler)))) {
							m_aEventSinkHelpers.RemoveAt(tmp_Index);
							m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
							if ((tmp_Count <= 1)) {
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// The handler goes into the OnNewsChange slot of a new sink, so this sink reacts only to
		/// OnNewsChange calls from the source.
		/// </summary>
		public void add_OnNewsChange(_IUpdateEvents_OnNewsChangeEventHandler handler)
		{
			lock (this) {
				if ((m_ConnectionPoint == null)) {
					Init();
				}
				_IUpdateEvents_SinkHelper SinkHelper = new _IUpdateEvents_SinkHelper();
				int tmp_dwCookie = 0;
				m_ConnectionPoint.Advise(SinkHelper, out tmp_dwCookie);
				SinkHelper.m_dwCookie = tmp_dwCookie;
				SinkHelper.m_OnNewsChangeDelegate = handler;
				m_aEventSinkHelpers.Add(SinkHelper);
			}
		}

		/// <summary>
		/// Only sinks with a non-null OnNewsChange slot are compared, so handlers for other events
		/// are never removed by mistake.
		/// </summary>
		public void remove_OnNewsChange(_IUpdateEvents_OnNewsChangeEventHandler handler)
		{
			lock (this) {
				if ((m_aEventSinkHelpers != null)) {
					int tmp_Count = m_aEventSinkHelpers.Count;

					for (int tmp_Index = 0; (tmp_Index < tmp_Count); tmp_Index++) {
						_IUpdateEvents_SinkHelper SinkHelper = ((_IUpdateEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
						if (((SinkHelper.m_OnNewsChangeDelegate != null)
									&& System.Convert.ToBoolean(SinkHelper.m_OnNewsChangeDelegate.Equals(handler)))) {
							m_aEventSinkHelpers.RemoveAt(tmp_Index);
							m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
							if ((tmp_Count <= 1)) {
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Each ADRS2 subscription costs its own Advise and cookie, kept in the shared list until
		/// removed or disposed.
		/// </summary>
		public void add_OnDataChange_ADRS2(_IUpdateEvents_OnDataChange_ADRS2EventHandler handler)
		{
			lock (this) {
				if ((m_ConnectionPoint == null)) {
					Init();
				}
				_IUpdateEvents_SinkHelper SinkHelper = new _IUpdateEvents_SinkHelper();
				int tmp_dwCookie = 0;
				m_ConnectionPoint.Advise(SinkHelper, out tmp_dwCookie);
				SinkHelper.m_dwCookie = tmp_dwCookie;
				SinkHelper.m_OnDataChange_ADRS2Delegate = handler;
				m_aEventSinkHelpers.Add(SinkHelper);
			}
		}

		/// <summary>
		/// Removal for the ADRS2 slot. Like the others, it silently ignores a handler that was
		/// never added.
		/// </summary>
		public void remove_OnDataChange_ADRS2(_IUpdateEvents_OnDataChange_ADRS2EventHandler handler)
		{
			lock (this) {
				if ((m_aEventSinkHelpers != null)) {
					int tmp_Count = m_aEventSinkHelpers.Count;

					for (int tmp_Index = 0; (tmp_Index < tmp_Count); tmp_Index++) {
						_IUpdateEvents_SinkHelper SinkHelper = ((_IUpdateEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
						if (((SinkHelper.m_OnDataChange_ADRS2Delegate != null)
									&& System.Convert.ToBoolean(SinkHelper.m_OnDataChange_ADRS2Delegate.Equals(handler)))) {
							m_aEventSinkHelpers.RemoveAt(tmp_Index);
							m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
							if ((tmp_Count <= 1)) {
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores the handler in the ADRS1345 slot. Init runs only if no subscription of any event
		/// is live.
		/// </summary>
		public void add_OnDataChange_ADRS1345(_IUpdateEvents_OnDataChange_ADRS1345EventHandler handler)
		{
			lock (this) {
				if ((m_ConnectionPoint == null)) {
					Init();
				}
				_IUpdateEvents_SinkHelper SinkHelper = new _IUpdateEvents_SinkHelper();
				int tmp_dwCookie = 0;
				m_ConnectionPoint.Advise(SinkHelper, out tmp_dwCookie);
				SinkHelper.m_dwCookie = tmp_dwCookie;
				SinkHelper.m_OnDataChange_ADRS1345Delegate = handler;
				m_aEventSinkHelpers.Add(SinkHelper);
			}
		}

		/// <summary>
		/// Removes at most one ADRS1345 subscription per call.
		/// </summary>
		public void remove_OnDataChange_ADRS1345(_IUpdateEvents_OnDataChange_ADRS1345EventHandler handler)
		{
			lock (this) {
				if ((m_aEventSinkHelpers != null)) {
					int tmp_Count = m_aEventSinkHelpers.Count;

					for (int tmp_Index = 0; (tmp_Index < tmp_Count); tmp_Index++) {
						_IUpdateEvents_SinkHelper SinkHelper = ((_IUpdateEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
						if (((SinkHelper.m_OnDataChange_ADRS1345Delegate != null)
									&& System.Convert.ToBoolean(SinkHelper.m_OnDataChange_ADRS1345Delegate.Equals(handler)))) {
							m_aEventSinkHelpers.RemoveAt(tmp_Index);
							m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
							if ((tmp_Count <= 1)) {
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Last of the seven add methods. The pattern is identical, with the TotalTide slot.
		/// </summary>
		public void add_OnDataChange_TotalTide(_IUpdateEvents_OnDataChange_TotalTideEventHandler handler)
		{
			lock (this) {
				if ((m_ConnectionPoint == null)) {
					Init();
				}
				_IUpdateEvents_SinkHelper SinkHelper = new _IUpdateEvents_SinkHelper();
				int tmp_dwCookie = 0;
				m_ConnectionPoint.Advise(SinkHelper, out tmp_dwCookie);
				SinkHelper.m_dwCookie = tmp_dwCookie;
				SinkHelper.m_OnDataChange_TotalTideDelegate = handler;
				m_aEventSinkHelpers.Add(SinkHelper);
			}
		}

		/// <summary>
		/// TotalTide removal. When it removes the final sink, the next add of any event starts over
		/// with Init.
		/// </summary>
		public void remove_OnDataChange_TotalTide(_IUpdateEvents_OnDataChange_TotalTideEventHandler handler)
		{
			lock (this) {
				if ((m_aEventSinkHelpers != null)) {
					int tmp_Count = m_aEventSinkHelpers.Count;

					for (int tmp_Index = 0; (tmp_Index < tmp_Count); tmp_Index++) {
						_IUpdateEvents_SinkHelper SinkHelper = ((_IUpdateEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
						if (((SinkHelper.m_OnDataChange_TotalTideDelegate != null)
									&& System.Convert.ToBoolean(SinkHelper.m_OnDataChange_TotalTideDelegate.Equals(handler)))) {
							m_aEventSinkHelpers.RemoveAt(tmp_Index);
							m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
							if ((tmp_Count <= 1)) {
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		// _IUpdateEvents_Event: each event forwards to its add_ and remove_ method above.

		event _IUpdateEvents_OnDataChange_LightsEventHandler _IUpdateEvents_Event.OnDataChange_Lights
		{
			add { add_OnDataChange_Lights(value); }
			remove { remove_OnDataChange_Lights(value); }
		}

		event _IUpdateEvents_OnDataChange_ADRS6EventHandler _IUpdateEvents_Event.OnDataChange_ADRS6
		{
			add { add_OnDataChange_ADRS6(value); }
			remove { remove_OnDataChange_ADRS6(value); }
		}

		event _IUpdateEvents_OnLicenceChangeEventHandler _IUpdateEvents_Event.OnLicenceChange
		{
			add { add_OnLicenceChange(value); }
			remove { remove_OnLicenceChange(value); }
		}

		event _IUpdateEvents_OnNewsChangeEventHandler _IUpdateEvents_Event.OnNewsChange
		{
			add { add_OnNewsChange(value); }
			remove { remove_OnNewsChange(value); }
		}

		event _IUpdateEvents_OnDataChange_ADRS2EventHandler _IUpdateEvents_Event.OnDataChange_ADRS2
		{
			add { add_OnDataChange_ADRS2(value); }
			remove { remove_OnDataChange_ADRS2(value); }
		}

		event _IUpdateEvents_OnDataChange_ADRS1345EventHandler _IUpdateEvents_Event.OnDataChange_ADRS1345
		{
			add { add_OnDataChange_ADRS1345(value); }
			remove { remove_OnDataChange_ADRS1345(value); }
		}

		event _IUpdateEvents_OnDataChange_TotalTideEventHandler _IUpdateEvents_Event.OnDataChange_TotalTide
		{
			add { add_OnDataChange_TotalTide(value); }
			remove { remove_OnDataChange_TotalTide(value); }
		}

		/// <summary>
		/// The cast throws InvalidCastException if container does not implement
		/// IConnectionPointContainer. Nothing else is contacted until the first add.
		/// </summary>
		public _IUpdateEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
		}

		// IDisposable

		public void Dispose()
		{
			// Every sink still advised is unadvised and the connection point released here; the
			// Object.Finalize call through reflection and SuppressFinalize follow.
			lock (this)
			{
				// A null connection point means nothing is advised, so a second Dispose skips the
				// block. When it is non-null the list is also non-null, because Init sets both.
				if (this.m_ConnectionPoint != null)
				{
					// Each sink is unadvised with its own cookie. The container is still held, so
					// an add after Dispose calls Init and subscribes again.
					foreach (_IUpdateEvents_SinkHelper sink in this.m_aEventSinkHelpers)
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
	/// Sink for the three apply-data-updates events. Like the update sink, it is created per
	/// subscription with one slot filled, and it is exposed to COM only through
	/// _IApplyDataUpdatesEvents.
	/// </summary>
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None), System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
	public sealed class _IApplyDataUpdatesEvents_SinkHelper : _IApplyDataUpdatesEvents
	{
		public _IApplyDataUpdatesEvents_OnProgressEventHandler m_OnProgressDelegate;

		public _IApplyDataUpdatesEvents_OnErrorEventHandler m_OnErrorDelegate;

		public _IApplyDataUpdatesEvents_OnErrorQueryContinueEventHandler m_OnErrorQueryContinueDelegate;

		/// <summary>
		/// The cookie from Advise, kept so that remove and Dispose can unadvise this sink.
		/// </summary>
		public int m_dwCookie;

		/// <summary>
		/// cancel is ref on the COM side but out on the delegate, so the handler must assign it and
		/// that value goes back to the source. With no handler, cancel keeps the value the source
		/// passed in. i, n and s are passed through unchanged.
		/// </summary>
		public void OnProgress(int i, int n, string s, ref bool cancel)
		{
			if ((m_OnProgressDelegate != null)) {
				m_OnProgressDelegate(i, n, s, out cancel);
				return;
			}
		}

		/// <summary>
		/// Both strings are forwarded as given. Nothing is returned to the source.
		/// </summary>
		public void OnError(string s, string t)
		{
			if ((m_OnErrorDelegate != null)) {
				m_OnErrorDelegate(s, t);
				return;
			}
		}

		/// <summary>
		/// q follows the same ref-to-out rule as cancel: a handler's assignment reaches the source,
		/// and with no handler the incoming value is left as it is.
		/// </summary>
		public void OnErrorQueryContinue(string s, string t, ref bool q)
		{
			if ((m_OnErrorQueryContinueDelegate != null)) {
				m_OnErrorQueryContinueDelegate(s, t, out q);
				return;
			}
		}

		/// <summary>
		/// Starts with no slots and cookie 0. The provider assigns the cookie after Advise.
		/// </summary>
		internal _IApplyDataUpdatesEvents_SinkHelper()
		{
			this.m_dwCookie = 0;
			this.m_OnProgressDelegate = null;
			this.m_OnErrorDelegate = null;
			this.m_OnErrorQueryContinueDelegate = null;
		}
	}

	internal sealed partial class _IApplyDataUpdatesEvents_EventProvider : _IApplyDataUpdatesEvents_Event, System.IDisposable
	{
		/// <summary>
		/// Cast from the constructor argument and kept for every later Init.
		/// </summary>
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

		/// <summary>
		/// Shared by all three events. It is null whenever no subscription is live.
		/// </summary>
		private System.Collections.ArrayList m_aEventSinkHelpers;

		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Same lazy lookup as the update provider, with a different IID. A failed lookup leaves
		/// m_ConnectionPoint null so the next add retries.
		/// </summary>
		private void Init()
		{
			System.Runtime.InteropServices.ComTypes.IConnectionPoint tmp_ConnectionPoint = null;
			// This IID must match the interface _IApplyDataUpdatesEvents_SinkHelper implements, or
			// Advise fails its query on the sink.
			System.Guid tmp_uuid = new System.Guid(new byte[] { 235, 244, 29, 192, 1, 180, 198, 70, 145, 23, 63, 200, 124, 17, 69, 96 });
			m_ConnectionPointContainer.FindConnectionPoint(ref tmp_uuid, out tmp_ConnectionPoint);
			m_ConnectionPoint = tmp_ConnectionPoint;
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		/// <summary>
		/// A new sink is advised per call, so adding one handler twice makes it receive each
		/// progress call twice.
		/// </summary>
		public void add_OnProgress(_IApplyDataUpdatesEvents_OnProgressEventHandler handler)
		{
			lock (this) {
				if ((m_ConnectionPoint == null)) {
					Init();
				}
				_IApplyDataUpdatesEvents_SinkHelper SinkHelper = new _IApplyDataUpdatesEvents_SinkHelper();
				int tmp_dwCookie = 0;
				m_ConnectionPoint.Advise(SinkHelper, out tmp_dwCookie);
				SinkHelper.m_dwCookie = tmp_dwCookie;
				SinkHelper.m_OnProgressDelegate = handler;
				m_aEventSinkHelpers.Add(SinkHelper);
			}
		}

		/// <summary>
		/// Takes the first matching OnProgress sink out of the list before unadvising it. tmp_Count
		/// of 1 means it was the last sink of any of the three events.
		/// </summary>
		public void remove_OnProgress(_IApplyDataUpdatesEvents_OnProgressEventHandler handler)
		{
			lock (this) {
				if ((m_aEventSinkHelpers != null)) {
					int tmp_Count = m_aEventSinkHelpers.Count;

					for (int tmp_Index = 0; (tmp_Index < tmp_Count); tmp_Index++) {
						_IApplyDataUpdatesEvents_SinkHelper SinkHelper = ((_IApplyDataUpdatesEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
						if (((SinkHelper.m_OnProgressDelegate != null)
									&& System.Convert.ToBoolean(SinkHelper.m_OnProgressDelegate.Equals(handler)))) {
							m_aEventSinkHelpers.RemoveAt(tmp_Index);
							m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
							if ((tmp_Count <= 1)) {
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the OnError slot of a new sink after Advise.
		/// </summary>
		public void add_OnError(_IApplyDataUpdatesEvents_OnErrorEventHandler handler)
		{
			lock (this) {
				if ((m_ConnectionPoint == null)) {
					Init();
				}
				_IApplyDataUpdatesEvents_SinkHelper SinkHelper = new _IApplyDataUpdatesEvents_SinkHelper();
				int tmp_dwCookie = 0;
				m_ConnectionPoint.Advise(SinkHelper, out tmp_dwCookie);
				SinkHelper.m_dwCookie = tmp_dwCookie;
				SinkHelper.m_OnErrorDelegate = handler;
				m_aEventSinkHelpers.Add(SinkHelper);
			}
		}

		/// <summary>
		/// No-op when the list is null, meaning nothing was ever added or the last sink is already
		/// gone.
		/// </summary>
		public void remove_OnError(_IApplyDataUpdatesEvents_OnErrorEventHandler handler)
		{
			lock (this) {
				if ((m_aEventSinkHelpers != null)) {
					int tmp_Count = m_aEventSinkHelpers.Count;

					for (int tmp_Index = 0; (tmp_Index < tmp_Count); tmp_Index++) {
						_IApplyDataUpdatesEvents_SinkHelper SinkHelper = ((_IApplyDataUpdatesEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
						if (((SinkHelper.m_OnErrorDelegate != null)
									&& System.Convert.ToBoolean(SinkHelper.m_OnErrorDelegate.Equals(handler)))) {
							m_aEventSinkHelpers.RemoveAt(tmp_Index);
							m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
							if ((tmp_Count <= 1)) {
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Subscribes a handler whose out value is sent back to the source through the sink's ref
		/// parameter.
		/// </summary>
		public void add_OnErrorQueryContinue(_IApplyDataUpdatesEvents_OnErrorQueryContinueEventHandler handler)
		{
			lock (this) {
				if ((m_ConnectionPoint == null)) {
					Init();
				}
				_IApplyDataUpdatesEvents_SinkHelper SinkHelper = new _IApplyDataUpdatesEvents_SinkHelper();
				int tmp_dwCookie = 0;
				m_ConnectionPoint.Advise(SinkHelper, out tmp_dwCookie);
				SinkHelper.m_dwCookie = tmp_dwCookie;
				SinkHelper.m_OnErrorQueryContinueDelegate = handler;
				m_aEventSinkHelpers.Add(SinkHelper);
			}
		}

		/// <summary>
		/// Removes one OnErrorQueryContinue subscription and releases the connection point if the
		/// list is now empty.
		/// </summary>
		public void remove_OnErrorQueryContinue(_IApplyDataUpdatesEvents_OnErrorQueryContinueEventHandler handler)
		{
			lock (this) {
				if ((m_aEventSinkHelpers != null)) {
					int tmp_Count = m_aEventSinkHelpers.Count;

					for (int tmp_Index = 0; (tmp_Index < tmp_Count); tmp_Index++) {
						_IApplyDataUpdatesEvents_SinkHelper SinkHelper = ((_IApplyDataUpdatesEvents_SinkHelper)(m_aEventSinkHelpers[tmp_Index]));
						if (((SinkHelper.m_OnErrorQueryContinueDelegate != null)
									&& System.Convert.ToBoolean(SinkHelper.m_OnErrorQueryContinueDelegate.Equals(handler)))) {
							m_aEventSinkHelpers.RemoveAt(tmp_Index);
							m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
							if ((tmp_Count <= 1)) {
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		// _IApplyDataUpdatesEvents_Event: each event forwards to its add_ and remove_ method above.

		event _IApplyDataUpdatesEvents_OnProgressEventHandler _IApplyDataUpdatesEvents_Event.OnProgress
		{
			add { add_OnProgress(value); }
			remove { remove_OnProgress(value); }
		}

		event _IApplyDataUpdatesEvents_OnErrorEventHandler _IApplyDataUpdatesEvents_Event.OnError
		{
			add { add_OnError(value); }
			remove { remove_OnError(value); }
		}

		event _IApplyDataUpdatesEvents_OnErrorQueryContinueEventHandler _IApplyDataUpdatesEvents_Event.OnErrorQueryContinue
		{
			add { add_OnErrorQueryContinue(value); }
			remove { remove_OnErrorQueryContinue(value); }
		}

		/// <summary>
		/// Only stores the container. The connection point is found lazily by the first add.
		/// </summary>
		public _IApplyDataUpdatesEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
		}

		// IDisposable

		public void Dispose()
		{
			lock (this)
			{
				// Skipped when nothing is advised or Dispose already ran.
				if (this.m_ConnectionPoint != null)
				{
					foreach (_IApplyDataUpdatesEvents_SinkHelper sink in this.m_aEventSinkHelpers)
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
	/// The CLSID in Guid lets new create the COM object. ComSourceInterfaces names its outgoing
	/// interface, with the list ended by the double null. The extern members have no managed body,
	/// so every call goes to the COM object.
	/// </summary>
	[System.Runtime.InteropServices.ComImport,
		System.Runtime.InteropServices.Guid("0B61D2E6-98B3-42ED-AB84-A93AD2E4039D"),
		System.Runtime.InteropServices.ComSourceInterfaces("PRIRORIO.Updating._IApplyDataUpdatesEvents\0\0"),
		System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate),
		System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class ApplyDataUpdatesClass : PRIRORIO.Updating.IApplyDataUpdates, PRIRORIO.Updating.ApplyDataUpdates, PRIRORIO.Updating._IApplyDataUpdatesEvents_Event
	{
		/// <summary>
		/// Each DispId must equal the one on the same member of IApplyDataUpdates, because
		/// late-bound callers use the number, not the name. The string is passed in as a BSTR.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(1)]
		public virtual extern bool FromPath([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string updateFolderOrFile);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(3)]
		public virtual extern void StartWizard();

		/// <summary>
		/// message comes back as a BSTR, which the marshaller turns into a string and frees.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(4)]
		public virtual extern bool CheckPath([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string updateFolderOrFile, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string message);

		/// <summary>
		/// The extern events have no managed add or remove here.
		/// </summary>
		public virtual extern event _IApplyDataUpdatesEvents_OnProgressEventHandler OnProgress;

		public virtual extern event _IApplyDataUpdatesEvents_OnErrorEventHandler OnError;

		public virtual extern event _IApplyDataUpdatesEvents_OnErrorQueryContinueEventHandler OnErrorQueryContinue;
	}

	/// <summary>
	/// Because the interface is dual, callers can bind through the vtable, and the vtable order
	/// follows the order of declaration. Members must therefore not be reordered, and new ones go
	/// at the end.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("CB5D50D0-38BA-4122-A58E-3592DB02EE5B"), System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
	public interface IApplyDataUpdates
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(1)]
		bool FromPath([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string updateFolderOrFile);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(3)]
		void StartWizard();

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(4)]
		bool CheckPath([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string updateFolderOrFile, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string message);
	}

	/// <summary>
	/// Same dual rule as IApplyDataUpdates: DataUpdateRequest, DrawCertificate and DataUpdateStatus
	/// occupy consecutive vtable slots in that order.
	/// </summary>
	[System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("56BA48A0-CF96-4341-B541-F9D3D56177C1"), System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
	public interface IUpdateState
	{
		/// <summary>
		/// Both the argument and the result travel as BSTRs.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(2)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		string DataUpdateRequest([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string xmlLicenceAreaSet);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(3)]
		int DrawCertificate();

		/// <summary>
		/// XML of the installed products and their updated-to weeks. Added last, with a new DispId,
		/// as the type library is not at hand.
		/// </summary>
		[System.Runtime.InteropServices.DispId(4)]
		string DataUpdateStatus { [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(4)] get; }
	}

	/// <summary>
	/// COM class for IUpdateState that raises the seven _IUpdateEvents events. Its CLSID and source
	/// interface come from the attributes, as for ApplyDataUpdatesClass.
	/// </summary>
	[System.Runtime.InteropServices.ComImport,
		System.Runtime.InteropServices.Guid("C3F613D9-AF73-415C-AF92-E20803198242"),
		System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate),
		System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None),
		System.Runtime.InteropServices.ComSourceInterfaces("PRIRORIO.Updating._IUpdateEvents\0\0")]
	public class UpdateStateClass : PRIRORIO.Updating.IUpdateState, PRIRORIO.Updating.UpdateState, PRIRORIO.Updating._IUpdateEvents_Event
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(2)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
		public virtual extern string DataUpdateRequest([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string xmlLicenceAreaSet);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(3)]
		public virtual extern int DrawCertificate();

		/// <summary>
		/// The property and its getter both carry DispId 4, matching IUpdateState, so early-bound
		/// and late-bound reads reach the same member.
		/// </summary>
		[System.Runtime.InteropServices.DispId(4)]
		public virtual extern string DataUpdateStatus { [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(4)] get; }

		/// <summary>
		/// These extern events have no managed bodies. They mirror the seven sink methods of
		/// _IUpdateEvents_SinkHelper.
		/// </summary>
		public virtual extern event _IUpdateEvents_OnDataChange_LightsEventHandler OnDataChange_Lights;

		public virtual extern event _IUpdateEvents_OnDataChange_ADRS6EventHandler OnDataChange_ADRS6;

		public virtual extern event _IUpdateEvents_OnLicenceChangeEventHandler OnLicenceChange;

		public virtual extern event _IUpdateEvents_OnNewsChangeEventHandler OnNewsChange;

		public virtual extern event _IUpdateEvents_OnDataChange_ADRS2EventHandler OnDataChange_ADRS2;

		public virtual extern event _IUpdateEvents_OnDataChange_ADRS1345EventHandler OnDataChange_ADRS1345;

		public virtual extern event _IUpdateEvents_OnDataChange_TotalTideEventHandler OnDataChange_TotalTide;
	}

}
