/*
 * Reads an updates XML manifest to learn which files it lists are absent on disk and which week it
 * is stamped with. The constructor gathers the missing paths under the manifest folder before
 * parsing the stamp. FilterMissing can later rebase those paths under a content root, and the
 * status properties summarise WeekNumber, HasMainXmlUpdatesFile and Missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Routing
{
    internal class UpdateManifest
    {
        private string weekNumber;
        private List<string> missing;
        private bool hasMainXmlUpdatesFile;
        private string manifestFolder;

        public UpdateManifest(ContentPaths contentPaths) : this(contentPaths.UpdatesXmlFile)
        {
           
        }
        /// <summary>
        /// An absent manifest or companion file does not throw; it leaves WeekNumber empty, Missing
        /// empty and HasMainXmlUpdatesFile false, so IsEmpty and NeedsUpdate are both true.
        /// </summary>
        public UpdateManifest(string xmlUpdateFile)
        {
            weekNumber = string.Empty;
            missing = new List<string>();
            manifestFolder = string.Empty;

            // This is set before any early return because CollectMissingFiles and FilterMissing
            // resolve paths against this folder.
            manifestFolder = Path.GetDirectoryName(xmlUpdateFile);
            if (!File.Exists(xmlUpdateFile))
            {
                return;
            }

            if (!File.Exists(Path.Combine(Path.GetDirectoryName(xmlUpdateFile), ResourceStrings.GetString(65257))))
            {
                return;
            }

            var root = XmlExtensions.CloneElement(XDocument.Load(xmlUpdateFile).Root);
            // A root element with any other name, compared ignoring case, is rejected with
            // FormatException rather than read as empty.
            if (!root.Name.ToString().Equals(ResourceStrings.GetString(65274), StringComparison.InvariantCultureIgnoreCase))
            {
                throw new FormatException(ResourceStrings.GetString(65315));
            }
            HasMainXmlUpdatesFile = true;
            CollectMissingFiles(root);

            string timestamp = root?.Attribute(ResourceStrings.GetString(65449))?.Value;
            if (!string.IsNullOrWhiteSpace(timestamp))
            {
                // Only a six-character stamp is used, read as four year characters then two week
                // characters: "123456" gives WeekNumber "56" plus the separator string plus
                // "1234". Any other length leaves WeekNumber empty.
                if (timestamp.Length == 6)
                {
                    var year = timestamp.Substring(0, 4);
                    var week = timestamp.Substring(4, 2);
                    WeekNumber = week + ResourceStrings.GetString(4492) + year;
                }
            }
        }
        /// <summary>
        /// This has an effect only after a manifest was loaded. Each missing path is made relative
        /// to the manifest folder and joined to contentPaths.Root, and it is kept only if that file
        /// is absent too.
        /// </summary>
        public void FilterMissing(ContentPaths contentPaths)
        {
            if (HasMainXmlUpdatesFile)
            {
                var missing = Missing.Where(o => !File.Exists(Path.Combine(contentPaths.Root, MakeRelativePath(manifestFolder, o))));
                Missing = missing.ToList();
            }
        }

        internal static string MakeRelativePath(string basePath, string targetPath)
        {
            return new Uri(basePath + ResourceStrings.GetString(23492)).MakeRelativeUri(new Uri(targetPath)).OriginalString.Replace('/', '\\');
        }

        private void CollectMissingFiles(XElement root)
        {
            var filegroups = root.Descendants(ResourceStrings.GetString(65252)).
                Where(o => o.Descendants(ResourceStrings.GetString(464260)).Any(q => q.Attribute(ResourceStrings.GetString(447641)) != null)).Select(p => new
                {
                    week = p.Element(ResourceStrings.GetString(59958)).Value,
                    hrefs = p.Descendants(ResourceStrings.GetString(464260)).Where(q => q.Attribute(ResourceStrings.GetString(447641)) != null).Select(r => r.Attribute(ResourceStrings.GetString(447641)).Value)
                });

            foreach (var files in filegroups)
            {
                foreach (var f in files.hrefs)
                {
                    // The group's week element must exist and hold at least six characters, or
                    // Substring throws. Files are expected at manifestFolder\year\week\name.
                    var year = files.week.Substring(0, 4);
                    var week = files.week.Substring(4, 2);
                    var localPath = Path.Combine(manifestFolder, year, week, f);
                    if (!File.Exists(localPath))
                    {
                        Missing.Add(localPath);
                    }
                }
            }
        }

        public bool IsUpToDate
        {
            get
            {
                if (WeekNumber.Length > 0)
                {
                    if (HasMainXmlUpdatesFile)
                    {
                        return !Missing.Any();
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when no week stamp was read, so there is nothing to compare or install.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return WeekNumber.Length == 0;
            }
        }

        /// <summary>
        /// IsUpToDate is false for an empty or unloaded manifest, so such a manifest also reports
        /// that it needs an update.
        /// </summary>
        public bool NeedsUpdate
        {
            get
            {
                return !IsUpToDate;
            }
        }

        public string WeekNumber { get => weekNumber; private set => weekNumber = value; }
        public List<string> Missing { get => missing; private set => missing = value; }
        public bool HasMainXmlUpdatesFile { get => hasMainXmlUpdatesFile; private set => hasMainXmlUpdatesFile = value; }
    }
}
