/*
 * Wraps a COM update-state object and a key manager as a data source of players and licence areas.
 * Refresh creates both objects lazily and wires their change events. Each data or licence change
 * restarts a five-second timer, so a burst of changes ends in one tick. The tick re-reads the
 * licence status and invokes DataChanged. Reset stops the timer and releases both objects, so the
 * next Refresh creates new ones.
 */
using PRIRORIO.Updating;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using PRIRORIO.Licensing;

namespace Routing
{
	[ComVisible(false)]
	public class DataUpdater : IDataSource
	{
		#region fields
		private UpdateState m_Updater;

		private DispatcherTimer m_Timer;
		
		/// <summary>
		/// Shared by every instance, so the registry step in Refresh runs once per process.
		/// </summary>
		static bool s_BrowserEmulationChecked;
		private KeyManager m_KeyManager;
		private string m_LicenceStatus;
		#endregion
		#region cs.0
		static DataUpdater()
		{
		}
		#endregion
		#region cs.1
		void OnDataUpdated()
		{
			RestartTimer();
		}
		#endregion
		#region cs.2
		void OnTimerTick(object sender, EventArgs e)
		{
			// Stopped first so the timer fires once per restart rather than repeating every five
			// seconds.
			m_Timer.Stop();
			if (m_KeyManager != null)
			{
				m_LicenceStatus = m_KeyManager.LicenceStatus;
			}

			var ListChanged = DataChanged;
			if (ListChanged != null)
			{
			ListChanged();
			}
		}
		#endregion
		#region cs.3
		void RestartTimer()
		{
			// Stopping before Start resets the countdown, so another change within five seconds
			// pushes the tick back again.
			m_Timer.Stop();
			
			// Only update every 5 seconds to reduce load
			m_Timer.Interval = TimeSpan.FromSeconds(5);
			m_Timer.Start();
		}
		#endregion
		#region cs.4
		public string Title()
		{
			Refresh();
			// Refresh must run first because it creates m_Updater; the current status is then
			// passed into DataUpdateRequest.
			return m_Updater.DataUpdateRequest(m_Updater.DataUpdateStatus);
		}
		#endregion
		#region cs.5
		public string Description()
		{
			Refresh();
			return m_Updater.DataUpdateStatus;
		}
		#endregion
		#region cs.6
		public DataUpdater()
		{
			m_Timer = new DispatcherTimer();
			m_Timer.Tick += OnTimerTick;
		}
		#endregion
		#region p.0
		public Action DataChanged { get; set; }
		#endregion
		#region cs.7
		void OnLicenceChanged()
		{
			RestartTimer();
		}
		#endregion
		#region cs.8
		public IList<LicenceEntry> GetAll()
		{
			string gem2XML = Description();
			// True when the status is null or empty; then every Player gets a Rights element of Ok
			// and no licence XML is parsed.
			var licenced = string.IsNullOrEmpty(m_LicenceStatus);

			XDocument gem2Doc = XDocument.Parse(gem2XML);
			XDocument licenceDoc = licenced ? null : XDocument.Parse(m_LicenceStatus);

			var playerVals = new List<LicenceEntry>();

			foreach (XElement player in gem2Doc.Descendants("Player"))
			{
				string name = player.Element("Name").Value;
				if (licenced)
				{
					player.Add(new XElement("Rights", "Ok"));
				}
				else
				{
					// The name is spliced between double quotes in the XPath, so a name holding a
					// quote is skipped and gets no Rights. Otherwise a Rights child with text Ok,
					// under a Licence whose Name matches, is copied in.
					XElement rights = name.Contains("\"") ? null : licenceDoc.XPathSelectElement("//Licence[Name=\"" + name + "\"]/Rights[.=\"Ok\"]");
					if (rights != null)
					{
						player.Add(rights);
					}
				}

				playerVals.Add(new LicenceEntry(player));
			}

			return playerVals;
		}
		#endregion
		#region cs.9
		public IList<LicenceEntry> FindItems(string id, double range = 200)
		{
			Refresh();

			List<LicenceEntry> playerIdRateArrayFing = new List<LicenceEntry>();
			// Areas are collected from the five providers in this order, each given the same id
			// and range.
			var targetGroup = new List<LicenceAreaProvider> {
				new TotalTideLicenceProvider(),
				new LightsLicenceProvider(),
				new Adrs1345LicenceProvider(),
				new Adrs2LicenceProvider(),
				new Adrs6LicenceProvider()
			};

			foreach (var target in targetGroup)
			{
				playerIdRateArrayFing.AddRange(target.GetLicenceAreas(id, range));
			}

			return playerIdRateArrayFing;
		}
		#endregion
		#region cs.10
		public void Refresh()
		{
			// The updater and key manager are made on first use and again after Reset. The licence
			// status is read at once, so players count as licensed only when it says so.
			if (m_Updater == null)
			{
				m_Updater = new UpdateStateClass();
				m_Updater.OnDataChange_TotalTide += OnDataUpdated;
				m_Updater.OnDataChange_Lights += OnDataUpdated;
				m_Updater.OnDataChange_ADRS1345 += OnDataUpdated;
				m_Updater.OnDataChange_ADRS2 += OnDataUpdated;
				m_Updater.OnDataChange_ADRS6 += OnDataUpdated;
			}

			if (m_KeyManager == null)
			{
				m_KeyManager = new KeyManagerClass();
				m_KeyManager.OnLicenceChange += OnLicenceChanged;
				m_LicenceStatus = m_KeyManager.LicenceStatus;
			}

			if (s_BrowserEmulationChecked)
			{
				return;
			}

			RegistryKey localMachine = Registry.LocalMachine;

			// The value is written only when the key already exists; either way the check is
			// marked done.
			if (AppConfiguration.RegistryKeyExists(@"Software\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION", localMachine))
			{
				AppConfiguration.SetRegistryValue(localMachine.Name + "\\Software\\Microsoft\\Internet Explorer\\MAIN\\FeatureControl\\FEATURE_BROWSER_EMULATION", "OBBEBEX.exe", 1);
			}

			s_BrowserEmulationChecked = true;
		}
		#endregion
		#region p.1/img-7
		public void Reset()
		{
			// Stopping the timer drops any pending DataChanged notification.
			m_Timer.Stop();
			if (m_Updater != null)
			{
				var i = Marshal.ReleaseComObject(m_Updater);
				m_Updater = null;
			}

			if (m_KeyManager != null)
			{
				var i = Marshal.ReleaseComObject(m_KeyManager);
				m_KeyManager = null;
			}
		}
		#endregion
	}
}
