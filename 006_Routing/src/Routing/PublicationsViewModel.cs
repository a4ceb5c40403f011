/*
 * Holds the publications the current licence allows, tracks which ones the user selected, and
 * either downloads the selected items or queues them in a purchase list that can be exported as an
 * XML request or copied to the clipboard. ReloadPublications rebuilds the list from the licence.
 * Selection and purchase changes drive the tooltips, the cost and size totals and the CanExecute
 * state of the two commands, so each path that changes them re-raises those notifications.
 * Downloads go through DownloadPublicationsAsync, which uses Busy as a re-entry guard, reports
 * busy state to the shared BusyTracker and reports outcomes through Error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Routing
{
	[ComVisible(false)]
	public class PublicationsViewModel : INotifyPropertyChanged
	{
		private RelayCommand2 downloadMany;

		private RelayCommand2 purchaseMany;

		private ContentPaths folders;

		private readonly BusyTracker busynessSharer;

		/// <summary>
		/// Starts true and is set false only in the constructor, when the licence suppresses
		/// holdings; canDownload behaves the same way. Both are fixed after construction, passed to
		/// PublicationList and checked by the commands and by AddPublicationToPurchases and
		/// DownloadPublicationsAsync.
		/// </summary>
		private readonly bool canPurchase = true;

		private readonly bool canDownload = true;

		private LicenseManager knowledge;

		/// <summary>
		/// Watches the current purchase collection (the PublicationPurchases setter re-points it).
		/// Its Ref is handed to the report builder in ExportAprFile.
		/// </summary>
		private ChangeTracker<PublicationItem> clientRef = new ChangeTracker<PublicationItem>();

		private readonly IProgress<UpdateProgress> progress;

		private string purchaseResultText = string.Empty;

		private bool enableLicensedFilter = true;

		private ObservableCollection<PublicationItem> publications;

		private ObservableCollection<PublicationItem> selectedPublications;

		private ObservableCollection<PublicationItem> publicationPurchases = new ObservableCollection<PublicationItem>();

		private ObservableCollection<PublicationItem> selectedPurchases;

		/// <summary>
		/// Exists only while a download runs and is set back to null in the download's finally
		/// block.
		/// </summary>
		private CancellationTokenSource cancelTokenSource;

		private bool busy;

		private string error;

		private bool enablePurchaseSend;

		private string orderStatusLink = string.Empty;

		private string aprFileLink = string.Empty;

		public RelayCommand2 DownloadMany
		{
			get
			{
				return downloadMany;
			}
			set
			{
				downloadMany = value;
			}
		}

		public RelayCommand2 PurchaseMany
		{
			get
			{
				return purchaseMany;
			}
			set
			{
				purchaseMany = value;
			}
		}

		public bool EnableLicensedFilter
		{
			get
			{
				return enableLicensedFilter;
			}
			set
			{
				enableLicensedFilter = value;
			}
		}

		public ObservableCollection<PublicationItem> Publications
		{
			get
			{
				return publications;
			}
			set
			{
				SetProperty(ref publications, value, "Publications");
			}
		}

		public ObservableCollection<PublicationItem> SelectedPublications
		{
			get
			{
				return selectedPublications;
			}
			set
			{
				// The derived notifications below are raised only when the property is assigned,
				// not when items are added to or removed from the same collection;
				// RefreshDownloadState and RefreshPurchaseState re-raise them for that case. Both
				// commands must already exist, which is why the runtime constructor creates them
				// first.
				SetProperty(ref selectedPublications, value, "SelectedPublications");
				OnPropertyChanged("MultiSelectPublications");
				OnPropertyChanged("TotalSelectedCost");
				OnPropertyChanged("TotalSelectedDownloadSize");
				OnPropertyChanged("DownloadManyTooltip");
				OnPropertyChanged("PurchaseManyTooltip");
				PurchaseMany.RaiseCanExecuteChanged();
				DownloadMany.RaiseCanExecuteChanged();
			}
		}

		public bool ShowPurchaseUI
		{
			get
			{
				return PublicationPurchases.Count > 0;
			}
		}

		public ObservableCollection<PublicationItem> PublicationPurchases
		{
			get
			{
				return publicationPurchases;
			}
			set
			{
				SetProperty(ref publicationPurchases, value, "PublicationPurchases");
				OnPropertyChanged("ShowPurchaseUI");
				// Points the change tracker at the new collection so the report built in
				// ExportAprFile reflects it.
				ClientRef.Observe(publicationPurchases);
			}
		}

		public ObservableCollection<PublicationItem> SelectedPurchases
		{
			get
			{
				return selectedPurchases;
			}
			set
			{
				SetProperty(ref selectedPurchases, value, "SelectedPurchases");
				OnPropertyChanged("MultiSelectPurchases");
			}
		}

		public CancellationTokenSource CancelTokenSource
		{
			get
			{
				return cancelTokenSource;
			}
			set
			{
				SetProperty(ref cancelTokenSource, value, "CancelTokenSource");
			}
		}

		public bool Busy
		{
			get
			{
				return busy;
			}
			set
			{
				// The shared tracker is updated only when the value actually changes, but the
				// download command is re-evaluated on every assignment because CanDownloadMany
				// reads Busy.
				if (SetProperty(ref busy, value, "Busy"))
				{
					BusynessSharer.UpdateEntry(ComponentKind.Option1, "IsAccessingAenpData", this, busy);
				}
				RefreshDownloadState();
			}
		}

		public string Error
		{
			get
			{
				return error;
			}
			set
			{
				SetProperty(ref error, value, "Error");
			}
		}

		public bool EnablePurchaseSend
		{
			get
			{
				return enablePurchaseSend;
			}
			set
			{
				SetProperty(ref enablePurchaseSend, value, "EnablePurchaseSend");
			}
		}

		public bool MultiSelectPublications
		{
			get
			{
				// True only with two or more selected items that can all be downloaded; an empty
				// or single-item selection gives false. MultiSelectPurchases applies the same rule
				// with CanPurchase.
				if (SelectedPublications.Count > 1)
				{
					return SelectedPublications.All((PublicationItem a) => a.CanDownload);
				}
				return false;
			}
		}

		public bool MultiSelectPurchases
		{
			get
			{
				if (SelectedPurchases.Count > 1)
				{
					return SelectedPurchases.All((PublicationItem a) => a.CanPurchase);
				}
				return false;
			}
		}

		public ContentPaths Folders
		{
			get
			{
				return folders;
			}
			internal set
			{
				folders = value;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string DownloadManyTooltip
		{
			get
			{
				// Uses the same test as the command's CanExecute, so the text always matches
				// whether the button is enabled.
				if (!CanDownloadMany())
				{
					return "To download multiple items, select more than one sales item cell first.";
				}
				return "Click to download all selected items.";
			}
		}

		public string PurchaseManyTooltip
		{
			get
			{
				if (!CanPurchaseMany())
				{
					return "To purchase items, click the purchase cart icon.";
				}
				return "Click to purchase all items in the shopping cart.";
			}
		}

		public string TotalSelectedDownloadSize
		{
			get
			{
				try
				{
					IEnumerable<string> source = from i in GetDownloadableSelection()
												 select i.Installed;
					decimal totalSize = default(decimal);
					// Takes the text between the last "(" and the following ")" (or the end of the
					// string) as a size. For example, "Downloaded (12.5)" adds 12.5.
					Regex regex = new Regex("(?<=(.*)\\()(.*?)(?=(\\))(.*)|$)");
					foreach (string item in source)
					{
						if (regex.IsMatch(item))
						{
							// Any parse failure jumps to the catch below, which blanks the whole
							// total instead of showing a partial sum.
							totalSize += decimal.Parse(regex.Match(item).Value, CultureInfo.InvariantCulture);
						}
					}
					// A zero total, whether from no matches or from zero values, shows nothing
					// instead of "0.00 Mb". Otherwise the text uses the UI culture; for example
					// 12.5 plus 3 gives "15.50 Mb" under en-US.
					if (totalSize == decimal.Zero)
					{
						return string.Empty;
					}
					return totalSize.ToString("0.00", CultureInfo.CurrentUICulture) + " Mb";
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
		}

		public string TotalSelectedCost
		{
			get
			{
				try
				{
					// Only selected items that can be purchased and are not already in the
					// purchase list are counted.
					IEnumerable<string> source = from i in GetPurchasableSelection()
												 select i.License;
					decimal totalCost = default(decimal);
					// Matches the digits, dots and commas that directly follow a "$" and run up to
					// a ")" or the end of the string, so "Price ($19.99)" yields 19.99 and
					// "Locally Generated" yields nothing. An empty figure such as "$)" makes
					// decimal.Parse throw, and the catch then returns an empty string.
					Regex regex = new Regex("(?<=(.*)\\$)((\\d|\\.|,)*?)(?=(\\))(.*)|$)");
					foreach (string item in source)
					{
						if (regex.IsMatch(item))
						{
							totalCost += decimal.Parse(regex.Match(item).Value, CultureInfo.InvariantCulture);
						}
					}
					if (totalCost == decimal.Zero)
					{
						return string.Empty;
					}
					return totalCost.ToString("0.00", CultureInfo.CurrentUICulture) + " USD";
				}
				catch (Exception)
				{
					return string.Empty;
				}
			}
		}

		public string OrderStatusLink
		{
			get
			{
				return orderStatusLink;
			}
			set
			{
				SetProperty(ref orderStatusLink, value, "OrderStatusLink");
			}
		}

		public LicenseManager Knowledge
		{
			get
			{
				return knowledge;
			}
			private set
			{
				knowledge = value;
			}
		}

		internal ChangeTracker<PublicationItem> ClientRef
		{
			get
			{
				return clientRef;
			}
			private set
			{
				clientRef = value;
			}
		}

		internal BusyTracker BusynessSharer
		{
			get
			{
				return busynessSharer;
			}
		}

		public string PurchaseResultText
		{
			get
			{
				return purchaseResultText;
			}
			set
			{
				SetProperty(ref purchaseResultText, value, "PurchaseResultText");
			}
		}

		public string AprFileLink
		{
			get
			{
				return aprFileLink;
			}
			set
			{
				SetProperty(ref aprFileLink, value, "AprFileLink");
			}
		}

		/// <summary>
		/// Fills sample data only inside the designer; at runtime this constructor leaves the
		/// collections and commands unset.
		/// </summary>
		internal PublicationsViewModel()
		{
			if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
			{
				Publications = new ObservableCollection<PublicationItem>
				{
					new PublicationItem
					{
						Number = "s-0523dotChartPrintAll",
						Publication = "DoT - Print Plat/Strip Charts (All)",
						Installed = "Not downloaded",
						License = "Locally Generated",
						IsLicensed = false,
						CanDownload = true,
						CanPurchase = true
					},
					new PublicationItem
					{
						Number = "s-0001LAZLCPrintAll",
						Publication = "LAZ - Print LA/Chicago Sectional (All)",
						Installed = "Downloaded",
						License = "Paid 10/15/2016",
						IsLicensed = true,
						CanDownload = false,
						CanPurchase = false
					}
				};
				SelectedPublications = Publications;
				PublicationPurchases = new ObservableCollection<PublicationItem>
				{
					new PublicationItem
					{
						Number = "s-0523dotChartPrintAll",
						Publication = "DoT - Print Plat/Strip Charts (All)",
						Installed = "Not downloaded",
						License = "Locally Generated",
						IsLicensed = false,
						CanDownload = true,
						CanPurchase = true
					}
				};
			}
		}

		/// <summary>
		/// Order matters here: the permission flags are settled before the commands and before
		/// ReloadPublications passes them to PublicationList, and the commands exist before the
		/// selection setters call RaiseCanExecuteChanged.
		/// </summary>
		internal PublicationsViewModel(LicenseManager knowledge, BusyTracker busyTracker, IProgress<UpdateProgress> progress)
		{
			Knowledge = knowledge;
			busynessSharer = busyTracker;
			Folders = Knowledge.AENPFolders;
			if (Knowledge.CurrentLicence.SuppressAenpHoldings)
			{
				canDownload = false;
				canPurchase = false;
			}
			DownloadMany = new RelayCommand2(ExecuteDownloadMany, CanDownloadMany);
			PurchaseMany = new RelayCommand2(ExecutePurchaseMany, CanPurchaseMany);
			this.progress = progress;
			// Lets busy changes in other components re-enable or disable the download command.
			BusynessSharer.BusyChanged += OnBusyChanged;
			PublicationPurchases = new ObservableCollection<PublicationItem>();
			SelectedPublications = new ObservableCollection<PublicationItem>();
			SelectedPurchases = new ObservableCollection<PublicationItem>();
			// The handler is attached only to the collection created just above.
			PublicationPurchases.CollectionChanged += OnPurchasesChanged;
			ReloadPublications();
		}

		private void OnPurchasesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("ShowPurchaseUI");
			// The send option follows whether the list has any items, and any change clears the
			// result of the last export or copy.
			EnablePurchaseSend = PublicationPurchases.Any();
			PurchaseResultText = string.Empty;
		}

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
			if (propertyChangedEventHandler != null)
			{
				propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Compares with object.Equals, so assigning the same reference or an equal value raises
		/// nothing. The returned flag tells callers such as Busy whether a change happened.
		/// </summary>
		private bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (!object.Equals(field, value))
			{
				field = value;
				OnPropertyChanged(propertyName);
				return true;
			}
			return false;
		}

		public void ReloadPublications()
		{
			// A null number filter is passed, unlike the overload below; prices, permits and the
			// two permission flags all come from the current licence.
			PublicationList publicationList = new PublicationList(Knowledge.CurrentLicence.AENPPermits, Folders, DateTimeOffset.UtcNow, null, Knowledge.CurrentLicence.DisplayPrices, canPurchase, canDownload);
			Publications = publicationList.Publications;
			RefreshDownloadState();
			RefreshPurchaseState();
		}

		public void ReloadPublications(IEnumerable<string> numbers)
		{
			PublicationList publicationList = new PublicationList(Knowledge.CurrentLicence.AENPPermits, Folders, DateTimeOffset.UtcNow, numbers, Knowledge.CurrentLicence.DisplayPrices, canPurchase, canDownload);
			// Unlike the parameterless overload, this one leaves the command and tooltip refresh
			// to the caller.
			Publications = publicationList.Publications;
		}

		internal void ExportAprFile()
		{
			try
			{
				PurchaseResultText = string.Empty;
				// AprFileLink holds the folder, not the file, so OpenAprFile opens the folder.
				// PurchaseRequest.xml in it is overwritten on each export.
				AprFileLink = Path.Combine(AppPaths2.DataFolder, "GaldaNia_PurchaseOrders");
				List<PublicationItem> source = PublicationPurchases.ToList();
				string text = LicenseReportService.BuildReportPayload(ClientRef.Ref, source, Knowledge);
				Directory.CreateDirectory(AprFileLink);
				File.WriteAllText(Path.Combine(AprFileLink, "PurchaseRequest.xml"), text);
				// Set only after the file is written; if any step above throws, the result text
				// stays empty because it was cleared first.
				PurchaseResultText = "Purchase order: " + Knowledge.Distributor.Name;
				LicenseReportService.SaveReportToFile(text, "_PurchaseRequests");
			}
			catch (Exception ex)
			{
				Error = ex.Message;
				CrashLogger.WriteToFile("Send", ex);
			}
		}

		private void ExecutePurchaseMany()
		{
			// The query walks SelectedPublications, not PublicationPurchases, so adding to the
			// purchase list inside the loop does not disturb it, and items already queued are
			// skipped.
			foreach (PublicationItem item in GetPurchasableSelection())
			{
				AddPublicationToPurchases(item.Number);
			}
		}

		private bool CanPurchaseMany()
		{
			if (canPurchase)
			{
				return GetPurchasableSelection().Any();
			}
			return false;
		}

		internal void RefreshPurchaseState()
		{
			OnPropertyChanged("PurchaseManyTooltip");
			OnPropertyChanged("TotalSelectedCost");
			PurchaseMany.RaiseCanExecuteChanged();
		}

		internal void RefreshDownloadState()
		{
			OnPropertyChanged("DownloadManyTooltip");
			OnPropertyChanged("TotalSelectedDownloadSize");
			DownloadMany.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Because this is async void and nothing awaits it, the exception that
		/// DownloadPublicationsAsync rethrows is caught and logged here.
		/// </summary>
		private async void ExecuteDownloadMany()
		{
			try
			{
				IEnumerable<PublicationItem> selection = GetDownloadableSelection();
				await DownloadPublicationsAsync(selection);
			}
			catch (Exception ex)
			{
				Error = ex.Message;
				CrashLogger.WriteToFile("AprLauncher_OnClick", ex);
			}
		}

		private bool CanDownloadMany()
		{
			// Any busy entry for the two listed component kinds disables the command before the
			// local checks run.
			if (BusynessSharer.IsBusy(ComponentKind.Option1, ComponentKind.Option3))
			{
				return false;
			}
			if (canDownload && !Busy)
			{
				return GetDownloadableSelection().Any();
			}
			return false;
		}

		internal async Task DownloadPublicationsAsync(IEnumerable<PublicationItem> selection)
		{
			// A second call during a running download returns silently, leaving Error unchanged.
			if (Busy)
			{
				return;
			}
			if (!canDownload)
			{
				Error = "OBBEBEX does not have licensing permission to download.";
				return;
			}
			Busy = true;
			Error = string.Empty;
			// A new source is created for each download; a caller cancels the run through
			// CancelTokenSource.
			CancelTokenSource = new CancellationTokenSource();
			try
			{
				// The licence text is fetched before the downloader starts and is passed to it.
				TextResult licence = await new LicenseFetcher(Knowledge).RunAsync();
				PublicationDownloader downloader = new PublicationDownloader(Knowledge.AENPFolders);
				await downloader.DownloadPublicationsAsync(selection, licence, new Uri(LicenceService.ServiceUrl), progress, CancelTokenSource.Token);
				Error = "Done!";
			}
			catch (TaskCanceledException)
			{
				Error = "Operation cancelled.";
			}
			catch (OperationCanceledException)
			{
				Error = "Operation cancelled.";
			}
			catch (Exception ex)
			{
				Error = ex.Message;
				throw;
			}
			finally
			{
				Busy = false;
				Knowledge.NotifyRefreshRequested();
				CancelTokenSource = null;
			}
		}

		private IEnumerable<PublicationItem> GetDownloadableSelection()
		{
			// OfType also skips null entries. The query is lazy, so every call reads the selection
			// as it is at that moment.
			return from i in SelectedPublications.OfType<PublicationItem>()
				   where i.CanDownload
				   select i;
		}

		private IEnumerable<PublicationItem> GetPurchasableSelection()
		{
			return SelectedPublications.OfType<PublicationItem>().Where((PublicationItem a) => a.CanPurchase)
				.Where(IsNotInPurchases);
		}

		internal void CopyPurchasesToClipboard()
		{
			try
			{
				PurchaseResultText = string.Empty;
				StringBuilder stringBuilder = new StringBuilder();
				// Each item becomes one line with its number and title separated by a tab.
				foreach (PublicationItem item in PublicationPurchases)
				{
					stringBuilder.Append(item.Number);
					stringBuilder.Append('\t');
					stringBuilder.AppendLine(item.Publication);
				}
				// Clipboard access can fail, for example when another process holds the clipboard;
				// the catch below reports that through Error.
				Clipboard.SetText(stringBuilder.ToString());
				// Cleared so the view does not offer a link to an earlier export.
				AprFileLink = string.Empty;
				PurchaseResultText = "Copied to clipboard";
			}
			catch (Exception ex)
			{
				Error = ex.Message;
				CrashLogger.WriteToFile("CopySelected_Click", ex);
			}
		}

		internal void OpenAprFile()
		{
			try
			{
				// UseShellExecute opens the folder with the shell's default handler. An empty
				// link, as after a clipboard copy, makes Process.Start throw, and the message goes
				// to Error.
				Process.Start(new ProcessStartInfo(AprFileLink) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				Error = "Unable to open file location: " + ex.Message;
				CrashLogger.WriteToFile(ErrorReport.FromException("Forms.StateSpared.aspx", ex));
			}
		}

		internal void AddPublicationToPurchases(string number)
		{
			if (!canPurchase)
			{
				Error = "OBBEBEX does not have licensing permission to purchase.";
				return;
			}
			Error = string.Empty;
			ObservableCollection<PublicationItem> purchases = PublicationPurchases;
			// Numbers are compared case-insensitively with the invariant culture. A number that is
			// already queued is ignored silently, although Error has already been cleared.
			if (purchases.Any((PublicationItem a) => a.Number.Equals(number, StringComparison.InvariantCultureIgnoreCase)))
			{
				return;
			}
			PublicationItem publication = Publications.FirstOrDefault((PublicationItem a) => a.Number.Equals(number, StringComparison.InvariantCultureIgnoreCase));
			// An unknown number adds nothing, but the purchase state is still refreshed.
			if (publication != null)
			{
				purchases.Add(publication);
			}
			RefreshPurchaseState();
		}

		/// <summary>
		/// The event arguments are not used; any busy change just re-evaluates CanDownloadMany.
		/// </summary>
		private void OnBusyChanged(object sender, ComponentKind kind, bool isBusy)
		{
			DownloadMany.RaiseCanExecuteChanged();
		}

		private bool IsNotInPurchases(PublicationItem item)
		{
			// Uses the collection's equality for PublicationItem, whereas
			// AddPublicationToPurchases matches by Number.
			return !PublicationPurchases.Contains(item);
		}
	}
}
