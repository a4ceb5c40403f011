/*
 * Collects the files a user submits, given as one path or several, unpacks any archives into a
 * private temporary folder, and sorts each file found into catalogs, permits, special permits,
 * transmittal folders and loose cell files. The constructors map numbered archive parts to their
 * base archive and may take a manifest from a file name. ScanAsync then runs the scan on a worker
 * thread and may replace that manifest with one loaded from an extracted manifest file. Results
 * are read from the list properties after the scan. Dispose deletes the temporary folder, so paths
 * inside it stop existing afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using System.Collections;

using Ionic.Zip;

namespace Routing
{
    /// <summary>
    /// A package is built from its inputs, scanned once through ScanAsync, read, and then disposed
    /// so the extraction folder is removed.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class SubmissionPackage : IDisposable
    {
        /// <summary>
        /// Input files or folders after part-to-base mapping; ScanInputs starts from these.
        /// </summary>
        private List<string> inputPaths;
        /// <summary>
        /// Created lazily by EnsureTempPath on the first archive and shared by every extraction
        /// pass; empty until then, which DeleteTempPath treats as nothing to remove.
        /// </summary>
        private string tempPathToDelete;
        private UpdateManifest2 manifest;
        private bool multipleEmailUpdates = false;

        /// <summary>
        /// Starting as empty lists keeps the properties non-null before a scan; ScanInputs replaces
        /// each list whole.
        /// </summary>
        private List<string> catalogs = new List<string>();
        private List<string> specialPermitFiles = new List<string>();
        private List<string> permitFiles = new List<string>();
        private List<string> transmittals = new List<string>();
        private List<string> looseFiles = new List<string>();

        public SubmissionPackage(string filpath)
        {
            string zipPath;
            // A numbered part is swapped for its base archive only if that archive is on disk;
            // otherwise the part itself is kept as the input.
            if (IsNumberedArchivePart(filpath))
            {
                zipPath = GetArchiveBasePath(filpath);
                if (File.Exists(zipPath))
                {
                    filpath = zipPath;
                }
            }
            // A manifest parsed from the name is kept only when it carries a sequence; ScanInputs
            // may later replace it with one read from an extracted file.
            UpdateManifest2 possibleManifst = UpdateManifest2.ParseFileName(filpath);
            if (possibleManifst.IsSequenceSet)
            {
                Manifest = possibleManifst;
            }
            inputPaths = new List<string>();
            inputPaths.Add(filpath);
        }

        public SubmissionPackage(IEnumerable<string> filepaths)
        {
            inputPaths = filepaths.ToList();
            for (int i = 0; i < inputPaths.Count; i++)
            {
                if (IsNumberedArchivePart(inputPaths[i]))
                {
                    // Like the single-path constructor, parts are mapped to the base archive
                    // only when it exists.
                    string basePath = GetArchiveBasePath(inputPaths[i]);
                    if (File.Exists(basePath))
                    {
                        inputPaths[i] = basePath;
                    }
                }
            }

            // Distinct runs after mapping, so several parts of the same archive collapse into a
            // single base-archive entry.
            inputPaths = inputPaths.Distinct().ToList();
            var manifests = inputPaths.Select(x => UpdateManifest2.ParseFileName(x)).Where(x => x.IsSequenceSet);
            // More than one sequenced name marks multiple updates and leaves Manifest null;
            // exactly one becomes the manifest.
            MultipleEmailUpdates = manifests.Count() > 1;
            if (manifests.Count() == 1)
            {
                Manifest = manifests.First();
            }
        }

        /// <summary>
        /// A part needs a four-character extension that is not the base archive extension, starts
        /// with the resource prefix, and ends in two digits above zero, so an ending of 00 is
        /// rejected while 07 passes.
        /// </summary>
        internal static bool IsNumberedArchivePart(string path)
        {
            string extension = Path.GetExtension(path);
            if (extension.Equals(ResourceStrings.GetString(3098), StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            if (extension.Length != 4)
            {
                return false;
            }
            if (!extension.StartsWith(ResourceStrings.GetString(38468), StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            int count;
            if (!int.TryParse(extension.Substring(2, 2), out count))
            {
                return false;
            }
            return count > 0;
        }

        /// <summary>
        /// Keeps the folder and bare file name and swaps only the extension for the base archive
        /// extension.
        /// </summary>
        internal static string GetArchiveBasePath(string nonzip)
        {
            var dir = Path.GetDirectoryName(nonzip);
            var filename = Path.GetFileNameWithoutExtension(nonzip);
            return Path.Combine(dir, filename + ResourceStrings.GetString(3098));
        }

        /// <summary>
        /// Returns true at the first folder or recognised file and false for an empty input list;
        /// nothing is extracted.
        /// </summary>
        public bool HasSupportedContent
        {
            get
            {
                foreach (var file in inputPaths)
                {
                    if (IsFolder(file))
                    {
                        return true;
                    }

                    var dinger = new CachedFile()
                    {
                        FilePath = file,
                    };

                    if (dinger.IsArchive
                        || dinger.IsPermit
                        || dinger.IsManifest
                        || dinger.IsCellFile
                        )
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True for a four-character extension whose last three characters parse as an integer,
        /// such as ".001".
        /// </summary>
        private static bool IsZipNamed(string extension)
        {
            int number;
            return extension.Length == 4 && int.TryParse(extension.Substring(1, 3), out number);
        }

        /// <summary>
        /// Adds the rule that the bare file name is exactly eight characters long.
        /// </summary>
        private static bool IsZipNamedDateTime(string path)
        {
            var extension = Path.GetExtension(path);
            return Path.GetFileNameWithoutExtension(path).Length == 8 && IsZipNamed(extension);
        }

        private static bool IsFolder(string path)
        {

            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            // A path that does not exist makes File.GetAttributes throw instead of returning
            // false.
            FileAttributes attr = File.GetAttributes(path);
            return (attr & FileAttributes.Directory) == FileAttributes.Directory;
        }

        private IEnumerable<CachedFile> GetManifests(string folder)
        {
            return GetManifests(folder, folder);
        }

        /// <summary>
        /// Searches every subfolder. Each hit records orginalRoot, so files extracted from archives
        /// can still be traced to the input they came from.
        /// </summary>
        private IEnumerable<CachedFile> GetManifests(string folder, string orginalRoot)
        {
            return Directory.EnumerateFiles(folder, ResourceStrings.GetString(38473), System.IO.SearchOption.AllDirectories).Select(file => new CachedFile()
            {
                FilePath = file,
                OriginalRoot = orginalRoot,
            });
        }

        internal Task<bool> ScanAsync()
        {
            return Task.Run(() => ScanInputs());
        }

        /// <summary>
        /// Returns true when any category list ends up non-empty.
        /// </summary>
        private bool ScanInputs()
        {
            List<CachedFile> allManifests = new List<CachedFile>();
            foreach (var input in inputPaths)
            {
                if (IsFolder(input))
                {
                    allManifests.AddRange(GetManifests(input));
                }
                else
                {
                    allManifests.Add(new CachedFile()
                    {
                        FilePath = input,
                        OriginalRoot = input,
                    });
                }
            }

            // unzip everything
            int counter = 0;
            // Each pass extracts every archive found so far and adds its contents, so nested
            // archives surface in the next pass. The counter check runs after each pass, so an
            // eleventh pass throws even if it found the last archive.
            while (allManifests.Any(x => x.IsArchive)) // Is a zip
            {
                EnsureTempPath();
                // The archives are copied to a separate list because allManifests is changed
                // inside the loop.
                var zips = allManifests.Where(x => x.IsArchive).ToList();
                foreach (var zip in zips)
                {
                    allManifests.AddRange(UnzipTo(zip, tempPathToDelete));
                    allManifests.Remove(zip);
                }
                counter++;
                if (counter > 10)
                {
                    throw new Exception(ResourceStrings.GetString(38497));
                }
            }

            // One manifest file overrides any manifest taken from a file name. Several set
            // MultipleEmailUpdates but keep the earlier Manifest, and none leaves both as they
            // were.
            var unziped = allManifests.Where(x => UpdateManifest2.IsManifestFile(x.FilePath)).ToArray();
            if (unziped.Length == 1)
            {
                Manifest = UpdateManifest2.LoadFromFile(unziped.First().FilePath);
            }
            else if (unziped.Length > 1)
            {
                MultipleEmailUpdates = true;
            }

            Catalogs = allManifests.Where(x => x.HasPackageId).Select(x => x.FilePath).ToList();
            SpecialPermitFiles = allManifests.Where(x => x.IsSpecialPermit).Select(x => x.FilePath).ToList();
            PermitFiles = allManifests.Where(x => x.IsPermit).Select(x => x.FilePath).ToList();
            // Transmittals must be assigned before LooseFiles, because LooseFileCondition reads
            // that list. A file may appear in more than one list.
            Transmittals = GetNotificationManifests(allManifests);
            LooseFiles = allManifests.Where(x => LooseFileCondition(x)).Select(x => x.FilePath).ToList();

            if (!this.PermitFiles.Any() && !this.Transmittals.Any() && !looseFiles.Any() && !specialPermitFiles.Any())
            {
                return catalogs.Any();
            }

            return true;
        }

        /// <summary>
        /// A cell file is loose only when no transmittal folder is its parent folder or an ancestor
        /// of it.
        /// </summary>
        private bool LooseFileCondition(CachedFile x)
        {
            if (x.IsCellFile)
            {
                string parentFolder = Path.GetDirectoryName(x.FilePath);
                foreach (string foler in Transmittals)
                {
                    if (IsInFolder(parentFolder, foler))
                    {
                        return false;
                    }
                }
                return true;

            }
            return false;
        }

        /// <summary>
        /// Walks up from path through each parent until the root's null parent, comparing full
        /// names with EqualsIgnoreCase.
        /// </summary>
        private bool IsInFolder(string path, string folder)
        {
            DirectoryInfo current = new DirectoryInfo(path);
            do
            {
                if (GeneralExtensions.EqualsIgnoreCase(folder, current.FullName))
                {
                    return true;
                }
                current = current.Parent;
            } while (current != null);
            return false;
        }

        /// <summary>
        /// Transmittal manifests yield their own folder. Nested manifests yield their grandparent
        /// folder. When flat ones exist, a nested folder is kept only if it is not inside one of
        /// them: a manifest at C:\t\a\sub\m, with sub matching the resource name, gives C:\t\a and
        /// is dropped if C:\t\a is already listed.
        /// </summary>
        private List<string> GetNotificationManifests(List<CachedFile> all)
        {
            var fltManifsts = all.Where(x => x.IsTransmittalManifest).Select(x => Path.GetDirectoryName(x.FilePath)).ToList();
            var nationalManifsts = all.Where(x => IsNestedTransmittal(x)).Select(x => Directory.GetParent(Path.GetDirectoryName(x.FilePath)).FullName).ToList();

            if (fltManifsts.Any())
            {
                List<string> marshallizedTransmittals = new List<string>();
                marshallizedTransmittals.AddRange(fltManifsts);

                foreach (var nat in nationalManifsts)
                {
                    if (!IsPathChildOf(nat, fltManifsts))
                    {
                        marshallizedTransmittals.Add(nat);
                    }
                }

                return marshallizedTransmittals;
            }
            else
            {
                return nationalManifsts;
            }
        }

        /// <summary>
        /// True for a manifest whose immediate folder name matches the resource name, ignoring
        /// case.
        /// </summary>
        private static bool IsNestedTransmittal(CachedFile file)
        {
            return file.IsManifest
                && GeneralExtensions.EqualsIgnoreCase(Path.GetDirectoryName(file.FilePath).Split(Path.DirectorySeparatorChar).Last(), ResourceStrings.GetString(458100));
        }

        /// <summary>
        /// True when the given path equals or lies under any folder in the list.
        /// </summary>
        private bool IsPathChildOf(string fatherFolder, List<string> listOfParents)
        {
            return listOfParents.Any(folder => IsParentOf(fatherFolder, folder));
        }
        /// <summary>
        /// Trimming first means a folder given as "C:\a\" still matches "C:\a\x".
        /// </summary>
        private bool IsParentOf(string child, string father)
        {
            // This is a case-sensitive test on whole folder names, so "C:\a\bc" does not count
            // as under "C:\a\b".
            return child.Equals(father, StringComparison.Ordinal)
                || child.StartsWith(father.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        private void EnsureTempPath()
        {
            if (string.IsNullOrEmpty(tempPathToDelete))
            {
                // Path.GetTempPath ends with a separator, so plain concatenation gives a new
                // folder under the temp directory.
                tempPathToDelete = Path.GetTempPath() + Path.GetRandomFileName();
                var dirInfo = Directory.CreateDirectory(tempPathToDelete);
            }
        }

        private IEnumerable<CachedFile> UnzipTo(CachedFile info, string root)
        {
            // An archive already inside the temp folder came from another archive. It is extracted
            // next to itself with a suffix and then deleted, while the caller's own archives are
            // left in place and extracted under root.
            var isTempFile = info.IsInRoot(root);
            string newpath;
            if (isTempFile)
            {
                newpath = info.FilePath + ResourceStrings.GetString(38480);
            }
            else
            {
                newpath = root + Path.DirectorySeparatorChar + info.ExtractFolderName;
            }
            using (var zip = ZipFile.Read(info.FilePath))
            {
                var di = Directory.CreateDirectory(newpath);
                // Every entry is checked before ExtractAll, so one entry that escapes means
                // nothing from that archive is written.
                foreach (var entry in zip.Entries)
                {
                    if (!IsEntryInsideFolder(newpath, entry.FileName))
                    {
                        throw new InvalidDataException("Archive entry '" + entry.FileName + "' resolves outside the extraction folder.");
                    }
                }
                zip.ExtractAll(newpath);
            }

            if (isTempFile)
            {
                File.Delete(info.FilePath);
            }

            // The new files keep the archive's original root, so nesting does not lose where they
            // came from.
            return GetManifests(newpath, info.OriginalRoot);
        }

        /// <summary>
        /// Both paths are resolved and trimmed before comparing. With folder C:\tmp\x, entry
        /// "sub/f.txt" resolves to C:\tmp\x\sub\f.txt and passes, while "..\y.txt" resolves to
        /// C:\tmp\y.txt and fails. An entry resolving to the folder itself is accepted.
        /// </summary>
        private static bool IsEntryInsideFolder(string folder, string entryName)
        {
            string fullRoot = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string target = Path.GetFullPath(Path.Combine(fullRoot, entryName)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return target.Equals(fullRoot, StringComparison.OrdinalIgnoreCase)
                || target.StartsWith(fullRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        #region Properties

        public List<string> Catalogs
        {
            get { return catalogs; }
            private set { catalogs = value; }
        }
        public List<string> SpecialPermitFiles
        {
            get { return specialPermitFiles; }
            private set { specialPermitFiles = value; }
        }
        public List<string> PermitFiles
        {
            get { return permitFiles; }
            private set { permitFiles = value; }
        }
        public List<string> Transmittals
        {
            get { return transmittals; }
            private set { transmittals = value; }
        }
        public List<string> LooseFiles
        {
            get { return looseFiles; }
            private set { looseFiles = value; }
        }
        public UpdateManifest2 Manifest
        {
            get { return manifest; }
            private set { manifest = value; }
        }
        /// <summary>
        /// True when either a constructor or the scan found exactly one manifest.
        /// </summary>
        public bool HasManifest
        {
            get { return Manifest != null; }
        }
        public bool MultipleEmailUpdates
        {
            get { return multipleEmailUpdates; }
            private set { multipleEmailUpdates = value; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            DeleteTempPath();
        }

        #endregion

        /// <summary>
        /// A package that never extracted anything has no folder to delete. After the first delete,
        /// the Directory.Exists check makes later calls do nothing.
        /// </summary>
        private void DeleteTempPath()
        {
            if (string.IsNullOrWhiteSpace(tempPathToDelete))
            {
                return;
            }

            if (Directory.Exists(tempPathToDelete))
            {
                Directory.Delete(tempPathToDelete, true);
            }
        }
    }

}
