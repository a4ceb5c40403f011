/*
 * Models package downloads. PackageItem pairs a rate record with one named entry (its format) and
 * derives sizes, file names and cache keys from them. FilePackageSource and StreamPackageSource
 * expose a package's bytes as a stream with an MD5 checksum and a way to discard it.
 * DownloadProgress is a fixed snapshot of item and byte counts. FileLogger gathers a text log
 * under a lock, counting listed items in LogPackage and downloads in LogItem, and writes it to
 * disk only when OnCompleted runs. DownloadException carries the PackageItem that failed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Routing;

namespace Zalvedor.Ucsx.Download
{
    /// <summary>
    /// Exception thrown when a problem occured with downloading a package.
    /// </summary>
    [Serializable]
    internal class DownloadException : Exception
    {
        public DownloadException()
        { }

        /// <summary>
        /// Keeps the message as given; only the constructor taking an inner exception passes it
        /// through BuildMessage.
        /// </summary>
        public DownloadException(PackageItem item, string message)
            : base(message)
        {
            Download = item;
        }

        public DownloadException(PackageItem item, string message, Exception innerException)
            : base(BuildMessage(item, message), innerException)
        {
            Download = item;
        }

        /// <summary>
        /// Appends " '" and the file name without its last extension, so FileName "Roads-1.2.XML"
        /// adds " 'Roads-1.2" after the message.
        /// </summary>
        private static string BuildMessage(PackageItem item, string message)
        {
            string name = Path.GetFileNameWithoutExtension(item.FileName);
            return message + " '" + name;
        }
       
        /// <summary>
        /// Download is not read back from info, so it is null on a deserialized instance.
        /// </summary>
        protected DownloadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
        /// <summary>
        /// The item the failure concerns; null when the parameterless constructor was used.
        /// </summary>
        public PackageItem Download { get; private set; }
    }
}

namespace Routing
{
    /// <summary>
    /// Immutable once built, because the setters are private and only the constructor calls them;
    /// startTime is kept only for the rate calculation.
    /// </summary>
    internal class DownloadProgress
    {
        int itemsDone;
        int totalItems;
        long bytesDone;
        long totalBytes;
        DateTime startTime;

        internal DownloadProgress(int itemsDone, int totalItems, long bytesDone, long totalBytes, DateTime startTime)
        {
            ItemsDone = itemsDone;
            TotalItems = totalItems;
            BytesDone = bytesDone;
            TotalBytes = totalBytes;
            this.startTime = startTime;
        }

        public int ItemsDone
        {
            get
            {
                return itemsDone;
            }
            private set
            {
                itemsDone = value;
            }
        }

        public int TotalItems
        {
            get
            {
                return totalItems;
            }
            private set
            {
                totalItems = value;
            }
        }
        public long BytesDone
        {
            get
            {
                return bytesDone;
            }
            private set
            {
                bytesDone = value;
            }
        }

        public long TotalBytes
        {
            get
            {
                return totalBytes;
            }
            private set
            {
                totalBytes = value;
            }
        }

        /// <summary>
        /// Worked out on every read from the time elapsed until now, so one snapshot reports a
        /// falling rate as time passes; 10240 bytes after 5 seconds gives 2048. Returns 0 when no
        /// time has elapsed instead of dividing by zero.
        /// </summary>
        public double BytesPerSecond
        {
            get
            {
                double seconds = (DateTime.UtcNow - startTime).TotalSeconds;
                return seconds == 0 ? 0 : BytesDone / seconds;
            }
        }

        /// <summary>
        /// A zero total counts as finished (1) rather than dividing by zero; 3 of 4 items gives
        /// 0.75.
        /// </summary>
        public double ItemsFraction => TotalItems == 0 ? 1 : (double)ItemsDone / TotalItems;

        /// <summary>
        /// Same rule as ItemsFraction: a zero byte total reports 1.
        /// </summary>
        public double BytesFraction => TotalBytes == 0 ? 1 : ((double)BytesDone / TotalBytes);

        public override string ToString()
        {
            // The rate is shown in units of 1024 bytes, so 3 of 10 items at 2048 bytes per second
            // renders "3/10 - 2.0kb/s".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}/{1} - {2:F1}kb/s", ItemsDone, TotalItems, (BytesPerSecond / 1024));
        }
    }

    internal class FileLogger : IProcessListener
    {
        string filePath;
        int downloadedCount;
        int listedCount;

        /// <summary>
        /// Defaults to Zalvedor\Downloader\Logs under the machine-wide common application data
        /// folder.
        /// </summary>
        internal FileLogger()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalvedor", "Downloader", "Logs"))
        {
        }

        /// <summary>
        /// The whole log builds up here and reaches disk only in OnCompleted, so nothing is kept if
        /// that method never runs.
        /// </summary>
        readonly System.Text.StringBuilder log = new System.Text.StringBuilder();

        /// <summary>
        /// Guards the buffer and both counters when the listener methods are called from several
        /// threads.
        /// </summary>
        readonly object syncRoot = new object();

        /// <summary>
        /// Creates the directory if it is missing; the log file itself is not created until
        /// OnCompleted.
        /// </summary>
        public FileLogger(string directory)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directory);
            if (!directoryInfo.Exists)
            {
                Directory.CreateDirectory(directory);
            }

            DateTime now = DateTime.UtcNow;
            // Colons are swapped for hyphens because Windows file names cannot contain them; the
            // six-digit fraction keeps loggers created moments apart from getting the same name.
            string fileName = now.ToString("yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture).Replace(':', '-');
            fileName += ".log";
            FilePath = Path.Combine(directory, fileName);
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

        /// <summary>
        /// Writes a header with the current time and the catalog's UpdateDate, then adds one text
        /// fragment per entry. Every entry increases listedCount, which GetSummary treats as the
        /// number attempted.
        /// </summary>
        public void LogPackage(Catalog catalog, EntryList entries)
        {
            lock (syncRoot)
            {
                log.Append("## New Package Download ");
                log.AppendLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture));
                log.Append("\t##Update Date: ");
                log.AppendLine(catalog.UpdateDate.ToString("yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture));
                System.Text.StringBuilder items = new System.Text.StringBuilder();
                foreach (PackageItem item in entries)
                {
                    items.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "\t{0} : {1}", item.Name, item.VersionNumber));
                    listedCount++;
                }

                log.AppendLine("\t------------------------");
                log.AppendLine(items.ToString());
            }
        }

        public void LogItem(PackageItem item)
        {
            lock (syncRoot)
            {
                // Only the first LogItem call in the logger's life writes this header, because the
                // counter is never reset.
                if (downloadedCount == 0)
                {
                    log.AppendLine("\t## Starting Chain Download");
                }

                log.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "\t\t## Downloading Version {0} : {1} "
                    , DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture), item.Name, item.VersionNumber));
                // Counted as a successful download in GetSummary.
                downloadedCount++;
            }
        }

        /// <summary>
        /// Adds a cancellation marker to the buffer; it reaches the file only if OnCompleted runs
        /// later.
        /// </summary>
        public void OnStarted()
        {
            lock (syncRoot)
            {
                log.AppendLine();
                log.AppendLine("\t## Cancelled by User");
            }
        }

        /// <summary>
        /// Records only the exception's Message, not its stack trace or inner exceptions, and does
        /// not write to disk.
        /// </summary>
        public void OnError(Exception exception)
        {
            lock (syncRoot)
            {
                using (new CultureScope())
                {
                    log.AppendLine();
                    log.Append("## Error ");
                    log.AppendLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture));
                    log.Append("\t");
                    log.AppendLine(exception.Message);
                }
            }
        }

        public void OnCompleted()
        {
            lock (syncRoot)
            {
                log.AppendLine();
                log.Append("## Completed ");
                log.AppendLine(GetSummary());
                log.Append("\t");
                log.AppendLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.ffffff", System.Globalization.CultureInfo.InvariantCulture));

                // Replaces the file with the full buffer; a second call rewrites it with
                // everything gathered so far, earlier text included.
                File.WriteAllText(FilePath, log.ToString());
            }
        }

        /// <summary>
        /// Failures are listed minus downloaded, so 5 listed and 3 downloaded gives "Successful
        /// Downloads 3, Failed Downloads 2". The counters are read without taking the lock.
        /// </summary>
        public string GetSummary()
        {
            return string.Format("Successful Downloads {0}, Failed Downloads {1}", downloadedCount, listedCount - downloadedCount);
        }
    }

    /// <summary>
    /// Links one rate record with the name of the entry (Format) that is to be downloaded.
    /// </summary>
    internal class PackageItem
    {
        IRateRecord version;
        string format;

        internal PackageItem(IRateRecord version, string format)
        {
            Version = version;
            Format = format;
        }

        public IRateRecord Version
        {
            get
            {
                return version;
            }
            private set
            {
                version = value;
            }
        }

        public string Format
        {
            get
            {
                return format;
            }
            private set
            {
                format = value;
            }
        }


        public Guid ProviderGuid => Version.Cell.Provider.Guid;

        public string Name => Version.Cell.Name;

        public MajorMinorVersion VersionNumber => Version.VersionNumber;

        /// <summary>
        /// Single throws InvalidOperationException when no entry, or more than one entry, has the
        /// name in Format.
        /// </summary>
        public long StreamSize => Version.Entries.Single(stream => stream.Name == Format).Size;

        /// <summary>
        /// Always 0 for "XML". Otherwise it is the largest entry size minus the chosen entry's
        /// size, never below 0, so entries of 500 and 800 with 500 chosen give 300.
        /// </summary>
        public long ExtraSize => Format == "XML" ? 0 : Math.Max(0, Version.Entries.Select(stream => stream.Size).Max() - StreamSize);

        /// <summary>
        /// Built as Name, a hyphen, the version as its ToString formats it, a dot, and then Format.
        /// </summary>
        public string FileName => string.Format(CultureInfo.InvariantCulture, "{0}-{1}.{2}", Name, Version.VersionNumber, Format);

        public string GetCacheKey()
        {
            // Includes the current UTC tick count, so repeated calls for the same item give
            // different keys ending in ".pkg.tmp".
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}_{3:D}.pkg.tmp", ProviderGuid, Name, VersionNumber, DateTime.UtcNow.Ticks);
        }

        public override string ToString()
        {
            // StreamSize / 1024 is long division, so the fraction is dropped before formatting;
            // 1536 bytes shows "1.0kb".
            return string.Format("{0} {1} (size: {2:F1}kb)", Version, Format, (StreamSize / 1024));
        }
    }

    /// <summary>
    /// Package bytes read from the file at path.
    /// </summary>
    internal class FilePackageSource : IPackageDownload, IDisposable
    {
        string path;
        Stream stream;
        readonly PackageItem download;

        public FilePackageSource(PackageItem download, string path)
        {
            this.download = download;
            this.path = path;
        }
        public PackageItem Download => download;

        public string Md5
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    // Hashes the shared PackageData stream returned by Rewind(true), which leaves
                    // it read to its end. The result is uppercase hex with the hyphens removed, 32
                    // characters long.
                    return BitConverter.ToString(md5.ComputeHash(PackageData.Rewind(true))).Replace("-", "");
                }
            }
        }

        public Stream PackageData
        {
            get
            {
                if (stream == null)
                {
                    // Opened lazily on first use and then reused, so Md5 and callers share
                    // one handle and its position.
                    stream = File.OpenRead(path);
                }
                return stream;
            }
        }

        /// <summary>
        /// Closes the stream first so this object's own handle does not stop the delete.
        /// </summary>
        public void Discard()
        {
            FileInfo file = new FileInfo(path);
            stream?.Close();

            // Tries up to 10 times with no pause between attempts. An IOException is swallowed
            // except on the last attempt, where it is rethrown. If the file does not exist, the
            // loop simply runs out.
            for (int attempt = 0; attempt < 10; attempt++)
            {
                try
                {
                    if (file.Exists)
                    {
                        file.Delete();
                        break;
                    }
                }
                catch (System.IO.IOException)
                {
                    if (attempt == 9)
                    {
                        throw;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Releases the handle only; the file is deleted only by Discard.
            stream?.Dispose();
        }
    }

    /// <summary>
    /// Wraps a stream supplied by the caller, with no file behind it.
    /// </summary>
    internal class StreamPackageSource : IDisposable, IPackageDownload
    {
        PackageItem download;
        Stream packageData;

        public StreamPackageSource(PackageItem download, Stream packageData)
        {
            Download = download;
            PackageData = packageData;
        }

        public PackageItem Download
        {
            get
            {
                return download;
            }
            private set
            {
                download = value;
            }
        }

        public Stream PackageData
        {
            get
            {
                return packageData;
            }
            private set
            {
                packageData = value;
            }
        }

        public string Md5
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(PackageData.Rewind(true))).Replace("-", "");
                }
            }
        }

        /// <summary>
        /// Only closes the stream, because there is no file to delete.
        /// </summary>
        public void Discard()
        {
            PackageData?.Close();
        }

        public void Dispose()
        {
            PackageData?.Dispose();
        }
    }
}
