using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    /// <summary>
    /// The packages a catalogue lists at one time, compared by value (title, location and size).
    /// </summary>
    internal class FileSnapshot
    {
        public FileSnapshot(IEnumerable<PackageRecord> entries)
        {
            Entries = entries.ToList();
        }

        /// <summary>
        /// Reads a package list file: one element per package with Title, Location (the file's
        /// checksum) and Size attributes. A missing file gives an empty list.
        /// </summary>
        public FileSnapshot(string file)
            : this(!File.Exists(file) ? Enumerable.Empty<PackageRecord>() :
                XDocument.Load(file).Root.Elements().Select(e => new PackageRecord
                {
                    Title = (string)e.Attribute("Title"),
                    Location = (string)e.Attribute("Location"),
                    Size = (long?)e.Attribute("Size") ?? 0L
                }))
        {
        }

        /// <summary>
        /// The package list that the update pass has just downloaded (the weekly manifest itself
        /// is read by the caller).
        /// </summary>
        public FileSnapshot(ContentPaths paths, UpdateManifest manifest)
            : this(Path.Combine(paths.DownloadFolder, Path.GetFileName(paths.InstalledManifestFile)))
        {
        }

        public List<PackageRecord> Entries { get; }

        /// <summary>
        /// True when every package of this list is also in the other.
        /// </summary>
        public bool IsSubsetOf(FileSnapshot other)
        {
            return Entries.All(other.Entries.Contains);
        }
    }
}
