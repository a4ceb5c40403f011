/*
 * Implements the chart install manager by sending requests through the window messenger instead of
 * doing the work here. Refresh and Install queue XML messages, and Reset sends a text command.
 * Uninstall sets the busy flag and triggers a reset only when at least one item is given, and any
 * exception is logged. Deletion is disallowed, and holdings suppression comes from the current
 * licence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBEBEX.Charts;

namespace Routing
{
	internal class InstalledChartsViewModel : NotifyPropertyChangedBase, IChartInstallManager
	{
		private IEnumerable<InstalledChartEntry> _list;
		private bool _workingHard;
		private readonly LicenseManager _licenseManager;
		private readonly WindowMessenger _messenger;
		private readonly PathResolver _pathResolver;

		public InstalledChartsViewModel(WindowMessenger messenger, LicenseManager licenseManager)
		{
			_licenseManager = licenseManager;
			_messenger = messenger;
			_pathResolver = new PathResolver(licenseManager.Senc);
			_list = new List<InstalledChartEntry>();
			_workingHard = false;
		}

		#region IChartInstallManager Members

		public bool AllowDelete => false;

		public IEnumerable<InstalledChartEntry> List
		{
			get { return _list; }
			set { SetProperty(ref _list, value, "List"); }
		}

		public bool WorkingHard
		{
			get { return _workingHard; }
			set { SetProperty(ref _workingHard, value, "WorkingHard"); }
		}

		public bool SuppressAvcsHoldingManagement => _licenseManager.CurrentLicence.SuppressAvcsHoldings;

		public void Refresh()
		{
			_messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(31206)));
		}
		
		public void Reset()
		{
			_messenger.SendText(ResourceStrings.GetString(31245));
		}

		public void Install(string[] charts)
		{
			// For example, {"A", "B"} becomes "A,B"; an empty array gives an empty string.
			string s = string.Join(",", charts);
			_messenger.QueueAndNotify(new XmlMessage(ResourceStrings.GetString(31286)).AddField(ResourceStrings.GetString(31335), s));
		}

		public void Uninstall(string[] selectedItems)
		{
			try
			{
				// A null array makes Any throw; that exception is caught and logged below.
				if (!selectedItems.Any())
				{
					return;
				}

				// Nothing here sets the flag back to false.
				WorkingHard = true;
				Reset();
			}
			catch (Exception e)
			{
				CrashLogger.LogException("ChartsDetailsViewModel_DownloadChart_E", e);
			}
		}
		#endregion
	}
}
