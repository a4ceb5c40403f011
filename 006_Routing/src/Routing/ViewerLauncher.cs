/*
 * Starts an external tool, either to open a publication with a permit or to run an update check,
 * and reports the tool's exit code and output. LaunchViewer keeps a shared list of the viewers it
 * started, keyed by catalogue number. A repeat request for the same number brings the existing
 * window forward, and entries whose process has gone are dropped on the next request. Both methods
 * redirect the tool's output and wait a bounded time for it to finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Routing
{
    internal static class ViewerLauncher
    {
        /// <summary>
        /// This list is shared by all callers for the life of the process. It is filled after each
        /// successful launch and pruned only when a stale entry is met.
        /// </summary>
        private static List<RunningViewer> processes;

        [DllImport("user32.dll", EntryPoint = "SwitchToThisWindow")]
        public static extern void SwitchToThisWindow(IntPtr windowHandle, bool altTab);

        private static ProcessJob processJob;
        static ViewerLauncher()
        {
            Processae = new List<RunningViewer>();
            processJob = new ProcessJob();
        }

        public static List<RunningViewer> Processae { get => processes; set => processes = value; }

        public static LaunchResult LaunchViewer(ContentPaths contentPaths, Adept.Aenp.Permit permit, string catalogueNumber)
        {
            var catologueNumber = catalogueNumber;
            var result = new LaunchResult();

            // With a null permit nothing is started, and the returned result keeps ExitCode 0 and
            // null Details.
            if (permit != null)
            {
                var processInfo = Processae.FirstOrDefault(o => o.CatalogueNumber == catologueNumber);
                if (processInfo != null)
                {
                    // Matching both name and id guards against the recorded id having been reused
                    // by an unrelated process.
                    var existingProcess = Process.GetProcessesByName(processInfo.ProcessName).SingleOrDefault(p => p.Id == processInfo.ProcessId);
                    if (existingProcess != null)
                    {
                        SwitchToThisWindow(existingProcess.MainWindowHandle, true);
                        return result;
                    }
                    else
                    {
                        // The recorded process is gone, so its entry is removed and a fresh viewer
                        // is started below.
                        var ass = Processae.Remove(processInfo);
                    }
                }

                var sd = new PublicationIndex(contentPaths.CatalogueFile);

                var c2 = sd.GetEntryByCatalogNumber(catologueNumber);

                string targetPublicationFilename = Path.Combine(contentPaths.PublicationsPath, c2.PublicationFileName);
                //check if publication already downloaded
                if (PublicationFileVerifier.NeedsDownload(contentPaths, c2))
                {
                    // A publication that still needs downloading cannot be opened, so the launch
                    // fails with a FormatException that names the file.
                    throw new FormatException(ResourceStrings.GetString(64910) + targetPublicationFilename + ResourceStrings.GetString(64945));
                }

                string publicationFilename = Path.Combine(contentPaths.PublicationsPath, targetPublicationFilename);
                var startInfo = new ProcessStartInfo()
                {
                    FileName = GetToolPath(),
                    Arguments = ResourceStrings.GetString(64988) + StripQuotes(publicationFilename) +
                                ResourceStrings.GetString(65015) +
                                StripQuotes(permit.PermitString) + ResourceStrings.GetString(65026) +
                                StripQuotes(contentPaths.Root) +
                                ResourceStrings.GetString(65037),

                    CreateNoWindow = true,
                    UseShellExecute = false,
                    ErrorDialog = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true
                };

                var ddd = new Process();
                string errors = "";
                ddd.StartInfo = startInfo;
                // Output lines are appended without separators; this text becomes Details if the
                // tool exits early.
                ddd.OutputDataReceived += (o, e) => errors += e.Data;
                var done = ddd.Start();
                
                ddd.BeginOutputReadLine();
                // The wait is capped at 10000 ms, so a viewer that fails at startup is reported
                // within ten seconds.
                ddd.WaitForExit(10000);

                if (!ddd.HasExited) //The process didn't quit quickly so we assume that it started correctly
                {
                    var start = new RunningViewer()
                    {
                        CatalogueNumber = catologueNumber,
                        FileName = targetPublicationFilename,
                        ProcessId = ddd.Id,
                        ProcessName = ddd.ProcessName
                    };
                    Processae.Add(start);

                    bool suce = processJob.AddProcess(ddd.Handle);
                }
                else
                {
                    result.ExitCode = ddd.ExitCode;
                    result.Details = errors;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the tool with a fixed argument and waits up to 600000 ms, which is ten minutes. If
        /// the tool is still running then, a TimeoutException is thrown; otherwise its exit code
        /// and collected output are returned.
        /// </summary>
        public static LaunchResult RunUpdaterCheck()
        {
            var result = new LaunchResult();
            var startInfo = new ProcessStartInfo()
            {
                FileName = GetToolPath(),
                Arguments = ResourceStrings.GetString(65040),
                CreateNoWindow = true,
                UseShellExecute = false,
                ErrorDialog = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true
            };

            var ddd = new Process();
            string errors = string.Empty;
            ddd.StartInfo = startInfo;
            ddd.OutputDataReceived += (o, e) => errors += e.Data;
            var done = ddd.Start();

            ddd.BeginOutputReadLine();

            var didExit = ddd.WaitForExit(600000);

            if (ddd.HasExited)
            {
                result.ExitCode = ddd.ExitCode;
                result.Details = errors;
            }
            else
            {
                throw new TimeoutException(ResourceStrings.GetString(65081));
            }

            return result;

        }
        /// <summary>
        /// The tool lives in a subfolder beside the executing assembly, and both the folder and
        /// file names come from resource strings.
        /// </summary>
        private static string GetToolPath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ResourceStrings.GetString(65178), ResourceStrings.GetString(65199));
        }

        /// <summary>
        /// Removes every double quote from values placed into the argument string; null passes
        /// through as null.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value?.Replace("\"", string.Empty);
        }
    }
}
