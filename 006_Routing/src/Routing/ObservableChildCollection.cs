/*
 * Extends an observable collection so that property changes on its items are re-raised as one
 * ChildPropertyChanged event carrying the item and the property name. OnCollectionChanged
 * subscribes items as they arrive and unsubscribes them as they leave. ClearItems unsubscribes
 * everything before clearing. AddRange adds many items while holding back the per-item
 * notifications, then announces a single Reset.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System;

namespace Routing
{
	[ComVisible(false)]
	public class ObservableChildCollection<T> : ObservableCollection<T>
	{
		/// <summary>
		/// While set, only the notification to collection listeners is skipped; item subscription
		/// in OnCollectionChanged still runs.
		/// </summary>
		private bool suppressNotification = false;

		public event ChildPropertyChangedHandler ChildPropertyChanged;

		public ObservableChildCollection()
		{
		}

		private void RaiseChildPropertyChanged(object sender, string propertyName)
		{
			if (ChildPropertyChanged != null)
			{
				ChildPropertyChanged(new ChildPropertyChangedEventArgs(sender, propertyName));
			}
		}

		protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (!suppressNotification)
			{
				base.OnCollectionChanged(e);
			}
			// Add and Replace subscribe new items, Remove and Replace unsubscribe old items; Reset
			// leaves item handlers as they are (ClearItems unsubscribes before clearing).
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				System.Collections.IEnumerator enumerator = e.NewItems.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						if (enumerator.Current is INotifyPropertyChanged)
						{
							(enumerator.Current as INotifyPropertyChanged).PropertyChanged += OnChildPropertyChanged;
						}
					}
					// Add and Remove are exclusive actions, so the method can end here unless this is a Replace.
					if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
					{
						return;
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				System.Collections.IEnumerator enumerator2 = e.OldItems.GetEnumerator();
				try
				{
					while (enumerator2.MoveNext())
					{
						if (enumerator2.Current is INotifyPropertyChanged)
						{
							(enumerator2.Current as INotifyPropertyChanged).PropertyChanged -= OnChildPropertyChanged;
						}
					}
					// Reached only for Remove and Replace; the finally block still disposes the
					// enumerator before the method returns.
					return;
				}
				finally
				{
					IDisposable disposable2 = enumerator2 as IDisposable;
					if (disposable2 != null)
					{
						disposable2.Dispose();
					}
				}
			}
		}

		private void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaiseChildPropertyChanged(sender, e.PropertyName);
		}

		/// <summary>
		/// A Reset carries no old items, so handlers must be removed here while the items are still
		/// reachable, or cleared items would keep raising ChildPropertyChanged.
		/// </summary>
		protected override void ClearItems()
		{
			foreach (T item in Items)
			{
				INotifyPropertyChanged notifier = item as INotifyPropertyChanged;
				if (notifier != null)
				{
					notifier.PropertyChanged -= OnChildPropertyChanged;
				}
			}
			base.ClearItems();
		}

		/// <summary>
		/// Adding three items calls Add three times, each subscribing its item without telling
		/// listeners, and then one Reset is raised. If enumerating items throws, the items added so
		/// far stay in the collection and no Reset is raised.
		/// </summary>
		public void AddRange(System.Collections.Generic.IEnumerable<T> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException(ResourceStrings.GetString(48420));
			}
			// The flag is cleared even if enumerating items throws.
			suppressNotification = true;
			try
			{
				using (System.Collections.Generic.IEnumerator<T> enumerator = items.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						T item = enumerator.Current;
						base.Add(item);
					}
				}
			}
			finally
			{
				suppressNotification = false;
			}
			OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
		}

		[ComVisible(false)]
		public class ChildPropertyChangedEventArgs : EventArgs
		{
			private object childElement;

			private string propertyName;

			public object ChildElement
			{
				get
				{
					return childElement;
				}
				set
				{
					childElement = value;
				}
			}

			public string PropertyName
			{
				get
				{
					return propertyName;
				}
				set
				{
					propertyName = value;
				}
			}

			public ChildPropertyChangedEventArgs(object childElement, string propertyName)
			{
				ChildElement = childElement;
				PropertyName = propertyName;
			}
		}

		[ComVisible(false)]
		public delegate void ChildPropertyChangedHandler(ChildPropertyChangedEventArgs e);
	}
}
