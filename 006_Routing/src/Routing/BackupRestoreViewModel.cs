using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

#nullable disable
namespace Routing
{  
#nullable enable
	internal class BackupRestoreViewModel : NotifyPropertyChangedBase
	{
		private int _progress;
		private int _maximum;
		private int _tab_selected_item;
		private bool _marquee;
		private bool _busy;
		private bool _restart_required;
		private bool _export_overlays;
		private bool _import_overlays;
		private string? m_backup_path;
		private string? m_restore_path;
		private string? _progress_message;
		private string? _backup_error_message;
		private string? _restore_error_message;
		private Progress<ProgressState>? m_autosave_progress;
		private CancellationTokenSource? m_cts_autosave;
		private IOverlayExportOptions m_exporter;
		private IOverlayImporter m_importer;
		private ITextTransform m_path_transform;
		private IDisplayOptions m_model;
		private BusyTracker m_busy_tracker;
		private bool _enable_import_overlays;

		/// <summary>
		/// All handlers are attached once here, and nothing in this class detaches them.
		/// </summary>
		public BackupRestoreViewModel(IOverlayExportOptions Exporter, IOverlayImporter Importer, ITextTransform PathTransform, IDisplayOptions Model, BusyTracker Tracker)
		{
			m_exporter = Exporter;
			m_importer = Importer;
			m_path_transform = PathTransform;
			m_busy_tracker = Tracker;
			m_model = Model;
			m_backup_path = m_model.ExportPath;
			m_restore_path = m_model.ImportPath;

			// show a marquee animation when in the designer
			if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
			{
				this.CurrentProgress = 23;
				this.MaximumProgress = 100;
				this.Marquee = true;
			}

			// The browse, backup and restore buttons all depend on HasEntries, so every busy
			// change must make them re-query their enabled state.
			m_busy_tracker.BusyChanged += HandleBusyChanged;

			// create the progress reporter used by the running operation
			m_autosave_progress = new Progress<ProgressState>();
			// The Progress is created here in the constructor, on the UI thread, so
			// ProgressChanged is posted back to that thread and can set bound properties directly.
			m_autosave_progress.ProgressChanged += HandleAutosaveProgressChanged;

			this.BackupBrowseClickCommand = new RelayCommand2(BackupBrowseClickCommand_Executed, BrowseClickCommand_CanExecute);
			this.RestoreBrowseClickCommand = new RelayCommand2(RestoreBrowseClickCommand_Executed, BrowseClickCommand_CanExecute);
			this.BackupClickCommand = new RelayCommand2(BackupClickCommand_Executed, BackupClickCommand_CanExecute);
			this.RestoreClickCommand = new RelayCommand2(RestoreClickCommand_Executed, RestoreClickCommand_CanExecute);
			this.CancelClickCommand = new RelayCommand2(CancelClickCommand_Executed);
			this.RestartClickCommand = new RelayCommand2(RestartClickCommand_Executed);

			m_exporter.Finished += OnBackupCancelled;
			m_exporter.Started += ShowBackupProgress;
			m_exporter.MessageReported += OnBackupError;

			m_importer.Finished += OnRestoreSucceeded;
			m_importer.Started += OnRestoreCompleted;
			m_importer.MessageReported += OnRestoreError;

			// take the saved settings without writing them back
			this.EnableImportOverlays = true;
			this._export_overlays = m_model.ExportOverlaysFlag;
			this._import_overlays = m_model.ImportOverlaysFlag;
			this._tab_selected_item = m_model.ActiveTab;
		}

		/// <summary>
		/// Can the browse buttons be enabled
		/// </summary>
		/// <returns></returns>
		private bool BrowseClickCommand_CanExecute()
		{
			return !m_busy_tracker.HasEntries();
		}

