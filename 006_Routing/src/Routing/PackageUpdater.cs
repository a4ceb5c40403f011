/*
 * Downloads an update archive and individual package files, moves them from a download folder into
 * a content root, and reports progress along the way. RunUpdateAsync picks an edition string,
 * fetches the archive, and builds a plan by comparing the installed snapshot with the current one.
 * It then downloads, hash-checks and installs each planned record. A FileStore opened in the
 * constructor logs installs and errors until the run's finally block closes it.
 */
using System;
using System.Linq;

namespace Routing
{
    internal class PackageUpdater
    {
        private bool changed;
        private ContentPaths paths;
        private FileStore store;
        public PackageUpdater(ContentPaths paths)
        {
            this.Changed = false;
            this.paths = paths;
            // The store stays open from here until RunUpdateAsync's finally block closes it.
            this.store = new FileStore(paths.StatusFile);
            this.store.Initialize();
            this.store.Begin(ResourceStrings.GetString(64086));
        }
        public bool Changed
        {
            get
            {
                return this.changed;
            }
            private set
            {
                this.changed = value;
            }
        }
        public async System.Threading.Tasks.Task RunUpdateAsync(TextResult source, Uri uri, IProgress<UpdateProgress> progress, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                UpdateProgress status = new UpdateProgress();
                status.ActivityDescription = ResourceStrings.GetString(454828);
                status.ProgressMarquee = true;
                status.ActualUpdate = false;
                progress.Report(status);
                UpdateManifest manifest = new UpdateManifest(this.paths);
                string edition = ResourceStrings.GetString(463748);
                // Checked before the archive download, so it reflects the state at the start of
                // the run; when false, the three fixed files below are installed.
                bool hasManifest = System.IO.File.Exists(this.paths.UpdatesXmlFile);
                if (hasManifest)
                {
                    // With both files present, the edition is rebuilt from WeekNumber: "07-2024"
                    // gives Substring(3,4) "2024" plus Substring(0,2) "07", i.e. "202407". A
                    // WeekNumber shorter than seven characters throws here.
                    if (System.IO.File.Exists(this.paths.InstalledManifestFile) & !string.IsNullOrWhiteSpace(manifest.WeekNumber))
                        edition = manifest.WeekNumber.Substring(3, 4) + manifest.WeekNumber.Substring(0, 2);
                }
                this.Changed = await UpdateClient.DownloadArchiveAsync(edition, source, this.paths.DownloadFolder, uri, cancellationToken);
                // Nothing new arrived and the manifest asks for no update, so the run ends; the
                // finally block still closes the store.
                if (!this.Changed && !manifest.NeedsUpdate)
                    return;
                FileSnapshot current = new FileSnapshot(this.paths, manifest);
                FileSnapshot installed = new FileSnapshot(this.paths.InstalledManifestFile);
                DownloadPlan2 plan = new DownloadPlan2(installed, current);
                if (!hasManifest || plan.CopyUpdates)
                {
                    this.Install(System.IO.Path.Combine(this.paths.DownloadFolder, ResourceStrings.GetString(67615)));
                    this.Install(System.IO.Path.Combine(this.paths.DownloadFolder, ResourceStrings.GetString(65257)));
                    this.Install(System.IO.Path.Combine(this.paths.DownloadFolder, ResourceStrings.GetString(64304)));
                    this.Changed = true;
                }
                status.MaximumProgress = (int)plan.Downloads.Sum(record => record.Size);
                status.ProgressMarquee = false;
                status.ActualUpdate = true;
                progress.Report(status);
                foreach (PackageRecord record in plan.Downloads)
                {
                    status.ActivityDescription = ResourceStrings.GetString(463723) + System.IO.Path.GetFileName(record.Title);
                    progress.Report(status);
                    // A title that resolves outside either the download folder or the root is
                    // skipped without a download, but its size is still added below, so the
                    // progress total is still reached.
                    if (IsInsideFolder(this.paths.DownloadFolder, record.Title) && IsInsideFolder(this.paths.Root, record.Title))
                    {
                        await UpdateClient.DownloadFileAsync(record.Title, source, this.paths.DownloadFolder, uri, cancellationToken);
                        // The downloaded file's hash must equal the record's Location; on a
                        // mismatch the file is not installed and stays in the download folder.
                        if (new System.IO.FileInfo(System.IO.Path.Combine(this.paths.DownloadFolder, record.Title)).GetFileHash(false).Equals(record.Location))
                        {
                            this.Install(record);
                            this.Changed = true;
                        }
                    }
                    status.CurrentProgress += (int)record.Size;
                    progress.Report(status);
                }
            }
            catch (Exception ex)
            {
                this.store.LogError(ex);
                throw;
            }
            finally
            {
                this.store.Close();
            }
        }
        /// <summary>
        /// Resolves both paths to absolute form and checks that the result lies under the folder,
        /// ignoring case. The appended separator stops a sibling such as "C:\dl2" from matching
        /// "C:\dl". With folder "C:\dl" and relative "..\x", the full path "C:\x" fails. An empty
        /// folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string relative)
        {
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                root += System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, relative));
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Keeps the record's relative subpath under Root and creates any missing directories. It
        /// overwrites an existing file, deletes the downloaded copy, and records the download path
        /// as installed.
        /// </summary>
        private void Install(PackageRecord record)
        {
            string str1 = System.IO.Path.Combine(this.paths.DownloadFolder, record.Title);
            string str2 = System.IO.Path.Combine(this.paths.Root, record.Title);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(str2));
            System.IO.File.Copy(str1, str2, true);
            System.IO.File.Delete(str1);
            this.store.Record(str1, FileStore.ProgressStatus.Installed);
        }
        /// <summary>
        /// Unlike the record overload, this drops any subfolder and places the file directly under
        /// Root by name.
        /// </summary>
        private void Install(string file)
        {
            string str = System.IO.Path.Combine(this.paths.Root, System.IO.Path.GetFileName(file));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(str));
            System.IO.File.Copy(file, str, true);
            System.IO.File.Delete(file);
            this.store.Record(file, FileStore.ProgressStatus.Installed);
        }
    }
}
