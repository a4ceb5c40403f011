/*
 * Tracks which components are busy and checks whether permit and provider data have changed since
 * a snapshot. A BusyScope adds an entry to BusyTracker when it is created and removes it when
 * disposed. Each add or remove sends a message through the WindowMessenger and raises BusyChanged
 * on the dispatcher captured when the tracker was built. UpdateTracker records the latest permit
 * expiry and each chart provider's update date, and HasNoChanges compares the current values
 * against that record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace Routing
{
	[ComVisible(false)]
	public class ExceptionHelper
	{
		/// <summary>
		/// For an AggregateException only its InnerException message is returned, so messages of
		/// any further inner exceptions are not included.
		/// </summary>
		public static string GetErrorMessage(Exception exception)
		{
			if (exception is AggregateException)
			{
				return (exception as AggregateException).InnerException.Message;
			}
			return exception.Message;
		}
	}

	internal class UpdateTracker
	{
		private bool isDefault = false;

		private DateTime? latestExpiry;

		private Dictionary<Guid, DateTime> providerUpdateDates = new Dictionary<Guid, DateTime>();

		/// <summary>
		/// A default-built tracker holds no snapshot, so HasNoChanges on it always returns false
		/// and callers treat the state as changed.
		/// </summary>
		public UpdateTracker()
		{
			isDefault = true;
			latestExpiry = null;
			providerUpdateDates = new Dictionary<Guid, DateTime>();
		}

		/// <summary>
		/// Providers whose document is not in the store are left out of the snapshot, so
		/// HasNoChanges later reports a change for them.
		/// </summary>
		internal UpdateTracker(PermitRegistry registry, List<IAsyncItem> items, DocumentStore store)
		{
			isDefault = false;
			latestExpiry = registry.GetLatestExpiry();
			foreach (Guid provider in GetProviders(items))
			{
				if (store.Exists(provider))
				{
					providerUpdateDates.Add(provider, store.GetDocument(provider).UpdateDate);
				}
			}
		}

		private static List<Guid> GetProviders(List<IAsyncItem> items)
		{
			return (from f in items where f is ChartSyncItem select ((ChartSyncItem)f).Provider).ToList<Guid>();
		}

		/// <summary>
		/// Returns true only when the expiry has not moved later and every current chart provider
		/// was recorded, still exists and has the same update date. If the registry now reports no
		/// expiry, the lifted comparison is false and checking continues. Providers recorded
		/// earlier but no longer in items are not examined.
		/// </summary>
		internal bool HasNoChanges(PermitRegistry registry, List<IAsyncItem> items, DocumentStore store)
		{
			if (isDefault)
			{
				return false;
			}
			if (!latestExpiry.HasValue)
			{
				return false;
			}
			DateTime? recordedExpiry = latestExpiry;
			DateTime? dateTime = registry.GetLatestExpiry();
			if (recordedExpiry < dateTime)
			{
				return false;
			}
			foreach (Guid key in GetProviders(items))
			{
				DateTime dateTime2;
				if (providerUpdateDates.TryGetValue(key, out dateTime2))
				{
					if (store.Exists(key))
					{
						dateTime = store.GetUpdateDate(key);
						DateTime value = dateTime2;
						if (dateTime == value)
						{
							continue;
						}
					}
				}
				return false;
			}
			return true;
		}
	}

	internal struct BusyStatus
	{
		private readonly ComponentKind classification;

		private readonly string description;

		public ComponentKind Classification
		{
			get
			{
				return classification;
			}
		}

		public string Description
		{
			get
			{
				return description;
			}
		}

		public BusyStatus(ComponentKind classification, string description)
		{
			this.classification = classification;
			this.description = description;
		}
	}

	/// <summary>
	/// Meant for a using block: construction marks the key busy and Dispose clears it. Scopes
	/// sharing a key share one entry, so disposing either one removes it.
	/// </summary>
	internal class BusyScope : IDisposable
	{
		private BusyTracker tracker;

		private ComponentKind classification;

		private string description;

		private object key;

		public BusyScope(BusyTracker tracker, ComponentKind classification, string description, object key)
		{
			this.tracker = tracker;
			this.classification = classification;
			this.description = description;
			this.key = key;
			tracker.UpdateEntry(this.classification, this.description, this.key, true);
		}

		public void Dispose()
		{
			tracker.UpdateEntry(classification, description, key, false);
		}
	}

	internal class BusyTracker
	{
		[ComVisible(false)]
		public delegate void BusyChangedHandler(object sender, ComponentKind classification, bool becomingBusy);

		public event BusyChangedHandler BusyChanged;

		public event BusyChangedHandler SharedPropertyChanged { add { BusyChanged += value; } remove { BusyChanged -= value; } }

		private readonly WindowMessenger messenger;

		/// <summary>
		/// Captured on the constructing thread, so BusyChanged handlers run on that thread and
		/// Invoke blocks the caller until they finish.
		/// </summary>
		private Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

		private System.Collections.Concurrent.ConcurrentDictionary<object, BusyStatus> entries = new System.Collections.Concurrent.ConcurrentDictionary<object, BusyStatus>();

		public BusyTracker(WindowMessenger messenger)
		{
			this.messenger = messenger;
		}

		/// <summary>
		/// A key already present keeps its first status, and removing an absent key does nothing,
		/// but the message and event are still sent in both cases.
		/// </summary>
		public void UpdateEntry(ComponentKind classification, string description, object key, bool busy)
		{
			if (busy)
			{
				entries.TryAdd(key, new BusyStatus(classification, description));
			}
			else
			{
				BusyStatus removed;
				entries.TryRemove(key, out removed);
			}
			messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(8777)).AddField(ResourceStrings.GetString(8792), busy).AddField(ResourceStrings.GetString(8801), description).AddField(ResourceStrings.GetString(8849), ResourceStrings.GetString(186)));
			RaiseBusyChanged(key, classification, busy);
		}

		public bool HasEntries()
		{
			return entries.Any();
		}

		public bool IsBusy(ComponentKind classification)
		{
			return entries.Where((KeyValuePair<object, BusyStatus> entry) => entry.Value.Classification == classification).Any<KeyValuePair<object, BusyStatus>>();
		}

		/// <summary>
		/// True when either classification has an entry; the second is checked only if the first
		/// has none.
		/// </summary>
		public bool IsBusy(ComponentKind first, ComponentKind second)
		{
			if (!IsBusy(first))
			{
				return IsBusy(second);
			}
			return true;
		}

		public WindowMessenger Freddie
		{
			get
			{
				return messenger;
			}
		}

		private void RaiseBusyChanged(object sender, ComponentKind classification, bool becomingBusy)
		{
			if (BusyChanged != null)
			{
				dispatcher.Invoke(BusyChanged, DispatcherPriority.Normal, sender, classification, becomingBusy);
			}
		}
	}
}
