/*
 * Drives a status tile for chart updates by watching a set of update-check items and, when they
 * report, working out on a worker task which text, download size, tooltip, confidence level and
 * tick or refresh icon to show. Each property setter goes through SetProperty, and each status
 * branch ends by raising Refreshed. When built with requireComplete, every supplied item must
 * report Completed before any refresh runs. RefreshStatus checks activation, permits, service,
 * authentication, change tracking and association in that order, stopping at the first failing
 * check. Apply hands a default ChartTask to the download handler supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using OBBEBEX;

namespace Routing {
    internal class UpdateStatus2 : NotifyPropertyChangedBase, IUpdateItem
	{
		#region EventsAndDelegates
		//***************************************************************************************

		public delegate void RefreshedHandler();
		/// <summary>
		/// Signature of the handler that Apply calls with ChartTask.CreateDefault().
		/// </summary>
		public delegate void DownloadRequestHandler(ChartTask chartTask);

		/// <summary>
		/// Raised at the end of RefreshStatus and of every Show method except ShowNoneAvailable,
		/// but not on the early return when nothing has changed. Handlers reached from
		/// RefreshStatus run on the Task.Run worker thread, not the caller's thread.
		/// </summary>
		public event RefreshedHandler Refreshed;
		public void RaiseRefreshed() {
			Refreshed?.Invoke();
		}

		//***************************************************************************************
        #endregion EventsAndDelegates

		#region InstanceValues
		//***************************************************************************************

		private readonly BusyTracker busyTracker;
		/// <summary>
		/// Tracker shared with other components; its BusyChanged event is subscribed in the
		/// constructor and feeds IsEnabled.
		/// </summary>
		public BusyTracker BusynessSharer { get { return busyTracker; } }

		private readonly DownloadRequestHandler startDownload;
		public DownloadRequestHandler StartDownload { get { return startDownload; } }

		private string toolTip;
		public string ToolTip { get { return toolTip; } set { SetProperty(ref toolTip, value, ResourceStrings.GetString(22436) /* ToolTip */); } }

		private bool busy;
		public bool Busy { get { return busy; } set { SetProperty(ref busy, value, ResourceStrings.GetString(4655) /* Busy */); } }

		private string smallText = string.Empty;
		public string SmallText { get { return smallText; } set { SetProperty(ref smallText, value, ResourceStrings.GetString(51209) /* SmallText */); } }

		private string downloadSize = string.Empty;
		public string DownloadSize { get { return downloadSize; } set { SetProperty(ref downloadSize, value, ResourceStrings.GetString(59517) /* DownloadSize */); } }

		/// <summary>
		/// Starts at Warning, so the tile shows a warning level until the first full refresh sets a
		/// real value.
		/// </summary>
		private OBBEBEX.Enums.UpdateConfidence updateConfidence = OBBEBEX.Enums.UpdateConfidence.Warning;
		public OBBEBEX.Enums.UpdateConfidence UpdateConfidence { get { return updateConfidence; } set { SetProperty(ref updateConfidence, value, ResourceStrings.GetString(51228) /* UpdateConfidence */); } }

		private bool showTick;
		public bool ShowTick { get { return showTick; } set { SetProperty(ref showTick, value, ResourceStrings.GetString(59542) /* ShowTick */); } }

		private bool showRefresh;
		public bool ShowRefresh { get { return showRefresh; } set { SetProperty(ref showRefresh, value, ResourceStrings.GetString(59559) /* ShowRefresh */); } }

		//***************************************************************************************
        #endregion

		#region Ctors
		//***************************************************************************************

        public UpdateStatus2() {
            // For XAML design purposes only
            if(DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject())) {
                // Sample values so the designer has something to render; at runtime this
                // constructor leaves every property at its default.
                Busy = true;
                SmallText = ResourceStrings.GetString(58120) /* Downloading */;
                DownloadSize = ResourceStrings.GetString(58109);
                UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Warning;
            }
        }

		/// <summary>
		/// Both lists are copies, so later changes to the caller's list do not reach this object;
		/// the required list shrinks as its items complete.
		/// </summary>
		public UpdateStatus2(LicenseManager knowledge, List<IAsyncItem> updaters, DownloadRequestHandler downloadHandler, BusyTracker tracker, StatusViewModel statusModel, bool requireComplete) {
            busyTracker = tracker;
            BusynessSharer.BusyChanged += OnBusyChanged;
            startDownload = downloadHandler;

            // Runs before the knowledge and list fields are set, which is fine because
            // ShowNoneAvailable only writes display properties.
            ShowNoneAvailable();

            this.knowledge = knowledge;
            statusViewModel = statusModel;
            relevantUpdaters = new List<IAsyncItem>(updaters);
            if(requireComplete) {
                updatersRequiredComplete = new List<IAsyncItem>(updaters);
            } else {
                updatersRequiredComplete = new List<IAsyncItem>();
            }
            // The handler filters these events down to this tile's own items.
            UpdateChecker.UpdateStatusChanged += OnUpdateStatusChanged;
        }

        //***************************************************************************************
        #endregion

        #region Methods
        //***************************************************************************************

		private void ShowNoneAvailable() {
            SmallText = ResourceStrings.GetString(58301) /* None Available */;
            DownloadSize = string.Empty;
            ToolTip = ResourceStrings.GetString(58322) /* No permits are currently available for this service, no operational corrections require this update. */;
        }

        public void Apply() {
            // When the current licence has SuppressAvcsHoldings set, Apply does nothing and no
            // download request is made.
            if(!Knowledge.CurrentLicence.SuppressAvcsHoldings) {
                StartDownload(ChartTask.CreateDefault());
            }
        }
		private void OnUpdateStatusChanged(IAsyncItem updater, UpdateChecker.UpdateEventKind kind) {
			// Two modes. While required items remain, only Completed events from those items
			// count. For example, with A and B required, A completing removes A but returns
			// because B is still listed, and B completing empties the list and triggers the
			// refresh. After that, events take the else branch, where any kind of event from a
			// relevant item refreshes.
			if(UpdatersRequiredComplete.Any()) {
				if(kind != UpdateChecker.UpdateEventKind.Completed) {
// If an update is required, make sure we don't accidentally show it incomplete
					return;
				}
				if(!UpdatersRequiredComplete.Contains(updater)) {
					return;
				}
				var removed = UpdatersRequiredComplete.Remove(updater);
				if(UpdatersRequiredComplete.Any()) {
					return;
				}
				RefreshStatusAsync(false);
			} else {
				if(!RelevantUpdaters.Contains(updater)) {
					return;
				}
				RefreshStatusAsync(false);
			}
		}

        /// <summary>
        /// Exits at once while required items are still pending, even when force is true. If a
        /// refresh is already running, the call returns without queuing, so that request is dropped
        /// rather than deferred. Being async void, it catches and logs its own exceptions, and the
        /// finally block always clears Busy.
        /// </summary>
        internal async void RefreshStatusAsync(bool force) {
            if(UpdatersRequiredComplete.Any()) return;
            if(Busy) return;

            try { Busy = true;
                await Task.Run(() => RefreshStatus(force));

            } catch(Exception e) {
                CrashLogger.LogException(ResourceStrings.GetString(463404) /* Exception thrown whilst refreshing up/downloader region */, e);
            } finally {
                Busy = false;
            }
        }

		/// <summary>
		/// Passes if either product id exists, while IsAuthenticated needs ThirdTypeId. A store
		/// holding only FifthTypeId therefore gets past this check and then shows authentication
		/// failed.
		/// </summary>
		private bool HasActiveService() {
			var store = Knowledge.ChartReconciliation.Store;
			return	store.Exists(ProductGuids.ThirdTypeId)
					||
					store.Exists(ProductGuids.FifthTypeId);
		}

		private bool IsAuthenticated() {
			return Knowledge.ChartReconciliation.Store.Exists(ProductGuids.ThirdTypeId);
		}

		private OBBEBEX.Enums.UpdateConfidence GetOverallConfidence() {
			// Each item is read as a ChartSyncItem or else as an UpdateCheckCommand, and the worst
			// level wins: Error beats Warning, which beats UpToDate. For example, {UpToDate,
			// Warning} gives Warning, and an empty list gives UpToDate.
			var confidences = RelevantUpdaters.Select(updater => updater is ChartSyncItem ? ((ChartSyncItem)updater).UpdateConfidence : (updater as UpdateCheckCommand).UpdateConfidence);
			if(confidences.Contains(OBBEBEX.Enums.UpdateConfidence.Error)) {
				return OBBEBEX.Enums.UpdateConfidence.Error;
			}
			if(confidences.Contains(OBBEBEX.Enums.UpdateConfidence.Warning)) {
				return OBBEBEX.Enums.UpdateConfidence.Warning;
			}
			return OBBEBEX.Enums.UpdateConfidence.UpToDate;
		}

		private void RefreshStatus(bool force) {
			if(!Knowledge.CurrentLicence.IsActivated) {
				ShowNoneAvailable();
				return;
			}
			var permits = Knowledge.ChartReconciliation.Permits;
			if(!permits.Permits.Any()) {
				ShowNoValidPermits();
				return;
			}
			if(!HasActiveService()) {
				ShowDormant();
				return;
			}
			if(!IsAuthenticated()) {
				ShowAuthenticationFailed();
				return;
			}
			var store = Knowledge.ChartReconciliation.Store;
			// Unless forced, the rest is skipped when the tracker reports nothing has changed
			// since its snapshot. In that case the confidence is recomputed only if the tile
			// already shows the localized Up to date text, compared without regard to case.
			if(!force && updateTracker.HasNoChanges(permits, RelevantUpdaters, store)) {
				if(SmallText.Equals(ResourceStrings.GetString(58492) /* Up to date */, StringComparison.InvariantCultureIgnoreCase)) {
					UpdateConfidence = GetOverallConfidence();
				}
				return;
			}
			if(Knowledge.ChartReconciliation.IsPrimaryMissingOrLocalOutline()) {
				ShowNotAssociated();
				return;
			}
			// Selects publications for the default chart selection and builds a download plan,
			// with a decryption context made from the user permit and the permit list.
			var report = Knowledge.ChartReconciliation.SelectPublications(ChartTask.CreateDefault().GetChartSelection());
			var decryptor = NavAreaUtilities.CreateEncryptionContext(Knowledge.CurrentLicence.UserPermit, permits);
			var plan = report.CreatePlan(decryptor, false);
			// The snapshot is replaced only on this full path, so the early exits above keep the
			// previous snapshot and the next call compares against it.
			updateTracker = new UpdateTracker(permits, RelevantUpdaters, store);

			if(report.CellsRequiringUpdate.Any()) {
				SmallText = ResourceStrings.GetString(58513) /* Download available */;
				// Adds up the planned download sizes and formats the total for display.
				var zip = GeneralExtensions2.SumSize(plan);
				DownloadSize = NavAreaUtilities.FormatFileSize(zip);
				// With Error confidence the tile still reads Download available, but the tooltip
				// and level mark it as blocked.
				if(GetOverallConfidence() == OBBEBEX.Enums.UpdateConfidence.Error) {
					ToolTip = ResourceStrings.GetString(58540) /* Changes are available but cannot be downloaded without a current warning-free update. */;
                    UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
                } else {
                    ToolTip = ResourceStrings.GetString(58672) /* Changes are available. You will be unable to navigate on this chart until this update has been downloaded. */;
                    UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Warning;
                }
                ShowTick = false;
                ShowRefresh = false;
            } else {
                ToolTip = ResourceStrings.GetString(58751) /* No updates are currently required. */;
				SmallText = ResourceStrings.GetString(58492) /* Up to date */;
                DownloadSize = string.Empty;
                UpdateConfidence = GetOverallConfidence();
                // The tick appears only when every item is UpToDate; otherwise the refresh icon
                // shows, so a single Warning item switches the tick off.
                ShowTick = UpdateConfidence == OBBEBEX.Enums.UpdateConfidence.UpToDate;
                ShowRefresh = !ShowTick;
            }
            RaiseRefreshed();
        }

		/// <summary>
		/// Each Show method sets one fixed text, tooltip and level, raises Refreshed, and leaves
		/// the update tracker untouched.
		/// </summary>
		private void ShowNotAssociated() {
            ToolTip = ResourceStrings.GetString(58856) /* Currently unavailable because this service has not yet been associated with a subscription. */;
            SmallText = ResourceStrings.GetString(58996) /* Not yet associated */;
            DownloadSize = string.Empty;
			ShowTick = false;
			ShowRefresh = true;
			UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
			RaiseRefreshed();
		}

		/// <summary>
		/// The only Show method here that hides both the tick and the refresh icon.
		/// </summary>
		private void ShowServiceError() {
            ToolTip = ResourceStrings.GetString(59011) /* Currently unavailable because an error has been experienced querying the update service. */;
            SmallText = ResourceStrings.GetString(59096) /* Update service error */;
            DownloadSize = string.Empty;
			UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
			ShowTick = false;
			ShowRefresh = false;
			RaiseRefreshed();
		}

		private void ShowNoValidPermits() {
			ToolTip = ResourceStrings.GetString(59123) /* Currently unavailable because the permit used for this service has expired. */;
            SmallText = ResourceStrings.GetString(59246) /* No valid permits */;
            DownloadSize = string.Empty;
			UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
			ShowTick = false;
			ShowRefresh = true;
			RaiseRefreshed();
		}

		private void ShowDormant() {
			ToolTip = ResourceStrings.GetString(59281) /* Currently unavailable because the status of this service is either Dormant or Decommissioned. */;
            SmallText = ResourceStrings.GetString(59390) /* Dormant or decommissioned */;
            DownloadSize = string.Empty;
			UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
			ShowTick = false;
			ShowRefresh = true;
			RaiseRefreshed();
		}

		private void ShowAuthenticationFailed() {
			ToolTip = ResourceStrings.GetString(59417) /* Currently unavailable because authentication failed with the UK Hydrographic office. */;
            SmallText = ResourceStrings.GetString(59482) /* Authentication failed */;
            DownloadSize = string.Empty;
			UpdateConfidence = OBBEBEX.Enums.UpdateConfidence.Error;
			ShowTick = false;
			ShowRefresh = true;
			RaiseRefreshed();
		}

		/// <summary>
		/// Raises PropertyChanged under the name from GetString(8484) whenever the shared tracker's
		/// busy state changes, ignoring the sender, kind and flag.
		/// </summary>
		private void OnBusyChanged(object sender, ComponentKind kind, bool isBusy) {
			this.OnPropertyChanged(ResourceStrings.GetString(8484));
		}

		//***************************************************************************************
        #endregion

        #region Properties
        //***************************************************************************************

		public bool IsEnabled { get { return !BusynessSharer.IsBusy(ComponentKind.Option0, ComponentKind.Option3); } }

		private readonly LicenseManager knowledge;
		public LicenseManager Knowledge { get { return knowledge; } }

		private readonly List<IAsyncItem> relevantUpdaters;
		public List<IAsyncItem> RelevantUpdaters { get { return relevantUpdaters; } }

		private readonly List<IAsyncItem> updatersRequiredComplete;
		public List<IAsyncItem> UpdatersRequiredComplete { get { return updatersRequiredComplete; } }

		private StatusViewModel statusViewModel;

		/// <summary>
		/// Starts as a default-constructed tracker and is replaced after each full refresh that
		/// reaches the download plan.
		/// </summary>
		private UpdateTracker updateTracker = new UpdateTracker();

		//***************************************************************************************
        #endregion
    }
}
