/*
 * Builds the display list of catalogue entries, skipping suppressed or unavailable ones and
 * flagging those whose permits expire within a month, and sends the combined bounds of named pages
 * as a message. The two-argument constructor subscribes to the static update event, so matching
 * sync items reload the list. LoadCatalogue raises WorkingHard for its whole run and sets
 * NoCatalogue from whether a primary publication exists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Controls;

using OBBEBEX.Charts;

namespace Routing
{
	internal class CatalogueReconciliationViewModel
		: NotifyPropertyChangedBase
	{
		private readonly LicenseManager m_globals;
		private readonly WindowMessenger m_messenger;
		private ObservableCollection<EncCatalogueEntryVM> m_list = new ObservableCollection<EncCatalogueEntryVM>();
		private bool m_workingHard = false;
		private bool m_noCatalogue = false;

		/// <summary>
		/// Leaves both services unset and subscribes to no events.
		/// </summary>
		public CatalogueReconciliationViewModel()
		{
		}

		public CatalogueReconciliationViewModel(LicenseManager licenseManager, WindowMessenger messenger)
		{
			m_globals = licenseManager;
			m_messenger = messenger;
			// Reloads whenever a sync item from the matching provider reports any status change.
			UpdateChecker.UpdateStatusChanged += ContainerChanged;
		}

		private void ContainerChanged(IAsyncItem item, UpdateChecker.UpdateEventKind kind)
		{
			// Only chart sync items can trigger a reload; every other async item is ignored.
			if (!(item is ChartSyncItem syncItem))
				return;

			if (syncItem.Provider == ProductGuids.ThirdTypeId)
				LoadCatalogue();
		}

		public ObservableCollection<EncCatalogueEntryVM> List
		{
			get { return m_list; }
			set { SetProperty(ref m_list, value, nameof(List)); }
		}

		public bool WorkingHard
		{
			get => m_workingHard;
			set => SetProperty(ref m_workingHard, value, nameof(WorkingHard));
		}
		public bool NoCatalogue { get => m_noCatalogue; set => SetProperty(ref m_noCatalogue, value, nameof(NoCatalogue)); }

		internal void LoadCatalogue()
		{
			try
			{
				WorkingHard = true;
				var p = m_globals.ChartReconciliation;

				var productionASet = p.Permits;
				var catalogue = p.GetPrimaryPublication();
				var now = DateTimeOffset.UtcNow;
				// A permit counts as actionable if it expires before one month from now, including
				// permits that have already expired.
				var lookahead = now.AddMonths(1);

				// The lookup is used only to test name membership, so duplicate names do no harm.
				ILookup<string, string> actions = productionASet.PermitsExpiredBefore(lookahead)
					.Select(r => r.Key)
					.ToLookup(n => n);

				// List keeps its previous contents, and the finally block still clears
				// WorkingHard.
				if (catalogue == null)
				{
					NoCatalogue = true;
					return;
				}

				// Filling a new collection and assigning it once raises a single List change
				// instead of one notification per item.
				var newList = new ObservableCollection<EncCatalogueEntryVM>();

				foreach (var r in catalogue.Components)
				{
					if (r.Suppressed)
						continue;

					// Units missing from the pricing table are kept; only units listed there as
					// unavailable are dropped.
					if (catalogue.Pricing.ContainsCode(r.Unit) && catalogue.Pricing.IsUnavailable(r.Unit))
						continue;

					var actionable = actions.Contains(r.Name);
					var entry = productionASet.GetExpiryDate(r);
					newList.Add(new EncCatalogueEntryVM(r, entry, actionable));
				}

				List = newList;
				NoCatalogue = false;
			}
			finally
			{
				WorkingHard = false;
			}
		}

		internal void PublishExtentReport(string[] args)
		{
			try
			{
				var catalogue = m_globals.ChartReconciliation.GetPrimaryPublication();

				if (catalogue == null)
					return;

				GeoBox extent = GeoBox.Invalid();

				foreach (var pageName in args)
				{
					// Unknown page names are skipped, so their bounds add nothing to the union.
					var page = catalogue.FindPage(pageName);

					if(page != null)
						extent = extent.Union(page.Extent.Bounds);

				}

				// Nothing is sent when no named page was found.
				if (extent.IsEmpty)
					return;

				const string CheckExtents = nameof(CheckExtents);
				var message = new XmlMessage(CheckExtents);
				message.AddField(nameof(GeoBox.SouthWest), extent.SouthWest);
				message.AddField(nameof(GeoBox.SouthEast), extent.SouthEast);
				message.AddField(nameof(GeoBox.NorthEast), extent.NorthEast);
				message.AddField(nameof(GeoBox.NorthWest), extent.NorthWest);

				m_messenger.QueueAndNotify(message);
			}
			catch(Exception e)
			{
				CrashLogger.WriteToFile(nameof(PublishExtentReport), e);
			}
		}
	}
}
