namespace Routing
{
    /// <summary>
    /// Package formats the downloader installs itself.
    /// </summary>
    internal static class DataPackageManager
    {
        /// <summary>
        /// A zipped version package, registered with ZipPackageExtractor by UpdateDownloader.
        /// </summary>
        internal const string VersionPackageFormat = "skmap";
    }
}
