/*
 * Copies installation content from the source described by InstallationChecker into the locations
 * given by ContentPaths, and records each item's outcome in a FileStore opened on the status file.
 * InstallAsync runs the steps in a fixed order: permits, catalogue, updates folder, then
 * publications. With a forced reset, only publications found in a manifest are copied. Every
 * copied or skipped item, and the permits step, calls stepCompleted once, so CountPendingSteps can
 * size progress before InstallAsync runs. Cancellation is checked only before each file copy, and
 * InstallAsync records it as cancelled rather than rethrowing it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Routing
{
	internal class UpdateInstaller
    {
		#region Fields
        private string localUpdaterFile;
        private Action<string> busyTextSetter;
        /// <summary>
        /// Progress callback, invoked exactly once per finished or skipped item; CountPendingSteps
        /// must stay in step with these calls.
        /// </summary>
        private Action stepCompleted;
        private FileBackedStore contentStore;
        private ContentPaths contentPaths;
        private InstallationChecker installationChecker;
        /// <summary>
        /// Built from the status file in the constructor; InstallAsync brackets all logging between
        /// Begin and End.
        /// </summary>
        private FileStore fileStore;
        private CancellationTokenSource cancellationSource;
        private readonly string downloadStartedText = ResourceStrings.GetString(64736);
        private readonly string requestingPublicationsText = ResourceStrings.GetString(64773);
        private readonly string requestingCatalogueText = ResourceStrings.GetString(64820);
        private readonly string requestingPermitsText = ResourceStrings.GetString(64861);
		#endregion

		#region Construction
		/// <summary>
		/// Arguments are stored by position into differently named fields. jobManager is
		/// dereferenced for StatusFile, so passing null throws here.
		/// </summary>
		public UpdateInstaller(
			InstallationChecker dataObject,
			ContentPaths jobManager,
			FileBackedStore zipArchiver,
			string publicationsUpdaterLocalFile,
			Action<string> setBusyText,
			System.Action publicationsZipped,
			CancellationTokenSource cancellationTokenSource)
		{
			localUpdaterFile = publicationsUpdaterLocalFile;
			busyTextSetter = setBusyText;
			stepCompleted = publicationsZipped;
			installationChecker = dataObject;
			contentPaths = jobManager;
			contentStore = zipArchiver;
			cancellationSource = cancellationTokenSource;
			fileStore = new FileStore(jobManager.StatusFile);
		}
		#endregion

		#region Processing
        public async Task InstallAsync(bool isForceReset)
        {
            try
            {
				// Begin pairs with End in the finally block, which runs on success, cancellation
				// and failure alike.
				fileStore.Begin();
				fileStore.Log(ResourceStrings.GetString(464150));
				if(isForceReset)
				{
					fileStore.Log(ResourceStrings.GetString(464185));
				}

				if (!installationChecker.CanInstall)
				{
					// This goes to the general catch below, so it is logged as a failure and
					// rethrown to the caller.
					throw new FormatException(installationChecker.Message);
				}

				if (installationChecker.HasPermitsFile)
				{
					await RecordPermitsAsync();
				}

				if(installationChecker.HasCatalogue)
				{
					await CopyCatalogueAsync();
				}

                if (installationChecker.HasUpdatesFolder)
                {
                    await CopyUpdatesAsync();
                }
                
                if (installationChecker.HasPublications)
                {
                    if (isForceReset)
                    {
                        await CopyVerifiedPublicationsAsync();
                    }
                    else
                    {
                        await CopyPublicationsAsync();
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation is swallowed here, so the caller's await completes normally and
                // only the status file shows the cancellation.
                fileStore.MarkCancelled();
            }
            catch (Exception ex)
            {
                fileStore.MarkFailed(ex);
                // A bare throw keeps the original stack trace after the failure is recorded.
                throw;
            }
			finally
			{
				fileStore.End();
			}
        }
        #endregion

        #region Support
        /// <summary>
        /// Example: an updates folder holding 3 files, 2 publications, a catalogue and a permits
        /// file give 3 + 2 + 1 + 1 = 7. Publications that are skipped on a forced reset still
        /// count, because SkipPublication also calls stepCompleted.
        /// </summary>
        public int CountPendingSteps()
		{
			var totalOperations = 0;

			if (installationChecker.HasUpdatesFolder)
			{
				totalOperations += CountFiles(installationChecker.UpdatesFolder);
			}

			if (installationChecker.HasPublications)
			{
				totalOperations += installationChecker.Publications.Count;
			}


			if (installationChecker.HasCatalogue)
			{
				totalOperations += 1;
			}

			// RecordPermitsAsync calls stepCompleted once, so this step counts as one.
			if (installationChecker.HasPermitsFile)
			{
				totalOperations += 1;
			}

			return totalOperations;
		}

        private async Task CopyUpdatesAsync()
        {
            busyTextSetter(downloadStartedText);
            // Folder structure under the updates folder is recreated beneath the content root.
            await CopyDirectoryAsync(installationChecker.UpdatesFolder, contentPaths.Root);
        }

        private async Task CopyPublicationsAsync()
        {
            busyTextSetter(requestingPublicationsText);
            var publicationsFolder = Directory.CreateDirectory(contentPaths.PublicationsPath);
            foreach (var publication in installationChecker.Publications)
            {
                // Only the file name is kept, so two sources with the same name write to one
                // destination, and the later copy overwrites the earlier.
                await CopyFileAsync(publication, Path.Combine(contentPaths.PublicationsPath, Path.GetFileName(publication)));
            }
        }

        private async Task CopyVerifiedPublicationsAsync()
        {
            busyTextSetter(requestingPublicationsText);
            var manifestContent = contentStore.ReadContent();
            // The manifest is built from the stored content together with the local updater file,
            // and it decides which publications are copied.
            var manifest = new ManifestIndex(manifestContent, localUpdaterFile);
            var publicationsFolder = Directory.CreateDirectory(contentPaths.PublicationsPath);
            var publicationCollection = installationChecker.Publications;
            foreach (var publication in publicationCollection)
            {
                // The key is the file name up to the first underscore. For example, "ABC_2.dat"
                // gives "ABC", and "_ABC_2" also gives "ABC" because empty parts are removed.
                var fileName = GetPublicationKey(publication);
                if (manifest.Find(fileName) != null)
                {
                    await CopyFileAsync(publication, Path.Combine(contentPaths.PublicationsPath, Path.GetFileName(publication)));
                }
                else
                {
                    SkipPublication(publication);
                }
            }
        }

        /// <summary>
        /// A skipped publication is still recorded and still advances progress, so the totals from
        /// CountPendingSteps are reached.
        /// </summary>
        private void SkipPublication(string sourceFileName)
        {
			const FileStore.ProgressStatus status = FileStore.ProgressStatus.Skipped;
			fileStore.Record(sourceFileName, status);
            stepCompleted();
        }

        private async Task CopyCatalogueAsync()
        {
			busyTextSetter(requestingCatalogueText);
			// CreateDirectory does nothing if the folder already exists, so this line only ensures
			// the parent of the catalogue file is there.
			var catalogueFolder = Directory.CreateDirectory(Path.GetDirectoryName(contentPaths.CatalogueFile));
			await CopyFileAsync(
				sourceFileName: installationChecker.Catalogue,
				destinationFileName: contentPaths.CatalogueFile);
		}
        
        /// <summary>
        /// There is no await in this method, so it runs to completion synchronously. It also never
        /// calls ThrowIfCancelled, so cancellation is not checked during this step.
        /// </summary>
        private async Task RecordPermitsAsync()
        {
            busyTextSetter(requestingPermitsText);


            FileSyncer.CreateDefault().StoreFile(this.contentStore,
                DateTime.UtcNow, this.installationChecker.PermitsFile);
            fileStore.Record(installationChecker.PermitsFile,
                FileStore.ProgressStatus.Completed);
            stepCompleted();
        }

        private async Task CopyDirectoryAsync(string sourceFolder, string destinationFolder)
        {
            var destinationDirectory = Directory.CreateDirectory(destinationFolder);
            // All nested folders are listed recursively. Each is then handled only for its direct
            // files, so every nested file is copied once.
            var subFolders = Directory.GetDirectories(sourceFolder, ResourceStrings.GetString(3407), SearchOption.AllDirectories);
            for (int x = 0; x < subFolders.Length; x++)
            {
                var subFolder = subFolders[x];
                var newFolder = Directory.CreateDirectory(subFolder.Replace(sourceFolder, destinationFolder));

				foreach (var sourceFile in Directory.EnumerateFiles(subFolder))
				{
					await CopyFileAsync(
						sourceFileName: sourceFile,
						destinationFileName: sourceFile.Replace(sourceFolder, destinationFolder));
				}
			}

			// These are files directly in the source folder. The destination appends everything
			// from the last backslash, which includes that separator.
			foreach (var sourceFile in Directory.EnumerateFiles(sourceFolder))
			{
				await CopyFileAsync(
					sourceFileName: sourceFile,
					destinationFileName: destinationFolder + sourceFile.Substring(sourceFile.LastIndexOf('\\')));
			}
        }

        /// <summary>
        /// File.Create truncates any existing destination file. The success record is written only
        /// after both streams are closed.
        /// </summary>
        private async Task CopyFileAsync(string sourceFileName, string destinationFileName)
        {
            ThrowIfCancelled();
            using (var sr = File.OpenRead(sourceFileName))
            using (var cs = File.Create(destinationFileName))
            {
                await CopyStreamAsync(
                    sourceStream: sr,
                    destinationStream: cs);
            }

            fileStore.Record(sourceFileName, FileStore.ProgressStatus.Completed);
        }

        private async Task CopyStreamAsync(
            FileStream sourceStream, 
            FileStream destinationStream)
        {
            await sourceStream.CopyToAsync(destinationStream);
            // Progress is reported before CopyFileAsync records completion, so a failure while
            // recording still leaves the step counted.
            stepCompleted();
        }

        private int CountFiles(string folder)
        {
            var allFiles = Directory.EnumerateFiles(folder, ResourceStrings.GetString(3407), SearchOption.AllDirectories);
            return allFiles.Count();
        }

        private string GetPublicationKey(string fileName)
        {
            var parts = Path.GetFileName(fileName).Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Any())
            {
                return parts[0];
            }
            // Returned when the name is empty or contains only underscores.
            return string.Empty;
        }

        private void ThrowIfCancelled()
        {
            if (cancellationSource.IsCancellationRequested)
            {
                // This is thrown as TaskCanceledException so that the matching catch in
                // InstallAsync handles it.
                throw new TaskCanceledException();
            }
        }
        #endregion
    }
}
