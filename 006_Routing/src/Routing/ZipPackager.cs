/*
 * Packs files under a root directory into a zip archive. The same code also defines a tracker that
 * stamps an observable collection with a fresh Guid on each change, and an error report record.
 * ZipPackager collects subjects through chained Add calls. EnumerateSubjects expands each
 * directory subject into its files, and WriteArchive first writes a manifest entry describing
 * every file that is not included, then adds each included file under its path relative to the
 * root. ChangeTracker lets callers detect a change by comparing Ref values. ErrorReport holds an
 * origin, message, detail and UTC time, with static target names read from resources.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Routing
{
    internal class ZipPackager
    {
        private readonly string rootPath;
        /// <summary>
        /// Kept in the order of the Add calls, so the manifest lines and archive entries follow
        /// that order.
        /// </summary>
        private readonly List<Subject> subjects;

        public ZipPackager(string rootPath)
        {
            this.rootPath = rootPath;
            subjects = new List<Subject>();
        }

        public ZipPackager AddDirectory(string relativePath)
        {
            string path = Path.Combine(RootPath, relativePath);
            // A directory that does not exist at call time is skipped silently, unlike AddFile, so
            // it appears neither in the archive nor in the manifest.
            if (Directory.Exists(path))
            {
                Subjects.Add(new Subject
                {
                    Name = relativePath,
                    FullPath = path,
                    IsFile = false,
                    IsIncluded = true
                });
            }

            return this;
        }

        public ZipPackager AddExcludedDirectory(string relativePath)
        {
            string path = Path.Combine(RootPath, relativePath);
            if (Directory.Exists(path))
            {
                // Files found under an excluded directory are not archived, but each gets a
                // manifest line with its length and GetFileHash value from DescribeFile.
                Subjects.Add(new Subject
                {
                    Name = relativePath,
                    FullPath = path,
                    IsFile = false,
                    IsIncluded = false
                });
            }

            return this;
        }

        public ZipPackager AddFile(string relativePath)
        {
            string path = Path.Combine(RootPath, relativePath);
            // A missing file is still recorded, with IsIncluded false, so it is left out of the
            // archive and reported in the manifest through the not-found branch of DescribeFile.
            Subjects.Add(new Subject
            {
                Name = relativePath,
                FullPath = path,
                IsFile = true,
                IsIncluded = File.Exists(path)
            });

            return this;
        }

        public string RootPath
        {
            get
            {
                return rootPath;
            }
        }

        private List<Subject> Subjects
        {
            get
            {
                return subjects;
            }
        }

        internal IEnumerable<Subject> EnumerateSubjects()
        {
            foreach (var subject in Subjects)
            {
                if (subject.IsFile)
                {
                    yield return subject;
                    continue;
                }

                // Each directory is scanned recursively when the iterator reaches it, not when it
                // was added, and ToArray collects the full list before any file is yielded. A
                // directory removed since the Add call makes EnumerateFiles throw.
                string[] files = Directory.EnumerateFiles(subject.FullPath, ResourceStrings.GetString(38473), SearchOption.AllDirectories).ToArray();
                foreach (string file in files)
                {
                    // Expanded items take the directory's IsIncluded flag but leave Name null.
                    Subject item = default(Subject);
                    item.FullPath = file;
                    item.IsIncluded = subject.IsIncluded;
                    item.IsFile = true;
                    yield return item;
                }
            }
        }

        internal static string GetRelativePath(string basePath, string path)
        {
            // MakeRelativeUri gives the path from the base Uri (the base path with a resource
            // suffix appended) to the file. Escaped characters such as %20 are then decoded, and
            // forward slashes are turned into backslashes for the entry name.
            string relative = new Uri(basePath + ResourceStrings.GetString(23492)).MakeRelativeUri(new Uri(path)).OriginalString;
            return Uri.UnescapeDataString(relative).Replace('/', '\\');
        }

        /// <summary>
        /// Only subjects with IsIncluded false reach the manifest, one line each in enumeration
        /// order. If every subject is included, the result is an empty string.
        /// </summary>
        internal static string BuildManifest(IEnumerable<Subject> subjects)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var subject in subjects)
            {
                if (subject.IsIncluded)
                {
                    continue;
                }

                sb.AppendLine(DescribeFile(subject.FullPath));
            }

            return sb.ToString();
        }

        internal static string DescribeFile(string file)
        {
            FileInfo info = new FileInfo(file);
            // An existing file is described by a resource format with the path, length in bytes
            // and GetFileHash value; a missing path gets a resource suffix instead.
            if (info.Exists)
            {
                return string.Format(ResourceStrings.GetString(46397), file, info.Length, GeneralExtensions.GetFileHash(info, false));
            }
            return file + ResourceStrings.GetString(46440);
        }

        public void WriteArchive(Stream stream)
        {
            // leaveOpen is true, so disposing the archive finalizes the zip but leaves the
            // caller's stream open for the caller to dispose.
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                // This is a lazy iterator, so BuildManifest and the loop below each run
                // EnumerateSubjects anew and rescan the directories.
                var subjects = EnumerateSubjects();
                var baseInfo = BuildManifest(subjects);

                // The manifest entry is written first, and its writer is disposed before any other
                // entry is created, because an archive in Create mode allows only one open entry
                // stream at a time.
                using (var s = archive.CreateEntry(ResourceStrings.GetString(46465)).Open())
                {
                    using (StreamWriter writer = new StreamWriter(s))
                    {
                        writer.Write(baseInfo);
                    }
                }

                foreach (var subject in subjects.Where(s => s.IsIncluded).Select(s => s.FullPath))
                {
                    string path = GetRelativePath(RootPath, subject);

                    // CreateEntryFromFile reads the file at this point, so a file deleted after
                    // enumeration throws and aborts the write.
                    ZipArchiveEntry entry = archive.CreateEntryFromFile(subject, path);
                }
            }
        }

        /// <summary>
        /// A value type: default(Subject) has null strings and both flags false.
        /// </summary>
        internal struct Subject
        {
            public string Name;
            public string FullPath;
            public bool IsFile;
            public bool IsIncluded;
        }
    }

    internal class ChangeTracker<T>
    {
        private ObservableCollection<T> collection;
        /// <summary>
        /// Starts with its own Guid, so Ref is valid before any collection is observed.
        /// </summary>
        private Guid reference = Guid.NewGuid();

        public ChangeTracker()
        {
        }

        internal void Observe(ObservableCollection<T> items)
        {
            // Detaching the old handler keeps a replaced collection from changing Ref, and passing
            // null stops observing altogether.
            if (collection != null)
            {
                collection.CollectionChanged -=
                    OnCollectionChanged;
            }

            // Ref changes on every Observe call, even with the same collection, so a value taken
            // before the call never matches afterwards.
            RefreshRef();
            collection = items;

            if (collection != null)
            {
                collection.CollectionChanged +=
                    OnCollectionChanged;
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshRef();
        }

        internal void RefreshRef()
        {
            // Any change, including a Reset, produces a new Guid. Equal Ref values taken at two
            // moments mean no change was seen between them.
            Ref = Guid.NewGuid();
        }

        internal Guid Ref
        {
            get
            {
                return reference;
            }

            private set
            {
                reference = value;
            }
        }
    }

    [ComVisible(false)]
    internal class ErrorReport
    {
        private string origin;
        private string message;
        private string detail;
        private DateTime time;

        public ErrorReport()
        {
            // Object initializers, as in FromException, run after this, so Time stays the creation
            // time in UTC unless set explicitly.
            Time = DateTime.UtcNow;
        }

        /// <summary>
        /// Each Caption getter reads its resource string on every access, and the named targets
        /// below are aliases of these five.
        /// </summary>
        public static string Caption1
        {
            get
            {
                return ResourceStrings.GetString(8862);
            }
        }

        public static string Caption2
        {
            get
            {
                return ResourceStrings.GetString(186);
            }
        }

        public static string Caption3
        {
            get
            {
                return ResourceStrings.GetString(46506);
            }
        }

        public static string Caption4
        {
            get
            {
                return ResourceStrings.GetString(46531);
            }
        }

        public static string Caption5
        {
            get
            {
                return ResourceStrings.GetString(46556);
            }
        }

        // The display targets: an error panel (ValidatingViewModel) shows the reports sent to its
        // own target or to AnyTarget. The planning and OBBEBEX panes show Default, the charts and
        // information panes Current; reports for the debug output or a message box reach no panel.
        public static string AnyTarget { get { return Caption1; } }
        public static string Default { get { return Caption2; } }
        public static string Current { get { return Caption3; } }
        public static string MESSAGEBOX { get { return Caption4; } }
        public static string OUTPUTDEBUG { get { return Caption5; } }
        public static string STORYBOARD { get { return AnyTarget; } }
        public static string INFO { get { return AnyTarget; } }
        public static string DefaultDisplayTarget { get { return AnyTarget; } }
        public static string DisplayTarget { get { return Current; } }
        public static string ErrorDisplayTarget { get { return Current; } }
        public static string CloudErrors { get { return Current; } }
        public static string InstallErrorTarget { get { return Default; } }
        public static string UpdateErrorTarget { get { return Current; } }
        public static string MDSErrors { get { return Default; } }
        public static string TemplateErrorDisplayTarget { get { return Default; } }

        public static ErrorReport FromException(string origin, Exception ex)
        {
            // The report, including ex.ToString() for Detail, is built while the CultureScope is
            // active, and the scope is disposed on return. A null ex throws
            // NullReferenceException.
            using (new CultureScope())
            {
                return new ErrorReport
                {
                    Origin = origin,
                    Message = ex.Message,
                    Detail = ex.ToString()
                };
            }
        }

        public string Origin
        {
            get
            {
                return origin;
            }

            set
            {
                origin = value;
            }
        }

        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }

        public string Detail
        {
            get
            {
                return detail;
            }

            set
            {
                detail = value;
            }
        }

        public DateTime Time
        {
            get
            {
                return time;
            }

            set
            {
                time = value;
            }
        }

        /// <summary>
        /// Whether the report has already been through the general error handling. Nothing in
        /// this program hands a report back from there, so a report made here has not.
        /// </summary>
        public bool BeenThroughGeneralEx { get; }

        public bool IsConnectionError
        {
            get
            {
                // True when either of two resource markers appears in Detail or a third appears in
                // Message. Detail must be non-null, and Message too unless a Detail marker is
                // found, so a report left with null fields throws here.
                if (!Detail.Contains(ResourceStrings.GetString(46563))
                        && !Detail.Contains(ResourceStrings.GetString(46618))
                        && !Message.Contains(ResourceStrings.GetString(46982)))
                {
                    return false;
                }

                return true;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The header holds Origin and Time, formatted with a resource pattern in the invariant
            // culture so the timestamp text does not depend on the user's culture. Message is not
            // written; only Detail follows.
            sb.AppendFormat(ResourceStrings.GetString(47079),
                Origin,
                Time.ToString(ResourceStrings.GetString(47112), CultureInfo.InvariantCulture));
            sb.AppendLine(Detail);

            return sb.ToString();
        }
    }
}
