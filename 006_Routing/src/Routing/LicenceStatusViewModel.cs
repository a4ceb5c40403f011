/*
 * Shows the current licence in a WPF view: it reads the licence from the licence manager and
 * reduces it to a private state. That state drives a localized description, while the licence
 * flags drive an alert flag and a list of licensed component names. The main constructor fills the
 * component list and then subscribes to the manager's licence-changed event, which raises change
 * notifications and rebuilds the list. The check and refresh methods reactivate the licence and
 * store any non-null result back as the manager's current licence, reporting progress through a
 * busy flag and a result message. The parameterless constructor only fills sample data in design
 * mode.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using OBBEBEX.Enums;

namespace Routing
{
	/// <summary>
	/// Keeps this type hidden from COM clients.
	/// </summary>
	[ComVisible(false)]
	public class LicenceStatusViewModel : System.ComponentModel.INotifyPropertyChanged
	{
		private LicenseManager _licenseManager;
		private StatusViewModel _statusViewModel;
		private bool _checkBusy;
		/// <summary>
		/// Read by the demo branches of LicenceDescription; when true they show fixed text instead
		/// of the expiry-date text.
		/// </summary>
		private bool _cyrotoNagShutdown;
		private bool _hasResultMessage;
		private string _resultHeadline;
		private string _resultMessage;
		/// <summary>
		/// Created eagerly so the design-time constructor and UpdateComponents can add items
		/// without a null check.
		/// </summary>
		private ObservableCollection<string> _components = new ObservableCollection<string>();
		private bool _isEnabled = true;

		/// <summary>
		/// Both arguments and the manager's current licence must be non-null, because
		/// UpdateComponents reads licence flags immediately, before the event subscription is made.
		/// </summary>
		public LicenceStatusViewModel(LicenseManager licenseManager, StatusViewModel statusViewModel)
		{
			_licenseManager = licenseManager;
			_statusViewModel = statusViewModel;
			UpdateComponents();
			_licenseManager.LicenceChanged += OnLicenceChanged;
		}

		/// <summary>
		/// Outside design mode this leaves the manager null, so only the field-backed properties
		/// can be used on such an instance.
		/// </summary>
		public LicenceStatusViewModel()
		{
			if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new DependencyObject()))
			{
				ShowResultMessage(ResourceStrings.GetString(13865), ResourceStrings.GetString(13896));
				Components.Add(ResourceStrings.GetString(11760));
				Components.Add(ResourceStrings.GetString(11799));
				Components.Add(ResourceStrings.GetString(11830));
				Components.Add(ResourceStrings.GetString(11861));
				Components.Add(ResourceStrings.GetString(11915));
				Components.Add(ResourceStrings.GetString(6851));
				Components.Add(ResourceStrings.GetString(11886));
			}
		}

		#region Private methods

		/// <summary>
		/// Refills the existing collection in place, so views bound to this instance see item
		/// changes rather than a new collection. Entries follow the order of the checks: a licence
		/// with only AutoRouting and TimeZones set yields two entries in that order. The Any check
		/// skips a Clear on an empty list.
		/// </summary>
		private void UpdateComponents()
		{
			var licence = _licenseManager.CurrentLicence;
			if (Components.Any())
			{
				Components.Clear();
			}

			if (licence.WeatherIceAndLow)
			{
				Components.Add(ResourceStrings.GetString(11760));
			}

			if (licence.WeatherSeaIce)
			{
				Components.Add(ResourceStrings.GetString(11799));
			}

			if (licence.WeatherGeneral)
			{
				Components.Add(ResourceStrings.GetString(11830));
			}

			if (licence.AutoRouting)
			{
				Components.Add(ResourceStrings.GetString(11861));
			}

			if (licence.GaldaNia)
			{
				Components.Add(ResourceStrings.GetString(11886));
			}

			if (licence.Environmental)
			{
				Components.Add(ResourceStrings.GetString(11915));
			}

			if (licence.AENP)
			{
				Components.Add(ResourceStrings.GetString(6851));
			}

			if (licence.NavAreas)
			{
				Components.Add(ResourceStrings.GetString(1861));
			}

			if (licence.PassagePlanning)
			{
				Components.Add(ResourceStrings.GetString(11942));
			}

			if (licence.WeatherRouteOptimization)
			{
				Components.Add(ResourceStrings.GetString(11975));
			}

			if (licence.LoadLines)
			{
				Components.Add(ResourceStrings.GetString(12028));
			}

			if (licence.TimeZones)
			{
				Components.Add(ResourceStrings.GetString(12049));
			}
		}

		#region Public properties

		public ObservableCollection<string> Components
		{
			get => _components;

			set
			{
				if (value == _components)
				{
					return;
				}

				_components = value;
				OnPropertyChanged(ResourceStrings.GetString(12068));
			}
		}

		private DateTime BuildDate => _licenseManager.CyrotoBuildDate;

		/// <summary>
		/// Parsed on every access by the Version(string) constructor, which throws on a malformed
		/// version string.
		/// </summary>
		private Version ApplicationVersion => new Version(_licenseManager.CyrotoVersion);

		public bool CheckBusy

		{
			get => _checkBusy;

			set
			{
				if (_checkBusy == value)
				{
					return;
				}

				_checkBusy = value;
				OnPropertyChanged(ResourceStrings.GetString(8301));
			}
		}

		private Licence Licence => _licenseManager.CurrentLicence;

		/// <summary>
		/// Precedence is not activated, then demo, then temporary, then subscription. A null
		/// licence counts as not activated. For a full subscription that is out of date, a build
		/// dated on or before the subscription expiry date still maps to SubscriptionInDate; a
		/// build dated one day after it maps to SubscriptionOutOfDate.
		/// </summary>
		private LicenceState State
		{
			get
			{
				if (Licence == null || !Licence.IsActivated)
				{
					return LicenceState.NotActivated;
				}

				if (Licence.IsDemo)
				{
					// Default shares the OutOfDate branch, so any other Expiry value is treated as
					// out of date.
					switch (Licence.LicenceExpiry)
					{
						case Expiry.InDate:
							return LicenceState.DemoInDate;
						case Expiry.Warning:
							return LicenceState.DemoWarning;
						default:
						case Expiry.OutOfDate:
							return LicenceState.DemoOutOfDate;
					}
				}

				if (Licence.IsTemporary)
				{
					switch (Licence.LicenceExpiry)
					{
						case Expiry.InDate:
							return LicenceState.TemporaryInDate;
						case Expiry.Warning:
							return LicenceState.TemporaryWarning;
						default:
						case Expiry.OutOfDate:
							return LicenceState.TemporaryOutOfDate;
					}
				}

				switch (Licence.SubscriptionExpiry)
				{
					case Expiry.InDate:
						return LicenceState.TemporaryInDate;
					case Expiry.Warning:
						return LicenceState.SubscriptionWarning;
					default:
					case Expiry.OutOfDate:
						return BuildDate.Date <= Licence.SubscriptionExpiryDate.Date ? LicenceState.SubscriptionInDate :
							LicenceState.SubscriptionOutOfDate;
				}
			}
		}

		/// <summary>
		/// Reads the raw expiry values, so it can be true while State reports SubscriptionInDate
		/// through the build-date comparison.
		/// </summary>
		public bool Alert => Licence != null && (Licence.LicenceExpiry != Expiry.InDate || Licence.SubscriptionExpiry != Expiry.InDate);

		public string LicenceDescription
		{
			get
			{
				// States without a case here (TemporaryInDate) fall through to the final return,
				// which picks the licence or subscription expiry date by IsTemporary.
				switch (State)
				{
					case LicenceState.NotActivated:
						return ResourceStrings.GetString(12089);
					case LicenceState.DemoOutOfDate:
						return ResourceStrings.GetString(12255);
					case LicenceState.DemoInDate:
					case LicenceState.DemoWarning:
						// Both demo states share one text, formatted with the licence expiry date
						// in the current culture.
						return CyrotoNagShutdown
							? ResourceStrings.GetString(12413)
							: string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(12510),
								Licence.LicenceExpiryDate);
					case LicenceState.SubscriptionInDate:
						return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(12577),
							Licence.SubscriptionExpiryDate);
					case LicenceState.SubscriptionWarning:
						return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(12779),
							Licence.SubscriptionExpiryDate);
					case LicenceState.TemporaryOutOfDate:
						return ResourceStrings.GetString(13017);
					case LicenceState.TemporaryWarning:
						return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(13189),
							Licence.LicenceExpiryDate);
					case LicenceState.SubscriptionOutOfDate:
						return string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(13387),
							Licence.SubscriptionExpiryDate);
				}

				return Licence.IsTemporary
					? string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(13639), Licence.LicenceExpiryDate)
					: string.Format(CultureInfo.CurrentCulture, ResourceStrings.GetString(13676), Licence.SubscriptionExpiryDate);
			}
		}

		public bool IsEnabled
		{
			get => _isEnabled;

			set
			{
				if (_isEnabled == value)
				{
					return;
				}

				_isEnabled = value;
				OnPropertyChanged(ResourceStrings.GetString(8484));
			}
		}

		public bool CyrotoNagShutdown
		{
			get => _cyrotoNagShutdown;

			set
			{
				// No equality check: every assignment raises the same two notifications that
				// OnLicenceChanged raises.
				_cyrotoNagShutdown = value;
				OnPropertyChanged(ResourceStrings.GetString(13739));
				OnPropertyChanged(ResourceStrings.GetString(8437));
			}
		}

		#endregion Public properties

		#region Commands

		/// <summary>
		/// Runs the access check only for an activated licence and does not force a refresh. A null
		/// result keeps the current licence. Any exception is only written to the crash log, so no
		/// result message appears. The finally block always clears the busy flag.
		/// </summary>
		internal async Task CheckLicenceAsync()
		{
			try
			{
				ClearResultMessage();
				CheckBusy = true;

				if (Licence.IsActivated)
				{
					await _statusViewModel.CheckAccessAsync(ResourceStrings.GetString(455107));
				}

				var licence = await Licence.ActivateAsync(BuildDate, ApplicationVersion, false);

				if (licence != null)
				{
					_licenseManager.CurrentLicence = licence;
				}
			}
			catch (Exception ex)
			{
				CrashLogger.WriteToFile(ErrorReport.FromException(ResourceStrings.GetString(455243), ex));
			}
			finally
			{
				CheckBusy = false;
			}
		}

		/// <summary>
		/// Always runs the access check and passes forceRefresh through. A null result shows a
		/// message and keeps the current licence. A WebException shows its own message, while other
		/// exceptions are logged and shown in full. Being async void, callers cannot await it, so
		/// every failure is handled inside.
		/// </summary>
		internal async void RefreshLicence(bool forceRefresh = false)
		{
			try
			{
				ClearResultMessage();
				CheckBusy = true;

				await _statusViewModel.CheckAccessAsync(ResourceStrings.GetString(455107));

				var licence = await Licence.ActivateAsync(BuildDate, ApplicationVersion, forceRefresh);

				if (licence == null)
				{
					ShowResultMessage(ResourceStrings.GetString(455304),
						ResourceStrings.GetString(455335));
				}
				else
				{
					_licenseManager.CurrentLicence = licence;
				}
			}
			catch (WebException wex)
			{
				ShowResultMessage(
					ResourceStrings.GetString(455412), wex.Message);
			}
			catch (Exception ex)
			{
				CrashLogger.WriteToFile(ResourceStrings.GetString(455481),
					ex);
				ShowResultMessage(ResourceStrings.GetString(455522), ex.ToString());
			}
			finally
			{
				CheckBusy = false;
			}
		}

		#endregion Commands

		#endregion Private methods

		#region INotify

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			// The null-conditional call does nothing when no handler is attached.
			PropertyChanged?.Invoke(this,
				new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		#endregion INotify

		/// <summary>
		/// Hides the message before emptying its texts.
		/// </summary>
		private void ClearResultMessage()
		{
			HasResultMessage = false;
			ResultHeadline = "";
			ResultMessage = "";
		}

		/// <summary>
		/// Sets both texts before raising the flag, so bound text is already current when the
		/// visibility notification fires.
		/// </summary>
		internal void ShowResultMessage(string headline,
			string message)
		{
			ResultHeadline = headline;
			ResultMessage = message;
			HasResultMessage = true;
		}

		public bool HasResultMessage
		{
			get => _hasResultMessage;

			set
			{
				if (_hasResultMessage == value)
				{
					return;
				}

				_hasResultMessage = value;
				OnPropertyChanged(ResourceStrings.GetString(13776));
			}
		}

		public string ResultHeadline
		{
			get => _resultHeadline;

			set
			{
				if (_resultHeadline == value)
				{
					return;
				}

				_resultHeadline = value;
				OnPropertyChanged(ResourceStrings.GetString(13809));
			}
		}

		public string ResultMessage
		{
			get => _resultMessage;

			set
			{
				if (_resultMessage == value)
				{
					return;
				}

				_resultMessage = value;
				OnPropertyChanged(ResourceStrings.GetString(13838));
			}
		}

		/// <summary>
		/// Ignores its argument and re-reads the licence through the manager for the notifications
		/// and the component rebuild.
		/// </summary>
		private void OnLicenceChanged(Licence licence)
		{
			OnPropertyChanged(ResourceStrings.GetString(13739));
			OnPropertyChanged(ResourceStrings.GetString(8437));
			UpdateComponents();
		}

		/// <summary>
		/// Used only by State and LicenceDescription to choose the description text.
		/// </summary>
		private enum LicenceState
		{
			NotActivated,
			DemoInDate,
			DemoOutOfDate,
			DemoWarning,
			TemporaryInDate,
			SubscriptionInDate,
			SubscriptionWarning,
			TemporaryOutOfDate,
			TemporaryWarning,
			SubscriptionOutOfDate
		}
	}
}
