using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Routing
{
    /// <summary>
    /// The navigational area ('.lnd') files kept in the licence's NAVAREA folder: imported from a
    /// card or folder, or downloaded as a zip from the address in the settings, whose
    /// "revision.txt" names the revision it brings.
    /// </summary>
    internal class NavAreaUpdater
    {
        private const string FilePattern = "*.lnd";
        private const string RevisionFileName = "revision.txt";
        private const string UpdateAddressName = "NavAreaUpdateAddress";

        private readonly LicenseManager knowledge;

        public NavAreaUpdater(LicenseManager knowledge)
        {
            this.knowledge = knowledge;
        }

        private string Folder
        {
            get { return knowledge.NavAreaFolder; }
        }

        public IEnumerable<NavAreaFile> NavAreaItems
        {
            get
            {
                if (!Directory.Exists(Folder))
                {
                    return Enumerable.Empty<NavAreaFile>();
                }
                return Directory.EnumerateFiles(Folder, FilePattern).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Select(f => new NavAreaFile(f)).ToList();
            }
        }

        /// <summary>
        /// The date of the newest file, or empty when there is none.
        /// </summary>
        public string UpdatedTo
        {
            get
            {
                NavAreaFile newest = NavAreaItems.OrderByDescending(f => f.Modified).FirstOrDefault();
                return newest == null ? string.Empty : newest.Modified.ToString("d MMM yyyy", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The revision of the last downloaded update; 0 when none was downloaded.
        /// </summary>
        public int Revision
        {
            get
            {
                string path = Path.Combine(Folder, RevisionFileName);
                int revision;
                return File.Exists(path) && int.TryParse(File.ReadAllText(path).Trim(), out revision) ? revision : 0;
            }
        }

        /// <summary>
        /// Copies the '.lnd' files of a file or folder (and its subfolders) into the NAVAREA folder.
        /// Returns an error text, empty when files were imported.
        /// </summary>
        public string ImportNavArea(string path)
        {
            IEnumerable<string> files;
            if (Directory.Exists(path))
            {
                files = Directory.EnumerateFiles(path, FilePattern, SearchOption.AllDirectories).ToList();
            }
            else if (File.Exists(path) && Path.GetExtension(path).Equals(".lnd", StringComparison.OrdinalIgnoreCase))
            {
                files = new[] { path };
            }
            else
            {
                return "No navigational area ('.lnd') files found in " + path;
            }
            if (!files.Any())
            {
                return "No navigational area ('.lnd') files found in " + path;
            }
            Directory.CreateDirectory(Folder);
            foreach (string file in files)
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)), true);
            }
            return string.Empty;
        }

        /// <summary>
        /// Downloads the update zip from the address in the settings and installs its '.lnd'
        /// files and revision when it is newer than the files held.
        /// </summary>
        public async Task DownloadUpdateAsync()
        {
            string address = AppConfiguration.GetValue(AppConfiguration.Current, UpdateAddressName, string.Empty);
            if (string.IsNullOrWhiteSpace(address))
            {
                throw new InvalidOperationException("No navigational area update address is set.");
            }
            byte[] zip;
            using (HttpClient client = new HttpClient())
            {
                zip = await client.GetByteArrayAsync(address);
            }
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
            {
                ZipArchiveEntry revisionEntry = archive.Entries.FirstOrDefault(e => e.Name.Equals(RevisionFileName, StringComparison.OrdinalIgnoreCase));
                int revision = 0;
                if (revisionEntry != null)
                {
                    using (StreamReader reader = new StreamReader(revisionEntry.Open()))
                    {
                        int.TryParse(reader.ReadToEnd().Trim(), out revision);
                    }
                }
                if (revisionEntry != null && revision <= Revision)
                {
                    return;
                }
                Directory.CreateDirectory(Folder);
                foreach (ZipArchiveEntry entry in archive.Entries.Where(e => e.Name.EndsWith(".lnd", StringComparison.OrdinalIgnoreCase)))
                {
                    entry.ExtractToFile(Path.Combine(Folder, entry.Name), true);
                }
                revisionEntry?.ExtractToFile(Path.Combine(Folder, RevisionFileName), true);
            }
        }

        /// <summary>
        /// Opens a file with the program the system associates with it.
        /// </summary>
        public void RunInstaller(string fileName)
        {
            Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
        }
    }
}
