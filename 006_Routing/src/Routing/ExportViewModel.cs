/*
 * Backs an export view that builds exchange sets into a folder, either when the user runs
 * ExportCommand or from a 60-second timer that exports the ThirdTypeId product automatically.
 * RunExportCommand scans the holding files to find which product kinds have cells to export, and
 * RunExportAsync builds one exchange set with ExchangeSetBuilder while OnProgressChanged turns its
 * progress reports into bindable properties. Each outcome is added to ListOfExports on the
 * dispatcher, and the whole history is rewritten to a file under LogPath. Busy state is shared
 * through BusyTracker, which gates CanExport and pauses or restarts the timer. Marker files in the
 * target folder record an export in progress and a completed one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Routing
{
	/// <summary>
	/// Raises PropertyChanged for every bindable value and persists the export folder, the
	/// automatic folder and the automatic flag through AppConfiguration whenever they change.
	/// </summary>
	[ComVisible(false)]
	internal class ExportViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Created at the start of each RunExportAsync run and cleared in its finally block, so it
		/// only exists while a build is reporting progress.
		/// </summary>
		private DownloadEstimator _estimator;
		private readonly BusyTracker _busyTracker;
		private bool _busy;
		private long _currentProgress;
		private bool _progressIndeterminate;
		private bool _canCancel;
		private string _exportPath;
		private bool _exchangeSetExists;
		private bool _showBusySpinner;
		private bool _showExportAvcs;
		private bool _showExportPrimar;
		private bool _showExportNoaa;
		private bool _showExportAio;
		private bool _automaticAvcsExport;
		private RelayCommand2 _exportCommand;
		private RelayCommand2 _browseFolderCommand;
		private RelayCommand2 _browseAutomaticAvcsFolderCommand;
		private PropertyChangedEventHandler _propertyChanged;
		private readonly LicenseManager _licenseManager;
		private DispatcherTimer _autoExportTimer;
		/// <summary>
		/// Captured on the constructing thread; RecordExport marshals history changes onto it, and
		/// the automatic timer ticks on it.
		/// </summary>
		private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
		/// <summary>
		/// Replaced at the start of each RunExportAsync run, so CancelExport only reaches the run
		/// in progress.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Progress&lt;T&gt; captures the synchronization context current at construction, so
		/// OnProgressChanged runs on that context rather than on the builder's worker thread.
		/// </summary>
		private Progress<ProgressReport> _progress = new Progress<ProgressReport>();
		private bool _alert = true;
		private long _maximumProgress = 100L;
		private bool _showExportButton = true;
		/// <summary>
		/// Parameterless form with no license manager or tracker: it only sets fixed progress
		/// values and a message. Busy is assigned false while _busy is already false, so the setter
		/// never reaches the null BusynessSharer.
		/// </summary>
		public ExportViewModel()
		{
			Alert = false;
			MaximumProgress = 200L;
			CurrentProgress = 134L;
			CurrentProgressMessage = ResourceStrings.GetString(55718);
			Busy = false;
		}
		/// <summary>
		/// Folder for the export log and the history file, placed under the license manager's Senc
		/// folder.
		/// </summary>
		private string LogPath
		{
			get
			{
				return Path.Combine(_licenseManager.Senc, ResourceStrings.GetString(54103));
			}
		}
		/// <summary>
		/// Order matters here: ExportCommand must exist before ExportPath is assigned, because the
		/// ExportPath setter calls ExportCommand.RaiseCanExecuteChanged and CanExport. Any failure
		/// is written to the crash log and leaves the instance partly set up.
		/// </summary>
		public ExportViewModel(LicenseManager licenseManager, BusyTracker busyTracker)
		{
			try
			{
				_busyTracker = busyTracker;
				// This DispatcherTimer constructor starts the timer straight away, so the next
				// line stops it until the automatic setting is known.
				_autoExportTimer = new DispatcherTimer(TimeSpan.FromSeconds(60.0), DispatcherPriority.ApplicationIdle, new EventHandler(OnAutoExportTimerTick), _dispatcher);
				_autoExportTimer.Stop();
				Alert = false;
				_licenseManager = licenseManager;
				Busy = false;
				BrowseFolderCommand = new RelayCommand2(new Action(BrowseFolder));
				BrowseAutomaticAvcsFolderCommand = new RelayCommand2(new Action(BrowseAutomaticAvcsFolder));
				ExportCommand = new RelayCommand2(new Action(RunExportCommand), new Func<bool>(CanExport));
				BusynessSharer.BusyChanged += new BusyTracker.BusyChangedHandler(OnBusyChanged);
				ExportPath = AppConfiguration.GetValue(AppConfiguration.Current, ResourceStrings.GetString(54690), string.Empty);
				AutomaticAvcsPath = AppConfiguration.GetValue(AppConfiguration.Current, ResourceStrings.GetString(54967), string.Empty);
				// The field is set directly rather than through AutomaticAvcsExport. This avoids
				// the setter's side effects: writing the configuration back, copying ExportPath
				// into AutomaticAvcsPath, and starting or stopping the timer.
				_automaticAvcsExport = AppConfiguration.GetValue(AppConfiguration.Current, ResourceStrings.GetString(54928), false);
				if (_automaticAvcsExport)
				{
					StartAutoExportTimer();
				}
				LoadExportHistory();
			}
			catch (Exception exception)
			{
				CrashLogger.WriteToFile(ResourceStrings.GetString(55755), exception);
			}
		}
		/// <summary>
		/// When the history file is absent, ListOfExports keeps the empty collection from its field
		/// initializer.
		/// </summary>
		private void LoadExportHistory()
		{
			if (File.Exists(ExportHistoryPath))
			{
				using (FileStream stream = new FileStream(ExportHistoryPath, FileMode.Open, FileAccess.Read))
				{
					ListOfExports = ExportLogEntry.LoadLog(stream);
				}
			}
		}
		/// <summary>
		/// Does nothing when no source exists or cancellation was already requested. CanCancel goes
		/// false so the request cannot be repeated, and the builder sees the token through
		/// ExchangeSetBuilder.
		/// </summary>
		internal void CancelExport()
		{
			if (_cancellationTokenSource == null)
			{
				return;
			}
			if (_cancellationTokenSource.IsCancellationRequested)
			{
				return;
			}
			CurrentProgressMessage = ResourceStrings.GetString(5849);
			CanCancel = false;
			_cancellationTokenSource.Cancel();
		}
		/// <summary>
		/// ExportCommand is re-evaluated even when the dialog is dismissed, because CanExport
		/// depends on the current folder and busy state.
		/// </summary>
		private void BrowseFolder()
		{
			try
			{
				System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog
				{
					Description = ResourceStrings.GetString(53410)
				};
				if (!string.IsNullOrWhiteSpace(ExportPath))
				{
					dialog.SelectedPath = ExportPath;
				}
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					ExportPath = dialog.SelectedPath;
				}
				ExportCommand.RaiseCanExecuteChanged();
			}
			catch (Exception exception)
			{
				CrashLogger.WriteToFile(ResourceStrings.GetString(53774), exception);
			}
		}
		/// <summary>
		/// Only AutomaticAvcsPath is changed on OK. The dialog starts from ExportPath when that is
		/// set.
		/// </summary>
		private void BrowseAutomaticAvcsFolder()
		{
			try
			{
				System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog
				{
					Description = ResourceStrings.GetString(53835)
				};
				if (!string.IsNullOrWhiteSpace(ExportPath))
				{
					dialog.SelectedPath = ExportPath;
				}
				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					AutomaticAvcsPath = dialog.SelectedPath;
				}
				ExportCommand.RaiseCanExecuteChanged();
			}
			catch (Exception exception)
			{
				CrashLogger.WriteToFile(ResourceStrings.GetString(53774), exception);
			}
		}
		/// <summary>
		/// Returns the view to the single export button, hiding the per-kind buttons that
		/// ExportAvailableProductsAsync may have shown.
		/// </summary>
		private void ResetExportButtons()
		{
			ShowExportButton = true;
			ShowExportAIO = false;
			ShowExportAVCS = false;
			ShowExportNOAA = false;
		}
		/// <summary>
		/// Runs as async void from the command, so every exception is caught here. A busy Option0
		/// or Option3 component turns the request into a failed history entry with no path, rather
		/// than starting a second export.
		/// </summary>
		internal async void RunExportCommand()
		{
			try
			{
				if (BusynessSharer.IsBusy(ComponentKind.Option0))
				{
					RecordFailure(ResourceStrings.GetString(460161), ResourceStrings.GetString(460174), string.Empty, string.Empty);
				}
				else
				{
					if (BusynessSharer.IsBusy(ComponentKind.Option3))
					{
						RecordFailure(ResourceStrings.GetString(460161), ResourceStrings.GetString(460251), string.Empty, string.Empty);
					}
					else
					{
						ShowBusySpinner = true;
						// The holding scan and cell filtering run on a worker thread so the
						// dispatcher stays free while the spinner is shown.
						await Task.Run(new Func<Task>(ExportAvailableProductsAsync));
					}
				}
			}
			catch (Exception ex)
			{
				ResetExportButtons();
				CrashLogger.LogException(ResourceStrings.GetString(55677), ex);
			}
			finally
			{
				ShowBusySpinner = false;
			}
		}
		/// <summary>
		/// Builds one exchange set for productId into path. The order is: remove the old completed
		/// marker, create the output directory, write the in-progress marker, add the cells, load
		/// the permits, build, write the completed marker, then delete the in-progress marker. A
		/// failure or cancellation after the in-progress marker is written leaves that marker in
		/// place and writes no completed marker.
		/// </summary>
		public async Task RunExportAsync(Guid productId, string path, bool automatic = false)
		{
			LogWriter logWriter = null;
			string exportType = automatic ? ResourceStrings.GetString(460336) : ResourceStrings.GetString(460161);
			try
			{
				_cancellationTokenSource = new CancellationTokenSource();
				_lastEstimate = string.Empty;
				// TryDeleteCompletedMarker returns false only on an IOException. A manual export
				// carries on regardless, but an automatic one backs off.
				bool markerLocked = !TryDeleteCompletedMarker(path);
				if (automatic && markerLocked)
				{
					RetryAutoExportLater();
					// This return still runs the finally block, which clears Busy and resets the
					// buttons even though nothing was started.
					return;
				}
				Alert = false;
				Busy = true;
				CanCancel = true;
				_estimator = new DownloadEstimator();
				// Subscribed per run and removed in finally, so handlers never pile up across
				// repeated exports.
				_progress.ProgressChanged += new EventHandler<ProgressReport>(OnProgressChanged);
				DocumentStore store = _licenseManager.ChartReconciliation.Store;
				Catalog catalog = store.GetDocument(productId);
				VersionedFileStore fileStore = _licenseManager.ChartReconciliation.OpenChartFile(productId);
				PermitRegistry registry = _licenseManager.ChartReconciliation.Permits;
				string logPath = LogPath;
				logWriter = new LogWriter(logPath);
				logWriter.WriteProviderHeader(catalog, path);
				logWriter.AppendText(ResourceStrings.GetString(460345) + exportType);
				// Progress, cancellation and log output all reach the build through the builder,
				// and LoadPermits and the cell loop below configure it before BuildAsync.
				ExchangeSetBuilder builder = new ExchangeSetBuilder(catalog, fileStore, path, ResponseMode.Tabulated, _progress, _cancellationTokenSource.Token, logWriter);
				if (AppConfiguration.GetValue(AppConfiguration.Current, ResourceStrings.GetString(460378), false))
				{
					builder.Type = SelectionState.Selected;
					builder.FormatOptions = ToggleState2.On;
				}
				// FifthTypeId always gets FormatOptions switched on, whatever the configuration
				// flag says.
				if (productId == ProductGuids.FifthTypeId)
				{
					builder.FormatOptions = ToggleState2.On;
				}
				await Task.Run(new Action(builder.CreateOutputDirectory));
				WriteInProgressMarker(path, exportType);
				await Task.Run(delegate
				{
					List<string> files = HoldingLoader.ListHoldingFiles(_licenseManager.Senc);
					List<string> cellFiles = FilterCellFiles(files, productId, registry);
					// The edition count is set from the filtered list before any cell is added, so
					// it matches the number of AddEditionFromPath calls.
					builder.SetEditionNumber(cellFiles.Count);

					foreach (string cellFile in cellFiles)
					{
						builder.AddEditionFromPath(CellInfo.LoadCell(cellFile));
					}
				});
				LoadPermits(productId, logWriter, builder);
				WarningLog warnings = await builder.BuildAsync();
				WriteCompletedMarker(path, exportType);
				File.Delete(GetInProgressMarkerPath(path));
				RecordExport(true, exportType, string.Format(ResourceStrings.GetString(23797), ProductGuids.GetTypeName(productId), catalog.WeekNumber), path, logWriter.FilePath);
				Alert = true;
			}
			catch (OperationCanceledException)
			{
				if (logWriter != null)
				{
					logWriter.OnStarted();
				}
				RecordExport(false, exportType, ResourceStrings.GetString(460427), path, logWriter?.FilePath);
			}
			catch (Exception ex)
			{
				if (logWriter != null)
				{
					logWriter.OnError(ex);
				}
				RecordExport(false, exportType, ResourceStrings.GetString(460506), path, logWriter?.FilePath);
				Alert = true;
				CrashLogger.LogException(ResourceStrings.GetString(460577), ex);
			}
			finally
			{
				if (logWriter != null)
				{
					logWriter.OnCompleted();
				}
				_progress.ProgressChanged -= new EventHandler<ProgressReport>(OnProgressChanged);
				_estimator = null;
				Busy = false;
				ResetExportButtons();
			}
		}
		/// <summary>
		/// Records a rejected request that never reached a folder; callers pass empty path and log
		/// values.
		/// </summary>
		private void RecordFailure(string type, string description, string path, string logPath)
		{
			RecordExport(false, type, description, path, logPath);
		}
		/// <summary>
		/// Runs synchronously on the dispatcher so the bound collection is only changed there.
		/// Earlier entries for the same folder, compared case-insensitively, have their Path
		/// cleared, so only the newest entry keeps it. For example, an older entry for D:\Out is
		/// blanked when a new one for d:\out is added. The whole list is then rewritten, because
		/// FileMode.Create truncates the existing history file.
		/// </summary>
		private void RecordExport(bool success, string type, string description, string path, string logPath)
		{
			_dispatcher.Invoke(delegate
			{
				try
				{
					foreach (ExportLogEntry entry in ListOfExports.Where(x => x.Path.Equals(path, StringComparison.InvariantCultureIgnoreCase)))
					{
						entry.Path = string.Empty;
					}
					ListOfExports.Add(new ExportLogEntry
					{
						TimeStamp = DateTimeOffset.Now,
						Type = type,
						Description = description,
						Path = path,
						ExportLogPath = logPath,
						Success = success
					});
					Directory.CreateDirectory(LogPath);
					using (FileStream fileStream = new FileStream(ExportHistoryPath, FileMode.Create))
					{
						ExportLogEntry.SaveLog(ListOfExports, fileStream);
					}
				}
				catch (Exception exception)
				{
					CrashLogger.LogException(ResourceStrings.GetString(460622), exception);
				}
			});
		}
		private string ExportHistoryPath
		{
			get
			{
				return Path.Combine(LogPath, ResourceStrings.GetString(54116));
			}
		}
		/// <summary>
		/// Without a permit document for the product, a note goes to the export log and the
		/// builder's permits are left untouched. Otherwise only permits of other users whose report
		/// loads are passed on, and partial permits are switched off.
		/// </summary>
		private void LoadPermits(Guid productId, LogWriter logWriter, ExchangeSetBuilder builder)
		{
			PermitStore permitStore = new PermitStore(Path.Combine(_licenseManager.DataPath, ResourceStrings.GetString(54151)), true);
			PermitDocument document = permitStore.LoadPermitList(productId);
			if (document == null)
			{
				logWriter?.AppendText(ResourceStrings.GetString(54166));
				return;
			}
			List<IPackageInfo> permits = new List<IPackageInfo>();
			foreach (Permit2 permit in document.Permits.Where(IsOtherUserPermit))
			{
				PermitReport report = permitStore.LoadPermit(productId, permit.UserPermit);
				if (report != null)
				{
					permits.Add(new ProviderPermit(productId, permit.NiceName, permit.UserPermit, report.BuildText()));
				}
			}
			builder.SetPermits(permits);
			builder.ExportPartialPermits = false;
		}
		/// <summary>
		/// A cell name is the first eight characters of the file name without its extension; a
		/// shorter name makes Substring throw. For SecondTypeId, a file is kept only if its first
		/// two characters match a configured prefix (ignoring case), the registry has no key for
		/// the cell, and the cell's data file beside it is not locked. Other products keep a file
		/// only if the registry holds a permit for that cell and product.
		/// </summary>
		private List<string> FilterCellFiles(List<string> files, Guid productId, PermitRegistry registry)
		{
			if (productId == ProductGuids.SecondTypeId)
			{
				return files.Where(file =>
				{
					string cellName = Path.GetFileNameWithoutExtension(file).Substring(0, 8);
					if (!cellName.Substring(0, 2).Equals(ResourceStrings.GetString(124829), StringComparison.InvariantCultureIgnoreCase))
					{
						return false;
					}
					if (registry.HasKey(cellName))
					{
						return false;
					}
					CellInfo cell = CellInfo.LoadCell(file);
					return !FileLockChecker.IsFileLocked(Path.Combine(Path.GetDirectoryName(file), cellName + cell.CellFileExtension));
				}).ToList();
			}
			return files.Where(file =>
			{
				string cellName = Path.GetFileNameWithoutExtension(file).Substring(0, 8);
				return registry.HasPermit(cellName, productId);
			}).ToList();
		}
		/// <summary>
		/// A cancellation request overrides any report and shows the indeterminate cancelling
		/// state.
		/// </summary>
		private void OnProgressChanged(object sender, ProgressReport report)
		{
			if (_cancellationTokenSource.IsCancellationRequested)
			{
				CurrentProgressMessage = ResourceStrings.GetString(5849);
				ProgressIndeterminate = true;
				return;
			}
			string message = GetStateMessage(report);
			// Once started, the bar follows the report's counts: for example, 50 done of 200 gives
			// a bar at one quarter. An estimate is appended only when one has been produced.
			if (report.HasStarted)
			{
				MaximumProgress = report.TotalToDo;
				CurrentProgress = report.NumberDone;
				ProgressIndeterminate = false;
				string estimate = _estimator.FormatEstimate(report.NumberDone, report.TotalToDo);
				// A blank estimate keeps the last non-blank one, so the text does not flicker.
				// RunExportAsync clears _lastEstimate at the start of each run.
				if (!string.IsNullOrWhiteSpace(estimate))
				{
					_lastEstimate = estimate;
				}
				if (string.IsNullOrWhiteSpace(_lastEstimate))
				{
					CurrentProgressMessage = message;
					return;
				}
				CurrentProgressMessage = message + ResourceStrings.GetString(5823) + _lastEstimate;
				return;
			}
			CurrentProgressMessage = message;
			ProgressIndeterminate = true;
		}
		/// <summary>
		/// Verifying uses the same resource text as the cancelling message, and an unknown state
		/// gives an empty message.
		/// </summary>
		private string GetStateMessage(ProgressReport report)
		{
			switch (report.State)
			{
				case ProgressReport.ProgressState.Idle:
					return ResourceStrings.GetString(54275);
				case ProgressReport.ProgressState.Writing:
					return ResourceStrings.GetString(54310);
				case ProgressReport.ProgressState.Reading:
					return ResourceStrings.GetString(54347);
				case ProgressReport.ProgressState.Complete:
					return ResourceStrings.GetString(54374);
				case ProgressReport.ProgressState.Verifying:
					return ResourceStrings.GetString(5849);
				case ProgressReport.ProgressState.Finalizing:
					return ResourceStrings.GetString(54405);
				default:
					return string.Empty;
			}
		}
		/// <summary>
		/// ThirdTypeId and FifthTypeId are only filtered when the registry has a provider for them;
		/// SecondTypeId is always filtered. With no kind available, the buttons are reset and a
		/// failure is recorded.
		/// </summary>
		private async Task ExportAvailableProductsAsync()
		{
			PermitRegistry registry = _licenseManager.ChartReconciliation.Permits;
			List<string> files = HoldingLoader.ListHoldingFiles(_licenseManager.Senc);
			bool showExportAVCS = registry.HasProvider(ProductGuids.ThirdTypeId) && FilterCellFiles(files, ProductGuids.ThirdTypeId, registry).Any();
			bool showExportNOAA = FilterCellFiles(files, ProductGuids.SecondTypeId, registry).Any();
			bool showExportAIO = registry.HasProvider(ProductGuids.FifthTypeId) && FilterCellFiles(files, ProductGuids.FifthTypeId, registry).Any();
			if (!showExportAVCS && !showExportNOAA && !showExportAIO)
			{
				ResetExportButtons();
				RecordFailure(ResourceStrings.GetString(460161), ResourceStrings.GetString(460677), string.Empty, string.Empty);
				return;
			}
			ShowExportAVCS = showExportAVCS;
			ShowExportNOAA = showExportNOAA;
			ShowExportAIO = showExportAIO;
			ShowExportButton = false;
			// The three tests below exclude one another, so an export starts here only when
			// exactly one kind is available. With two or more, the per-kind buttons stay visible
			// for the user to choose and no export runs.
			if (ShowExportAVCS && !ShowExportNOAA && !ShowExportAIO)
			{
				ShowBusySpinner = false;
				await RunExportAsync(ProductGuids.ThirdTypeId, ExportPath, false);
			}
			if (!ShowExportAVCS && ShowExportNOAA && !ShowExportAIO)
			{
				ShowBusySpinner = false;
				await RunExportAsync(ProductGuids.SecondTypeId, ExportPath, false);
			}
			if (!ShowExportAVCS && !ShowExportNOAA && ShowExportAIO)
			{
				ShowBusySpinner = false;
				await RunExportAsync(ProductGuids.FifthTypeId, ExportPath, false);
			}
		}
		/// <summary>
		/// Directory.EnumerateFileSystemEntries throws for a folder that does not exist, so callers
		/// must pass an existing path.
		/// </summary>
		public bool IsDirectoryEmpty(string path)
		{
			return !Directory.EnumerateFileSystemEntries(path).Any();
		}
		/// <summary>
		/// Rejects blank paths, paths with invalid characters and relative paths. A root of two
		/// characters or fewer, such as "C:" from "C:folder", is rejected unless it equals the
		/// configured exception. A root starting with the configured prefix is rejected when, after
		/// trailing backslashes are trimmed, it has no further backslash from index 2 on.
		/// </summary>
		public static bool IsValidExportPath(string path)
		{
			if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) != -1 || !Path.IsPathRooted(path))
			{
				return false;
			}
			string text = Path.GetPathRoot(path);
			if (text.Length <= 2 && text != ResourceStrings.GetString(4492))
			{
				return false;
			}
			if (text.StartsWith(ResourceStrings.GetString(23495)) && text.TrimEnd(new char[]
			{
				'\\'
			}).IndexOf('\\', 2) == -1)
			{
				return false;
			}
			return true;
		}
		private bool PathIsValid
		{
			get
			{
				return IsValidExportPath(ExportPath);
			}
		}
		/// <summary>
		/// Returns false while either shared component kind is busy or the folder fails
		/// IsValidExportPath. An exception during validation is written to the crash log and the
		/// method then returns true.
		/// </summary>
		private bool CanExport()
		{
			if (BusynessSharer.IsBusy(ComponentKind.Option0, ComponentKind.Option3))
			{
				return false;
			}
			try
			{
				if (!PathIsValid)
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				CrashLogger.WriteToFile(ResourceStrings.GetString(54473) + ExportPath, ex);
			}
			return true;
		}
		/// <summary>
		/// The directory is only examined when an export could start. Any error counts as no
		/// existing exchange set.
		/// </summary>
		private bool CheckExchangeSetExists(string path)
		{
			bool result;
			try
			{
				if (CanExport())
				{
					result = ExchangeSetBuilder.IsExchangeSetDirectory(path);
				}
				else
				{
					result = false;
				}
			}
			catch (Exception ex)
			{
				CrashLogger.LogException(ResourceStrings.GetString(54454) + path, ex);
				return false;
			}
			return result;
		}
		public BusyTracker BusynessSharer
		{
			get
			{
				return _busyTracker;
			}
		}
		public bool Alert
		{
			get
			{
				return _alert;
			}
			set
			{
				if (_alert != value)
				{
					_alert = value;
					OnPropertyChanged(ResourceStrings.GetString(8437));
				}
			}
		}
		/// <summary>
		/// Each change is reported to the shared tracker under Option0 with this instance as owner.
		/// That report is what OnBusyChanged and other instances react to.
		/// </summary>
		public bool Busy
		{
			get
			{
				return _busy;
			}
			set
			{
				if (_busy != value)
				{
					_busy = value;
					BusynessSharer.UpdateEntry(ComponentKind.Option0, ResourceStrings.GetString(54550), this, value);
					OnPropertyChanged(ResourceStrings.GetString(4655));
				}
			}
		}
		public long MaximumProgress
		{
			get
			{
				return _maximumProgress;
			}
			set
			{
				if (_maximumProgress != value)
				{
					_maximumProgress = value;
					OnPropertyChanged(ResourceStrings.GetString(5425));
				}
			}
		}
		public long CurrentProgress
		{
			get
			{
				return _currentProgress;
			}
			set
			{
				if (_currentProgress != value)
				{
					_currentProgress = value;
					OnPropertyChanged(ResourceStrings.GetString(5394));
				}
			}
		}
		private string _lastEstimate = string.Empty;
		private string _currentProgressMessage = string.Empty;
		public string CurrentProgressMessage
		{
			get
			{
				return _currentProgressMessage;
			}
			set
			{
				if (value != _currentProgressMessage)
				{
					_currentProgressMessage = value;
					OnPropertyChanged(ResourceStrings.GetString(54583));
				}
			}
		}
		public bool ProgressIndeterminate
		{
			get
			{
				return _progressIndeterminate;
			}
			set
			{
				if (_progressIndeterminate != value)
				{
					_progressIndeterminate = value;
					OnPropertyChanged(ResourceStrings.GetString(54628));
				}
			}
		}
		public bool CanCancel
		{
			get
			{
				return _canCancel;
			}
			set
			{
				if (_canCancel != value)
				{
					_canCancel = value;
					OnPropertyChanged(ResourceStrings.GetString(54671));
				}
			}
		}
		/// <summary>
		/// Reacts only to a real change: it writes the folder under the same configuration key the
		/// constructor reads, re-evaluates the command, and checks whether the folder already holds
		/// an exchange set.
		/// </summary>
		public string ExportPath
		{
			get
			{
				return _exportPath;
			}
			set
			{
				if (SetProperty<string>(ref _exportPath, value, ResourceStrings.GetString(54690)))
				{
					AppConfiguration.SetValue(AppConfiguration.Current, ResourceStrings.GetString(54690), _exportPath);
					ExportCommand.RaiseCanExecuteChanged();
					ExchangeSetExists = CheckExchangeSetExists(ExportPath);
				}
			}
		}
		public bool ExchangeSetExists
		{
			get
			{
				return _exchangeSetExists;
			}
			set
			{
				SetProperty<bool>(ref _exchangeSetExists, value, ResourceStrings.GetString(54711));
			}
		}
		public bool ShowBusySpinner
		{
			get
			{
				return _showBusySpinner;
			}
			set
			{
				SetProperty<bool>(ref _showBusySpinner, value, ResourceStrings.GetString(54746));
			}
		}
		public bool ShowExportButton
		{
			get
			{
				return _showExportButton;
			}
			set
			{
				SetProperty<bool>(ref _showExportButton, value, ResourceStrings.GetString(54777));
			}
		}
		public bool ShowExportAVCS
		{
			get
			{
				return _showExportAvcs;
			}
			set
			{
				SetProperty<bool>(ref _showExportAvcs, value, ResourceStrings.GetString(54810));
			}
		}
		public bool ShowExportPRIMAR
		{
			get
			{
				return _showExportPrimar;
			}
			set
			{
				SetProperty<bool>(ref _showExportPrimar, value, ResourceStrings.GetString(54839));
			}
		}
		public bool ShowExportNOAA
		{
			get
			{
				return _showExportNoaa;
			}
			set
			{
				SetProperty<bool>(ref _showExportNoaa, value, ResourceStrings.GetString(54872));
			}
		}
		public bool ShowExportAIO
		{
			get
			{
				return _showExportAio;
			}
			set
			{
				SetProperty<bool>(ref _showExportAio, value, ResourceStrings.GetString(54901));
			}
		}
		/// <summary>
		/// Enabling or disabling persists the flag and starts or stops the timer. An empty
		/// automatic folder is first filled from ExportPath when that is set.
		/// </summary>
		public bool AutomaticAvcsExport
		{
			get
			{
				return _automaticAvcsExport;
			}
			set
			{
				if (SetProperty<bool>(ref _automaticAvcsExport, value, ResourceStrings.GetString(54928)))
				{
					AppConfiguration.SetValue(AppConfiguration.Current, ResourceStrings.GetString(54928), _automaticAvcsExport);
					if (StringExtensions.IsEmptyText(AutomaticAvcsPath) && !StringExtensions.IsEmptyText(ExportPath))
					{
						AutomaticAvcsPath = ExportPath;
					}
					if (AutomaticAvcsExport)
					{
						StartAutoExportTimer();
					}
					else
					{
						StopAutoExportTimer();
					}
				}
			}
		}
		public string AutomaticAvcsPath
		{
			get
			{
				return _automaticAvcsPath;
			}
			set
			{
				if (SetProperty<string>(ref _automaticAvcsPath, value, ResourceStrings.GetString(54967)))
				{
					AppConfiguration.SetValue(AppConfiguration.Current, ResourceStrings.GetString(54967), _automaticAvcsPath);
				}
			}
		}
		private string _automaticAvcsPath = string.Empty;
		private ObservableCollection<ExportLogEntry> _listOfExports = new ObservableCollection<ExportLogEntry>();
		public ObservableCollection<ExportLogEntry> ListOfExports
		{
			get
			{
				return _listOfExports;
			}
			set
			{
				SetProperty<ObservableCollection<ExportLogEntry>>(ref _listOfExports, value, ResourceStrings.GetString(55002));
			}
		}
		public RelayCommand2 ExportCommand
		{
			get
			{
				return _exportCommand;
			}
			set
			{
				_exportCommand = value;
			}
		}
		public RelayCommand2 BrowseFolderCommand
		{
			get
			{
				return _browseFolderCommand;
			}
			set
			{
				_browseFolderCommand = value;
			}
		}
		public RelayCommand2 BrowseAutomaticAvcsFolderCommand
		{
			get
			{
				return _browseAutomaticAvcsFolderCommand;
			}
			set
			{
				_browseAutomaticAvcsFolderCommand = value;
			}
		}
		private void OnPropertyChanged(string propertyName)
		{
			if (_propertyChanged != null)
			{
				_propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		/// <summary>
		/// Lock-free add and remove: the loop retries the combine or remove whenever another thread
		/// swapped _propertyChanged between the read and the CompareExchange.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler propertyChangedEventHandler = _propertyChanged;
				PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref _propertyChanged, value2, propertyChangedEventHandler2);
				}
				while (propertyChangedEventHandler != propertyChangedEventHandler2);
			}
			remove
			{
				PropertyChangedEventHandler propertyChangedEventHandler = _propertyChanged;
				PropertyChangedEventHandler propertyChangedEventHandler2;
				do
				{
					propertyChangedEventHandler2 = propertyChangedEventHandler;
					PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
					propertyChangedEventHandler = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref _propertyChanged, value2, propertyChangedEventHandler2);
				}
				while (propertyChangedEventHandler != propertyChangedEventHandler2);
			}
		}
		/// <summary>
		/// Compares with object.Equals and returns whether the value changed, so callers only
		/// persist or react on a real change. Assigning the same ExportPath string again writes
		/// nothing.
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
		/// <summary>
		/// Leaves out the permit of the current licence, so only other users' permits go into the
		/// exchange set.
		/// </summary>
		private bool IsOtherUserPermit(Permit2 permit)
		{
			return permit.UserPermit != _licenseManager.CurrentLicence.UserPermit;
		}
		/// <summary>
		/// Does nothing while automatic export is off. It pauses the timer while an Option0
		/// component is busy and starts it otherwise, and this is how the timer resumes after an
		/// export ends.
		/// </summary>
		private void UpdateAutoExport()
		{
			if (!AutomaticAvcsExport)
			{
				return;
			}
			if (BusynessSharer.IsBusy(ComponentKind.Option0))
			{
				PauseAutoExportTimer();
			}
			else
			{
				StartAutoExportTimer();
			}
		}
		private void StartAutoExportTimer()
		{
			AutoExportMessage = ResourceStrings.GetString(55029);
			_autoExportTimer.Start();
		}
		private void PauseAutoExportTimer()
		{
			AutoExportMessage = ResourceStrings.GetString(55058);
			_autoExportTimer.Stop();
		}
		/// <summary>
		/// Used when the completed marker could not be removed; the next attempt comes on the
		/// following tick, 60 seconds later.
		/// </summary>
		private void RetryAutoExportLater()
		{
			AutoExportMessage = ResourceStrings.GetString(55117);
			_autoExportTimer.Start();
		}
		/// <summary>
		/// A busy Option0 component pauses the timer, and a blank automatic folder leaves it
		/// running so the next tick tries again. Otherwise the timer stops before the automatic
		/// export starts, and UpdateAutoExport restarts it once a busy-end change arrives.
		/// </summary>
		private void OnAutoExportTimerTick(object sender, EventArgs e)
		{
			if (BusynessSharer.IsBusy(ComponentKind.Option0))
			{
				PauseAutoExportTimer();
				return;
			}
			if (StringExtensions.IsBlank(AutomaticAvcsPath))
			{
				return;
			}
			_autoExportTimer.Stop();
			AutoExportMessage = string.Empty;
			RunExportAsync(ProductGuids.ThirdTypeId, AutomaticAvcsPath, true);
		}
		private void StopAutoExportTimer()
		{
			_autoExportTimer.Stop();
			AutoExportMessage = string.Empty;
		}
		private string _autoExportMessage = string.Empty;
		public string AutoExportMessage
		{
			get
			{
				return _autoExportMessage;
			}
			set
			{
				SetProperty<string>(ref _autoExportMessage, value, ResourceStrings.GetString(55184));
			}
		}
		/// <summary>
		/// The marker's directory is created first, because this can run before anything else has
		/// written to the folder.
		/// </summary>
		private void WriteInProgressMarker(string folder, string exportType)
		{
			string path = GetInProgressMarkerPath(folder);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, string.Format(ResourceStrings.GetString(55219), exportType, DateTimeOffset.UtcNow));
		}
		private void WriteCompletedMarker(string folder, string exportType)
		{
			File.WriteAllText(GetCompletedMarkerPath(folder), string.Format(ResourceStrings.GetString(55365), exportType, DateTimeOffset.UtcNow));
		}
		/// <summary>
		/// The marker file name comes from configuration, with a resource default, and sits
		/// directly in the export folder. GetCompletedMarkerPath below follows the same rule.
		/// </summary>
		private string GetInProgressMarkerPath(string folder)
		{
			string text = AppConfiguration.GetValue(AppConfiguration.Current, ResourceStrings.GetString(55505), ResourceStrings.GetString(55552));
			return Path.Combine(folder, text);
		}
		private string GetCompletedMarkerPath(string folder)
		{
			string text = AppConfiguration.GetValue(AppConfiguration.Current, ResourceStrings.GetString(55595), ResourceStrings.GetString(55638));
			return Path.Combine(folder, text);
		}
		/// <summary>
		/// Only IOException is caught; other exceptions, such as a refused access, reach
		/// RunExportAsync's general failure handling.
		/// </summary>
		private bool TryDeleteCompletedMarker(string folder)
		{
			try
			{
				if (File.Exists(GetCompletedMarkerPath(folder)))
				{
					File.Delete(GetCompletedMarkerPath(folder));
				}
				return true;
			}
			catch (IOException ex)
			{
				Trace.WriteLine(ex.Message);
				return false;
			}
		}
		private void OnBusyChanged(object sender, ComponentKind kind, bool busy)
		{
			try
			{
				// Busy-start changes raised by this instance are ignored, since they come from its
				// own exports; its busy-end changes are handled so the timer and command recover.
				if (sender == this && busy)
				{
					return;
				}
				// Only the Option0 and Option3 kinds affect the timer and CanExport, so changes
				// for other kinds are ignored.
				if (kind != ComponentKind.Option0 && kind != ComponentKind.Option3)
				{
					return;
				}
				UpdateAutoExport();
				ExportCommand.RaiseCanExecuteChanged();
			}
			catch (Exception ex)
			{
				// Errors are logged here so they do not travel back into the tracker that raised
				// the event.
				CrashLogger.LogException(ResourceStrings.GetString(55677), ex);
			}
		}
	}
}
