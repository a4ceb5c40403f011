/*
 * ProductReport records licence and file details for a set of supplied files and round-trips them
 * through an XML entry named Manifest inside a zip archive. A report is built either from an
 * ILicenseInfo such as LiveProductInfo, which snapshots a LicenseManager and a FileCollection, or
 * by ReadFromArchive, which parses the entry back through LoadFromXml. WriteToArchive serialises
 * through ConstructXmlDocument, so the attribute and element names written there must match the
 * ones LoadFromXml reads, or read-back fails.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace Routing {
    /// <summary>
    /// Stores the manifest information written alongside a set of supplied files
    /// </summary>
    internal class ProductReport {
        #region Fields

        private readonly DateTimeOffset _timeStamp;
        private readonly string _installedProductKey;
        private Version _applicationVersion;
        private string _userPermit;
        private int _fileCount;
        private string _machineName;
        private bool _includeOverlays;
        #endregion

        #region Constructors
        /// <summary>
        /// Copies the parcel's values. The sixth argument, LicenseStatus, fills MachineName, and
        /// LiveProductInfo supplies Environment.MachineName through it.
        /// </summary>
        public ProductReport(ILicenseInfo parcel, DateTimeOffset timeStamp)
            : this(parcel.UserPermit, parcel.ApplicationVersion, timeStamp, parcel.InstalledProductKey, parcel.FileCount, parcel.LicenseStatus, parcel.IncludeOverlays) {
        }

        private ProductReport(string userPermit, string appVersion, DateTimeOffset timeStamp, string key, int fileCount, string machineName, bool includeOverlays) {
            UserPermit = userPermit;
            ApplicationVersion = new Version(appVersion);
            _timeStamp = timeStamp;
            _installedProductKey = key;
            FileCount = fileCount;
            MachineName = machineName;
            IncludesOverlays = includeOverlays;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The same entry name is used for writing and reading, so changing it stops
        /// ReadFromArchive from finding entries written under the other name.
        /// </summary>
        static public string ManifestLabel { get { return "Manifest"; } }

        public Version ApplicationVersion {
            get {
                return _applicationVersion;
            }

            private set {
                _applicationVersion = value;
            }
        }

        public DateTimeOffset TimeStamp {
            get {
                return _timeStamp;
            }
        }

        public string InstalledProductKey {
            get {
                return _installedProductKey;
            }
        }

        public string UserPermit {
            get {
                return _userPermit;
            }

            private set {
                _userPermit = value;
            }
        }

        /// <summary>
        /// The number of supplied files (doesn't include the manifest itself)
        /// </summary>
        public int FileCount {
            get {
                return _fileCount;
            }

            private set {
                _fileCount = value;
            }
        }
        public string MachineName {
            get {
                return _machineName;
            }

            private set {
                _machineName = value;
            }
        }

        public bool IncludesOverlays {
            get {
                return _includeOverlays;
            }

            private set {
                _includeOverlays = value;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Adds a new entry on each call and writes the XML into it. The using block disposes the
        /// entry stream so the data is flushed before the archive is closed.
        /// </summary>
        public void WriteToArchive(ZipArchive archive) {
            XElement manifestXml = ConstructXmlDocument();
            using (Stream stream = archive.CreateEntry(ManifestLabel).Open()) {
                manifestXml.Save(stream);
            }
        }

        public static ProductReport ReadFromArchive(ZipArchive archive) {
            // A missing Manifest entry gives null rather than an exception, so callers must check
            // the result.
            ZipArchiveEntry entry = archive.GetEntry(ManifestLabel);
            if (entry == null) {
                return null;
            }

            using (Stream stream = entry.Open()) {
                return LoadFromXml(XElement.Load(stream));
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Produces root with five attributes and a ManifestFiles child that carries fileCount and
        /// an includesOverlays element, for example fileCount="3" and includesOverlays true.
        /// XAttribute rejects null values, so a null UserPermit, InstalledProductKey or MachineName
        /// throws here.
        /// </summary>
        private XElement ConstructXmlDocument() {
            XElement container = new XElement("root");

            container.Add(new XAttribute("userPermit", UserPermit));
            container.Add(new XAttribute("applicationVersion", ApplicationVersion));
            container.Add(new XAttribute("timeStamp", TimeStamp));
            container.Add(new XAttribute("installProductKey", InstalledProductKey));
            container.Add(new XAttribute("machineName", MachineName));

            XElement filesXml = new XElement("ManifestFiles");
            filesXml.Add(new XAttribute("fileCount", FileCount));
            filesXml.Add(new XElement("includesOverlays", IncludesOverlays));

            container.Add(filesXml);
            return container;
        }

        /// <summary>
        /// Each read assumes its attribute or element exists. A missing attribute or ManifestFiles
        /// element makes the read throw a NullReferenceException, and a missing includesOverlays
        /// throws on the bool cast. A non-numeric fileCount throws in Convert.ToInt32, and the
        /// timeStamp cast parses the XML form that XAttribute wrote.
        /// </summary>
        private static ProductReport LoadFromXml(XElement xml) {
            string userPermit = xml.Attribute("userPermit").Value;
            string appVersion = xml.Attribute("applicationVersion").Value;
            DateTimeOffset timeStamp = (DateTimeOffset)xml.Attribute("timeStamp");
            string installedProductKey = xml.Attribute("installProductKey").Value;
            string machineName = xml.Attribute("machineName").Value;

            XElement manifestFilesXml = xml.Element("ManifestFiles");
            int fileCount = Convert.ToInt32(manifestFilesXml.Attribute("fileCount").Value);
            bool includesOverlays = (bool)manifestFilesXml.Element("includesOverlays");

            return new ProductReport(userPermit, appVersion, timeStamp, installedProductKey, fileCount, machineName, includesOverlays);
        }
        #endregion
    }

    internal class LiveProductInfo : ILicenseInfo {
        /// <summary>
        /// Takes a snapshot of the values at construction, so later changes to the licence or the
        /// file collection are not seen. FileCount reads loadedFiles.Count, so Files must already
        /// be set.
        /// </summary>
        public LiveProductInfo(LicenseManager chartConfiguration, FileCollection loadedFiles) {
            UserPermit = chartConfiguration.CurrentLicence.UserPermit;
            ApplicationVersion = chartConfiguration.CyrotoVersion;
            InstalledProductKey = chartConfiguration.InstalledProductKey;
            FileCount = loadedFiles.Count;
            IncludeOverlays = loadedFiles.IncludesOverlays;
        }

        public string UserPermit { get; private set; }

        public string ApplicationVersion { get; private set; }

        public string InstalledProductKey { get; private set; }

        /// <summary>
        /// Returns the current machine name, which ProductReport stores as MachineName.
        /// </summary>
        public string LicenseStatus { get { return Environment.MachineName; } }

        public int FileCount { get; private set; }

        public bool IncludeOverlays { get; private set; }
    }
}
