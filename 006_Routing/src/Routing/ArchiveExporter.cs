/*
 * Builds a zip backup of the workspace folders that the LicenseManager points to, with overlay
 * files added when ExportOverlays is set. RunAsync moves the work onto a thread-pool task. Export
 * resolves the target file name, gathers files through CollectFiles, and writes one entry per file
 * under a path whose application-name segment is renamed with a backup suffix. It then adds a
 * ProductReport manifest. Progress is reported once before the loop, after each file and at the
 * end, and cancellation is checked before each file. ExportOverlays is read on the worker thread,
 * so it has to be set before RunAsync is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
// System
using System.Windows;
// Telrik
using Telerik.Windows.Controls;
// Zip
using Ionic.Zip;
using System.IO.Compression;


namespace Routing
{
    /// <summary>
    /// Contains business logic for exporting workspaces
    /// </summary>
    public class ArchiveExporter : UpdateProviderBase, IOverlayExportOptions, IFileImporter
    {
        #region Constants
        private const string WildcardPattern = "*";
        private const string ZipExtension = ".zip";
        #endregion

        #region Private fields
        /// <summary>
        /// Read by CollectFiles to decide whether the overlay folder is added, logged by Export,
        /// and stored as IncludesOverlays in the file collection that goes into the manifest.
        /// </summary>
        private bool exportOverlays;
        private LicenseManager licenseManager;
        #endregion

        #region ArchiveExporter
        public ArchiveExporter(LicenseManager licenseManager)
        {
            this.licenseManager = licenseManager;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Include overlays in export file
        /// </summary>
        public bool ExportOverlays
        {
            get { return exportOverlays; }
            set { exportOverlays = value; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Export from known folders
        /// </summary>
        public override Task RunAsync(string path, IProgress<ProgressState> progress, CancellationToken cancellationToken)
        {
            // Any exception thrown by Export, including OperationCanceledException, comes back to
            // the caller through the returned task.
            return Task.Run(() => Export(path, progress, cancellationToken));
        }
        #endregion

        #region Private methods

        #region Export
        /// <summary>
        /// Runs on a worker thread from RunAsync. A cancelled export deletes the partly written
        /// archive before rethrowing, so no truncated zip is left behind.
        /// </summary>
        private void Export(string path, IProgress<ProgressState> progress, CancellationToken cancellationToken)
        {
            WindowsUpdateProvider logger = new WindowsUpdateProvider();

            // Declared outside the try so the cancel handler can delete the archive. It stays null
            // if ResolveFileName throws, and File.Exists(null) returns false.
            string file = null;

            try
            {
                // Get the start time
                var startTime = DateTimeOffset.UtcNow;

                // Resolve filename
                file = ResolveFileName(path, startTime);

                // Start logging
                logger.LogHeading(file);
                logger.LogMessage(string.Format("ExportOverlays: {0}", ExportOverlays));

                var rootFolderName = licenseManager.Distributor.ApplicationName;
                // ArchiveImporter.GetRestoreFolders builds the same suffix, so its folder check
                // accepts the entry names written here, and an import restores into the renamed
                // folders rather than the live ones.
                var replaceFolderName = rootFolderName + "_CentralisedWorkspaceBackup";

                logger.LogMessage("Collecting 'workspace' files");

                // Gather statistics
                var files = CollectFiles();

                // The progress total is the number of collected files, so it is reached once every
                // file has been added.
                var progressState = new ProgressState(files.Count);
                progress.Report(progressState);

                // FileMode.CreateNew throws IOException if the target already exists. That
                // exception goes to the general catch, which logs and rethrows without deleting
                // the existing file.
                logger.LogMessage("Creating 'Archived Workspace' (*.zip) file...");

                // Create new zip file
                using (FileStream zipToOpen = new FileStream(file, FileMode.CreateNew))
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create, true))
                {
                    logger.LogMessage("Zip archive: Creating 'Archived Workspace' entries (*.!x)...");

                    // For each file in FileStatsinfo
                    foreach (var item in files)
                    {
                        // Checked before each file, so a file that is already being written is
                        // finished before the cancel takes effect.
                        cancellationToken.ThrowIfCancellationRequested();

                        progressState.CurrentOperation = $"Copying file '{item.FullName}'";
                        progress.Report(progressState);

                        // Create entry and place in archive
                        var entry = ZipFileExtensions.CreateEntryFromFile(archive, item.FullName, item.FullName.Replace(rootFolderName, replaceFolderName));
                        progressState.IncrementProgress();
                    }

                    // The manifest is written after all file entries. ArchiveImporter.LoadOverlay
                    // reads it back and compares its user permit, application version and product
                    // key with the current licence.
                    logger.LogMessage("Finished creating 'Archived Workspace' entries (*.!x)");

                    // Create manifest object
                    var manifest = new ProductReport(
                        new LiveProductInfo(licenseManager, files),
                        startTime);

                    // Create manifest entry in archive
                    manifest.WriteToArchive(archive);
                }

                progressState.CurrentOperation = $"Finished exporting to '{file}'";
                logger.LogProgress(files.Count);

                progress.Report(progressState);

                OnStarted();
            }
            catch (OperationCanceledException)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                logger.LogStart();
                OnFinished();
                throw;
            }
            catch (Exception e)
            {
                logger.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Concatenates the licence's UserPermit, the fixed text and the start time formatted in
        /// UTC with the invariant culture. Exports started in different seconds therefore get
        /// different names, which matters because the file is opened with CreateNew.
        /// </summary>
        private string BuildDefaultFileName(DateTimeOffset timestamp)
        {
            var binNumber = licenseManager.CurrentLicence.UserPermit;
            var archiveName = "Archived Workspace";
            var startTime = timestamp.UtcDateTime;
            return binNumber + archiveName + startTime.ToString("_yyyy-MM-dd_HH-mm-ss.000.UTC", System.Globalization.CultureInfo.InvariantCulture) + ".zip";
        }

        /// <summary>
        /// Returns the files found in six licence-defined workspace folders, plus the overlays
        /// folder when ExportOverlays is set. Folders that do not exist are skipped without an
        /// error.
        /// </summary>
        private FileCollection CollectFiles()
        {
            var files = new List<FileInfo>();
            // The collection initializer calls Add, so two folder properties that return the same
            // path, or a null path, make this line throw before any file is collected.
            Dictionary<string, string> folders = new Dictionary<string, string>()
            {
                { licenseManager.Senc, "*" },
                { licenseManager.AENPFolders.Root, "*" },
                { licenseManager.WeatherFolder, "*" },
                { licenseManager.NavAreaFolder, "*" },
                { licenseManager.RoutePlanTemplatesFolder, "*" },
                { licenseManager.WeatherRouteOptFolder, "*" },
            };

            if (ExportOverlays)
            {
                // Only top-level overlay files with these extensions are taken. They are compared
                // with FileInfo.Extension, which includes the dot and is matched case-sensitively,
                // so "a.map" is taken and "a.MAP" is not.
                folders.Add(AppPaths2.OverlaysFolder, ".map,.bmp,.tif,.shp");
            }

            foreach (var folder in folders)
            {
                DirectoryInfo directory = new DirectoryInfo(folder.Key);

                // Check directory exists
                if (directory.Exists)
                {
                    // Collect for all
                    if (folder.Value == "*")
                    {
                        // A "*" value takes every file in the folder and all of its subfolders.
                        files.AddRange(directory.GetFiles("*", SearchOption.AllDirectories));
                    }
                    else
                    {
                        var allowedExtensions = folder.Value.Split(new char[] { ',' });

                        var extFileInfos = directory.EnumerateFiles("*", SearchOption.TopDirectoryOnly);

                        files.AddRange(extFileInfos.Where(a => allowedExtensions.Contains(a.Extension)));
                    }
                }
            }

            return new FileCollection() { Files = files, IncludesOverlays = ExportOverlays };
        }

        /// <summary>
        /// A path with an extension is treated as a file name: "backup.zip" or "backup.ZIP" is kept
        /// as is, and "backup.7z" becomes "backup.7z.zip". A path without an extension is treated
        /// as a folder, and the default name is placed inside it, so a folder name containing a dot
        /// also gets ".zip" appended.
        /// </summary>
        private string ResolveFileName(string path, DateTimeOffset startTime)
        {
            if (Path.HasExtension(path))
            {
                if (!Path.GetExtension(path).Equals(".zip", StringComparison.InvariantCultureIgnoreCase))
                {
                    return path + ".zip";
                }
                else
                {
                    return path;
                }
            }

            var fileName = BuildDefaultFileName(startTime);
            return Path.Combine(path, fileName);
        }
        #endregion

        /// <summary>
        /// Test if destination path is a file name or a path
        /// </summary>
        public override bool CanHandle(string path)
        {
            // Accepts any existing directory, or any path ending in ".zip" (case-insensitive)
            // whether or not the file exists yet.
            if (Directory.Exists(path))
            {
                return true;
            }
            return Path.GetExtension(path).Equals(".zip", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