		/// <summary>
		/// Can the backup button be enabled
		/// </summary>
		/// <returns></returns>
		private bool BackupClickCommand_CanExecute()
		{
            // most recent path must not be empty
			if (string.IsNullOrWhiteSpace(this.BackupPath))
			{
				return false;
			}

			// should not have an operation going on
			if (m_busy_tracker.HasEntries())
			{
				return false;
			}

            // the path should be for an existing directory, which is the simple case to handle
            if (Directory.Exists(this.BackupPath))
			{
				return true;
			}

            // otherwise the user is trying to backup to a new directory - maybe - so must  have
            // access to the parent directory in order to enable backing up to the new directory
            if (Directory.Exists(Path.GetDirectoryName(this.BackupPath)))
            {
                return true;
            }

			return false;
		}

		/// <summary>
		/// Can the restore button be enabled
		/// </summary>
		/// <returns></returns>
		private bool RestoreClickCommand_CanExecute()
		{
			if (string.IsNullOrWhiteSpace(this.RestorePath))
			{
				return false;
			}

			// should not have an operation going on
			if (m_busy_tracker.HasEntries())
			{
				return false;
			}

			// might be a file name stored in our settings that the user has since deleted. Must exist
			if (!File.Exists(this.RestorePath))
			{
				return false;
			}

			// must be a zip file
			if (!Path.GetExtension(this.RestorePath).Equals(".zip", StringComparison.InvariantCultureIgnoreCase))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Clear messages and progress before a new operation
		/// </summary>
		private void OperationStarted()
		{
			// Only the messages and the position are reset. MaximumProgress and Busy keep their
			// values until the next progress report or finish callback.
			this.ProgressMessage = string.Empty;
			this.BackupErrorMessage = string.Empty;
			this.RestoreErrorMessage = string.Empty;
			this.CurrentProgress = 0;
		}

		private void ReportFailedImport(string msg)
		{
			this.RestoreErrorMessage = "Failed to import data - " + msg;
		}

		/// <summary>
		/// Operation is done, may fail or suceed
		/// </summary>
		private void OperationFinished()
		{
			this.Busy = false;
		}

		/// <summary>
		/// Callback when the running operation reports an update to the progress bar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void HandleAutosaveProgressChanged(object? sender, ProgressState args)
		{
			// The maximum is set before the position, so the bar never measures the new position
			// against the old maximum.
			if (this.MaximumProgress != args.MaximumProgress)
			{
				this.MaximumProgress = args.MaximumProgress;
			}
			this.CurrentProgress = args.CurrentProgress;
			this.ProgressMessage = args.CurrentOperation;
		}

		/// <summary>
		/// Gets/sets the position of the progress indicator for import and export operations.
		/// </summary>
		public int CurrentProgress
		{
			get
			{
				return this._progress;
			}
			set
			{
				this.SetProperty(ref this._progress, value, "CurrentProgress");
			}
		}

		/// <summary>
		/// Gets/sets the status text for import and export operations.
		/// </summary>
		public string? ProgressMessage
		{
			get
			{
				return this._progress_message;
			}
			set
			{
				this.SetProperty(ref this._progress_message, value, "ProgressMessage");
			}
		}

		/// <summary>
		/// Gets/sets the error text for export operations.
		/// </summary>
		public string? BackupErrorMessage
		{
			get
			{
				return this._backup_error_message;
			}
			set
			{
				this.SetProperty(ref this._backup_error_message, value, "BackupErrorMessage");
			}
		}

		/// <summary>
		/// Gets/sets the error text for import operations.
		/// </summary>
		public string? RestoreErrorMessage
		{
			get
			{
				return this._restore_error_message;
			}
			set
			{
				this.SetProperty(ref this._restore_error_message, value, "RestoreErrorMessage");
			}
		}

		/// <summary>
		/// Gets/sets the maximum of the progress indicator for import and export operations.
		/// </summary>
		public int MaximumProgress
		{
			get
			{
				return this._maximum;
			}
			set
			{
				this.SetProperty(ref this._maximum, value, "MaximumProgress");
			}
		}

		/// <summary>
		/// Gets/sets whether the progress bar's marquee animation activates.
		/// </summary>
		public bool Marquee
		{
			get
			{
				return this._marquee;
			}
			set
			{
				this.SetProperty(ref this._marquee, value, "Marquee");
			}
		}

		/// <summary>
		/// Gets/sets whether an import or export operation is in progress.
		/// </summary>
		public bool Busy
		{
			get
			{
				return this._busy;
			}
			set
			{
				this.SetProperty(ref this._busy, value, "Busy");
			}
		}

		/// <summary>
		/// Gets/sets the full path of the target for export operations.
		/// </summary>
		public string? BackupPath
		{
			get
			{
				return m_backup_path;
			}
			set
			{
				if (SetProperty(ref m_backup_path, value, nameof(BackupPath)))
				{
					// Every accepted change is stored in the settings at once, so the last path is
					// offered again next time.
					m_model.ExportPath = m_backup_path;
					// The enabled state of the backup button depends on this path, so it is
					// re-evaluated after each change.
					this.BackupClickCommand.RaiseCanExecuteChanged();
				}
			}
		}

		/// <summary>
		/// Gets/sets the full path of the source file for import operations.
		/// </summary>
		public string? RestorePath
		{
			get
			{
				return this.m_restore_path;
			}
			set
			{
				if (this.SetProperty<string?>(ref this.m_restore_path, value, nameof(RestorePath)))
				{
					m_model.ImportPath = m_restore_path;
					// The enabled state of the restore button depends on this path, so it is
					// re-evaluated after each change.
					this.RestoreClickCommand.RaiseCanExecuteChanged();
				}
			}
		}

		/// <summary>
		/// Gets/sets whether the application needs a restart to apply the imported changes.
		/// </summary>
		public bool RestartRequired
		{
			get
			{
				return this._restart_required;
			}
			set
			{
				this.SetProperty<bool>(ref this._restart_required, value, nameof(RestartRequired));
			}
		}

		/// <summary>
		/// Gets/sets whether the user wants to export the data overlays
		/// </summary>
		public bool ExportOverlays
		{
			get
			{
				return this._export_overlays;
			}
			set
			{
				if (this.SetProperty<bool>(ref this._export_overlays, value, nameof(ExportOverlays)))
				{
					m_model.ExportOverlaysFlag = value;
				}
			}
		}

		/// <summary>
		/// Gets/sets whether the user wants to import the data overlays
		/// </summary>
		public bool ImportOverlays
		{
			get
			{
				return this._import_overlays;
			}
			set
			{
				if (this.SetProperty<bool>(ref this._import_overlays, value, nameof(ImportOverlays)))
				{
					m_model.ImportOverlaysFlag = value;
				}
			}
		}

		/// <summary>
		/// Gets/sets whether the option for the user to override whether the data overlays will be imported is displayed
		/// <remarks>If the export file does not have the overlays then there is no option for the user</remarks>
		/// </summary>
		public bool EnableImportOverlays
		{
			get
			{
				return this._enable_import_overlays;
			}
			set
			{
				this.SetProperty<bool>(ref this._enable_import_overlays, value, nameof(EnableImportOverlays));
			}
		}

		/// <summary>
		/// Gets/sets the active tab
		/// </summary>
		public int SelectedTabIndex
		{
			get
			{
				return this._tab_selected_item;
			}
			set
			{
				if (this.SetProperty<int>(ref this._tab_selected_item, value, "SelectedTabIndex"))
				{
					m_model.ActiveTab = value;
				}
			}
		}

		/// <summary>
		/// Gets the command to launch a file dialog to choose the backup path
		/// </summary>
		public RelayCommand2 BackupBrowseClickCommand { get; set; }

		/// <summary>
		/// Gets the command to launch a file dialog to choose the restore file to be imported.
		/// </summary>
		public RelayCommand2 RestoreBrowseClickCommand { get; set; }

		/// <summary>
		/// Gets the command to terminate a long-running operation
		/// </summary>
		public RelayCommand2 CancelClickCommand { get; set; }

		/// <summary>
		/// Gets the command to restart the application
		/// </summary>
		public RelayCommand2 RestartClickCommand { get; set; }

		/// <summary>
		/// Gets the command to start a long-running export operation
		/// </summary>
		public RelayCommand2 BackupClickCommand { get; set; }

		/// <summary>
		/// Gets the command to start a long-running import operation
		/// </summary>
		public RelayCommand2 RestoreClickCommand { get; set; }

		private void CancelClickCommand_Executed()
		{
			// When no operation is running, cancel only clears Busy.
			if (m_cts_autosave != null)
			{
				m_cts_autosave.Cancel();
				// The token has already been handed to the running operation. Cancel is raised
				// before Dispose so that operation still sees the request.
				m_cts_autosave.Dispose();
				m_cts_autosave = null;
			}

			OperationFinished();
		}

		private void BackupBrowseClickCommand_Executed()
		{
			try
			{
				this.BackupErrorMessage = string.Empty;
				// A null or blank result means no path was chosen, and the current BackupPath is
				// kept.
				string? file_name = m_path_transform.PickFolder(BackupPath);

				if (string.IsNullOrWhiteSpace(file_name))
				{
					return;
				}

                this.BackupPath = file_name;

				// clear all fields because the old messages are no longer relevant
				OperationStarted();
			}
			catch (System.Exception e)
			{
				this.BackupErrorMessage = e.Message;
			}
		}

		private void RestoreBrowseClickCommand_Executed()
		{
			try
			{
				this.RestoreErrorMessage = string.Empty;

				// default or last chosen
				string? file_spec = m_path_transform.PickArchive(this.RestorePath);

				if (string.IsNullOrWhiteSpace(file_spec))
				{
					return;
				}

				this.RestorePath = file_spec;

				// The archive is opened once here to check it and to learn whether it contains
				// overlays, before any restore is started.
				ValidationResult3 status = m_importer.LoadOverlay(this.RestorePath);

				// validate the zip file is something that can be opened
				if (status.Errors.Any())
				{
					// The errors are joined with no separator between them.
					string message = string.Join("", status.Errors);
					this.ReportFailedImport(message);
				}
				else
				{
					// default to what the zip file was when exported
					this.EnableImportOverlays = status.IncludesOverlays;

					// clear all fields because the old messages are no longer relevant
					OperationStarted();
				}
			}
			catch (System.Exception e)
			{
				this.RestoreErrorMessage = e.Message;
			}
		}

		private void RestartClickCommand_Executed()
		{
			Process proc = Process.GetCurrentProcess();

			// the restart monitor receives the id of the current process
			int ProcessID = proc.Id;

			// sibling file RestartMonitor.exe not a child folder
			string? file_name = Path.Combine(Path.GetDirectoryName(proc.MainModule.FileName), "RestartMonitor.exe");
			// If RestartMonitor.exe is not beside the executable, the click does nothing.
			if (File.Exists(file_name))
			{
				Process.Start(new ProcessStartInfo()
				{
					FileName = file_name,
					Arguments = ProcessID.ToString(),
					UseShellExecute = false,
					CreateNoWindow = true
				});
			}
		}

		/// <summary>
		/// Start the export operation to the backup path
		/// </summary>
		private async void BackupClickCommand_Executed()
		{
			try
			{
				this.OperationStarted();
				// The checkbox value is copied before the run starts, so later changes to the
				// checkbox do not affect a running backup.
				m_exporter.ExportOverlays = ExportOverlays;
				await RunOperation(m_exporter, BackupPath);
			}
			catch (Exception e)
			{
				this.BackupErrorMessage = e.Message;
				CrashLogger.WriteToFile("Backup failed", e);
			}
		}

		/// <summary>
		/// Start the import operation from the restore file
		/// </summary>
		private async void RestoreClickCommand_Executed()
		{
			try
			{
				this.OperationStarted();
				// The checkbox value is copied before the run starts, so later changes to the
				// checkbox do not affect a running restore.
				m_importer.ImportOverlays = ImportOverlays;
				await RunOperation(m_importer, RestorePath);
			}
			catch (Exception e)
			{
				this.RestoreErrorMessage = e.Message;
				CrashLogger.WriteToFile("Restore failed", e);
			}
		}

		/// <summary>
		/// Export operation reports progress
		/// </summary>
		public void ShowBackupProgress()
		{
			this.ProgressMessage = "Backing up...";
		}

		/// <summary>
		/// Export operation has finished
		/// </summary>
		public void OnBackupCancelled()
		{
			this.BackupErrorMessage = "Successfully cancelled backup";
			this.OperationFinished();
		}

		/// <summary>
		/// Export operation failed
		/// </summary>
		/// <param name="message"></param>
		public void OnBackupError(string message)
		{
			// Only Busy is cleared here. The progress text and position stay as the failure left
			// them.
			this.Busy = false;
			this.BackupErrorMessage = message;
		}

		/// <summary>
		/// Import operation reports that it is complete: the importer raises Started once every file
		/// is written
		/// </summary>
		public void OnRestoreCompleted()
		{
			this.RestartRequired = true;
			this.ProgressMessage = "Complete.  Please Restart StatWin.";
		}

		/// <summary>
		/// Import operation ended: the importer raises Finished only for a cancelled restore, whose
		/// restored folders it has removed, so there is nothing to restart for
		/// </summary>
		public void OnRestoreSucceeded()
		{
			this.RestartRequired = false;
			this.RestoreErrorMessage = string.Empty;
			this.OperationFinished();
		}

		/// <summary>
		/// Import operation failed
		/// </summary>
		/// <param name="message"></param>
		public void OnRestoreError(string message)
		{
			// Only Busy is cleared here. The progress text and position stay as the failure left
			// them.
			this.Busy = false;
			this.RestoreErrorMessage = message;
		}

		/// <summary>
		/// Runs an export or import operation on the given path
		/// </summary>
		/// <param name="importer"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		private async Task RunOperation(IFileImporter importer, string? path)
		{
			// A null or empty path returns without setting Busy or adding a tracker entry, so
			// nothing needs to be undone.
			if (importer == null || string.IsNullOrEmpty(path))
			{
				return;
			}

			// An unsupported path is reported through ReportMessage and the method returns before
			// Busy is set.
			if (!importer.CanHandle(path))
			{
				importer.ReportMessage("Unsupported file");
				return;
			}

			this.Busy = true;
			// Each run gets a fresh token source. CancelClickCommand_Executed disposes it and sets
			// it to null, so a second cancel does nothing.
			m_cts_autosave = new CancellationTokenSource();

			try
			{
				// The entry is added before the await and removed in the finally block, so the
				// buttons become usable again even when RunAsync throws or is cancelled.
				m_busy_tracker.UpdateEntry(ComponentKind.Option3, "BackupRestore", this, true);
				await importer.RunAsync(path, m_autosave_progress, m_cts_autosave.Token);
			}
			finally
			{
				m_busy_tracker.UpdateEntry(ComponentKind.Option3, "BackupRestore", this, false);
			}
		}

		/// <summary>
		/// Busy state changed, update the enabled state of the commands
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="kind"></param>
		/// <param name="busy"></param>
		private void HandleBusyChanged(object? sender, ComponentKind kind, bool busy)
		{
			this.BackupBrowseClickCommand.RaiseCanExecuteChanged();
			this.RestoreBrowseClickCommand.RaiseCanExecuteChanged();
			this.BackupClickCommand.RaiseCanExecuteChanged();
			this.RestoreClickCommand.RaiseCanExecuteChanged();
		}
	}
}
#nullable restore
