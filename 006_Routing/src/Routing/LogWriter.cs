using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Routing
{
    /// <summary>
    /// Collects a whole run's log in memory under one lock and writes it to disk only when the run
    /// completes, so nothing is saved if OnCompleted is never called.
    /// </summary>
    class LogWriter : IProcessListener
    {
        private string filePath;
        private int entryCount;
        private int cellCount;

        internal LogWriter() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ResourceStrings.GetString(378956), ResourceStrings.GetString(378973), ResourceStrings.GetString(379830)))
        {
        }
        

        private readonly object syncRoot = new object();
        private readonly StringBuilder buffer = new StringBuilder();


        public LogWriter(string a)
        {
            var b = a;
            // The directory is created on first use, so the constructor needs create rights under
            // the given path.
            if (!new DirectoryInfo(b).Exists)
            {
                DirectoryInfo i = Directory.CreateDirectory(b);
            }

            var c = DateTime.UtcNow;
            // Colons are replaced because they are not allowed in Windows file names, so the UTC
            // timestamp can be used as the file name.
            string d = c.ToString(ResourceStrings.GetString(33521), System.Globalization.CultureInfo.InvariantCulture).Replace(':', '-');
            d += ResourceStrings.GetString(379857);
            // The name carries the construction time in UTC, so each instance writes its own file
            // unless two share the same formatted timestamp.
            FilePath = Path.Combine(b, d);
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


        public void WriteProviderHeader(Catalog a, string b)
        {
            lock (syncRoot)
            {
                StringBuilder l = buffer.Append(ResourceStrings.GetString(39056));
                StringBuilder m = buffer.AppendLine(DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
                buffer.Append(ResourceStrings.GetString(379586));
                StringBuilder s = buffer.AppendLine(b);
                StringBuilder v = buffer.Append(ResourceStrings.GetString(379623));
                StringBuilder bx = buffer.Append(a.Provider.Name + ResourceStrings.GetString(21530));
                StringBuilder cp = buffer.AppendLine(a.UpdateDate.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public void WriteCellSection(CellInfo a)
        {
            lock (syncRoot)
            {
                StringBuilder l = buffer.Append(ResourceStrings.GetString(378760));
                // Each cell section counts as one entry and one cell, and each of its file
                // references adds one more entry.
                StringBuilder by = buffer.AppendLine(string.Format(ResourceStrings.GetString(23797), a.CellName, a.EditionNumber));
                cellCount++;
                entryCount++;

                foreach (CellInfo.CellFileReference a2 in a.FileReferences)
                {
                    buffer.Append(ResourceStrings.GetString(67309));
                    StringBuilder bz = buffer.AppendLine(a2.FileName);
                    entryCount++;
                }
            }
        }

        public void AppendMessage(string a)
        {
            lock (syncRoot)
            {
                StringBuilder l = buffer.Append(ResourceStrings.GetString(379648));
                StringBuilder b = buffer.AppendLine(a);
                entryCount++;
            }
        }

        public void OnCompleted()
        {
            lock (syncRoot)
            {
                buffer.AppendLine();
                StringBuilder l = buffer.Append(ResourceStrings.GetString(379671));
                buffer.Append(ResourceStrings.GetString(379706));
                // The entry total covers cell sections, file references and messages, but not
                // provider headers, formatted lines, plain text or errors.
                buffer.Append(entryCount.ToString());
                buffer.Append(ResourceStrings.GetString(378857));
                buffer.Append(cellCount.ToString());
                buffer.AppendLine(ResourceStrings.GetString(378882));
                StringBuilder x = buffer.Append(ResourceStrings.GetString(39014));
                buffer.AppendLine(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                // Writes the whole buffer, replacing any file at that path. The buffer is not
                // cleared, so a second call writes everything again with a second totals block.
                File.WriteAllText(FilePath, buffer.ToString());
            }
        }

        public void AppendFormatLine(string a, string value)
        {
            lock (syncRoot)
            {
                buffer.AppendFormat(ResourceStrings.GetString(379725), a, value);
                StringBuilder c = buffer.AppendLine();
            }
        }

        public void AppendText(string a)
        {
            lock (syncRoot)
            {
                StringBuilder l = buffer.AppendLine(a);
            }
        }

        public void OnStarted()
        {
            lock (syncRoot)
            {
                buffer.AppendLine();
                StringBuilder l = buffer.AppendLine(ResourceStrings.GetString(379762));
                StringBuilder bx = buffer.AppendLine(DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            }
        }

        public void OnError(Exception a)
        {
            lock (syncRoot)
            {
                // The error lines are written under a CultureScope so that culture-dependent text,
                // such as the exception message, follows its culture.
                using (CultureScope a1 = new CultureScope())
                {
                    buffer.AppendLine();
                    StringBuilder l = buffer.AppendLine(ResourceStrings.GetString(379799));
                    StringBuilder m = buffer.AppendLine(DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    buffer.Append(ResourceStrings.GetString(38960));
                    StringBuilder b = buffer.AppendLine(a.Message);
                }
            }
        }
    }
}
