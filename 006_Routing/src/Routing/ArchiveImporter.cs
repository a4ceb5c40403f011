/*
 * Validates and restores workspace zips written by ArchiveExporter. LoadOverlay reads the
 * archive's manifest and compares user permit, application version and product key with the
 * current licence, collecting mismatches in a ValidationResult3 instead of throwing. RunAsync runs
 * Import on a thread-pool task. Import extracts each entry to the absolute path stored as its
 * name, skipping the manifest and, unless ImportOverlays is set, overlay files. Every destination
 * has to lie inside one of the backup-suffixed folders from GetRestoreFolders, and cancelling
 * deletes those folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
// Telerik
using Telerik.Windows.Controls;
using System.IO.Compression;


namespace Routing
{
    /// <summary>
    /// Contains business logic for importing workspaces
    /// </summary>
    internal class ArchiveImporter : UpdateProviderBase, IOverlayImporter, IFileImporter
    {
        #region Private fields
        private LicenseManager licenseManager;
        /// <summary>
        /// Read only by Import, where it decides whether entries with overlay extensions are
        /// extracted.
        /// </summary>
        private bool importOverlays;
        #endregion

        #region ArchiveImporter
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="licenseManager"></param>
        public ArchiveImporter(LicenseManager licenseManager)
        {
            this.licenseManager = licenseManager;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Import overlays from the archive
        /// </summary>
        public bool ImportOverlays
        {
            get { return importOverlays; }
            set { importOverlays = value; }
        }
        #endregion

        #region IFileImporter
        public override Task RunAsync(string path, IProgress<ProgressState> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() => Import(path, progress, cancellationToken));
        }
        #endregion

        #region IOverlayImporter
        /// <summary>
        /// A missing file or an unreadable manifest returns early with a single error. Otherwise
        /// all three licence checks run, so every mismatch is listed together in the result.
        /// </summary>
        public ValidationResult3 LoadOverlay(string path)
        {
            CatalogueUpdateProvider logger = new CatalogueUpdateProvider();

            ValidationResult3 result = new ValidationResult3();

            try
            {
                logger.LogHeading(path);

                if (!File.Exists(path))
                {
                    var error = "File does not exist";
                    logger.LogMessage(error);
                    result.Errors.Add(error);
                    return result;
                }

                // Opens the archive a second time. If the file is not a valid zip, the exception
                // goes to the catch below and is rethrown, rather than being added to Errors.
                var manifest = ReadManifest(path);

                if (manifest == null)
                {
                    var error = "Zip manifest is invalid";
                    logger.LogMessage("ERROR: " + error);
                    result.Errors.Add(error);
                    return result;
                }

                if (licenseManager.CurrentLicence.UserPermit != manifest.UserPermit)
                {
                    var error = "Archive BIN check failed. Possibly from another distribution. App BIN: " + licenseManager.CurrentLicence.UserPermit + ".";
                    logger.LogMessage("ERROR: " + error);
                    result.Errors.Add(error);
                }

                // Only a newer archive is refused; archives from older or equal versions pass. The
                // Version constructor throws on a malformed CyrotoVersion.
                if (new Version(licenseManager.CyrotoVersion) < manifest.ApplicationVersion)
                {
                    var error = string.Format("Application version check failed. Archive version {0} is too greater than the application.", manifest.ApplicationVersion);
                    logger.LogMessage("ERROR: " + error);
                    result.Errors.Add(error);
                }

                if (!licenseManager.InstalledProductKey.Equals(manifest.InstalledProductKey, StringComparison.InvariantCultureIgnoreCase))
                {
                    var error = "Upgrade Product Key check failed. Archive upgrade product key invalid";
                    logger.LogMessage("ERROR: " + error);
                    result.Errors.Add(error);
                }

                logger.LogMessage(string.Format("Archive Check IncludesOverlays=[{0}]...", manifest.IncludesOverlays));

                if (!result.Errors.Any())
                {
                    logger.LogMessage("Zip Archive is valid");
                }

                // IncludesOverlays is filled in even when checks failed, so callers have to
                // inspect Errors before trusting the archive.
                result.IncludesOverlays = manifest.IncludesOverlays;

                return result;
            }
            catch (Exception e)
            {
                logger.LogException(e);
                throw e;
            }
        }
        #endregion

        #region Private methods

        #region Import
            private void Import(string path, IProgress<ProgressState> progress, CancellationToken cancellationToken)
        {
            OfflineUpdateProvider logger = new OfflineUpdateProvider();

            try
            {
                // Start logging
                logger.LogHeading(path);
                logger.LogMessage(string.Format("ImportOverlays: {0}", ImportOverlays));

                logger.LogMessage("Loading source *.zip file...");

                // Same extension list the exporter uses. Contains is case-sensitive, so an entry
                // ending ".MAP" is extracted even when ImportOverlays is false.
                var overlayExtensions = ".map,.bmp,.tif,.shp".Split(new char[] { ',' });
                var restoreFolders = GetRestoreFolders();

                // Open zip file
                using (FileStream zipToOpen = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Read))
                {
                    // The total counts every entry, but only extracted files call
                    // IncrementProgress, so the manifest and skipped overlays never advance it.
                    var info = new ProgressState(archive.Entries.Count);
                    progress.Report(info);

                    // Count stats
                    int fileCount = 0;

                    foreach (var entry in archive.Entries)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (entry.FullName == ProductReport.ManifestLabel)
                        {
                            continue;
                        }

                        if (overlayExtensions.Contains(Path.GetExtension(entry.FullName)) && !ImportOverlays)
                            continue;

                        // GetFullPath normalizes the absolute entry name, collapsing any ".."
                        // segments, before the prefix check. A relative name would resolve against
                        // the current directory.
                        var destination = Path.GetFullPath(entry.FullName);
                        // Restore folders end with a separator, so
                        // "C:\Nav_CentralisedWorkspaceBackup2\x" does not match the folder
                        // "C:\Nav_CentralisedWorkspaceBackup\".
                        if (!restoreFolders.Any(f => destination.StartsWith(f, StringComparison.OrdinalIgnoreCase)))
                        {
                            // Throwing here ends the whole import. Files already extracted stay on
                            // disk because the general catch deletes nothing.
                            throw new InvalidDataException(string.Format("Archive entry '{0}' is outside the workspace folders.", entry.FullName));
                        }

                        fileCount++;

                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                        // With overwrite set to false, an existing file at the destination makes
                        // ExtractToFile throw IOException, which ends the import.
                        entry.ExtractToFile(destination, false);

                        info.CurrentOperation = $"Writing file '{entry.FullName}'";
                        info.IncrementProgress();
                        progress.Report(info);
                    }

                    info.CurrentOperation = "Finished Importing Files";
                    progress.Report(info);

                    logger.LogProgress(fileCount);

                    OnStarted();
                }
            }
            catch (OperationCanceledException)
            {
                // On cancel, the backup restore folders are removed.
                foreach (var backupFolder in GetRestoreFolders().Where(f => f.Contains("_CentralisedWorkspaceBackup")))
                {
                    // Only restore folders whose path contains the backup suffix are deleted,
                    // together with everything extracted into them so far. If the application name
                    // is empty, nothing is renamed and the folders usually lack the suffix.
                    if (Directory.Exists(backupFolder))
                    {
                        Directory.Delete(backupFolder, true);
                    }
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
        #endregion

        /// <summary>
        /// Drops null or empty folder paths, replaces the application name with its backup-suffixed
        /// form, normalizes each path and ends it with exactly one separator. For example,
        /// "C:\Data\Nav\Weather\" becomes "C:\Data\Nav_CentralisedWorkspaceBackup\Weather\".
        /// </summary>
        private string[] GetRestoreFolders()
        {
            var rootFolderName = licenseManager.Distributor.ApplicationName;
            var replaceFolderName = rootFolderName + "_CentralisedWorkspaceBackup";
            var folders = new[]
            {
                licenseManager.Senc,
                licenseManager.AENPFolders.Root,
                licenseManager.WeatherFolder,
                licenseManager.NavAreaFolder,
                licenseManager.RoutePlanTemplatesFolder,
                licenseManager.WeatherRouteOptFolder,
                AppPaths2.OverlaysFolder,
            };

            return folders
                .Where(f => !string.IsNullOrEmpty(f))
                .Select(f => Path.GetFullPath(string.IsNullOrEmpty(rootFolderName) ? f : f.Replace(rootFolderName, replaceFolderName))
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar)
                .ToArray();
        }

        /// <summary>
        /// Returns whatever ProductReport.ReadFromArchive gives, and LoadOverlay treats a null
        /// result as an invalid archive.
        /// </summary>
        private ProductReport ReadManifest(string path)
        {
            using (FileStream zipToOpen = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Read))
            {
                return ProductReport.ReadFromArchive(archive);
            }
        }

        #endregion

        #region IFileImporter
        /// <summary>
        /// Accepts any existing file regardless of extension. Its contents are checked later by
        /// LoadOverlay or Import.
        /// </summary>
        public override bool CanHandle(string path)
        {
            return File.Exists(path);
        }
        #endregion
    }
}
