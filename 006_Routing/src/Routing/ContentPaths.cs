using System.IO;

namespace Routing
{
    /// <summary>
    /// Builds the local folder layout beneath Root; every path is derived on each read, so changing
    /// Root moves them all.
    /// </summary>
    public class ContentPaths
    {
        string root;
        public ContentPaths( string root )
        {
            Root = root;
        }

        /// <summary>
        /// All content lives under a SCDKEY subfolder of the download folder.
        /// </summary>
        public static ContentPaths FromDirectory( string downloadFolderPath )
        {
            return new ContentPaths( Path.Combine( downloadFolderPath, "SCDKEY" ) );
        }

        public string Root
        {
            get { return root; }
            set { root = value; }
        }

        public string PublicationsPath { get { return Path.Combine( Root, ResourceStrings.GetString( 6956 ) ); } }
        public string SNDApp { get { return Path.Combine( Root, "SNDApp" ); } }
        public string SNDAppDataPath { get { return Path.Combine( SNDApp, ResourceStrings.GetString( 67018 ) ); } }
        public string SNDAppTrustPath { get { return Path.Combine( SNDApp, ResourceStrings.GetString( 67035 ) ); } }
        /// <summary>
        /// Uses the same trust folder name as SNDAppTrustPath, placed under the certificates folder
        /// instead of SNDApp.
        /// </summary>
        public string PRIRORIOCertificateTrustsPath { get { return Path.Combine( PRIRORIOCertificatesPath, ResourceStrings.GetString( 67035 ) ); } }
        /// <summary>
        /// Same folder as SNDApp, spelled out again, so renaming one of the two literals splits
        /// them.
        /// </summary>
        public string SendItProductFilePath { get { return Path.Combine( Root, "SNDApp", "Senditctrl.ini" ); } }
        public string SendItPath { get { return Path.Combine( Root, ResourceStrings.GetString( 67076 ) ); } }
        public string PRIRORIOCertificatesPath { get { return Path.Combine( Root, ResourceStrings.GetString( 67085 ) ); } }
        /// <summary>
        /// The installed publication catalogue, kept with the publications.
        /// </summary>
        public string CatalogueFile { get { return Path.Combine( PublicationsPath, "Catalogue.xml" ); } }
        /// <summary>
        /// The status log of the last install or download pass.
        /// </summary>
        public string StatusFile { get { return Path.Combine( Root, "Status.xml" ); } }
        /// <summary>
        /// Where an update pass downloads and unpacks files before they are checked and moved
        /// under Root.
        /// </summary>
        public string DownloadFolder { get { return Path.Combine( Root, "Download" ); } }
        /// <summary>
        /// The weekly update manifest; an update folder is copied over Root, so its manifest
        /// lands here.
        /// </summary>
        public string UpdatesXmlFile { get { return Path.Combine( Root, "cweek.txt" ); } }
        /// <summary>
        /// The package list installed by the last update pass (one of the archive files moved
        /// to the top of Root).
        /// </summary>
        public string InstalledManifestFile { get { return Path.Combine( Root, ResourceStrings.GetString( 64304 ) ); } }
    }
}
