/*
 * Collects a processing log in memory and writes it to a file named after its creation time. Each
 * method takes the same lock before it touches the shared buffer and counters, so callbacks from
 * several threads do not interleave. Only OnCompleted writes to disk: it adds a summary built from
 * the two counters and then writes out the whole buffer. The buffer is never cleared, so a later
 * OnCompleted rewrites the file with everything logged up to that point.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Routing
{
    class LogWriter : IProcessListener
    {
        private string filePath;
        private int entryCount;
        private int cellCount;

        /// <summary>
        /// The default folder is made of three resource-string segments under the machine-wide
        /// application data folder.
        /// </summary>
        internal LogWriter() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ResourceStrings.GetString(378956), ResourceStrings.GetString(378973), ResourceStrings.GetString(379830)))
        {
        }
        

        /// <summary>
        /// Guards both the buffer and the two counters.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly StringBuilder buffer = new StringBuilder();


        public LogWriter(string folder)
        {
            if (!new DirectoryInfo(folder).Exists)
            {
                Directory.CreateDirectory(folder);
            }

            // The name comes from the UTC time at construction in the invariant culture, so every
            // write goes to the same file; colons become hyphens because Windows does not allow
            // ':' in file names.
            string fileName = DateTime.UtcNow.ToString(ResourceStrings.GetString(33521), System.Globalization.CultureInfo.InvariantCulture).Replace(':', '-');
            fileName += ResourceStrings.GetString(379857);
            FilePath = Path.Combine(folder, fileName);
        }


        public string FilePath
        {
            get
            {
                return filePath;
            }

            private set
            {
                filePath = value;
            }
        }


        public void WriteProviderHeader(Catalog catalog, string path)
        {
            lock (syncRoot)
            {
                buffer.Append(ResourceStrings.GetString(39056));
                buffer.AppendLine(DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
                buffer.Append(ResourceStrings.GetString(379586));
                buffer.AppendLine(path);
                buffer.Append(ResourceStrings.GetString(379623));
                buffer.Append(catalog.Provider.Name + ResourceStrings.GetString(21530));
                // The update date is converted to UTC so that it matches the other timestamps in
                // the log.
                buffer.AppendLine(catalog.UpdateDate.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public void WriteCellSection(CellInfo cell)
        {
            lock (syncRoot)
            {
                buffer.Append(ResourceStrings.GetString(378760));
                buffer.AppendLine(string.Format(ResourceStrings.GetString(23797), cell.CellName, cell.EditionNumber));
                // A cell counts once in both counters, and each of its file references adds one
                // more entry. For example, a cell with 3 references raises cellCount by 1 and
                // entryCount by 4.
                cellCount++;
                entryCount++;

                foreach (CellInfo.CellFileReference fileReference in cell.FileReferences)
                {
                    buffer.Append(ResourceStrings.GetString(67309));
                    buffer.AppendLine(fileReference.FileName);
                    entryCount++;
                }
            }
        }

        public void AppendMessage(string message)
        {
            lock (syncRoot)
            {
                buffer.Append(ResourceStrings.GetString(379648));
                buffer.AppendLine(message);
                // Messages count as entries, while AppendFormatLine and AppendText add text
                // without touching either counter.
                entryCount++;
            }
        }

        public void OnCompleted()
        {
            lock (syncRoot)
            {
                buffer.AppendLine();
                buffer.Append(ResourceStrings.GetString(379671));
                buffer.Append(ResourceStrings.GetString(379706));
                buffer.Append(entryCount.ToString());
                buffer.Append(ResourceStrings.GetString(378857));
                buffer.Append(cellCount.ToString());
                buffer.AppendLine(ResourceStrings.GetString(378882));
                buffer.Append(ResourceStrings.GetString(39014));
                buffer.AppendLine(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                // WriteAllText replaces the whole file with the full buffer. Doing this inside the
                // lock means no append can land while the file is being written.
                File.WriteAllText(FilePath, buffer.ToString());
            }
        }

        public void AppendFormatLine(string name, string value)
        {
            lock (syncRoot)
            {
                buffer.AppendFormat(ResourceStrings.GetString(379725), name, value);
                buffer.AppendLine();
            }
        }

        public void AppendText(string text)
        {
            lock (syncRoot)
            {
                buffer.AppendLine(text);
            }
        }

        public void OnStarted()
        {
            lock (syncRoot)
            {
                buffer.AppendLine();
                buffer.AppendLine(ResourceStrings.GetString(379762));
                buffer.AppendLine(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            }
        }

        public void OnError(Exception exception)
        {
            lock (syncRoot)
            {
                using (CultureScope cultureScope = new CultureScope())
                {
                    buffer.AppendLine();
                    buffer.AppendLine(ResourceStrings.GetString(379799));
                    buffer.AppendLine(DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    buffer.Append(ResourceStrings.GetString(38960));
                    // Only the exception's message is recorded; its stack trace and inner
                    // exceptions are not.
                    buffer.AppendLine(exception.Message);
                }
            }
        }
    }
}
