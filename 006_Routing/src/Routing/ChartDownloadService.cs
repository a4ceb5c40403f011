/*
 * Installs downloaded chart cells through the UcsCom InstallTransmittal COM object. Each install
 * runs on a task under a LimitedTaskScheduler and releases its COM object in a finally block. The
 * batch path lists the cell subfolders of the PathResolver's temp download folder and installs
 * them in parallel. It logs each result to one shared SessionLogger, deletes a folder once it is
 * installed, and reports progress through a shared ProgressCounter. A folder whose install throws
 * is moved under the failed folder, keeping its path relative to the download folder, and the
 * error is then rethrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UcsCom;
using System.Security.AccessControl;

namespace Routing
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class ChartDownloadService
    {


        /// <summary>
        /// Blocks on Result until the task ends and returns the installer's result string; an
        /// install exception reaches the caller wrapped in an AggregateException, and the using
        /// block disposes the scheduler afterwards.
        /// </summary>
        public static string InstallDownloadedCell(PathResolver paths, string permit, string cellName, string sourceFolder)
        {
            using (var scheduler = new LimitedTaskScheduler(2))
            {
                return Task.Factory.StartNew<string>(() =>
                {
                    UcsCom.InstallTransmittal installer = new UcsCom.InstallTransmittal();
                    try
                    {
                        return installer.InstallDownloadedCell(permit, cellName, paths.Root, sourceFolder);
                    }
                    finally
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(installer);
                    }
                }, CancellationToken.None, TaskCreationOptions.None, scheduler).Result;
            }
        }

        /// <summary>
        /// Does nothing when the temp download folder does not exist, so in that case progress is
        /// never reported.
        /// </summary>
        public static async Task InstallDownloadedCellsAsync(string root, string permit, IProgress<ProgressCounter> progress, CancellationToken cancellationToken)
        {
            var paths = new PathResolver(root);
            var downloadFolder = paths.TempDownloadFolder;
            if (Directory.Exists(downloadFolder) == true)
            {
                // Only top-level subfolders matching the resource pattern count as cells; the
                // query is lazy, so Count() and the foreach each enumerate the directory.
                var cellFolders = Directory.EnumerateDirectories(downloadFolder, ResourceStrings.GetString(3407), SearchOption.TopDirectoryOnly);
                // The total is fixed before any work starts and is reported once at zero
                // completed.
                var counter = new ProgressCounter(cellFolders.Count());
                progress.Report(counter);
                cancellationToken.ThrowIfCancellationRequested();
                var processorCount = Environment.ProcessorCount;
                var logger = new SessionLogger(Path.Combine(root, ResourceStrings.GetString(40025)), ResourceStrings.GetString(458578));
                // Parallel installs are capped at the processor count; the outer finally disposes
                // the scheduler after every task has finished or failed.
                var scheduler = new LimitedTaskScheduler(processorCount);

                try
                {
                    try
                    {
                        var tasks = new List<Task>();
                        foreach (var folder in cellFolders)
                        {
                            string cellFolder = folder;
                            tasks.Add(Task.Factory.StartNew(() =>
                            {
                                // The token passed to StartNew cancels tasks that have not yet
                                // started; this check covers a task that starts just as
                                // cancellation is requested.
                                cancellationToken.ThrowIfCancellationRequested();
                                UcsCom.InstallTransmittal installer = new UcsCom.InstallTransmittal();
                                try
                                {
                                    string parentFolder = Path.GetDirectoryName(cellFolder);
                                    // Takes the last path segment: for cellFolder D\C1 the parent
                                    // is D, and the substring after D's length plus one separator
                                    // gives C1.
                                    var cellName = cellFolder.Substring((parentFolder.Length + 1));
                                    string result = installer.InstallDownloadedCell(permit, cellName, root, cellFolder);
                                    logger.Log(result);
                                }
                                catch (OperationCanceledException)
                                {
                                    // Cancellation is rethrown before the general handler, so the
                                    // folder is neither logged as failed nor moved and stays for a
                                    // later run.
                                    throw;
                                }
                                catch (Exception exc)
                                {
                                    logger.LogException(exc);
                                    // The failed folder is moved out of the download folder before
                                    // rethrowing. MoveFailedCell catches its own errors, so the
                                    // install exception is the one that propagates.
                                    MoveFailedCell(cellFolder, logger, paths);
                                    throw;
                                }
                                finally
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(installer);
                                }
                                // Reached only after a successful install, so only installed
                                // folders are deleted and counted; the counter is shared by all
                                // concurrent tasks.
                                DeleteDirectory(cellFolder);
                                counter.Increment();
                                progress.Report(counter);
                            }, cancellationToken, TaskCreationOptions.None, scheduler));
                        }

                        // WhenAll waits for every task. If any faulted, the await throws the first
                        // fault; if some were only canceled, it throws TaskCanceledException.
                        await Task.WhenAll(tasks);
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancellation logs just a blank line, other failures log the exception,
                        // and the finally flushes the log in every case.
                        logger.LogBlankLine();
                        throw;
                    }
                    catch (Exception exc)
                    {
                        logger.LogException(exc);
                        throw;
                    }
                    finally
                    {
                        logger.Flush();
                    }
                }
                finally
                {
                    scheduler.Dispose();
                }
            }
        }

        private static string GetRelativePath(string basePath, string fullPath)
        {
            // MakeRelativeUri gives a forward-slash relative path, turned into backslashes so
            // Path.Combine can append it under the failed folder.
            return new Uri(basePath + ResourceStrings.GetString(23492)).MakeRelativeUri(new Uri(fullPath)).OriginalString.Replace('/', '\\');
        }

        /// <summary>
        /// Any error is logged and swallowed; if the move fails, the cell folder stays where it
        /// was.
        /// </summary>
        private static void MoveFailedCell(string cellFolder, SessionLogger logger, PathResolver paths)
        {
            try
            {
                string failedFolder = paths.FailedFolder;
                string relativePath = GetRelativePath(paths.TempDownloadFolder, cellFolder);
                string destination = Path.Combine(failedFolder, relativePath);

                logger.Log(ResourceStrings.GetString(40313) + cellFolder + ResourceStrings.GetString(40364) + destination);
                MoveDirectory(cellFolder, destination);
                logger.Log(ResourceStrings.GetString(40373));
            }
            catch (Exception exc)
            {
                logger.LogException(exc);
            }
        }

        private static void MoveDirectory(string source, string destination)
        {
            // Creating and then recursively deleting the destination removes anything already at
            // that path and leaves its parent folders in place, because Directory.Move requires
            // the target not to exist.
            var created = Directory.CreateDirectory(destination);
            //For some reason one of the directories was already existing with a protected ACL
            //Lets just kill it and move on with life.
            Directory.Delete(destination, true);
            // Waits until the deletion is visible before attempting the move.
            while (Directory.Exists(destination))
            {
                Thread.SpinWait(100);
            }

            // An IOException on attempts 0 through 9 leads to a short spin and another try; the
            // eleventh try, attempt 10, rethrows.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Directory.Move(source, destination);
                    while (Directory.Exists(source))
                    {
                        Thread.SpinWait(100);
                    }
                    System.IO.DirectoryInfo dInfo = new DirectoryInfo(destination);
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();
                    // Clears protection so the moved folder inherits access rules from its new
                    // parent.
                    dSecurity.SetAccessRuleProtection(false, false);
                    dInfo.SetAccessControl(dSecurity);
                }
                catch (IOException)
                {
                    //There is a strange condition with some networked file systems that sometimes
                    //throws this error.... Just wait and try again.
                    if (attempt == 10)
                    {
                        throw;
                    }
                    else
                    {
                        Thread.SpinWait(50);
                        continue;
                    }
                }
                // Reached only when the move and the ACL change both succeed; the retry path skips
                // it with continue.
                break;
            }
        }

        public static async Task RefreshCellDirectoryAsync(string root)
        {
            // Runs the COM refresh off the caller's thread on a scheduler that allows one task.
            var scheduler = new LimitedTaskScheduler(1);
            await Task.Factory.StartNew(() =>
            {
                ChartDownloadService.RefreshCellDirectory(root);
            }, CancellationToken.None, TaskCreationOptions.None, scheduler);
        }

        private static void RefreshCellDirectory(string root)
        {
            var installer = new UcsCom.InstallTransmittal();
            try
            {
                installer.RefreshCellDirectory(root);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(installer);
            }
        }
        private static void DeleteDirectory(string path)
        {
            // A missing path is a no-op; after deleting, the loop waits until the directory no
            // longer shows as existing.
            if (Directory.Exists(path) == true)
            {
                System.IO.Directory.Delete(path, true);
                //make sure it has really deleted
                while (System.IO.Directory.Exists(path) == true)
                {
                    System.Threading.Thread.SpinWait(100);
                }
            }
        }
    }
}
