/*
 * Decides whether a path or a set of paths holds installable content and records what was found: a
 * single Permits.xml, a Catalogue.xml, an updates folder containing cweek.txt, and PDF
 * publications. Both constructors start from a failed state with the message "Nothing to install".
 * CanInstall becomes true, and the message is cleared, as soon as any one kind of content is
 * recorded. A catalogue is kept only if it is newer than the installed one. An updates folder is
 * kept only if its manifest is non-empty and not older than the installed manifest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Routing
{
    class InstallationChecker
    {
        private string message;
        private string catalogue;
        private string permitsFile;
        private string updatesFolder;
        private bool canInstall = true;
        private List<string> publications = new List<string>();

        public InstallationChecker(string path, ContentPaths contentPaths)
        {
            // Setting the failure first means every early return below leaves CanInstall false
            // with a message.
            SetFailure("Nothing to install");
            if (System.IO.File.Exists(path))
            {
                // A single file goes through the list-based check, which resets the failure state
                // itself.
                string[] paths = { path };
                CheckPaths(paths, contentPaths);
                return;
            }

            if (!System.IO.Directory.Exists(path))
                return;

            // A false result means more than one permits file was found, and the failure message
            // is already set.
            if (!FindPermitsFile(path))
                return;

            // The WeekNumber subfolder is tried only when the directory itself held no acceptable
            // updates.
            CheckUpdatesFolder(path, contentPaths);
            if (!HasUpdatesFolder)
                CheckUpdatesFolder(
                    System.IO.Path.Combine(path, "WeekNumber"), contentPaths);

            foreach(string catalogueFile in
                System.IO.Directory.GetFiles(path, "Catalogue.xml",
                    System.IO.SearchOption.TopDirectoryOnly))
            {
                CheckCatalogue(catalogueFile, contentPaths);
            }

            // PDFs in the Publications subfolder are used only when the directory itself has none.
            FindPublications(path);
            if (!HasPublications)
                FindPublications(System.IO.Path.Combine(path, "Publications"));

            CanInstall = HasCatalogue || HasUpdatesFolder || HasPublications || HasPermitsFile;
            if (CanInstall)
                Message = string.Empty;
        }

        public InstallationChecker(string[] paths, ContentPaths contentPaths)
        {
            CheckPaths(paths, contentPaths);
        }

        private bool FindPermitsFile(string path)
        {
            var permitsFiles = System.IO.Directory.GetFiles(path, "Permits.xml",
                System.IO.SearchOption.AllDirectories);

            // The second condition catches a permits file already recorded from an earlier path in
            // CheckPaths.
            if(permitsFiles.Length > 1 || (permitsFiles.Length == 1 && HasPermitsFile))
            {
                SetFailure("Multiple permits business directories cannot be installed in one operation.");
                return false;
            }

            if (permitsFiles.Length == 1)
                PermitsFile = permitsFiles.First();
            return true;
        }

        private void CheckCatalogue(string catalogueFile, ContentPaths contentPaths)
        {
            // With no installed catalogue, any catalogue is accepted. Otherwise the new
            // FileIdentifier must be strictly greater: installed 5 and new 5 is rejected, while
            // new 6 is accepted. int.Parse throws on a non-numeric identifier. A later accepted
            // catalogue overwrites an earlier one.
            if (System.IO.File.Exists(contentPaths.CatalogueFile))
            {
                PublicationIndex installedIndex =
                    new PublicationIndex(contentPaths.CatalogueFile);
                PublicationIndex newIndex =
                    new PublicationIndex(catalogueFile);

                int installedIdentifier = int.Parse(installedIndex.FileIdentifier);

                if (int.Parse(newIndex.FileIdentifier) > installedIdentifier)
                    Catalogue = catalogueFile;
            }
            else
                Catalogue = catalogueFile;
        }

        private void CheckPaths(string[] paths, ContentPaths contentPaths)
        {
            SetFailure("Nothing to install");
            foreach (string path in paths)
            {
                // For a directory, WeekNumber is checked before the directory itself, so an
                // acceptable root updates folder overwrites one found in WeekNumber. Publications
                // is searched before the root, so PDFs in the root replace those found in
                // Publications.
                if(System.IO.Directory.Exists(path))
                {
                    if (FindPermitsFile(path))
                    {
                        foreach(string catalogueFile in System.IO.Directory.GetFiles(
                            path, "Catalogue.xml", System.IO.SearchOption.TopDirectoryOnly))
                        {
                            CheckCatalogue(catalogueFile, contentPaths);
                        }

                        CheckUpdatesFolder(System.IO.Path.Combine(path, "WeekNumber"),
                            contentPaths);
                        CheckUpdatesFolder(path, contentPaths);
                        FindPublications(System.IO.Path.Combine(path, "Publications"));
                        FindPublications(path);
                    }
                    else
                        return;
                    // Directories are not checked again by the file-name tests below.
                    continue;
                }

                string fileName = System.IO.Path.GetFileName(path);

                // A directly given Permits.xml counts the same as one found in a directory,
                // including the duplicate check.
                if(fileName.Equals("Permits.xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    if(HasPermitsFile)
                    {
                        SetFailure("Multiple permits business directories cannot be installed in one operation.");
                        return;
                    }

                    PermitsFile = path;
                }

                if (fileName.Equals("Catalogue.xml", StringComparison.InvariantCultureIgnoreCase))
                    CheckCatalogue(path, contentPaths);

                // The length check keeps Substring from throwing on names shorter than four
                // characters. Matching files are appended, whereas FindPublications replaces the
                // list.
                if(fileName.Length >= 4 && fileName.Substring(0, 4).Equals("SCDP",
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    if (System.IO.Path.GetExtension(fileName).Equals(".pdf",
                        StringComparison.InvariantCultureIgnoreCase))
                        Publications.Add(path);
                }
            }

            CanInstall = HasCatalogue || HasUpdatesFolder || HasPublications || HasPermitsFile;
            if (CanInstall)
                Message = string.Empty;
        }

        private void SetFailure(string failureMessage)
        {
            CanInstall = false;
            Message = failureMessage;
        }

        private void CheckUpdatesFolder(string path, ContentPaths contentPaths)
        {
            if(System.IO.Directory.Exists(path))
            {
                // Without cweek.txt, the folder is ignored.
                string weekFile = System.IO.Path.Combine(path, "cweek.txt");
                if (!System.IO.File.Exists(weekFile))
                    return;

                UpdateManifest newManifest =
                    new UpdateManifest(weekFile);
                newManifest.FilterMissing(contentPaths);
                UpdateManifest installedManifest =
                    new UpdateManifest(contentPaths);

                // An empty new manifest, checked after FilterMissing, leaves UpdatesFolder
                // unchanged.
                if (newManifest.IsEmpty)
                    return;

                // With no installed manifest, there is nothing to compare against, so the folder
                // is accepted.
                if (!installedManifest.IsEmpty)
                {
                    if (IsNewer(installedManifest, newManifest))
                        return;
                }

                UpdatesFolder = path;
            }
        }

        /// <summary>
        /// Returns true only when the first week is strictly later. The second part of the week
        /// string is compared first, then the first part. For example, "12/2020" against "3/2021"
        /// gives false because 2020 &lt; 2021. Equal weeks also give false, so an update with the
        /// same week is accepted.
        /// </summary>
        private bool IsNewer(UpdateManifest first, UpdateManifest second)
        {
            Tuple<int, int> firstWeek = ParseWeekNumber(first.WeekNumber);
            Tuple<int, int> secondWeek = ParseWeekNumber(second.WeekNumber);

            if (firstWeek.Item2 == secondWeek.Item2)
                return firstWeek.Item1 > secondWeek.Item1;
            return firstWeek.Item2 > secondWeek.Item2;
        }

        private Tuple<int, int> ParseWeekNumber(string weekNumber)
        {
            // Anything other than exactly one '/' throws a FormatException, and a non-numeric part
            // makes int.Parse throw.
            string[] parts = weekNumber.Split('/');
            if (parts.Length != 2)
                throw new FormatException("Malformed week number " + weekNumber + ".");
            return new Tuple<int, int>(int.Parse(parts[0]),
                int.Parse(parts[1]));
        }

        private void FindPublications(string path)
        {
            if (System.IO.Directory.Exists(path))
            {
                string[] pdfFiles = System.IO.Directory.GetFiles(path, "*.pdf", System.IO.SearchOption.TopDirectoryOnly);
                // Replaces rather than appends, and only when this directory has at least one PDF,
                // so an empty folder keeps earlier results.
                if (pdfFiles.Any())
                    Publications = pdfFiles.ToList();
            }
        }

        public bool CanInstall
        {
            get { return canInstall; }
            set { canInstall = value; }
        }

        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        public string Catalogue
        {
            get { return catalogue; }
            private set { catalogue = value; }
        }

        /// <summary>
        /// A null, empty or whitespace-only path counts as not found.
        /// </summary>
        public bool HasCatalogue
        {
            get { return !string.IsNullOrWhiteSpace(Catalogue); }
        }

        public string PermitsFile
        {
            get { return permitsFile; }
            private set { permitsFile = value; }
        }

        public bool HasPermitsFile
        {
            get { return !string.IsNullOrWhiteSpace(PermitsFile); }
        }

        public string UpdatesFolder
        {
            get { return updatesFolder; }
            private set { updatesFolder = value; }
        }

        public bool HasUpdatesFolder
        {
            get { return !string.IsNullOrWhiteSpace(UpdatesFolder); }
        }

        public List<string> Publications
        {
            get { return publications; }
            private set { publications = value; }
        }

        /// <summary>
        /// Reflects both list replacement by FindPublications and appends made in CheckPaths.
        /// </summary>
        public bool HasPublications
        {
            get { return Publications.Any(); }
        }
    }
}
