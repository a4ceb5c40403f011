using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    /// <summary>
    /// The status log of one install or download pass, kept as an XML file: the pass's state and
    /// status message, the status of each file handled, and the log and error lines. Every change
    /// is written at once, so another reader sees the pass as it goes.
    /// </summary>
    internal class FileStore
    {
        internal enum ProgressStatus
        {
            Downloaded,
            Installed,
            Skipped,
            Completed
        }

        private readonly string statusFile;
        private readonly Dictionary<string, ProgressStatus> files = new Dictionary<string, ProgressStatus>(StringComparer.OrdinalIgnoreCase);
        private readonly List<XElement> lines = new List<XElement>();
        private string state = string.Empty;
        private string statusMessage = string.Empty;

        public FileStore(string statusFile)
        {
            this.statusFile = statusFile;
        }

        public string State => state;

        public string StatusMessage => statusMessage;

        public IReadOnlyDictionary<string, ProgressStatus> Files => files;

        /// <summary>
        /// Starts an empty log.
        /// </summary>
        public void Initialize()
        {
            files.Clear();
            lines.Clear();
            state = string.Empty;
            statusMessage = string.Empty;
        }

        /// <summary>
        /// Reads the log of an earlier pass, if there is one.
        /// </summary>
        public void Load()
        {
            Initialize();
            if (!File.Exists(statusFile))
            {
                return;
            }
            XElement root = XElement.Load(statusFile);
            state = (string)root.Attribute("state") ?? string.Empty;
            statusMessage = (string)root.Attribute("message") ?? string.Empty;
            foreach (XElement file in root.Elements("File"))
            {
                ProgressStatus status;
                if (Enum.TryParse((string)file.Attribute("status"), out status))
                {
                    files[(string)file.Attribute("path")] = status;
                }
            }
            lines.AddRange(root.Elements().Where(e => e.Name == "Log" || e.Name == "Error"));
        }

        public void Begin()
        {
            Begin(statusMessage);
        }

        public void Begin(string message)
        {
            state = "Running";
            statusMessage = message;
            lines.Add(new XElement("Log", new XAttribute("time", DateTime.UtcNow), "Started"));
            Save();
        }

        public void SetStatusMessage(string message)
        {
            statusMessage = message;
            Save();
        }

        public void Log(string message)
        {
            lines.Add(new XElement("Log", new XAttribute("time", DateTime.UtcNow), message));
            Save();
        }

        public void LogError(Exception error)
        {
            lines.Add(new XElement("Error", new XAttribute("time", DateTime.UtcNow), error.ToString()));
            Save();
        }

        public void Record(string path, ProgressStatus status)
        {
            SetFileStatus(path, status);
        }

        public void SetFileStatus(string path, ProgressStatus status)
        {
            files[path] = status;
            Save();
        }

        public void MarkCancelled()
        {
            state = "Cancelled";
            Save();
        }

        public void MarkFailed(Exception error)
        {
            state = "Failed";
            LogError(error);
        }

        /// <summary>
        /// Ends the pass: one still running counts as completed; a cancelled or failed one keeps
        /// its state.
        /// </summary>
        public void End()
        {
            if (state == "Running")
            {
                state = "Completed";
            }
            lines.Add(new XElement("Log", new XAttribute("time", DateTime.UtcNow), "Ended"));
            Save();
        }

        public void Close()
        {
            End();
        }

        public void Save()
        {
            string folder = Path.GetDirectoryName(statusFile);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            new XElement("Status",
                new XAttribute("state", state),
                new XAttribute("message", statusMessage ?? string.Empty),
                files.Select(f => new XElement("File", new XAttribute("path", f.Key), new XAttribute("status", f.Value))),
                lines).Save(statusFile);
        }
    }
}
